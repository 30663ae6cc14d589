/*
 * Loads the game's mode scenes and moves the player between the views they hold. The core scene
 * (build index 1) carries this manager and stays loaded; the station scene and the ship scene are
 * loaded additively, one at a time, behind the boot loading screen, and OnScenesLoaded is raised
 * once their objects have had Awake and Start. Inside the ship scene the map, a room and a battle
 * are views of the same scene: each transition fades the loading screen in, tells the tile's
 * contents (OnPrepareRoom before the room shows, OnEnterRoom after, OnExitRoom on leaving),
 * generates the room backdrop, switches the interface through UIManager.Show and fades out again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Derelicts
{
    public class GameSceneManager : MonoBehaviour
    {
        /// <summary>
        /// Build index of the home base scene.
        /// </summary>
        public const int BaseSceneIndex = 2;
        /// <summary>
        /// Build index of the ship scene: map, room and combat views.
        /// </summary>
        public const int ShipSceneIndex = 3;

        /// <summary>
        /// In combat test mode the scene holds the party and the enemy templates, and combat
        /// starts as soon as the scenes are loaded.
        /// </summary>
        public bool combatTestMode;

        /// <summary>
        /// The fader used for transitions between the map, room and combat views.
        /// </summary>
        public LoadingScreen loadingScreen;

        public event Action OnScenesLoaded;
        public event Action<ActiveScene> OnSceneTransitionStarted;

        private static GameSceneManager _instance;

        private LoadingScene _loadingScene;
        private List<GameObject> _modeSceneRoots = new List<GameObject>();

        public static GameSceneManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GameSceneManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Does not search the scene, so the boot scene can tell whether the core scene is loaded.
        /// </summary>
        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public ActiveScene ActiveScene { get; private set; }

        public bool IsInTransition { get; private set; }

        public SceneGenerator SceneGenerator { get; private set; }

        /// <summary>
        /// The camera that renders the room backdrop (the scene generator's background camera).
        /// </summary>
        public Camera RoomCamera { get; private set; }

        public SceneColorManager ColorManager { get; private set; }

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

            ActiveScene = ActiveScene.None;
            _loadingScene = FindObjectOfType<LoadingScene>();
            ColorManager = FindObjectOfType<SceneColorManager>();
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Shows or fades out the boot loading screen, when the boot scene is loaded.
        /// </summary>
        public void ShowLoadingScene(bool show)
        {
            if (_loadingScene != null)
            {
                _loadingScene.ShowLoadingScreen(show);
            }
        }

        /// <summary>
        /// Replaces the loaded mode scene with the home base scene.
        /// </summary>
        public void LoadBase(Action onLoaded)
        {
            StartCoroutine(LoadModeScene(BaseSceneIndex, ActiveScene.Base, onLoaded));
        }

        /// <summary>
        /// Replaces the loaded mode scene with the ship scene, which opens on the map view.
        /// </summary>
        public void LoadShip(Action onLoaded)
        {
            StartCoroutine(LoadModeScene(ShipSceneIndex, ActiveScene.Map, onLoaded));
        }

        /// <summary>
        /// Unloads the mode scene, leaving only the core scene (the main menu).
        /// </summary>
        public void UnloadModeScene()
        {
            foreach (var root in _modeSceneRoots)
            {
                if (root != null)
                {
                    Destroy(root);
                }
            }
            _modeSceneRoots.Clear();
            SceneGenerator = null;
            RoomCamera = null;
            ActiveScene = ActiveScene.None;
        }

        public void TransitionToGeneratedRoom(Vector2i tile, Action onDone)
        {
            if (IsInTransition)
            {
                return;
            }
            StartCoroutine(ViewTransition(tile, ActiveScene.Room, onDone));
        }

        public void TransitionToCombat(Vector2i tile, Action onDone)
        {
            if (IsInTransition)
            {
                return;
            }
            StartCoroutine(ViewTransition(tile, ActiveScene.Combat, onDone));
        }

        public void TransitionToMap(Action onDone)
        {
            if (IsInTransition)
            {
                return;
            }
            var tile = GameManager.Player != null ? GameManager.Player.CurrentTile : null;
            StartCoroutine(ViewTransition(tile != null ? tile.Position : GameManager.State.MapPosition, ActiveScene.Map, onDone));
        }

        /// <summary>
        /// The same tile of the same map always gives the same seed, so a room looks the same
        /// every time it is entered.
        /// </summary>
        public int GetRoomSeed(Vector2i tile)
        {
            int mapSeed = 0;
            if (GameManager.Instance.MapView != null && GameManager.Instance.MapView.Map != null)
            {
                mapSeed = GameManager.Instance.MapView.Map.RandomSeed;
            }
            unchecked
            {
                return (mapSeed * 397) ^ (tile.x * 73856093) ^ (tile.y * 19349663);
            }
        }

        private IEnumerator LoadModeScene(int sceneIndex, ActiveScene scene, Action onLoaded)
        {
            IsInTransition = true;
            OnSceneTransitionStarted.SafeInvoke(scene);
            ShowLoadingScene(true);

            UnloadModeScene();
            // Give destroyed objects a frame to go before the new scene's objects look others up.
            yield return null;

            // The roots that appear with the load belong to the mode scene; UnloadModeScene
            // destroys them again.
            var rootsBefore = new HashSet<Transform>(FindObjectsOfType<Transform>().Where(t => t.parent == null));
            SceneManager.LoadScene(sceneIndex, LoadSceneMode.Additive);
            // The load happens at the start of the next frame.
            yield return null;
            _modeSceneRoots = FindObjectsOfType<Transform>()
                .Where(t => t.parent == null && !rootsBefore.Contains(t))
                .Select(t => t.gameObject)
                .ToList();

            // One more frame and every new object has had Start too, so listeners that subscribe
            // in Start hear OnScenesLoaded.
            yield return null;

            SceneGenerator = FindObjectOfType<SceneGenerator>();
            RoomCamera = SceneGenerator != null ? SceneGenerator.backgroundCamera : null;
            if (SceneGenerator != null)
            {
                SceneGenerator.Hide();
            }
            var colorManager = FindObjectOfType<SceneColorManager>();
            if (colorManager != null)
            {
                ColorManager = colorManager;
            }

            ActiveScene = scene;
            Debug.Log("Scenes loaded: " + scene);
            OnScenesLoaded.SafeInvoke();

            onLoaded.SafeInvoke();

            ShowLoadingScene(false);
            IsInTransition = false;
        }

        private IEnumerator ViewTransition(Vector2i position, ActiveScene target, Action onDone)
        {
            IsInTransition = true;
            var previous = ActiveScene;
            var tile = GameManager.Instance.MapView != null ? GameManager.Instance.MapView.Map.GetTile(position) : null;

            OnSceneTransitionStarted.SafeInvoke(target);
            yield return Fade(true);

            bool enteringRoom = previous == ActiveScene.Map && target != ActiveScene.Map;
            bool leavingRoom = previous != ActiveScene.Map && target == ActiveScene.Map;

            if (leavingRoom)
            {
                if (tile != null)
                {
                    tile.OnExitRoom();
                }
                CombatManager.Instance.Reset();
                if (SceneGenerator != null)
                {
                    SceneGenerator.Hide();
                }
            }

            if (enteringRoom)
            {
                if (SceneGenerator != null)
                {
                    SceneGenerator.Generate(tile != null ? tile.Tags : null, GetRoomSeed(position));
                    SceneGenerator.Show();
                }
                // The crew stands in every room; the tile's contents add the others.
                CombatManager.Instance.Reset();
                foreach (var character in GameManager.State.Characters)
                {
                    if (character.Health > 0)
                    {
                        CombatManager.Instance.AddUnit(character.GetCombatUnit(), character.UnitView, character.CharacterMap);
                    }
                }
                if (tile != null)
                {
                    tile.OnPrepareRoom();
                }
            }

            UIManager.Instance.Show(target);
            if (target == ActiveScene.Combat)
            {
                // CombatManager.EndCombat hid and deactivated the combat canvas; each battle
                // shows it again.
                CombatUIManager.Instance.ShowCombatUI(true);
            }
            ActiveScene = target;

            yield return Fade(false);

            if (enteringRoom && tile != null)
            {
                tile.OnEnterRoom();
            }

            IsInTransition = false;
            onDone.SafeInvoke();
        }

        private IEnumerator Fade(bool show)
        {
            if (loadingScreen == null)
            {
                yield break;
            }
            bool done = false;
            loadingScreen.Show(show, () => done = true);
            while (!done)
            {
                yield return null;
            }
        }
    }
}
