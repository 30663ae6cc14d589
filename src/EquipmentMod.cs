/*
 * Unity asset describing an equipment mod: its type, core flag, level, stats, cards, card
 * replacements, status effects, icon, effect tags and prices. Properties expose these values to
 * the inventory and equipment code. Unset prices fall back to values derived from level, the
 * description is built from the stats, and the equipment type reference is resolved lazily from
 * the stored id.
 */
using PixelCrushers.DialogueSystem;
using Language.Lua;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Derelicts
{
	[CreateAssetMenu(menuName="Derelicts/Equipment Mod")]
	public class EquipmentMod : ScriptableObject, IStatSource, IDragAndDropObject, IInventoryItem
	{
		[SerializeField]
		private string _name;
		[SerializeField]
		private string _equipmentTypeId;
		[SerializeField]
		private bool _isCore;
		[SerializeField]
		private List<EquipmentCard> _cards = new List<EquipmentCard>();
		[SerializeField]
		private List<EquipmentReplaceCard> _replaceCards = new List<EquipmentReplaceCard>();
		[SerializeField]
		private int _level;
		[SerializeField]
		private Stat[] _stats;
		[SerializeField]
		private StatusEffect[] _statusEffects = new StatusEffect[0];
		[SerializeField]
		private Sprite _icon;
		[SerializeField]
		private string[] _attackerEffectTags = new string[0];
		[SerializeField]
		private string[] _defenderEffectTags = new string[0];
		[SerializeField]
		private int _buyPrice;
		[SerializeField]
		private int _sellPrice;

		/// <summary>
		/// Cached reference that stays null until EquipmentType is first read or set; it is not
		/// serialized.
		/// </summary>
		private DatabaseEntryRef<EquipmentType> _typeRef = null;

		/// <summary>
		/// Stats are cloned one by one, and the card list and status effect array get new
		/// containers. ReplaceCards and the tag arrays are shared with the original, so editing
		/// them in place changes both objects.
		/// </summary>
		public EquipmentMod Clone()
		{
			EquipmentMod copy = ScriptableObject.CreateInstance<EquipmentMod>();
			copy.Id = Id;
			copy.Name = Name;
			copy.EquipmentType = EquipmentType;
			copy.IsCore = IsCore;
			copy.Level = Level;
			copy.Cards = new List<EquipmentCard>(Cards);
			copy.ReplaceCards = this.ReplaceCards;
			var newStats = new Stat[this.Stats.Length];
			for (int i = 0; i < this.Stats.Length; i++) {
				newStats[i] = this.Stats[i].Clone();
			}
			copy.Stats = newStats;
			copy.StatusEffects = new StatusEffect[StatusEffects.Length];
			System.Array.Copy(StatusEffects, copy.StatusEffects, StatusEffects.Length);
			copy.Icon = Icon;
			copy.AttackerEffectTags = AttackerEffectTags;
			copy.DefenderEffectTags = DefenderEffectTags;
			copy._buyPrice = _buyPrice;
			copy._sellPrice = _sellPrice;
			return copy;
		}

		public int Id { get; set; }

		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public string Description {
			get {
				var result = new StringBuilder();
				foreach (var stat in _stats) {
					// Each stat adds one line, and the text ends with a trailing newline.
					result.Append(stat.GetDescription(!IsCore));
					result.Append("\n");
				}
				return result.ToString();
			}
		}

		public int BuyPrice
		{
			get {
				// Zero means unset, so a level 3 mod with no buy price costs 300.
				return _buyPrice != 0 ? _buyPrice : Level * 100;
			}
			set {
				_buyPrice = value;
			}
		}

		public int SellPrice
		{
			get {
				// An unset sell price is a fifth of the buy price, using integer division: buy 300
				// gives 60, and buy 104 gives 20.
				return _sellPrice != 0 ? _sellPrice : BuyPrice / 5;
			}
			set {
				_sellPrice = value;
			}
		}

		public bool HasBeenInspected { get; set; }

		public bool Use()
		{
			return false;
		}

		public IInventoryItem OnPickup()
		{
			return this;
		}

		public DatabaseEntryRef<EquipmentType> EquipmentType 
		{
			get {
				// Built on first read from _equipmentTypeId and then cached. The setter rebuilds
				// it, which keeps the id string and the cached reference in step.
				if (_typeRef == null) {
					_typeRef  = new DatabaseEntryRef<EquipmentType>(ID.GetID(_equipmentTypeId));
				}
				return _typeRef;
			}
			set {
				// Converts the given reference to its ID string for serialization, then resolves a
				// new reference from that string.
				_equipmentTypeId = ((ID)value).ToString();
				_typeRef = new DatabaseEntryRef<EquipmentType>(ID.GetID(_equipmentTypeId));
			}
		}

		public bool IsCore {
			get {
				return _isCore;
			}
			set {
				_isCore = value;
			}
		}

		public int Level
		{
			get {
				return _level;
			}
			set {
				_level = value;
			}
		}

		public List<EquipmentCard> Cards
		{
			get {
				return _cards;
			}
			set {
				_cards = value;
			}
		}

		public List<EquipmentReplaceCard> ReplaceCards
		{
			get {
				return _replaceCards;
			}
			set {
				_replaceCards = value;
			}
		}

		public Stat[] Stats {
			get {
				return _stats;
			}
			set {
				_stats = value;
			}
		}

		public StatusEffect[] StatusEffects
		{
			get {
				return _statusEffects;
			}
			set {
				_statusEffects = value;
			}
		}

		public Sprite Icon {
			get {
				return _icon;
			}
			set {
				_icon = value;
			}
		}

		public Sprite InventoryIcon {
			get {
				return Icon;
			}
		}

		public string[] AttackerEffectTags
		{
			get {
				return _attackerEffectTags;
			}
			set {
				_attackerEffectTags = value;
			}
		}

		public string[] DefenderEffectTags
		{
			get {
				return _defenderEffectTags;
			}
			set {
				_defenderEffectTags = value;
			}
		}

		/// <summary>
		/// The equipment this item is part of.
		/// </summary>
		public Equipment Equipment { get; set; }
	}
}
