/*
 * Owns the run. At start it brings up what the rest of the game takes for granted (asset
 * bundles, the database, the Lua environment and its wrappers, the CSV tables, the save manager,
 * the settings and a fresh GameState) and then opens the main menu. From the menu a new game goes
 * through crew creation to the station; Continue loads the last save. StartShip generates or
 * reloads a derelict's map, hands it to the map view and the PlayerController and raises
 * OnGameStarted. Game over shows the game over panel, whose buttons reload the last save or quit
 * to the menu.
 */
using System;
using System.IO;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class GameManager : MonoBehaviour
    {
        public GameConfiguration config;

        /// <summary>
        /// Generate the starmap also for a new game, instead of the configuration's fixed first
        /// starmap.
        /// </summary>
        public bool alwaysUseGeneratedStarmap;

        [Header("Main Menu")]
        public CanvasGroup mainMenu;
        public Button continueButton;
        public CrewCreationPanel crewCreationPanel;
        public CreditsPanel creditsPanel;

        [Header("Game Over")]
        public GameObject gameOverPanelPrefab;

        public event Action OnGameStarted;

        private static GameManager _instance;
        private static GameState _state;

        public static GameManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GameManager>();
                }
                return _instance;
            }
        }

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public static GameConfiguration Config
        {
            get { return Instance.config; }
        }

        public static GameState State
        {
            get { return _state; }
            set
            {
                // A new or loaded run's credits reach the credits displays that are already enabled.
                int oldCredits = _state != null ? _state.Credits : 0;
                _state = value;
                Events.CreditsChanged(value.Credits, oldCredits);
            }
        }

        public static GameSettings Settings { get; private set; }

        public static SaveManager SaveManager { get; private set; }

        public static PlayerController Player { get; private set; }

        public IMapView MapView { get; private set; }

        public SavedShipInfo CurrentShip { get; private set; }

        public int CurrentShipLevel
        {
            get
            {
                if (CurrentShip != null && CurrentShip.ShipParameters != null)
                {
                    return CurrentShip.ShipParameters.ShipLevel;
                }
                return 1;
            }
        }

        /// <summary>
        /// The save file of this run; null until the run is first saved.
        /// </summary>
        public string SaveFileName { get; set; }

        public string CrewName { get; set; }

        public bool WindowHasFocus { get; private set; }

        /// <summary>
        /// True while the main menu is up and waits for the player.
        /// </summary>
        public bool IsInMainMenu { get; private set; }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (this != _instance)
            {
                Destroy(gameObject);
                return;
            }

            WindowHasFocus = true;

            Settings = new GameSettings();
            Settings.Load();
            Settings.ApplyVideoSettings();

            State = new GameState();
        }

        private void Start()
        {
            AssetLoader.Initialize();

            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }

            LuaWrappers.Initialize();
            CSVReader.LoadTables(false);

            SaveManager = new SaveManager();

            Debug.Log("Game started, build " + VersionInfo.BUILD_VERSION);
            ShowMainMenu();
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            WindowHasFocus = hasFocus;
        }

        #region Main menu

        public void ShowMainMenu()
        {
            MapView = null;
            Player = null;
            CurrentShip = null;

            if (continueButton != null)
            {
                continueButton.interactable = HasLastSave();
            }

            GameSceneManager.Instance.ShowLoadingScene(false);
            AudioManager.Instance.PlayRandomMusic(config.mainMenuMusic, 2f);

            if (mainMenu == null)
            {
                IsInMainMenu = true;
                return;
            }

            mainMenu.gameObject.SetActive(true);
            mainMenu.alpha = 0f;
            mainMenu.DOFade(1f, 0.5f).OnComplete(() =>
            {
                IsInMainMenu = true;
                Debug.Log("Main menu");
            });
        }

        private void HideMainMenu()
        {
            IsInMainMenu = false;
            if (mainMenu != null)
            {
                mainMenu.gameObject.SetActive(false);
            }
        }

        public void OnNewGameButton()
        {
            HideMainMenu();

            State = new GameState { Credits = config.initialCredits };
            SaveFileName = null;
            CrewName = null;
            SaveManager.ResetMaps();
            // A new run starts from the dialogue database's quests and variables.
            DialogueManager.ResetDatabase(DatabaseResetOptions.RevertToDefault);

            crewCreationPanel.Show(OnCrewCreated);
        }

        public void OnContinueButton()
        {
            if (!HasLastSave())
            {
                return;
            }
            HideMainMenu();
            LoadGame(SaveManager.LastUsedSaveFile);
        }

        public void OnCreditsButton()
        {
            HideMainMenu();
            creditsPanel.Show(ShowMainMenu);
        }

        public void OnQuitButton()
        {
            Application.Quit();
        }

        private void OnCrewCreated(string crewName)
        {
            if (crewName == null)
            {
                ShowMainMenu();
                return;
            }

            CrewName = crewName;
            Debug.Log(string.Format("New crew {0}: {1}", crewName, string.Join(", ", State.Characters.ConvertAll(c => c.Name))));

            StarmapGenerator.PopulateStarmap();
            TrackQuestItems();
            GoToStation();
        }

        private bool HasLastSave()
        {
            var lastSave = SaveManager.LastUsedSaveFile;
            return !string.IsNullOrEmpty(lastSave) && File.Exists(Path.Combine(Application.persistentDataPath, lastSave));
        }

        #endregion

        #region Run

        /// <summary>
        /// Travels to a derelict: loads the ship scene, generates the ship on the first visit or
        /// reloads its saved map, and places the crew on it.
        /// </summary>
        public void StartShip(SavedShipInfo ship)
        {
            StartShip(ship, false);
        }

        private void StartShip(SavedShipInfo ship, bool gameWasLoaded)
        {
            CurrentShip = ship;
            State.MapName = ship.MapName;

            GameSceneManager.Instance.LoadShip(() =>
            {
                bool newMap = !SaveManager.IsMapSaved(ship.MapName);
                // A ship without a template has no parameters to generate from: it gets the
                // hand-made map that TileMapView.Initialize loads when no map was set.
                bool handMade = newMap && ship.ShipParameters == null;
                Map map = handMade ? null : newMap ? GenerateShip(ship) : SaveManager.LoadMap(ship.MapName);
                if (map == null && !handMade)
                {
                    Debug.LogError("Could not create the map of " + ship.ShipName);
                    GoToStation();
                    return;
                }

                var mapView = FindObjectOfType<TileMapView>();
                if (!handMade)
                {
                    mapView.SetMap(map);
                    mapView.CreateTileContentsFromMap();
                }
                mapView.Initialize();
                if (newMap)
                {
                    mapView.CoverMap();
                }
                MapView = mapView;

                Player = FindObjectOfType<PlayerController>();
                Player.StartingNewMap = newMap;
                Player.Initialize(gameWasLoaded);
                Player.InitializeMap();

                Debug.Log(string.Format("Arrived at {0} (level {1})", ship.ShipName, CurrentShipLevel));
                AudioManager.Instance.PlayRandomMusic(config.explorationMusic, 2f);

                OnGameStarted.SafeInvoke();
                SaveGame();
            });
        }

        /// <summary>
        /// Generates the ship's map with the GridShipGenerator beside this component and keeps a
        /// saved copy, so the generator's own map can be reused for the next ship.
        /// </summary>
        private Map GenerateShip(SavedShipInfo ship)
        {
            var generator = GetComponent<GridShipGenerator>();
            generator.shipParameters = ship.ShipParameters;
            generator.ShipInfo = ship;
            if (!generator.Generate(ship.ShipParameters.PieceSet))
            {
                return null;
            }

            generator.Map.RandomSeed = UnityEngine.Random.Range(1, int.MaxValue);
            SaveManager.SaveMap(ship.MapName, generator.Map);
            return SaveManager.LoadMap(ship.MapName);
        }

        public void ReturnToStation()
        {
            SaveCurrentMap();
            // Once every ship on the starmap has been visited (its map saved), the visited ships
            // leave it, but for those with an active quest, and generated ships with their quests join them.
            if (State.Starmap.TrueForAll(s => SaveManager.IsMapSaved(s.MapName)))
            {
                State.Starmap.RemoveAll(s => !Array.Exists(s.Quests, q => QuestLog.GetQuestState(q) == QuestState.Active));
                StarmapGenerator.PopulateStarmap();
            }
            GoToStation();
        }

        private void GoToStation()
        {
            CurrentShip = null;
            MapView = null;
            Player = null;
            State.MapName = null;

            GameSceneManager.Instance.LoadBase(() =>
            {
                Debug.Log("Arrived at the station");
                AudioManager.Instance.PlayRandomMusic(config.baseMusic, 2f);
                SaveGame();
            });
        }

        public void ReturnToMainMenu()
        {
            GameSceneManager.Instance.UnloadModeScene();
            ShowMainMenu();
        }

        /// <summary>
        /// Switches between the map and the room of the player's tile; GameManager decides which
        /// view comes next.
        /// </summary>
        public void SwitchToRoomOrMap()
        {
            var sceneManager = GameSceneManager.Instance;
            if (sceneManager.IsInTransition || Player == null)
            {
                return;
            }

            if (sceneManager.ActiveScene == ActiveScene.Map)
            {
                sceneManager.TransitionToGeneratedRoom(Player.CurrentTile.Position, null);
            }
            else if (sceneManager.ActiveScene == ActiveScene.Room)
            {
                sceneManager.TransitionToMap(null);
            }
        }

        public void GameOver(bool outOfEnergy)
        {
            Debug.Log(outOfEnergy ? "Game over: out of energy" : "Game over: defeated in combat");
            var panel = Instantiate(gameOverPanelPrefab).GetComponent<GameOverPanel>();
            panel.OutOfEnergy = outOfEnergy;
            panel.ShowArenaScore = State.ArenaMode;
            panel.OnButtonPressed += OnGameOverButton;
        }

        private void OnGameOverButton(GameOverPanel panel, GameOverPanel.GameOverResult result)
        {
            panel.OnButtonPressed -= OnGameOverButton;
            Destroy(panel.gameObject);

            if (result == GameOverPanel.GameOverResult.Restart && !string.IsNullOrEmpty(SaveFileName))
            {
                GameSceneManager.Instance.UnloadModeScene();
                LoadGame(SaveFileName);
            }
            else
            {
                ReturnToMainMenu();
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the run to its save file, choosing a new file name the first time.
        /// </summary>
        public void SaveGame()
        {
            if (string.IsNullOrEmpty(SaveFileName))
            {
                SaveFileName = SaveManager.GetNextAvailableFileName();
            }
            SaveCurrentMap();
            SaveManager.SaveToFile(SaveFileName);
        }

        public void OnSaveButton()
        {
            SaveGame();
        }

        /// <summary>
        /// Reloads the run from its last save.
        /// </summary>
        public void OnLoadButton()
        {
            var file = !string.IsNullOrEmpty(SaveFileName) ? SaveFileName : SaveManager.LastUsedSaveFile;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            if (GameSettingsPanel.ActivePanel != null)
            {
                GameSettingsPanel.ActivePanel.Show(false);
            }
            GameSceneManager.Instance.UnloadModeScene();
            LoadGame(file);
        }

        private void LoadGame(string file)
        {
            var data = SaveManager.LoadFromFile(file);
            if (data == null)
            {
                ShowMainMenu();
                return;
            }
            SaveFileName = Path.GetFileName(file);
            TrackQuestItems();

            if (string.IsNullOrEmpty(State.MapName))
            {
                GoToStation();
                return;
            }

            var ship = State.Starmap.Find(s => s.MapName == State.MapName);
            if (ship == null)
            {
                Debug.LogError("Saved map not on the starmap: " + State.MapName);
                GoToStation();
                return;
            }
            StartShip(ship, true);
        }

        /// <summary>
        /// Quest item goals follow the inventory of the run's state, which a new game or a load
        /// has just replaced.
        /// </summary>
        private void TrackQuestItems()
        {
            var tracker = FindObjectOfType<QuestTracker>();
            if (tracker != null)
            {
                tracker.CheckQuestItems();
            }
        }

        private void SaveCurrentMap()
        {
            var map = MapView != null ? MapView.Map as Map : null;
            if (map != null && CurrentShip != null)
            {
                SaveManager.SaveMap(CurrentShip.MapName, map);
            }
        }

        #endregion
    }
}
