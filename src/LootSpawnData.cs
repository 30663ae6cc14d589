/*
 * Serializable loot settings for a tile. LootSpawnParameters describes one loot roll: level, table
 * or item, and optional equipment constraints. LootSpawnData holds fixed loot IDs and items, a
 * cleared flag, an auto-generate switch and a list of those parameter sets. When auto-generation
 * is on and the list is non-empty, SearchableLootTile passes it to the spawn's parameterised roll;
 * otherwise that roll uses ship level and scavenging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts {
    [System.Serializable]
    public class LootSpawnParameters {
        public int level;
        public string lootTableOrItem;

        /// <summary>
        /// The equipment fields below only describe constraints for an equipment roll; this flag is
        /// stored next to them, and nothing in this class links them.
        /// </summary>
        public bool rollEquipment;
        public int minEquipmentLevel;
        public int minEquipmentModifiers;
        public string equipmentType;
        public LootParameters.ModType modType;

        public int Level {
            get {
                return level;
            }
            set {
                level = value;
            }
        }

        public string LootTableOrItem {
            get {
                return lootTableOrItem;
            }
            set {
                lootTableOrItem = value;
            }
        }

        public bool RollEquipment {
            get {
                return rollEquipment;
            }
            set {
                rollEquipment = value;
            }
        }

        public int MinEquipmentLevel {
            get {
                return minEquipmentLevel;
            }
            set {
                minEquipmentLevel = value;
            }
        }

        public int MinEquipmentModifiers {
            get {
                return minEquipmentModifiers;
            }
            set {
                minEquipmentModifiers = value;
            }
        }

        public string EquipmentType {
            get {
                return equipmentType;
            }
            set {
                equipmentType = value;
            }
        }

        public LootParameters.ModType ModType {
            get {
                return modType;
            }
            set {
                modType = value;
            }
        }
    };

    [System.Serializable]
    public class LootSpawnData : TileContentData {
        [SerializeField, InventoryItemAttribute]
        string[] _lootIds;

        /// <summary>
        /// Fixed items are stored alongside the string IDs; both are plain lists that callers
        /// replace or edit through the properties.
        /// </summary>
        [SerializeField]
        List<InventoryItem> _items;

        [SerializeField]
        bool _autoGenerateLoot;

        /// <summary>
        /// Unlike the encounter tile's cleared flag, this one is not hidden, so it can be set in
        /// the Inspector.
        /// </summary>
        [SerializeField]
        bool _isCleared;

        [SerializeField]
        List<LootSpawnParameters> _parameters;

        public string[] LootIds {
            get {
                return _lootIds;
            }
            set {
                _lootIds = value;
            }
        }

        public List<InventoryItem> Items {
            get {
                return _items;
            }
            set {
                _items = value;
            }
        }

        public bool AutoGenerateLoot {
            get {
                return _autoGenerateLoot;
            }
            set {
                _autoGenerateLoot = value;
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

        /// <summary>
        /// The property name differs from its field, so code and serialized data refer to the same
        /// list under two names.
        /// </summary>
        public List<LootSpawnParameters> GenerateParameters {
            get {
                return _parameters;
            }
            set {
                _parameters = value;
            }
        }
    };
}
