/*
 * Serializable settings and saved state for an encounter tile. The designer sets a conversation
 * title (picked through ConversationNameAttribute) and whether repeat visits are allowed. The
 * visited flag, cleared flag and random NPC portrait path are serialized with the tile but hidden
 * in the Inspector, so they persist as runtime state rather than as authored values. Every
 * property reads or writes its backing field directly, with no checks.
 */
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class EncounterTileData : TileContentData {
        [ConversationNameAttribute]
        [SerializeField]
        string _conversationTitle;

        [SerializeField]
        bool _allowMultipleVisits;

        // State information
        [SerializeField, HideInInspector]
        bool _hasBeenVisited;

        [SerializeField, HideInInspector]
        bool _isCleared;

        /// <summary>
        /// Saved like the other state fields, so a portrait path stored here is kept in the
        /// serialized tile data.
        /// </summary>
        [SerializeField, HideInInspector]
        string _randomNPCPortraitPath;

        public string ConversationTitle {
            get {
                return _conversationTitle;
            }
            set {
                _conversationTitle = value;
            }
        }

        public bool AllowMultipleVisits {
            get {
                return _allowMultipleVisits;
            }
            set {
                _allowMultipleVisits = value;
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

        public bool IsCleared {
            get {
                return _isCleared;
            }
            set {
                _isCleared = value;
            }
        }

        // State data, not user settable
        public string RandomNPCPortraitPath {
            get {
                return _randomNPCPortraitPath;
            }
            set {
                _randomNPCPortraitPath = value;
            }
        }
    };
}
