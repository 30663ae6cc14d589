/*
 * Enumerations for Spriter file, object and variable types, marked for XML serialization so
 * element text such as sprite or bone maps to members. Image has no XmlEnum, so it matches by its
 * member name.
 */
using System;
using System.Xml.Serialization;

namespace SpriterDotNet {

	[Serializable]
	public enum SpriterFileType {
		Image,
		[XmlEnum("sound")]
		Sound
	}

	[Serializable]
	public enum SpriterObjectType {
		[XmlEnum("sprite")]
		Sprite,
		[XmlEnum("bone")]
		Bone,
		[XmlEnum("box")]
		Box,
		[XmlEnum("point")]
		Point,
		[XmlEnum("sound")]
		Sound,
		[XmlEnum("entity")]
		Entity,
		[XmlEnum("variable")]
		Variable
	}

	[Serializable]
	public enum SpriterVarType {
		[XmlEnum("string")]
		String,
		[XmlEnum("int")]
		Int,
		[XmlEnum("float")]
		Float
	}
}
