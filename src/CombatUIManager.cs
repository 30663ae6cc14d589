/*
 * Drives the combat screen's UI layer by finding its canvas, cameras, selectors and panels by
 * fixed object names in Awake, then wiring selector and turn-order events in Start. World
 * positions of units are turned into canvas positions by taking battlefield-camera viewport
 * coordinates and scaling them by screenScale. Target selection flows through ActiveSelector:
 * hovering a turn-order element forces that unit as the selection, and every selector target
 * change rebuilds pooled details panels using strings from CombatManager. Status messages are kept
 * as an ordered list of id-tagged entries that is re-rendered into one text block on every change.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using DG.Tweening;

namespace Derelicts
{
    public class CombatUIManager : MonoBehaviour
    {
        public enum RestButtonState
        {
            Rest,
            EndTurn,
            TurnEnded
        }

        /// <summary>
        /// Overwritten in Start from the canvas's CanvasScaler, so inspector values do not last
        /// past startup.
        /// </summary>
        public Vector2 referenceResolution;
        /// <summary>
        /// Canvas-space size of the view: height equals the reference height and width follows the
        /// camera aspect, e.g. reference 1920x1080 with a 4:3 camera gives 1440x1080.
        /// </summary>
        public Vector2 screenScale;
        public GameObject textPopupPrefab;
        public GameObject characterPopupPrefab;
        public GameObject detailsPanelPrefab;
        public GameObject listBoxPrefab;

        private static CombatUIManager _instance;
        private Canvas _canvas;
        private UnitTargetSelector _unitSelector;
        private MultiUnitTargetSelector _multiUnitSelector;
        private CardSelectorPanel _cardSelector;
        private Camera _mainCamera;
        private Camera _battlefieldCamera;
        private Camera _battlefieldFXCamera;
        private EnergyDisplay _energyDisplay;
        private TurnOrderPanel _turnOrderPanel;
        private TextMeshProUGUI _cardPrompt;
        private TextMeshProUGUI _statusText;
        /// <summary>
        /// Rendered top to bottom in insertion order, and only ids handed out by AddStatusText are
        /// accepted.
        /// </summary>
        private List<StatusTextEntry> _statusTextEntries = new List<StatusTextEntry>();
        /// <summary>
        /// Next status id, which only ever grows, so a removed id is never handed out again.
        /// </summary>
        private int _statusTextSerial;
        private QueuedCardsPanel _queuedCardsPanel;
        private CharacterCombatPopup _characterPopup;
        private List<DetailsPanel> _detailsPopups = new List<DetailsPanel>();
        private List<CombatUnit> _lastSelectorTargets = new List<CombatUnit>();
        private UnitIndicator _unitIndicator;
        private Button _retreatButton;

        //Events
        public event System.Action OnCancelPressed;
        
        //Properties
        public Canvas UICanvas { get { return _canvas; } }
        public Camera MainCamera { get { return _mainCamera; } }
        public Camera BattlefieldCamera { get { return _battlefieldCamera; } }
        public Camera BattlefieldFXCamera { get { return _battlefieldFXCamera; } }
        public EnergyDisplay EnergyDisplay { get { return _energyDisplay; } }
        public TurnOrderPanel TurnOrderPanel { get { return _turnOrderPanel; } }
        public UnitTargetSelector UnitSelector { get { return _unitSelector; } }
        public MultiUnitTargetSelector MultiUnitSelector { get { return _multiUnitSelector; } }
        public TargetSelector ActiveSelector { get; private set; }
        public TextMeshProUGUI CardPrompt { get { return _cardPrompt; } }
        public TextMeshProUGUI StatusText { get { return _statusText; } }
        public Button EndTurnButton { get { return _turnOrderPanel.HandPanel.EndTurnButton; } }
        public Button DrawCardButton { get { return _turnOrderPanel.HandPanel.DrawCardButton; } }
        public Button RetreatButton { get { return _retreatButton; } }
        /// <summary>
        /// Each read also writes the panel to the Unity log.
        /// </summary>
        public QueuedCardsPanel QueuedCardsPanel { get { Debug.Log(_queuedCardsPanel); return _queuedCardsPanel; } }
        public static CombatUIManager Instance
        {
            get
            {
                // The instance is cached on first access, so HasInstance stays false until
                // Instance has been read once.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CombatUIManager>();
                }
                return _instance;
            }
        }

        public static bool HasInstance { get { return _instance != null; } }

        void Awake()
        {
            // Every lookup here depends on the exact scene object names, and Start and the public
            // methods assume all of them were found.
            _canvas = GameObject.Find("CombatUICanvas").GetComponent<Canvas>();

            Transform selectors = transform.Find("TargetSelectors");
            _unitSelector = selectors.Find("UnitSelector").GetComponent<UnitTargetSelector>();
            _multiUnitSelector = selectors.Find("MultiUnitSelector").GetComponent<MultiUnitTargetSelector>();
            _cardSelector = _canvas.transform.Find("CardSelector").GetComponent<CardSelectorPanel>();
            _mainCamera = GameObject.Find("CombatCamera").GetComponent<Camera>();
            _battlefieldCamera = GameObject.Find("BattlefieldCamera").GetComponent<Camera>();
            _battlefieldFXCamera = GameObject.Find("BattlefieldFXCamera").GetComponent<Camera>();
            _cardPrompt = _canvas.transform.Find("CardPrompt").GetComponent<TextMeshProUGUI>();
            _statusText = _canvas.transform.Find("StatusText").GetComponent<TextMeshProUGUI>();
            _energyDisplay = _canvas.transform.Find("EnergyDisplay").GetComponent<EnergyDisplay>();
            _turnOrderPanel = FindObjectOfType<TurnOrderPanel>();
            _queuedCardsPanel = _canvas.transform.Find("QueuedCardsPanel").GetComponent<QueuedCardsPanel>();
            _unitIndicator = GetComponent<UnitIndicator>();
            _retreatButton = _canvas.transform.Find("RetreatButton").GetComponent<Button>();

            _statusTextSerial = 0;
        }

        // Use this for initialization
        void Start()
        {
            referenceResolution = _canvas.GetComponent<CanvasScaler>().referenceResolution;
            // Needs the canvas and main camera that Awake already resolved, which is why this runs
            // in Start rather than at field setup.
            screenScale = new Vector2(referenceResolution.y * _mainCamera.aspect, referenceResolution.y);
            // Both selectors share one handler, so whichever selector is active refreshes the same
            // set of details popups.
            _unitSelector.OnTargetChanged += SelectorTargetChanged;
            _multiUnitSelector.OnTargetChanged += SelectorTargetChanged;

            _turnOrderPanel.HandPanel.KeepCardsInside = true;
            _turnOrderPanel.OnElementHover += OnTurnOrderElementHover;
        }

        void OnDestroy()
        {
            // Unsubscribes exactly what Start subscribed, so the selectors and turn-order panel do
            // not call back into a destroyed manager.
            _unitSelector.OnTargetChanged -= SelectorTargetChanged;
            _multiUnitSelector.OnTargetChanged -= SelectorTargetChanged;
            _turnOrderPanel.OnElementHover -= OnTurnOrderElementHover;
        }

        public void ShowCombatScene(bool show)
        {
            // Only the main and battlefield cameras are toggled, and the FX camera is left as it
            // is.
            _mainCamera.gameObject.SetActive(show);
            _battlefieldCamera.gameObject.SetActive(show);

            if (!show)
            {
                if (_characterPopup != null)
                {
                    _characterPopup.Show(false);
                }
                // Hiding the scene also closes any open character popup and empties the hand
                // panel.
                _turnOrderPanel.HandPanel.Clear();
            }
        }

        public void ShowCombatUI(bool show, bool setActive = true)
        {
            // With setActive false, the canvas stays active but becomes invisible through its
            // CanvasGroup alpha.
            _canvas.GetComponent<CanvasGroup>().alpha = show ? 1 : 0;
            if (setActive)
            {
                _canvas.gameObject.SetActive(show);
            }

            if (!show && _characterPopup != null)
            {
                _characterPopup.Show(false);
            }
        }

        public TextPopup ShowUnitPopup(CombatUnit unit, string text, Color color, bool animated = true)
        {
            TextPopup popup = ObjectPool.GetObject(textPopupPrefab).GetComponent<TextPopup>();
            popup.transform.SetParent(_canvas.transform, false);

            // Anchors the popup at the unit view's health HUD offset instead of its pivot.
            Vector3 worldPos = unit.View.transform.position + unit.View.healthHUDOffset;
            Vector3 viewportPoint = _battlefieldCamera.WorldToViewportPoint(worldPos);
            // Viewport coordinates (0 to 1) are scaled to canvas units and lifted 20 units, e.g.
            // viewport (0.5, 0.25) with screenScale 1920x1080 gives (960, 290).
            Vector3 position = new Vector3(viewportPoint.x * screenScale.x, viewportPoint.y * screenScale.y + 20);

            popup.Popup(text, color, position, animated);

            return popup;
        }

        public void AddUnitHUD(UnitHUD hud)
        {
            Transform unitStatus = transform.Find("UnitStatus");
            hud.transform.SetParent(unitStatus, false);
        }

        public void SortUnitHUDs()
        {
            Transform unitStatus = transform.Find("UnitStatus");
            // Orders HUDs by the z of their unit's view, and HUDs without a unit count as depth 0.
            var hudList = unitStatus.GetComponentsInChildren<UnitHUD>().OrderBy(h => {
                float depth = 0;
                if (h.Icons.Unit != null)
                    depth = h.Icons.Unit.View.transform.position.z;
                return depth;
            });
            
            // Moving each HUD to first sibling in ascending z leaves the largest-z HUD first
            // (drawn behind) and the smallest-z HUD last (drawn on top).
            foreach (var hud in hudList)
            {
                hud.transform.SetAsFirstSibling();
            }
        }

        public TextPopup ShowPopup(Vector3 position, string text, Color color, bool animated = true)
        {
            TextPopup popup = ObjectPool.GetObject(textPopupPrefab).GetComponent<TextPopup>();
            popup.transform.SetParent(_canvas.transform, false);

            // Same mapping as ShowUnitPopup, but from an arbitrary world point.
            Vector3 viewportPoint = _battlefieldCamera.WorldToViewportPoint(position);
            Vector3 canvasPos = new Vector3(viewportPoint.x * screenScale.x, viewportPoint.y * screenScale.y + 20);

            popup.Popup(text, color, canvasPos, animated);

            return popup;
        }

        public void ToggleCharacterInfo(CombatUnit unit)
        {
            // The popup is created once on first use and reused for every later unit.
            if (_characterPopup == null)
            {
                _characterPopup = GameObject.Instantiate(characterPopupPrefab).GetComponent<CharacterCombatPopup>();
                _characterPopup.transform.SetParent(_canvas.transform, false);
            }

            // Asking again for the unit already shown closes the popup and turns the unit
            // indicator back on.
            if (_characterPopup.Unit == unit)
            {
                _characterPopup.Show(false);
                EnableUnitIndicator(true);
            }
            else
            {
                EnableUnitIndicator(false);
                Vector2 popupPosition = GetUnitPopupViewportPosition(unit);
                // Shifts the viewport position so the screen centre becomes the origin before
                // scaling to canvas units.
                popupPosition = popupPosition - new Vector2(0.5f, 0.5f);
                RectTransform popupRT = (RectTransform)_characterPopup.transform;
                // Player units get the popup pushed half its width to the right, and other teams
                // get it pushed to the left.
                int side = unit.Team == CombatTeam.Player ? 1 : -1;
                popupRT.anchoredPosition = new Vector2(
                    popupPosition.x * screenScale.x + side * popupRT.sizeDelta.x * 0.5f,
                    popupPosition.y * screenScale.y);

                // Top edge of the popup; if it comes within 4 units of the canvas top, the popup
                // is pushed down, e.g. height 1080, popup 400 tall at y 400 gives top 600 > 536,
                // so y becomes 540 - 4 - 200 = 336.
                float minY = popupRT.anchoredPosition.y + popupRT.sizeDelta.y / 2;
                if (minY > screenScale.y/2 - 4)
                {
                    popupRT.anchoredPosition = new Vector2(popupRT.anchoredPosition.x,
                        screenScale.y / 2 - 4 - popupRT.sizeDelta.y / 2);
                }

                // Show(true) is called only when the popup has no unit, and otherwise the open
                // popup just switches to the new unit.
                if (_characterPopup.Unit == null)
                {
                    _characterPopup.Show(true);
                }
                _characterPopup.SetUnit(unit);
            }
        }

        public void SelectUnit(TargetSelectorDelegate callback, Dictionary<string, object> args = null)
        {
            // Recording the active selector lets turn-order hovering feed into this selection.
            ActiveSelector = _unitSelector;
            _unitSelector.SelectTarget(callback, args);
        }

        public void SelectUnits(TargetSelectorDelegate callback, Dictionary<string, object> args = null)
        {
            ActiveSelector = _multiUnitSelector;
            _multiUnitSelector.SelectTarget(callback, args);
        }

        /// <summary>
        /// Clears only the hover link and does not stop the selector's own selection.
        /// </summary>
        public void StopUnitSelection()
        {
            ActiveSelector = null;
        }

        private void OnTurnOrderElementHover(TurnOrderElement element, bool hovering)
        {
            if (ActiveSelector == null)
            {
                return;
            }

            // Hovering forces the hovered element's unit as the selection, and leaving the element
            // releases it.
            ActiveSelector.ForcedSelection = hovering ? element.Unit : null;
        }

        private void SelectorTargetChanged(List<CombatUnit> units)
        {
            // Panels from the previous target set are always hidden and returned to the pool
            // first.
            foreach (var panel in _detailsPopups)
            {
                panel.Hide();
                ObjectPool.FreeObject(panel.gameObject);
            }
            _detailsPopups.Clear();

            //When deselecting, we don't need to show a popup
            if (units == null || units.Count == 0)
                return;

            // The returned array is read in step with units, one string per unit by index.
            string[] details = CombatManager.Instance.GetAttackPopupDetails(units);
            if (details == null)
                return;

            for (int i = 0; i < units.Count; i++)
            {
                DetailsPanel panel = ObjectPool.GetObject(detailsPanelPrefab).GetComponent<DetailsPanel>();
                RectTransform panelRT = (RectTransform)panel.transform;
                panelRT.SetParent(_canvas.transform, false);
                // The panel is tracked before the empty-details check, so the next target change
                // returns it to the pool even if it was never shown.
                _detailsPopups.Add(panel);

                if (string.IsNullOrEmpty(details[i]))
                {
                    continue;
                }

                // Player units get their panel on the right side, the same side rule as the
                // character popup.
                panel.SetRightSide(units[i].Team == CombatTeam.Player);
                panel.ShowConnector(false);
                panel.SetDetails(null, details[i]);
                Vector2 position = GetUnitPopupViewportPosition(units[i]);
                panelRT.anchoredPosition = new Vector2(position.x * screenScale.x, position.y * screenScale.y);
                panel.Show();
            }

            // Sorting by descending y and then moving each panel to last sibling draws lower
            // panels over higher ones.
            _detailsPopups.Sort((a, b) => { return ((RectTransform)(b.transform)).anchoredPosition.y.CompareTo(((RectTransform)(a.transform)).anchoredPosition.y); });
            foreach (var panel in _detailsPopups)
            {
                panel.transform.SetAsLastSibling();
            }
        }
        
        public List<CombatUnit> GetLastSelectorTargets()
        {
            // Returns the stored list itself, so callers see later SetSelectorTargets changes.
            return _lastSelectorTargets;
        }

        public void SetSelectorTargets(List<CombatUnit> units)
        {
            // Copies the given units into the stored list, and passing null simply leaves it
            // empty.
            _lastSelectorTargets.Clear();
            if (units != null)
            {
                _lastSelectorTargets.AddRange(units);
            }
        }

        private Vector2 GetUnitPopupViewportPosition(CombatUnit unit)
        {
            // Picks the bounds edge on the team's side (right for players, left otherwise) at
            // three quarters of the bounds height.
            int side = unit.Team == CombatTeam.Player ? 1 : -1;
            var bounds = unit.View.GetBounds();
            Vector3 offsetPoint = new Vector3(bounds.extents.x * side, bounds.extents.y * 0.5f);
            Vector3 viewportPoint = _battlefieldCamera.WorldToViewportPoint(bounds.center + offsetPoint);
            // The viewport z is dropped when converting to Vector2.
            return viewportPoint;
        }

        public void SetCardPrompt(string text)
        {
            _cardPrompt.text = text;

            // An empty prompt clears the text without any animation.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            //Reset
            Color originalColor = _cardPrompt.color;
            _cardPrompt.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);

            // Fades from transparent to white over 0.3 s and then settles back to the captured
            // colour over another 0.3 s.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_cardPrompt.DOColor(Color.white, 0.3f));
            sequence.Append(_cardPrompt.DOColor(originalColor, 0.3f));
        }

        public int AddStatusText(string text)
        {
            // Ids start at 0 and increase per call, e.g. adding "A" then "B" gives ids 0 and 1,
            // and removing 0 leaves "B\n".
            int id = _statusTextSerial++;
            _statusTextEntries.Add(new StatusTextEntry() { id = id, text = text });
            UpdateStatusTextDisplay();
            return id;
        }

        public void UpdateStatusText(int id, string text)
        {
            int index = _statusTextEntries.FindIndex(entry => entry.id == id);
            // An unknown or already removed id is ignored without touching the display.
            if (index != -1)
            {
                _statusTextEntries[index].text = text;
                UpdateStatusTextDisplay();
            }
        }

        public void RemoveStatusText(int id)
        {
            int index = _statusTextEntries.FindIndex(entry => entry.id == id);
            if (index != -1)
            {
                _statusTextEntries.RemoveAt(index);
                UpdateStatusTextDisplay();
            }
        }

        private void UpdateStatusTextDisplay()
        {
            // Rebuilds the whole block on every change, with each entry followed by a newline.
            StringBuilder sb = new StringBuilder();
            foreach (var entry in _statusTextEntries)
            {
                sb.Append(entry.text);
                sb.Append("\n");
            }

            _statusText.text = sb.ToString();
        }

        public void UpdateDrawCardButton(int cost)
        {
            // The label child is looked up by name on every call, so the button needs a child
            // named "Text"; a cost of 3 shows "Boost" over "(3)".
            TextMeshProUGUI text = _turnOrderPanel.HandPanel.DrawCardButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            text.text = string.Format("Boost\n({0})", cost);
        }

        public void SelectCards(Card[] cards, int maxCards, System.Action<bool, int[]> onComplete)
        {
            // The selector panel is activated before being handed the cards and completion
            // callback.
            _cardSelector.gameObject.SetActive(true);
            _cardSelector.SelectCards(cards, maxCards, onComplete);
        }

        public void EnableUnitIndicator(bool enabled)
        {
            _unitIndicator.SetEnabled(enabled);
        }

        public void ShowListBox(string title, IEnumerable<string> entries, System.Action<int> callback)
        {
            // A new list box is instantiated on each call instead of being taken from the pool.
            ListBox listBox = GameObject.Instantiate(listBoxPrefab).GetComponent<ListBox>();
            listBox.transform.SetParent(_canvas.transform, false);
            listBox.Show(title, entries, callback);
        }

        void Update()
        {
            // Escape and a right-click both raise the same cancel event.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
            {
                OnCancelPressed.SafeInvoke();
            }
        }

        /// <summary>
        /// Being a class, an entry reached through the list indexer can have its text changed in
        /// place by UpdateStatusText.
        /// </summary>
        private class StatusTextEntry
        {
            public int id;
            public string text;
        }

    }
}
