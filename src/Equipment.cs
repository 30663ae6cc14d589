/*
 * A piece of equipment built from a slot array of inventory items. Slot 0 holds the core mod,
 * which fixes the equipment type, and later slots hold extension mods that must be compatible with
 * it. Stats, cards, card replacements and status effects are all gathered from the mods.
 * InitializeTemplateMods or the Mods setter fills the slots, and Initialize links each mod back to
 * this piece and creates Stats. SetCoreMod and SetExtensionMod rerun RecalculateStats, which
 * passes each stat through Lua ability hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Language.Lua;

namespace Derelicts
{
	[CreateAssetMenuAttribute(menuName="Derelicts/Equipment")]
	public class Equipment : ScriptableObject, IStatSource, ICardSource
	{
		public const int DefaultSlots = 5;

		[InventoryItem(equipmentOnly = true)]
		[SerializeField]
		private string[] _itemIds;
		[SerializeField]
		private string _name;
		private InventoryItem[] _mods;

		public Character Character { get; set; }

		/// <summary>
		/// The copy carries only the name and a fresh item-id array. Its mods are not copied, so
		/// the copy needs InitializeTemplateMods or Mods set before use.
		/// </summary>
		public Equipment Clone()
		{
			Equipment copy = ScriptableObject.CreateInstance<Equipment>();
			copy.Name = _name;
			var array = new string[_itemIds.Length];
			System.Array.Copy(_itemIds, array, _itemIds.Length);
			copy.ItemIds = array;
			return copy;
		}

		public string Name
		{
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public DatabaseEntryRef<EquipmentType> Type
		{
			get {
				// The type comes from the core mod in slot 0. With no core mod it is null, and
				// inventory searches skip such pieces.
				return _mods[0] != null ? _mods[0].EquipmentType : null;
			}
		}

		public InventoryItem[] Mods
		{
			get {
				return _mods;
			}
			set {
				_mods = value;
			}
		}

		public string[] ItemIds
		{
			get {
				return _itemIds;
			}
			set {
				_itemIds = value;
			}
		}

		public Stats Stats { get; private set; }

		public EquipmentCard[] Cards
		{
			get {
				var result = new List<EquipmentCard>();
				foreach (var mod in _mods) {
					if (mod != null) {
						var prop = mod.GetProperty<CardsProperty>();
						if (prop != null) {
							result.AddRange(prop.Cards);
						}
					}
				}
				return result.ToArray();
			}
		}

		public Dictionary<string, string> GetCardReplacements()
		{
			var replacements = new Dictionary<string, string>();
			foreach (var mod in _mods) {
				if (mod == null) {
					continue;
				}
				var prop = mod.GetProperty<ReplaceCardsProperty>();
				if (prop != null) {
					foreach (var replacement in prop.ReplaceCards) {
						// When two mods replace the same card id, the later mod wins.
						replacements[replacement.cardId1] = replacement.cardId2;
					}
				}
			}
			return replacements;
		}

		public List<Card> CreateCards()
		{
			var replacements = GetCardReplacements();
			var cards = new List<Card>();
			foreach (var mod in _mods) {
				if (mod == null) {
					continue;
				}
				cards.AddRange(mod.CreateCards(replacements));
			}
			return cards;
		}

		public void InitializeTemplateMods(int numberOfSlots = DefaultSlots)
		{
			_mods = new InventoryItem[numberOfSlots];
			// Item ids map to slots by index, so _itemIds must be no longer than numberOfSlots. An
			// empty id leaves its slot empty.
			for (int i = 0; i < _itemIds.Length; i++) {
				if (!string.IsNullOrEmpty(_itemIds[i])) {
					_mods[i] = InventoryItem.CreateItem(_itemIds[i]);
				}
			}
		}

		public void Initialize(int numberOfSlots = DefaultSlots)
		{
			if (_mods == null) {
				_mods = new InventoryItem[numberOfSlots];
			}
			this.Stats = new Stats();
			for (int i = 0; i < _mods.Length; i++) {
				if (_mods[i] != null) {
					_mods[i].UpdateIcon();
					_mods[i].Equipment = this;
					_mods[i].HasBeenInspected = true;
				}
			}
			RecalculateStats();
		}

		private class AbilityHook
		{
			public Character abilityOwner;
			public CharacterAbility ability;
			public int rank;
			public LuaFunction hook;
		}

		public void RecalculateStats()
		{
			var abilityHooks = new List<AbilityHook>();
			// Hooks are collected from every ability of every character in the game state, not
			// only from this piece's owner. One character's abilities can therefore change another
			// character's equipment stats.
			foreach (var character in GameManager.State.Characters) {
				foreach (var ownedAbility in character.Abilities.Values) {
					var func = Lua.Environment.GetValue(ownedAbility.ability.LuaStatFunction) as LuaFunction;
					if (func != null) {
						abilityHooks.Add(new AbilityHook() {
							abilityOwner = character,
							ability = ownedAbility.ability,
							rank = ownedAbility.rank,
							hook = func
						});
					}
				}
			}

			Stats.Clear();
			foreach (var mod in _mods) {
				if (mod != null) {
					var prop = mod.GetProperty<StatsProperty>();
					if (prop != null) {
						var newStats = new List<Stat>();
						foreach (var modStat in prop.Stats) {
							Stat copy = modStat.Clone();
							copy.Source = mod;
							// Hooks apply only while the owner is in the game state. Each hook
							// receives the ability owner, this owner, the stat type, the current
							// value, the modifier type and the source item. Its numeric result
							// becomes the new value, so the hooks chain in order.
							if (GameManager.State.Characters.Contains(Character)) {
								foreach (var abilityHook in abilityHooks) {
									LuaWrappers.PushCurrentAbility(abilityHook.ability, abilityHook.rank);
									var statValues = new LuaValue[] {
										LuaWrappers.Character(abilityHook.abilityOwner),
										LuaWrappers.Character(Character),
										new LuaNumber((int)copy.StatType),
										new LuaNumber(copy.Value),
										new LuaNumber((int)copy.ModifierType),
										LuaWrappers.InventoryItem(copy.Source as InventoryItem)
									};
									LuaValue result = abilityHook.hook.Invoke(statValues);
									copy.Value = (float)((LuaNumber)result).Number;
									copy.Ability = abilityHook.ability;
									LuaWrappers.PopCurrentAbility();
								}
							}
							newStats.Add(copy);
						}
						// FinalStats keeps each mod's post-hook stats on its StatsProperty,
						// alongside the combined Stats.
						prop.FinalStats = newStats.ToArray();
						Stats.AddStats(newStats);
					}
				}
			}
		}

		public Stats GetAttackStats()
		{
			// Reads Stats, so Initialize must have run first. Support stats are left out.
			var stats = Stats.fixedStats.Where(s => !s.StatType.IsSupport());
			var result = new Stats();
			result.AddStats(stats);
			return result;
		}

		public StatusEffect[] GetStatusEffects()
		{
			var statusEffects = new StatusEffect[0];
			foreach (var mod in _mods) {
				if (mod != null) {
					var prop = mod.GetProperty<StatusEffectsProperty>();
					if (prop != null) {
						statusEffects = StatusEffect.CombineEffects(statusEffects, prop.StatusEffects);
					}
				}
			}
			return statusEffects;
		}

		public void SetCoreMod(InventoryItem mod)
		{
			UnityEngine.Debug.Log("setcoremod " + mod);
			if (_mods[0] != null) {
				_mods[0].Equipment = null;
			}
			_mods[0] = mod;
			if (_mods[0] != null) {
				_mods[0].Equipment = this;
			}
			// A new core drops every extension that is not compatible with it, and a null core
			// drops all extensions. Each dropped extension is unlinked from this piece.
			for (int i = 1; i < _mods.Length; i++) {
				if (_mods[i] == null) {
					continue;
				}
				UnityEngine.Debug.Log("check extension " + i + " " + _mods[i]);
				if (mod == null || !_mods[i].IsCompatibleWith(mod)) {
					_mods[i].Equipment = null;
					_mods[i] = null;
				}
			}
			RecalculateStats();
		}

		public bool SetExtensionMod(int index, InventoryItem mod)
		{
			// An extension needs a core in slot 0 and must be compatible with it. A rejected mod
			// returns false and changes nothing, while a null mod clears the slot.
			if (mod != null && _mods[0] == null) {
				return false;
			}
			if (mod != null && !mod.IsCompatibleWith(_mods[0])) {
				return false;
			}
			if (_mods[index] != null) {
				_mods[index].Equipment = null;
			}
			_mods[index] = mod;
			if (_mods[index] != null) {
				_mods[index].Equipment = this;
			}
			RecalculateStats();
			return true;
		}

		public bool SetMod(int index, InventoryItem mod)
		{
			if (index == 0) {
				SetCoreMod(mod);
				return true;
			}
			return SetExtensionMod(index, mod);
		}
	}
}
