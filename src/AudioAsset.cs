/*
 * Describes one audio clip as an XML-serializable database record with playback settings and tags.
 * It can test whether the clip has a set of tags and build its resource path.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;

namespace Derelicts
{
    [XmlRoot]
    public class AudioAsset : DatabaseEntry
    {
        [XmlElement]
        public string AssetPath { get; set; }

        [XmlElement]
        public float Volume { get; set; }

        [XmlElement]
        public AudioMixerType Mixer { get; set; }

        [XmlElement]
        public bool AutoRepeat { get; set; }

        [XmlElement]
        public int RepeatCount { get; set; }

        [XmlElement]
        public float RepeatInterval { get; set; }

        [XmlElement]
        public float Pitch { get; set; }

        [XmlElement]
        public float Pan { get; set; }

        [XmlArray]
        public string[] Tags { get; set; }

        public bool MatchesTags(string[] tags)
        {
            // Every requested tag must appear in Tags, compared ignoring case; an empty request
            // matches any asset.
            foreach (var t in tags)
            {
                if (Tags == null || System.Array.FindIndex (Tags, tag => string.Equals(tag, t, System.StringComparison.OrdinalIgnoreCase)) == -1)
                {
                    return false;
                }
            }

            return true;
        }

        public string GetResourcePath()
        {
            var path = System.IO.Path.Combine("Audio/ComicPanelSounds", AssetPath);
            // Drops the extension; for example, an AssetPath of "open.wav" yields the folder path
            // joined with "open".
            return System.IO.Path.ChangeExtension(path, null);
        }
    }
}
