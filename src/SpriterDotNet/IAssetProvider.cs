/*
 * Maps Spriter folder and file ids to assets of type T, lets one asset be swapped for another and
 * the swap undone, and stacks character maps.
 */
using System.Collections.Generic;

namespace SpriterDotNet {
	public interface IAssetProvider<T> {
		SpriterCharacterMap CharacterMap { get; }
		T Get(int folderId, int fileId);
		KeyValuePair<int, int> GetMapping(int folderId, int fileId);
		void Set(int folderId, int fileId, T asset);
		void Swap(T original, T replacement);
		void Unswap(T original);
		void PushCharMap(SpriterCharacterMap charMap);
		void PopCharMap();
	}
}
