using System;
using System.Xml.Serialization;

namespace Derelicts
{
	//
	// Optional properties for an equipment mod
	// These define where (if at all) the mod can be installed
	//

	// If true, this is a core mod; if false, an extension
	[ItemProperty(Name = "Is Core Mod")]
	public class IsCoreModProperty : ItemProperty
	{
		public IsCoreModProperty() { }
		protected IsCoreModProperty(IsCoreModProperty other) {
			IsCoreMod = other.IsCoreMod;
		}

		public bool IsCoreMod { get; set; }

		public override System.Object Clone() {
			return new IsCoreModProperty(this);
		}
	}
}
