// Stand-in for the SpriterDotNet library types that the project's own src/SpriterDotNet (the XmlSerializer
// model of a Spriter file and its provider interfaces) refers to but does not define. Elements carry the
// id and name attributes of the Spriter XML, keys their id and time; the rest only need to exist
// (SpriterObject stands alone: its library base, SpriterSpatial, is the project's own class in src/).
using System;
using System.Xml.Serialization;

namespace SpriterDotNet
{
    [Serializable]
    public class SpriterElement
    {
        [XmlAttribute("id")]
        public int Id;

        [XmlAttribute("name")]
        public string Name;
    }

    [Serializable]
    public class SpriterKey
    {
        [XmlAttribute("id")]
        public int Id;

        [XmlAttribute("time")]
        public float Time;
    }

    [Serializable]
    public class SpriterCharacterMap : SpriterElement
    {
    }

    [Serializable]
    public class SpriterAnimation : SpriterElement
    {
    }

    [Serializable]
    public class SpriterVarDef : SpriterElement
    {
    }

    [Serializable]
    public class SpriterObject
    {
    }

    [Serializable]
    public class SpriterMeta
    {
    }

    public class FrameData
    {
    }
}
