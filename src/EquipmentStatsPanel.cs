/*
 * Builds a rich-text summary of initiative and weapon damage for a Character or a CombatUnit. Both
 * entry points store the inventory in _inventory first, because AppendWeaponStats reads bonus
 * attack stats from it. Slot 0 gets a weapon block whenever it has a type, and slot 1 only when
 * its type is a weapon type. Each block shows the multiplied damage range, then the base damage
 * and the remaining non-status stats in a smaller font.
 */
using UnityEngine;
using TMPro;
using System.Text;
using UnityEngine.EventSystems;

namespace Derelicts
{
    public class EquipmentStatsPanel : MonoBehaviour
    {
        public TextMeshProUGUI text;

        public CombatUnit Unit { get; private set; }

        private CharacterInventory _inventory;

        public void SetCharacter(Character c)
        {
            if (c == null)
            {
                // A null character clears the text but leaves Unit and _inventory as they were.
                text.text = null;
                return;
            }
            _inventory = c.Inventory;
            var stats = c.Stats;
            var str = new System.Text.StringBuilder();
            str.Append(string.Format("Initiative: {0}\n", Stats.RoundToInt(stats[StatType.Initiative])));
            if (c.Inventory.Equipment[0] != null && c.Inventory.Equipment[0].Type != null)
            {
                AppendWeaponStats(stats, 0, c.Inventory.Equipment[0], str);
            }
            if (c.Inventory.Equipment[1] != null && c.Inventory.Equipment[1].Type != null && c.Inventory.Equipment[1].Type.Entry.IsWeaponType)
            {
                AppendWeaponStats(stats, 1, c.Inventory.Equipment[1], str);
            }
            text.text = str.ToString();
        }

        /// <summary>
        /// Unlike SetCharacter, this also records the unit in Unit.
        /// </summary>
        public void SetUnit(CombatUnit unit)
        {
            if (unit == null)
            {
                text.text = null;
                return;
            }
            Unit = unit;
            _inventory = unit.Inventory;
            var str = new System.Text.StringBuilder();
            str.Append(string.Format("Initiative: {0}\n", Stats.RoundToInt(unit.Stats[StatType.Initiative])));
            if (unit.Inventory.Equipment[0] != null && unit.Inventory.Equipment[0].Type != null)
            {
                AppendWeaponStats(unit.Stats, 0, unit.Inventory.Equipment[0], str);
            }
            if (unit.Inventory.Equipment[1] != null && unit.Inventory.Equipment[1].Type != null && unit.Inventory.Equipment[1].Type.Entry.IsWeaponType)
            {
                AppendWeaponStats(unit.Stats, 1, unit.Inventory.Equipment[1], str);
            }
            text.text = str.ToString();
        }

        void AppendWeaponStats(Stats supportStats, int slot, Equipment equipment, System.Text.StringBuilder contents)
        {
            // Equipment without a core mod adds nothing, and neither does one whose combined stats
            // lack Damage.
            if (equipment == null || equipment.Mods[0] == null) return;
            var stats = equipment.GetAttackStats();
            // Inventory-wide bonus attack stats are merged in before anything is read.
            stats.AddStats(_inventory.GetBonusAttackStats());
            var all = stats.GetAllStats();
            if (!all.ContainsKey(StatType.Damage)) return;

            float smallSize = text.fontSize - 2;
            // For example, Damage 10, DamageRange 4 and multiplier 1.5 give "DMG: 15 - 21" and
            // "Base Damage: 10 - 14".
            int damage = Stats.RoundToInt(all[StatType.Damage] * stats.GetDamageMultiplier());
            if (all.ContainsKey(StatType.DamageRange))
            {
                int max = Stats.RoundToInt((all[StatType.Damage] + all[StatType.DamageRange]) * stats.GetDamageMultiplier());
                contents.Append(string.Format("WEAPON {0} DMG: {1} - {2}\n", slot + 1, damage, max));
                // The size tag opened here stays open through the stat lines and is closed after
                // the loop.
                contents.Append(string.Format("<size={0}>Base Damage: {1} - {2}\n",
                    smallSize, Stats.RoundToInt(all[StatType.Damage]), Stats.RoundToInt(all[StatType.Damage] + all[StatType.DamageRange])));
            }
            else
            {
                contents.Append(string.Format("WEAPON {0} DMG: {1}\n", slot + 1, damage));
                contents.Append(string.Format("<size={0}>Base Damage: {1}\n",
                    smallSize, Stats.RoundToInt(all[StatType.Damage])));
            }

            foreach (var stat in all)
            {
                // Status effects and the two damage stats already shown are skipped.
                if (StatusEffect.IsStatusEffect(stat.Key) || stat.Key == StatType.Damage || stat.Key == StatType.DamageRange)
                    continue;

                contents.Append(Stat.MakeDescription(stat.Key, stat.Value, false));
                contents.Append("\n");
            }

            contents.Append("</size>\n");
        }
    }
}
