/*
 * Exposes game actions and queries to the dialogue system's Lua scripts, so conversations can
 * change credits, energy, inventory, map tiles, character stats and combat units, and can read
 * values back. Start binds private instance methods by reflection under Lua names. Lua passes
 * numbers as doubles, so each numeric argument is truncated to int before it reaches game state,
 * and numeric results are returned as double. A table length function and table.findindex are
 * registered directly on the Lua environment as LuaFunc delegates. ClearItemGoal, RollMod and
 * RollItem are public static so other code can reuse the quest and loot logic without going
 * through Lua.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Language.Lua;

namespace Derelicts
{
    /// <summary>
    /// Script to register helper functions with DialogueManager's Lua system
    /// </summary>
    public class DialogueHelpers : MonoBehaviour
    {
        /// <summary>
        /// Lua scripts can call these functions only after this component's Start has run. Each
        /// lookup needs Instance and NonPublic because the targets are private. GetMethod matches
        /// the exact string, so renaming a method means updating its string here as well.
        /// </summary>
        private void Start()
        {
            Lua.RegisterFunction("SetOverrideName", this,  GetType().GetMethod("SetOverrideName", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("StartConversation", this,  GetType().GetMethod("StartConversation", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("RestartConversation", this, GetType().GetMethod("RestartConversation", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("AddEnergy", this, GetType().GetMethod("AddEnergy", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("AddCredits", this, GetType().GetMethod("AddCredits", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("GetCredits", this, GetType().GetMethod("GetCredits", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("ScanTile", this, GetType().GetMethod("ScanTile", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("ScanTileNamed", this, GetType().GetMethod("ScanTileNamed", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("SetTileLocked", this, GetType().GetMethod("SetTileLocked", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("SetTilesLocked", this, GetType().GetMethod("SetTilesLocked", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("IsTileLocked", this, GetType().GetMethod("IsTileLocked", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("RemoveInventoryItems", this, GetType().GetMethod("RemoveInventoryItems", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("CompleteItemGoal", this, GetType().GetMethod("CompleteItemGoal", BindingFlags.Instance | BindingFlags.NonPublic));
            // The Lua name AddItem is bound to the C# method AddInventoryItem, which is the only
            // registration here whose Lua and C# names differ.
            Lua.RegisterFunction("AddItem", this, GetType().GetMethod("AddInventoryItem", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GenerateMod", this, GetType().GetMethod("GenerateMod", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GenerateItem", this, GetType().GetMethod("GenerateItem", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GetItemCount", this, GetType().GetMethod("GetItemCount", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("ShowCredits", this, GetType().GetMethod("ShowCredits", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("SetShields", this, GetType().GetMethod("SetShields", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("SetHealth", this, GetType().GetMethod("SetHealth", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("SetLevel", this, GetType().GetMethod("SetLevel", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GetLevel", this, GetType().GetMethod("GetLevel", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GetCrewLevel", this, GetType().GetMethod("GetCrewLevel", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("AddXP", this, GetType().GetMethod("AddXP", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GiveCrewXP", this, GetType().GetMethod("GiveCrewXP", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("SkillCheck", this, GetType().GetMethod("SkillCheck", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("GetShipName", this, GetType().GetMethod("GetShipName", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GetShipLevel", this, GetType().GetMethod("GetShipLevel", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("GetQuestShip", this, GetType().GetMethod("GetQuestShip", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("RemoveNPC", this, GetType().GetMethod("RemoveNPC", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("RemoveEncounter", this, GetType().GetMethod("RemoveEncounter", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("RemoveTileContent", this, GetType().GetMethod("RemoveTileContent", BindingFlags.Instance | BindingFlags.NonPublic));

            Lua.RegisterFunction("QuitToMainMenu", this, GetType().GetMethod("QuitToMainMenu", BindingFlags.Instance | BindingFlags.NonPublic));
            Lua.RegisterFunction("DeleteCurrentSave", this, GetType().GetMethod("DeleteCurrentSave", BindingFlags.Instance | BindingFlags.NonPublic));

            // Derelict implementations:
            Lua.Environment.Register("Length", new LuaFunc(GetTableLength));
            // The functions are added to the existing Lua table library so scripts can call them
            // as table.findindex. The as-cast gives null if the table global is not a LuaTable.
            LuaTable table = Lua.Environment.GetValue("table") as LuaTable;
            table.Register("findindex", new LuaFunc(TableFindIndex));
        }

        /// <summary>
        /// Uses GameObject.Find, which only finds active objects by name, and does nothing when
        /// nothing matches. Otherwise it reuses an existing OverrideActorName component or adds
        /// one, so repeated calls overwrite the same name instead of stacking components.
        /// </summary>
        private void SetOverrideName(string gameObjectName, string newName)
        {
            Debug.Log("override " + gameObjectName + " " + newName);
            GameObject obj = GameObject.Find(gameObjectName);
            Debug.Log(obj);
            if(obj == null)
            {
                return;
            }

            OverrideActorName actorName = obj.GetComponent<OverrideActorName>();
            if (actorName == null) actorName = obj.AddComponent<OverrideActorName>();
            actorName.overrideName = newName;
        }

        private void StartConversation(string conversation)
        {
            // Passes the player transform as the actor and gives no conversant.
            DialogueManager.StartConversation(conversation, GameManager.Player.transform);
        }

        /// <summary>
        /// Restarts a conversation at the specified dialogue entry ID (lua passes numeric arguments as doubles)
        /// </summary>
        private void RestartConversation(double entryID)
        {
            // entryID arrives as a Lua double and is truncated, so 12.0 becomes entry 12.
            Debug.Log("restart " + (int)entryID);
            // Clear the previous conversation:
            DerelictsDialogueUI ui = DialogueManager.Instance.DialogueUI as DerelictsDialogueUI;
            if (ui != null)
            {
                // Only the custom DerelictsDialogueUI gets to clear its displayed lines. Any other
                // UI type skips this step.
                ui.OnConversationRestart();
            }

            // Restart at the specified entry:
            string convo = DialogueManager.Instance.LastConversationStarted;
            // Title, actor and conversant are read before StopConversation. The restarted
            // conversation then reuses the same participants and begins at entryID instead of the
            // start.
            Transform actor = DialogueManager.Instance.CurrentActor;
            Transform conversant = DialogueManager.Instance.CurrentConversant;
            DialogueManager.Instance.StopConversation();
            DialogueManager.Instance.StartConversation(convo, actor, conversant, (int)entryID);
        }

        private void AddEnergy(double amount)
        {
            // Adding energy is expressed as negative usage, so AddEnergy(5) passes -5 to
            // UseEnergy.
            GameManager.State.UseEnergy(-(int)amount);
        }

        /// <summary>
        /// When the credits panel is hidden, it slides in, and after 0.5 s the balance changes and
        /// a popup shows the amount; 2 s later the panel slides out. Because the change is
        /// deferred, a GetCredits call made within that half second still sees the old balance.
        /// When the panel is already visible, the balance changes at once with no popup and no
        /// panel movement.
        /// </summary>
        private void AddCredits(double amount)
        {
            // Show credits display
            CreditsDisplay credits = DerelictsDialogueUI.Instance.creditPanel;
            bool wasOnScreen = credits.IsVisible;
            if(!wasOnScreen)
            {
                credits.MovePanel(true);
                // The two delayed calls are appended in order, so the panel slides out about 2.5 s
                // after the call.
                Sequence seq = DOTween.Sequence();
                seq.Append(DOVirtual.DelayedCall(0.5f, () =>
                {
                    GameManager.State.UseCredits(-(int)amount);
                    credits.ShowPopup((int)amount);
                }));
                seq.Append(DOVirtual.DelayedCall(2f, () =>
                {
                    credits.MovePanel(false);
                }));
            }
            else
            {
                GameManager.State.UseCredits(-(int)amount);
            }
        }

        private double GetCredits()
        {
            // Returned as double because Lua numbers are doubles.
            return GameManager.State.Credits;
        }

        private void ScanTile(double x, double y, double distance)
        {
            // Casting truncates toward zero, so x = 3.7 selects column 3.
            var position = new Vector2i((int)x, (int)y);
            GameManager.Player.ScanTile(position, (int)distance);
        }

        private void ScanTileNamed(string title, double distance)
        {
            // Takes the first tile whose ContentTitle equals the title exactly. If several tiles
            // share a title, only that first tile is scanned; if none matches, nothing happens.
            MapTile tile = GameManager.Instance.MapView.Map.Tiles.FirstOrDefault((t) => t.ContentTitle == title);
            if(tile != null)
            {
                GameManager.Player.ScanTile(tile.Position, (int)distance);
            }
        }

        /// <summary>
        /// Only the Locked bit is set or cleared, and the other status flags are kept. The full new
        /// status goes through ChangeTileStatus instead of being written to the tile directly.
        /// Coordinates with no tile are ignored.
        /// </summary>
        private void SetTileLocked(double x, double y, bool locked)
        {
            var map = GameManager.Instance.MapView.Map;
            MapTile tile = map.GetTile(new Vector2i((int)x, (int)y));
            if (tile != null)
            {
                MapTile.StatusFlags status = tile.Status;
                if (locked)
                {
                    status |= MapTile.StatusFlags.Locked;
                }
                else
                {
                    // ANDing with the complement clears only Locked, so Locked|X becomes X.
                    status &= ~MapTile.StatusFlags.Locked;
                }
                map.ChangeTileStatus(tile, status);
            }
        }

        private void SetTilesLocked(string tileTag, bool locked)
        {
            var map = GameManager.Instance.MapView.Map;
            // Matches tiles whose Tags array contains tileTag exactly. The query is deferred, so
            // it is evaluated once by Count and again by the foreach.
            IEnumerable<MapTile> tiles = from t in map.Tiles where Array.IndexOf(t.Tags, tileTag) != -1 select t;
            Debug.Log(tiles.Count());
            foreach(MapTile tile in tiles)
            {
                MapTile.StatusFlags status = tile.Status;
                if (locked)
                {
                    status |= MapTile.StatusFlags.Locked;
                }
                else
                {
                    status &= ~MapTile.StatusFlags.Locked;
                }
                map.ChangeTileStatus(tile, status);
            }
        }

        /// <summary>
        /// Returns false both for an unlocked tile and for coordinates that have no tile.
        /// </summary>
        private bool IsTileLocked(double x, double y)
        {
            var map = GameManager.Instance.MapView.Map;
            MapTile tile = map.GetTile(new Vector2i((int)x, (int)y));
            if (tile != null)
            {
                return tile.HasStatus(MapTile.StatusFlags.Locked);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears slots whose item name matches exactly, scanning from slot 0. A positive amount
        /// caps how many items are removed; 0 or less removes every match. For example, amount 2
        /// with matches in slots 1, 4 and 6 clears slots 1 and 4.
        /// </summary>
        private void RemoveInventoryItems(string itemName, double amount)
        {
            int amt = (int)amount;
            int match = 0;
            for (int i = 0; i < GameManager.State.Inventory.Length; i++)
            {
                InventoryItem item = GameManager.State.Inventory.GetItem(i);
                if(item != null && item.Name == itemName)
                {
                    GameManager.State.Inventory.SetItem(i, null);
                    ++match;
                    if (amt > 0 && match >= amt)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Truncates Lua's double entry number and delegates to the static ClearItemGoal.
        /// </summary>
        private void CompleteItemGoal(string questName, double entryNum, bool removeItems)
        {
            ClearItemGoal(questName, (int)entryNum, removeItems);
        }

        /// <summary>
        /// Marks a goal done by setting its progress field to -1, then reads that goal's item name
        /// and count. Entry 0 uses the quest's own Progress, Item_Goal and Goal fields; any other
        /// entry uses the per-entry field names from QuestTracker. If removeItems is set, up to
        /// that many matching items are removed.
        /// </summary>
        public static void ClearItemGoal(string quest, int entry, bool removeItems)
        {
            string itemName = null;
            int amount = 0;
            if (entry == 0)
            {
                DialogueLua.SetQuestField(quest, "Progress", -1);
                itemName = DialogueLua.GetQuestField(quest, "Item_Goal").AsString;
                amount = DialogueLua.GetQuestField(quest, "Goal").AsInt;
            }
            else
            {
                DialogueLua.SetQuestField(quest, QuestTracker.GetEntryProgressFieldName(entry), -1);
                itemName = DialogueLua.GetQuestField(quest, QuestTracker.GetEntryItemGoalFieldName(entry)).AsString;
                amount = DialogueLua.GetQuestField(quest, QuestTracker.GetEntryGoalFieldName(entry)).AsInt;
            }

            // Nothing is removed when the goal has no item name or a count of 0 or less. This
            // differs from RemoveInventoryItems, where a non-positive amount removes every match.
            if (removeItems && !string.IsNullOrEmpty(itemName) && amount > 0)
            {
                var inventory = GameManager.State.Inventory;
                // count stops the scan after amount removals. If fewer matching items exist, all
                // of them are removed.
                for (int i = 0, count = 0; i < inventory.Length && count < amount; ++i)
                {
                    if (inventory.GetItem(i) != null && inventory.GetItem(i).Name == itemName)
                    {
                        inventory.SetItem(i, null);
                        ++count;
                    }
                }
            }
        }

        /// <summary>
        /// When CreateItemNamed returns null for the name, nothing is added.
        /// </summary>
        private void AddInventoryItem(string itemName)
        {
            var item = InventoryItem.CreateItemNamed(itemName);
            if (item != null)
            {
                GameManager.State.Inventory.AddItem(item);
            }
        }

        /// <summary>
        /// Matches "core" and "extension" case-insensitively. Any other text, including an empty
        /// string, leaves ModType.Any. Equals is called on coreOrExtension, so it must not be null.
        /// </summary>
        private void GenerateMod(string equipmentType, string coreOrExtension, double minModifiers, double minLevel)
        {
            LootParameters.ModType modType = LootParameters.ModType.Any;
            if(coreOrExtension.Equals("core", StringComparison.OrdinalIgnoreCase))
            {
                modType = LootParameters.ModType.Core;
            }
            else if (coreOrExtension.Equals("extension", StringComparison.OrdinalIgnoreCase))
            {
                modType = LootParameters.ModType.Extension;
            }

            // Mod level follows the current ship's level and falls back to 1 with no ship or no
            // ship parameters, the same fallback GetShipLevel uses.
            int level = 1;
            if(GameManager.Instance.CurrentShip != null && GameManager.Instance.CurrentShip.ShipParameters != null)
            {
                level = GameManager.Instance.CurrentShip.ShipParameters.ShipLevel;
            }

            var newMod = RollMod(level, equipmentType, modType, (int)minModifiers, (int)minLevel);
            if (newMod != null)
            {
                GameManager.State.Inventory.AddItem(newMod);
                // The alert shows the new mod's name and stays up for 2 seconds; if generation
                // returns null, no item or alert appears.
                string alertText = string.Format("Received:\n<color=#a94976>{0}</color>", newMod.Name);
                DerelictsDialogueUI.Instance.ShowAlert(alertText, 2f);
            }
        }

        /// <summary>
        /// Generates a random core or extension mod with the specified level, type, etc.
        /// </summary>
        public static InventoryItem RollMod(int level, string equipmentType, LootParameters.ModType modType, int minModifiers, int minLevel)
        {
            // A null or empty equipmentType leaves the equipment type null in the loot parameters
            // instead of looking anything up.
            EquipmentType type = null;
            if (!string.IsNullOrEmpty(equipmentType))
            {
                type = Database.Instance.GetEntry<EquipmentType>(equipmentType);
            }

            // Rolled mods in dialogue shouldn't be greater level than the encounter
            var modParams = new LootParameters()
            {
                EquipmentType = type,
                FixedModType = modType,
                MinModifiers = minModifiers,
                MinLevel = minLevel,
                Level = level
            };

            // A fresh generator is built for each roll from these parameters. Its result is
            // returned as is, and GenerateMod checks it for null.
            var generator = new EquipmentGenerator(modParams);
            return generator.Generate();
        }

        private void GenerateItem(string lootTableOrItem, double level)
        {
            // If this is a loot table, roll from the table
            // Otherwise try to create the specified item
            Debug.Log("generateitem");
            // Any non-null result goes straight into the inventory with no alert, unlike
            // GenerateMod.
            var item = RollItem(lootTableOrItem, (int)level);
            if (item != null)
            {
                GameManager.State.Inventory.AddItem(item);
            }
        }

        /// <summary>
        /// Resolution order matters: an exact item name is tried first, then "AnyItem" and
        /// "AnyEquipment" select the generator's general rolls, and any other string is treated as
        /// a loot table name. An item whose name equals a table name is therefore always created
        /// directly, and that table is never rolled from here.
        /// </summary>
        public static InventoryItem RollItem(string lootTableOrItem, int level)
        {
            // If this is a loot table, roll from the table
            // Otherwise try to create the specified item
            var item = InventoryItem.CreateItemNamed(lootTableOrItem);
            Debug.Log(item);
            if (item != null)
            {
                return item;
            }

            var generator = new LootGenerator();
            // Only Level is set, so the other loot parameters keep their defaults.
            var parameters = new LootParameters()
            {
                Level = level
            };

            if(lootTableOrItem == "AnyItem")
            {
                item = generator.AnyItem(parameters);
            }
            else if(lootTableOrItem == "AnyEquipment")
            {
                item = generator.AnyEquipment(parameters);
            }
            else
            {
                item = generator.GetDropFromTable(parameters, lootTableOrItem);
            }
            Debug.Log(item);
            return item;
        }

        private double GetItemCount(string itemName)
        {
            // Returned as double because Lua numbers are doubles.
            return GameManager.State.Inventory.GetItemCount(itemName);
        }

        private void ShowCredits(bool onScreen)
        {
            // Moves the panel on or off screen without changing the balance.
            CreditsDisplay credits = DerelictsDialogueUI.Instance.creditPanel;
            credits.MovePanel(onScreen);
        }

        /// <summary>
        /// Only acts while combat is active. SetShieldsHealth takes both values, so the unit's
        /// current Health stat is passed back to leave health as it is.
        /// </summary>
        private void SetShields(string unitNameOrId, double amount)
        {
            if(CombatManager.Instance == null || !CombatManager.Instance.IsCombatActive)
            {
                return;
            }

            int value = (int)amount;
            CombatUnit unit = FindUnit(unitNameOrId);
            if(unit != null)
            {
                unit.SetShieldsHealth(value, unit.Stats[StatType.Health]);
            }
        }

        private void SetHealth(string unitNameOrId, double amount)
        {
            int value = (int)amount;
            // Outside combat, only the first character whose name matches case-insensitively is
            // changed. Numeric unit IDs are not accepted on this path.
            if (CombatManager.Instance == null || !CombatManager.Instance.IsCombatActive)
            {
                // Outside combat, we can only change player characters
                foreach(Character c in GameManager.State.Characters)
                {
                    if(c.Name.Equals(unitNameOrId, StringComparison.OrdinalIgnoreCase))
                    {
                        c.Health = value;
                        break;
                    }
                }
            }
            else
            {
                // In combat, the name or numeric ID goes through FindUnit, and the current Shields
                // stat is passed back so that only health changes.
                CombatUnit unit = FindUnit(unitNameOrId);
                if (unit != null)
                {
                    unit.SetShieldsHealth(unit.Stats[StatType.Shields], value);
                }
            }
        }

        /// <summary>
        /// Every character with the matching name gets the new level, not just the first.
        /// Experience is reset to GetLevelXP for that level so that level and experience stay
        /// consistent.
        /// </summary>
        private void SetLevel(string characterName, double level)
        {
            foreach (Character c in GameManager.State.Characters)
            {
                if (c.Name.Equals(characterName, StringComparison.OrdinalIgnoreCase))
                {
                    c.Level = (int)level;
                    c.Experience = GameManager.Config.GetLevelXP(c.Level);
                }
            }
        }

        /// <summary>
        /// Applies to every character whose name matches case-insensitively. An unmatched name does
        /// nothing.
        /// </summary>
        private void AddXP(string characterName, double xp)
        {
            foreach (Character c in GameManager.State.Characters)
            {
                if (c.Name.Equals(characterName, StringComparison.OrdinalIgnoreCase))
                {
                    c.AddXP((int)xp);
                }
            }
        }

        private void GiveCrewXP(double xp)
        {
            // Each crew member receives the full amount; the XP is not split between them.
            foreach (Character c in GameManager.State.Characters)
            {
                c.AddXP((int)xp);
            }
        }

        /// <summary>
        /// Returns the first match's level, or 0 for an unknown name.
        /// </summary>
        private double GetLevel(string characterName)
        {
            foreach (Character c in GameManager.State.Characters)
            {
                if (c.Name.Equals(characterName, StringComparison.OrdinalIgnoreCase))
                {
                    return c.Level;
                }
            }
            return 0;
        }

        private double GetCrewLevel()
        {
            return GameManager.State.GetMaxCharacterLevel();
        }

        /// <summary>
        /// Parses skillName case-insensitively as a StatType; a name that is not a stat makes the
        /// check fail. On success, it picks a random character whose stat value is at least level
        /// and queues a centered line naming them. For example, if two characters qualify, either
        /// one may be named.
        /// </summary>
        private bool SkillCheck(string skillName, double level)
        {
            StatType type;
            try
            {
                type = (StatType)Enum.Parse(typeof(StatType), skillName, true);
            }
            catch(Exception)
            {
                // The passed name wasn't a stat
                return false;
            }

            // Do any characters meet the requirement?
            var candidates = GameManager.State.Characters.Where((c) => c.Stats.GetValue(type) >= level).ToArray();
            // With no qualifying character the check fails and no line is queued.
            if(candidates.Length == 0)
            {
                return false;
            }

            // Pick one at random
            Character chosen = candidates[UnityEngine.Random.Range(0, candidates.Length)];

            // The queued line carries the current conversation's ID and an entry ID of -1 instead
            // of an authored entry.
            ConversationLine info;
            info = new ConversationLine()
            {
                alignment = TextAnchor.MiddleCenter,
                text = string.Format("{0} succeeded in a {1} challenge!", chosen.Name, skillName),
                dialogue = new DialogueEntry()
                {
                    conversationID = DerelictsDialogueUI.Instance.conversationArea.GetConversationId(),
                    id = -1
                }
            };

            DerelictsDialogueUI.Instance.conversationArea.QueueLine(info);
            return true;
        }

        private string GetShipName()
        {
            // Returns null when no ship is loaded.
            return GameManager.Instance.CurrentShip != null ? GameManager.Instance.CurrentShip.ShipName : null;
        }

        private double GetShipLevel()
        {
            if (GameManager.Instance.CurrentShip != null && GameManager.Instance.CurrentShip.ShipParameters != null)
            {
                // Returned as double because Lua numbers are doubles.
                return GameManager.Instance.CurrentShip.ShipParameters.ShipLevel;
            }
            else
            {
                // Falls back to 1, the same default GenerateMod uses for mod level.
                return 1;
            }
        }

        private string GetQuestShip(string quest)
        {
            // Reads the quest's Ship field as a string.
            return DialogueLua.GetQuestField(quest, "Ship").AsString;
        }

        /// <summary>
        /// npcIndex is a 1-based position among the enemy combat units in the room. It removes that
        /// unit from combat and removes the template path at the same position from the tile's NPC
        /// data, so the enemy units and UnitTemplatePaths must be in the same order.
        /// </summary>
        private void RemoveNPC(double npcIndex)
        {
            // Is this NPC in view?
            if(UIManager.Instance.State != UIManager.UIState.Room)
            {
                return;
            }

            // With no NPC data on the player's current tile, there is nothing to remove.
            TileNPCData data = GameManager.Player.CurrentTile.GetContentData<TileNPCData>();
            if (data == null)
            {
                return;
            }
            CombatUnit[] npcViews = CombatManager.Instance.Units.Where((u) => u.Team == CombatTeam.Enemy).ToArray();
            int index = (int)npcIndex;
            if(npcViews.Length < index)
            {
                return;
            }

            // Lua is 1-based
            index = Mathf.Clamp(index - 1, 0, npcViews.Length - 1);

            CombatManager.Instance.RemoveUnit(npcViews[index]);

            var templates = new List<string>();
            templates.AddRange(data.UnitTemplatePaths);
            // The same zero-based index is removed from the template list, which is written back
            // as a new array.
            templates.RemoveAt(index);
            data.UnitTemplatePaths = templates.ToArray();
        }

        /// <summary>
        /// Acts only in the room or combat view. It strips NPC and encounter data and contents from
        /// the player's current tile, blanks both of its map icons and refreshes them. It then asks
        /// the dialogue UI to remove NPCs after the conversation.
        /// </summary>
        private void RemoveEncounter()
        {
            if(!(UIManager.Instance.State == UIManager.UIState.Room || UIManager.Instance.State == UIManager.UIState.Combat))
            {
                return;
            }

            MapTile curTile = GameManager.Player.CurrentTile;
            curTile.RemoveContentData<TileNPCData>();
            curTile.RemoveContentData<EncounterTileData>();
            curTile.RemoveContents<TileNPC>();
            curTile.RemoveContents<EncounterTile>();

            TileIconData iconData = curTile.GetContentData<TileIconData>();
            if (iconData != null)
            {
                iconData.UnexploredIconType = MapIconType.None;
                iconData.MapIconType = MapIconType.None;
            }
            ((TileMapView)GameManager.Instance.MapView).UpdateIcons();
            // The refresh above casts MapView to TileMapView, so the map view must be of that
            // type.
            DerelictsDialogueUI.Instance.RemoveNPCsAfterConversation();
        }

        /// <summary>
        /// Does the same tile cleanup as RemoveEncounter, but on the first tile anywhere on the map
        /// whose ContentTitle matches, and without touching the dialogue UI. Returns false when no
        /// tile matches.
        /// </summary>
        private bool RemoveTileContent(string contentTitle)
        {
            MapTile tile = GameManager.Instance.MapView.Map.Tiles.FirstOrDefault((t) => t.ContentTitle == contentTitle);
            if(tile == null)
            {
                return false;
            }
            tile.RemoveContentData<TileNPCData>();
            tile.RemoveContentData<EncounterTileData>();
            tile.RemoveContents<TileNPC>();
            tile.RemoveContents<EncounterTile>();

            TileIconData iconData = tile.GetContentData<TileIconData>();
            if (iconData != null)
            {
                iconData.UnexploredIconType = MapIconType.None;
                iconData.MapIconType = MapIconType.None;
            }
            ((TileMapView)GameManager.Instance.MapView).UpdateIcons();
            return true;
        }

        /// <summary>
        /// A string that parses as an integer is treated as a unit ID; anything else is a
        /// case-insensitive name. A unit whose name is all digits, such as "7", can therefore only
        /// be found by ID. List.Find returns null when nothing matches.
        /// </summary>
        private CombatUnit FindUnit(string nameOrId)
        {
            int id = 0;
            if (Int32.TryParse(nameOrId, out id))
            {
                return CombatManager.Instance.Units.Find((u) => u.ID == id);
            }
            else
            {
                return CombatManager.Instance.Units.Find((u) => u.Name.Equals(nameOrId, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Counts only ListValues, so keyed entries do not count. A non-table argument, or a table
        /// without list values, gives 0. A call with no arguments logs an error and returns nil.
        /// </summary>
        private LuaValue GetTableLength(LuaValue[] args)
        {
            if (args.Length < 1)
            {
                Debug.LogError("Lua: No arguments for Length");
                return LuaNil.Nil;
            }
            int count = 0;
            LuaTable table = args[0] as LuaTable;
            if (table != null && table.ListValues != null)
            {
                count = table.ListValues.Count();
            }

            return new LuaNumber(count);
        }

        /// <summary>
        /// Returns the 1-based position of the first element that equals searchValue by
        /// LuaValue.Equals, or 0 when it is absent. The result can be used directly as a Lua index,
        /// with 0 meaning not found.
        /// </summary>
        private LuaValue TableFindIndex(LuaValue[] args)
        {
            LuaTable table = args[0] as LuaTable;
            if(table == null)
            {
                Debug.LogError("Invalid table for table.findindex");
                return LuaNil.Nil;
            }
            LuaValue searchValue = args[1];

            int foundIndex = 0;
            if (table.ListValues != null)
            {
                // Indices run from 1 to Length to follow Lua's 1-based arrays.
                for (int i = 1; i <= table.Length; i++)
                {
                    if (table.GetValue(i).Equals(searchValue))
                    {
                        foundIndex = i;
                        break;
                    }
                }
            }

            return new LuaNumber(foundIndex);
        }

        /// <summary>
        /// Saves first so progress is written before the return to the main menu, then returns nil
        /// to the Lua caller.
        /// </summary>
        private LuaValue QuitToMainMenu()
        {
            GameManager.Instance.SaveGame();
            GameManager.Instance.ReturnToMainMenu();
            return LuaNil.Nil;
        }
        /// <summary>
        /// Does nothing when no save file name is set. Otherwise it deletes the file and clears
        /// both the last-used and the current save names.
        /// </summary>
        private LuaValue DeleteCurrentSave()
        {
            if(!String.IsNullOrEmpty(GameManager.Instance.SaveFileName))
            {
                GameManager.SaveManager.DeleteSaveFile(GameManager.Instance.SaveFileName);
                // So the next save isn't done through this folder the save deleted
                GameManager.SaveManager.LastUsedSaveFile = null;
                // No currently loaded save
                GameManager.Instance.SaveFileName = null;
            }
            return LuaNil.Nil;
        }
    }
}
