/*
 * Describes one scene texture as an XML-serialized database entry: its texture path, a 1-based
 * layer, candidate anchors on each axis, a fixed position and tags. Helpers derive the resource
 * load path and an editor display name from TexturePath and test the tags.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Derelicts
{
/// <summary>
/// Background/Foreground scene texture asset.
/// </summary>
[XmlRootAttribute]
public class SceneAsset : DatabaseEntry
{
    // Resource path we're stored in
    private const string ResourcePath = "Assets/Resources/";

    // File path to user generated scene textures
    public const string SceneAssetPath = "Assets/Resources/Backgrounds";

    [XmlElement]
    public string TexturePath { get; set; }

    /// <summary>
    /// 1-based: SceneGenerator picks assets whose Layer equals its 0-based layer index plus one.
    /// </summary>
    [XmlElement]
    public int Layer { get; set; }

    public enum Anchor {
        None,
        Left,
        Right,
        Top,
        Bottom,
        Center,
        Fixed
    }

    /// <summary>
    /// Candidate anchors; SceneGenerator.SetLayer picks one at random from each axis array.
    /// </summary>
    [XmlArray]
    public Anchor[] AnchorX { get; set; }

    [XmlArray]
    public Anchor[] AnchorY { get; set; }

    /// <summary>
    /// Used only with Anchor.Fixed, as fractions of the view width and height, measured from the
    /// left and bottom edges.
    /// </summary>
    [XmlElement]
    public Vector2 FixedPosition { get; set; }

    /// <summary>
    /// Text-based list of tags.
    /// </summary>
    [XmlArray]
    [XmlArrayItem("Tag")]
    public string[] Tags { get; set; }

    /// <summary>
    /// Name to display for this asset in the editor.
    /// </summary>
    public string DisplayName {
        get {
            return GetDisplayName(TexturePath);
        }
    }

    public string GetResourcePath() {
        // Assumes TexturePath starts with ResourcePath; "Assets/Resources/Backgrounds/A/b.png"
        // becomes "Backgrounds/A/b".
        var res = TexturePath.Substring(ResourcePath.Length);
        return Path.ChangeExtension(res, null);
    }

    /// <summary>
    /// True if any given tag is present; null Tags or an empty tags array gives false.
    /// </summary>
    public bool MatchesTags(string[] tags) {
        for (var i = 0; i < tags.Length; i++) {
            if (Tags != null && Array.IndexOf(Tags, tags[i]) != -1)
                return true;
        }
        return false;
    }

    public bool MatchesAllTags(string[] tags) {
        // An asset without tags never matches, even when no tags are asked for.
        if (Tags == null || Tags.Length == 0)
            return false;

        for (var i = 0; i < tags.Length; i++) {
            if (Array.IndexOf(Tags, tags[i]) == -1)
                return false;
        }
        return true;
    }

    public static string GetDisplayName(string texturePath) {
        // The +1 also removes the separator after SceneAssetPath, so
        // "Assets/Resources/Backgrounds/A/b.png" gives "A/b"; only lowercase .png and .jpg endings
        // are dropped.
        var name = texturePath.Substring(SceneAssetPath.Length + 1);
        if (name.EndsWith(".png") || name.EndsWith(".jpg")) {
            name = name.Substring(0, name.Length - 4);
        }
        name = name.Replace("\\", "/");
        return name;
    }
}

}
