/*
 * Keeps a combat unit's ordered list of cards and raises events as it changes, so listeners can
 * mirror the hand. Disabling and enabling defer to the card's own Disable and Enable and announce
 * only when those return true. Index-based events refer to positions in the list at the moment of
 * the change.
 */
using System;
using System.Collections.Generic;

namespace Derelicts
{
	public class Hand
	{
		private List<Card> _cards;
		
		public CombatUnit Unit { get; set; }

		/// <summary>
		/// The given list is copied, so later changes to the caller's list do not reach the hand;
		/// null gives an empty hand.
		/// </summary>
		public Hand(List<Card> cards = null)
		{
			_cards = new List<Card>();
			if(cards != null)
				_cards.AddRange(cards);
		}

		public int Count => _cards.Count;

		public bool IsEmpty => _cards.Count == 0;

		public event Action<List<Card>> OnNewHand;
		
		public void SetCards(List<Card> cards)
		{
			// The incoming list is copied here too, and OnNewHand receives the hand's own copy.
			_cards = new List<Card>(cards);
			OnNewHand.SafeInvoke(_cards);
		}

		/// <summary>
		/// Returns the live list, not a copy, so changes made through it raise no event.
		/// </summary>
		public List<Card> Cards => _cards;

		public List<Card> DisabledCards
		{
			get
			{
				// A new list is built on each read and keeps hand order.
				List<Card> disabledCards = new List<Card>();
				foreach (var card in _cards)
				{
					if(!card.Enabled)
						disabledCards.Add(card);
				}

				return disabledCards;
			}
		}

		public event Action<Card> OnCardAdded;

		public event Action<int, Card> OnCardDisabled;

		public event Action<int, Card> OnCardEnabled;

		public Card this[int index]
		{
			get { return _cards[index]; }
			set
			{
				_cards[index] = value;
				OnCardChanged.SafeInvoke(index, _cards[index]);
			}
		}

		public void AddCard(Card card)
		{
			_cards.Add(card);
			OnCardAdded.SafeInvoke(card);
		}

		public Card DisableCard(int index)
		{
			Card card = _cards[index];
			// Only when Disable returns true is OnCardDisabled raised and the card returned;
			// otherwise the result is null.
			if (card.Disable(string.Empty))
			{
				OnCardDisabled.SafeInvoke(index, card);
				return card;
			}

			return null;
		}

		public Card DisableCard(Card card)
		{
			int index = _cards.IndexOf(card);
			if (index != -1)
			{
				return DisableCard(index);
			}

			return null;
		}

		public void EnableCard(int index, bool force = false)
		{
			Card card = _cards[index];
			if (force)
			{
				// Forcing resets DisableCount to zero before Enable is asked.
				card.DisableCount = 0;
			}

			if (card.Enable())
			{
				OnCardEnabled.SafeInvoke(index, card);
			}
		}

		public void EnableCard(Card card, bool force = false)
		{
			int index = _cards.IndexOf(card);
			if (index != -1)
			{
				EnableCard(index, force);
			}
		}

		public event Action<int> OnCardDiscarded;

		public void Discard(int index)
		{
			_cards.RemoveAt(index);
			OnCardDiscarded.SafeInvoke(index);
		}

		public List<Card> Discard(List<int> indexes)
		{
			var newCards = new List<Card>();
			var discardedCards = new List<Card>();
			// Each discard event carries the removed card's position after earlier removals. For
			// hand A,B,C,D with indexes 1 and 2, both events carry 1, so a listener removing index
			// 1 twice ends with A,D.
			for (int i = 0; i < _cards.Count; i++)
			{
				if (indexes.Contains(i))
				{
					discardedCards.Add(_cards[i]);
					OnCardDiscarded.SafeInvoke(newCards.Count);
				}
				else
				{
					newCards.Add(_cards[i]);
				}
			}

			_cards = newCards;
			
			return discardedCards;
		}

		public List<Card> Discard(List<Card> cards)
		{
			var newCards = new List<Card>();
			var discardedCards = new List<Card>();
			for (int i = 0; i < _cards.Count; i++)
			{
				// Matching uses Contains, so every card in the hand equal to a listed card is
				// discarded, including repeats.
				if (cards.Contains(_cards[i]))
				{
					discardedCards.Add(_cards[i]);
					OnCardDiscarded.SafeInvoke(newCards.Count);
				}
				else
				{
					newCards.Add(_cards[i]);
				}
			}

			_cards = newCards;
			
			return discardedCards;
		}

		public event Action<int, Card> OnCardChanged;
	}
}
