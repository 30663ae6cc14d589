/*
 * Database entry for a character class that scales each stat linearly with level. The stat list
 * for a level combines the class's own additive stats with those of its ability tree.
 */
using System.Xml.Serialization;

namespace Derelicts
{
	[XmlRoot]
	public class CharacterClass : DatabaseEntry
	{
		[XmlElement]
		public string Name { get; set; }
		[XmlElement]
		public string Description { get; set; }
		[XmlElement]
		public DatabaseEntryRef<AbilityTree> AbilityTree { get; set; }
		[XmlArrayItem(ElementName = "EquipmentType", IsNullable = true)]
		[XmlArray]
		public DatabaseEntryRef<EquipmentType>[] EquipmentSlotTypes { get; set; }
		[XmlArrayItem("ClassStat")]
		[XmlArray]
		public CharacterClassStat[] Stats { get; set; }

		public float GetStatForLevel(StatType statType, int level)
		{
			foreach (var stat in Stats) {
				if (stat.StatType == statType) {
					// Level 1 gives the base value, so base 10, increase 2 and level 4 give 10 +
					// 2*3 = 16; the first matching stat wins.
					return stat.BaseValue + stat.IncreasePerLevel * (level - 1);
				}
			}
			return 0;
		}

		public System.Collections.Generic.List<Stat> GetStatsForLevel(int level)
		{
			var stats = new System.Collections.Generic.List<Stat>();
			foreach (var stat in Stats) {
				stats.Add(new Stat() { StatType = stat.StatType, ModifierType = StatModifierType.Add, Value = stat.BaseValue + stat.IncreasePerLevel * (level - 1) });
			}
			stats.AddRange(AbilityTree.Entry.GetStatsForLevel(level));
			return stats;
		}
	}
}
