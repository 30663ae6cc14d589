/*
 * Turn order bar for combat: one TurnOrderElement per unit, placed in CombatManager's TurnOrder,
 * then a round indicator, then NextRoundOrder, with the acting unit's cards in a HandPanel sized
 * to the width before the first portrait. Units come in through SetUnits or AddUnit and leave
 * through RemoveUnit; each of these, StartRound, EndRound and each turn start calls Layout, which
 * recomputes every position. Turn events enlarge the active portrait, shrink it afterwards and
 * show the hand only for player-controlled units.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace Derelicts
{
    public class TurnOrderPanel : MonoBehaviour
    {
        public GameObject elementPrefab;
        public GameObject handPanelPrefab;
        public GameObject roundIndicatorPrefab;
        public Vector2 normalPortraitSize;
        public Vector2 expandedPortraitSize;
        public float bigSpacing;
        public float mediumSpacing;
        public float smallSpacing;
        public float cardHeight;
        public System.Action<TurnOrderElement, bool> OnElementHover;

        RectTransform _rt;
        CanvasGroup _canvas;
        HandPanel _handPanel;
        RectTransform _handPanelRT;
        RectTransform _roundIndicator;
        List<TurnOrderElement> _elements;
        /// <summary>
        /// Ratio of normal to expanded portrait size; idle elements use it and the acting one
        /// scales to one. Normal 60x60 over expanded 100x100 gives (0.6, 0.6, 1).
        /// </summary>
        Vector3 _normalPortraitScale;
        

        #region TIme Monobehaviour callbacks
        void Awake()
        {
            _rt = transform as RectTransform;
            _elements = new List<TurnOrderElement>();
            _canvas = GetComponent<CanvasGroup>();
            _handPanel = Instantiate(handPanelPrefab).GetComponent<HandPanel>();
            // The hand panel sits at this panel's origin with fixed height cardHeight; Layout sets
            // its width.
            _handPanel.panelHeight = cardHeight;
            _handPanel.IsActive = true;
            _handPanel.alignment = HandPanel.Alignment.Right;
            _handPanelRT = _handPanel.transform as RectTransform;
            _handPanelRT.SetParent(transform, false);
            _handPanelRT.anchoredPosition = Vector2.zero;
            _handPanelRT.sizeDelta = new Vector2(0f, cardHeight);
            _handPanel.Initialize(true);
            _roundIndicator = Instantiate(roundIndicatorPrefab).transform as RectTransform;
            _roundIndicator.SetParent(transform, false);
            _roundIndicator.gameObject.SetActive(false);
            _normalPortraitScale = new Vector3(normalPortraitSize.x / expandedPortraitSize.x, normalPortraitSize.y / expandedPortraitSize.y, 1f);
        }

        void OnEnable()
        {
            // Subscribed in OnEnable, so a disabled panel ignores turn events.
            Events.OnTurnStarted += StartUnitTurn;
            Events.OnTurnEnded += EndUnitTurn;
        }
        void OnDisable()
        {
            Events.OnTurnStarted -= StartUnitTurn;
            Events.OnTurnEnded -= EndUnitTurn;
        }
        #endregion



        public HandPanel HandPanel => _handPanel;

        public Vector2 DeckPosition => _handPanel.DeckPosition;

        public Vector2 PortraitPosition { get; private set; }


        void Start()
        {
            _handPanel.DisableZoom();
        }

        public void Show(bool show)
        {
            _canvas.alpha = show ? 1f : 0f;
        }

        /// <summary>
        /// Appends to any existing elements; Clear empties the list first when rebuilding.
        /// </summary>
        public void SetUnits(List<CombatUnit> units)
        {
            foreach (var u in units)
            {
                var element = CreateElement(u);
                _elements.Add(element);
            }
            // The round indicator stays hidden until a unit list has been set.
            _roundIndicator.gameObject.SetActive(true);
            Layout();
        }

        public void AddUnit(CombatUnit unit)
        {
            var element = CreateElement(unit);
            _elements.Add(element);
            Layout();
        }

        public void RemoveUnit(CombatUnit unit)
        {
            // Units without an element are ignored.
            int index = _elements.FindIndex(e => e.Unit == unit);
            if (index != -1)
            {
                Destroy(_elements[index].gameObject);
                _elements.RemoveAt(index);
                Layout();
            }
        }

        /// <summary>
        /// Leaves the round indicator and positions untouched; no Layout runs here.
        /// </summary>
        public void Clear()
        {
            foreach (var e in _elements)
                Destroy(e.gameObject);
            _elements.Clear();
        }



        TurnOrderElement CreateElement(CombatUnit unit)
        {
            var element = Instantiate(elementPrefab).GetComponent<TurnOrderElement>();
            element.transform.SetParent(transform, false);
            element.transform.SetAsLastSibling();
            element.Unit = unit;
            element.Portrait = unit.Portrait;
            element.UnitName = unit.Name;
            element.SetActive(false);
            element.SetScale(_normalPortraitScale, false);

            var button = element.GetComponent<Button>();
            // Clicking toggles the unit's character info; hovering is forwarded through
            // OnElementHover.
            button.onClick.AddListener(() => OnElementClicked(element));
            element.OnElementPointer += OnElementPointer;
            return element;
        }



        /// <summary>
        /// Clears the hop flag so each unit hops once more when it next moves into the next-round
        /// section.
        /// </summary>
        public void StartRound(int roundNumber, List<CombatUnit> units)
        {
            for (int i = 0; i < units.Count; i++)
            {
                var element = GetUnitElement(units[i]);
                element.WasMovedToNextRound = false;
            }
            Layout();
        }

        public void EndRound() 
        {
            Layout();
        }

        public void StartUnitTurn(CombatUnit unit) 
        {
            var element = GetUnitElement(unit);
            element.SetActive(true);
            element.SetScale(Vector3.one, true);
            // The hand shows only for player-controlled units; zoom is turned on after a
            // one-second delay and EndUnitTurn turns it off.
            _handPanel.Show(unit.Controller is PlayerUnitController);
            _handPanel.Hand = unit.Hand;
            Layout();
            DOVirtual.DelayedCall(1f, _handPanel.EnableZoom);
        }
        public void EndUnitTurn(CombatUnit unit)
        {
            // Units without an element are skipped.
            if (GetUnitElement(unit) == null)
                return;
            var element = GetUnitElement(unit);
            element.SetActive(false);
            element.SetScale(_normalPortraitScale, true);
            _handPanel.DisableZoom();
        }



        public TurnOrderElement GetUnitElement(CombatUnit unit)
        {
            return _elements.Find(e => e.Unit == unit);
        }

        void OnElementClicked(TurnOrderElement element)
        {
            CombatUIManager.Instance.ToggleCharacterInfo(element.Unit);
        }

        void OnElementPointer(TurnOrderElement element, bool hovering)
        {
            OnElementHover.SafeInvoke(element, hovering);
        }



        /// <summary>
        /// Needed width is one expanded portrait plus bigSpacing, the rest at normal width with
        /// smallSpacing between, and the round indicator with mediumSpacing both sides, but at
        /// least half the panel. Panel 1000, three units, expanded 100, normal 60, big 20, small
        /// 10, medium 15, indicator 40: 120 + 120 + 10 + 70 = 320, raised to 500.
        /// </summary>
        public void Layout()
        {
            if (_elements.Count == 0)
                return;

            var size = UIHelpers.GetRectTransformSize(_rt);
            float requiredWidth = expandedPortraitSize.x + bigSpacing;
            requiredWidth += (_elements.Count - 1) * normalPortraitSize.x;
            requiredWidth += Mathf.Max(_elements.Count - 2, 0) * smallSpacing;
            requiredWidth += _roundIndicator.sizeDelta.x + 2 * mediumSpacing;
            requiredWidth = Mathf.Max(requiredWidth, size.x * 0.5f);

            // Row start; with the numbers above 1000 - 500 - 50 gives 450, also stored as
            // PortraitPosition.
            var pos = new Vector2(size.x - requiredWidth - expandedPortraitSize.x * 0.5f, 0f);
            var p = pos;
            PortraitPosition = pos;

            // Each unit in TurnOrder must already have an element.
            for (int i = 0; i < CombatManager.Instance.TurnOrder.Count; i++)
            {
                var unit = CombatManager.Instance.TurnOrder[i];
                var element = GetUnitElement(unit);
                element.Move(p, true);

                // Only the first slot, the acting unit, takes the expanded width.
                if (i == 0)
                    p.x += expandedPortraitSize.x + bigSpacing;
                else
                    p.x += normalPortraitSize.x + smallSpacing;
            }

            // The loop left p one smallSpacing past the last portrait; this swaps it for
            // mediumSpacing before the indicator.
            p.x += mediumSpacing - smallSpacing;
            _roundIndicator.DOAnchorPosX(p.x, 0.25f).SetEase(Ease.OutQuad);
            p.x += _roundIndicator.sizeDelta.x + mediumSpacing;

            for (int i = 0; i < CombatManager.Instance.NextRoundOrder.Count; i++)
            {
                var unit = CombatManager.Instance.NextRoundOrder[i];
                var element = GetUnitElement(unit);
                // The first time a unit lands in the next-round section it hops and becomes first
                // sibling, so it draws beneath the other elements; WasMovedToNextRound prevents
                // repeats until StartRound clears it.
                element.Move(p, true, !element.WasMovedToNextRound);
                if (!element.WasMovedToNextRound)
                {
                    element.transform.SetAsFirstSibling();
                    element.WasMovedToNextRound = true;
                }
                p.x += normalPortraitSize.x + smallSpacing;
            }

            // The hand gets the space before the first portrait: 450 - 20 = 430 with the numbers
            // above.
            float handWidth = pos.x - bigSpacing;
            _handPanel.Resize(handWidth);
        }
    }
}
