/*
 * Keeps a draw pile and a discard pile of cards. Draws come from the front of the draw pile, and
 * when it runs dry the discards are merged back in and shuffled. Cards passed to AddToDiscardPile
 * are reset and re-enabled before they can return through Shuffle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class Deck
    {
        public Deck()
        {
            _cards = new List<Card>();
            _discardPile = new List<Card>();
        }

        public Deck(List<Card> initialCards)
        {
            // Copies the given list, so later changes to the caller's list leave the deck
            // untouched.
            _cards = new List<Card>(initialCards);
            _discardPile = new List<Card>();
        }

        private List<Card> _cards;
        public List<Card> Cards => _cards;
        private List<Card> _discardPile;

        public int Count => (_cards == null) ? 0 : _cards.Count;
        public int DiscardCount => (_discardPile == null) ? 0 : _discardPile.Count;
        public bool IsEmpty => Count == 0;

        public void AddCard(Card card)
        {
            _cards.Add(card);
        }

        public Card DrawCard()
        {
            // Returns null only when both piles are empty; an empty draw pile alone triggers a
            // reshuffle of the discards.
            if (_cards.Count == 0 && _discardPile.Count == 0)
            {
                return null;
            }
            if (_cards.Count == 0)
            {
                Shuffle();
            }
            Card card = _cards[0];
            _cards.RemoveAt(0);
            return card;
        }

        public Card DrawCard(int index)
        {
            // An index equal to or past Count returns null; the discard pile is never used here.
            if (_cards.Count <= index)
            {
                return null;
            }
            Card card = _cards[index];
            _cards.RemoveAt(index);
            return card;
        }

        public Card[] PeekCards(int amount)
        {
            if (_cards.Count == 0)
            {
                return null;
            }
            // Clamps to what is available: asking for 5 with 3 cards returns 3 cards, without
            // removing them.
            if (amount > _cards.Count)
            {
                amount = _cards.Count;
            }
            Card[] output = new Card[amount];
            for (int i = 0; i < amount; i++)
            {
                output[i] = _cards[i];
            }
            return output;
        }


        public void AddToDiscardPile(Card card)
        {
            _discardPile.Add(card);
            card.DisableCount = 0;
            card.Enable();
        }

        public void Shuffle()
        {
            _cards.AddRange(_discardPile);
            _discardPile.Clear();
            for (int i = 0; i < _cards.Count; i++)
            {
                Card current = _cards[i];
                // The integer Random.Range excludes its upper bound, so position i swaps with a
                // random slot from i to the last one, which gives a Fisher–Yates shuffle.
                int next = Random.Range(i, _cards.Count);
                _cards[i] = _cards[next];
                _cards[next] = current;
            }
        }
    }
}
