/*
 * Serializable data for a searchable loot tile. It holds the loot button prefab path, the
 * ForceAssets candidates from which the tile seeds its choice of room asset, and a hidden flag
 * recording the first visit.
 */
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class SearchableLootTileData : TileContentData {
        [AssetPath.Attribute(typeof(GameObject))]
        [SerializeField]
        string _lootButtonPrefabPath;

        /// <summary>
        /// Entries are database IDs as strings; one is chosen per room with a seed derived from the
        /// tile position.
        /// </summary>
        [SerializeField]
        string[] _forceAssets;

        /// <summary>
        /// Set on the first entry to the tile; after that, the forced transition into the room no
        /// longer happens.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        bool _hasBeenVisited;

        public string LootButtonPrefabPath {
            get {
                return _lootButtonPrefabPath;
            }
            set {
                _lootButtonPrefabPath = value;
            }
        }

        public string [] ForceAssets {
            get {
                return _forceAssets;
            }
            set {
                _forceAssets = value;
            }
        }

        public bool HasBeenVisited {
            get {
                return _hasBeenVisited;
            }
            set {
                _hasBeenVisited = value;
            }
        }
    }
}
