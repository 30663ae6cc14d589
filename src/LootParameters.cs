using System.Collections.Generic;

namespace Derelicts
{
	public class LootParameters
	{
		public enum ModType { Any, Core, Extension }
	
		public string EnemyName { get; set; }		// who does this come from?
		
		public EquipmentType EquipmentType { get; set; }
		public ModType FixedModType { get; set; }

		public int MinModifiers { get; set; }

		public int Level { get; set; }
		public int MinLevel { get; set; }
		public int NumDropsRollBonus { get; set; }		// number of extra drops/rolls
		
		// used when generating items
		public List<string> NamePrefixes { get; set; }
		public int ItemLevel { get; set; }
	}
}
