/*
 * Serializable data for a landing tile, holding only the asset path of the return button prefab.
 */
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class LandingTileData : TileContentData {
        [AssetPath.Attribute(typeof(GameObject))]
        [SerializeField]
        string _returnButtonPrefabPath;

        public string ReturnButtonPrefabPath {
            get {
                return _returnButtonPrefabPath;
            }
            set {
                _returnButtonPrefabPath = value;
            }
        }
    };
}
