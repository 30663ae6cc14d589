/*
 * Runs a player unit's combat turn. StartTurn first checks the stats that skip a turn and buys a
 * free draw for 1 energy. It then either schedules an automatic fear or confusion play, or wires
 * the end-turn, boost and retreat buttons. While activated, card selections from the hand panel
 * are sent to the action delegate and _state moves to Executing. Combat code reports back through
 * CardQueued, CardFinished and CardAnimationFinished. Each queued card keeps a stats snapshot so
 * cancel can roll it back, and a successful play discards the whole queue.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class PlayerUnitController : IUnitController
    {
        public HandPanel HandPanel { get { return _handPanel; } }

        /// <summary>
        /// Executing is set when a card is handed to the action delegate and cleared by CardQueued
        /// or CardFinished. While it lasts, card selection, cancel, retreat and end-turn input are
        /// ignored.
        /// </summary>
        private enum ControllerState
        {
            Default,
            Executing
        }

        private CombatUnit _unit;
        private bool _activated;

        private UnitActionDelegate _actionDelegate;
        private EndUnitTurnDelegate _endTurnDelegate;
        private UnitView _unitView;
        private HandPanel _handPanel;

        private ControllerState _state;
        /// <summary>
        /// Counted on successful plays and compared with the CardsToPlay stat to refuse further
        /// selections and to end the turn.
        /// </summary>
        private int _numCardsPlayed;
        /// <summary>
        /// Stats snapshot taken just before a card is sent for execution. CardQueued stores it so
        /// cancel can restore the unit to it.
        /// </summary>
        private Stats _previousStats;
        /// <summary>
        /// Cards waiting in the queue, in order. Only the last can be cancelled, and all are
        /// discarded when a later card succeeds.
        /// </summary>
        private List<QueuedCard> _queuedCards = new List<QueuedCard>();
        /// <summary>
        /// Targets chosen for fear or confusion plays. On a normal turn it is null, and
        /// GetCardTargets returns it unchanged.
        /// </summary>
        private List<CombatUnit> _autoTargets;

        public void Initialize(CombatUnit unit, UnitActionDelegate actionDelegate, EndUnitTurnDelegate endTurnDelegate)
        {
            _unit = unit;
            _actionDelegate = actionDelegate;
            _endTurnDelegate = endTurnDelegate;
            _state = ControllerState.Default;
            // These global subscriptions are removed in OnDestroy.
            Events.OnUnitKilled += OnUnitKilled;
            CombatUIManager.Instance.OnCancelPressed += OnCancelPressed;
        }

        void OnDestroy()
        {
            Events.OnUnitKilled -= OnUnitKilled;
            CombatUIManager.Instance.OnCancelPressed -= OnCancelPressed;
            if (_handPanel != null)
            {
                _handPanel.OnCardSelected -= OnCardSelected;
            }
        }

        public void SetUnitView(UnitView unitView)
        {
            _unitView = unitView;
            // Links the unit and view both ways; the view starts hidden until Activate.
            _unit.View = _unitView;
            _unitView.Initialize(_unit);
            _unitView.SetActive(false);
        }

        public void SetHandPanel(HandPanel handPanel)
        {
            _handPanel = handPanel;
        }

        private int BoostCost()
        {
            // The boost cost is a config percentage of max energy, reduced by efficiency clamped
            // to 0-100. For example, 50% of 10 energy is 5, and 20 efficiency makes it 4.
            float cost = GameManager.Instance.config.emergencyBoostEnergyPercentage / 100f * GameManager.State.MaxEnergy;
            float efficiency = Mathf.Clamp(_unit.Stats[StatType.EnergyEfficiency], 0f, 100f);
            cost = Stats.RoundToInt(cost * ((100f - efficiency) / 100f));
            return (int)cost;
        }

        private void UpdateDrawButton()
        {
            CombatUIManager.Instance.UpdateDrawCardButton(BoostCost());
        }

        public void StartTurn()
        {
            // Reset so a normal turn uses player-chosen targets.
            _autoTargets = null;

            // Check if unit is stunned or has been disabled
            if (_unit.Stats[StatType.Knockdown] > 0f || _unit.Stats[StatType.Stun] > 0f)
            {
                // Knockdown and stun both skip the turn, but only stun shows a popup.
                if (_unit.Stats[StatType.Stun] > 0f)
                {
                    _unit.View.ShowTextPopup("Stun", Color.white);
                }
                EndTurn();
                return;
            }
            else if (_unit.Stats[StatType.DisableActions] > 0f)
            {
                EndTurn();
                return;
            }

            // Leftover queue entries are dropped here, not discarded.
            _queuedCards.Clear();

            // The turn-start draw costs 1 energy and is skipped under Overload or when energy is
            // short.
            if (_unit.Stats[StatType.Overload] == 0f)
            {
                if (GameManager.State.EnergyAvailable(1))
                {
                    AudioManager.PlayUISound("Draw Card");
                    _unit.DrawCard(false);
                    UseEnergy(1);
                }
            }

            // Handle fear and confusion
            if (_unit.Stats[StatType.Fear] > 0)
            {
                _unit.View.ShowTextPopup("Fear", Color.white);
                // Fear takes precedence over confusion. Either one plays automatically after one
                // second and leaves the action buttons unwired.
                DOVirtual.DelayedCall(1f, HandleFear);
            }
            else if (_unit.Stats[StatType.Confusion] > 0)
            {
                _unit.View.ShowTextPopup("Confused", Color.white);
                DOVirtual.DelayedCall(1f, HandleConfusion);
            }
            else
            {
                UpdateDrawButton();

                // Deactivate removes these listeners; it must run before the next StartTurn, or
                // UnityEvent will call the handlers twice.
                CombatUIManager.Instance.EndTurnButton.onClick.AddListener(OnEndTurnButton);
                CombatUIManager.Instance.EndTurnButton.interactable = true;

                CombatUIManager.Instance.DrawCardButton.onClick.AddListener(OnDrawCard);

                // Boost needs CanBoost, no Overload, and enough energy for BoostCost.
                if (_unit.CanBoost && _unit.Stats[StatType.Overload] == 0)
                {
                    if (GameManager.State.EnergyAvailable(BoostCost()))
                    {
                        CombatUIManager.Instance.DrawCardButton.interactable = true;
                    }
                    else
                    {
                        CombatUIManager.Instance.DrawCardButton.interactable = false;
                    }
                }
                else
                {
                    CombatUIManager.Instance.DrawCardButton.interactable = false;
                }

                CombatUIManager.Instance.RetreatButton.onClick.AddListener(OnRetreat);
                CombatUIManager.Instance.RetreatButton.interactable = true;
            }
        }

        public void Activate()
        {
            _activated = true;
            _numCardsPlayed = 0;
            // Hand selections reach OnCardSelected only while active, and the play counter
            // restarts here.
            _handPanel.IsActive = true;
            _handPanel.OnCardSelected += OnCardSelected;
            _unit.View.SetActive(true);
            _state = ControllerState.Default;
        }

        public void Deactivate()
        {
            _activated = false;
            _handPanel.IsActive = false;
            _handPanel.OnCardSelected -= OnCardSelected;
            // The view may already be gone.
            if (_unit.View != null) _unit.View.SetActive(false);

            CombatUIManager.Instance.EndTurnButton.onClick.RemoveListener(OnEndTurnButton);
            CombatUIManager.Instance.DrawCardButton.onClick.RemoveListener(OnDrawCard);
            CombatUIManager.Instance.RetreatButton.onClick.RemoveListener(OnRetreat);
        }

        public void UseEnergy(int amount)
        {
            // Efficiency scales the cost: 100 efficiency makes any amount free, and 50 turns 4
            // into 2. A result of 0 spends nothing.
            float efficiency = Mathf.Clamp(_unit.Stats[StatType.EnergyEfficiency], 0f, 100f);
            int realAmount = Stats.RoundToInt(amount * ((100f - efficiency) / 100f));
            if (realAmount > 0)
            {
                GameManager.State.UseEnergyRaw(realAmount, true);
            }
        }

        public void CardQueued(PlayCardAction action, CardType nextCardType)
        {
            action.card.IsQueued = true;
            // Keeps the snapshot from before this card so OnCancelPressed can roll back its
            // effects. nextCardType restricts which card may follow.
            _queuedCards.Add(new QueuedCard() { action = action, statsBackup = _previousStats, nextCardType = nextCardType });
            int index = _unit.Hand.Cards.IndexOf(action.card);
            if (index != -1)
            {
                _handPanel.SetCardHighlight(index, CardHighlight.None);
            }

            CombatUIManager.Instance.QueuedCardsPanel.QueueCard(_handPanel.CardPanels[action.cardIndex]);

            UpdateEnabledCards();
            // Back to Default so the player can pick the follow-up card.
            _state = ControllerState.Default;
        }

        public void CardFinished(bool success, PlayCardAction action)
        {
            Debug.Log("CardFinished " + success);

            // Find index of the card
            _state = ControllerState.Default;
            int index = _unit.Hand.Cards.IndexOf(action.card);
            if (index != -1)
            {
                _handPanel.SetCardHighlight(action.cardIndex, CardHighlight.None);
            }

            if (success)
            {
                _numCardsPlayed++;

                // A RecycleChance of 25 recycles about one success in four; CardAnimationFinished
                // then keeps the card instead of discarding it.
                if (UnityEngine.Random.Range(0f, 100f) < _unit.Stats[StatType.RecycleChance])
                {
                    action.recycle = true;
                }

                // A successful play consumes every queued card: each one is dequeued from the
                // panel and discarded.
                foreach (var queuedCard in _queuedCards)
                {
                    CombatUIManager.Instance.QueuedCardsPanel.Dequeue();
                    _unit.Discard(queuedCard.action.card);
                }

                _queuedCards.Clear();
                UpdateEnabledCards();
            }
        }

        public void CardAnimationFinished(PlayCardAction action)
        {
            if (action.recycle)
            {
                _unit.View.ShowTextPopup("RECYCLE", new Color(0f, 0.75f, 0f));
            }
            else
            {
                _unit.Discard(action.card);
            }

            // The turn ends after 0.2 s once plays reach CardsToPlay, or after any single play
            // under confusion or fear.
            if (_numCardsPlayed >= _unit.Stats[StatType.CardsToPlay] ||
                _unit.Stats[StatType.Confusion] > 0f || _unit.Stats[StatType.Fear] > 0f)
            {
                CombatUIManager.Instance.EndTurnButton.interactable = false;
                DOVirtual.DelayedCall(0.2f, EndTurn);
            }
        }

        public List<CombatUnit> GetCardTargets()
        {
            return _autoTargets;
        }

        #region Special statuses

        private void HandleFear()
        {
            // After 1 second, choose to attack randomly with 50% chance, or skip turn
            if (UnityEngine.Random.value < 0.5f)
            {
                EndTurn();
            }
            else
            {
                int index;
                // Only enabled attack cards qualify; with none, the turn ends.
                var attackCards = _unit.Hand.Cards.FindAll((c) => c.IsAttack && c.Enabled);
                if (attackCards.Count == 0)
                {
                    EndTurn();
                    return;
                }

                var card = attackCards[UnityEngine.Random.Range(0, attackCards.Count)];
                index = _unit.Hand.Cards.IndexOf(card);

                // The random targets are stored so that GetCardTargets hands them to the card's
                // execution.
                _autoTargets = _unit.PickRandomTargets(card, true);

                // Execute
                _previousStats = _unit.Stats.Clone();
                _handPanel.SetCardHighlight(index, CardHighlight.Highlight);
                _state = ControllerState.Executing;
                _actionDelegate(_unit, new PlayCardAction() { unit = _unit, cardIndex = index, card = card });
            }
        }

        private void HandleConfusion()
        {
            // 90% chance to play a random card
            if (Random.value < 0.10f)
            {
                EndTurn();
            }
            else
            {
                int index;
                // Any enabled card qualifies, attack or not, and the target pick passes false
                // instead of fear's true.
                var cards = _unit.Hand.Cards.FindAll((c) => c.Enabled);
                if (cards.Count == 0)
                {
                    EndTurn();
                    return;
                }

                var card = cards[UnityEngine.Random.Range(0, cards.Count)];
                index = _unit.Hand.Cards.IndexOf(card);

                _autoTargets = _unit.PickRandomTargets(card, false);

                // Execute
                _previousStats = _unit.Stats.Clone();
                _handPanel.SetCardHighlight(index, CardHighlight.Highlight);
                _state = ControllerState.Executing;
                _actionDelegate(_unit, new PlayCardAction() { unit = _unit, cardIndex = index, card = card });
            }
        }

        #endregion

        private void EndTurn()
        {
            CombatUIManager.Instance.EndTurnButton.interactable = false;
            // The delegate is optional; the button is disabled either way.
            if (_endTurnDelegate != null) _endTurnDelegate(_unit);
        }

        private void OnEnergyChanged(int newEnergy, int oldEnergy)
        {
            CombatUIManager.Instance.DrawCardButton.interactable = GameManager.State.EnergyAvailable(BoostCost());
        }

        private void OnCancelPressed()
        {
            // Cancel works only between plays, never while a card is executing.
            if (_state != ControllerState.Default) return;

            // Cancel queued card
            if (_queuedCards.Count > 0)
            {
                CombatUIManager.Instance.QueuedCardsPanel.Dequeue();
                // Undoes the most recent queued card by restoring its stats snapshot, notifying
                // listeners and recomputing which cards may follow.
                var queued = _queuedCards[_queuedCards.Count - 1];
                queued.action.card.IsQueued = false;
                queued.statsBackup.CopyTo(_unit.Stats);
                Events.StatsChanged(_unit);
                _queuedCards.RemoveAt(_queuedCards.Count - 1);
                UpdateEnabledCards();
            }
        }

        private void OnRetreat()
        {
            if (_state != ControllerState.Default) return;
            _actionDelegate(_unit, new RetreatAction());
        }

        private void UpdateEnabledCards()
        {
            // Only the most recent queued card sets the restriction.
            QueuedCard queued = _queuedCards.Count > 0 ? _queuedCards[_queuedCards.Count - 1] : null;

            for (int i = 0, len = _unit.Hand.Cards.Count; i < len; ++i)
            {
                // A card keeps its own Enabled flag when nothing is queued, when the queued card
                // allows any type, or when the card is itself queued. Otherwise only cards of the
                // required next type are enabled.
                if (queued == null || queued.nextCardType == CardType.None || _unit.Hand[i].IsQueued)
                {
                    _handPanel.CardPanels[i].SetEnabled(_unit.Hand.Cards[i].Enabled);
                }
                else
                {
                    // Not enabled if the type doesn't match
                    _handPanel.CardPanels[i].SetEnabled(_unit.Hand[i].Type == queued.nextCardType);
                }
            }
        }

        /// <summary>
        /// Ending the turn returns queued cards to the hand without discarding them or restoring
        /// stats.
        /// </summary>
        private void ClearQueuedCards()
        {
            foreach (var queued in _queuedCards)
            {
                CombatUIManager.Instance.QueuedCardsPanel.Dequeue();
                queued.action.card.IsQueued = false;
            }
            _queuedCards.Clear();
            UpdateEnabledCards();
        }

        private void OnEndTurnButton()
        {
            if (_state != ControllerState.Default) return;
            ClearQueuedCards();
            AudioManager.PlayUISound("End Turn");
            EndTurn();
        }

        private void OnDrawCard()
        {
            // Check if auto draw card setting is on and use that instead
            bool autoDraw = GameManager.Settings.GetBool("Debug/Boost acts as Draw Card");
            bool freeBoost = GameManager.Settings.GetBool("Debug/Free Boost");
            if (autoDraw)
            {
                AudioManager.PlayUISound("Draw Card");
                _unit.DrawCard(false);
                if (!freeBoost) UseEnergy(1);
            }
            else
            {
                // The boost draws one card now and another after 0.3 s. It then restores shields
                // by a config percentage of MaxShields, e.g. 25% of 40 passes 10 to Heal. End turn
                // stays disabled until then.
                CombatUIManager.Instance.EndTurnButton.interactable = false;
                CombatUIManager.Instance.DrawCardButton.interactable = false;
                if (!freeBoost)
                {
                    _unit.CanBoost = false;
                    GameManager.State.UseEnergy(BoostCost(), true);
                }
                AudioManager.PlayUISound("Emergency Boost");
                AudioManager.PlayUISound("Draw Card");
                _unit.DrawCard(false);
				Sequence seq = DOTween.Sequence ();
				seq.Append(DOVirtual.DelayedCall(0.3f, () =>
                {
                    AudioManager.PlayUISound("Draw Card");
                    _unit.DrawCard(false);
                }));
				seq.Append(DOVirtual.DelayedCall(0.3f, () =>
                {
                    _unit.Heal(_unit.Stats[StatType.MaxShields] * GameManager.Instance.config.emergencyBoostShieldRestorePercentage / 100f, 0f, null);
                    CombatUIManager.Instance.EndTurnButton.interactable = true;
                }));
            }
        }

        private void OnCardSelected(int index)
        {
            // Ignored while a card executes.
            if (_state != ControllerState.Default) return;

            if (_queuedCards.Count > 0)
            {
                // Cards can be played in the second slot only if they're of the same type as the queued card
                var queued = _queuedCards[_queuedCards.Count - 1];
                var card = _unit.Hand[index];
                // With a queue, only the required follow-up type is accepted and the CardsToPlay
                // limit is not checked; without a queue, selections stop at the limit.
                if (queued.nextCardType != CardType.None && card.Type != queued.nextCardType)
                {
                    return;
                }
            }
            else if (_numCardsPlayed >= _unit.Stats[StatType.CardsToPlay])
            {
                return;
            }

            if (_actionDelegate != null)
            {
                // The snapshot is taken before the action so a queued card can be cancelled back
                // to these stats.
                _previousStats = _unit.Stats.Clone();
                _handPanel.SetCardHighlight(index, CardHighlight.Highlight);
                _state = ControllerState.Executing;
                _actionDelegate(_unit, new PlayCardAction() { unit = _unit, cardIndex = index, card = _unit.Hand[index] });
            }
        }

        private void OnUnitKilled(CombatUnit unit)
        {
            if (unit == _unit)
            {
                // Don't let the player do more actions if the unit has been killed
                _unit.CanPlayThisTurn = false;
                _unit.View.Hide(true);
                if (CombatManager.Instance.GetCurrentUnit() == _unit && _activated)
                {
                    EndTurn();
                }
            }
        }
    }
}
