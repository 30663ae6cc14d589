/*
 * Runs the home-base UI through a single component that records which screen is open in a UIState
 * value. Start subscribes handlers to the buttons and to the starmap's launch event, and OnDisable
 * removes them. Each screen handler shows its screen and sets the state. ReturnToBase reads the
 * state to decide what to close, then fades the scanner overlay out. Scanner fades share one
 * tracked tween. The quest log and the crew UI's hand panel take turns being active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using PixelCrushers.DialogueSystem;

namespace Derelicts
{
    public class BaseUIManager : MonoBehaviour
    {
        /// <summary>
        /// ReturnToBase has its own handling only for Inventory, Starmap and Governor; every other
        /// value just hides the scanner and returns to Base.
        /// </summary>
        public enum UIState
        {
            None,
            Base,
            Inventory,
            Starmap,
            Governor,
            Bar,
            Shop,
            Medical
        }

        public CanvasGroup scannerCanvasGroup;

        [Space]
        public GameObject crewUICanvas;
        public Button crewButton;
        public Button inventoryButton;
        public ToggleButton questLogButton;
        public Button closeScannerButton;

        [Space]
        public GameObject starmapTitle;

        [Space]
        public PauseMenu pauseMenu;
        public StarmapScreen starmapScreen;
        public GovernorOfficeScreen governorScreen;
        public BarScreen barScreen;
        public ShopScreen shopScreen;
        public MedicalScreen medicalScreen;
        public QuestLogPanel questLogPanel;

        private static BaseUIManager _instance;
        private UIState _state;

        private Button _scannerButton;
        private Button _menuButton;

        /// <summary>
        /// The most recent scanner fade, kept so ShowScanner can stop it before starting another.
        /// </summary>
        private Tweener _scannerCanvasFader;
        /// <summary>
        /// The crew UI page that was open when the scanner last closed, so OnScannerButton can
        /// reopen it; the first opening uses Character.
        /// </summary>
        private CrewUI.UIMode _crewMode = CrewUI.UIMode.Character;
        #region Properties

        public static BaseUIManager Instance
        {
            get
            {
                // Searches the scene on first access, so callers get an instance even before its
                // Awake has run.
                if (_instance == null) { _instance = FindObjectOfType<BaseUIManager>(); }
                return _instance;
            }
        }

        /// <summary>
        /// Does not search the scene: stays false until Awake or Instance has assigned the field.
        /// </summary>
        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public UIState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public bool IsQuestLogVisible { get; private set; } = false;

        #endregion

        #region Unity

        void Awake()
        {
            // The first manager to wake up becomes the instance, and any later one destroys its
            // whole GameObject.
            if (_instance == null)
            {
                _instance = this;
            }
            else if (this != _instance)
            {
                Destroy(gameObject);
            }

            // Both children must exist under this object with exactly these names, or GetComponent
            // is called on null and throws.
            _scannerButton = transform.Find("ScannerButton").GetComponent<Button>();
            _menuButton = transform.Find("MenuButton").GetComponent<Button>();
            crewUICanvas.gameObject.SetActive(true);

            State = UIState.Base;
        }

        void Start()
        {
            // The scanner, title, screens and quest log all begin hidden; only the base view is
            // visible at start.
            scannerCanvasGroup.gameObject.SetActive(false);

            starmapTitle.gameObject.SetActive(false);

            // Use Initialize() method rather than Start(), because an object's Start() method won't
            // run if it's deactivated. These three screens (starmap, bar, and shop) must be
            // initialized and then deactivated based on data in the GameState, and they're
            // deactivated here. Call Initialize() now to work around this.
            starmapScreen.Initialize();
            // Each screen is initialized before it is deactivated, because an inactive object's
            // own Start would not run.
            starmapScreen.gameObject.SetActive(false);

            barScreen.Initialize();
            barScreen.gameObject.SetActive(false);

            shopScreen.Initialize();
            shopScreen.gameObject.SetActive(false);

            medicalScreen.gameObject.SetActive(false);

            questLogPanel.gameObject.SetActive(false);

            _scannerButton.onClick.AddListener(OnScannerButton);
            _menuButton.onClick.AddListener(OnMenuButton);
            crewButton.onClick.AddListener(OnCrewButton);
            inventoryButton.onClick.AddListener(OnInventoryButton);
            questLogButton.Button.onClick.AddListener(OnQuestLogButton);
            closeScannerButton.onClick.AddListener(OnCloseScannerButton);

            starmapScreen.OnLaunchButton += OnLaunchButton;

            StartCoroutine(TutorialBarkCoroutine());
            StartCoroutine(TutorialAllyDeadCoroutine());
        }

        System.Collections.IEnumerator TutorialBarkCoroutine()
        {
            yield return new WaitForSeconds(1.5f);
            // Checks the energy once, 1.5 seconds after start, against a fixed 100 rather than
            // MaxEnergy.
            if (GameManager.State.Energy < 100)
            {
                Events.Tutorial("11_Recharge");
            }
        }

        System.Collections.IEnumerator TutorialAllyDeadCoroutine()
        {
            // The Lua flag is read at once; it is cleared after the hint, so the med-bay tutorial
            // appears only once per flagged death.
            if (DialogueLua.GetVariable("AllyIsDead").AsBool)
            {
                yield return new WaitForSeconds(1.5f);
                Events.Tutorial("14_MedBay");
                DialogueLua.SetVariable("AllyIsDead", false);
            }
        }

        void OnDisable()
        {
            // Removes each subscription made in Start, so the buttons and starmap screen no longer
            // call into this component.
            _scannerButton.onClick.RemoveListener(OnScannerButton);
            _menuButton.onClick.RemoveListener(OnMenuButton);
            crewButton.onClick.RemoveListener(OnCrewButton);
            inventoryButton.onClick.RemoveListener(OnInventoryButton);
            if (questLogButton.Button != null)
            {
                questLogButton.Button.onClick.RemoveListener(OnQuestLogButton);
            }
            closeScannerButton.onClick.RemoveListener(OnCloseScannerButton);

            starmapScreen.OnLaunchButton -= OnLaunchButton;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Only the scanner's top buttons are affected; the scanner and menu buttons stay usable.
        /// </summary>
        public void EnableTopMenu(bool enable)
        {
            crewButton.interactable = enable;
            inventoryButton.interactable = enable;
            questLogButton.Button.interactable = enable;
            closeScannerButton.interactable = enable;
        }

        public void ReturnToBase()
        {
            if (_state == UIState.Inventory)
            {
                // The dialog returns immediately and the state stays Inventory. APPLY saves the
                // changes, stores the crew mode, hides the crew UI and scanner and sets Base,
                // without the base tutorial. CANCEL only discards the changes and leaves the crew
                // UI open.
                if (CrewUI.Instance.AbilityPanel.HasUnsavedChanges())
                {
                    CrewUI.Instance.ShowConfirmDialog("Abilities Updated",
                        "You have unfinished ability changes.\nDo you want to keep the changes?",
                        "APPLY", "CANCEL",
                        (result) =>
                        {
                            if (result)
                            {
                                CrewUI.Instance.AbilityPanel.ApplyChanges();
                                _crewMode = CrewUI.Instance.Mode;
                                CrewUI.Instance.Hide();
                                ShowScanner(false);
                                State = UIState.Base;
                            }
                            else
                            {
                                CrewUI.Instance.AbilityPanel.CancelChanges();
                            }
                        }
                    );
                    return;
                }
                else
                {
                    // Remembering the mode before Hide lets the next scanner opening return to the
                    // same page.
                    _crewMode = CrewUI.Instance.Mode;
                    CrewUI.Instance.Hide();
                }
            }
            else if (_state == UIState.Starmap)
            {
                CanvasGroup titleGroup = starmapTitle.GetComponent<CanvasGroup>();
                // The title is deactivated only after its 0.25 second fade has finished, so it
                // does not vanish abruptly.
                titleGroup.DOFade(0f, 0.25f).OnComplete(() => starmapTitle.SetActive(false));
                starmapScreen.Show(false);
            }
            else if (_state == UIState.Governor)
            {
                governorScreen.Show(false);
            }

            ShowScanner(false);
            Events.Tutorial("01_Base_Introduction");
            State = UIState.Base;
        }

        public void VisitGovernor(bool quick)
        {
            if (quick)
            {
                governorScreen.ShowQuick();
            }
            else
            {
                governorScreen.Show(true);
            }
            State = UIState.Governor;
        }

        void ShowScanner(bool show)
        {
            // Stopping a running hide keeps its OnComplete from deactivating the overlay after a
            // new show has begun.
            if (_scannerCanvasFader != null && _scannerCanvasFader.IsActive())
            {
                _scannerCanvasFader.Kill();
            }
            // Sets the fade's starting alpha: 0 when showing and 1 when hiding.
            scannerCanvasGroup.alpha = show ? 0 : 1;
            // When showing, the overlay is activated and faded from 0 to 1 over 0.25 seconds.
            // When hiding an active overlay, the quest log is closed and the overlay fades from 1
            // to 0, then deactivates.
            if (show)
            {
                scannerCanvasGroup.gameObject.SetActive(true);
                _scannerCanvasFader = scannerCanvasGroup.DOFade(1f, 0.25f);
            }
            else if (scannerCanvasGroup.gameObject.activeSelf)
            {
                HideQuestLog();
                _scannerCanvasFader = scannerCanvasGroup.DOFade(0f, 0.25f).OnComplete(
                    () => scannerCanvasGroup.gameObject.SetActive(false));
            }
        }

        #endregion

        #region Events

        void OnScannerButton()
        {
            // Ignored while the crew UI is open, so the scanner cannot be opened twice over it.
            if (CrewUI.Instance.Mode != CrewUI.UIMode.Hidden) { return; }

            ShowScanner(true);
            CrewUI.Instance.gameObject.SetActive(true);
            // Reopens the page stored in _crewMode; any other stored mode opens the scanner
            // without a crew page.
            if (_crewMode == CrewUI.UIMode.Character)
            {
                CrewUI.Instance.ShowCharacter(-1);
            }
            else if (_crewMode == CrewUI.UIMode.Inventory)
            {
                CrewUI.Instance.ShowInventory(-1);
            }

            State = UIState.Inventory;
        }

        void OnMenuButton()
        {
            if (CrewUI.Instance.Mode != CrewUI.UIMode.Hidden) { return; }

            pauseMenu.Show(!pauseMenu.IsVisible);
        }

        void OnCrewButton()
        {
            // Closes the quest log first so the page switch is not hidden beneath the log.
            if (CrewUI.Instance.Mode != CrewUI.UIMode.Hidden)
            {
                HideQuestLog();
            }
            CrewUI.Instance.ShowCharacter(-1);
        }

        void OnInventoryButton()
        {
            if (CrewUI.Instance.Mode != CrewUI.UIMode.Hidden)
            {
                HideQuestLog();
            }
            CrewUI.Instance.ShowInventory(-1);
        }

        void OnQuestLogButton()
        {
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
            // The visibility guard makes repeated calls harmless and keeps the hand panel toggle
            // paired with the log.
            if (IsQuestLogVisible) { return; }
            // The hand panel stays inactive while the log is shown; HideQuestLog turns it back on.
            CrewUI.Instance.HandPanel.IsActive = false;
            questLogPanel.Show();
            IsQuestLogVisible = true;
            questLogButton.SetSelected(true);
        }

        public void HideQuestLog()
        {
            if (!IsQuestLogVisible) { return; }
            questLogPanel.Hide();
            questLogButton.SetSelected(false);
            CrewUI.Instance.HandPanel.IsActive = true;
            IsQuestLogVisible = false;
        }

        void OnCloseScannerButton()
        {
            ReturnToBase();
        }

        public void OnShipButton()
        {
            ShowScanner(true);

            CanvasGroup titleGroup = starmapTitle.GetComponent<CanvasGroup>();
            // The title is set transparent before activation so it fades in over 0.25 seconds
            // instead of appearing suddenly.
            titleGroup.DOKill();
            titleGroup.alpha = 0;
            starmapTitle.SetActive(true);
            titleGroup.DOFade(1f, 0.25f);

            starmapScreen.Show(true);
            State = UIState.Starmap;
        }

        public void OnGovernorButton()
        {
            VisitGovernor(false);
        }

        public void OnBarButton()
        {
            barScreen.Show(true);
            State = UIState.Bar;
        }

        public void OnShopButton()
        {
            shopScreen.Show(true);
            State = UIState.Shop;
        }

        public void OnMedicalButton()
        {
            medicalScreen.Show(true);
            State = UIState.Medical;
        }

        void OnLaunchButton(SavedShipInfo ship)
        {
            if (GameManager.State.StarmapEnergyRefill)
            {
                // Buys back missing energy at one credit per point, limited by the available
                // credits. Example: MaxEnergy 100, Energy 70, Credits 20 gives 30, reduced to 20,
                // so energy rises to 90 and credits fall to 0. With full energy or no credits the
                // amount is not above 0 and nothing changes.
                int amount = GameManager.State.MaxEnergy - GameManager.State.Energy;
                amount = Mathf.Min(amount, GameManager.State.Credits);
                if (amount > 0)
                {
                    // A negative amount passed to UseEnergy adds energy.
                    GameManager.State.UseEnergy(-amount, forceUiUpdate: true);
                    GameManager.State.UseCredits(amount, forceUiUpdate: true);
                }
            }
            // The launch goes ahead whether or not a refill happened.
            GameManager.Instance.StartShip(ship);
        }

        #endregion
    }

}
