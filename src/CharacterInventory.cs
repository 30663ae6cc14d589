/*
 * Holds a character's four equipment pieces and answers queries over them: finding a piece by its
 * type or parent type, choosing the highest-damage weapon, and gathering mod stats, support stats,
 * shield and tool attack stats, and cards. Initialize must run before the weapon and attack-stat
 * queries, because it initializes each equipped piece, and that builds the piece's Stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
	public class CharacterInventory
	{
		public CharacterInventory()
		{
			Equipment = new Equipment[4];
		}

		public Equipment[] Equipment { get; set; }

		public DatabaseEntryRef<EquipmentType>[] AllowedEquipmentTypes { get; set; }

		public void Initialize()
		{
			if (AllowedEquipmentTypes == null) {
				AllowedEquipmentTypes = new DatabaseEntryRef<EquipmentType>[4];
			}
			foreach (var equipment in Equipment) {
				if (equipment != null) {
					equipment.Initialize();
				}
			}
		}

		public Equipment GetEquipment(string equipmentTypeId)
		{
			foreach (var equipment in Equipment) {
				if (equipment == null || equipment.Type == null) {
					continue;
				}
				// Matches the piece's own type or its parent type, so asking for a parent type
				// finds any subtype.
				if (equipment.Type.Entry.DatabaseID == ID.GetID(equipmentTypeId) ||
				    (equipment.Type.Entry.ParentType != null && equipment.Type.Entry.ParentType.Entry.DatabaseID == ID.GetID(equipmentTypeId))) {
					return equipment;
				}
			}
			return null;
		}

		public Equipment GetBestWeapon(string typeId)
		{
			Equipment best = null;
			float bestDamage = 0;
			foreach (var equipment in Equipment) {
				if (equipment == null || equipment.Type == null) {
					continue;
				}
				// A null or empty typeId accepts every piece.
				if (string.IsNullOrEmpty(typeId) || equipment.Type.Entry.DatabaseID == ID.GetID(typeId) || (equipment.Type.Entry.ParentType != null && equipment.Type.Entry.ParentType.Entry.DatabaseID == ID.GetID(typeId))) {
					// The first matching piece is taken even at zero damage. Later pieces replace
					// it only with strictly higher Damage, so a tie keeps the earlier slot.
					if (best == null || equipment.Stats.GetValue(StatType.Damage) > bestDamage) {
						bestDamage = equipment.Stats.GetValue(StatType.Damage);
						best = equipment;
					}
				}
			}
			return best;
		}

		public List<Derelicts.Stat> GetAllStats()
		{
			if (Equipment == null) {
				return null;
			}
			var stats =
				from e in Equipment where e != null
				from m in e.Mods where m != null
				from s in m.Stats
				select s;
			return stats.ToList();
		}

		public Stats GetSupportStats()
		{
			if (Equipment == null) {
				return null;
			}
			var mods =
				from e in Equipment where e != null
				from m in e.Mods where m != null
				select m;
			var allStats =
				from m in mods
				from s in m.Stats
				where s.StatType.IsSupport()
				select s;
			var stats = new Stats();
			stats.AddStats(allStats);
			return stats;
		}

		/// <summary>
		/// Adds only the non-support attack stats of the shield and tool pieces. Either piece may
		/// be absent and then adds nothing.
		/// </summary>
		public Stats GetBonusAttackStats()
		{
			if (Equipment == null) {
				return null;
			}
			var stats = new Stats();
			var shield = GetEquipment("Equipment_Shield");
			var tool = GetEquipment("Equipment_Tool");
			if (shield != null) {
				stats.AddStats(shield.GetAttackStats());
			}
			if (tool != null) {
				stats.AddStats(tool.GetAttackStats());
			}
			return stats;
		}

		public List<Card> GetAllCards()
		{
			if (Equipment == null) {
				return null;
			}
			var cards =
				from e in Equipment
				where e != null
				from c in e.CreateCards()
				select c;
			return cards.ToList();
		}
	}
}
