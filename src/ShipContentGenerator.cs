/*
 * Static helpers that give a map tile a fixed bundle of content data for a landing site, an enemy
 * spawn or a loot spot, and that build the searchable-loot data which the quest generator's
 * LootSpawn task also uses. The Create methods that take a tile set its content title and append
 * their data with AddContentData. CreateSearchableLoot only returns the data it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class ShipContentGenerator
    {
        /// <summary>
        /// Each enemy prefab is addressed as this folder plus the template name and ".prefab".
        /// </summary>
        static readonly string EnemyTemplateAssetPath = "Assets/Resources/UnitTemplates/Enemies";

        public static void CreateLanding(MapTile tile)
        {
            var landingData = new LandingTileData();
            landingData.ReturnButtonPrefabPath = "Assets/Resources/MapPrefabs/ReturnToStationButton.prefab";

            var icon = new TileIconData();
            icon.MapIconType = MapIconType.Landing;
            icon.UnexploredIconType = MapIconType.Landing;

            var pb = new BarkTileTriggerData();
            pb.BarkPrefabPath = "Assets/Resources/MapPrefabs/LandingPilotBark.prefab";

            // These tags make CreateSearchableLoot look for assets tagged both "landing" and
            // "loot" on this tile.
            tile.Tags = new[] { "landing" };
            tile.ContentTitle = "Landing";
            tile.AddContentData(landingData);
            tile.AddContentData(icon);
            tile.AddContentData(pb);
        }

        public static void CreateEnemySpawn(MapTile tile, string conversationTitle, string contentTitle, UnitTemplate[] spawn)
        {
            var encounter = new EncounterTileData();
            encounter.ConversationTitle = conversationTitle;
            // The encounter can be visited only once, and the tile also gets automatically
            // generated loot.
            encounter.AllowMultipleVisits = false;

            var icon = new TileIconData();
            icon.MapIconType = MapIconType.Unknown;
            icon.UnexploredIconType = MapIconType.Unknown;

            var loot = new LootSpawnData();
            loot.AutoGenerateLoot = true;

            var spawnTemplate = new EnemySpawnData();
            var spawnPaths = new List<string>();
            foreach (var t in spawn)
            {
                spawnPaths.Add(string.Format("{0}/{1}.prefab", EnemyTemplateAssetPath, t.name));
            }
            spawnTemplate.UnitTemplatePaths = spawnPaths.ToArray();

            tile.ContentTitle = contentTitle;
            tile.AddContentData(encounter);
            tile.AddContentData(icon);
            tile.AddContentData(spawnTemplate);
            tile.AddContentData(loot);
        }

        public static SearchableLootTileData CreateSearchableLoot(MapTile tile)
        {
            var searchable = new SearchableLootTileData();
            searchable.LootButtonPrefabPath = "Assets/Resources/MapPrefabs/LootButton.prefab";

            string[] tags = null;
            // The search uses the tile's tags plus "loot", built in a new array so tile.Tags is
            // not changed. For example, tags {"cargo"} become {"cargo","loot"}, and only assets
            // matching both qualify.
            if (tile.Tags == null)
            {
                tags = new string[] { "loot" };
            }
            else
            {
                tags = new string[tile.Tags.Length + 1];
                Array.Copy(tile.Tags, tags, tile.Tags.Length);
                tags[tile.Tags.Length] = "loot";
            }

            var eligibleLoot = Database.Instance.GetEntries<SceneAsset>().Where(a => a.MatchesAllTags(tags));
            if (!eligibleLoot.Any())
            {
                // fallback if we can find one generic loot asset to use
                Debug.LogWarning("Loot scene asset not found, tags: " + string.Join(",", tags));
                var lootTags = new[] { "loot" };
                // If nothing matches, a looser query on the loot tag alone is used; ForceAssets
                // can still end up empty.
                eligibleLoot = Database.Instance.GetEntries<SceneAsset>().Where(a => a.MatchesTags(lootTags));
            }
            // The chosen scene assets are stored as their database IDs in text form.
            searchable.ForceAssets = eligibleLoot.Select(a => a.DatabaseID.ToString()).ToArray();

            return searchable;
        }

        public static void CreateLootSpawn(MapTile tile, List<InventoryItem> items)
        {
            var searchable = CreateSearchableLoot(tile);

            var icon = new TileIconData();
            icon.MapIconType = MapIconType.None;
            icon.UnexploredIconType = MapIconType.None;

            var loot = new LootSpawnData();
            // Null items means loot is generated automatically; a list supplies fixed items
            // instead.
            loot.AutoGenerateLoot = (items == null);
            loot.Items = items;

            tile.ContentTitle = "Loot";
            tile.AddContentData(searchable);
            tile.AddContentData(icon);
            tile.AddContentData(loot);
        }

    }
}
