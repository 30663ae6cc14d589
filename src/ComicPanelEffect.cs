/*
 * XML-serialized record for one comic-panel visual effect: its image file, anchoring, offsets,
 * scale, layer and sort order, tint, and the tags that select it.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Derelicts;

[XmlRoot]
public class ComicPanelEffect : DatabaseEntry
{
	[XmlElement]
	public string Filename { get; set; }

	[XmlElement]
	public ComicPanelEffectType Type { get; set; }

	[XmlElement]
	public AnchorType AnchorType { get; set; }

	[XmlElement]
	public string AnchorName { get; set; }

	[XmlElement]
	public float RandomOffsetRadius { get; set; }

	[XmlElement]
	public Vector2 FixedOffset { get; set; }

	[XmlElement]
	public Vector2 Scale { get; set; }

	[XmlElement]
	public string FixedLayer { get; set; }

	[XmlElement]
	public int SortingOrder { get; set; }

	[XmlArray]
	public string[] Tags { get; set; }

	[XmlElement]
	public Color Color { get; set; }

	public ComicPanelEffect()
	{
		// Scale starts at (1,1), so XML lacking Scale keeps unit size.
		Scale = Vector2.one;
	}
}
