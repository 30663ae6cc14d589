/*
 * Shows a battle unit's hand as a row of card panels built from a prefab, with an optional pair of
 * turn buttons beside it. The panels follow a Hand object through its events. Assigning Hand
 * subscribes to it and builds panels. Later events then add, enable, disable, discard or replace
 * panels by index, so the panel list must keep the same order as the hand's cards. LayoutCards
 * places each card and stores one screen rect per card. Update hit-tests the mouse against those
 * rects every frame to zoom a single card, and CardPanelChangedZoom fixes draw order and schedules
 * a delayed tip panel. Initialize must run before any layout because it sets the card size and the
 * RectTransform.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Derelicts
{
    /// <summary>
    /// UI element that shows a hand of cards of a unit in battle.
    /// </summary>
    public class HandPanel : MonoBehaviour, ICardPanelContainer
    {
        /// <summary>
        /// Initialize looks up children named DrawCardButton and EndTurnButton on this prefab and
        /// takes their Button components, so both must exist there.
        /// </summary>
        public GameObject turnButtonsPrefab;
        public GameObject cardTipPanelPrefab;

        /// <summary>
        /// When false, every new panel gets DisableNavigation as it is added.
        /// </summary>
        public bool allowNavigation;

        public bool showCardTips;
        /// <summary>
        /// cardTipDelay is how many seconds a card must stay zoomed before ShowTip runs;
        /// cardTipSpacing is the horizontal gap between the card edge and the tip.
        /// </summary>
        public float cardTipDelay;
        public float cardTipSpacing;

        private RectTransform _turnButtons;
        private Button _drawCardButton;
        private Button _endTurnButton;

        private bool _isInitialized;

        private Hand _hand;
        /// <summary>
        /// The panel at each index shows the hand card at the same index; the enable, disable,
        /// discard and change handlers all rely on this.
        /// </summary>
        private List<CardPanel> _cardPanels = new List<CardPanel>();
        private Vector2 _cardSize;

        public event Action<int> OnCardSelected;
        public event Action OnLayoutChanged;

        public bool IsActive { get; set; }
        public bool IsInLayout { get; set; }

        /// <summary>
        /// This is a counter, so every DisableZoom needs a matching EnableZoom. For example, two
        /// overlapping animated layouts raise the count to 2, and zoom only resumes after both
        /// delayed calls have fired.
        /// </summary>
        public bool ZoomEnabled { get { return _zoomDisableCount <= 0; } }

        //card panel height
        public GameObject cardPrefab;
        /// <summary>
        /// panelHeight sets the card height, and the width follows from the CardPanel.defaultSize
        /// aspect ratio. spacing is the widest gap allowed between cards and also the gap before
        /// the turn buttons.
        /// </summary>
        public float panelHeight;
        public float spacing;

        private RectTransform _rt;
        public float FixedWidth { get; set; }

        public Vector2 DeckPosition { get; set; }

        /// <summary>
        /// Holds one rect per panel, at the same index, in reference-resolution units. It is null
        /// before the first layout and after Clear, which makes Update skip hit-testing.
        /// </summary>
        private Rect[] _cardPanelRects;

        private Tweener _positionTweener;
        private Tweener _turnButtonsTweener;

        private CardPanel _zoomedCard;
        /// <summary>
        /// A value of -1 means no card is zoomed.
        /// </summary>
        private int _zoomedCardIndex;
        private int _zoomDisableCount;

        public bool KeepCardsInside { get; set; }

        private CardTipPanel _cardTipPanel;
        private Tween _cardTipTween;

        public Hand Hand
        {
            get { return _hand; }
            set
            {
                // Detaches from the previous hand and destroys its panels before the new hand is
                // attached, so panels from two hands are never mixed.
                Clear();

                _hand = value;

                _hand.OnNewHand += OnNewHand;
                _hand.OnCardAdded += OnCardAdded;
                _hand.OnCardEnabled += OnCardEnabled;
                _hand.OnCardDisabled += OnCardDisabled;
                _hand.OnCardDiscarded += OnCardDiscarded;
                _hand.OnCardChanged += OnCardChanged;

                //Hand cards may exist already
                OnNewHand(_hand.Cards);
            }
        }

        /// <summary>
        /// Subscriptions are removed here and not restored on enable; listening resumes only when
        /// Hand is assigned again.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeEvents();
        }

        private void UnsubscribeEvents()
        {
            if (_hand != null)
            {
                _hand.OnNewHand -= OnNewHand;
                _hand.OnCardAdded -= OnCardAdded;
                _hand.OnCardEnabled -= OnCardEnabled;
                _hand.OnCardDisabled -= OnCardDisabled;
                _hand.OnCardDiscarded -= OnCardDiscarded;
                _hand.OnCardChanged -= OnCardChanged;
            }
        }

        /// <summary>
        /// Destroys all panels and resets the rects and the zoomed index. _zoomedCard and the tip
        /// panel are left as they are.
        /// </summary>
        public void Clear()
        {
            UnsubscribeEvents();

            foreach (CardPanel card in _cardPanels)
            {
                Destroy(card.gameObject);
            }

            _cardPanels.Clear();

            _cardPanelRects = null;
            _zoomedCardIndex = -1;
        }

        public List<CardPanel> CardPanels { get { return _cardPanels; } }

        public Button DrawCardButton { get { return _drawCardButton; } }
        public Button EndTurnButton { get { return _endTurnButton; } }
        public RectTransform TurnButtons { get { return _turnButtons; } }

        public void EnableZoom()
        {
            // Clamped at 0 so that extra EnableZoom calls never push the count below zero, which
            // would otherwise require extra DisableZoom calls to turn zoom off.
            _zoomDisableCount = Mathf.Max(_zoomDisableCount - 1, 0);
        }

        public void DisableZoom()
        {
            _zoomDisableCount += 1;
        }       

        /// <summary>
        /// Initializes the hand panel for the first time
        /// </summary>
        public void Initialize(bool addTurnButtons = false)
        {
            // Later calls do nothing, so the turn buttons are created at most once, even if a
            // later call passes true.
            if (_isInitialized)
            {
                return;
            }

            _zoomDisableCount = 0;
            _zoomedCardIndex = -1;

            _isInitialized = true;

            //calculate card size
            float ar = CardPanel.defaultSize.x / CardPanel.defaultSize.y;
            // For example, if defaultSize were 200x300 and panelHeight 150, ar would be 0.667 and
            // the card size 100x150.
            _cardSize = new Vector2(ar * panelHeight, panelHeight);

            //Width is dynamic
            _rt = transform as RectTransform;

            if (addTurnButtons)
            {
                _turnButtons = GameObject.Instantiate(turnButtonsPrefab).GetComponent<Transform>() as RectTransform;
                _turnButtons.SetParent(transform, false);
                _turnButtons.anchoredPosition = Vector2.zero;

                _drawCardButton = _turnButtons.Find("DrawCardButton").GetComponent<Button>();
                _endTurnButton = _turnButtons.Find("EndTurnButton").GetComponent<Button>();

                // The buttons stay hidden until UpdateHand first runs.
                _turnButtons.gameObject.SetActive(false);
            }
        }

        public void Show(bool show)
        {
            // Needs a CanvasGroup on the same GameObject. Only alpha changes; the group's
            // interactivity and raycast settings are left as they are.
            GetComponent<CanvasGroup>().alpha = show ? 1 : 0;
        }

        /// <summary>
        /// Unlike the Hand setter, this builds panels without subscribing to the hand's events and
        /// without a layout pass, so the panels stay at DeckPosition until LayoutCards runs.
        /// </summary>
        public void ShowHand(Hand hand)
        {
            Clear();

            if (hand == null)
            {
                return;
            }

            _hand = hand;
            foreach (Card card in hand.Cards)
            {
                AddCard(card, false);
            }
        }

        public void SetCardHighlight(int index, CardHighlight type)
        {
            // There is no bounds check, so index must be a valid panel index.
            _cardPanels[index].SetHighlight(type);
        }

        public enum Alignment
        {
            Left,
            Right,
            Center
        }

        public Alignment alignment;

        public float GetPreferredWidth()
        {
            // For example, 5 cards 100 wide with spacing 10 give 550; with turn buttons, 10 plus
            // the button width is added.
            float width = (_cardSize.x + spacing) * _cardPanels.Count;
            if (_turnButtons != null)
            {
                return width + spacing + _turnButtons.sizeDelta.x;
            }

            return width;
        }

        public void Resize(float width)
        {
            _rt.sizeDelta = new Vector2(width, _rt.sizeDelta.y);
        }
        
        public void Move(Vector2 pos, bool animated = true)
        {
            // Killing a running tween keeps it from fighting the new target.
            if (_positionTweener != null && _positionTweener.IsActive())
            {
                _positionTweener.Kill();
            }

            if (animated)
            {
                _positionTweener = _rt.DOAnchorPos(pos, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                _rt.anchoredPosition = pos;
            }
        }

        private void OnNewHand(List<Card> cards)
        {
            UpdateHand(cards, true);
        }

        /// <summary>
        /// Adds panels for the given cards after any panels already present. The layout is animated
        /// only while the panel is active.
        /// </summary>
        private void UpdateHand(List<Card> cards, bool animated = true)
        {
            if(_turnButtons != null)
            {
                _turnButtons.gameObject.SetActive(true);
            }

            //Create card entires
            foreach(Card card in cards)
            {
                AddCard(card, false);
            }

            LayoutCards(IsActive ? animated : false);
        }

        //Adds a new card to the rightmost position
        public void AddCard(Card card, bool updateLayout = true)
        {
            //instantiate card
            GameObject panelObj = GameObject.Instantiate(cardPrefab);
            var panel = panelObj.GetComponent<CardPanel>();
            panel.SetCard(card);
            panel.Container = this;

            //set initial position
            var cardRT = panel.transform as RectTransform;
            // New panels start at DeckPosition, so an animated layout slides them from there into
            // their slots. LayoutCards sets DeckPosition to the turn buttons' position when the
            // buttons exist.
            cardRT.anchoredPosition = DeckPosition;

            //parent
            panel.transform.SetParent(transform, false);
            // Being the last sibling draws the new card above the earlier ones, which matches the
            // reverse scan order in Update.
            panel.transform.SetAsLastSibling();

            //resize
            panel.SetHeight(_cardSize.y, false);

            if(!allowNavigation)
            {
                panel.DisableNavigation();
            }

            panel.OnClick += OnCardPanelClicked;

            _cardPanels.Add(panel);

            if (updateLayout)
            {
                LayoutCards(true);
            }
        }

        private void OnCardPanelClicked(CardPanel panel)
        {
            // Clicks are ignored while the panel is inactive or during an animated layout, so the
            // reported index always refers to a card that has settled in place.
            if (!IsActive || IsInLayout)
            {
                return;
            }

            int index = _cardPanels.IndexOf(panel);
            OnCardSelected.SafeInvoke(index);
        }

        private void OnCardAdded(Card card)
        {
            AddCard(card, true);
            OnLayoutChanged.SafeInvoke();
        }

        private void OnCardEnabled(int index, Card card)
        {
            // Indices outside the panel list are ignored without an error.
            if (index < 0 || index >= _cardPanels.Count)
            {
                return;
            }

            _cardPanels[index].SetEnabled(true);
        }

        private void OnCardDisabled(int index, Card card)
        {
            if (index < 0 || index >= _cardPanels.Count)
            {
                return;
            }

            _cardPanels[index].SetEnabled(false);
        }

        private void OnCardDiscarded(int index)
        {
            //remove from list
            CardPanel panel = _cardPanels[index];
            _cardPanels.RemoveAt(index);

            //animated discard
            panel.PlayDiscardEffect(() =>
            {
                //destroy
                panel.OnClick -= OnCardPanelClicked;
                GameObject.Destroy(panel.gameObject);
                
                LayoutCards(true);
                OnLayoutChanged.SafeInvoke();
            });
        }
        
        private void OnCardChanged(int index, Card card)
        {
            // There is no bounds check here, unlike the enable and disable handlers.
            _cardPanels[index].SetCard(card);
        }

        private void SetWidth(float width)
        {
            //set size
            _rt.sizeDelta = new Vector2(width, _rt.sizeDelta.y);

            // Resizing is followed by an immediate layout without animation.
            LayoutCards(false);
        }

        public void LayoutCards(bool animated)
        {
            if(animated)
            {
                // Suspends zoom and blocks clicks. The delayed call at the end of this method
                // undoes both after 0.25 s.
                DisableZoom();
                IsInLayout = true;
            }

            //calculate card rectangles for zooming
            _cardPanelRects = new Rect[_cardPanels.Count];
            float width;

            Vector2 rectTransformSize = UIHelpers.GetRectTransformSize(_rt);

            // A FixedWidth above 0 overrides the measured width of the RectTransform.
            if (this.FixedWidth > 0)
            {
                width = this.FixedWidth;
            }
            else {
                width = rectTransformSize.x;
            }

            float spacing;
            if (_turnButtons != null)
            {
                //center hand around remaining space
                float start = _cardSize.x * 0.5f;
                float end = width - _cardSize.x * 0.5f - _turnButtons.sizeDelta.x - this.spacing;
                spacing = (end - start) / Mathf.Max(_cardPanels.Count - 1, 1);
            } else
            {
                float end = width - _cardSize.x * 0.5f;
                // Mathf.Max keeps the divisor at least 1, so 0 or 1 cards never divide by zero.
                spacing = end / Mathf.Max(_cardPanels.Count - 1, 1);
            }

            //Bounds
            spacing = Mathf.Min(_cardSize.x + this.spacing, spacing);

            float initialX;
            int start_i, end_i, step_i;
            if (alignment == Alignment.Left)
            {
                initialX = _cardSize.x * 0.5f;

                if (_turnButtons != null)
                {
                    initialX += _turnButtons.sizeDelta.x + this.spacing;
                }

                start_i = 0;
                step_i = 1;
                end_i = _cardPanels.Count;
            } else if(alignment == Alignment.Center)
            {
                initialX = _cardSize.x * 0.5f;

                float availableWidth = width - _cardSize.x;
                // For example, with width 800, card width 100, spacing 10 and 5 cards without
                // buttons: availableWidth is 700 and the preferred width is 550, so initialX = 50
                // + 350 - 275 + 50 = 175. The cards then sit at 175, 285, 395, 505 and 615.
                if (availableWidth > GetPreferredWidth())
                {
                    //if more than enough space is available, hand occupies the largest possible space and centers in the middle
                    initialX += (availableWidth * 0.5f) - (GetPreferredWidth() * 0.5f) + (_cardSize.x * 0.5f);
                } else
                {
                    //adjust the spacing so the hand fills the space
                    spacing = availableWidth / Mathf.Max(_cardPanels.Count - 1, 1);
                }

                start_i = 0;
                step_i = 1;
                end_i = _cardPanels.Count;
            }
            else
            {
                initialX = width - _cardSize.x * 0.5f;

                if (_turnButtons != null)
                {
                    initialX -= _turnButtons.sizeDelta.x + this.spacing;
                }

                // Right alignment walks from the last card to the first, so the last card sits at
                // the right edge and each earlier card steps left.
                start_i = _cardPanels.Count - 1;
                step_i = -1;
                end_i = -1;
            }

            for (int i = start_i; i != end_i; i += step_i)
            {
                CardPanel panel = _cardPanels[i];

                //set new position 
                panel.MoveAnchorPos(new Vector2(initialX, 0), animated);

                //calculate world rect
                Rect newRect = new Rect(initialX - _cardSize.x * 0.5f, 0, _cardSize.x, _cardSize.y);
                // Converts the rect from coordinates measured from the panel's bottom-left corner
                // to coordinates relative to its pivot, before UIHelpers maps it to reference
                // resolution.
                newRect.center -= new Vector2(width * _rt.pivot.x, rectTransformSize.y * _rt.pivot.y);
                _cardPanelRects[i] = UIHelpers.TransformRectToReferenceResolution(newRect, _rt);

                initialX += spacing * step_i;
            }

            if (_turnButtons != null)
            {
                if(_turnButtonsTweener != null && _turnButtonsTweener.IsActive())
                {
                    _turnButtonsTweener.Kill();
                }

                float x = 0;
                if (alignment == Alignment.Right)
                {
                    x = width - _turnButtons.sizeDelta.x * 0.5f;
                }

                // DeckPosition follows the turn buttons: x is 0 for left and center alignment, and
                // the right edge minus half the button width for right alignment.
                DeckPosition = new Vector2(x, _turnButtons.anchoredPosition.y);
                
                _turnButtonsTweener = _turnButtons.DOAnchorPosX(x, 0.25f).SetEase(Ease.OutQuad);
            }

            if(animated)
            {
                //wait a moment before re-enabling navigation to ensure layout is complete
                DOVirtual.DelayedCall(0.25f, () => { EnableZoom(); IsInLayout = false; });
            }
        }
        
        public bool KeepCardPanelInside()
        {
            return KeepCardsInside;
        }

        //*
        //EVENTS *
        //*
        private void Update()
        {
            // Hit-testing needs an active panel, zoom that is not suspended, and rects from at
            // least one layout.
            if(!IsActive || !ZoomEnabled || _cardPanelRects == null)
            {
                return;
            }

            Vector2 reference = UIManager.ReferenceResolution;
            // Converts the mouse position from pixels to reference-resolution units, the same
            // space as _cardPanelRects. For example, x = 960 on a 1920-pixel-wide screen with a
            // reference width of 1280 becomes 640.
            Vector2 mouse = new Vector2((Input.mousePosition.x / Screen.width) * reference.x, (Input.mousePosition.y / Screen.height) * reference.y);
            int zoom = -1;
            // Scans from last to first, so where rects overlap, the later card, which is drawn on
            // top, wins.
            for(int i = _cardPanels.Count - 1; i >= 0; i--)
            {
                if(_cardPanelRects[i].Contains(mouse))
                {
                    zoom = i;
                    break;
                }
            }

            if(zoom == -1)
            {
                //unzoom
                if(_zoomedCardIndex != -1 && _zoomedCardIndex < _cardPanels.Count)
                {
                    _cardPanels[_zoomedCardIndex].SetZoom(false);
                    _zoomedCardIndex = -1;
                }
            }
            else
            {
                //unzoom
                if(_zoomedCardIndex != -1 && _zoomedCardIndex < _cardPanels.Count && _zoomedCardIndex != zoom)
                {
                    _cardPanels[_zoomedCardIndex].SetZoom(false);
                    _zoomedCardIndex = -1;
                }

                //zoom new card
                if(zoom != _zoomedCardIndex)
                {
                    _zoomedCardIndex = zoom;
                    _cardPanels[_zoomedCardIndex].SetZoom(true);
                }
            }
        }

        public bool CardPanelShouldZoom(CardPanel panel, Vector2 mousePosition)
        {
            // Always allows zoom; the choice of which card to zoom is made in Update.
            return true;
        }

        /// <summary>
        /// Any pending or visible tip is dropped first, whether the card is zooming in or out.
        /// </summary>
        public void CardPanelChangedZoom(CardPanel panel, bool zoomed)
        {
            //kill cardtip tween
            if(_cardTipTween != null)
            {
                _cardTipTween.Kill();
                _cardTipTween = null;
            }

            //hide cardtip
            if (_cardTipPanel != null && _cardTipPanel.IsVisible)
            {
                _cardTipPanel.Hide();
            }

            if (zoomed)
            {
                //needs to be topmost
                if (_zoomedCard != null)
                {
                    int i = _cardPanels.IndexOf(_zoomedCard);
                    // Returns the previously zoomed card to the sibling slot matching its list
                    // index. The slot is one higher when turn buttons exist, because Initialize
                    // creates them as a child before any card.
                    _zoomedCard.transform.SetSiblingIndex(_turnButtons != null ? i + 1 : i);
                }

                _zoomedCard = panel;
                // Making the zoomed card the last sibling draws it above its neighbours.
                _zoomedCard.transform.SetAsLastSibling();

                //show tips?
                if (_zoomedCard.Card.DisableCount > 0 || _zoomedCard.Card.TipTags.Length > 0)
                {
                    _cardTipTween = DOVirtual.DelayedCall(cardTipDelay, ShowTip);
                }
            } else
            {
                if (_zoomedCard == panel)
                {
                    _zoomedCard = null;
                }

                int i = _cardPanels.IndexOf(panel);
                if (_zoomedCard != null)
                {
                    int p = _cardPanels.IndexOf(_zoomedCard);
                    // While another card is still zoomed as the last sibling, every panel after it
                    // sits one sibling slot lower. For example, with the zoomed card at p = 2, the
                    // panel at i = 4 goes back to slot 3, or 4 with turn buttons.
                    if (i > p)
                        i--;
                }

                panel.transform.SetSiblingIndex(_turnButtons != null ? i + 1 : i);
            }
        }

        private void ShowTip()
        {
            if (_cardTipPanel == null)
            {
                _cardTipPanel = GameObject.Instantiate(cardTipPanelPrefab).GetComponent<CardTipPanel>();
                // Parenting the tip to the canvas root keeps it out of the hand's layout and lets
                // it extend past the panel.
                _cardTipPanel.transform.SetParent(_rt.root, false);
            }

            Vector3[] corners = new Vector3[4];
            RectTransform cardRT = _zoomedCard.transform as RectTransform;
            // GetWorldCorners fills the array bottom-left, top-left, top-right, bottom-right. The
            // tip goes to the right of the top-right corner, and if it would run past the scaled
            // screen width it goes to the left of the top-left corner instead.
            cardRT.GetWorldCorners(corners);

            Vector2 point = UIHelpers.TransformPointToRectTransform(corners[2], _rt);

            RectTransform tipRT = _cardTipPanel.transform as RectTransform;
            Vector2 p = new Vector2(point.x + cardTipSpacing, point.y);

            if (p.x + tipRT.sizeDelta.x >= UIHelpers.ScaledResolution().x)
            {
                point = UIHelpers.TransformPointToRectTransform(corners[1], _rt);
                p.x = point.x - cardTipSpacing - tipRT.sizeDelta.x;
            }

            tipRT.anchoredPosition = p;

            if (_zoomedCard.Card.DisableCount > 0)
            {
                // For a disabled card, a colored "Disabled by" line goes before the tip tags.
                string reason = string.Format( "<color=#a94976>Disabled by {0}</color>\n\n", _zoomedCard.Card.DisableReason);
                _cardTipPanel.Show(_zoomedCard.Card.TipTags, reason);
            }
            else
            {
                _cardTipPanel.Show(_zoomedCard.Card.TipTags, string.Empty);
            }
        }
    }
}
