/*
 * XML database entry describing a template for equipment mods: its type, core flag, level range,
 * tags, and a list of stat ranges that each carry a chance. CopyTo gives another template these
 * values, with its own tag array and stat entries.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Derelicts
{
	[XmlRoot]
	public class EquipmentModTemplate : DatabaseEntry
	{
		[XmlElement]
		public string Name { get; set; }
		[XmlElement]
		public DatabaseEntryRef<EquipmentType> EquipmentType { get; set; }
		[XmlElement]
		public bool IsCore { get; set; }
		[XmlElement]
		public int MinLevel { get; set; }
		[XmlElement]
		public int MaxLevel { get; set; }
		[XmlArray]
		[XmlArrayItem("Tag")]
		public string[] Tags { get; set; }

		[System.Serializable]
		public class StatMod
		{
			[XmlElement]
			public int Chance { get; set; }
			[XmlElement]
			public StatType Stat { get; set; }
			[XmlElement]
			public StatModifierType Type { get; set; }
			[XmlElement]
			public float MinValue { get; set; }
			[XmlElement]
			public float MaxValue { get; set; }
			/// <summary>
			/// Copies each field by value, so a cloned entry can be edited without touching the
			/// source.
			/// </summary>
			public StatMod Clone()
			{
				return new StatMod() {
					Chance = this.Chance,
					Stat = this.Stat,
					Type = this.Type,
					MinValue = this.MinValue,
					MaxValue = this.MaxValue
				};
			}
		}

		[XmlArray]
		public StatMod[] Stats { get; set; }

		public void CopyTo(EquipmentModTemplate copy)
		{
			copy.Name = Name;
			copy.EquipmentType = EquipmentType;
			copy.IsCore = IsCore;
			copy.MinLevel = MinLevel;
			copy.MaxLevel = MaxLevel;
			if (Tags != null) {
				copy.Tags = (string[])Tags.Clone();
			}
			// A null Tags or Stats here leaves the target's existing array in place rather than
			// clearing it.
			if (Stats != null) {
				copy.Stats = new StatMod[Stats.Length];
				for (int i = 0; i < Stats.Length; i++) {
					copy.Stats[i] = Stats[i].Clone();
				}
			}
		}
	}
}
