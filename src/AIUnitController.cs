/*
 * Runs the turn of a computer-controlled combat unit. StartTurn ends the turn at once for
 * knockdown, stun or disabled actions, and otherwise may draw one card. A feared or confused unit
 * then plays one random card after a 0.5 s delay. Any other unit enables a Panda behaviour tree
 * compiled from the unit's AIScript. The tree's [Task] methods put chosen targets in _autoTargets,
 * which GetCardTargets returns, and start card plays through the action delegate. CardFinished and
 * CardAnimationFinished set _cardStatus, which the running PlayCard tasks poll, and EndTurn calls
 * the end-turn delegate and stops the tree.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Panda;
using System.Linq;
using Random = UnityEngine.Random;

namespace Derelicts
{
	public class AIUnitController : MonoBehaviour, IUnitController
	{
		/// <summary>
		/// Result of the card play that is in flight. PlayCard and PlayCardTagged reset it to None,
		/// CardFinished(false) sets Fail, and CardAnimationFinished sets Success, so a successful
		/// play counts as done only after its animation.
		/// </summary>
		private enum CardStatus
		{
			None,
			Success,
			Fail
		}

		public bool pauseOnStart;

		private CombatUnit _unit;
		private UnitActionDelegate _actionDelegate;
		private EndUnitTurnDelegate _endTurnDelegate;
		private UnitView _unitView;
		private HandPanel _handPanel;
		/// <summary>
		/// Both counters are reset in StartTurn, so the DrawCard task allows one draw per turn and
		/// CanPlayCard allows one successful play per turn.
		/// </summary>
		private int _numCardsPlayed;
		private int _numCardsDrawn;
		private PandaBehaviour _panda;
		private CardStatus _cardStatus;
		/// <summary>
		/// Targets chosen by the Select/Find tasks and handed out by GetCardTargets. The TargetHas*
		/// and TargetIs* tasks read element 0, so the tree must fill the list first.
		/// </summary>
		private List<CombatUnit> _autoTargets = new List<CombatUnit>();
		/// <summary>
		/// Counts tree ticks that ended in Succeeded during this turn. Watchdog reads it.
		/// </summary>
		private int _loopSafeguard;

		/// <summary>
		/// The tree is compiled here but stays disabled until StartTurn enables it. The script and
		/// source info are assigned before Apply and Compile because those calls build from them.
		/// </summary>
		public void Initialize(CombatUnit unit, UnitActionDelegate actionDelegate, EndUnitTurnDelegate endTurnDelegate)
		{
			_unit = unit;
			_actionDelegate = actionDelegate;
			_endTurnDelegate = endTurnDelegate;

			Events.OnUnitKilled += OnUnitKilled;

			_panda = gameObject.AddComponent<PandaBehaviour>();
			_panda.scripts = new[] { unit.AIScript };
			_panda.sourceInfos = new[] { new BehaviourTree.InspectorGuiData() };
			_panda.Apply();
			_panda.Compile();
			_panda.enabled = false;
		}

		/// <summary>
		/// Removes the handler that Initialize added, so the unit-killed event stops calling into a
		/// destroyed controller.
		/// </summary>
		private void OnDestroy()
		{
			Events.OnUnitKilled -= OnUnitKilled;
		}

		/// <summary>
		/// Links the view both ways (unit to view), then initializes the view with the unit.
		/// </summary>
		public void SetUnitView(UnitView unitView)
		{
			_unitView = unitView;
			_unit.View = _unitView;
			_unitView.Initialize(_unit);
		}

		public void SetHandPanel(HandPanel handPanel)
		{
			_handPanel = handPanel;
		}

		public void StartTurn()
		{
			Debug.Log("AI: StartTurn: " + _unit.Name);
			// Knockdown and stun both end the turn before any draw. Only stun shows a popup.
			if (_unit.Stats[StatType.Knockdown] > 0.0f || _unit.Stats[StatType.Stun] > 0.0f)
			{
				if (_unit.Stats[StatType.Stun] > 0.0f)
				{
					_unit.View.ShowTextPopup("Stun", Color.white);
				}
				EndTurn();
				return;
			}
			if (_unit.Stats[StatType.DisableActions] > 0.0f)
			{
				EndTurn();
				return;
			}

			// The counters are reset before the automatic draw. That draw goes through
			// _unit.DrawCard directly and not through the DrawCard task, so the tree can still
			// draw one more card.
			_numCardsPlayed = 0;
			_numCardsDrawn = 0;
			_autoTargets.Clear();

			// Any nonzero Overload, positive or negative, turns off the automatic draw.
			bool autodraw = _unit.Stats[StatType.Overload] == 0.0f;

			if (autodraw)
			{
				// A player-team unit draws only while GameManager.State.Energy is above zero.
				// Units on other teams always draw.
				if (GameManager.State.Energy > 0 || _unit.Team != CombatTeam.Player)   // player doesn't get free draws
				{
					_unit.DrawCard(false);
				}
			}

			// Fear is checked before confusion, so a unit with both acts as feared. Neither branch
			// enables the tree, so CardAnimationFinished ends the turn after the one forced play,
			// and the handlers end it directly when they play nothing.
			if (_unit.Stats[StatType.Fear] > 0)
			{
				_unit.View.ShowTextPopup("Fear", Color.white);
				DOVirtual.DelayedCall(0.5f, HandleFear);
			}
			else if (_unit.Stats[StatType.Confusion] > 0)
			{
				_unit.View.ShowTextPopup("Confused", Color.white);
				DOVirtual.DelayedCall(0.5f, HandleConfusion);
			}
			else
			{
				// The Watchdog subscription made here is removed in EndTurn, so there is one
				// subscription per turn. Reset makes the tree start again from its root.
				_loopSafeguard = 0;
				_panda.OnTicked += Watchdog;
				_panda.enabled = true;
				_panda.Reset();
			}
		}

		public void Activate()
		{
			_unit.View.SetActive(true);
		}

		public void Deactivate()
		{
			_handPanel.IsActive = false;
			_unit.View.SetActive(false);
		}

		/// <summary>
		/// Runs on every tree tick. A script that keeps succeeding without reaching EndTurn is cut
		/// off on its 51st succeeded tick.
		/// </summary>
		private void Watchdog()
		{
			if (_panda.status == Status.Succeeded)
			{
				++_loopSafeguard;
			}

			if (_loopSafeguard > 50)
			{
				Debug.LogError(string.Format("{0} ({1}) is in an infinite loop!", _unit.AIScript.name, _unit.View.gameObject.name));
				EndTurn();
			}
		}

		public void CardQueued(PlayCardAction action, CardType nextCardType)
		{
		}

		/// <summary>
		/// On success the card is only counted here. _cardStatus waits for CardAnimationFinished.
		/// On failure, Fail is set at once, so a polling PlayCard task fails on its next tick.
		/// </summary>
		public void CardFinished(bool success, PlayCardAction action)
		{
			Debug.Log("AI: CardFinished " + success);
			if (success)
			{
				++_numCardsPlayed;

				// Recycle click is determined at random by the unit
				Equipment equipment = action.card.Source as Equipment;
				// Only cards whose source is Equipment can be recycled. With RecycleChance 25,
				// Random.Range(0, 100) falls below 25 about a quarter of the time.
				if (equipment != null && Random.Range(0.0f, 100.0f) < _unit.Stats[StatType.RecycleChance])
				{
					action.recycle = true;
				}
			}
			else
			{
				_cardStatus = CardStatus.Fail;
			}
		}

		/// <summary>
		/// A recycled card is not discarded and so stays with the unit. Any other card goes to the
		/// discard.
		/// </summary>
		public void CardAnimationFinished(PlayCardAction action)
		{
			Debug.Log("AI: CardAnimationFinished: " + action.card.Name);
			if (action.recycle)
			{
				_unit.View.ShowTextPopup("RECYCLE", new Color(0.0f, 0.75f, 0.0f));
			}
			else
			{
				_unit.Discard(action.card);
			}
			_cardStatus = CardStatus.Success;

			// The tree is disabled on the fear and confusion paths, so their single play ends the
			// turn here.
			if (!_panda.enabled)
			{
				EndTurn();
			}
		}

		/// <summary>
		/// Returns the field itself, so a later Clear or Add by a select task changes the list the
		/// caller holds. HandleFear and HandleConfusion assign a new list instead.
		/// </summary>
		public List<CombatUnit> GetCardTargets()
		{
			return _autoTargets;
		}

		/// <summary>
		/// Half the time the feared unit does nothing. Otherwise it plays a random enabled attack
		/// card, with targets picked by the unit.
		/// </summary>
		private void HandleFear()
		{
			if (Random.value < 0.5f)
			{
				EndTurn();
				return;
			}

			List<Card> attacks = _unit.Hand.Cards.FindAll(c => c.IsAttack && c.Enabled);

			if (attacks.Count == 0)
			{
				EndTurn();
				return;
			}

			// Select a random attack to fear
			Card card = attacks[Random.Range(0, attacks.Count)];
			// PlayCardAction needs the card's position in the hand as well as the card.
			int cardIndex = _unit.Hand.Cards.IndexOf(card);
			_autoTargets = _unit.PickRandomTargets(card, true);

			_actionDelegate.Invoke(_unit, new PlayCardAction { unit = _unit, cardIndex = cardIndex, card = card });
		}

		/// <summary>
		/// The turn is skipped 10% of the time. Otherwise any enabled card is played, with random
		/// targets picked by the unit.
		/// </summary>
		private void HandleConfusion()
		{
			if (Random.value < 0.1f)
			{
				EndTurn();
				return;
			}

			List<Card> cards = _unit.Hand.Cards.FindAll(c => c.Enabled);

			if (cards.Count == 0)
			{
				EndTurn();
				return;
			}

			// Select a any card
			Card card = cards[Random.Range(0, cards.Count)];
			int cardIndex = _unit.Hand.Cards.IndexOf(card);
			_autoTargets = _unit.PickRandomTargets(card, false);

			_actionDelegate.Invoke(_unit, new PlayCardAction { unit = _unit, cardIndex = cardIndex, card = card });
		}

		/// <summary>
		/// The event fires for every unit, so only this unit's death is handled. The turn is ended
		/// only when this unit is the one acting, so another unit's turn is not cut short.
		/// </summary>
		private void OnUnitKilled(CombatUnit unit)
		{
			if (unit == _unit)
			{
				_unit.CanPlayThisTurn = false;
				_unit.View.Hide(true);
				if (CombatManager.Instance.GetCurrentUnit() == _unit)
				{
					EndTurn();
				}
			}
		}

		/// <summary>
		/// Fails once a card has been drawn through this task this turn. The automatic draw in
		/// StartTurn does not count.
		/// </summary>
		[Task]
		private bool DrawCard()
		{
			Debug.Log("AI: DrawCard");

			if (_numCardsDrawn > 0)
			{
				return false;
			}

			_unit.DrawCard(false);
			++_numCardsDrawn;

			return true;
		}

		/// <summary>
		/// False after one successful play this turn. The hand count includes disabled cards.
		/// </summary>
		[Task]
		private bool CanPlayCard()
		{
			Debug.Log("AI: CanPlayCard");

			if (_numCardsPlayed > 0)
			{
				return false;
			}

			return _unit.Hand.Cards.Count > 0;
		}

		[Task]
		private bool SummonedLessThan(int num)
		{
			return _unit.SummonedUnits.Count < num;
		}

		/// <summary>
		/// The argument is a fraction of MaxShields. With s = 0.5 and MaxShields 40, this is true
		/// while Shields is below 20.
		/// </summary>
		[Task]
		private bool ShieldsLessThan(float s)
		{
			return _unit.Stats[StatType.Shields] < _unit.Stats[StatType.MaxShields] * s;
		}

		/// <summary>
		/// Same test as ShieldsLessThan, applied to the first selected target.
		/// </summary>
		[Task]
		private bool TargetHasShieldsLessThan(float s)
		{
			return _autoTargets[0].Stats[StatType.Shields] < _autoTargets[0].Stats[StatType.MaxShields] * s;
		}

		[Task]
		private bool ShieldsMoreThan(float s)
		{
			return _unit.Stats[StatType.Shields] > _unit.Stats[StatType.MaxShields] * s;
		}

		/// <summary>
		/// Same fraction rule as the shield checks. With h = 0.3 and MaxHealth 100, this is true
		/// below 30 health.
		/// </summary>
		[Task]
		private bool HealthLessThan(float h)
		{
			Debug.Log("AI: HealthLessThan: " + _unit.Stats[StatType.Health] + " " + (_unit.Stats[StatType.MaxHealth] * h));
			return _unit.Stats[StatType.Health] < _unit.Stats[StatType.MaxHealth] * h;
		}

		[Task]
		private bool CurrentlyInvisible()
		{
			return _unit.Stats[StatType.Invisibility] > 0.0f;
		}


		/// <summary>
		/// Panda calls this task on every tick while it runs. The card is looked up and played only
		/// on the starting tick. After that the task stays Running while _cardStatus is None and
		/// ends when a callback sets Success or Fail.
		/// </summary>
		[Task]
		private void PlayCard(string cardName)
		{
			if (Task.current.isStarting)
			{
				Debug.Log("AI: PlayCard: " + cardName);
				// Cleared so that the previous play's result does not end this task at once.
				_cardStatus = CardStatus.None;

				// Find the card in our hand
				int cardIndex = -1;
				for (int i = 0; i < _unit.Hand.Cards.Count; ++i)
				{
					Card card = _unit.Hand.Cards[i];
					// Takes the first enabled card whose name matches, ignoring case, so with
					// duplicate cards the earliest in the hand is played.
					if (string.Equals(card.Name, cardName, System.StringComparison.OrdinalIgnoreCase) && card.Enabled)
					{
						cardIndex = i;
						break;
					}
				}

				// With no matching enabled card the task fails on its first tick and no action is
				// sent.
				if (cardIndex != -1)
				{
					_actionDelegate.Invoke(_unit, new PlayCardAction { unit = _unit, cardIndex = cardIndex, card = _unit.Hand.Cards[cardIndex] });
				}
				else
				{
					Task.current.Fail();
				}
			}

			if (_cardStatus == CardStatus.Success)
			{
				Debug.Log("AI: PlayCard success: " + cardName);
				Task.current.Succeed();
			}
			else if (_cardStatus == CardStatus.Fail)
			{
				Debug.Log("AI: PlayCard fail: " + cardName);
				Task.current.Fail();
			}
		}

		/// <summary>
		/// Tags are split on commas, semicolons and spaces, with empty entries dropped. "+x" is
		/// required, "-x" is excluded, and a bare tag is optional. For "+attack -aoe fire",
		/// required is [attack], excluded is [aoe] and optional is [fire].
		/// </summary>
		[Task]
		private void PlayCardTagged(string tagString)
		{
			if (Task.current.isStarting)
			{
				Debug.Log("AI: PlayCardTagged: " + tagString);
				_cardStatus = CardStatus.None;

				// Find all cards that match these tags
				List<string> requiredTags = new List<string>();
				List<string> excludedTags = new List<string>();
				List<string> optionalTags = new List<string>();
				string[] tags = tagString.Split(new char[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (string tag in tags)
				{
					if (tag.StartsWith("+"))
					{
						requiredTags.Add(tag.Substring(1));
					}
					else if (tag.StartsWith("-"))
					{
						excludedTags.Add(tag.Substring(1));
					}
					else
					{
						optionalTags.Add(tag);
					}
				}

				// A card qualifies when it is enabled, carries every required tag and no excluded
				// tag. When no required tag is given, it must also match at least one optional
				// tag.
				List<Card> selected = new List<Card>();
				foreach (Card card in _unit.Hand.Cards)
				{
					bool isCardMatch = true;

					if (!card.Enabled)
					{
						isCardMatch = false;
					}
					else if (MatchCardProperties(card, requiredTags) < requiredTags.Count)
					{
						isCardMatch = false;
					}
					else if (MatchCardProperties(card, excludedTags) > 0)
					{
						isCardMatch = false;
					}
					else if (requiredTags.Count == 0 && MatchCardProperties(card, optionalTags) == 0)
					{
						isCardMatch = false;
					}

					if (isCardMatch)
					{
						selected.Add(card);
					}
				}

				// from the selected top-tier cards, pick randomly
				var groups = from card in selected
							 group card by MatchCardProperties(card, optionalTags) into matchGroup
							 orderby matchGroup.Key descending
							 select matchGroup;

				// The selected cards are grouped by how many optional tags they match, highest
				// first, and one card is picked at random from the top group. If A and B match 2
				// and C matches 1, A or B is played. With no optional tags, every selected card
				// falls in group 0.
				if (groups.Any())
				{
					Card card = groups.First().ElementAt<Card>(Random.Range(0, groups.First().Count<Card>()));
					int cardIndex = _unit.Hand.Cards.IndexOf(card);

					Debug.Log("picked: " + card.Name);

					_actionDelegate.Invoke(_unit, new PlayCardAction { unit = _unit, cardIndex = cardIndex, card = card });
				}
				else
				{
					Task.current.Fail();
				}
			}

			if (_cardStatus == CardStatus.Success)
			{
				Task.current.Succeed();
			}
			else if (_cardStatus == CardStatus.Fail)
			{
				Task.current.Fail();
			}
		}

		/// <summary>
		/// Counts how many tags in the list appear among the card's properties, ignoring case. The
		/// inner break counts each tag at most once. For tags [fire, aoe] and properties [Fire,
		/// fire, melee] the result is 1, and an empty tag list gives 0.
		/// </summary>
		private int MatchCardProperties(Card card, List<string> tags)
		{
			int count = 0;
			foreach (string tag in tags)
			{
				foreach (string prop in card.Properties)
				{
					if (prop.Equals(tag, System.StringComparison.OrdinalIgnoreCase))
					{
						++count;
						break;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// True when any stat modifier or effect on this unit came from a card with this name,
		/// ignoring case.
		/// </summary>
		[Task]
		private bool IsCardInUse(string cardName)
		{
			for (int i = 0; i < _unit.Stats.modifiers.Count; ++i)
			{
				if (string.Equals(cardName, _unit.Stats.modifiers[i].CardName, System.StringComparison.OrdinalIgnoreCase))
				{
					Debug.Log("IsCardInUse >  Modifier: " + cardName + " **");
					return true;
				}
			}

			for (int i = 0; i < _unit.Effects.Count; ++i)
			{
				if (string.Equals(cardName, _unit.Effects[i].CardName, System.StringComparison.OrdinalIgnoreCase))
				{
					Debug.Log("IsCardInUse > effected: " + cardName);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same tag grammar and match rules as PlayCardTagged, but searches every combat
		/// unit's deck and hand. It is true when this unit carries a modifier or effect named after
		/// any matching card. Cards in no deck or hand are never considered.
		/// </summary>
		[Task]
		private bool IsCardTaggedInUse(string cardTag)
		{
			List<string> requiredTags = new List<string>();
			List<string> excludedTags = new List<string>();
			List<string> optionalTags = new List<string>();

			string[] tags = cardTag.Split(new char[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string tag in tags)
			{
				if (tag.StartsWith("+"))
				{
					requiredTags.Add(tag.Substring(1));
				}
				else if (tag.StartsWith("-"))
				{
					excludedTags.Add(tag.Substring(1));
				}
				else
				{
					optionalTags.Add(tag);
				}
			}

			List<CombatUnit> everybody = CombatManager.Instance.Units.ToList<CombatUnit>();
			Debug.Log("IsCardTaggedInUse >  everybody.Count: " + everybody.Count + " **");

			List<Card> allTheCards = new List<Card>();

			foreach (CombatUnit unit in everybody)
			{
				List<Card> drawPile = unit.Deck.Cards;
				List<Card> hand = unit.Hand.Cards;

				foreach (Card card in drawPile)
				{
					allTheCards.Add(card);
				}

				foreach (Card card in hand)
				{
					allTheCards.Add(card);
				}
			}

			Debug.Log("IsCardTaggedInUse > allTheCards.Count: " + allTheCards.Count + " **");

			List<Card> selected = new List<Card>();
			foreach (Card card in allTheCards)
			{
				bool isCardMatch = true;

				if (!card.Enabled)
				{
					isCardMatch = false;
				}
				else if (MatchCardProperties(card, requiredTags) < requiredTags.Count)
				{
					isCardMatch = false;
				}
				else if (MatchCardProperties(card, excludedTags) > 0)
				{
					isCardMatch = false;
				}
				else if (requiredTags.Count == 0 && MatchCardProperties(card, optionalTags) == 0)
				{
					isCardMatch = false;
				}

				if (isCardMatch)
				{
					selected.Add(card);
				}
			}
			Debug.Log("IsCardTaggedInUse >  cards.Count: " + selected.Count + " **");

			// Modifiers are checked before effects. This changes only which log line appears, not
			// the result.
			for (int i = 0; i < _unit.Stats.modifiers.Count; ++i)
			{
				foreach (Card card in selected)
				{
					if (string.Equals(card.Name, _unit.Stats.modifiers[i].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						Debug.Log("IsCardTaggedInUse >  Modifier: " + _unit.Stats.modifiers[i].CardName + " **");
						return true;
					}
				}
			}

			for (int i = 0; i < _unit.Effects.Count; ++i)
			{
				foreach (Card card in selected)
				{
					if (string.Equals(card.Name, _unit.Effects[i].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						Debug.Log("IsCardTaggedInUse > effected: " + _unit.Effects[i].CardName);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same check as IsCardInUse, on the first selected target.
		/// </summary>
		[Task]
		private bool TargetHasCardUsed(string cardName)
		{
			for (int i = 0; i < _autoTargets[0].Stats.modifiers.Count; ++i)
			{
				if (string.Equals(cardName, _autoTargets[0].Stats.modifiers[i].CardName, System.StringComparison.OrdinalIgnoreCase))
				{
					Debug.Log("TargetHasCardUsed > Modifier: " + cardName + " *");
					return true;
				}
			}

			for (int i = 0; i < _autoTargets[0].Effects.Count; ++i)
			{
				if (string.Equals(cardName, _autoTargets[0].Effects[i].CardName, System.StringComparison.OrdinalIgnoreCase))
				{
					Debug.Log("TargetHasCardUsed > effected: " + cardName);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The list is cleared first, so a false result leaves no target. The first friend in Units
		/// order whose effects or modifiers came from the card becomes the target, and this unit
		/// can be that friend.
		/// </summary>
		[Task]
		private bool FindFriendHasCardUsed(string cardName)
		{
			Debug.Log("AI: FindFriendHasCardUsed");

			List<CombatUnit> friends = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team == _unit.Team).ToList();

			_autoTargets.Clear();
			for (int i = 0; i < friends.Count; ++i)
			{
				for (int j = 0; j < friends[i].Effects.Count; ++j)
				{
					if (string.Equals(cardName, friends[i].Effects[j].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						_autoTargets.Add(friends[i]);
						Debug.Log("selected: " + _autoTargets[0].Name);
						return true;
					}
				}

				for (int j = 0; j < friends[i].Stats.modifiers.Count; ++j)
				{
					if (string.Equals(cardName, friends[i].Stats.modifiers[j].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						_autoTargets.Add(friends[i]);
						Debug.Log("selected: " + _autoTargets[0].Name);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only visible enemies count, and any enemies with Taunt replace the whole set. When no
		/// candidate is left, this returns before the clear, so earlier targets stay in the list.
		/// </summary>
		[Task]
		private bool FindEnemyHasCardUsed(string cardName)
		{
			Debug.Log("AI: FindEnemyHasCardUsed");

			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if(taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			_autoTargets.Clear();

			for (int i = 0; i < foes.Count; ++i)
			{
				for (int j = 0; j < foes[i].Effects.Count; ++j)
				{
					if (string.Equals(cardName, foes[i].Effects[j].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						_autoTargets.Add(foes[i]);
						Debug.Log("selected: " + _autoTargets[0].Name);
						return true;
					}
				}

				for (int j = 0; j < foes[i].Stats.modifiers.Count; ++j)
				{
					if (string.Equals(cardName, foes[i].Stats.modifiers[j].CardName, System.StringComparison.OrdinalIgnoreCase))
					{
						_autoTargets.Add(foes[i]);
						Debug.Log("selected: " + _autoTargets[0].Name);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Includes this unit when it has MaxShields. The scan starts at index 0 and keeps the
		/// earlier unit on ties. For [self 5, A 10, B 3], B is chosen. For [self 2, A 10], self
		/// stays chosen.
		/// </summary>
		[Task]
		private bool SelectFriendlyLeastShields()
		{
			Debug.Log("AI: SelectFriendlyLeastShields");

			List<CombatUnit> theFriends = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team == _unit.Team && u.Stats[StatType.MaxShields] > 0).ToList();
			Debug.Log("AI: SelectFriendlyLeastShields > Friends: " + theFriends.Count);

			if (theFriends.Count < 1)
			{
				return false;
			}

			// Select the least shields friend
			int target = 0;
			for (int i = 0; i < theFriends.Count; i++)
			{
				if (theFriends[i] != _unit && theFriends[i].Stats[StatType.Shields] < theFriends[target].Stats[StatType.Shields])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(theFriends[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Same scan as SelectFriendlyLeastShields, over all friends and comparing Initiative.
		/// </summary>
		[Task]
		private bool SelectFriendlyLeastInitiative()
		{
			Debug.Log("AI: SelectFriendlyLeastShields");

			List<CombatUnit> theFriends = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team == _unit.Team).ToList();
			Debug.Log("AI: SelectFriendlyLeastInitiative > Friends: " + theFriends.Count);

			if (theFriends.Count < 1)
			{
				return false;
			}

			// Select the least initiative friend
			int target = 0;
			for (int i = 0; i < theFriends.Count; i++)
			{
				if (theFriends[i] != _unit && theFriends[i].Stats[StatType.Initiative] < theFriends[target].Stats[StatType.Initiative])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(theFriends[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// This unit is a possible pick.
		/// </summary>
		[Task]
		private bool SelectRandomFriendly()
		{
			Debug.Log("AI: Select Random Friendly");

			// Select a random friend
			List<CombatUnit> friends = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team == _unit.Team).ToList();

			if (friends.Count == 0)
			{
				return false;
			}

			_autoTargets.Clear();
			_autoTargets.Add(friends[Random.Range(0, friends.Count)]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Fails when this unit has no teammate.
		/// </summary>
		[Task]
		private bool SelectRandomFriendlyNotMe()
		{
			Debug.Log("AI: Select Random Friendly Not Me ");

			// Select a random friend
			List<CombatUnit> theFriends = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team == _unit.Team).ToList();

			if (theFriends.Count < 1)
			{
				return false;
			}

			// filter out self
			List<CombatUnit> justTheFriends = theFriends.Where<CombatUnit>(u => u != _unit).ToList();

			if (justTheFriends.Count == 0)
			{
				return false;
			}

			int target = Random.Range(0, justTheFriends.Count);

			_autoTargets.Clear();
			_autoTargets.Add(justTheFriends[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Enemies with any nonzero Invisibility are excluded. If any remaining enemy has Taunt,
		/// the pick is made among taunters only.
		/// </summary>
		[Task]
		private bool SelectRandomTarget()
		{
			Debug.Log("AI: SelectRandomTarget");

			List<CombatUnit> enemies = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = enemies.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();
			if (taunters.Count > 0)
			{
				enemies = taunters;
			}


			// Select a random enemy
			if (enemies.Count == 0)
			{
				return false;
			}

			_autoTargets.Clear();
			_autoTargets.Add(enemies[Random.Range(0, enemies.Count)]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Uses the same visibility and taunt filter as SelectRandomTarget, then takes the lowest
		/// Shields, first on ties. For shields [8, 3, 3], index 1 is chosen.
		/// </summary>
		[Task]
		private bool SelectTargetLeastShields()
		{
			Debug.Log("AI: SelectTargetLeastShields");

			// select an enemy that has the least shield
			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if (taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			Debug.Log("AI: SelectTargetLeastShields > targets: " + foes.Count);

			if (foes.Count < 1)
			{
				return false;
			}

			int target = 0;
			for (int i = 0; i < foes.Count; i++)
			{
				if (foes[i] != _unit && foes[i].Stats[StatType.Shields] < foes[target].Stats[StatType.Shields])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(foes[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Same filter as SelectTargetLeastShields. Takes the highest Shields, keeping the first on
		/// ties.
		/// </summary>
		[Task]
		private bool SelectTargetMostShields()
		{
			Debug.Log("AI: SelectTargetMostShields");

			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if (taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			Debug.Log("AI: SelectTargetMostShields > targets: " + foes.Count);

			if (foes.Count < 1)
			{
				return false;
			}

			int target = 0;
			for (int i = 0; i < foes.Count; i++)
			{
				if (foes[i] != _unit && foes[i].Stats[StatType.Shields] > foes[target].Stats[StatType.Shields])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(foes[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Same filter. Takes the lowest Health, keeping the first on ties.
		/// </summary>
		[Task]
		private bool SelectTargetLeastHealth()
		{
			Debug.Log("AI: SelectTargetLeastHealth");

			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if (taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			Debug.Log("AI: SelectTargetLeastHealth > targets: " + foes.Count);

			if (foes.Count < 1)
			{
				return false;
			}

			int target = 0;
			for (int i = 0; i < foes.Count; i++)
			{
				if (foes[i] != _unit && foes[i].Stats[StatType.Health] < foes[target].Stats[StatType.Health])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(foes[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Same filter. Takes the highest Health, keeping the first on ties.
		/// </summary>
		[Task]
		private bool SelectTargetMostHealth()
		{
			Debug.Log("AI: SelectTargetMostHealth");

			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if (taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			Debug.Log("AI: SelectTargetMostHealth > targets: " + foes.Count);

			if (foes.Count < 1)
			{
				return false;
			}

			int target = 0;
			for (int i = 0; i < foes.Count; i++)
			{
				if (foes[i] != _unit && foes[i].Stats[StatType.Health] > foes[target].Stats[StatType.Health])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(foes[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		/// <summary>
		/// Picks the enemy with the lowest Stun value, not necessarily an unstunned one. For Stun
		/// [2, 0, 1], index 1 is chosen. It returns true even when every candidate is stunned.
		/// </summary>
		[Task]
		private bool SelectTargetWithoutStun()
		{
			Debug.Log("AI: SelectTargetWithoutStun");

			List<CombatUnit> foes = CombatManager.Instance.Units.Where<CombatUnit>(u => u.Team != _unit.Team && u.Stats[StatType.Invisibility] == 0.0f).ToList();

			// consider taunt- maybe check for taunting
			List<CombatUnit> taunters = foes.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToList();

			if (taunters.Count > 0)
			{
				foes = taunters;
			}

			if (foes.Count == 0)
			{
				return false;
			}

			Debug.Log("AI: SelectTargetWithoutStun > targets: " + foes.Count);

			if (foes.Count < 1)
			{
				return false;
			}

			int target = 0;
			for (int i = 0; i < foes.Count; i++)
			{
				if (foes[i] != _unit && foes[i].Stats[StatType.Stun] < foes[target].Stats[StatType.Stun])
				{
					target = i;
				}
			}

			_autoTargets.Clear();
			_autoTargets.Add(foes[target]);
			Debug.Log("selected: " + _autoTargets[0].Name);

			return true;
		}

		[Task]
		private bool TargetHasShields()
		{
			return _autoTargets[0].Stats[StatType.Shields] > 0.0f;
		}

		[Task]
		private bool TargetIsStunned()
		{
			return _autoTargets[0].Stats[StatType.Stun] > 0.0f;
		}

		/// <summary>
		/// Candidates come from column 3 when this unit is on the player team, otherwise from
		/// column 0. They are filtered for visibility and taunt, and one is picked at random. A
		/// numTargets of 3 or more then adds all its neighbours. Any smaller value adds one random
		/// neighbour when there is one, so numTargets 1 can still give two targets. Neighbours skip
		/// the visibility and taunt filters.
		/// </summary>
		[Task]
		private bool SelectRandomArea(int numTargets)
		{
			CombatUnit[] units = CombatManager.Instance.Battlefield.GetUnitsInColumn(_unit.Team == CombatTeam.Player ? 3 : 0).Where(u => u.Stats[StatType.Invisibility] == 0.0f).ToArray();

			if (units.Length == 0)
			{
				return false;
			}

			// consider taunt- maybe check for taunting
			CombatUnit[] taunters = units.Where<CombatUnit>(e => e.Stats.GetValue(StatType.Taunt) > 0.0f).ToArray();

			if (taunters.Length > 0)
			{
				units = taunters;
			}

			_autoTargets.Clear();
			CombatUnit target = units[Random.Range(0, units.Length)];
			_autoTargets.Add(target);

			CombatUnit[] adjacents = CombatManager.Instance.Battlefield.GetAdjacentUnits(target, 0);
			if (numTargets >= 3)
			{
				_autoTargets.AddRange(adjacents);
			}
			else if (adjacents.Length > 0)
			{
				_autoTargets.Add(adjacents[Random.Range(0, adjacents.Length)]);
			}

			return true;
		}

		/// <summary>
		/// Also callable from the tree script as a task. Removing Watchdog and disabling the tree
		/// stop further ticks until the next StartTurn.
		/// </summary>
		[Task]
		private bool EndTurn()
		{
			AudioManager.PlayUISound("End Turn");

			_endTurnDelegate.Invoke(_unit);
			_panda.OnTicked -= Watchdog;
			_panda.enabled = false;

			return true;
		}
	}
}
