/*
 * Serializable data for an enemy spawn tile: an array of unit template asset paths and an array of
 * level overrides, where a level of 0 means the level is rolled normally.
 */
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class EnemySpawnData : TileContentData {
        [AssetPath.Attribute(typeof(UnitTemplate))]
        [SerializeField]
        string[] _unitTemplatePaths;

        [Tooltip("0 = roll level normally")]
        [SerializeField]
        int[] _overrideLevels;

        public string[] UnitTemplatePaths {
            get {
                return _unitTemplatePaths;
            }
            set {
                _unitTemplatePaths = value;
            }
        }

        public int[] OverrideLevels {
            get {
                return _overrideLevels;
            }
            set {
                _overrideLevels = value;
            }
        }
    };
}
