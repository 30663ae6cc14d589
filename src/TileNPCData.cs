/*
 * Serializable data for an NPC tile. It holds the unit template asset paths, picked through the
 * AssetPath attribute, and the text for its button. Both properties get and set their fields
 * directly.
 */
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class TileNPCData : TileContentData {
        [AssetPath.Attribute(typeof(UnitTemplate))]
        [SerializeField]
        string [] _unitTemplatePaths;

        [SerializeField]
        string _buttonText;

        public string[] UnitTemplatePaths {
            get { 
                return _unitTemplatePaths;
            }
            set { 
                _unitTemplatePaths = value;
            }
        }

        public string ButtonText {
            get {
                return _buttonText;
            }
            set {
                _buttonText = value;
            }
        }
    };
}
