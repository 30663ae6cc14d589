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

	public static Sprite LoadEffect(string filename)
	{
		string assetName = Path.GetFileNameWithoutExtension(filename);
		UnityEngine.Object obj = AssetLoader.LoadAsset("comicpaneleffects", assetName);
		return obj as Sprite;
	}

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
			IEnumerable<ComicPanelEffect> enumerable = _effects.Where((ComicPanelEffect e) => MatchesTags(e, tags));
			if (!enumerable.Any())
			{
				continue;
			}
			bool flag = false;
			string[] tags2 = tags;
			foreach (string text2 in tags2)
			{
				if (text2.IndexOf("streak", 0, StringComparison.OrdinalIgnoreCase) != -1)
				{
					flag = true;
					break;
				}
			}
			if (flag)
			{
				PlaceStreaks(attack, enumerable, list, attackResults);
				continue;
			}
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
			foreach (ComicPanelEffect item2 in enumerable)
			{
				GameObject gameObject2 = null;
				if (item2.Type == ComicPanelEffectType.Anchored)
				{
					gameObject2 = UnityEngine.Object.Instantiate(anchoredEffectPrefab);
				}
				if (gameObject2 != null)
				{
					IComicPanelEffect component2 = gameObject2.GetComponent<IComicPanelEffect>();
					component2.EffectData = item2;
					list.Add(gameObject2);
				}
			}
		}
		return list.ToArray();
	}

	private void PlaceStreaks(Attack attack, IEnumerable<ComicPanelEffect> effects, List<GameObject> result, AttackResult[] attackResults)
	{
		int num = attack.targets.SelectMany((AttackTarget at) => at.shotResults).Count();
		for (int i = 0; i < num; i++)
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

	private void PlayHitReactionSound(UnitView defender, AttackResult result, float pan)
	{
		bool flag = false;
		ShotResult[] shotResults = result.shotResults;
		foreach (ShotResult shotResult in shotResults)
		{
			if (shotResult.hit == HitResult.Hit)
			{
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			return;
		}
		float delay = UnityEngine.Random.Range(minHitSoundDelay, maxHitSoundDelay);
		if (result.totalHealthDamage <= 0f)
		{
			Equipment equipment = defender.Unit.Inventory.GetEquipment("Equipment_Shield");
			if (equipment != null)
			{
				List<string> list = new List<string>();
				DefenderEffectTagsProperty property = equipment.Mods[0].GetProperty<DefenderEffectTagsProperty>();
				if (property != null)
				{
					list.AddRange(property.DefenderEffectTags);
				}
				list.Add("shield");
				AudioAsset soundEffect = GetSoundEffect(list.ToArray());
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
				AudioSource obj = AudioManager.Instance.PlayDelayed(audioClip, AudioMixerType.Effects, delay, defender.transform.position);
				obj.panStereo = pan;
			}
		}
		else if (defender.damagedSounds != null && defender.damagedSounds.Length > 0)
		{
			AudioClip audioClip2 = defender.damagedSounds[UnityEngine.Random.Range(0, defender.damagedSounds.Length)];
			AudioSource obj2 = AudioManager.Instance.PlayDelayed(audioClip2, AudioMixerType.Effects, delay, defender.transform.position);
			obj2.panStereo = pan;
		}
	}

	public void PlaySoundEffects(Attack attack, Card card, AttackResult[] results, List<UnitView> attackers, List<UnitView> defenders)
	{
		AudioAsset audioAsset = null;
		AudioAsset audioAsset2 = null;
		float pan = 0f;
		float pan2 = 0f;
		if (attackers.Count > 0)
		{
			pan = ((attackers[0].Unit.Team != CombatTeam.Player) ? unitSidePan : (0f - unitSidePan));
		}
		if (defenders.Count > 0)
		{
			pan2 = ((defenders[0].Unit.Team != CombatTeam.Player) ? unitSidePan : (0f - unitSidePan));
		}
		string[] array = null;
		if (card.Mod != null)
		{
			AttackerEffectTagsProperty property = card.Mod.GetProperty<AttackerEffectTagsProperty>();
			if (property != null && property.AttackerEffectTags.Length > 0)
			{
				array = property.AttackerEffectTags;
			}
		}
		if (array == null || array.Length == 0)
		{
			if (attack != null && attack.equipment != null)
			{
				AttackerEffectTagsProperty property2 = attack.equipment.Mods[0].GetProperty<AttackerEffectTagsProperty>();
				if (property2 != null)
				{
					array = property2.AttackerEffectTags;
				}
			}
		}
		if (attackers.Count > 0 && card.AttackerSoundTags.Length > 0)
		{
			List<string> list = new List<string>();
			int num = Array.IndexOf(card.AttackerSoundTags, "noequip");
			if (num == -1 && array != null)
			{
				list.AddRange(array);
			}
			list.AddRange(card.AttackerSoundTags);
			if (num != -1)
			{
				list.RemoveAt(num);
			}
			AudioAsset soundEffect = GetSoundEffect(list.ToArray());
			audioAsset = soundEffect;
		}
		if (defenders.Count > 0 && card.DefenderSoundTags.Length > 0)
		{
			List<string> list2 = new List<string>();
			int num2 = Array.IndexOf(card.DefenderSoundTags, "noequip");
			if (num2 == -1 && array != null)
			{
				list2.AddRange(array);
			}
			list2.AddRange(card.DefenderSoundTags);
			if (num2 != -1)
			{
				list2.RemoveAt(num2);
			}
			AudioAsset soundEffect2 = GetSoundEffect(list2.ToArray());
			audioAsset2 = soundEffect2;
		}
		if (audioAsset != null)
		{
			if (audioAsset.AutoRepeat)
			{
				audioAsset.RepeatCount = Mathf.Max((results != null) ? results[0].shotResults.Length : 0, 1);
			}
			AudioManager.Instance.PlayAsset(audioAsset, attackers[0].transform.position, 0f, pan);
		}
		if (audioAsset2 != null)
		{
			AudioManager.Instance.PlayAsset(audioAsset2, defenders[0].transform.position, defenderSoundDelay, pan2);
		}
		if (results == null)
		{
			return;
		}
		for (int i = 0; i < defenders.Count; i++)
		{
			PlayHitReactionSound(defenders[i], results[i], pan2);
		}
	}
}
