using System;
using System.Xml.Serialization;

namespace Derelicts
{
	[XmlRoot]
	public class EquipmentType : DatabaseEntry
	{
		[XmlElement]
		public DatabaseEntryRef<EquipmentType> ParentType { get; set; }
		[XmlElement]
		public bool IsWeaponType { get; set; }
		[XmlElement]
		public string Name { get; set; }

		/// <summary>
		/// Returns true if 'other' is the same equipment type or the parent type of this equipment type.
		/// </summary>
		/// <returns><c>true</c>, if this type is compatible with 'other', <c>false</c> otherwise.</returns>
		/// <param name="other">The EquipmentType to check.</param>
		public bool IsCompatibleWith(EquipmentType other)
		{
			if (other == null) {
				return false;
			}
			if (DatabaseID.Equals(other.DatabaseID)) {
				return true;
			}
			if (ParentType != null && ParentType.Entry.Equals(other)) {
				return true;
			}
			return false;
		}

		public bool Equals(EquipmentType other)
		{
			return DatabaseID.Equals(other.DatabaseID);
		}
	}
}
