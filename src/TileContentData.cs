/*
 * Abstract base for all tile content data. It gives every subclass a serialized array of
 * additional prefab asset paths.
 */
using UnityEngine;
using System;

namespace Derelicts {
    [Serializable]
    public abstract class TileContentData {
        [SerializeField]
        string[] _additionalPrefabPaths;

        public string[] AdditionalPrefabPaths {
            get {
                return _additionalPrefabPaths;
            }
            set {
                _additionalPrefabPaths = value;
            }
        }
    };
}
