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
        private const int Seed = 7;

        [Fact]
        public void BattleWonFromTheMapGrantsXPAndRollsLoot()
        {
            var log = new List<string>();
            var attacks = new List<Attack>();
            var levelUps = new List<Character>();
            MapTile spawnTile = StartBattleFromMap(log, null);
            Events.OnAttackChainFinished += chain => attacks.AddRange(chain);
            Events.OnLevelUp += c => levelUps.Add(c);
            CombatUnit soldier = Crew().Single(u => u.Character.Class.Name == "Soldier");
            List<CombatUnit> enemies = Enemies();
            Assert.NotEmpty(enemies);
            Assert.All(enemies, e => Assert.True(e.Stats[StatType.Shields] > 0f));

            // The soldier's first Shoot, its target picked in the target selector: Assault Rifle
            // damage 10, no armour, shields first.
            CombatUnit target = enemies.First();
            // Its turn-order portrait opens its sheet; a second click closes it.
            Button portrait = CombatUIManager.Instance.TurnOrderPanel.GetUnitElement(target).GetComponent<Button>();
            portrait.onClick.Invoke();
            CharacterCombatPopup sheet = UnityEngine.Object.FindObjectOfType<CharacterCombatPopup>();
            Assert.Equal(target, sheet.Unit);
            Assert.Equal(target.Name, sheet.infoPanel.characterName.text);
            portrait.onClick.Invoke();
            Assert.False(sheet.gameObject.activeSelf);
            // A crew member's sheet shows its character's level.
            Button own = CombatUIManager.Instance.TurnOrderPanel.GetUnitElement(soldier).GetComponent<Button>();
            own.onClick.Invoke();
            Assert.Equal("LEVEL 1", sheet.infoPanel.level.text);
            own.onClick.Invoke();
            float shields = target.Stats[StatType.Shields];
            float health = target.Stats[StatType.Health];
            // The attack is presented first: the attacker panel with the soldier's view slides in,
            // then the defender panel with the target's, each holding its own copy of the view.
            ComicSceneDirector director = ComicSceneDirector.Instance;
            var slides = new List<Tuple<ComicPanel, CombatUnit, int>>();
            foreach (ComicPanel comic in new[] { director.attackerPanel, director.defenderPanel })
            {
                comic.OnAnimationsStarted += () => slides.Add(Tuple.Create(comic,
                    comic.AttackerViews.Concat(comic.DefenderViews).First(v => v.HUD == null).Unit, attacks.Count));
            }
            var popups = new HashSet<string>();
            bool panelsUpAtEnd = true;
            Events.OnAttackChainFinished += chain => panelsUpAtEnd = director.attackerPanel.gameObject.activeSelf || director.defenderPanel.gameObject.activeSelf;
            PlayUntil(() =>
            {
                popups.UnionWith(UnityEngine.Object.FindObjectsOfType<ComicPanelText>().Select(t => t.GetComponent<TMPro.TextMeshPro>().text));
                return attacks.Any(a => a.attacker == soldier);
            }, soldier, "Shoot");
            AttackTarget shotAt = attacks.First(a => a.attacker == soldier).targets.Single();
            Assert.Equal(target, shotAt.targetUnit);
            ShotResult shot = shotAt.attackResult.shotResults.Single();
            float expected = shot.hit != HitResult.Hit ? 0f : shot.triggeredEffects.Contains(StatType.CriticalChance) ? 20f : 10f;
            Assert.Equal(expected, shot.damage);
            Assert.Equal(Math.Min(expected, shields), shot.shieldDamage);
            Assert.Equal(health - (expected - shot.shieldDamage), target.Stats[StatType.Health]);
            // Both slid in while the shot's attack chain was still open (the chains finished before
            // it are counted), the damage popped up over the target, and the panels were hidden
            // before the battle went on.
            int chain = attacks.FindIndex(a => a.attacker == soldier);
            Assert.Equal(new[] { Tuple.Create(director.attackerPanel, soldier, chain), Tuple.Create(director.defenderPanel, target, chain) },
                slides.Where(s => s.Item3 == chain).ToArray());
            if (shot.shieldDamage > 0f)
            {
                Assert.Contains(Stats.RoundToInt(shot.shieldDamage).ToString(), popups);
            }
            Assert.False(panelsUpAtEnd);
            Assert.DoesNotContain(log, l => l.StartsWith("ComicSceneDirector"));

            // Every crew member fires until the enemies fall; the rewards panel shows the XP.
            PlayUntil(() => !CombatManager.Instance.IsCombatActive, null, "Suppressing Fire", "Shoot", "Slash");
            Assert.Contains("Enemies dead, yay", log);
            var crew = GameManager.State.Characters.Where(c => c.Health > 0).ToList();
            Assert.NotEmpty(crew);
            var experience = crew.ToDictionary(c => c, c => c.Experience);
            int averageLevel = (int)(GameManager.State.Characters.Sum(c => c.Level) / (float)GameManager.State.Characters.Count);
            int xp = enemies.Sum(e => GameConfiguration.CalculateScaledEnemyXP(e.Template.XP, averageLevel, Mathf.Clamp(e.Template.level, 1, 10)));
            CombatRewardsPanel panel = null;
            GameHarness.RunUntil(() => (panel = UnityEngine.Object.FindObjectOfType<CombatRewardsPanel>()) != null
                && panel.takeAllButton.gameObject.activeSelf, Frames);
            // The enemies' drops were rolled into the tile's loot spawn and shown on the panel.
            List<InventoryItem> loot = spawnTile.GetContents<LootSpawn>().Items.ToList();
            Assert.NotEmpty(loot);
            Assert.Equal(loot, panel.lootInventoryPanel.inventoryPanel.Inventory.Items.Where(i => i != null));
            int carried = GameManager.State.Inventory.Items.Count(i => i != null);

            // Take All (the prefab wires the button to TakeAll): loot into the inventory, XP to the
            // living crew with the level-up check, and back to the cleared tile on the map.
            panel.takeAllButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Map && !GameSceneManager.Instance.IsInTransition, Frames);
            Assert.Equal(carried + loot.Count, GameManager.State.Inventory.Items.Count(i => i != null));
            Assert.All(crew, c => Assert.Equal(experience[c] + xp, c.Experience));
            Assert.All(crew, c => Assert.Equal(GameManager.Config.GetLevelForXP(c.Experience), c.Level));
            Assert.Equal(crew.Where(c => GameManager.Config.GetLevelForXP(experience[c]) < c.Level), levelUps);
            Assert.Null(spawnTile.GetContents<EnemySpawn>());
            Assert.Equal(spawnTile, GameManager.Player.CurrentTile);

            // A second battle on the same trip: the transition into combat shows the combat UI
            // again, and the battle is won like the first.
            MapTile second = WalkIntoNearestSpawn();
            PlayUntil(() => !CombatManager.Instance.IsCombatActive, null, "Suppressing Fire", "Shoot", "Slash");
            Assert.Equal(2, log.Count(l => l == "Enemies dead, yay"));
            GameHarness.RunUntil(() => (panel = UnityEngine.Object.FindObjectOfType<CombatRewardsPanel>()) != null
                && panel.takeAllButton.gameObject.activeSelf, Frames);
            panel.takeAllButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Map && !GameSceneManager.Instance.IsInTransition, Frames);
            Assert.Null(second.GetContents<EnemySpawn>());
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.EndsWith("is not pooled!"));
        }

        [Fact]
        public void EnemyTurnIsPlayedByItsBehaviourTree()
        {
            var log = new List<string>();
            var played = new List<Tuple<CombatUnit, Card, CombatUnit[]>>();
            StartBattle(log, new[] { "Soldier", "Medic" }, "Raider");
            Events.OnCardPlayed += (unit, card, targets, others) => played.Add(Tuple.Create(unit, card, targets.ToArray()));
            CombatUnit raider = Enemies().Single();
            float crewBefore = Crew().Sum(u => u.Stats[StatType.Shields] + u.Stats[StatType.Health]);

            PlayUntil(() => played.Any(p => p.Item1 == raider), null);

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
            StartBattle(log, new[] { "Soldier", "Medic" }, "Drone");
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
            PlayUntil(() => droneTurnEnded, null);
            Assert.Equal(playedBefore, dronePlayed.Count);
            GameHarness.RunUntil(() => drone.Stats[StatType.Stun] == 0f, Frames);
            Assert.DoesNotContain(stun, drone.Stats.modifiers);

            // Unstunned, it acts again on its following turn.
            PlayUntil(() => dronePlayed.Count > playedBefore, null);
        }

        [Fact]
        public void ActingUnitKilledDuringItsCardWhileTheOrderIsResortedIsNotSelectedAgain()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Soldier", "Medic" }, "Drone", "Raider");
            CombatUnit soldier = Crew().Single(u => u.Character.Class.Name == "Soldier");
            // No card in the data changes initiative, so as the soldier's first card is played the
            // turn order is marked for re-sorting and the soldier takes a deadly blow.
            bool hit = false;
            Action<CombatUnit, Card> killUser = (unit, card) =>
            {
                if (unit == soldier && !hit)
                {
                    hit = true;
                    CombatManager.Instance.TurnOrderNeedsSorting();
                    CombatManager.Instance.ApplyDamage(soldier, card, 10000f, new Stats());
                }
            };
            Events.OnPlayingCard += killUser;
            int turns = 0;
            Action<CombatUnit> countTurn = unit => turns++;
            Events.OnTurnStarted += countTurn;
            try
            {
                PlayUntil(() => hit, soldier, "Shoot");
                Assert.True(soldier.IsDead);
                int died = log.Count;
                string selected = "CombatManager: SelectUnit " + soldier.Name;
                turns = 0;

                // The battle goes on with four more turns of the others, without a fault; the dead
                // soldier is never picked again.
                PlayUntil(() => turns >= 4 || !CombatManager.Instance.IsCombatActive
                    || log.Skip(died).Any(l => l == selected || l.StartsWith("Exception")), null);
                Assert.DoesNotContain(selected, log.Skip(died));
                Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
                Assert.True(turns >= 4, "the battle ended instead of going on");
                Assert.DoesNotContain(soldier, CombatManager.Instance.TurnOrder.Concat(CombatManager.Instance.NextRoundOrder));
            }
            finally
            {
                Events.OnPlayingCard -= killUser;
                Events.OnTurnStarted -= countTurn;
            }
        }

        [Fact]
        public void RetreatFromAMapBattleReturnsToThePreviousTile()
        {
            var log = new List<string>();
            MapTile spawnTile = StartBattleFromMap(log, null);
            MapTile previous = _previousTile;
            CombatUnit unit = WaitForPlayerTurn();
            // While a card waits for its target the retreat is refused, as End Turn is; Escape
            // puts the card back.
            ClickCard("Shoot");
            CombatUIManager.Instance.RetreatButton.onClick.Invoke();
            GameHarness.RunFrames(120);
            Assert.Equal(unit, CombatManager.Instance.GetCurrentUnit());
            Input.PressKey(KeyCode.Escape);
            GameHarness.RunFrames(2);
            Assert.Null(CombatUIManager.Instance.ActiveSelector);

            CombatUIManager.Instance.RetreatButton.onClick.Invoke();

            GameHarness.RunUntil(() => !CombatManager.Instance.IsCombatActive, Frames);
            Assert.Contains("Player escaped", log);
            GameHarness.RunUntil(() => GameManager.Player.CurrentTile == previous && !GameManager.Player.IsMoving
                && GameSceneManager.Instance.ActiveScene == ActiveScene.Map && !GameManager.Player.IsInCombat, Frames);
            // The spawn stays for another try.
            Assert.NotNull(spawnTile.GetContents<EnemySpawn>());
        }

        [Fact]
        public void CrewFallingInAMapBattleEndsTheGame()
        {
            var log = new List<string>();
            // A wounded crew: one health point each, shields full.
            StartBattleFromMap(log, c => c.Health = 1);

            PlayUntil(() => !CombatManager.Instance.IsCombatActive, null);

            Assert.Contains("Player dead, game over", log);
            Assert.All(GameManager.State.Characters, c => Assert.True(c.Health <= 0));
            GameOverPanel panel = UnityEngine.Object.FindObjectOfType<GameOverPanel>();
            Assert.NotNull(panel);
            Assert.False(panel.OutOfEnergy);
            GameHarness.RunFrames(2);
            Assert.Equal(panel.combatDeathText, panel.reasonText.text);

            // Quit ends the run: back at the main menu with no ship left.
            panel.transform.Find("Panel/QuitButton").GetComponent<Button>().onClick.Invoke();
            GameHarness.RunUntil(() => GameManager.Instance.IsInMainMenu);
            Assert.True(panel == null);
            Assert.True(UnityEngine.Object.FindObjectOfType<PlayerController>() == null);
        }

        [Fact]
        public void EmergencyBoostPaysShipEnergyDrawsTwoCardsAndRestoresShields()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Soldier", "Medic" }, "Raider");
            CombatUnit unit = Crew().Single(u => u.Character.Class.Name == "Soldier");
            PlayUntil(() => IsPlayerTurnOpen() && CombatManager.Instance.GetCurrentUnit() == unit, null);
            unit.Stats.SetBaseValue(StatType.Shields, 0f);
            int energy = GameManager.State.Energy;
            int hand = unit.Hand.Cards.Count;
            int deck = unit.Deck.Count;
            Assert.True(deck > 0);
            Assert.True(CombatUIManager.Instance.DrawCardButton.interactable);

            // The hand's boost button: a quarter of the ship's energy, two cards (as many as the
            // deck holds), half the shields back.
            CombatUIManager.Instance.DrawCardButton.onClick.Invoke();
            GameHarness.RunUntil(() => CombatUIManager.Instance.EndTurnButton.interactable, 120);

            Assert.Equal(energy - Stats.RoundToInt(GameManager.State.MaxEnergy * 0.25f), GameManager.State.Energy);
            Assert.Equal(hand + Math.Min(2, deck), unit.Hand.Cards.Count);
            Assert.Equal(deck - Math.Min(2, deck), unit.Deck.Count);
            Assert.Equal(unit.Stats[StatType.MaxShields] * 0.5f, unit.Stats[StatType.Shields]);
            Assert.False(unit.CanBoost);
            Assert.False(CombatUIManager.Instance.DrawCardButton.interactable);
        }

        [Fact]
        public void CardScriptReturningFalseFailsTheCard()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Medic", "Medic" }, "Drone");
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

        [Fact]
        public void TurnStartDrawsACardForOneEnergyAndRestRestoresShieldsAndEndsTheTurn()
        {
            var log = new List<string>();
            // Decks larger than the opening hand.
            StartBattle(log, new[] { "Medic", "Medic" }, EquipEngineerKit, "Raider");
            var atStart = new Dictionary<CombatUnit, int[]>();
            Events.OnTurnStarted += u => atStart[u] = new[] { u.Hand.Cards.Count, u.Deck.Count, GameManager.State.Energy };

            PlayUntil(() => IsPlayerTurnOpen() && atStart.ContainsKey(CombatManager.Instance.GetCurrentUnit()), null);

            // The turn opened with one card drawn from the deck for one energy.
            CombatUnit unit = CombatManager.Instance.GetCurrentUnit();
            int[] before = atStart[unit];
            Assert.Equal(before[0] + 1, unit.Hand.Cards.Count);
            Assert.Equal(before[1] - 1, unit.Deck.Count);
            Assert.Equal(before[2] - 1, GameManager.State.Energy);

            // The pointer over the drawn card, where the overlay canvas shows it on the screen
            // (its left part, over the card before it), zooms it.
            CardPanel drawn = CombatUIManager.Instance.TurnOrderPanel.HandPanel.CardPanels.Last();
            var corners = new Vector3[4];
            ((RectTransform)drawn.transform).GetWorldCorners(corners);
            Input.mousePosition = new Vector3(corners[0].x + 10f, corners[0].y + 10f, 0f);
            Assert.True(new Rect(0f, 0f, Screen.width, Screen.height).Contains(Input.mousePosition));
            GameHarness.RunUntil(() => drawn.IsZoomed, Frames);
            // Another card played and gone, the hand closes up under the pointer without a fault.
            CardPanel first = CombatUIManager.Instance.TurnOrderPanel.HandPanel.CardPanels.First();
            PlayUntil(() => first == null, unit, first.Card.Name);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));

            // Rest, through the action the controller reports to CombatManager (no button offers
            // it): five shields back and the turn is over.
            unit.Stats.SetBaseValue(StatType.Shields, 0f);
            CombatManager.Instance.ExecuteUnitAction(unit, new RestAction { unit = unit });
            Assert.Equal(5f, unit.Stats[StatType.Shields]);
            GameHarness.RunUntil(() => CombatManager.Instance.GetCurrentUnit() != unit, Frames);
            Assert.Contains("CombatManager: EndUnitTurn " + unit.Name, log);
        }

        [Fact]
        public void TurretDeployedByACardFightsOnTheUsersSideFromTheNextRound()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Medic", "Medic" }, EquipEngineerKit, "Raider");
            int round = 0;
            Events.OnRoundStarted += r => round = r;
            var played = new List<Tuple<CombatUnit, Card, CombatUnit[]>>();
            Events.OnCardPlayed += (unit, card, targets, others) => played.Add(Tuple.Create(unit, card, targets.ToArray()));

            PlayUntil(() => CombatManager.Instance.Units.Any(u => u.Summoner != null), null, "Deploy Turret");

            // Combat.SummonUnit: the turret joins its summoner's team, queued for the next round.
            CombatUnit turret = CombatManager.Instance.Units.Single(u => u.Summoner != null);
            int deployedIn = round;
            Assert.Equal("Turret", turret.Name);
            Assert.Equal(CombatTeam.Player, turret.Summoner.Team);
            Assert.Equal(CombatTeam.Player, turret.Team);
            Assert.Contains(turret, turret.Summoner.SummonedUnits);
            Assert.DoesNotContain(turret, CombatManager.Instance.TurnOrder);
            Assert.Contains(turret, CombatManager.Instance.NextRoundOrder);
            Assert.NotNull(CombatUIManager.Instance.TurnOrderPanel.GetUnitElement(turret));

            // Its behaviour tree zaps an enemy in a later round.
            PlayUntil(() => played.Any(p => p.Item1 == turret), null);
            var turn = played.First(p => p.Item1 == turret);
            Assert.Equal("Zap", turn.Item2.Name);
            Assert.Equal(CombatTeam.Enemy, Assert.Single(turn.Item3).Team);
            Assert.True(round > deployedIn);
        }

        [Fact]
        public void BarricadeSoaksHitsUntilItsHealthIsGoneThenBreaksAndRunsItsCallback()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Medic", "Medic" }, EquipEngineerKit, "Raider");

            PlayUntil(() => Crew().Any(u => u.Cover != null), null, "Barricade");

            // Combat.SummonCover with the card's 8 health, in front of the user.
            CombatUnit unit = Crew().Single(u => u.Cover != null);
            UnitCover cover = unit.Cover;
            float shieldsAtHit = 0f;
            float soaked = 0f;
            var hits = new List<Tuple<float, bool, float>>();
            Events.OnUnitsAttacked += (attacker, targets, card) => { if (targets.Contains(unit)) shieldsAtHit = unit.Stats[StatType.Shields]; };
            Events.OnAttackChainFinished += chain =>
            {
                var shots = chain.SelectMany(a => a.targets).Where(t => t.targetUnit == unit)
                    .SelectMany(t => t.attackResult.shotResults).Where(s => s.hit == HitResult.Hit).ToList();
                if (shots.Count > 0)
                {
                    soaked += shots.Sum(s => s.damage);
                    float recharged = unit.Stats[StatType.Shields] - (shieldsAtHit - shots.Sum(s => s.shieldDamage));
                    hits.Add(Tuple.Create(soaked, unit.Cover != null, recharged));
                }
            };

            PlayUntil(() => unit.Cover == null, null);

            // It stood while the hits added up to less than its health and broke on the hit that
            // used it up; its callback recharged 3 shields then.
            Assert.All(hits.Take(hits.Count - 1), h => Assert.Equal(Tuple.Create(true, 0f), Tuple.Create(h.Item1 < 8f && h.Item2, h.Item3)));
            Assert.Equal(Tuple.Create(true, false, 3f), Tuple.Create(hits.Last().Item1 >= 8f, hits.Last().Item2, hits.Last().Item3));
            GameHarness.RunFrames(60);
            Assert.True(cover == null);
        }

        [Fact]
        public void NanoSalveHealsAtEachTurnEndAndTicksOutWithItsView()
        {
            var log = new List<string>();
            StartBattle(log, new[] { "Medic", "Medic" }, c => { EquipEngineerKit(c); c.Health -= 10; }, "Raider");

            PlayUntil(() => Crew().Any(u => u.Effects.OfType<UnitEffect>().Any()), null, "Nano Salve");

            // unit:AddEffect("NanoSalve", 2, ...): its view follows the unit's view.
            CombatUnit unit = Crew().Single(u => u.Effects.OfType<UnitEffect>().Any());
            UnitEffect effect = unit.Effects.OfType<UnitEffect>().Single();
            UnitEffectView view = effect.view;
            Assert.Equal(2, effect.TurnsLeft);
            Assert.Equal(unit.View.transform, view.transform.parent);
            // Its icon shows on the unit's HUD.
            Assert.Single(unit.View.HUD.Icons.GetComponentsInChildren<StatusIcon>());
            float healthAtTurnEnd = 0f;
            var ticks = new List<Tuple<int, float>>();
            bool ended = false;
            Events.OnTurnEnded += u => { if (u == unit) healthAtTurnEnd = u.Stats[StatType.Health]; };
            Events.OnPostEffectTick += e => { if (e == effect) ticks.Add(Tuple.Create(effect.TurnsLeft, unit.Stats[StatType.Health] - healthAtTurnEnd)); };
            Events.OnUnitEffectEnded += e => ended |= e == effect;

            PlayUntil(() => ended, null);

            // Added on the user's own turn, the first tick is free; each tick heals 2.
            Assert.Equal(new[] { 2, 1, 0 }, ticks.Select(t => t.Item1));
            Assert.All(ticks, t => Assert.Equal(2f, t.Item2));
            Assert.DoesNotContain(effect, unit.Effects);
            GameHarness.RunFrames(1);
            Assert.True(view == null);
            Assert.Empty(unit.View.HUD.Icons.GetComponentsInChildren<StatusIcon>());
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
            NewGame(log, classes);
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

        private static void NewGame(List<string> log, string[] classes)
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
                    panel.transform.Find("NextClassButton").GetComponent<Button>().onClick.Invoke();
                }
            }
            creation.startButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
        }

        /// <summary>The tile the crew stood on before it stepped onto the enemy spawn.</summary>
        private static MapTile _previousTile;

        /// <summary>
        /// A new game (Soldier, Medic) launched to a generated derelict (GameManager.StartShip),
        /// the crew walked onto the nearest enemy spawn along a path that crosses no other tile
        /// contents, through PlayerController's own step loop: the spawn's encounter opens its room,
        /// its conversation calls StartCombat() and the fight starts when it ends. Returns the
        /// spawn's tile once the battle runs.
        /// </summary>
        private static MapTile StartBattleFromMap(List<string> log, Action<Character> prepare)
        {
            NewGame(log, new[] { "Soldier", "Medic" });
            UnityEngine.Random.InitState(Seed);
            GameManager.State.Starmap.Clear();
            StarmapGenerator.PopulateStarmap();
            GameManager.Instance.StartShip(GameManager.State.Starmap[0]);
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Map && !GameSceneManager.Instance.IsInTransition);
            if (prepare != null)
            {
                GameManager.State.Characters.ForEach(prepare);
            }
            return WalkIntoNearestSpawn();
        }

        /// <summary>
        /// Walks the crew onto the nearest enemy spawn of the ship's map, as above; returns the
        /// spawn's tile once the battle runs.
        /// </summary>
        private static MapTile WalkIntoNearestSpawn()
        {
            PlayerController player = GameManager.Player;
            var map = (Map)GameManager.Instance.MapView.Map;
            List<MapTile> path = map.Tiles.Where(t => t.GetContents<EnemySpawn>() != null)
                .Select(t =>
                {
                    var p = new List<MapTile>();
                    new TileMapPathfinder(map).FindPath(player.CurrentTile, t, p, PathFinderOptions.NoRestrictions);
                    p.Remove(player.CurrentTile);
                    return p;
                })
                .Where(p => p.Count > 0 && p.Take(p.Count - 1).All(t => t.Contents.Length == 0))
                .OrderBy(p => p.Count)
                .First();
            MapTile spawnTile = path[path.Count - 1];
            _previousTile = path.Count > 1 ? path[path.Count - 2] : player.CurrentTile;

            // One step per click on the next tile, as the player goes into the unexplored.
            foreach (MapTile step in path)
            {
                ShipJobsTests.WalkTo(step);
            }
            GameHarness.RunUntil(() => CombatManager.Instance.IsCombatActive, Frames);
            Assert.Equal(spawnTile, player.CurrentTile);
            Assert.Equal(ActiveScene.Combat, GameSceneManager.Instance.ActiveScene);
            return spawnTile;
        }

        /// <summary>
        /// The engineer kit in the tool slot, as the equipment panel puts a tool there: its deck
        /// holds Deploy Turret, Barricade and Nano Salve.
        /// </summary>
        private static void EquipEngineerKit(Character character)
        {
            character.Inventory.GetEquipment("Equipment_Tool").SetCoreMod(InventoryItem.CreateItemNamed("Engineer Kit"));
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
        /// Runs the battle until the condition holds. On each turn of the given crew member (any
        /// crew member when null) the first of the named cards it holds is played from the hand
        /// panel, a target it asks for picked in the target selector; every other player turn is
        /// ended with the End Turn button.
        /// </summary>
        private static void PlayUntil(Func<bool> condition, CombatUnit player, params string[] cardNames)
        {
            for (int i = 0; i < Frames && !condition(); i++)
            {
                if (CombatUIManager.Instance.ActiveSelector != null)
                {
                    PickTarget();
                }
                else if (IsPlayerTurnOpen())
                {
                    CombatUnit unit = CombatManager.Instance.GetCurrentUnit();
                    string card = cardNames.FirstOrDefault(n => unit.Hand.Cards.Any(c => c.Name == n && c.Enabled));
                    if ((player == null || unit == player) && card != null)
                    {
                        ClickCard(card);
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

        /// <summary>
        /// The player's pick: the pointer over the first living enemy's turn-order portrait makes
        /// it the selector's selection, then a click of the left mouse button on the next frame
        /// accepts it (TargetSelector.CheckInput).
        /// </summary>
        private static void PickTarget()
        {
            CombatUnit enemy = CombatManager.Instance.Units.First(u => u.Team == CombatTeam.Enemy && !u.IsDead);
            CombatUIManager.Instance.TurnOrderPanel.GetUnitElement(enemy).OnPointerEnter(null);
            GameHarness.RunFrames(2);
            Input.PressMouseButton(0);
        }

        private static void ClickCard(string cardName)
        {
            CardPanel card = CombatUIManager.Instance.TurnOrderPanel.HandPanel.CardPanels.First(p => p.Card.Name == cardName);
            card.GetComponent<Button>().onClick.Invoke();
        }
    }
}
