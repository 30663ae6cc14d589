/*
 * Picks and spawns comic-panel visual effects and plays attack sounds by matching tag sets against
 * effect and audio entries that Start reads from the database. GetEffects turns each tag set into
 * instantiated prefabs. PlaySoundEffects builds attacker and defender tag lists from the card and
 * equipment, plays the chosen sounds panned toward each side, then plays each defender's hit
 * reaction. Until Start has run, both lookups yield null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Derelicts;

public class ComicPanelEffectManager : MonoBehaviour
{
	public const string EffectsPath = "Assets/Sprites/ComicPanelEffects";

	public const string SoundEffectsPath = "Audio/ComicPanelSounds";

	public GameObject anchoredEffectPrefab;

	public GameObject streakEffectPrefab;

	public float defenderSoundDelay;

	public float minHitSoundDelay;

	public float maxHitSoundDelay;

	/// <summary>
	/// Stereo pan magnitude: player-team units get the negative value and all others the positive
	/// one, so the two teams sound from opposite sides.
	/// </summary>
	public float unitSidePan;

	private ComicPanelEffect[] _effects;

	private AudioAsset[] _soundEffects;

	[Conditional("UNITY_EDITOR")]
	private static void Log(string text)
	{
		UnityEngine.Debug.Log(text);
	}

	private void Start()
	{
		if (!Database.HasInstance())
		{
			DatabaseManager.Load();
		}
		_effects = Database.Instance.GetEntries<ComicPanelEffect>();
		_soundEffects = Database.Instance.GetEntries<AudioAsset>();
	}

	/// <summary>
	/// Strips directory and extension from the filename before loading; a result that is not a
	/// Sprite comes back as null through the as cast.
	/// </summary>
	public static Sprite LoadEffect(string filename)
	{
		string assetName = Path.GetFileNameWithoutExtension(filename);
		UnityEngine.Object obj = AssetLoader.LoadAsset("comicpaneleffects", assetName);
		return obj as Sprite;
	}

	/// <summary>
	/// Returns null when no effects are loaded or tagList is null, otherwise an array that may be
	/// empty. Each tag set is handled on its own: a set with no matches is skipped, one with a
	/// "streak" tag goes to PlaceStreaks, one with "random" spawns a single random match, and any
	/// other set spawns one object per Anchored match.
	/// </summary>
	public GameObject[] GetEffects(List<string[]> tagList, Attack attack, AttackResult[] attackResults)
	{
		if (_effects == null || _effects.Length == 0)
		{
			return null;
		}
		if (tagList == null)
		{
			return null;
		}
		List<GameObject> list = new List<GameObject>();
		foreach (string[] tags in tagList)
		{
			// Where is lazy, so MatchesTags runs again for every Any, Count and ElementAt below.
			IEnumerable<ComicPanelEffect> enumerable = _effects.Where((ComicPanelEffect e) => MatchesTags(e, tags));
			if (!enumerable.Any())
			{
				continue;
			}
			bool hasStreakTag = false;
			foreach (string text2 in tags)
			{
				// Substring test ignoring case, e.g. "Heavy_Streak" counts; it is checked before
				// "random", so streaks take precedence.
				if (text2.IndexOf("streak", 0, StringComparison.OrdinalIgnoreCase) != -1)
				{
					hasStreakTag = true;
					break;
				}
			}
			if (hasStreakTag)
			{
				PlaceStreaks(attack, enumerable, list, attackResults);
				continue;
			}
			// Case-sensitive, as in MatchesTags, so "Random" would be required as an effect tag
			// instead.
			if (tags.Contains("random"))
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(anchoredEffectPrefab);
				if (gameObject != null)
				{
					IComicPanelEffect component = gameObject.GetComponent<IComicPanelEffect>();
					component.EffectData = enumerable.ElementAt(UnityEngine.Random.Range(0, enumerable.Count()));
					list.Add(gameObject);
				}
				continue;
			}
			foreach (ComicPanelEffect effect in enumerable)
			{
				GameObject effectObject = null;
				// Effects of any other type get no object and add nothing.
				if (effect.Type == ComicPanelEffectType.Anchored)
				{
					effectObject = UnityEngine.Object.Instantiate(anchoredEffectPrefab);
				}
				if (effectObject != null)
				{
					IComicPanelEffect panelEffect = effectObject.GetComponent<IComicPanelEffect>();
					panelEffect.EffectData = effect;
					list.Add(effectObject);
				}
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// One streak per shot result across all targets, each with an independently random match, so
	/// repeats are possible; e.g. 2 targets with 3 shots each give 6 streaks.
	/// </summary>
	private void PlaceStreaks(Attack attack, IEnumerable<ComicPanelEffect> effects, List<GameObject> result, AttackResult[] attackResults)
	{
		int shotCount = attack.targets.SelectMany((AttackTarget at) => at.shotResults).Count();
		for (int i = 0; i < shotCount; i++)
		{
			ComicPanelEffect effectData = effects.ElementAt(UnityEngine.Random.Range(0, effects.Count()));
			GameObject gameObject = UnityEngine.Object.Instantiate(streakEffectPrefab);
			if (gameObject != null)
			{
				IComicPanelEffect component = gameObject.GetComponent<IComicPanelEffect>();
				component.EffectData = effectData;
				result.Add(gameObject);
			}
		}
	}

	/// <summary>
	/// Every tag except "random" must appear in the effect's Tags, ignoring case; extra effect tags
	/// do not matter, and an effect with null Tags matches only a set holding nothing but "random".
	/// </summary>
	private bool MatchesTags(ComicPanelEffect effect, string[] tags)
	{
		foreach (string tag in tags)
		{
			if (tag == "random")
			{
				continue;
			}
			if (effect.Tags == null || Array.FindIndex(effect.Tags, (string effectTag) => string.Equals(effectTag, tag, StringComparison.OrdinalIgnoreCase)) == -1)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Uniform random pick among matching audio entries; null when nothing is loaded, tags is null
	/// or empty, or nothing matches.
	/// </summary>
	public AudioAsset GetSoundEffect(string[] tags)
	{
		if (_soundEffects == null || _soundEffects.Length == 0)
		{
			return null;
		}
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		IEnumerable<AudioAsset> enumerable = _soundEffects.Where((AudioAsset e) => e.MatchesTags(tags));
		if (!enumerable.Any())
		{
			return null;
		}
		return enumerable.ElementAt(UnityEngine.Random.Range(0, enumerable.Count()));
	}

	/// <summary>
	/// Silent unless some shot hit. With no health damage, a shield sound is played only if a
	/// shield is equipped; at zero or less health, a random death clip; otherwise a random damaged
	/// clip. All three share one random delay.
	/// </summary>
	private void PlayHitReactionSound(UnitView defender, AttackResult result, float pan)
	{
		bool anyHit = false;
		ShotResult[] shotResults = result.shotResults;
		foreach (ShotResult shotResult in shotResults)
		{
			if (shotResult.hit == HitResult.Hit)
			{
				anyHit = true;
				break;
			}
		}
		if (!anyHit)
		{
			return;
		}
		float delay = UnityEngine.Random.Range(minHitSoundDelay, maxHitSoundDelay);
		if (result.totalHealthDamage <= 0f)
		{
			Equipment equipment = defender.Unit.Inventory.GetEquipment("Equipment_Shield");
			if (equipment != null)
			{
				List<string> tags = new List<string>();
				DefenderEffectTagsProperty property = equipment.Mods[0].GetProperty<DefenderEffectTagsProperty>();
				if (property != null)
				{
					tags.AddRange(property.DefenderEffectTags);
				}
				tags.Add("shield");
				AudioAsset soundEffect = GetSoundEffect(tags.ToArray());
				if (soundEffect != null)
				{
					AudioManager.Instance.PlayAsset(soundEffect, defender.transform.position, delay, pan);
				}
			}
		}
		else if (defender.Unit.Stats[StatType.Health] <= 0f)
		{
			if (defender.deathSounds != null && defender.deathSounds.Length > 0)
			{
				AudioClip audioClip = defender.deathSounds[UnityEngine.Random.Range(0, defender.deathSounds.Length)];
				AudioSource source = AudioManager.Instance.PlayDelayed(audioClip, AudioMixerType.Effects, delay, defender.transform.position);
				source.panStereo = pan;
			}
		}
		else if (defender.damagedSounds != null && defender.damagedSounds.Length > 0)
		{
			AudioClip audioClip = defender.damagedSounds[UnityEngine.Random.Range(0, defender.damagedSounds.Length)];
			AudioSource source = AudioManager.Instance.PlayDelayed(audioClip, AudioMixerType.Effects, delay, defender.transform.position);
			source.panStereo = pan;
		}
	}

	public void PlaySoundEffects(Attack attack, Card card, AttackResult[] results, List<UnitView> attackers, List<UnitView> defenders)
	{
		AudioAsset attackerSound = null;
		AudioAsset defenderSound = null;
		float attackerPan = 0f;
		float defenderPan = 0f;
		if (attackers.Count > 0)
		{
			attackerPan = ((attackers[0].Unit.Team != CombatTeam.Player) ? unitSidePan : (0f - unitSidePan));
		}
		if (defenders.Count > 0)
		{
			defenderPan = ((defenders[0].Unit.Team != CombatTeam.Player) ? unitSidePan : (0f - unitSidePan));
		}
		// Equipment tags come from the card's mod when it has non-empty AttackerEffectTags,
		// otherwise from the attack equipment's first mod, and feed both sound lookups.
		string[] equipmentTags = null;
		if (card.Mod != null)
		{
			AttackerEffectTagsProperty property = card.Mod.GetProperty<AttackerEffectTagsProperty>();
			if (property != null && property.AttackerEffectTags.Length > 0)
			{
				equipmentTags = property.AttackerEffectTags;
			}
		}
		if (equipmentTags == null || equipmentTags.Length == 0)
		{
			if (attack != null && attack.equipment != null)
			{
				AttackerEffectTagsProperty equipmentProperty = attack.equipment.Mods[0].GetProperty<AttackerEffectTagsProperty>();
				if (equipmentProperty != null)
				{
					equipmentTags = equipmentProperty.AttackerEffectTags;
				}
			}
		}
		if (attackers.Count > 0 && card.AttackerSoundTags.Length > 0)
		{
			List<string> attackerTags = new List<string>();
			// A "noequip" tag suppresses the equipment tags and is then removed; its card index is
			// still valid because nothing was prepended, e.g. ["hit","noequip"] gives ["hit"].
			int noEquipIndex = Array.IndexOf(card.AttackerSoundTags, "noequip");
			if (noEquipIndex == -1 && equipmentTags != null)
			{
				attackerTags.AddRange(equipmentTags);
			}
			attackerTags.AddRange(card.AttackerSoundTags);
			if (noEquipIndex != -1)
			{
				attackerTags.RemoveAt(noEquipIndex);
			}
			attackerSound = GetSoundEffect(attackerTags.ToArray());
		}
		if (defenders.Count > 0 && card.DefenderSoundTags.Length > 0)
		{
			List<string> defenderTags = new List<string>();
			int noEquipIndex = Array.IndexOf(card.DefenderSoundTags, "noequip");
			if (noEquipIndex == -1 && equipmentTags != null)
			{
				defenderTags.AddRange(equipmentTags);
			}
			defenderTags.AddRange(card.DefenderSoundTags);
			if (noEquipIndex != -1)
			{
				defenderTags.RemoveAt(noEquipIndex);
			}
			defenderSound = GetSoundEffect(defenderTags.ToArray());
		}
		if (attackerSound != null)
		{
			if (attackerSound.AutoRepeat)
			{
				// Repeats once per shot of the first result, at least once: 4 shots give 4, no
				// results give 1. This sets the loaded entry itself.
				attackerSound.RepeatCount = Mathf.Max((results != null) ? results[0].shotResults.Length : 0, 1);
			}
			AudioManager.Instance.PlayAsset(attackerSound, attackers[0].transform.position, 0f, attackerPan);
		}
		if (defenderSound != null)
		{
			AudioManager.Instance.PlayAsset(defenderSound, defenders[0].transform.position, defenderSoundDelay, defenderPan);
		}
		if (results == null)
		{
			return;
		}
		// Pairs results[i] with defenders[i] by position.
		for (int i = 0; i < defenders.Count; i++)
		{
			PlayHitReactionSound(defenders[i], results[i], defenderPan);
		}
	}
}
