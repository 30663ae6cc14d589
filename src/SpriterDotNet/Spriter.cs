/*
 * Maps the XML layout of a Spriter animation file onto plain classes for XmlSerializer. A
 * spriter_data root holds folders of image files, a tag list, and entities with object infos,
 * character maps, animations and variable definitions. Constructors set defaults because
 * XmlSerializer calls the parameterless constructor first and then writes only the attributes
 * present, so an omitted attribute keeps the constructor's value. Config stands apart and only
 * carries feature switches.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SpriterDotNet
{
    /// <summary>
    /// A new Config has metadata, variables, tags, events, sounds and pooling all enabled; any of
    /// them must be switched off explicitly.
    /// </summary>
    public class Config
    {
        public Config()
        {
            MetadataEnabled = true;
            VarsEnabled = true;
            TagsEnabled = true;
            EventsEnabled = true;
            SoundsEnabled = true;

            PoolingEnabled = true;
        }

        public bool MetadataEnabled { get; set; }
        public bool VarsEnabled { get; set; }
        public bool TagsEnabled { get; set; }
        public bool EventsEnabled { get; set; }
        public bool SoundsEnabled { get; set; }

        public bool PoolingEnabled { get; set; }
    }

    [Serializable()]
    [XmlRoot("spriter_data")]
    public class Spriter
    {
        /// <summary>
        /// XmlElement on an array maps repeated child elements with no wrapper, so every folder
        /// element directly under spriter_data becomes one entry.
        /// </summary>
        [XmlElement("folder")]
        public SpriterFolder[] Folders;

        [XmlElement("entity")]
        public SpriterEntity[] Entities;

        /// <summary>
        /// XmlArray with XmlArrayItem instead expects a tag_list wrapper whose i children form the
        /// array.
        /// </summary>
        [XmlArray("tag_list"), XmlArrayItem("i")]
        public SpriterElement[] Tags;
    }

    [Serializable()]
    public class SpriterFolder : SpriterElement
    {
        [XmlElement("file")]
        public SpriterFile[] Files;
    }

    [Serializable()]
    public class SpriterFile : SpriterElement
    {
        [XmlAttribute("type")]
        public SpriterFileType Type;

        [XmlAttribute("pivot_x")]
        public float PivotX;

        [XmlAttribute("pivot_y")]
        public float PivotY;

        [XmlAttribute("width")]
        public int Width;

        [XmlAttribute("height")]
        public int Height;

        public SpriterFile()
        {
            // Default values when pivot_x and pivot_y are omitted
            PivotX = 0f;
            PivotY = 1f;
        }
    }

    [Serializable()]
    public class SpriterEntity : SpriterElement
    {
        [NonSerialized]
        public Spriter Spriter;

        [XmlElement("obj_info")]
        public SpriterObjectInfo[] ObjectInfos;

        [XmlElement("character_map")]
        public SpriterCharacterMap[] CharacterMaps;

        [XmlElement("animation")]
        public SpriterAnimation[] Animations;

        [XmlArray("var_defs"), XmlArrayItem("i")]
        public SpriterVarDef[] Variables;
    }

    [Serializable()]
    public class SpriterObjectInfo : SpriterElement
    {
        [XmlAttribute("type")]
        public SpriterObjectType ObjectType;

        [XmlAttribute("w")]
        public float Width;

        [XmlAttribute("h")]
        public float Height;

        [XmlAttribute("pivot_x")]
        public float PivotX;

        [XmlAttribute("pivot_y")]
        public float PivotY;

        [XmlArray("var_defs"), XmlArrayItem("i")]
        public SpriterVarDef[] Variables;
    }

    [Serializable()]
    public class SpriterMainlineKey : SpriterKey
    {
        [XmlElement("bone_ref")]
        public SpriterRef[] BoneRefs;

        [XmlElement("object_ref")]
        public SpriterObjectRef[] ObjectRefs;
    }

    [Serializable()]
    public class SpriterRef : SpriterElement
    {
        [XmlAttribute("parent")]
        public int ParentId;

        [XmlAttribute("timeline")]
        public int TimelineId;

        [XmlAttribute("key")]
        public int KeyId;

        /// <summary>
        /// A ref without a parent attribute keeps ParentId -1 rather than 0, so it stays distinct
        /// from a ref whose parent is element 0.
        /// </summary>
        public SpriterRef()
        {
            ParentId = -1;
        }
    }

    [Serializable()]
    public class SpriterObjectRef : SpriterRef
    {
        [XmlAttribute("z_index")]
        public int ZIndex;   
    }

    [Serializable()]
    public class SpriterTimeline : SpriterElement
    {
        [XmlAttribute("object_type")]
        public SpriterObjectType ObjectType;

        [XmlAttribute("obj")]
        public int ObjectId;

        [XmlElement("key")]
        public SpriterTimelineKey[] Keys;

        [XmlElement("meta")]
        public SpriterMeta Meta;
    }
   
    [Serializable()]
    public class SpriterTimelineKey : SpriterKey
    {
        [XmlAttribute("spin")]
        public int Spin;
        
        /// <summary>
        /// A timeline key fills BoneInfo from a bone child or ObjectInfo from an object child; the
        /// field for the missing element stays null.
        /// </summary>
        [XmlElement("bone", typeof(SpriterSpatial))]
        public SpriterSpatial BoneInfo;

        [XmlElement("object", typeof(SpriterObject))]
        public SpriterObject ObjectInfo;

        /// <summary>
        /// Spin defaults to 1 when the attribute is absent; only keys that state spin override it.
        /// </summary>
        public SpriterTimelineKey()
        {
            Spin = 1;
        }
    }
    
    [Serializable()]
    public class SpriterSpatial
    {
        [XmlAttribute("x")]
        public float X;
        
        [XmlAttribute("y")]
        public float Y;
        
        [XmlAttribute("angle")]
        public float Angle;
        
        [XmlAttribute("scale_x")]
        public float ScaleX;
        
        [XmlAttribute("scale_y")]
        public float ScaleY;
        
        [XmlAttribute("a")]
        public float Alpha;

        /// <summary>
        /// Scale and alpha default to 1, so an element that omits scale_x, scale_y or a keeps full
        /// scale and full alpha, while position and angle default to 0.
        /// </summary>
        public SpriterSpatial()
        {
            ScaleX = 1f;
            ScaleY = 1f;
            Alpha = 1f;
        }
    }
}
