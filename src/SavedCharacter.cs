/*
 * Wraps a Character and exposes its saved state as plain settable properties: IDs as strings,
 * equipment as arrays of mod items, and abilities as SavedAbility records. Getters flatten the
 * character's objects into these forms, and setters rebuild them by resolving IDs through
 * Database.Instance and loading portraits from Resources. ClassID and Inventory each apply the
 * class's allowed equipment types once the other has been set, so they can be restored in either
 * order. GetCharacter hands out the wrapped Character, filling in a unit view first if none is
 * set.
 */
namespace Derelicts
{
    using Polenter.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public class SavedCharacter
    {
        private Character _character;

        public SavedCharacter()
        {
            _character = new Character();
        }

        public SavedCharacter(Character character)
        {
            // A null character is replaced by a new one, so every property can rely on _character
            // being present.
            _character = character ?? new Character();
        }

        public Character GetCharacter()
        {
            // Falls back to the unit view of the first configured class; this reads
            // GameManager.Config.
            if (_character.UnitView == null)
            {
                UnitTemplate template = GameManager.Config.characterClasses[0].unitTemplate;
                _character.UnitView = template.unitView;
            }

            return _character;
        }

        public string Name
        {
            get
            {
                return _character.Name;
            }

            set
            {
                _character.Name = value;
            }
        }

        public string Nickname
        {
            get
            {
                return _character.Nickname;
            }

            set
            {
                _character.Nickname = value;
            }
        }

        public string PortraitName
        {
            get
            {
                // Returns the sprite's asset name, which matches the name the setter loads it by.
                return _character.Portrait.name;
            }

            set
            {
                // The value is a file name, loaded as a Sprite from the
                // CharacterPortraits/PlayerPortraits folder under Resources.
                string path = Path.Combine("CharacterPortraits/PlayerPortraits", value);
                _character.Portrait = Resources.Load<Sprite>(path);
            }
        }

        public string ClassID
        {
            get
            {
                return _character.Class != null ? _character.Class.DatabaseID.ToString() : null;
            }

            set
            {
                // A null ID leaves the class as it is, but the unit view below is still replaced.
                if (value != null)
                {
                    _character.Class = Database.Instance.GetEntry<CharacterClass>(value);
                    // Only an existing inventory is updated here; if the inventory is set later,
                    // the Inventory setter applies the class's slot types itself.
                    if (_character.Inventory != null)
                    {
                        _character.Inventory.AllowedEquipmentTypes = _character.Class.EquipmentSlotTypes;
                    }
                }

                if (GameManager.HasInstance)
                {
                    // Whenever a GameManager exists, the class's default unit view replaces the
                    // current one.
                    UnitTemplate template = GameManager.Config.GetDefaultCharacterForClass(value);
                    _character.UnitView = template.unitView;
                }
            }
        }

        public string SpecializationID
        {
            get
            {
                return _character.Specialization != null ? _character.Specialization.Entry.DatabaseID.ToString() : null;
            }

            set
            {
                // A null ID leaves the current specialization untouched.
                if (value != null)
                {
                    _character.Specialization = new DatabaseEntryRef<AbilityTree>(ID.GetID(value));
                }
            }
        }

        public int Level
        {
            get
            {
                return _character.Level;
            }

            set
            {
                // Clamped to the range 1 to 10, so a saved 12 loads as 10 and a saved 0 loads as
                // 1.
                _character.Level = Mathf.Clamp(value, 1, 10);
            }
        }

        public int Experience
        {
            get
            {
                return _character.Experience;
            }

            set
            {
                _character.Experience = value;
            }
        }

        public int Health
        {
            get
            {
                return _character.Health;
            }

            set
            {
                _character.Health = value;
            }
        }

        public int Shields
        {
            get
            {
                return _character.Shields;
            }

            set
            {
                _character.Shields = value;
            }
        }

        public int Order
        {
            get
            {
                return _character.Order;
            }

            set
            {
                _character.Order = value;
            }
        }

        public List<InventoryItem[]> Inventory
        {
            get
            {
                List<InventoryItem[]> inventory = new List<InventoryItem[]>();
                // One entry per equipment slot, in slot order, so positions survive the round
                // trip; a slot that is empty or has no mods is stored as null.
                foreach (var item in _character.Inventory.Equipment)
                {
                    if (item != null && item.Mods != null)
                    {
                        InventoryItem[] itemArray = new InventoryItem[item.Mods.Length];
                        // The mods are copied into a new array, so the saved list does not share
                        // the equipment's own array.
                        Array.Copy(item.Mods, itemArray, item.Mods.Length);
                        inventory.Add(itemArray);
                    }
                    else
                    {
                        inventory.Add(null);
                    }
                }

                return inventory;
            }

            set
            {
                // A new inventory replaces the old one entirely rather than being merged into it.
                CharacterInventory inv = new CharacterInventory();
                if (_character.Class != null)
                {
                    inv.AllowedEquipmentTypes = _character.Class.EquipmentSlotTypes;
                }

                // Slot i of the saved list becomes equipment slot i, and null entries stay empty
                // slots.
                Equipment[] equipment = new Equipment[4];
                int idx = 0;
                foreach (var array in value)
                {
                    if (array != null)
                    {
                        // Each slot gets a new Equipment ScriptableObject that points back to this
                        // character and holds a copy of the saved mods.
                        Equipment entry = ScriptableObject.CreateInstance<Equipment>();
                        entry.Mods = new InventoryItem[array.Length];
                        entry.Character = _character;
                        Array.Copy(array, entry.Mods, array.Length);
                        equipment[idx] = entry;
                    }
                    else
                    {
                        equipment[idx] = null;
                    }

                    idx++;
                }

                inv.Equipment = equipment;
                _character.Inventory = inv;
            }
        }

        public List<SavedAbility> Abilities
        {
            get
            {
                List<SavedAbility> saved = new List<SavedAbility>();
                // Each ability is saved by its DatabaseID string, together with its rank and its
                // selected card count.
                foreach (var owned in _character.Abilities.Values)
                {
                    saved.Add(new SavedAbility() {
                        AbilityID = owned.ability.DatabaseID.ToString(),
                        Rank = owned.rank,
                        NumCards = owned.numCardsSelected
                    });
                }

                return saved;
            }

            set
            {
                // The dictionary is rebuilt from scratch and keyed by AbilityID; a duplicate ID in
                // the saved list makes Dictionary.Add throw.
                _character.Abilities = new Dictionary<string, OwnedAbility>();
                foreach (var saved in value)
                {
                    var realAbility = Database.Instance.GetEntry<CharacterAbility>(saved.AbilityID);
                    // IDs that are missing from the database are logged and skipped, so the
                    // remaining abilities still load.
                    if (realAbility == null)
                    {
                        Debug.LogError("Invalid abilityID for saved character: " + saved.AbilityID);
                        continue;
                    }

                    _character.Abilities.Add(saved.AbilityID, new OwnedAbility() {
                        ability = realAbility,
                        rank = saved.Rank,
                        numCardsSelected = saved.NumCards
                    });
                }
            }
        }

        public string CharacterMap
        {
            get
            {
                return _character.CharacterMap;
            }

            set
            {
                _character.CharacterMap = value;
            }
        }

        public int MissionCost
        {
            get
            {
                return _character.MissionCost;
            }

            set
            {
                _character.MissionCost = value;
            }
        }

        /// <summary>
        /// Serializable record of one owned ability: its ID, its rank and how many of its cards are
        /// selected.
        /// </summary>
        public class SavedAbility
        {
            public SavedAbility()
            {
            }

            public string AbilityID
            {
                get;
                set;
            }

            public int Rank
            {
                get;
                set;
            }

            public int NumCards
            {
                get;
                set;
            }
        }
    }
}
