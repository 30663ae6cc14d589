using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace Derelicts {
public class EnemySpawnGenerator {

    public class EnemySpawn {
        public string conversationTitle;
        public string contentTitle;
        public List<UnitTemplate> enemies;
    }

    /// <summary>
    /// Construct an enemy generator for the map.
    /// </summary>
    /// <param name="map">The map being generated enemies for.</param>
    /// <param name="graph">The graph of spawn points and pieces.</param>
    public EnemySpawnGenerator(IMap map, ShipGraph graph) {
        _map = map;        

        // Load template data
        _templates = Resources.LoadAll<UnitTemplate>(TemplatePath);
    }

    /// <summary>
    /// Figure out the difficulty level for an enemy.
    /// </summary>
    public int RollEnemyLevel(int shipLevel) {
        return EquipmentGenerator.RollItemLevel(shipLevel);
    }

    /// <summary>
    /// Apply stats growth to a unit based on level.
    /// </summary>
    public static void SetEnemyStatsForLevel(CombatUnit unit) {
        Debug.Log("*** set level " + unit.Name + " " + unit.TemplateName + " " + unit.Level);
        var table = CSVReader.GetTable("Enemies");
        for (var i = 0; i < table.Count; i++) {
            var row = table[i];
            var enemyNames = row["Name"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var matches = false;
            for (var k = 0; k < enemyNames.Length; k++) {
                if (unit.TemplateName.StartsWith(enemyNames[k])) {
                    matches = true;
                    break;
                }
            }

            if (matches) {
                // Health
                var health = (float)table.GetInt(i, "BaseHealth");
                health += table.GetFloat(i, "HealthIncrease") * (unit.Level - 1);
                unit.Stats.SetBaseValue(StatType.MaxHealth, Stats.RoundToInt(health));
                unit.Stats.SetBaseValue(StatType.Health, Stats.RoundToInt(health));

                // Initiative
                var initiative = (float)table.GetInt(i, "BaseInitiative");
                initiative += table.GetFloat(i, "InitiativeIncrease") * (unit.Level - 1);
                unit.Stats.SetBaseValue(StatType.Initiative, Stats.RoundToInt(initiative));

                // Arm weapons with special bonus damage
                var baseBonusDamage = table.GetFloat(i, "BaseDamage");
                var bonusDamageIncrease = table.GetFloat(i, "DamageIncrease");
                baseBonusDamage += bonusDamageIncrease * (unit.Level - 1);
        
                // Bonus Shields
                var baseShields = table.GetFloat(i, "BaseShields");
                baseShields += table.GetFloat(i, "ShieldsIncrease") * (unit.Level - 1);

                // Apply flat damage increase to all non-weapon equipment too
                foreach (var equipment in unit.Inventory.Equipment)
                {
                    if (equipment == null)
                        continue;

                    foreach (var equipStat in equipment.Stats.fixedStats)
                    {
                        if (equipStat.StatType == StatType.Damage && equipStat.ModifierType == StatModifierType.Add)
                        {
                            equipStat.Value += (bonusDamageIncrease * (unit.Level - 1));
                        }
                    }
                }

                // Hacky shields increase by setting *base* shields, not the augmentation.
                foreach (var stat in unit.Stats.fixedStats)
                {
                    if (stat.StatType == StatType.MaxShields && stat.ModifierType == StatModifierType.Add)
                    {
                        stat.Value = baseShields;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Create an enemy against a given level. 
    /// </summary>
    /// <param name="level">The level of the spawn.</param>
    /// <param name="requiredTags">Tags that much match the spawn.</param>
    /// <returns>Enemy spawn wrapper.</returns>
    public EnemySpawn CreateEnemySpawn(int level, string[] requiredTags) {
        // Load spawn information
        var enemySpawnTable = CSVReader.GetTable("EnemySpawns");

        // Find a list of possible spawns for this level
        var allowedSpawns = GetAllowedSpawns(level, requiredTags);

        // If there are no avaible spawns, return none
        if (allowedSpawns.Count == 0)
            return null;

        // Roll a spawn
        var result = new EnemySpawn();
        var roll = UnityEngine.Random.Range(0, allowedSpawns.Count);
        result.conversationTitle = enemySpawnTable[allowedSpawns[roll]]["ConversationTitle"];
        result.contentTitle = "Enemy";
        if (enemySpawnTable[allowedSpawns[roll]].ContainsKey("ContentTitle") && !string.IsNullOrEmpty(enemySpawnTable[allowedSpawns[roll]]["ContentTitle"]))
            result.contentTitle = enemySpawnTable[allowedSpawns[roll]]["ContentTitle"];

        // Recursively roll encounter table 
        var spawnTable = enemySpawnTable[allowedSpawns[roll]]["SpawnTable"];
        result.enemies = SpawnFromTable(spawnTable);
        return result;
    }

    /// <summary>
    /// Create a spawn from the given table.
    /// </summary>
    /// <param name="tableName">Table name of the spawn.</param>
    /// <returns>The spawned table.</returns>
    public EnemySpawn CreateSpawnFromTable(string tableName)
    {
        var table = CSVReader.GetTable(tableName);
        if (table == null) {
            Debug.LogError("Enemy spawn table " + tableName + " not found");
            return null;
        }
        var result = new EnemySpawn();
        foreach (var spawnRow in CSVReader.GetTable("EnemySpawns"))
        {
            if (spawnRow["SpawnTable"].Equals(tableName))
            {
                result.conversationTitle = spawnRow["ConversationTitle"];
                break;
            }
        }
        result.enemies = SpawnFromTable(tableName);
        return result;
    }

    /// <summary>
    /// Spawn a table of enemies.
    /// </summary>
    /// <param name="spawnTable">The name of the spawn table.</param>
    /// <returns>List of enemy templates.</returns>
    public List<UnitTemplate> SpawnFromTable(string spawnTable)
    {
        var table = CSVReader.GetTable(spawnTable);
        if (table == null) {
            Debug.LogError("Spawn table " + spawnTable + " not found");
            return null;
        }

        var enemies = new List<UnitTemplate>();

        for (var i = 0; i < table.Count; i++) {
            var number = table.GetRangedInt(i, "Number");

            // Get a regex of the enemy template we want
            var regex = new Regex(table[i]["UnitTemplate"]);

            // Find enemy templates matching the regex and instantiate them
            for (var j = 0; j < number; ++j) {
                var unitTemplates = _templates.Where(t => regex.IsMatch(t.name)).ToArray();
                if (unitTemplates.Length == 0)
                {
                    Debug.LogError("No match for unit template regex " + table[i]["UnitTemplate"]);
                    continue;
                } 

                enemies.Add(unitTemplates[UnityEngine.Random.Range(0, unitTemplates.Length)]);
            }
        }
        return enemies;
    }

    /// <summary>
    ///  Randomly place spawns to fit this level.
    /// </summary>
    public void PlaceSpawns(int level, int numSpawns, string[] tags = null) {
        // Try to find a path from this spawn to the destination, obstacles might be in the way

        var landingTile = _map.GetLandingTile();
        // Create our desired spawns
        for (var i = 0; i < numSpawns; i++) {
            var spawn = CreateEnemySpawn(level, tags);
            if (spawn == null)
                continue;
            
            // Find a random tile to spawn at
            var pathFind = new TileMapPathfinder(_map);
            var path = new List<MapTile>();
            MapTile randomTile = null;
            while (randomTile == null) {
                randomTile = _map.Tiles[UnityEngine.Random.Range(0, _map.Tiles.Count)];
                if (randomTile.GetContentData<EnemySpawnData>() != null)
                {
                    randomTile = null;
                } 
                else if (pathFind.FindPath(randomTile, landingTile, path, PathFinderOptions.NoRestrictions)
                    && path.Count < 4) {
                    randomTile = null;
                }
            }

            ShipContentGenerator.CreateEnemySpawn(randomTile, spawn.conversationTitle, spawn.contentTitle, spawn.enemies.ToArray());
        }
    }

    private List<int> GetAllowedSpawns(int level, string[] requiredTags) {
        var enemySpawnTable = CSVReader.GetTable("EnemySpawns");
        // Find a list of possible spawns for this level
        var allowedSpawns = new List<int>();
        for (var i = 0; i < enemySpawnTable.Count; i++) {
            // Test level ranges
            int minLevel;
            int maxLevel;
            enemySpawnTable.GetIntRange(i, "LevelRange", out minLevel, out maxLevel);
            if (level < minLevel || level > maxLevel)
                continue;
            
            // Test tags
            if (requiredTags != null) {
                // Then always include after we've done a tag check
                var ok = true;
                var tags = enemySpawnTable[i]["Tags"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Test all tags to make sure this spawn can be used
                foreach (var tag in requiredTags) {
                    if (Array.FindIndex(tags, (tagItem) => { return string.Equals(tagItem, tag, StringComparison.OrdinalIgnoreCase); }) == -1){
                        ok = false;
                        break;
                    }
                }
                if (!ok) continue;
            }

            // We've passed all tests, so add this to our list
            allowedSpawns.Add(i);
        }
        return allowedSpawns;
    }

    static private readonly string TemplatePath = "UnitTemplates/Enemies";

    // Floor tile map generator
    private IMap _map;

    // Templates for enemy spawns
    private UnitTemplate[] _templates;
}

}
