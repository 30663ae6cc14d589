using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class TileIconData : TileContentData {
        [SerializeField]
        MapIconType _mapIconType;

        [SerializeField]
        MapIconType _unexploredIconType;

        /// Icon on beacon known prior to going to the ship
        public MapIconType MapIconType {
            get {
                return _mapIconType;
            }
            set {
                _mapIconType = value;
            }
        }

        /// Icon after going to the ship and exploring designated tile locations
        public MapIconType UnexploredIconType {
            get {
                return _unexploredIconType;
            }
            set {
                _unexploredIconType = value;
            }
        }
    };
}
