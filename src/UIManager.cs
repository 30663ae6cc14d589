/*
 * Drives the game's top-level interface as a single scene component that other code reaches
 * through Instance. Show and SwitchSceneMode pick which canvas is enabled for map, room or combat,
 * and SetState records the old state and raises OnStateChanged. The crew, inventory, quest log and
 * scanner handlers overlay panels on that state, and HideCrewUI later returns to the saved
 * previous state. Every path that would leave the crew panel first checks the ability panel for
 * unsaved edits and waits on a confirm dialog; choosing cancel discards the edits and skips the
 * switch. DOTween tweens slide the scanner console and map legend, and two counters gate panel
 * opening and room controls.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Raised by OnScannerPanelButtonsClicked; this class only fires these two events and
        /// leaves the scan and deck work to subscribers.
        /// </summary>
        public event Action OnScanButton;
        public event Action OnShowDecksButton;
        /// <summary>
        /// Fired from SetState after State is assigned, so handlers reading State or calling back
        /// see the new value.
        /// </summary>
        public event Action<UIState> OnStateChanged;

        /// <summary>
        /// CrewUI is an overlay state: opening the crew or inventory panel sets it, and HideCrewUI
        /// restores whichever state was saved in _previousState.
        /// </summary>
        public enum UIState
        {
            None,
            Map,        // The game is showing the map
            CrewUI,     // The game is showing the crew panel
            Room,       // The game is showing a room
            Combat      // The game is showing a combat
        }

        public MapIconList mapIcons;

        // Public Properties

        /// <summary>
        /// Gets the singleton instance of the <see cref="UIManager"/> class.
        /// </summary>
        public static UIManager Instance
        {
            get
            {
                // Falls back to a scene search when Awake has not yet assigned the instance, for
                // example when another component's Awake runs first.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<UIManager>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Checks if there is a valid instance of the <see cref="UIManager"/> class.
        /// </summary>
        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public static Vector2 ReferenceResolution
        {
            get { return _referenceResolution; }
        }

        /// <summary>
        /// Gets or sets the state of the <see cref="UIManager"/> class.
        /// </summary>
        public UIState State
        {
            get { return _state; }
            // Every assignment shifts the old value into _previousState, even when the new value
            // is the same, so setting CrewUI twice would make CrewUI the previous state.
            set
            {
                // Set the current state.
                _previousState = _state;
                _state = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="CrewUI"/> component.
        /// </summary>
        public CrewUI CrewUI
        {
            get { return _crewUI; }
        }

        /// <summary>
        /// Gets the <see cref="Camera"/> component associated with the <see cref="UIManager"/> class.
        /// </summary>
        public Camera UICamera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Gets the <see cref="Canvas"/> component associated with the <see cref="UIManager"/> class.
        /// </summary>
        public Canvas MapCanvas
        {
            get { return _mapCanvas; }
        }

        /// <summary>
        /// Gets the <see cref="Canvas"/> component associated with the <see cref="UIManager"/> class.
        /// </summary>
        public Canvas RoomCanvas
        {
            get { return _roomCanvas; }
        }

        public Button CIMSButton
        {
            get { return _roomScannerButton; }
        }

        public static IconUtility IconUtility
        {
            // Reads the static field directly, so it relies on Awake having run and set both
            // _instance and _iconUtility.
            get { return _instance._iconUtility; }
        }

        // Private Fields
        private static UIManager _instance = null;

        private Camera _camera;
        private Canvas _mapCanvas;
        private Canvas _roomCanvas;
        private Button _closeButton;
        private Button _roomScannerButton;

        private CrewUI _crewUI;

        private RectTransform _scannerConsolePanel;
        private RectTransform _mapLegendPanel;
        /// <summary>
        /// On-screen Y of the legend, captured in Start before the panel is moved to -400, and used
        /// by ToggleMapLegend as the slide-in target.
        /// </summary>
        private float _mapLegendY;

        private Tweener _scannerConsoleTweener;
        /// <summary>
        /// Anchored position of the scanner console when it is on screen, cached in Awake; slide-in
        /// returns to this X and slide-out offsets from it.
        /// </summary>
        private Vector2 _scannerConsolePosition;
        private Tweener _mapLegendTweener;

        private UIState _state = UIState.None;
        private UIState _previousState = UIState.None;

        /// <summary>
        /// Nesting counter for Lock and Unlock; CanShowInventory only allows panels to open while
        /// it is zero.
        /// </summary>
        private int _stateChangeSemaphore = 0;
        /// <summary>
        /// Nesting counter for LockRoomUI and UnlockRoomUI; room controls are re-enabled only when
        /// every lock has been released.
        /// </summary>
        private int _roomUISemaphore = 0;

        /// <summary>
        /// Blink state of the CIMS button saved when the pause menu opens, so closing the menu
        /// restores it.
        /// </summary>
        private bool _cimsButtonBlinking = false;

        private static Vector2 _referenceResolution = new Vector2(1920.0f, 1080.0f);

        private IconUtility _iconUtility;

        // Public Fields
        public CanvasGroup loadingScreenGroup;
        public GameObject scannerFrames;
        public PauseMenu pauseMenu;
        public QuestLogPanel questLogPanel;

        public Button pauseMenuButton;

        public ToggleButton crewButton;
        public ToggleButton inventoryButton;
        public ToggleButton questLogButton;
        public ToggleButton scannerButton;
        public Button closeButton;

        public Button scanButton;
        public Button showDecksButton;
        public Button mapLegendButton;

        public GameObject talkButtonPrefab;
        public GameObject characterLevelUpPanelPrefab;
        public TextMeshProUGUI stopMovingHint;
        public MapViewPopup energyUsagePopUp;

        public bool IsQuestLogVisible { get; private set; }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (this != _instance)
            {
                Destroy(gameObject);
            }

            // These lookups use exact object names, so renaming UICamera, RoomUICanvas,
            // CrewUICanvas or the named children in the scene makes Find return null and the
            // GetComponent call throw here.
            _camera = GameObject.Find("UICamera").GetComponent<Camera>();
            _mapCanvas = GetComponent<Canvas>();
            _roomCanvas = GameObject.Find("RoomUICanvas").GetComponent<Canvas>();

            _closeButton = _mapCanvas.transform.Find("CloseButton").GetComponent<Button>();
            _closeButton.onClick.AddListener(OnCloseButtonClicked);

            _roomScannerButton = _roomCanvas.transform.Find("ScannerButton").GetComponent<Button>();
            _roomScannerButton.onClick.AddListener(OnRoomScannerButtonClicked);

            pauseMenuButton.onClick.AddListener(OnRoomMenuButtonClicked);

            var crewUICanvas = GameObject.Find("CrewUICanvas").GetComponent<Canvas>();
            _crewUI = crewUICanvas.transform.Find("CrewUI").GetComponent<CrewUI>();

            _scannerConsolePanel = _mapCanvas.transform.Find("ScannerConsolePanel").transform as RectTransform;
            // Taken before any tween moves the panel, so it holds the designed on-screen position.
            _scannerConsolePosition = _scannerConsolePanel.anchoredPosition;
            _mapLegendPanel = _mapCanvas.transform.Find("MapLegend").transform as RectTransform;
            _iconUtility = Derelicts.IconUtility.Instance;
            _iconUtility.SetMapIcons(mapIcons);

            stopMovingHint.gameObject.SetActive(false);

            // The inventory input shortcut is bound only after the scenes load; ScenesLoaded then
            // unsubscribes itself.
            GameSceneManager.Instance.OnScenesLoaded += ScenesLoaded;
        }

        public void Start()
        {
            crewButton.Button.onClick.AddListener(OnCrewButtonClicked);
            inventoryButton.Button.onClick.AddListener(OnInventoryButtonClicked);
            questLogButton.Button.onClick.AddListener(OnQuestLogButtonClicked);
            scannerButton.Button.onClick.AddListener(OnScannerButtonClicked);
            Transform energyCostText = scanButton.transform.Find("Layout/EnergyCostText");
            // Builds the label from the configured scan cost, so a scanEnergy of 5 shows "5 EP".
            energyCostText.GetComponent<TextMeshProUGUI>().text = GameManager.Instance.config.scanEnergy + " EP";

            // The legend's Y is read before it is pushed to -400 and hidden, so it starts closed;
            // ToggleMapLegend slides it between these two values.
            _mapLegendY = _mapLegendPanel.anchoredPosition.y;
            _mapLegendPanel.anchoredPosition = new Vector2(_mapLegendPanel.anchoredPosition.x, -400.0f);
            _mapLegendPanel.gameObject.SetActive(false);

            // In combat test mode the interface opens straight into the room view, not the map.
            if (GameSceneManager.Instance.combatTestMode)
            {
                Show(ActiveScene.Room);
            }
            else
            {
                Show(ActiveScene.Map);
            }
        }

        /// <summary>
        /// Toggles only interactable, so the buttons stay visible but greyed out; the semaphores
        /// and the current state are unchanged.
        /// </summary>
        public void EnableTopMenu(bool enable)
        {
            crewButton.Button.interactable = enable;
            inventoryButton.Button.interactable = enable;
            questLogButton.Button.interactable = enable;
            scannerButton.Button.interactable = enable;
            closeButton.interactable = enable;
        }

        public void ShowMoveHint(bool show)
        {
            if (show)
            {
                stopMovingHint.DOKill();
                stopMovingHint.gameObject.SetActive(true);

                // Alpha is reset to zero before the 0.1 second fade so each show starts
                // transparent, even if an earlier fade stopped partway.
                Color color = stopMovingHint.color;
                stopMovingHint.color = new Color(color.r, color.g, color.b, 0.0f);
                stopMovingHint.DOFade(1.0f, 0.1f);
            }
            else
            {
                // The object is deactivated only in OnComplete, after the fade-out has finished,
                // so the hint does not vanish abruptly.
                stopMovingHint.DOFade(0.0f, 0.1f).OnComplete(() => { stopMovingHint.gameObject.SetActive(false); });
            }
        }

        private void ScenesLoaded()
        {
            InputManager.Instance.AddListener(InputManager.Actions.Inventory, OnInventoryButtonClicked);
            // Removing the handler here makes the input binding happen only once, even if
            // OnScenesLoaded fires again.
            GameSceneManager.Instance.OnScenesLoaded -= ScenesLoaded;
        }

        public void OnDisable()
        {
            crewButton.Button.onClick.RemoveListener(OnCrewButtonClicked);
            inventoryButton.Button.onClick.RemoveListener(OnInventoryButtonClicked);
            questLogButton.Button.onClick.RemoveListener(OnQuestLogButtonClicked);
            scannerButton.Button.onClick.RemoveListener(OnScannerButtonClicked);
            _closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            _roomScannerButton.onClick.RemoveListener(OnRoomScannerButtonClicked);
            pauseMenuButton.onClick.RemoveListener(OnRoomMenuButtonClicked);

            // HasInstance is checked first so nothing is called on InputManager when none exists,
            // as can happen while scenes are being unloaded.
            if (InputManager.HasInstance)
            {
                InputManager.Instance.RemoveListener(InputManager.Actions.Inventory, OnInventoryButtonClicked);
            }
        }

        public void Show(ActiveScene sceneMode)
        {
            // When edits are pending, the switch is deferred to the dialog callback: APPLY saves
            // the edits and then switches, while CANCEL discards them and leaves the current view
            // as it is.
            if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
            {
                CrewUI.Instance.ShowConfirmDialog(
                    "Ability Changes",
                    "You have unfinished ability changes.\nDo you want to keep the changes?",
                    "APPLY",
                    "CANCEL",
                    result =>
                    {
                        if (result)
                        {
                            CrewUI.Instance.AbilityPanel.ApplyChanges();
                            _crewUI.Hide();
                            SwitchSceneMode(sceneMode);
                        }
                        else
                        {
                            CrewUI.Instance.AbilityPanel.CancelChanges();
                        }
                    });
            }
            else
            {
                // The crew panel is always hidden before switching, so no scene mode starts with
                // it open.
                _crewUI.Hide();
                SwitchSceneMode(sceneMode);
            }
        }

        /// <summary>
        /// Map uses the map canvas and shows the cursor, while Room and Combat both share the room
        /// canvas and hide the cursor; None turns both canvases off.
        /// </summary>
        private void SwitchSceneMode(ActiveScene sceneMode)
        {
            switch (sceneMode)
            {
                case ActiveScene.None:
                    _mapCanvas.enabled = false;
                    _roomCanvas.enabled = false;
                    SetState(UIState.None);
                    break;

                case ActiveScene.Map:
                    _mapCanvas.enabled = true;
                    _roomCanvas.enabled = false;
                    SetState(UIState.Map);
                    // Entering the map also slides the scanner console back in and marks the
                    // scanner tab selected.
                    ShowScannerConsole(true);
                    scannerButton.SetSelected(true);
                    InputManager.Instance.SetCursorEnabled(true);
                    break;

                case ActiveScene.Room:
                    _mapCanvas.enabled = false;
                    _roomCanvas.enabled = true;
                    SetState(UIState.Room);
                    InputManager.Instance.SetCursorEnabled(false);
                    break;

                case ActiveScene.Combat:
                    _mapCanvas.enabled = false;
                    _roomCanvas.enabled = true;
                    SetState(UIState.Combat);
                    InputManager.Instance.SetCursorEnabled(false);
                    break;
            }
        }

        /// <summary>
        /// Increases the state change semaphore, preventing the <see cref="UIState"/> from changing.
        /// </summary>
        public void Lock()
        {
            // The count is read only by CanShowInventory, so a positive count blocks opening the
            // crew, inventory and quest log panels; SetState and SwitchSceneMode do not check it.
            _stateChangeSemaphore++;
        }

        /// <summary>
        /// Decreases the state change semaphore by one, allowing the <see cref="UIState"/> to change.
        /// </summary>
        public void Unlock()
        {
            _stateChangeSemaphore--;
            // The count is clamped at zero, so surplus unlocks cannot bank credit: after Lock,
            // Unlock, Unlock the count is 0, and one more Lock makes it 1 and blocks again.
            if (_stateChangeSemaphore < 0)
            {
                _stateChangeSemaphore = 0;
            }
        }

        /// <summary>
        /// Locks the room UI.
        /// </summary>
        public void LockRoomUI()
        {
            _roomUISemaphore++;
            // Each lock disables the scanner button and save-quit again, which is harmless when
            // they are already disabled.
            _roomScannerButton.interactable = false;
            pauseMenu.EnableSaveQuit(false);
        }

        /// <summary>
        /// Unlocks the room UI.
        /// </summary>
        public void UnlockRoomUI()
        {
            _roomUISemaphore--;
            // Controls come back only at zero: after two LockRoomUI calls and one UnlockRoomUI the
            // count is 1 and they stay disabled. Values below zero are reset to 0.
            if (_roomUISemaphore <= 0)
            {
                _roomUISemaphore = 0;
                _roomScannerButton.interactable = true;
                pauseMenu.EnableSaveQuit(true);
            }
        }

        /// <summary>
        /// Shows or hides the room UI.
        /// </summary>
        public void ShowRoomUI(bool show)
        {
            _roomCanvas.enabled = show;
        }

        public void HideUI()
        {
            scannerFrames.SetActive(false);
            crewButton.gameObject.SetActive(false);
            inventoryButton.gameObject.SetActive(false);
            questLogButton.gameObject.SetActive(false);
            scannerButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
            _scannerConsolePanel.gameObject.SetActive(false);
            _mapLegendPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Assigning through the property also updates _previousState before listeners are
        /// notified.
        /// </summary>
        private void SetState(UIState state)
        {
            State = state;

            OnStateChanged?.Invoke(State);
        }

        private void Update()
        {
            // If the game is not in a scene transition, any map or room UI can be adjusted
            if (GameSceneManager.Instance.IsInTransition)
            {
                return;
            }

            if (State != UIState.Map && State != UIState.Room)
            {
                return;
            }

            // The map's enter-room key goes through the close button path and the room's exit key
            // through the room scanner path; because of else-if, at most one of them runs per
            // frame.
            if (State == UIState.Map && InputManager.MapActions.EnterRoom.WasPressed)
            {
                OnCloseButtonClicked();
            }
            else if (State == UIState.Room && InputManager.RoomActions.ExitRoom.WasPressed)
            {
                OnRoomScannerButtonClicked();
            }
        }

        private bool CanShowInventory()
        {
            // Opening panels needs both no outstanding Lock and no scene transition in progress.
            return _stateChangeSemaphore <= 0 && !GameSceneManager.Instance.IsInTransition;
        }

        private void ShowScannerConsole(bool show)
        {
            // Any running slide is killed first, so a new slide in the other direction starts from
            // the panel's current X and two tweens never fight over it.
            if (_scannerConsoleTweener != null)
            {
                _scannerConsoleTweener.Kill();
                _scannerConsoleTweener = null;
            }

            if (show)
            {
                _scannerConsoleTweener = _scannerConsolePanel
                    .DOAnchorPosX(_scannerConsolePosition.x, 0.75f)
                    .SetEase(Ease.OutSine);
            }
            else
            {
                // Slides out to the right by half the screen width; on a 1920 pixel wide screen
                // the target X is the cached X plus 960.
                _scannerConsoleTweener = _scannerConsolePanel
                    .DOAnchorPosX(_scannerConsolePosition.x + (Screen.width / 2.0f), 0.75f)
                    .SetEase(Ease.InSine);
            }
        }

        private void HideCrewUI()
        {
            _crewUI.Hide();
            ShowScannerConsole(true);

            // The cursor follows the state being restored: hidden when returning to Room or
            // Combat, shown for Map or any other state.
            if (_previousState == UIState.Room || _previousState == UIState.Combat)
            {
                InputManager.Instance.SetCursorEnabled(false);
            }
            else
            {
                InputManager.Instance.SetCursorEnabled(true);
            }

            // This must follow the cursor choice above, because SetState overwrites _previousState
            // with CrewUI.
            SetState(_previousState);
            scannerButton.SetSelected(true);
        }

        private void OnCrewButtonClicked()
        {
            HideQuestLog();

            // A second press while the crew panel is already in Character mode acts as a close
            // toggle, guarded by the unsaved-edits dialog.
            if (State == UIState.CrewUI && _crewUI.Mode == CrewUI.UIMode.Character)
            {
                if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
                {
                    CrewUI.Instance.ShowConfirmDialog(
                        "Ability Changes",
                        "You have unfinished ability changes.\nDo you want to keep the changes?",
                        "APPLY",
                        "CANCEL",
                        result =>
                        {
                            if (result)
                            {
                                CrewUI.Instance.AbilityPanel.ApplyChanges();
                                HideCrewUI();
                            }
                            else
                            {
                                CrewUI.Instance.AbilityPanel.CancelChanges();
                            }
                        });
                }
                else
                {
                    HideCrewUI();
                }
            }
            else if (CanShowInventory())
            {
                // Opening hides the scanner console, enters the CrewUI state and hides the cursor;
                // the quest log was already closed above.
                _crewUI.gameObject.SetActive(true);
                ShowScannerConsole(false);

                // As in OnInventoryButtonClicked: skipping SetState when already in CrewUI keeps
                // _previousState pointing at the map or room view.
                if (State != UIState.CrewUI)
                {
                    SetState(UIState.CrewUI);
                }

                scannerButton.SetSelected(false);
                InputManager.Instance.SetCursorEnabled(false);
                _crewUI.ShowCharacter(-1);

                // An open map legend is slid away so it does not stay over the crew panel.
                if (_mapLegendPanel.gameObject.activeSelf)
                {
                    ToggleMapLegend();
                }
            }
        }

        private void OnInventoryButtonClicked()
        {
            HideQuestLog();

            // Works like the crew button, but closes only when the panel is already showing
            // Inventory; from Character mode it switches the mode instead.
            if (State == UIState.CrewUI && _crewUI.Mode == CrewUI.UIMode.Inventory)
            {
                if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
                {
                    CrewUI.Instance.ShowConfirmDialog(
                        "Ability Changes",
                        "You have unfinished ability changes.\nDo you want to keep the changes?",
                        "APPLY",
                        "CANCEL",
                        result =>
                        {
                            if (result)
                            {
                                CrewUI.Instance.AbilityPanel.ApplyChanges();
                                HideCrewUI();
                            }
                            else
                            {
                                CrewUI.Instance.AbilityPanel.CancelChanges();
                            }
                        });
                }
                else
                {
                    HideCrewUI();
                }
            }
            else if (CanShowInventory())
            {
                _crewUI.gameObject.SetActive(true);
                ShowScannerConsole(false);

                // Skipping SetState when already in CrewUI keeps _previousState pointing at the
                // map or room view, so a later HideCrewUI does not try to return to CrewUI.
                if (State != UIState.CrewUI)
                {
                    SetState(UIState.CrewUI);
                }

                scannerButton.SetSelected(false);
                InputManager.Instance.SetCursorEnabled(false);
                _crewUI.ShowInventory(-1);

                if (_mapLegendPanel.gameObject.activeSelf)
                {
                    ToggleMapLegend();
                }
            }
        }

        private void OnQuestLogButtonClicked()
        {
            // Both opening and closing the log are blocked while the UI is locked or a transition
            // is running.
            if (!CanShowInventory()) return;

            if (!IsQuestLogVisible)
            {
                ShowQuestLog();
            }
            else
            {
                HideQuestLog();
            }
        }

        public void ShowQuestLog()
        {
            // Repeat calls while the log is open return here, so no second confirm dialog appears.
            if (IsQuestLogVisible) return;

            Action showLog = () =>
            {
                // The hand panel is switched off while the log is open; HideQuestLog switches it
                // back on.
                CrewUI.Instance.HandPanel.IsActive = false;
                questLogPanel.Show();
                IsQuestLogVisible = true;
                questLogButton.SetSelected(true);
                _crewUI.Hide();
                scannerButton.SetSelected(false);
                ShowScannerConsole(false);
                InputManager.Instance.SetCursorEnabled(true);
            };

            if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
            {
                CrewUI.Instance.ShowConfirmDialog(
                    "Ability Changes",
                    "You have unfinished ability changes.\nDo you want to keep the changes?",
                    "APPLY",
                    "CANCEL",
                    result =>
                    {
                        if (result)
                        {
                            CrewUI.Instance.AbilityPanel.ApplyChanges();
                            showLog();
                        }
                        else
                        {
                            CrewUI.Instance.AbilityPanel.CancelChanges();
                        }
                    });
            }
            else
            {
                showLog();
            }
        }

        public void HideQuestLog()
        {
            // Returns early when the log is not open, which lets the crew, inventory and close
            // handlers call it without checking first.
            if (!IsQuestLogVisible) return;

            questLogPanel.Hide();
            CrewUI.Instance.HandPanel.IsActive = true;
            questLogButton.SetSelected(false);
            scannerButton.SetSelected(true);
            IsQuestLogVisible = false;
            ShowScannerConsole(true);
        }

        private void OnScannerButtonClicked()
        {
            // Always ends in the Map state, whichever view or panel was open, and restarts the
            // tutorial timer below.
            Action hideCrewUI = () =>
            {
                _crewUI.Hide();
                HideQuestLog();
                ShowScannerConsole(true);
                SetState(UIState.Map);
                scannerButton.SetSelected(true);
                StartCoroutine(TutorialBarkCoroutine());
                InputManager.Instance.SetCursorEnabled(true);
            };

            if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
            {
                CrewUI.Instance.ShowConfirmDialog(
                    "Ability Changes",
                    "You have unfinished ability changes.\nDo you want to keep the changes?",
                    "APPLY",
                    "CANCEL",
                    result =>
                    {
                        if (result)
                        {
                            CrewUI.Instance.AbilityPanel.ApplyChanges();
                            hideCrewUI();
                        }
                        else
                        {
                            CrewUI.Instance.AbilityPanel.CancelChanges();
                        }
                    });
            }
            else
            {
                hideCrewUI();
            }
        }

		/// <summary>
		/// Each call waits two seconds before raising the tutorial event, and every scanner click
		/// starts its own coroutine, so rapid clicks raise it once per click.
		/// </summary>
		private IEnumerator TutorialBarkCoroutine()
		{
			yield return new WaitForSeconds(2);
			Events.Tutorial("03_Inside_PDA");
		}

        private void OnCloseButtonClicked()
        {
            // The confirm dialog is shown only in the CrewUI state; in other states pending edits
            // do not stop the switch.
            if (State == UIState.CrewUI && CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
            {
                CrewUI.Instance.ShowConfirmDialog(
                    "Ability Changes",
                    "You have unfinished ability changes.\nDo you want to keep the changes?",
                    "APPLY",
                    "CANCEL",
                    result =>
                    {
                        if (result)
                        {
                            CrewUI.Instance.AbilityPanel.ApplyChanges();
                            // GameManager decides which view comes next; this class reacts when it
                            // calls Show.
                            GameManager.Instance.SwitchToRoomOrMap();
                        }
                        else
                        {
                            CrewUI.Instance.AbilityPanel.CancelChanges();
                        }
                    });
            }
            else
            {
                HideQuestLog();
                GameManager.Instance.SwitchToRoomOrMap();
            }
        }

        private void OnRoomScannerButtonClicked()
        {
            // Used both by the room's scanner button and the ExitRoom key in Update; it has no
            // unsaved-edits check.
            GameManager.Instance.SwitchToRoomOrMap();
        }

        private void OnRoomMenuButtonClicked()
        {
            var cimsButton = CIMSButton.GetComponent<ButtonShiner>();

            // Opening saves and stops the CIMS button blink so it does not pulse behind the menu;
            // closing restores the saved value.
            if (!pauseMenu.IsVisible)
            {
                _cimsButtonBlinking = cimsButton.IsBlinking;
                cimsButton.SetBlinking(false);
                pauseMenu.Show(true);

                // A bark that is playing is advanced with OnContinue when the menu opens.
                if (DerelictsDialogueUI.Instance != null && DerelictsDialogueUI.Instance.barkUI.IsPlaying)
                {
                    DerelictsDialogueUI.Instance.barkUI.OnContinue();
                }
            }
            else
            {
                pauseMenu.Show(false);
                cimsButton.SetBlinking(_cimsButtonBlinking);
            }
        }

        public void OnScannerPanelButtonsClicked(Button button)
        {
            // One handler serves all three scanner panel buttons, matched by reference; any other
            // button does nothing.
            if (button == scanButton)
            {
                OnScanButton?.Invoke();
            }
            else if (button == showDecksButton)
            {
                OnShowDecksButton?.Invoke();
            }
            else if (button == mapLegendButton)
            {
                ToggleMapLegend();
            }
        }

        private void ToggleMapLegend()
        {
            // A running legend tween is killed so the new slide starts from the panel's current Y.
            if (_mapLegendTweener != null && _mapLegendTweener.IsActive())
            {
                _mapLegendTweener.Kill();
            }

            var toggleButton = mapLegendButton.GetComponent<ToggleButton>();

            // The active flag stands for the open or closed state: closing slides to -400 over 0.3
            // seconds and deactivates only when that finishes, so the flag stays true during the
            // slide.
            if (_mapLegendPanel.gameObject.activeSelf)
            {
                _mapLegendTweener = _mapLegendPanel
                    .DOAnchorPosY(-400.0f, 0.3f)
                    .OnComplete(() =>
                    {
                        _mapLegendPanel.gameObject.SetActive(false);
                    });

                toggleButton.SetSelected(false);
            }
            else
            {
                // The panel is activated before the slide-in starts so it is visible while it
                // rises to the Y saved in Start.
                _mapLegendPanel.gameObject.SetActive(true);
                _mapLegendTweener = _mapLegendPanel
                    .DOAnchorPosY(_mapLegendY, 0.3f);

                toggleButton.SetSelected(true);
            }
        }
    }
}
