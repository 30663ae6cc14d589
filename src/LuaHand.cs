/*
 * Exposes a Hand to Lua as userdata with methods that list cards, add cards, and enable or disable
 * a single card. Every method takes the hand userdata first, and CheckArguments checks it. Card
 * positions coming from Lua are 1-based and are converted to 0-based before they reach Hand.
 */
using System.Collections.Generic;

using UnityEngine;

using Language.Lua;

namespace Derelicts {
	public static class LuaHand {
		public static LuaUserdata Create(Hand hand) {
			LuaTable metatable = new LuaTable();
			metatable.Register("GetCards",       LuaHand.GetCards);
			metatable.Register("AddCards",       LuaHand.AddCards);
			metatable.Register("DisableCard",    LuaHand.DisableCard);
			metatable.Register("EnableCard",     LuaHand.EnableCard);

			metatable.SetNameValue("__index", metatable);

			return new LuaUserdata(hand, metatable);
		}

		private static LuaValue GetCards(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaHand", "GetCards", true, args, typeof(Hand)))
				return LuaNil.Nil;

			Hand hand = (args[0].Value as Hand);

			LuaTable cardsTable = new LuaTable();
			cardsTable.AddValue(LuaNil.Nil);
			cardsTable.RemoveAt(1);

			foreach (Card card in hand.Cards) {
				cardsTable.AddValue(LuaWrappers.Card(card));
			}

			return cardsTable;
		}

		private static LuaValue AddCards(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaHand", "AddCards", true, args, typeof(Hand)))
				return LuaNil.Nil;

			Hand hand = (args[0].Value as Hand);

			if (args.Length < 2 || !(args[1] is LuaTable)) {
				Debug.LogError("LuaHand.AddCards: Invalid argument, expected table of Cards");
				return LuaNil.Nil;
			}

			LuaTable cardsTable = args[1] as LuaTable;
			List<Card> cards = new List<Card>();
			// Lua arrays start at 1, so entry i is read at key i + 1, while the index in the error
			// message is 0-based.
			for (int i = 0; i < cardsTable.Length; i++) {
				LuaUserdata userdata = (cardsTable.GetValue(i + 1) as LuaUserdata);
				// Every entry is checked before any card is added, so one bad entry returns nil
				// and leaves the hand unchanged.
				if (userdata == null) {
					Debug.LogError("LuaHand.AddCards: invalid entry at index " + i);
					return LuaNil.Nil;
				}

				Card card = (userdata.Value as Card);
				if (card == null) {
					Debug.LogError("LuaHand.AddCards: invalid entry at index " + i);
					return LuaNil.Nil;
				}

				cards.Add(card);
			}

			// All cards are added first, and then HandChanged fires once for the whole batch with
			// drawing set to true.
			foreach (Card added in cards) {
				hand.AddCard(added);
			}

			Events.HandChanged(hand.Unit, true, cards);

			return LuaNil.Nil;
		}

		private static LuaValue DisableCard(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaHand", "DisableCard", true, args, typeof(Hand)))
				return LuaNil.Nil;

			Hand hand = (args[0].Value as Hand);
			if (args.Length < 2) {
				Debug.LogError("LuaHand.DisableCard: Missing argument");
				return LuaNil.Nil;
			}

			Card c = null;
			// A number is a 1-based position, so DisableCard(hand, 2) disables the card at index
			// 1. The card Hand returns is passed back to Lua; for an invalid argument c stays
			// null.
			if (args[1] is LuaNumber) {
				int cardIndex = (int)((LuaNumber)args[1]).Number;
				c = hand.DisableCard(cardIndex - 1);
				Debug.Log("disabled " + cardIndex + ": " + c);
			} else if (args[1] is LuaUserdata) {
				Card c2 = (args[1] as LuaUserdata).Value as Card;
				if (c2 != null) {
					c = hand.DisableCard(c2);
				} else {
					Debug.LogError("LuaHand.DisableCard: Invalid argument, expected number or Card");
				}
			} else {
				Debug.LogError("LuaHand.DisableCard: Invalid argument, expected number or Card");
			}

			return LuaWrappers.Card(c);
		}

		private static LuaValue EnableCard(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaHand", "EnableCard", true, args, typeof(Hand)))
				return LuaNil.Nil;

			Hand hand = (args[0].Value as Hand);
			if (args.Length < 2) {
				Debug.LogError("LuaHand.EnableCard: Missing argument");
				return LuaNil.Nil;
			}

			// Accepts the same two forms as DisableCard, a 1-based position or a Card, but always
			// returns nil.
			if (args[1] is LuaNumber) {
				int cardIndex = (int)((LuaNumber)args[1]).Number;
				hand.EnableCard(cardIndex - 1, false);
			} else if (args[1] is LuaUserdata) {
				Card c = (args[1] as LuaUserdata).Value as Card;
				if (c != null) {
					hand.EnableCard(c, false);
				} else {
					Debug.LogError("LuaHand.EnableCard: Invalid argument, expected number or Card");
				}
			} else {
				Debug.LogError("LuaHand.EnableCard: Invalid argument, expected number or Card");
			}

			return LuaNil.Nil;
		}
	}
}
