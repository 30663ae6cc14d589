/*
 * The template component on a unit prefab (enemies, summons, NPCs, mercenaries and the default
 * character of each class). GetUnit builds a combat unit from it: a fresh copy of the template's
 * equipment with its template mods, the support stats of that equipment plus the template's own
 * stats, health and shields at their maximum; an enemy's health, initiative, damage and shields are
 * then scaled to its level by the "Enemies" table. GetCharacter builds a crew member the same way:
 * class, level, portrait, look, equipment and bonus stats, with health at its maximum. Neither call
 * changes the template, so one prefab serves any number of units.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class UnitTemplate : MonoBehaviour
    {
        public string unitName;
        public CombatTeam team = CombatTeam.Enemy;
        /// <summary>
        /// Order in which templates placed in a combat test scene are added.
        /// </summary>
        public int order;
        public UnitType unitType = UnitType.Mechanical;
        public GameObject unitView;
        public string characterMap;
        public Sprite portrait;
        public int level = 1;
        /// <summary>
        /// Experience the crew earns for defeating this unit.
        /// </summary>
        public int XP;
        public int hireCost;
        public int missionCost;
        [CharacterClassProperty]
        public string classID;
        public TextAsset aiScript;
        public Equipment[] equipment;
        public Stat[] stats;

        /// <summary>
        /// A combat unit at the given level; 0 keeps the template's level.
        /// </summary>
        public CombatUnit GetUnit(int level = 0)
        {
            var unit = new CombatUnit();
            unit.Template = this;
            unit.TemplateName = name;
            unit.Name = unitName;
            unit.Level = level > 0 ? level : Mathf.Max(this.level, 1);
            unit.Team = team;
            unit.Order = order;
            unit.Type = unitType;
            unit.CharacterMap = characterMap;
            unit.Portrait = portrait;
            unit.AIScript = aiScript;

            unit.Inventory = CreateInventory(null);
            unit.Inventory.Initialize();
            // The unit's character carries its view for the comic panels (ComicPanel reads
            // unit.Character.UnitView) and shares the unit's inventory.
            unit.Character = GetCharacter();
            unit.Character.Inventory = unit.Inventory;

            Stats unitStats = unit.Inventory.GetSupportStats();
            unitStats.AddStats(CopyStats());
            unit.Stats = unitStats;

            if (team != CombatTeam.Player && CSVReader.GetTable("Enemies") != null)
            {
                EnemySpawnGenerator.SetEnemyStatsForLevel(unit);
            }
            if (unit.Stats[StatType.Health] <= 0f)
            {
                unit.Stats.SetBaseValue(StatType.Health, unit.Stats[StatType.MaxHealth]);
            }
            unit.Stats.SetBaseValue(StatType.Shields, unit.Stats[StatType.MaxShields]);
            return unit;
        }

        /// <summary>
        /// Fills the given character, or a new one when null, from the template. The inventory's
        /// equipment holds its template mods but is not initialized yet.
        /// </summary>
        public Character GetCharacter(Character character = null)
        {
            if (character == null)
            {
                character = new Character();
            }

            character.Name = unitName;
            character.Portrait = portrait;
            character.Level = Mathf.Max(level, 1);
            character.Experience = GameManager.HasInstance ? GameManager.Config.GetLevelXP(character.Level) : 0;
            character.UnitView = unitView;
            character.CharacterMap = characterMap;
            character.MissionCost = missionCost;
            character.BonusStats = CopyStats().ToArray();
            if (character.Abilities == null)
            {
                character.Abilities = new Dictionary<string, OwnedAbility>();
            }
            if (!string.IsNullOrEmpty(classID))
            {
                character.Class = Database.Instance.GetEntry<CharacterClass>(classID);
            }

            character.Inventory = CreateInventory(character);
            if (character.Class != null)
            {
                character.Inventory.AllowedEquipmentTypes = character.Class.EquipmentSlotTypes;
            }

            character.UpdateMaxShieldsAndHealth();
            character.Health = character.MaxHealth;
            return character;
        }

        private CharacterInventory CreateInventory(Character character)
        {
            var inventory = new CharacterInventory();
            if (equipment == null)
            {
                return inventory;
            }

            for (int i = 0; i < equipment.Length && i < inventory.Equipment.Length; i++)
            {
                if (equipment[i] == null || equipment[i].ItemIds == null)
                {
                    continue;
                }
                Equipment copy = equipment[i].Clone();
                copy.InitializeTemplateMods();
                copy.Character = character;
                inventory.Equipment[i] = copy;
            }
            return inventory;
        }

        private IEnumerable<Stat> CopyStats()
        {
            return stats == null ? Enumerable.Empty<Stat>() : stats.Where(s => s != null).Select(s => s.Clone()).ToList();
        }
    }
}
