/*
 * Lets the player choose up to a set number of cards from an offered array, shown through a
 * HandPanel, and reports the chosen indices to a callback. SelectCards stores the request, sizes
 * this panel around the cards, moves the hand panel's deck position to the turn buttons' corner,
 * then starts a coroutine that deals cards one at a time and enables clicks afterwards. Clicks
 * toggle indices; OK reports true with them, Escape reports false with null, and both unhook,
 * clear and hide the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Derelicts
{
    public class CardSelectorPanel : MonoBehaviour
    {
        public GameObject cardPanelPrefab;
        public HandPanel handPanel;
        public float borderWidth;
        public float spacing;

        const float cardHeight = 240.0f;

        RectTransform _rt;
        Vector2 _cardSize;
        Button _okButton;

        Card[] _cards;
        CardPanel[] _cardPanels;
        /// <summary>
        /// Indices into _cards, not card identities, so the same Card appearing twice can be chosen
        /// twice.
        /// </summary>
        HashSet<int> _selected = new HashSet<int>();
        CardPanel _zoomedCard;
        int _maxCards;
        Action<bool, int[]> _callback;

        private void Awake()
        {
            _rt = transform as RectTransform;
            _okButton = _rt.Find("OkButton").GetComponent<Button>();
            _okButton.onClick.AddListener(OnOkButton);
        }

        public void SelectCards(Card[] cards, int amount, Action<bool, int[]> onComplete)
        {
            _cards = cards;
            _maxCards = amount;
            _callback = onComplete;

            _selected.Clear();

            // Setup the hand panel
            handPanel.Initialize(false);
            handPanel.IsActive = false;
            handPanel.ShowHand(null);

            _cardPanels = new CardPanel[cards.Length];

            // Scales the default card size so its height is cardHeight while keeping its aspect
            // ratio.
            float scale = cardHeight / CardPanel.defaultSize.y;
            _cardSize = new Vector2(CardPanel.defaultSize.x * scale, cardHeight);

            // Width fits every card plus gaps plus both borders: with 3 cards of width w,
            // borderWidth 10 and spacing 5, that is 20 + 3w + 10.
            _rt.sizeDelta = new Vector2(2.0f * borderWidth + cards.Length * _cardSize.x + (cards.Length - 1) * spacing, cardHeight + 2.0f * borderWidth);

            RectTransform turnButtons = CombatUIManager.Instance.TurnOrderPanel.HandPanel.TurnButtons;

            Vector3[] corners = new Vector3[4];
            turnButtons.GetWorldCorners(corners);

            // corners[0] is the bottom-left world corner; the null camera treats the canvas as
            // screen-space overlay.
            Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
            Vector2 localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rt, pos, null, out localPos);
            // Shifts the point from pivot-relative to this rect's bottom-left origin, then by the
            // turn buttons' own pivot offset.
            localPos += new Vector2(_rt.sizeDelta.x * _rt.pivot.x, _rt.sizeDelta.y * _rt.pivot.y);
            localPos += new Vector2(turnButtons.sizeDelta.x * turnButtons.pivot.x, turnButtons.sizeDelta.y * turnButtons.pivot.y);

            handPanel.DeckPosition = localPos;

            StartCoroutine(LayoutCards());
        }

        System.Collections.IEnumerator LayoutCards()
        {
            WaitForSeconds wait = new WaitForSeconds(0.25f);
            for (int i = 0; i < _cards.Length; ++i)
            {
                handPanel.AddCard(_cards[i], false);
                // Relies on the hand panel appending each card, so its index i matches _cards[i].
                _cardPanels[i] = handPanel.CardPanels[i];
                CanvasGroup cg = _cardPanels[i].GetComponent<CanvasGroup>();
                cg.DOFade(1, 0.25f);
                handPanel.LayoutCards(true);

                yield return wait;
            }

            handPanel.IsActive = true;
            // Subscribing only after every card is dealt means clicks during the dealing animation
            // are ignored.
            handPanel.OnCardSelected += OnCardPanelClicked;
        }

        void OnCardPanelClicked(int index)
        {
            // When the limit is reached, clicking an unselected card falls to the else branch and
            // just leaves it unhighlighted.
            if (!_selected.Contains(index) && _selected.Count < _maxCards)
            {
                _selected.Add(index);
                _cardPanels[index].SetHighlight(CardHighlight.Highlight);
            }
            else
            {
                _selected.Remove(index);
                _cardPanels[index].SetHighlight(CardHighlight.None);
            }
        }

        void StopSelection()
        {
            handPanel.OnCardSelected -= OnCardPanelClicked;
            handPanel.Clear();
        }

        void OnOkButton()
        {
            // The order follows the HashSet's enumeration, not necessarily click order or
            // ascending index.
            int[] selected = new int[_selected.Count];
            _selected.CopyTo(selected);

            _callback.SafeInvoke(true, selected);

            StopSelection();

            gameObject.SetActive(false);
        }

        void Update()
        {
            // Abort when escape is hit
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _callback.SafeInvoke(false, null);

                StopSelection();

                gameObject.SetActive(false);
            }
        }
    }
}
