/*
 * Moves card panels into a row of queue slots and sends them back in last-in, first-out order.
 * QueueCard saves each card's position and size before moving it, in a list that runs parallel to
 * the queued cards. Dequeue returns the newest card to its saved rect. Start works out the slot
 * width from the prefab's aspect ratio and this panel's height.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// Displays the cards queued to be played on the battlefield.
    /// </summary>
    public class QueuedCardsPanel : MonoBehaviour
    {
        public GameObject cardPanelPrefab;
        public float spacing;

        private float _cardWidth;

        private List<CardPanel> _queuedCards = new List<CardPanel>();
        private List<Rect> _cardPositions = new List<Rect>();

        private void Start()
        {
            RectTransform cardRT = cardPanelPrefab.transform as RectTransform;
            float ar = cardRT.sizeDelta.x / cardRT.sizeDelta.y;

            RectTransform rt = (RectTransform)transform;
            // For example, a 200x300 prefab and a panel height of 90 give a card width of 60.
            _cardWidth = rt.sizeDelta.y * ar;
        }

        public void QueueCard(CardPanel card)
        {
            //find next free position
            float x = transform.position.x + _queuedCards.Count * (_cardWidth + spacing);

            _queuedCards.Add(card);

            //store original orientation
            var size = card.GetSize();
            _cardPositions.Add(new Rect(card.transform.position.x, card.transform.position.y, size.x, size.y));

            RectTransform rt = (RectTransform)transform;
            card.Move(new Rect(x, transform.position.y, _cardWidth, rt.sizeDelta.y));
        }

        public void Dequeue()
        {
            if (_queuedCards.Count == 0)
            {
                return;
            }

            // Both lists are popped at the same index, so the card and its saved rect stay paired.
            CardPanel panel = _queuedCards[_queuedCards.Count - 1];
            panel.Move(_cardPositions[_queuedCards.Count - 1]);

            _queuedCards.RemoveAt(_queuedCards.Count - 1);
            _cardPositions.RemoveAt(_cardPositions.Count - 1);
        }
    }
}
