// Jobs from a new game to the ship: crew, starmap, launch, ship generation, exploration, rooms and
// loot, each run from the program's start (GameHarness.Boot) through the entry the player reaches.
using System.Collections.Generic;
using System.Linq;
using Derelicts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShipJobsTests
    {
        private const int Seed = 1;

        // ---- shared steps ------------------------------------------------------------------------

        /// <summary>
        /// Main menu New Game, then the crew creation panel's Start button; the game goes on to
        /// the station.
        /// </summary>
        private static void NewGame()
        {
            GameHarness.Boot();
            // Generation is random; a fixed seed keeps each run's ship the same.
            Random.InitState(Seed);
            FindButton("NewGameButton").onClick.Invoke();
            GameHarness.RunUntil(() => GameManager.Instance.crewCreationPanel.startButton.gameObject.activeInHierarchy);
            GameHarness.RunFrames(60);
            GameManager.Instance.crewCreationPanel.startButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
        }

        /// <summary>
        /// Launches a derelict from the station: the ship button opens the starmap, the ship's
        /// marker selects it and the launch button goes through BaseUIManager.OnLaunchButton
        /// (energy refill, GameManager.StartShip); waits until the crew stands on its map.
        /// </summary>
        private static void Launch(SavedShipInfo ship)
        {
            var station = BaseUIManager.Instance;
            FindButton("ShipButton").onClick.Invoke();
            var marker = station.starmapScreen.mapArea.GetComponentsInChildren<Button>()
                .First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == ship.Registry);
            marker.onClick.Invoke();
            station.starmapScreen.launchButton.onClick.Invoke();
            WaitForView(ActiveScene.Map);
            Assert.Same(ship, GameManager.Instance.CurrentShip);
            Assert.NotNull(GameManager.Player);
        }

        /// <summary>
        /// A new game whose starmap is generated (as for a saved run), launched to the first ship.
        /// </summary>
        private static SavedShipInfo NewGameOnGeneratedShip()
        {
            NewGame();
            GameManager.State.Starmap.Clear();
            StarmapGenerator.PopulateStarmap();
            var ship = GameManager.State.Starmap[0];
            Launch(ship);
            return ship;
        }

        private static void WaitForView(ActiveScene view)
        {
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == view && !GameSceneManager.Instance.IsInTransition);
        }

        private static Button FindButton(string name)
        {
            return Object.FindObjectsOfType<Button>().First(b => b.name == name);
        }

        private static Map CurrentMap
        {
            get { return (Map)GameManager.Instance.MapView.Map; }
        }

        /// <summary>
        /// Walks the crew to a tile as the player does: the pointer on the goal tile and a click
        /// (PlayerController.Update and PathController.MakePath take the path on Select). A second
        /// click on the goal while the crew moves (the double click) enters its room on arrival.
        /// </summary>
        internal static void WalkTo(MapTile goal, bool doubleClick = false)
        {
            var player = GameManager.Player;
            var path = new List<MapTile>();
            Assert.True(new TileMapPathfinder(CurrentMap).FindPath(player.CurrentTile, goal, path, PathFinderOptions.NoRestrictions));
            // The player picks a path only through tiles out of the fog; the scanner (as the Lua
            // ScanTileNamed does) uncovers the ones on the way.
            foreach (var tile in path.Where(t => t.Visibility == TileVisibility.Invisible))
            {
                player.ScanTile(tile.Position, 0);
            }
            // The map scrolls until the goal shows well inside the screen: the pointer rests on the
            // screen's edge toward it (PlayerController's edge scrolling), then on the goal until the
            // camera has stopped.
            var world = GameManager.Instance.MapView.TileToWorldPosition(goal.Position);
            var inside = new Rect(0.1f * Screen.width, 0.1f * Screen.height, 0.8f * Screen.width, 0.8f * Screen.height);
            System.Func<float, float, float> toward = (v, size) => v < 0.1f * size ? 0f : v >= 0.9f * size ? size : v;
            var last = Vector3.zero;
            GameHarness.RunUntil(() =>
            {
                var point = Camera.main.WorldToScreenPoint(world);
                Input.mousePosition = new Vector3(toward(point.x, Screen.width), toward(point.y, Screen.height), 0f);
                bool settled = inside.Contains(point) && point == last;
                last = point;
                return settled;
            });
            // A frame's rest on the goal draws the path, then the click.
            GameHarness.RunFrames(1);
            Input.PressMouseButton(0);
            GameHarness.RunFrames(1);
            if (doubleClick)
            {
                Input.PressMouseButton(0);
            }
            GameHarness.RunUntil(() => !player.IsMoving || GameSceneManager.Instance.IsInTransition, 60 * 60 * 5);
        }

        // ---- 1. new game ---------------------------------------------------------------------------

        [Fact]
        public void NewGameMakesACrewOfTwoAndTheDefaultStarmap()
        {
            NewGame();

            var crew = GameManager.State.Characters;
            Assert.Equal(2, crew.Count);
            Assert.All(crew, c => Assert.False(string.IsNullOrEmpty(c.Name)));
            Assert.All(crew, c => Assert.NotNull(c.Class));
            Assert.False(string.IsNullOrEmpty(GameManager.Instance.CrewName));
            // A new save gets the configuration's fixed first starmap.
            Assert.Equal(new[] { "Kestrel", "Heron", "Tern" }, GameManager.State.Starmap.Select(s => s.ShipName).ToArray());
        }

        [Fact]
        public void CrewCreationPicksClassAndPortraitWithItsButtons()
        {
            GameHarness.Boot();
            var creation = GameManager.Instance.crewCreationPanel;
            Assert.False(creation.gameObject.activeSelf);
            FindButton("NewGameButton").onClick.Invoke();
            GameHarness.RunFrames(60);
            var second = creation.characterPanels[1];
            System.Action<string> click = name => second.transform.Find(name).GetComponent<Button>().onClick.Invoke();
            var portraits = Resources.LoadAll<Sprite>("CharacterPortraits/PlayerPortraits");
            Assert.Equal(portraits[0], second.portrait.sprite);

            click("NextClassButton");
            click("NextPortraitButton");
            click("NextPortraitButton");
            click("PreviousPortraitButton");
            Assert.Equal("Medic", second.classText.text);
            Assert.Equal(portraits[1], second.portrait.sprite);
            // A crew member needs a name before the crew can start.
            string name = second.nameField.text;
            second.nameField.text = "";
            Assert.False(creation.startButton.interactable);
            second.nameField.text = name;
            Assert.True(creation.startButton.interactable);
            creation.startButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);

            var crew = GameManager.State.Characters;
            Assert.Equal(new[] { "Soldier", "Medic" }, crew.Select(c => c.Class.Name).ToArray());
            Assert.Equal(new[] { portraits[0], portraits[1] }, crew.Select(c => c.Portrait).ToArray());
        }

        // ---- 2. starmap ----------------------------------------------------------------------------

        [Fact]
        public void GeneratedStarmapHasThreeDerelictsWithQuests()
        {
            NewGame();
            Assert.False(string.IsNullOrEmpty(GameManager.Instance.SaveFileName));
            GameManager.State.Starmap.Clear();

            StarmapGenerator.PopulateStarmap();

            var ships = GameManager.State.Starmap;
            Assert.Equal(3, ships.Count);
            Assert.Equal(3, ships.Select(s => s.Registry).Distinct().Count());
            Assert.Equal(new[] { 1, 2, 3 }, ships.Select(s => s.ShipParameters.ShipLevel).ToArray());
            Assert.All(ships, s => Assert.InRange(s.Distance, 5f, 20f));
            Assert.All(ships, s => Assert.Equal(250 + Stats.RoundToInt(s.Distance - 5) * 5, s.TravelPrice));
            // One main quest and one side quest for the first ship; each quest is used once.
            Assert.Equal("Recover the Logs", ships[0].Quests[0]);
            Assert.Equal(ships[0].ShipName, DialogueLua.GetQuestField("Recover the Logs", "Ship").AsString);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Recover the Logs"));
            Assert.Equal(ships.SelectMany(s => s.Quests).Count(), ships.SelectMany(s => s.Quests).Distinct().Count());

            // The second ship is given the Clear the Hold contract (no control hands it to a ship yet).
            ships[1].Quests = new[] { "Clear the Hold" };
            // Launching from the starmap refills the missing energy at a credit a point first.
            GameManager.State.Energy = 60;
            int credits = GameManager.State.Credits;
            Launch(ships[1]);
            Assert.Equal(GameManager.State.MaxEnergy, GameManager.State.Energy);
            Assert.Equal(credits - 40, GameManager.State.Credits);
            // The contract's recipe puts raiders from their spawn table in the ship's hold.
            var raiders = CurrentMap.Tiles.Single(t => t.ContentTitle == "Hold").GetContentData<EnemySpawnData>();
            Assert.NotNull(raiders);
            Assert.NotEmpty(raiders.UnitTemplatePaths);
            Assert.All(raiders.UnitTemplatePaths, p => Assert.EndsWith("Enemies/Raider.prefab", p));
        }

        [Fact]
        public void ReturningAfterEveryShipIsVisitedReplacesThemButShipsWithAnActiveQuest()
        {
            NewGame();
            var fixedShips = GameManager.State.Starmap.ToList();

            // Each ship visited, back through the landing room's return button.
            void VisitEach(List<SavedShipInfo> visited)
            {
                foreach (var ship in visited)
                {
                    Assert.Equal(visited.Count, GameManager.State.Starmap.Count(visited.Contains));
                    Launch(ship);
                    UIManager.Instance.closeButton.onClick.Invoke();
                    WaitForView(ActiveScene.Room);
                    FindButton("ReturnToStationButton(Clone)").onClick.Invoke();
                    WaitForView(ActiveScene.Base);
                }
            }

            // The fixed ships hold no quests: they leave, and generated ships with their quests come.
            VisitEach(fixedShips);
            var generated = GameManager.State.Starmap.ToList();
            Assert.Equal(3, generated.Count);
            Assert.Empty(generated.Intersect(fixedShips));
            Assert.All(generated, s => Assert.NotNull(s.ShipParameters));
            Assert.Contains("Recover the Logs", generated.SelectMany(s => s.Quests));
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Recover the Logs"));

            // Visited with Recover the Logs left active, its ship stays and the other two are replaced.
            VisitEach(generated);
            var ships = GameManager.State.Starmap;
            Assert.Equal(generated.Where(s => s.Quests.Contains("Recover the Logs")), ships.Intersect(generated));
            Assert.Equal(4, ships.Count);
            Assert.Equal(ships.Count, ships.Select(s => s.ShipName).Distinct().Count());
        }

        // ---- 3. ship generation --------------------------------------------------------------------

        [Fact]
        public void LaunchGeneratesTheShipWithLandingEnemiesLootAndQuestContent()
        {
            var ship = NewGameOnGeneratedShip();

            var map = CurrentMap;
            var landing = map.GetLandingTile();
            Assert.NotNull(landing);
            Assert.Equal(landing.Position, GameManager.Player.Position);
            Assert.NotNull(landing.GetContents<LandingTile>());
            Assert.Contains(map.Tiles, t => t.GetContents<EnemySpawn>() != null);
            Assert.Contains(map.Tiles, t => t.GetContents<SearchableLootTile>() != null);
            // The main quest's recipe placed the bridge, with its encounter and the quest item.
            var bridge = map.Tiles.Single(t => t.ContentTitle == "Bridge");
            Assert.Equal("Bridge_Console", bridge.GetContentData<EncounterTileData>().ConversationTitle);
            Assert.Contains(bridge.GetContents<LootSpawn>().Items, i => i.Name == "Power Cell");
            Assert.Equal(ship.MapName, GameManager.State.MapName);

            // The map's Quest Log button opens the log with the ship's quest; a second click closes it.
            var ui = UIManager.Instance;
            ui.questLogButton.Button.onClick.Invoke();
            Assert.True(ui.questLogPanel.gameObject.activeSelf);
            Assert.Contains("RECOVER THE LOGS", ui.questLogPanel.questListLayout.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
            Assert.Contains("Reach the bridge", ui.questLogPanel.details.text);
            ui.questLogButton.Button.onClick.Invoke();
            Assert.False(ui.questLogPanel.gameObject.activeSelf);
        }

        [Fact]
        public void OutlineGeneratorFillsAHullWithPiecesLandingEnemiesAndLoot()
        {
            NewGame();
            var generator = new GameObject("ShipGenerator").AddComponent<ShipGenerator>();
            generator.shipTemplate = AssetFiles.Load<ShipParametersTemplate>("Ships/Tier1Outline");
            generator.shipParameters = generator.shipTemplate.GetParameters();
            generator.Initialize();

            Assert.True(generator.Generate(generator.shipParameters.PieceSet));

            var map = generator.Map;
            var hull = generator.Outline.HullTiles;
            // Pieces are glued inside the hull outline until it is filled to the minimum.
            Assert.All(map.Tiles, t => Assert.Contains(t.Position, hull));
            Assert.True(100f * map.Tiles.Count / hull.Count >= generator.shipParameters.MinimumFillPercentage);
            Assert.True(generator.Graph.Nodes.Length > 2);
            Assert.True(map.GetLandingTile().HasTag("landing"));
            Assert.Contains(map.Tiles, t => t.GetContentData<EnemySpawnData>() != null);
            Assert.Contains(map.Tiles, t => t.GetContentData<SearchableLootTileData>() != null);
        }

        [Fact]
        public void ShipWithoutATemplateGetsTheHandMadeMapWithItsTileContents()
        {
            NewGame();
            var ship = GameManager.State.Starmap.Single(s => s.ShipName == "Tern");
            Assert.Null(ship.ShipParameters);

            // The ship scene's map view loads its hand-made map (xmlMapAsset, Ships/DockMap).
            Launch(ship);
            var view = Object.FindObjectOfType<TileMapView>();
            Assert.Equal(7, view.Map.Tiles.Count);
            Assert.NotNull(view.Map.GetLandingTile().GetContents<LandingTile>());
            Assert.Equal(view.Map.GetLandingTile().Position, GameManager.Player.Position);
            Assert.Equal("Trader_Greeting", view.Map.GetTile(new Vector2i(4, 0)).GetContents<EncounterTile>().saveData.ConversationTitle);

            // Its cargo room is searched like any other.
            var cargo = CurrentMap.Tiles.Single(t => t.ContentTitle == "Loot");
            WalkTo(cargo);
            WaitForView(ActiveScene.Room);
            FindButton("LootButton(Clone)").onClick.Invoke();
            Assert.NotEmpty(cargo.GetContents<LootSpawn>().Items);
        }

        // ---- 4. exploration ------------------------------------------------------------------------

        [Fact]
        public void WalkingPaysEnergyPerStepAndRevealsTiles()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            var start = GameManager.Player.CurrentTile;
            var goal = CurrentMap.GetNeighbors(start).First(t => t != null && !t.IsEmpty && t.Contents.Length == 0);
            int energy = GameManager.State.Energy;

            // Inventory, Crew, Crew: the crew overlay opens, switches mode and closes back to the map.
            var ui = UIManager.Instance;
            ui.inventoryButton.Button.onClick.Invoke();
            ui.crewButton.Button.onClick.Invoke();
            ui.crewButton.Button.onClick.Invoke();
            Assert.Equal(UIManager.UIState.Map, ui.State);

            WalkTo(goal);

            Assert.Equal(goal.Position, GameManager.Player.Position);
            Assert.Equal(energy - GameManager.Config.moveEnergy, GameManager.State.Energy);
            Assert.Equal(TileVisibility.Explored, goal.Visibility);
            Assert.Equal(goal.Position, GameManager.State.MapPosition);
        }

        [Fact]
        public void PathQueuedWithShiftWalksToTheLootRoomAndStopsThere()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            var player = GameManager.Player;
            var lootTile = CurrentMap.Tiles.Where(t => t.GetContents<SearchableLootTile>() != null)
                .OrderBy(t => CurrentMap.Distance(t.Position, player.Position)).First();
            // A step toward the loot room and a scan bring it on screen out of the fog.
            WalkTo(CurrentMap.GetNeighbors(player.CurrentTile).Where(t => t != null && !t.IsEmpty)
                .OrderBy(t => CurrentMap.Distance(t.Position, lootTile.Position)).First());
            UIManager.Instance.scanButton.onClick.Invoke();
            GameHarness.RunUntil(() => UIManager.Instance.scanButton.interactable, 600);
            System.Func<MapTile, Vector3> onScreen = t => Camera.main.WorldToScreenPoint(GameManager.Instance.MapView.TileToWorldPosition(t.Position));

            // With Shift held the click on the room queues its path without walking; the pointer
            // then rests on a tile still in the fog (no path there) as Shift is let go, and the
            // crew sets off.
            Input.mousePosition = onScreen(lootTile);
            GameHarness.RunFrames(1);
            Input.PressKey(KeyCode.LeftShift);
            Input.PressMouseButton(0);
            GameHarness.RunFrames(1);
            Assert.False(player.IsMoving);
            Input.mousePosition = onScreen(CurrentMap.Tiles.Where(t => t.Visibility == TileVisibility.Invisible)
                .OrderBy(t => CurrentMap.Distance(t.Position, player.Position)).First());
            GameHarness.RunFrames(1);
            Assert.True(player.IsMoving);

            // The unvisited loot room stops the crew on entry and opens; the walk ends.
            GameHarness.RunFrames(600);
            Assert.False(player.IsMoving);
            Assert.Equal(lootTile.Position, player.Position);
            WaitForView(ActiveScene.Room);
        }

        [Fact]
        public void MapActionsTakeNoPressWhileTheCrewOverlayIsOpen()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            var crewButton = UIManager.Instance.crewButton.Button;

            // The crew overlay's state disables the map's action set: a middle click scrolls no map.
            crewButton.onClick.Invoke();
            Input.PressMouseButton(2);
            Assert.False(InputManager.MapActions.ScrollMap.IsPressed);
            crewButton.onClick.Invoke();
            Assert.True(InputManager.MapActions.ScrollMap.IsPressed);
        }

        [Fact]
        public void RunningOutOfEnergyEndsTheGame()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            var goal = CurrentMap.GetNeighbors(GameManager.Player.CurrentTile).First(t => t != null && !t.IsEmpty);
            GameManager.State.Energy = 0;

            WalkTo(goal);

            var panel = Object.FindObjectOfType<GameOverPanel>();
            Assert.NotNull(panel);
            Assert.True(panel.OutOfEnergy);
            GameHarness.RunFrames(2);
            Assert.Equal(panel.energyDeathText, panel.reasonText.text);

            // Restart reloads the run's last save: the crew is back on the ship as it arrived.
            panel.transform.Find("Panel/RestartButton").GetComponent<Button>().onClick.Invoke();
            WaitForView(ActiveScene.Map);
            Assert.True(panel == null);
            Assert.Equal(GameManager.State.MaxEnergy, GameManager.State.Energy);
            Assert.Equal(CurrentMap.GetLandingTile().Position, GameManager.Player.Position);
        }

        [Fact]
        public void ScanButtonPaysScanEnergyAndScansAround()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            GameHarness.RunFrames(120);
            int energy = GameManager.State.Energy;

            UIManager.Instance.scanButton.onClick.Invoke();
            GameHarness.RunUntil(() => UIManager.Instance.scanButton.interactable, 600);

            Assert.Equal(energy - GameManager.Config.scanEnergy, GameManager.State.Energy);
            var landing = CurrentMap.GetLandingTile();
            int radius = GameManager.Config.defaultScanRadius;
            Assert.All(CurrentMap.Tiles.Where(t => CurrentMap.Distance(t.Position, landing.Position) == 1 && !t.IsEmpty),
                t => Assert.NotEqual(TileVisibility.Invisible, t.Visibility));
            Assert.True(radius >= 1);
        }

        // ---- 5. rooms ------------------------------------------------------------------------------

        [Fact]
        public void EnteringAndLeavingTheLandingRoom()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);

            // The map's close button switches to the room of the crew's tile.
            UIManager.Instance.closeButton.onClick.Invoke();
            WaitForView(ActiveScene.Room);

            var generator = GameSceneManager.Instance.SceneGenerator;
            Assert.NotNull(generator.GetComponentInChildren<SpriteRenderer>());
            Assert.Equal(UIManager.UIState.Room, UIManager.Instance.State);
            // The landing room shows the return button (LandingTile.OnPrepareRoom).
            var returnButton = FindButton("ReturnToStationButton(Clone)");
            Assert.NotNull(returnButton);
            // The first entry barks the pilot's line (BarkTileTrigger's BarkUITrigger) in the
            // dialogue UI's speech bubble, at the trigger's position.
            var barkUI = DerelictsDialogueUI.Instance.barkUI;
            GameHarness.RunFrames(2);
            Assert.True(barkUI.IsPlaying);
            Assert.True(barkUI.speechBubble.gameObject.activeSelf);
            Assert.Equal("Docked. I'll keep the engines warm.", barkUI.speechBubble.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(new Vector2(960, 300), ((RectTransform)barkUI.speechBubble.transform).anchoredPosition);
            Assert.True(CurrentMap.GetLandingTile().GetContentData<BarkTileTriggerData>().HasBeenShown);

            // The room's scanner button goes back to the map; OnExitRoom removes the button and
            // closes the bark.
            var crewUnits = CombatManager.Instance.Units.ToList();
            UIManager.Instance.CIMSButton.onClick.Invoke();
            WaitForView(ActiveScene.Map);
            Assert.True(returnButton == null);
            Assert.False(barkUI.IsPlaying);
            Assert.False(barkUI.speechBubble.gameObject.activeSelf);
            // The crew's units of the room are let go: the static events no longer hold them.
            var cardPlayed = (System.Delegate)typeof(Events).GetField("OnCardPlayed", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.DoesNotContain(cardPlayed.GetInvocationList(), handler => crewUnits.Contains(handler.Target));
        }

        [Fact]
        public void ReturnButtonInTheLandingRoomGoesBackToTheStationWithTheRunSaved()
        {
            NewGame();
            var ship = GameManager.State.Starmap[0];
            Launch(ship);
            WalkTo(CurrentMap.GetNeighbors(GameManager.Player.CurrentTile).First(t => t != null && !t.IsEmpty && t.Contents.Length == 0));
            var explored = GameManager.Player.CurrentTile.Position;
            // A double click on the landing tile walks back and enters its room.
            WalkTo(CurrentMap.GetLandingTile(), true);
            int energy = GameManager.State.Energy;

            WaitForView(ActiveScene.Room);
            FindButton("ReturnToStationButton(Clone)").onClick.Invoke();
            WaitForView(ActiveScene.Base);

            Assert.NotNull(BaseUIManager.Instance);
            Assert.Null(GameManager.Instance.CurrentShip);
            // The run was saved at the station with the ship's map as the crew left it.
            GameManager.SaveManager.LoadFromFile(GameManager.Instance.SaveFileName);
            Assert.Null(GameManager.State.MapName);
            Assert.Equal(energy, GameManager.State.Energy);
            Assert.Equal(TileVisibility.Explored, GameManager.SaveManager.LoadMap(ship.MapName).GetTile(explored).Visibility);
        }

        [Fact]
        public void RoomMenuButtonOpensThePauseMenu()
        {
            NewGame();
            var ship = GameManager.State.Starmap[0];
            Launch(ship);
            var ui = UIManager.Instance;
            var menu = ui.pauseMenu;
            // The menu button sits beside the menu on the room canvas.
            ui.closeButton.onClick.Invoke();
            WaitForView(ActiveScene.Room);

            ui.pauseMenuButton.onClick.Invoke();
            Assert.True(menu.IsVisible);
            menu.resumeButton.onClick.Invoke();
            Assert.False(menu.IsVisible);

            ui.pauseMenuButton.onClick.Invoke();
            menu.settingsButton.onClick.Invoke();
            GameHarness.RunFrames(30);
            Assert.True(menu.settingsPanel.IsVisible);
            // The menu button again closes the menu and the settings with it.
            ui.pauseMenuButton.onClick.Invoke();
            GameHarness.RunFrames(30);
            Assert.False(menu.settingsPanel.IsVisible);
            Assert.False(menu.gameObject.activeSelf);

            ui.pauseMenuButton.onClick.Invoke();
            menu.saveQuitButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameManager.Instance.IsInMainMenu);
            Assert.True(Object.FindObjectOfType<UIManager>() == null);
            GameManager.Instance.continueButton.onClick.Invoke();
            WaitForView(ActiveScene.Map);
            Assert.Equal(ship.MapName, GameManager.Instance.CurrentShip.MapName);
        }

        [Fact]
        public void SaveAndLoadOnTheShipKeepTheMap()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            WalkTo(CurrentMap.GetNeighbors(GameManager.Player.CurrentTile).First(t => t != null && !t.IsEmpty && t.Contents.Length == 0));
            System.Func<string[]> snapshot = () => CurrentMap.Tiles
                .Select(t => t.Position + " " + (t.Visibility == TileVisibility.Explored) + " " + t.ContentTitle + " " + t.Contents.Length)
                .OrderBy(x => x).ToArray();
            // Loading scans around the crew again (InitializeMap), as every arrival does; the
            // explored tiles, the contents and the crew's tile come back as saved.
            var saved = snapshot();
            var position = GameManager.Player.Position;

            var ui = UIManager.Instance;
            var menu = ui.pauseMenu;
            ui.closeButton.onClick.Invoke();
            WaitForView(ActiveScene.Room);
            ui.pauseMenuButton.onClick.Invoke();
            menu.settingsButton.onClick.Invoke();
            menu.settingsPanel.saveButton.onClick.Invoke();
            ui.pauseMenuButton.onClick.Invoke();
            ui.CIMSButton.onClick.Invoke();
            WaitForView(ActiveScene.Map);
            // Changes after the save are undone by loading it back.
            WalkTo(CurrentMap.GetLandingTile());
            CurrentMap.Tiles.First(t => t.Visibility == TileVisibility.Invisible).Visibility = TileVisibility.Explored;
            ui.closeButton.onClick.Invoke();
            WaitForView(ActiveScene.Room);
            ui.pauseMenuButton.onClick.Invoke();
            menu.settingsButton.onClick.Invoke();
            menu.settingsPanel.loadButton.onClick.Invoke();
            WaitForView(ActiveScene.Map);

            Assert.Equal(saved, snapshot());
            Assert.Equal(position, GameManager.Player.Position);
        }

        /// <summary>
        /// Walks the crew into the trader's room; its encounter starts the trader's conversation on
        /// the first visit.
        /// </summary>
        private static void EnterTheTradersRoom()
        {
            WalkTo(CurrentMap.Tiles.Single(t => t.ContentTitle == "Trader"));
            WaitForView(ActiveScene.Room);
        }

        /// <summary>The response buttons the dialogue UI shows, by their labels.</summary>
        private static Dictionary<string, Button> ResponseButtons()
        {
            return DerelictsDialogueUI.Instance.GetComponentsInChildren<Button>()
                .ToDictionary(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        }

        /// <summary>The texts of the speech bubbles in the conversation area.</summary>
        private static string[] Bubbles()
        {
            return DerelictsDialogueUI.Instance.conversationArea.content.GetComponentsInChildren<TMPSpeechBubble>()
                .Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToArray();
        }

        [Fact]
        public void EncounterConversationShowsLinesAsBubblesAndRunsTheChosenResponse()
        {
            NewGameOnGeneratedShip();
            int cells = GameManager.State.Inventory.GetItemCount("Power Cell");
            // One crew member passes the trader's speech check (SkillCheck in the response's Conditions).
            var talker = GameManager.State.Characters[0];
            talker.BonusStats = new[] { new Stat { StatType = StatType.Speech, ModifierType = StatModifierType.Add, Value = 2 } };

            EnterTheTradersRoom();
            GameHarness.RunUntil(() => ResponseButtons().Count > 0);
            Assert.Equal(new[] { "Take a power cell.", "[Speech] Ask for a recharge." }, ResponseButtons().Keys.ToArray());
            GameHarness.RunUntil(() => Bubbles().Length == 2);
            Assert.Equal(new[] { "Power cells, straight off a wreck. Take one, I've got plenty.", talker.Name + " succeeded in a Speech challenge!" }, Bubbles());
            Assert.True(DialogueLua.GetVariable("Trader_Met").AsBool);
            // Meeting the trader of the ship's side quest starts that quest.
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Power Cells"));

            ResponseButtons()["Take a power cell."].onClick.Invoke();
            GameHarness.RunUntil(() => Bubbles().Contains("Safe travels."));
            Assert.Contains("We'll take one, thanks.", Bubbles());
            Assert.Empty(ResponseButtons());
            Assert.Equal(cells + 1, GameManager.State.Inventory.GetItemCount("Power Cell"));
            Assert.Equal(cells + 1, DialogueLua.GetQuestField("Power Cells", "Progress").AsInt);
            // The last line links nowhere; a click on the conversation area skips it while its
            // bubble is still opening room: the conversation ends, its bubbles go and the area
            // stays shrunk to nothing.
            var subtitles = DialogueManager.Instance.displaySettings.subtitleSettings;
            float charsPerSecond = subtitles.subtitleCharsPerSecond, minSeconds = subtitles.minSubtitleSeconds;
            var area = DerelictsDialogueUI.Instance.conversationArea;
            GameHarness.RunFrames(5);
            area.OnPointerClick(null);
            GameHarness.RunUntil(() => !DialogueManager.IsConversationActive);
            GameHarness.RunFrames(60);
            Assert.Empty(Bubbles());
            Assert.Equal(0f, area.content.sizeDelta.y);
            // The trader's talk button starts the conversation again, at the usual subtitle speed.
            FindButton("TalkButton(Clone)").onClick.Invoke();
            GameHarness.RunFrames(2);
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal(charsPerSecond, subtitles.subtitleCharsPerSecond);
            Assert.Equal(minSeconds, subtitles.minSubtitleSeconds);
        }

        [Fact]
        public void FalseConditionLeavesAResponseOut()
        {
            NewGameOnGeneratedShip();
            // No one in the crew passes the trader's speech check.
            GameManager.State.Characters.ForEach(c => c.BonusStats = new[] { new Stat { StatType = StatType.Speech, ModifierType = StatModifierType.Add, Value = -2 } });

            EnterTheTradersRoom();
            GameHarness.RunUntil(() => ResponseButtons().Count > 0);

            Assert.Equal(new[] { "Take a power cell." }, ResponseButtons().Keys.ToArray());
        }

        [Fact]
        public void CancelWhileTheRepliesAreShownCancelsTheConversation()
        {
            NewGameOnGeneratedShip();
            EnterTheTradersRoom();
            GameHarness.RunUntil(() => ResponseButtons().Count > 0);

            // Escape at the replies cancels the conversation; the trader can be talked to again.
            Input.PressKey(KeyCode.Escape);
            GameHarness.RunUntil(() => !DialogueManager.IsConversationActive, 120);
            GameHarness.RunFrames(60);
            Assert.Empty(ResponseButtons());
            Assert.Empty(Bubbles());
            FindButton("TalkButton(Clone)").onClick.Invoke();
            GameHarness.RunUntil(() => ResponseButtons().Count > 0);
        }

        // ---- 6. loot -------------------------------------------------------------------------------

        [Fact]
        public void ShipLootOffersTheEngineerKitAndTheSalvageCrate()
        {
            NewGame();
            var ship = GameManager.State.Starmap[0];
            var generator = new LootGenerator();

            // The rolls of the ship's searched rooms (LootSpawn.RollLoot, the ship's loot table).
            var names = Enumerable.Range(0, 200)
                .SelectMany(_ => generator.LootSpawn(ship.ShipParameters, new LootParameters { Level = 1 }))
                .Select(i => i.Name).ToList();

            Assert.Contains("Engineer Kit", names);
            Assert.Contains("Salvage Crate", names);
        }

        [Fact]
        public void SearchingALootRoomRollsItemsAndTakeAllAddsThem()
        {
            NewGame();
            Launch(GameManager.State.Starmap[0]);
            var lootTile = CurrentMap.Tiles.Where(t => t.GetContents<SearchableLootTile>() != null)
                .OrderBy(t => CurrentMap.Distance(t.Position, GameManager.Player.Position)).First();
            int before = GameManager.State.Inventory.Items.Count(i => i != null);

            WalkTo(lootTile);
            WaitForView(ActiveScene.Room);
            FindButton("LootButton(Clone)").onClick.Invoke();
            var spawn = lootTile.GetContents<LootSpawn>();
            var rolled = spawn.Items.ToList();
            Assert.NotEmpty(rolled);
            GameHarness.RunUntil(() => spawn.LootPanel != null && spawn.LootPanel.takeAllButton.gameObject.activeSelf);

            // The Take All button's click (wired in the panel's prefab) calls LootPanel.TakeAll.
            spawn.LootPanel.takeAllButton.onClick.Invoke();
            GameHarness.RunFrames(60);

            Assert.True(spawn.IsCleared);
            Assert.Equal(before + rolled.Count, GameManager.State.Inventory.Items.Count(i => i != null));
        }
    }
}
