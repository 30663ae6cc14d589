/*
 * Central static hub for game-wide events. Each public static event has a matching method that
 * raises it with the given arguments through SafeInvoke, so senders call the method and listeners
 * subscribe to the event without referring to each other. The events cover energy and credits,
 * level-ups, dialogue, tutorial tips, drag-and-drop slots, combat rounds and turns, stats and
 * modifiers, units, attacks, effects, hands and cards. Because the events are static, a subscriber
 * stays attached until it unsubscribes.
 */
using System;
using UnityEngine.Assertions;

namespace Derelicts
{
	public static class Events
	{
		public static event Action<int, int> OnEnergyChanged;

		/// <summary>
		/// The new value comes first and the old value second, so a listener can take the
		/// difference: arguments 7 and 10 mean 3 energy was spent.
		/// </summary>
		public static void EnergyChanged(int newEnergy, int oldEnergy)
		{
			OnEnergyChanged.SafeInvoke(newEnergy, oldEnergy);
		}

		public static event Action<int, int> OnCreditsChanged;

		public static void CreditsChanged(int newCredits, int oldCredits)
		{
			OnCreditsChanged.SafeInvoke(newCredits, oldCredits);
		}

		public static event Action<Character> OnLevelUp;

		public static void LevelUp(Character character)
		{
			OnLevelUp.SafeInvoke(character);
		}

		public static event Action OnDialogueEnded;

		public static void DialogueEnded()
		{
			OnDialogueEnded.SafeInvoke();
		}

		public static event Action<string> OnTutorialEvent;

		public static void Tutorial(string eventId)
		{
			// The event is raised only while the "Game/Show Tutorial Tips" setting is on and arena
			// mode is off; in any other case the id is dropped, not kept for later.
			if (GameManager.Settings.GetBool("Game/Show Tutorial Tips") && !GameManager.State.ArenaMode)
			{
				OnTutorialEvent.SafeInvoke(eventId);
			}
		}

		public static event Action<DragAndDropSlot> OnSlotSelected;
		public static event Action<DragAndDropSlot> OnSlotDeselected;
		public static event Action<DragAndDropSlot, int> OnSlotClicked;

		public static void SlotSelected(DragAndDropSlot slot)
		{
			OnSlotSelected.SafeInvoke(slot);
		}
		
		public static void SlotDeselected(DragAndDropSlot slot)
		{
			OnSlotDeselected.SafeInvoke(slot);
		}

		/// <summary>
		/// The click count is forwarded exactly as the sender passes it, and listeners tell single
		/// and repeated clicks apart by this value.
		/// </summary>
		public static void SlotClicked(DragAndDropSlot slot, int clickCount)
		{
			OnSlotClicked.SafeInvoke(slot, clickCount);
		}

		public static event Action<int> OnRoundStarted;

		public static void RoundStarted(int roundNumber)
		{
			OnRoundStarted.SafeInvoke(roundNumber);
		}

		public static event Action<int> OnRoundEnded;

		public static void RoundEnded(int roundNumber)
		{
			OnRoundEnded.SafeInvoke(roundNumber);
		}

		public static event Action<CombatUnit> OnTurnStarted;
		
		public static void TurnStarted(CombatUnit unit)
		{
			OnTurnStarted.SafeInvoke(unit);
		}
		
		public static event Action<CombatUnit> OnTurnEnded;
		
		public static void TurnEnded(CombatUnit unit)
		{
			OnTurnEnded.SafeInvoke(unit);
		}

		/// <summary>
		/// StatChanged carries one stat type and its change amount, while StatsChanged below
		/// carries only the unit for changes that are not tied to a single stat.
		/// </summary>
		public static event Action<CombatUnit, StatType, float> OnStatChanged;

		public static void StatChanged(CombatUnit owner, StatType type, float change)
		{
			OnStatChanged.SafeInvoke(owner, type, change);
		}

		public static event Action<CombatUnit> OnStatsChanged;

		public static void StatsChanged(CombatUnit owner)
		{
			OnStatsChanged.SafeInvoke(owner);
		}
		
		public static event Action<CombatUnit, StatModifier> OnStatModifierAdded;

		public static void StatModifierAdded(CombatUnit owner, StatModifier modifier)
		{
			OnStatModifierAdded.SafeInvoke(owner, modifier);
		}
		
		public static event Action<CombatUnit, StatModifier> OnStatModifierRemoved;

		public static void StatModifierRemoved(CombatUnit owner, StatModifier modifier)
		{
			OnStatModifierRemoved.SafeInvoke(owner, modifier);
		}

		public static event Action<CombatUnit> OnUnitAdded;

		public static void UnitAdded(CombatUnit unit)
		{
			OnUnitAdded.SafeInvoke(unit);
		}
		
		public static event Action<CombatUnit, Vector2i> OnUnitMoved;

		/// <summary>
		/// Only the previous position is passed, so listeners that need the destination must read
		/// it from the unit.
		/// </summary>
		public static void UnitMoved(CombatUnit unit, Vector2i oldPosition)
		{
			OnUnitMoved.SafeInvoke(unit, oldPosition);
		}
		
		public static event Action<CombatUnit> OnUnitKilled;

		public static void UnitKilled(CombatUnit unit)
		{
			OnUnitKilled.SafeInvoke(unit);
		}
		
		public static event Action<CombatUnit, System.Collections.Generic.IEnumerable<CombatUnit>, Card> OnUnitsAttacked;

		/// <summary>
		/// Targets and card are forwarded unchanged; the enumerable is not copied, so listeners see
		/// the sender's collection.
		/// </summary>
		public static void UnitsAttacked(CombatUnit attacker, System.Collections.Generic.IEnumerable<CombatUnit> targets, Card card)
		{
			OnUnitsAttacked.SafeInvoke(attacker, targets, card);
		}
		
		public static event Action<System.Collections.Generic.IEnumerable<Attack>> OnAttackChainFinished;

		public static void AttackChainFinished(System.Collections.Generic.IEnumerable<Attack> attacks)
		{
			OnAttackChainFinished.SafeInvoke(attacks);
		}
		
		public static event Action<ITickEffect> OnPostEffectTick;

		public static void PostEffectTick(ITickEffect effect)
		{
			OnPostEffectTick.SafeInvoke(effect);
		}

		public static event Action<UnitEffect> OnUnitEffectEnded;

		public static void UnitEffectEnded(UnitEffect effect)
		{
			OnUnitEffectEnded.SafeInvoke(effect);
		}

		public static event Action<CombatUnit, Card> OnPlayingCard;

		public static void PlayingCard(CombatUnit unit, Card card)
		{
			OnPlayingCard.SafeInvoke(unit, card);
		}

		public static event Action<CombatUnit, bool, System.Collections.Generic.IEnumerable<Card>> OnHandChanged;

		public static void HandChanged(CombatUnit unit, bool drawing, System.Collections.Generic.IEnumerable<Card> cards)
		{
			OnHandChanged.SafeInvoke(unit, drawing, cards);
		}
		
		public static event Action<CombatUnit, Card, System.Collections.Generic.IEnumerable<CombatUnit>, System.Collections.Generic.IEnumerable<CombatUnit>> OnCardPlayed;

		/// <summary>
		/// Targets are handed over as two separate sets, the attack targets and the other targets,
		/// so listeners can treat the two groups differently.
		/// </summary>
		public static void CardPlayed(CombatUnit unit, Card card, System.Collections.Generic.IEnumerable<CombatUnit> attackTargets, System.Collections.Generic.IEnumerable<CombatUnit> otherTargets)
		{
			OnCardPlayed.SafeInvoke(unit, card, attackTargets, otherTargets);
		}
	}
}
