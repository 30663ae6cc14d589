// Battles, started the way the game's combat test mode starts one: the crew made at the crew
// creation panel against enemy templates placed in the ship scene (GameSceneManager.combatTestMode,
// CombatManager.OnScenesLoaded). Player cards are played by clicking their card in the hand panel,
// turns ended and retreats called with the hand's and the canvas's buttons; enemies act through
// AIUnitController and their behaviour-tree scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using Derelicts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        private const int Frames = 60 * 300;

        [Fact]
        public void PlayerWinsWithAttackDamageByTheRules()
        {
            var log = new List<string>();
            var attacks = new List<Attack>();
            StartBattle(log, new[] { "Soldier", "Medic", "Medic" }, "Drone");
            Events.OnAttackChainFinished += chain => attacks.AddRange(chain);
            CombatUnit drone = Enemies().Single();
            CombatUnit soldier = Crew().Single(u => u.Character.Class.Name == "Soldier");
            float droneShields = drone.Stats[StatType.Shields];
            float droneHealth = drone.Stats[StatType.Health];

            // The soldier's first shot: Assault Rifle damage 10, no armour, shields first.
            PlayUntil(() => attacks.Any(a => a.attacker == soldier), soldier, "Suppressing Fire");
            Attack first = attacks.First(a => a.attacker == soldier);
            ShotResult shot = first.targets.Single().attackResult.shotResults.Single();
            float expected = shot.hit != HitResult.Hit ? 0f : shot.triggeredEffects.Contains(StatType.CriticalChance) ? 20f : 10f;
            Assert.Equal(expected, shot.damage);
            Assert.Equal(Math.Min(expected, droneShields), shot.shieldDamage);
            Assert.Equal(expected - shot.shieldDamage, shot.healthDamage);
            Assert.Equal(droneHealth - shot.healthDamage, drone.Stats[StatType.Health]);

            // Keep firing until the drone falls: the battle ends as won.
            PlayUntil(() => !CombatManager.Instance.IsCombatActive, soldier, "Suppressing Fire");
            Assert.True(drone.IsDead);
            Assert.Contains(Crew(), u => !u.IsDead);
            Assert.Contains("Enemies dead, yay", log);
            Assert.Empty(log.Where(l => l.StartsWith("Exception")));
        }

        [Fact]
        public void EnemyTurnIsPlayedByItsBehaviourTree()
        {
            var log = new List<string>();
            var played = new List<Tuple<CombatUnit, Card, CombatUnit[]>>();
            StartBattle(log, new[] { "Soldier", "Medic", "Medic" }, "Raider");
            Events.OnCardPlayed += (unit, card, targets, others) => played.Add(Tuple.Create(unit, card, targets.ToArray()));
            CombatUnit raider = Enemies().Single();
            float crewBefore = Crew().Sum(u => u.Stats[StatType.Shields] + u.Stats[StatType.Health]);

            PlayUntil(() => played.Any(p => p.Item1 == raider), null, null);

            // SelectRandomTarget picked a crew member, PlayCard("Raider Shot") hit it.
            var turn = played.First(p => p.Item1 == raider);
            Assert.Equal("Raider Shot", turn.Item2.Name);
            CombatUnit target = Assert.Single(turn.Item3);
            Assert.Equal(CombatTeam.Player, target.Team);
            float crewAfter = Crew().Sum(u => u.Stats[StatType.Shields] + u.Stats[StatType.Health]);
            Assert.True(crewAfter < crewBefore);
            Assert.Contains("AI: PlayCard success: Raider Shot", log);
            // EndTurn ended its turn: the next unit is selected.
            GameHarness.RunUntil(() => CombatManager.Instance.GetCurrentUnit() != raider, Frames);
        }

        [Fact]
        public void StunFromACardStopsTheTargetsTurnAndExpires()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Soldier", "Medic", "Medic" }, "Drone");
            CombatUnit drone = Enemies().Single();
            CombatUnit soldier = Crew().Single(u => u.Character.Class.Name == "Soldier");
            var dronePlayed = new List<Card>();
            Events.OnCardPlayed += (unit, card, targets, others) => { if (unit == drone) dronePlayed.Add(card); };

            PlayUntil(() => drone.Stats[StatType.Stun] > 0f, soldier, "Shock Grenade");
            StatModifier stun = drone.Stats.modifiers.Single(m => m.StatType == StatType.Stun);
            Assert.Equal(1, stun.TurnsLeft);
            int playedBefore = dronePlayed.Count;

            // The drone's next turn ends at once and the stun runs out with it.
            bool droneTurnEnded = false;
            Events.OnTurnEnded += unit => { if (unit == drone) droneTurnEnded = true; };
            PlayUntil(() => droneTurnEnded, null, null);
            Assert.Equal(playedBefore, dronePlayed.Count);
            GameHarness.RunUntil(() => drone.Stats[StatType.Stun] == 0f, Frames);
            Assert.DoesNotContain(stun, drone.Stats.modifiers);

            // Unstunned, it acts again on its following turn.
            PlayUntil(() => dronePlayed.Count > playedBefore, null, null);
        }

        [Fact]
        public void RetreatEndsTheBattleAsEscaped()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Soldier", "Medic", "Medic" }, "Raider", "Raider");
            WaitForPlayerTurn();

            CombatUIManager.Instance.RetreatButton.onClick.Invoke();

            GameHarness.RunUntil(() => !CombatManager.Instance.IsCombatActive, Frames);
            Assert.Contains("Player escaped", log);
            Assert.All(Crew().Where(u => !u.IsDead), u => Assert.True(u.HasRetreated));
            Assert.Contains(Enemies(), u => !u.IsDead);
        }

        [Fact]
        public void CrewFallingEndsTheBattleAsGameOver()
        {
            var log = new List<string>();
            // A wounded crew: one health point each, shields full.
            StartBattle(log, new[] { "Medic", "Medic", "Medic" }, c => c.Health = 1, "Raider", "Raider", "Raider");

            PlayUntil(() => !CombatManager.Instance.IsCombatActive, null, null);

            Assert.Contains("Player dead, game over", log);
            Assert.All(GameManager.State.Characters, c => Assert.True(c.Health <= 0));
        }

        [Fact]
        public void CardScriptReturningFalseFailsTheCard()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Medic", "Medic", "Medic" }, "Drone");
            CombatUnit medic = WaitForPlayerTurn();
            Assert.Equal(medic.Stats[StatType.MaxHealth], medic.Stats[StatType.Health]);
            int handSize = medic.Hand.Cards.Count;

            // Stim Pack's script returns false for an unhurt user.
            ClickCard("Stim Pack");
            GameHarness.RunFrames(30);

            Assert.Contains("CardFinished False", log);
            Assert.Equal(handSize, medic.Hand.Cards.Count);
            Assert.Equal(medic, CombatManager.Instance.GetCurrentUnit());
            Assert.True(CombatUIManager.Instance.EndTurnButton.interactable);
            Assert.Equal(medic.Stats[StatType.MaxHealth], medic.Stats[StatType.Health]);
        }

        // ---- driving a battle ------------------------------------------------------------------

        private static void StartBattle(List<string> log, string[] classes, params string[] enemies)
        {
            StartBattle(log, classes, null, enemies);
        }

        /// <summary>
        /// Boots, makes a crew of the given classes at the crew creation panel (its class buttons
        /// and start button), places the enemy templates in the scene and loads the ship scene in
        /// combat test mode; returns once the battle runs. The log collects the game's log lines.
        /// </summary>
        private static void StartBattle(List<string> log, string[] classes, Action<Character> prepare, params string[] enemies)
        {
            GameHarness.Boot();
            Application.logMessageReceived += (text, stack, type) => log.Add(type == LogType.Exception ? "Exception " + text : text);
            GameManager.Instance.OnNewGameButton();
            CrewCreationPanel creation = GameManager.Instance.crewCreationPanel;
            for (int i = 0; i < classes.Length; i++)
            {
                CharacterCreationPanel panel = creation.characterPanels[i];
                while (panel.GetClass().Name != classes[i])
                {
                    panel.OnNextClass();
                }
            }
            creation.startButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
            if (prepare != null)
            {
                GameManager.State.Characters.ForEach(prepare);
            }

            GameSceneManager.Instance.combatTestMode = true;
            foreach (string enemy in enemies)
            {
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UnitTemplates/Enemies/" + enemy));
            }
            GameSceneManager.Instance.LoadShip(null);
            GameHarness.RunUntil(() => CombatManager.Instance != null && CombatManager.Instance.IsCombatActive);
        }

        private static List<CombatUnit> Crew()
        {
            return AllUnits().Where(u => u.Team == CombatTeam.Player).ToList();
        }

        private static List<CombatUnit> Enemies()
        {
            return AllUnits().Where(u => u.Team == CombatTeam.Enemy).ToList();
        }

        /// <summary>
        /// Living units and those killed in this battle (CombatManager drops the dead from Units).
        /// </summary>
        private static IEnumerable<CombatUnit> AllUnits()
        {
            return UnityEngine.Object.FindObjectsOfType<UnitView>().Select(v => v.Unit).Where(u => u != null).Distinct();
        }

        private static bool IsPlayerTurnOpen()
        {
            CombatUnit unit = CombatManager.Instance.GetCurrentUnit();
            HandPanel hand = CombatUIManager.Instance.TurnOrderPanel.HandPanel;
            return unit != null && unit.Controller is PlayerUnitController && CombatUIManager.Instance.EndTurnButton.interactable
                && hand.IsActive && !hand.IsInLayout;
        }

        private static CombatUnit WaitForPlayerTurn()
        {
            GameHarness.RunUntil(IsPlayerTurnOpen, Frames);
            return CombatManager.Instance.GetCurrentUnit();
        }

        /// <summary>
        /// Runs the battle until the condition holds. On each turn of the given crew member the
        /// named card is played from the hand panel when held; every other player turn is ended
        /// with the End Turn button.
        /// </summary>
        private static void PlayUntil(Func<bool> condition, CombatUnit player, string cardName)
        {
            for (int i = 0; i < Frames && !condition(); i++)
            {
                if (IsPlayerTurnOpen())
                {
                    CombatUnit unit = CombatManager.Instance.GetCurrentUnit();
                    if (unit == player && unit.Hand.Cards.Any(c => c.Name == cardName && c.Enabled))
                    {
                        ClickCard(cardName);
                    }
                    else
                    {
                        CombatUIManager.Instance.EndTurnButton.onClick.Invoke();
                    }
                }
                EngineLoop.RunFrame();
            }
            Assert.True(condition(), "the battle did not get there");
        }

        private static void ClickCard(string cardName)
        {
            CardPanel card = CombatUIManager.Instance.TurnOrderPanel.HandPanel.CardPanels.First(p => p.Card.Name == cardName);
            card.GetComponent<Button>().onClick.Invoke();
        }
    }
}
