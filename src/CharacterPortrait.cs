/*
 * Database entry for a tagged portrait image, with helpers that load its texture from Resources
 * and pick a random portrait that matches the given tags and that no current character already
 * uses.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

namespace Derelicts
{
	[XmlRoot]
	public class CharacterPortrait : DatabaseEntry
	{
		[XmlElement]
		public string AssetPath { get; set; }
		[XmlElement]
		public string[] Tags { get; set; }

		/// <summary>
		/// Every requested tag must appear in Tags, compared case-insensitively. An untagged
		/// portrait never matches, and a null request matches any tagged portrait.
		/// </summary>
		public bool MatchesTags(string[] tags)
		{
			if (Tags == null) {
				return false;
			}
			if (tags == null) {
				return true;
			}
			foreach (string t in tags) {
				if (Array.FindIndex(Tags, tag => string.Equals(tag, t, StringComparison.OrdinalIgnoreCase)) == -1) {
					return false;
				}
			}
			return true;
		}

		public string GetResourcePath()
		{
			string path = Path.Combine("CharacterPortraits", AssetPath);
			// Resources load paths carry no file extension, so the extension is stripped after the
			// folder is prefixed.
			return Path.ChangeExtension(path, null);
		}

		public static Texture2D GetPortrait(string assetPath)
		{
			if (assetPath == null) {
				return null;
			}
			string path = Path.Combine("CharacterPortraits", assetPath);
			return Resources.Load<Texture2D>(Path.ChangeExtension(path, null));
		}

		public static string GetRandomPortraitPath(string tags)
		{
			var portrait = GetRandomPortraitEntry(tags);
			return portrait != null ? portrait.AssetPath : null;
		}

		public static Texture2D GetRandomPortrait(string tags)
		{
			var portrait = GetRandomPortraitEntry(tags);
			return portrait != null ? GetPortrait(portrait.AssetPath) : null;
		}

		public static CharacterPortrait GetRandomPortraitEntry(string tags)
		{
			CharacterPortrait result = null;
			string[] tagsArray = null;
			if (tags != null) {
				// Tags may be separated by commas, spaces or semicolons; repeated separators leave
				// empty pieces, which are dropped.
				tagsArray = tags.Split(new char[]{',', ' ', ';'}, StringSplitOptions.RemoveEmptyEntries);
			}
			var all = Database.Instance.GetEntries<CharacterPortrait>();
			var candidates = all.Where(p => {
				foreach (var c in GameManager.State.Characters) {
					// A portrait counts as in use when a character's portrait texture name equals
					// the asset file name without its extension.
					if (c.Portrait.name == Path.GetFileNameWithoutExtension(p.AssetPath)) {
						return false;
					}
				}
				return true;
			});

			var portraits = candidates.ToArray();
			portraits = portraits.Where(p => p.MatchesTags(tagsArray)).ToArray();

			if (portraits.Length > 0) {
				result = portraits[UnityEngine.Random.Range(0, portraits.Length)];
			}

			return result;
		}
	}
}
