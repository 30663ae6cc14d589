/*
 * Generates quest content on a ship map by running a quest recipe, which is a Panda behaviour tree
 * script, and recording what the recipe places on tiles. Recipes are found once by matching quest
 * names from the Dialogue System quest log to text assets in the QuestRecipes resources folder.
 * They can then be filtered by quest group, by tags and by a Lua "Used" flag. GenerateContent
 * compiles one recipe and ticks it by hand until it finishes, while the tree calls the [Task]
 * methods, which share the per-run fields. SetLocation chooses the current tile, later tasks add
 * data for it, and the collected data is written to that tile when the next SetLocation runs or
 * when the tree succeeds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DialogueSystem = PixelCrushers.DialogueSystem;
using Panda;

namespace Derelicts
{
    /// <summary>
    /// Quest generator script which uses a Panda2 scriptable behavior tree to specify specific to place a quest.
    /// </summary>
    [RequireComponent(typeof(PandaBehaviour))]
    public class QuestContentGenerator : MonoBehaviour
    {
        Map _map;
        ShipGraph _graph;
        ShipParameters _ship;
        PandaBehaviour _panda;
        /// <summary>
        /// The tile chosen by the last SetLocation; while it is null, every content task fails its
        /// node. The three lists below hold that tile's pending data until FinalizeTile writes it.
        /// </summary>
        MapTile _contentTile;
        List<TileContentData> _contentData;
        List<string> _enemyTemplatePaths;
        List<string> _lootIds;

        static readonly string UnitTemplatePath = "Assets/Resources/UnitTemplates";
        static readonly string QuestRecipeResourcePath = "QuestRecipes";
        /// <summary>
        /// Maps each quest name to its recipe asset and is built once by LoadRecipes; a value is
        /// null when no asset name matched the quest.
        /// </summary>
        Dictionary<string, TextAsset> _questRecipes;

        void LoadRecipes()
        {
            // The cache is built only on the first call, so quests that enter the log afterwards
            // are not picked up by this component; only Unassigned and Active quests are included.
            if (_questRecipes != null)
                return;

            _questRecipes = new Dictionary<string, TextAsset>();

            var textAssets = Resources.LoadAll<TextAsset>(QuestRecipeResourcePath);
            var allQuests = DialogueSystem.QuestLog.GetAllQuests(DialogueSystem.QuestState.Unassigned | DialogueSystem.QuestState.Active);
            foreach (var quest in allQuests)
            {
                // The quest name is converted to its Lua table index form and compared with asset
                // names ignoring case, so a recipe asset must be named after that form.
                var tableIndex = DialogueSystem.DialogueLua.StringToTableIndex(quest);
                TextAsset textAsset = null;
                foreach (var ta in textAssets)
                {
                    if (ta.name.Equals(tableIndex, StringComparison.OrdinalIgnoreCase))
                    {
                        textAsset = ta;
                        break;
                    }
                }

                // Quests without a matching asset are still added with a null value; PlaceQuests
                // logs these as missing.
                _questRecipes.Add(quest, textAsset);
            }
        }

        /// <summary>
        /// Keeps quests whose group equals the argument exactly and whose comma- or space-separated
        /// Tags field contains every entry of tags, compared case-sensitively. For example, Tags
        /// "cargo, hostile" matches ["hostile"] but not ["hostile","npc"], and an empty tags array
        /// matches every quest in the group. Entries with a null recipe are not filtered out.
        /// </summary>
        public Dictionary<string, TextAsset> GetQuestRecipes(string group, string[] tags, bool unusedOnly = true)
        {
            LoadRecipes();

            var recipes = new Dictionary<string, TextAsset>();
            foreach (var kv in _questRecipes)
            {
                string quest = kv.Key;
                if (DialogueSystem.QuestLog.GetQuestGroup(quest) != group)
                    continue; // different ship position

                string questTags = DialogueSystem.DialogueLua.GetQuestField(quest, "Tags").AsString;
                var questTagsArray = questTags.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool tagsMatch = true;
                foreach (var tag in tags)
                {
                    if (Array.IndexOf(questTagsArray, tag) == -1)
                    {
                        tagsMatch = false;
                        break;
                    }
                }
                if (!tagsMatch)
                    continue;

                if (unusedOnly)
                {
                    bool boolValue = DialogueSystem.DialogueLua.GetQuestField(quest, "Used").AsBool;
                    // skip used quests
                    if (boolValue)
                        continue;
                }

                recipes.Add(quest, kv.Value);
            }

            return recipes;
        }

        /// <summary>
        /// Picks one matching unused quest uniformly at random and sets its Used field to true, so
        /// later calls with the same filters skip it; returns null when none is left.
        /// </summary>
        public string PickUnusedQuest(string group, string[] tags)
        {
            LoadRecipes();

            string quest = null;
            var recipes = GetQuestRecipes(group, tags, true);
            if (recipes.Count > 0)
            {
                string[] keys = recipes.Keys.ToArray();
                quest = keys[UnityEngine.Random.Range(0, keys.Length)];
                DialogueSystem.DialogueLua.SetQuestField(quest, "Used", true);
            }

            return quest;
        }

        public void PlaceQuests(Map map, ShipGraph graph, SavedShipInfo shipInfo, ShipParameters shipParameters)
        {
            LoadRecipes();

            // Recipe paths listed in the ship parameters take precedence; only when there are none
            // are the quests saved in shipInfo run. Recipes run one after another on the same map,
            // so later ones see the tiles that earlier ones titled.
            if (shipParameters.QuestRecipePaths != null && shipParameters.QuestRecipePaths.Length > 0)
            {
                foreach (string recipePath in shipParameters.QuestRecipePaths)
                {
                    TextAsset recipe = AssetPath.Load<TextAsset>(recipePath);
                    Debug.Log("trying to generate content for quest " + recipePath);
                    GenerateContent(map, graph, shipParameters, recipe);
                }
            }
            else if (shipInfo != null && shipInfo.Quests != null)
            {
                // iterate through quests that we've saved/flagged as active
                foreach (string quest in shipInfo.Quests)
                {
                    // A quest without a recipe asset is logged and skipped, and the remaining
                    // quests still run.
                    if (!_questRecipes.ContainsKey(quest) || _questRecipes[quest] == null)
                    {
                        Debug.LogError("Quest recipe not found for quest " + quest);
                        continue;
                    }

                    TextAsset recipeTextAsset = _questRecipes[quest];
                    bool result = GenerateContent(map, graph, shipParameters, recipeTextAsset);
                    if (result)
                        Debug.Log("quest generated: " + quest);
                }
            }
        }

        public bool GenerateContent(Map map, ShipGraph graph, ShipParameters shipParameters, TextAsset recipe)
        {
            // LootSpawn reaches Database.Instance through CreateSearchableLoot, so the database is
            // loaded before any tree runs.
            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }

            LoadRecipes();

            // Every run replaces the per-run state, so pending data from an earlier run is not
            // carried over; tiles already finalized during a run that later fails keep their
            // changes.
            _map = map;
            _graph = graph;
            _ship = shipParameters;
            _contentTile = null;
            _contentData = new List<TileContentData>();
            _enemyTemplatePaths = new List<string>();
            _lootIds = new List<string>();
            _panda = GetComponent<PandaBehaviour>();
            // Assign our script to Panda2
            _panda.scripts = new TextAsset[] { recipe };
            _panda.sourceInfos = new BehaviourTree.InspectorGuiData[] { new BehaviourTree.InspectorGuiData() };
            // Compile our script
            _panda.Apply();
            // Compiling after the script is replaced makes the tree run this recipe rather than
            // the one assigned before.
            _panda.Compile();
            // With manual ticking, Panda does not advance the tree in its own update, so the loop
            // below drives it synchronously and this method returns only after the tree finishes.
            _panda.tickOn = BehaviourTree.UpdateOrder.Manual;
            _panda.enabled = true;

            // The loop ends only when the tree reports Succeeded or Failed; any other status ticks
            // it again.
            while (_panda.status != Status.Succeeded && _panda.status != Status.Failed)
            {
                _panda.Tick();
            }

            if (_panda.status != Status.Succeeded)
            {
                Debug.Log("Quest content generation failed");
                return false;
            }

            // Writes the data gathered for the last selected tile, which no later SetLocation is
            // left to write.
            FinalizeTile();

            return true;
        }

        void FinalizeTile()
        {
            // Enemy paths become one EnemySpawnData and loot ids become one LootSpawnData,
            // appended after the other collected data. The whole array then replaces whatever
            // ContentData the tile had.
            if (_contentTile != null)
            {
                if (_enemyTemplatePaths.Count > 0)
                {
                    EnemySpawnData enemySpawnData = new EnemySpawnData();
                    enemySpawnData.UnitTemplatePaths = _enemyTemplatePaths.ToArray();
                    _contentData.Add(enemySpawnData);
                }

                if (_lootIds.Count > 0)
                {
                    var lootSpawnData = new LootSpawnData() { LootIds = _lootIds.ToArray() };
                    _contentData.Add(lootSpawnData);
                }

                _contentTile.ContentData = _contentData.ToArray();
            }
        }

        /// <summary>
        /// Runs the pathfinder from origin to every other map tile and keeps the reachable ones
        /// whose path length lies strictly between distanceMin and distanceMax.
        /// </summary>
        List<MapTile> GetTilesWithinPathDistance(MapTile origin, int distanceMin, int distanceMax)
        {
            var pathfinder = new TileMapPathfinder(_map);
            var path = new List<MapTile>();
            var tiles = new List<MapTile>();
            foreach (var t in _map.Tiles)
            {
                if (t == origin)
                    continue;

                if (pathfinder.FindPath(origin, t, path, PathFinderOptions.NoRestrictions))
                {
                    if (path.Count > distanceMin && path.Count < distanceMax)
                    {
                        tiles.Add(t);
                    }
                }
            }

            return tiles;
        }

        bool MatchContents(MapTile tile, Type content)
        {
            // A null type matches tiles with no content title; any other type matches tiles that
            // carry content data of that type.
            if (content == null)
                return string.IsNullOrEmpty(tile.ContentTitle);

            return tile.GetContentData(content) != null;
        }

        bool ParseOffset(string offset, out int distanceMin, out int distanceMax)
        {
            // Produces exclusive path-length bounds for the strict comparisons used elsewhere. An
            // empty offset yields 0 and 1000000, which callers treat as "no offset"; "<N" sets
            // only the maximum and ">N" only the minimum. A number that fails to parse is logged
            // and returns false.
            distanceMin = 0;
            distanceMax = 1000000;

            if (string.IsNullOrEmpty(offset))
                return true;

            if (offset.StartsWith("<"))
            {
                offset = offset.Substring(1);
                if (!int.TryParse(offset, out distanceMax))
                {
                    Debug.LogError("Invalid offset: " + offset);
                    return false;
                }
            }
            else if (offset.StartsWith(">"))
            {
                offset = offset.Substring(1);
                if (!int.TryParse(offset, out distanceMin))
                {
                    Debug.LogError("Invalid offset: " + offset);
                    return false;
                }
            }
            else
            {
                // For a range "A-B", both bounds are widened by one so that the strict comparisons
                // include both ends. For example, "2-4" gives 1 and 5, which lets path lengths 2,
                // 3 and 4 through. Text matching none of the forms keeps the defaults and still
                // returns true.
                var match = System.Text.RegularExpressions.Regex.Match(offset, @"(\d+)-(\d+)");
                if (match.Success)
                {
                    if (!int.TryParse(match.Groups[1].Value, out distanceMin) || !int.TryParse(match.Groups[2].Value, out distanceMax))
                    {
                        Debug.LogError("Invalid offset: " + offset);
                        return false;
                    }

                    distanceMin--;
                    distanceMax++;
                }
            }

            return true;
        }

        MapTile PickRandomTile(string offset)
        {
            // The offset text is split on commas and spaces. The first part is an offset as
            // ParseOffset reads it, and the optional second part is a content keyword: enemy, npc
            // or loot. Any other keyword means "any titled tile".
            string[] values = offset.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            int distanceMin = 0;
            int distanceMax = 1000000;

            bool matchAny = true;
            if (values.Length > 0)
            {
                if (!ParseOffset(values[0], out distanceMin, out distanceMax))
                    return null;

                // A ">N" offset is turned into an exclusion: the search range becomes path lengths
                // below N and matchAny is cleared. So "<4, enemy" wants an enemy tile at a path
                // length under 4, while ">4, enemy" wants no enemy that close.
                if (values[0].StartsWith(">"))
                {
                    distanceMax = distanceMin;
                    distanceMin = 0;

                    matchAny = false;
                }
            }

            Type targetContent = null;
            if (values.Length > 1)
            {
                switch (values[1])
                {
                    case "enemy":
                        targetContent = typeof(EnemySpawnData);
                        break;
                    case "npc":
                        targetContent = typeof(TileNPCData);
                        break;
                    case "loot":
                        targetContent = typeof(LootSpawnData);
                        break;
                }
            }

            MapTile tile = null;
            bool found = false;

            // Makes up to 1000 random draws and skips the landing tile and any tile that already
            // has a content title; returns null if every draw fails.
            int attempts = 1000;
            while (!found && attempts-- > 0)
            {
                tile = _map.Tiles[UnityEngine.Random.Range(0, _map.Tiles.Count)];
                if (tile == _map.GetLandingTile())
                    continue; // can't pick landing

                if (!string.IsNullOrEmpty(tile.ContentTitle))
                    continue; // need to find a tile without other content

                // Without an offset, the first free tile drawn is taken and the content keyword is
                // ignored.
                if (distanceMin == 0 && distanceMax == 1000000)
                {
                    // no offset
                    found = true;
                    break;
                }

                var searchTiles = GetTilesWithinPathDistance(tile, distanceMin, distanceMax);
                bool searchResult = false;
                // search tiles and make sure condition is met
                if (targetContent == null)
                {
                    if (searchTiles.Exists(t => !string.IsNullOrEmpty(t.ContentTitle)))
                        searchResult = true;
                }
                else
                {
                    if (searchTiles.Exists(t => MatchContents(t, targetContent)))
                        searchResult = true;
                }

                // A tile is accepted when the search result equals matchAny: matching content
                // found for a normal offset, or none found for a ">" offset.
                if (matchAny == searchResult)
                    found = true;
            }

            return found ? tile : null;
        }

        MapTile PickTileWithOrigin(MapTile origin, int distanceMin, int distanceMax)
        {
            // Lists every untitled tile other than origin that is reachable from it with a path
            // length strictly between the bounds, then picks one uniformly. When no tile
            // qualifies, it logs an error and returns null.
            var pathfinder = new TileMapPathfinder(_map);
            var path = new List<MapTile>();
            var eligibleTiles = _map.Tiles.Where((t) => {
                if (t == origin || !string.IsNullOrEmpty(t.ContentTitle))
                    return false;

                // The path list is shared by every call of this lambda, so it is cleared before
                // each search.
                path.Clear();
                if (!pathfinder.FindPath(origin, t, path, PathFinderOptions.NoRestrictions))
                    return false;
                
                return path.Count > 0 && path.Count > distanceMin && path.Count < distanceMax;
            }).ToArray();

            if (eligibleTiles.Length == 0)
            {
                Debug.LogError($"Couldn't find a tile; origin = {origin.Position}, distanceMin = {distanceMin}, distanceMax = {distanceMax}");
                return null;
            }

            int result = UnityEngine.Random.Range(0, eligibleTiles.Length);

            return eligibleTiles[result];
        }

        // Tasks

        [Task]
        bool SetLocation(string location, string offset)
        {
            // Starting a new location closes the previous one. Its data is written only if some
            // was collected, so a tile that only received a title or display name keeps its
            // existing ContentData. All pending state is then cleared.
            if (_contentData.Count > 0 || _enemyTemplatePaths.Count > 0 || _lootIds.Count > 0)
                FinalizeTile();

            _contentTile = null;
            _contentData.Clear();
            _enemyTemplatePaths.Clear();
            _lootIds.Clear();

            MapTile originTile = null;
            // The location picks an origin: "landing", "end", "random", or the exact content title
            // of a tile. An offset then moves the content tile away from that origin.
            if (location.Equals("landing", StringComparison.OrdinalIgnoreCase))
            {
                originTile = _map.GetLandingTile();
            }
            else if (location.Equals("end", StringComparison.OrdinalIgnoreCase))
            {
                var pieceTiles = _graph.EndNode.piece.Tiles;

                // pick one of the end piece tiles
                int limit = 1000;
                // Draws end-piece tiles at random, up to 1000 times, until one is reachable from
                // the landing tile.
                while (originTile == null && limit-- > 0)
                {
                    originTile = _map.GetTile(pieceTiles[UnityEngine.Random.Range(0, pieceTiles.Length)].Position);
                    TileMapPathfinder pathfinder = new TileMapPathfinder(_map);
                    var path = new List<MapTile>();
                    if (!pathfinder.FindPath(_map.GetLandingTile(), originTile, path, PathFinderOptions.NoRestrictions))
                    {
                        originTile = null; // can't get there
                    }
                }
                Debug.Log("end " + originTile);

                if (originTile == null)
                {
                    Debug.LogError("Couldn't find tile with end origin, offset = " + offset);
                    return false;
                }

            }
            else if (location.Equals("random", StringComparison.OrdinalIgnoreCase))
            {
                // Random placement applies its own offset and content keyword and skips the origin
                // handling below.
                _contentTile = PickRandomTile(offset);
                return _contentTile != null;
            }
            else
            {
                // Finds tiles titled by earlier TileContent calls in this run or an earlier one,
                // which lets recipes place content relative to each other.
                originTile = _map.Tiles.FirstOrDefault(t => t.ContentTitle == location);                
                if (originTile == null)
                {
                    Debug.Log("Couldn't find named tile: " + location);
                    return false;
                }
            }

            int distanceMin = 0;
            int distanceMax = 1000000;
            if (!ParseOffset(offset, out distanceMin, out distanceMax))
                return false;

            // Without an offset, the origin itself becomes the content tile even if it already has
            // content; with an offset, a free tile in range of the origin is chosen.
            if (distanceMin == 0 && distanceMax == 1000000 && originTile != null)
            {
                _contentTile = originTile;
                return true;
            }

            _contentTile = PickTileWithOrigin(originTile, distanceMin, distanceMax);
            return _contentTile != null;
        }

        [Task]
        bool TileContent(string title)
        {
            if (_contentTile == null)
                return false;

            // The title also lets SetLocation find this tile by name, and it makes the tile
            // ineligible for random and offset placement, which skip titled tiles.
            _contentTile.ContentTitle = title;
            return true;
        }

        [Task]
        bool DisplayName(string title)
        {
            if (_contentTile == null)
                return false;

            _contentTile.DisplayName = title;
            return true;
        }

        [Task]
        bool Encounter(string conversationTitle, bool allowMultipleVisits)
        {
            if (_contentTile == null)
                return false;

            EncounterTileData encounter = new EncounterTileData();
            encounter.ConversationTitle = conversationTitle;
            encounter.AllowMultipleVisits = allowMultipleVisits;
            _contentData.Add(encounter);
            return true;
        }

        [Task]
        bool TileIcon(string iconType, string unexploredIconType)
        {
            if (_contentTile == null)
                return false;

            TileIconData tileIcon = new TileIconData();
 
            // Enum.Parse matches names case-sensitively and throws for a name that MapIconType
            // does not define.
            tileIcon.MapIconType = (MapIconType)Enum.Parse(typeof(MapIconType), iconType);
            tileIcon.UnexploredIconType = (MapIconType)Enum.Parse(typeof(MapIconType), unexploredIconType);

            _contentData.Add(tileIcon);
            return true;
        }

        [Task]
        bool TileNPC(string npcPrefabName, string buttonText)
        {
            if (_contentTile == null)
                return false;

            // All NPCs on a tile share one TileNPCData. The button text comes from the first call,
            // and later calls only append template paths.
            TileNPCData npcData = _contentData.Find(d => d is TileNPCData) as TileNPCData;
            if (npcData == null)
            {
                npcData = new TileNPCData();
                npcData.UnitTemplatePaths = new string[0];
                npcData.ButtonText = buttonText;
                _contentData.Add(npcData);
            }

            var paths = new List<string>();
            paths.AddRange(npcData.UnitTemplatePaths);
            paths.Add(System.IO.Path.Combine(UnitTemplatePath, npcPrefabName + ".prefab"));
            npcData.UnitTemplatePaths = paths.ToArray();
            return true;
        }

        [Task]
        bool Enemy(string enemyPrefabName)
        {
            if (_contentTile == null)
                return false;

            // Paths gathered here become a single EnemySpawnData when the tile is finalized,
            // together with the enemies added by the spawn tasks.
            _enemyTemplatePaths.Add(System.IO.Path.Combine(UnitTemplatePath, enemyPrefabName + ".prefab"));
            return true;
        }

        [Task]
        bool RandomEnemySpawn(bool addConversation)
        {
            if (_contentTile == null)
                return false;

            EnemySpawnGenerator spawnGenerator = new EnemySpawnGenerator(_map, _graph);
            // The spawn is sized by the ship level, and its enemy templates are taken from the
            // Enemies subfolder.
            EnemySpawnGenerator.EnemySpawn spawn = spawnGenerator.CreateEnemySpawn(_ship.ShipLevel, null);

            if (addConversation)
            {
                EncounterTileData encounter = new EncounterTileData();
                encounter.ConversationTitle = spawn.conversationTitle;
                encounter.AllowMultipleVisits = true;
                _contentData.Add(encounter);
            }

            foreach (var e in spawn.enemies)
            {
                _enemyTemplatePaths.Add(System.IO.Path.Combine(UnitTemplatePath, "Enemies/" + e.name + ".prefab"));
            }

            return true;
        }

        [Task]
        bool EnemySpawn(string tableName, bool addConversation)
        {
            if (_contentTile == null)
                return false;

            EnemySpawnGenerator spawnGenerator = new EnemySpawnGenerator(_map, _graph);
            var spawn = spawnGenerator.CreateSpawnFromTable(tableName);
            // A null spawn from the table fails the node without adding anything to the tile.
            if (spawn == null) return false;

            if (addConversation)
            {
                EncounterTileData encounter = new EncounterTileData();
                encounter.ConversationTitle = spawn.conversationTitle;
                encounter.AllowMultipleVisits = true;
                _contentData.Add(encounter);
            }

            foreach (var e in spawn.enemies)
            {
                _enemyTemplatePaths.Add(System.IO.Path.Combine(UnitTemplatePath, "Enemies/" + e.name + ".prefab"));
            }

            return true;
        }

        [Task]
        bool StartConversationAfterCombat(string conversationName, string npcTemplate)
        {
            if (_contentTile == null)
                return false;
            var convoData = new StartConversationAfterCombatData();
            convoData.ConversationTitle = conversationName;
            if (!string.IsNullOrEmpty(npcTemplate))
                convoData.NPCTemplate = System.IO.Path.Combine(UnitTemplatePath, npcTemplate + ".prefab");
            _contentData.Add(convoData);
            return true;
        }

        [Task]
        bool Loot(string lootIdOrName)
        {
            if (_contentTile == null)
                return false;

            string lootId = InventoryItem.GetItemId(lootIdOrName);

            // An unknown item is logged, but the task still succeeds, so the recipe continues
            // without that item.
            if (lootId != null)
            {
                _lootIds.Add(lootId);
            }
            else
            {
                Debug.LogError("Item not found: " + lootIdOrName);
            }

            return true;
        }

        [Task]
        bool LootSpawn(bool searchable)
        {
            if (_contentTile == null)
                return false;

            if (searchable)
            {
                var searchableLoot = ShipContentGenerator.CreateSearchableLoot(_contentTile);
                _contentData.Add(searchableLoot);
            }

            LootSpawnData lootSpawnData = new LootSpawnData();
            lootSpawnData.AutoGenerateLoot = true;
            _contentData.Add(lootSpawnData);

            return true;
        }

    }
}
