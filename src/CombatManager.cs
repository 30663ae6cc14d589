/*
 * Runs one battle at a time. Units are added or summoned onto the battlefield and kept in two
 * initiative-sorted lists: one for this round and one for the next. Each unit in turn is activated
 * through a controller, which calls back into ExecuteUnitAction and EndUnitTurn. A card's Lua
 * script calls AttackUnits or ApplyDamage, which queue entries on a shared attack chain. That
 * chain is later played out as a comic panel and per-unit damage numbers before the card counts as
 * finished. Turn flow moves through animation-completion and delayed callbacks rather than a loop,
 * and combat ends when a side has no living units or every living player unit has retreated.
 */
using DG.Tweening;
using Language.Lua;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace Derelicts {
    public class CombatManager : MonoBehaviour {
        /// <summary>
        /// CreateCover instantiates this prefab and expects a UnitCover component on its root
        /// object.
        /// </summary>
        public GameObject unitCoverPrefab;

        private const string unitResourcesPath = "UnitTemplates";

        /// <summary>
        /// Awake sets this for the first instance only, Instance fills it lazily, and OnDestroy
        /// clears it.
        /// </summary>
        private static CombatManager _instance;

        private Battlefield _battlefield;
        private int _roundNumber;
        private List<CombatUnit> _units;
        private List<CombatUnit> _defeatedEnemies;
        /// <summary>
        /// AddUnit pre-increments this, so the first unit added gets ID 1. EndCombat resets it to
        /// 0, so each battle numbers its units from 1 again. Summoned units take no number from it.
        /// </summary>
        private int _unitSerial;

        /// <summary>
        /// _turnOrder holds the units still to act this round, with the acting unit at index 0.
        /// _nextRoundOrder collects units that have finished their turn, in initiative order, and
        /// StartRound turns it into the next round's _turnOrder.
        /// </summary>
        private List<CombatUnit> _turnOrder;
        private List<CombatUnit> _nextRoundOrder;

        private CombatUnit _currentUnit;
        private Card _currentCard;
        private PlayCardAction _currentCardAction;
        /// <summary>
        /// Becomes true when the running card's completion has been handed to a later CardFinished
        /// call: its script attacked through AttackUnits, called SetAsyncAction, or queued a
        /// follow-up card. PlayCard then leaves the card state in place instead of finishing the
        /// card itself.
        /// </summary>
        private bool _currentActionIsAsync;
        /// <summary>
        /// The unit that started a retreat. While this is set, SelectUnit flags each unit it
        /// selects as retreated and ends combat once no living player unit is left unflagged.
        /// </summary>
        private CombatUnit _retreating;
        /// <summary>
        /// Stops EndUnitTurn from running twice for the same turn; SelectNextUnit clears it for the
        /// next unit.
        /// </summary>
        private bool _turnEnding = false;
        /// <summary>
        /// Set when an initiative modifier is added or on request. CardAnimationFinished checks it
        /// so the turn order is re-sorted once per card, not once per modifier.
        /// </summary>
        private bool _turnOrderNeedsSorting = false;

        /// <summary>
        /// Collects the units hit by AttackUnits or ApplyDamage during the current card, for the
        /// CardPlayed event. Both sets are cleared at the start of every card and every turn.
        /// </summary>
        private HashSet<CombatUnit> _lastCardAttackTargets;
        private HashSet<CombatUnit> _lastCardTargets;

        /// <summary>
        /// Fallback weapons for attackers without a matching weapon. They are built lazily by the
        /// getters below, shared through static fields, and destroyed in OnDestroy.
        /// </summary>
        private static Equipment _defaultRangedEquipment;
        private static Equipment _defaultMeleeEquipment;

        public CombatManager() {
        }

        public bool IsCombatActive {
            get; private set;
        }

        public Battlefield Battlefield {
            get { return _battlefield; }
        }

        public List<CombatUnit> Units {
            get { return _units; }
        }

        public List<CombatUnit> TurnOrder {
            get { return _turnOrder; }
        }

        public List<CombatUnit> NextRoundOrder {
            get { return _nextRoundOrder; }
        }

        public HashSet<CombatUnit> CardAttackTargets {
            get { return _lastCardAttackTargets; }
        }

        public HashSet<CombatUnit> CardTargets {
            get { return _lastCardTargets; }
        }

        // game start
        private void Awake() {
            // Only the first instance registers itself; a later instance keeps running, but
            // Instance still returns the first one.
            if (_instance == null) {
                _instance = this;
            }

            // disable the audiolistener on the combat camera when in normal game mode as to not cause this warning:
            // There are 2 audio listeners in the scene. Please ensure there is always exactly one audio listener in the scene.
            if (!GameSceneManager.Instance.combatTestMode) {
                // Outside test mode the scene must contain an object named CombatCamera, because
                // its AudioListener is looked up without a null check.
                var combatCameraObj = GameObject.Find("CombatCamera");
                Destroy(combatCameraObj.GetComponent<AudioListener>());
            }
        }

        public static CombatManager Instance {
            get {
                if (_instance == null) {
                    // Falls back to a scene search when Instance is read before Awake has run or
                    // after the registered instance was destroyed.
                    _instance = FindObjectOfType<CombatManager>();
                }
                return _instance;
            }
        }

        // start of combat
        void Start() {
            // Setup waits for OnScenesLoaded, which finds the Battlefield and subscribes to combat
            // events. AddUnit and StartCombat depend on both of these.
            GameSceneManager.Instance.OnScenesLoaded += OnScenesLoaded;
        }

        void OnDestroy() {
            // Undoes the subscriptions made in OnScenesLoaded. The default weapons are
            // ScriptableObjects created at runtime, so they are destroyed explicitly here.
            Events.OnUnitKilled -= OnUnitKilled;
            Events.OnStatModifierAdded -= OnStatModifierAdded;
            if (_defaultRangedEquipment != null) {
                Destroy(_defaultRangedEquipment);
            }
            if (_defaultMeleeEquipment != null) {
                Destroy(_defaultMeleeEquipment);
            }
            _instance = null;
        }

        private void OnScenesLoaded() {
            // Unsubscribes itself, so a later scene load does not rebuild the battlefield and wipe
            // the unit list.
            GameSceneManager.Instance.OnScenesLoaded -= OnScenesLoaded;

            CombatUIManager.Instance.TurnOrderPanel.Show(false);

            // load game datasets if not alrezeady loaded
            if (!Database.HasInstance()) {
                DatabaseManager.Load();
            }

            _battlefield = FindObjectOfType<Battlefield>();
            // The battlefield must be initialized before AddUnit places units in its columns.
            _battlefield.Initialize();

            Events.OnUnitKilled += OnUnitKilled;
            Events.OnStatModifierAdded += OnStatModifierAdded;

            // The attack chain and unit list are created here rather than in StartCombat, so
            // AddUnit must not run before scenes have finished loading.
            _attackChain = new List<AttackEntry>();
            _units = new List<CombatUnit>();
            // In test mode combat starts at once with the party from game state plus enemy
            // templates found in the scene; in normal mode nothing here starts combat.
            if (GameSceneManager.Instance.combatTestMode) {
                FindTestUnits();
                StartCombat();
            }
        }

        private void FindTestUnits() {
            // Player characters are added first, so they get the lowest IDs. Scene templates on
            // the player team are skipped, and the rest are added by ascending order field: orders
            // 2, 0, 1 are added as 0, 1, 2.
            foreach (var c in GameManager.State.Characters) {
                var unit = c.GetCombatUnit();
                AddUnit(unit, c.UnitView, c.CharacterMap);
            }

            var templates = FindObjectsOfType<UnitTemplate>().Where(t => t.team != CombatTeam.Player).ToArray();
            Array.Sort(templates, (a, b) => a.order.CompareTo(b.order));
            foreach (var t in templates) {
                this.AddUnit(t.GetUnit(), t.unitView, t.characterMap);
            }
        }

        /// <summary>
        /// Lets other code request the same re-sort that an added initiative modifier triggers; it
        /// takes effect after the current card's animations.
        /// </summary>
        public void TurnOrderNeedsSorting() {
            _turnOrderNeedsSorting = true;
        }

        /// <summary>
        /// Destroys every unit's view, drops its event handlers and empties the unit list. The turn
        /// order lists and defeated enemies are left untouched here; StartCombat rebuilds them.
        /// </summary>
        public void Reset() {

            foreach (var cu in _units) {
                this.Battlefield.RemoveUnit(cu);
                Destroy(cu.View.gameObject);
                cu.UnsubscribeEvents();
            }

            CombatUIManager.Instance.TurnOrderPanel.Clear();
            _units.Clear();
            _retreating = null;
        }

        // adds a unit to the game should be Player, Enemy or Summon
        public CombatUnit AddUnit(CombatUnit unit, GameObject viewPrefab, string characterMap) {
            // Initialization comes first. The unit then gets a new ID, its own view instance whose
            // name gains '#' and the ID, and a controller chosen by whether it has an AI script: a
            // plain PlayerUnitController, or an AIUnitController component on the view. Both kinds
            // of controller report back through ExecuteUnitAction and EndUnitTurn.
            unit.Initialize();

            // create unit or enemy's controller if they are human-controlled with a player neuro chip(eg. contractors), or Enemy AI
            unit.ID = ++_unitSerial;
            UnitView view = Instantiate(viewPrefab).GetComponent<UnitView>();
            view.characterMap = characterMap;
            view.gameObject.name = string.Format("{0}#{1}", view.gameObject.name, unit.ID);
            if (unit.AIScript == null) {
                unit.Controller = new PlayerUnitController();
                unit.Controller.Initialize(unit, ExecuteUnitAction, EndUnitTurn);
            }
            else {
                unit.Controller = view.gameObject.AddComponent<AIUnitController>();
                unit.Controller.Initialize(unit, ExecuteUnitAction, EndUnitTurn);
            }
            unit.Controller.SetUnitView(view);

            view.AddColliders();

            // attach controller UI elements

            unit.Controller.SetHandPanel(CombatUIManager.Instance.TurnOrderPanel.HandPanel);
            // Player units start in column 0 and every other team in column 3.
            Battlefield.AddUnitToColumn(unit, unit.Team == CombatTeam.Player ? 0 : 3);
            unit.CanBoost = true;
            CombatUIManager.Instance.SortUnitHUDs();

            // The unit joins _units only after its view, controller and battlefield slot exist, so
            // UnitAdded listeners see a fully set-up unit.
            _units.Add(unit);
            Events.UnitAdded(unit);
            return unit;
        }

        // removes a unit
        public void RemoveUnit(CombatUnit unit) {

            // Unlike OnUnitKilled, this leaves both turn order lists and the defeated-enemy list
            // untouched.
            Battlefield.RemoveUnit(unit);
            Destroy(unit.View.gameObject);
            CombatUIManager.Instance.TurnOrderPanel.RemoveUnit(unit);
            RemoveDefender(unit);
            _units.Remove(unit);
            unit.UnsubscribeEvents();
        }

        public void RemoveEnemyUnits() {
            // Enemies are collected first because RemoveUnit removes from _units, which must not
            // change while it is being enumerated.
            List<CombatUnit> units = new List<CombatUnit>();

            foreach (CombatUnit u in _units) {
                if (u.Team == CombatTeam.Enemy) {
                    units.Add(u);
                }
            }

            foreach (CombatUnit u in units) {
                RemoveUnit(u);
            }
        }

        public CombatUnit[] GetTaunters(CombatTeam team) {
            // Player units never count as taunters. For other teams, a unit taunts while its Taunt
            // stat is above zero.
            if (team == CombatTeam.Player) {
                return new CombatUnit[] { };
            }
            return _units.Where(u => u.Team == team && u.Stats.GetValue(StatType.Taunt) > 0).ToArray();
        }

        // removes a target from all defender lists
        private void RemoveDefender(CombatUnit unit) {
            // Every other unit drops the removed one from its Defenders list, so BuildAttack and
            // ApplyDamage cannot redirect a hit to a unit that has left combat.
            foreach (CombatUnit u in _units) {
                if (u == unit) {
                    continue;
                }

                u.Defenders.Remove(unit);
            }
        }

        private void DrawDebugCards() {
            // Each ForceCards component names a unit, matched case-insensitively, and card
            // database IDs to pull from that unit's deck into its hand. With discard set, hand
            // slot 0 is discarded before each forced card is added. IDs not found in the deck are
            // skipped, and the deck is reshuffled only if at least one card was drawn.
            ForceCards[] forceCards = GetComponents<ForceCards>();

            for (int fc = 0; fc < forceCards.Length; fc++) {
                ForceCards force = forceCards[fc];
                CombatUnit unit = _units.Find(u => u.Name.Equals(force.unitName, StringComparison.OrdinalIgnoreCase));
                bool drawn = false;
                if (unit != null) {
                    foreach (string cardId in force.cards) {
                        int index = unit.Deck.Cards.FindIndex(c => c.DatabaseID.ToString().Equals(cardId));

                        if (index != -1) {
                            if (force.discard) {
                                unit.Discard(0);
                            }

                            unit.Hand.AddCard(unit.Deck.DrawCard(index));
                            drawn = true;
                        }
                    }

                    if (drawn) {
                        unit.Deck.Shuffle();
                    }
                }
            }
        }

        public void StartCombat() {
            // The room UI stays locked for the whole battle; EndCombat unlocks it.
            if (UIManager.HasInstance) { UIManager.Instance.LockRoomUI(); }
            AssetLoader.LoadBundle("comicpaneleffects");
            AssetLoader.LoadAsset("comicpaneleffects", "_ComicPanelEffectsAtlas");
            DrawDebugCards();

            IsCombatActive = true;
            _roundNumber = 0;
            _turnOrder = new List<CombatUnit>();
            _nextRoundOrder = new List<CombatUnit>();
            _defeatedEnemies = new List<CombatUnit>();
            _lastCardAttackTargets = new HashSet<CombatUnit>();
            _lastCardTargets = new HashSet<CombatUnit>();

            AudioManager.Instance.PlayRandomMusic(GameManager.Instance.config.combatMusic, 2);

            foreach (var cu in _units) {
                cu.View.ShowHUD(true);
            }

            // Lua setup and the equipment and ability start scripts run before shields are filled,
            // so any MaxShields changes they make count towards the starting Shields value.
            LuaWrappers.SetupCombat();
            RunEquipmentScripts();
            RunAbilityScripts();

            foreach (CombatUnit u in _units) {
                u.Stats.SetBaseValue(StatType.Shields, u.Stats.GetValue(StatType.MaxShields));
                u.View.UpdateHealthBars();
            }

            CombatUIManager.Instance.TurnOrderPanel.SetUnits(_units);
            CombatUIManager.Instance.TurnOrderPanel.Show(true);
            CombatUIManager.Instance.EnableUnitIndicator(true);
            _nextRoundOrder.AddRange(_units);
            // The first round is ordered by highest Initiative first. Equal initiatives are
            // settled by a random coin flip, so tied units can come out in either order from
            // battle to battle.
            _nextRoundOrder.Sort((u1, u2) => {
                if (u1.Stats[StatType.Initiative] > u2.Stats[StatType.Initiative]) {
                    return -1;
                }
                else if (u1.Stats[StatType.Initiative] < u2.Stats[StatType.Initiative]) {
                    return 1;
                }
                else if (u1 != u2) {
                    return UnityEngine.Random.value < 0.5f ? -1 : 1;
                }

                return 0;
            });
            StartRound();
        }

        /// <summary>
        /// Built once and then shared by every attacker that lacks a matching weapon; BuildAttack
        /// falls back to these when it could not choose any equipment.
        /// </summary>
        public static Equipment GetDefaultRangedEquipment() {
            if (_defaultRangedEquipment == null) {
                _defaultRangedEquipment = ScriptableObject.CreateInstance<Equipment>();
                InventoryItem item = InventoryItem.CreateItemNamed("DefaultRangedWeapon");
                _defaultRangedEquipment.Mods = new InventoryItem[] { item };
                _defaultRangedEquipment.Initialize(3);
            }
            return _defaultRangedEquipment;
        }

        public static Equipment GetDefaultMeleeEquipment() {
            if (_defaultMeleeEquipment == null) {
                _defaultMeleeEquipment = ScriptableObject.CreateInstance<Equipment>();
                InventoryItem item = InventoryItem.CreateItemNamed("DefaultMeleeWeapon");
                _defaultMeleeEquipment.Mods = new InventoryItem[] { item };
                _defaultMeleeEquipment.Initialize(3);
            }
            return _defaultMeleeEquipment;
        }

        /// <summary>
        /// Re-sorts both lists by Initiative, highest first. In the current round only the units
        /// after index 0 are sorted, and the acting unit is put back in front. Ties keep their
        /// previous relative order by comparing old indices. Example: A acting, B 5, C 7, D 5
        /// becomes A, C, B, D.
        /// </summary>
        private void UpdateTurnOrder() {
            List<CombatUnit> currentOrder = new List<CombatUnit>();
            bool currentInFront = _turnOrder.Count > 0 && _turnOrder[0] == _currentUnit;
            for (int i = currentInFront ? 1 : 0; i < _turnOrder.Count; i++) {
                currentOrder.Add(_turnOrder[i]);
            }

            currentOrder.Sort((u1, u2) => {
                if (u1.Stats[StatType.Initiative] > u2.Stats[StatType.Initiative]) {
                    return -1;
                }
                else if (u1.Stats[StatType.Initiative] < u2.Stats[StatType.Initiative]) {
                    return 1;
                }
                else if (u1 != u2) {
                    return _turnOrder.IndexOf(u1).CompareTo(_turnOrder.IndexOf(u2));
                }
                return 0;
            });
            if (currentInFront) {
                currentOrder.Insert(0, _currentUnit);
            }
            _turnOrder = currentOrder;

            // The next-round list is re-sorted the same way, so units that have already acted also
            // move if their initiative changed.
            List<CombatUnit> nextOrder = new List<CombatUnit>(_nextRoundOrder);
            nextOrder.Sort((u1, u2) => {
                if (u1.Stats[StatType.Initiative] > u2.Stats[StatType.Initiative]) {
                    return -1;
                }
                else if (u1.Stats[StatType.Initiative] < u2.Stats[StatType.Initiative]) {
                    return 1;
                }
                else if (u1 != u2) {
                    return _nextRoundOrder.IndexOf(u1).CompareTo(_nextRoundOrder.IndexOf(u2));
                }
                return 0;
            });
            _nextRoundOrder = nextOrder;
        }

        /// <summary>
        /// For every equipped mod with a ScriptsProperty, this first runs its start-of-combat Lua
        /// text inside a do...end block, with the owning unit set as current. It then calls the
        /// mod's named start function with the unit and the item. Either step is skipped when its
        /// text is empty, and a name that does not resolve to a Lua function is ignored.
        /// </summary>
        void RunEquipmentScripts() {
            foreach (var u in _units) {
                foreach (Equipment equipment in u.Inventory.Equipment) {
                    if (equipment == null) {
                        continue;
                    }

                    foreach (InventoryItem mod in equipment.Mods) {
                        if (mod == null) {
                            continue;
                        }

                        ScriptsProperty property = mod.GetProperty<ScriptsProperty>(false);
                        if (property != null) {
                            string startCombatScript = property.OnStartCombatScript;
                            if (!string.IsNullOrEmpty(startCombatScript)) {
                                LuaCombat.UpdateCurrentUnit(u);
                                string lua = string.Format("do\n{0}\nend\n", startCombatScript);
                                Lua.Run(lua);
                            }

                            if (!string.IsNullOrEmpty(property.OnStartCombatFunction)) {
                                var function = Lua.Environment.GetValue(property.OnStartCombatFunction) as LuaFunction;
                                if (function != null) {
                                    function.Invoke(LuaWrappers.Unit(u), LuaWrappers.InventoryItem(mod));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only player units run ability start functions. The callback owner and the current
        /// ability are set around each call, so any handlers the function registers are attributed
        /// to this unit and ability; both are cleared after the loop.
        /// </summary>
        void RunAbilityScripts() {
            foreach (var u in _units) {
                if (u.Team != CombatTeam.Player) {
                    continue;
                }
                LuaEvents.callbackOwnerUnit = u;
                foreach (OwnedAbility abil in u.Character.Abilities.Values) {
                    var f = Lua.Environment.GetValue(abil.ability.LuaStartFunction) as LuaFunction;
                    if (f != null) {
                        LuaCombat.SetCallbackOwner(new AbilityModifier { Description = abil.ability.Name });
                        LuaWrappers.PushCurrentAbility(abil.ability, abil.rank);
                        f.Invoke(LuaWrappers.Unit(u), new LuaNumber(abil.rank));
                        LuaWrappers.PopCurrentAbility();
                    }
                }
            }
            LuaCombat.SetCallbackOwner(null);
            LuaEvents.callbackOwnerUnit = null;
        }

        // ends the combat instance and return the user back to their previous screen
        public void EndCombat(CombatEnd result) {

            // Clearing the current unit first means no further turn logic refers to a unit from
            // this battle.
            _currentUnit = null;

            // Each unit's health is written back to its character, rounded and clamped at 0, so
            // the party keeps the damage it took. Covers are removed before the units are left
            // behind.
            foreach (CombatUnit u in _units) {

                if (u.Cover != null) {
                    u.Cover.Remove();
                }

                if (u.Character != null) {
                    u.Character.Health = Stats.RoundToInt(u.Stats[StatType.Health]);
                    if (u.Character.Health < 0) {
                        u.Character.Health = 0;
                    }
                }
            }

            // All Lua callbacks are dropped, so no handler registered during this battle fires in
            // a later one.
            LuaEvents.RemoveAllCallbacks();
            CombatUIManager.Instance.ShowCombatUI(false, true);
            CombatUIManager.Instance.EnableUnitIndicator(false);
            if (UIManager.HasInstance) { UIManager.Instance.UnlockRoomUI(); }
            IsCombatActive = false;
            _unitSerial = 0;

            AssetLoader.UnloadBundle("comicpaneleffects");
            AssetLoader.UnloadBundle("comicpaneleffectsatlas");

            // return to room if not doing testing
            if (!GameSceneManager.Instance.combatTestMode) {
                // Outside test mode, the outcome and the list of enemies killed are passed to the
                // player object.
                CombatResult combatStateResult = new CombatResult();
                combatStateResult.result = result;
                combatStateResult.defeatedEnemies = _defeatedEnemies;
                GameManager.Player.EndCombat(combatStateResult);
            }
        }

        /// <summary>
        /// The units queued during the previous round become this round's order, and the queue
        /// starts empty again. Each living unit is allowed to act. If the order is empty, no unit
        /// is selected and only a log message is written.
        /// </summary>
        private void StartRound() {
            _roundNumber++;
            Debug.Log("CombatManager: StartRound " + _roundNumber);

            _turnOrder = new List<CombatUnit>(_nextRoundOrder);
            _nextRoundOrder.Clear();

            CombatUIManager.Instance.TurnOrderPanel.StartRound(_roundNumber, _turnOrder);

            foreach (CombatUnit unit in _turnOrder) {
                if (!unit.IsDead) {
                    unit.CanPlayThisTurn = true;
                }
            }

            Events.RoundStarted(_roundNumber);

            if (_turnOrder.Count > 0) {
                SelectNextUnit();
            }
            else {
                Debug.Log("StartRound: No units to select from");
            }
        }

        /// <summary>
        /// Marks the running card as finishing later through CardFinished; AttackUnits calls this
        /// for every attack.
        /// </summary>
        public void SetAsyncAction() {
            _currentActionIsAsync = true;
        }

        public CombatUnit GetCurrentUnit() {
            return _currentUnit;
        }

        public Card GetCurrentCard() {
            return _currentCard;
        }

        // selects the next unit based on next order AI or load player hand cards
        public void SelectNextUnit() {
            // Defeat is checked before victory, so if neither side has a living unit the result is
            // GameOver. With both sides alive, the front of _turnOrder acts next, or the round
            // ends once that list is empty.
            Debug.Log("CombatManager: SelectNextUnit");
            _turnEnding = false;
            if (_currentUnit != null && !_currentUnit.IsDead) {
                _currentUnit.Controller.Deactivate();
            }

            // if there aren't any more units on the player's team, they lose
            CombatUnit playerUnit = _units.Find(u => u.Team == CombatTeam.Player && !u.IsDead);
            if (playerUnit == null) {
                Debug.Log("Player dead, game over");
                EndCombat(CombatEnd.GameOver);
                return;
            }
            CombatUnit enemyUnit = _units.Find(u => u.Team == CombatTeam.Enemy && !u.IsDead);
            if (enemyUnit == null) {
                Debug.Log("Enemies dead, yay");
                EndCombat(CombatEnd.PlayerWon);
                return;
            }

            // if there isn't anyone to pick, go to the next round
            if (_turnOrder.Count == 0) {
                EndRound();
                return;
            }

            SelectUnit(_turnOrder[0]);
        }

        public void SelectUnit(CombatUnit unit) {
            Debug.Log("CombatManager: SelectUnit " + unit.Name);
            if (_currentUnit != null) {
                _currentUnit.Controller.Deactivate();
            }

            // During a retreat every selected unit is flagged, whatever its team. CheckRetreat
            // looks only at player units, so combat ends once every living player unit has come up
            // in the order since the retreat began.
            if (_retreating != null) {
                unit.HasRetreated = true;
                if (CheckRetreat()) {
                    Debug.Log("Player escaped");
                    EndCombat(CombatEnd.PlayerEscaped);
                    return;
                }
            }

            _currentUnit = unit;
            _currentActionIsAsync = false;

            LuaCombat.UpdateCurrentUnit(_currentUnit);

            unit.Controller.Activate();

            // The turn start is wrapped so it can wait for start-of-turn animations. AI units
            // begin after a short delay, player units end their turn at once while a retreat is
            // under way, and other player units start normally.
            var startUnitAction = new Action(() => {
                if (unit.Controller is AIUnitController) {
                    DOVirtual.DelayedCall(0.4f, unit.Controller.StartTurn);
                }
                else if (unit.Team == CombatTeam.Player && _retreating != null) {
                    EndUnitTurn(unit);
                }
                else {
                    unit.Controller.StartTurn();
                }
            });

            // The chain is cleared before TurnStarted, so the only entries checked below are
            // attacks or damage raised by start-of-turn handlers.
            _attackChain.Clear();
            _lastCardAttackTargets.Clear();
            _lastCardTargets.Clear();

            Events.TurnStarted(unit);

            AnimationManager.Instance.StartAnimationBlock();
            // Start-of-turn damage is shown in one of two ways. If the first entry bypasses the
            // hit check, as ApplyDamage entries do, plain unit results are shown; otherwise
            // ShowAttackResults runs. A unit that dies from this damage never starts its turn.
            if (_attackChain.Count > 0) {
                if (_attackChain[0].attack.bypassHitCheck) {
                    ShowUnitResults();
                }
                else {
                    ShowAttackResults();
                }

                if (!unit.IsDead) {
                    AnimationManager.Instance.WaitForCompletion(startUnitAction);
                }
            }
            else {
                AnimationManager.Instance.WaitForCompletion(startUnitAction, 0.5f);
            }
        }

        // returns true if the unit list of the human player does not contain any units that have not retreated yet
        private bool CheckRetreat() {
            // Dead units are ignored, so a party whose only unflagged members are dead also counts
            // as escaped.
            foreach (var u in _units) {
                if (u.Team == CombatTeam.Player && !u.IsDead && !u.HasRetreated) {
                    return false;
                }
            }
            return true;
        }

        // logic type for different Unit Actions i.e; Play Card Action, Rest Action and Retreat Action
        public void ExecuteUnitAction(CombatUnit unit, UnitAction action) {
            Debug.Log("CombatManager: ExecuteUnitAction " + action);
            // PlayCard takes over the rest of the turn flow. Rest heals and ends the turn at once,
            // and Retreat ends it through StartRetreat. Any other action type does nothing and
            // leaves the turn open.
            if (action is PlayCardAction) {
                PlayCard((PlayCardAction)action);
            }
            else if (action is RestAction) {
                unit.Heal(5, 0);
                EndUnitTurn(unit);
            }
            else if (action is RetreatAction) {
                StartRetreat(unit);
            }
        }

        public void EndUnitTurn(CombatUnit unit) {
            // Ignores stale calls from a unit that is not the current one, and repeated calls
            // while the current turn is already ending.
            if (unit != _currentUnit || _turnEnding) {
                return;
            }
            Debug.Log("CombatManager: EndUnitTurn " + unit.Name);

            _turnEnding = true;
            unit.Controller.Deactivate();
            AnimationManager.Instance.StartAnimationBlock();
            // The rest of the turn-end work runs only after the running animations finish.
            AnimationManager.Instance.WaitForCompletion(
                () => {
                    Events.TurnEnded(unit);

                    // re-add the unit to turn order if delayed
                    var delayUnit = true;
                    // A negative DelayTurn moves the unit back within this round instead of to the
                    // next one. The unit leaves index 0 and is reinserted at -DelayTurn - 1,
                    // capped at the last slot. Example: DelayTurn -3 with five units gives index
                    // 2, so two units act before this one comes up again. The stat is reset to 0
                    // so the delay applies only once.
                    if (_currentUnit != null && _currentUnit.Stats[StatType.DelayTurn] < 0 && !unit.IsDead) {
                        int delay = -(int)_currentUnit.Stats[StatType.DelayTurn] - 1;
                        int afterIndex = Mathf.Min(delay, _turnOrder.Count - 1);
                        _turnOrder.RemoveAt(0);
                        _turnOrder.Insert(afterIndex, _currentUnit);
                        CombatUIManager.Instance.TurnOrderPanel.Layout();
                        _currentUnit.Stats.SetBaseValue(StatType.DelayTurn, 0);
                        delayUnit = false;
                    }

                    // Effects and modifiers tick only for a living current unit. A delayed unit
                    // still ticks, but it is neither moved to the next round nor barred from
                    // acting.
                    bool processedAttacks = false;

                    if (_currentUnit != null && !_currentUnit.IsDead) {
                        _attackChain.Clear();
                        _lastCardAttackTargets.Clear();
                        _lastCardTargets.Clear();

                        _currentUnit.TickEffects();
                        _currentUnit.Stats.TickModifiers();

                        // A unit that was not delayed is done for the round: it cannot act again
                        // and is queued into the next round by initiative.
                        if (delayUnit && _currentUnit != null) {
                            _currentUnit.CanPlayThisTurn = false;
                            if (!_currentUnit.IsDead) {
                                MoveUnitToNextRound(_currentUnit);
                            }
                        }

                        // Ticking effects may have damaged units. Those results are shown before
                        // the next unit is picked; with nothing to show, the next unit is picked
                        // directly.
                        if (_attackChain.Count > 0) {
                            processedAttacks = true;
                            AnimationManager.Instance.StartAnimationBlock();
                            ShowUnitResults();
                            AnimationManager.Instance.WaitForCompletion(SelectNextUnit);
                        }
                    }

                    if (!processedAttacks) {
                        SelectNextUnit();
                    }
                }, 1f
            );
        }

        /// <summary>
        /// Inserts the unit into the next-round list among units of equal initiative, then removes
        /// it from this round. firstIndex is the first slot with initiative at or below the unit's,
        /// and lastIndex the first slot strictly below it. With no such slot the unit goes last;
        /// with no ties it goes at firstIndex. Otherwise Random.Range picks from firstIndex up to,
        /// but not including, lastIndex. Example: 8, 5, 5, 3 and a unit of 5 give index 1 or 2.
        /// </summary>
        private int MoveUnitToNextRound(CombatUnit unit) {
            int firstIndex = -1;
            int lastIndex = -1;

            float unitInit = unit.Stats[StatType.Initiative];

            for (int i = 0; i < _nextRoundOrder.Count; i++) {
                if (firstIndex == -1 && _nextRoundOrder[i].Stats[StatType.Initiative] <= unitInit) {
                    firstIndex = i;
                }

                if (lastIndex == -1 && _nextRoundOrder[i].Stats[StatType.Initiative] < unitInit) {
                    lastIndex = i;
                }
            }

            int finalIndex = -1;
            if (firstIndex == -1) {
                _nextRoundOrder.Add(unit);
                finalIndex = _nextRoundOrder.Count;
            }
            else if (firstIndex == lastIndex) {
                finalIndex = firstIndex;
                _nextRoundOrder.Insert(finalIndex, unit);
            }
            else {
                // Every unit from firstIndex onward ties with this one, so the list length becomes
                // the upper bound. Example: 8, 5, 5 and a unit of 5 give firstIndex 1, bound 3, so
                // index 1 or 2.
                if (lastIndex == -1) {
                    lastIndex = _nextRoundOrder.Count;
                }

                finalIndex = UnityEngine.Random.Range(firstIndex, lastIndex);
                _nextRoundOrder.Insert(finalIndex, unit);
            }

            _turnOrder.Remove(unit);
            return finalIndex;
        }

        /// <summary>
        /// Pushes a unit back numPositions places within whichever list holds it, checking this
        /// round's list first. The new index is clamped to the last slot: index 1 in a list of four
        /// with numPositions 5 lands at index 3. A unit in neither list is left alone.
        /// </summary>
        public void DelayUnit(CombatUnit unit, int numPositions) {
            int index = _turnOrder.IndexOf(unit);
            if (index == -1) {
                index = _nextRoundOrder.IndexOf(unit);
                if (index == -1) {
                    return;
                }

                int destIndex = Mathf.Min(index + numPositions, _nextRoundOrder.Count - 1);
                _nextRoundOrder.RemoveAt(index);
                _nextRoundOrder.Insert(destIndex, unit);
            }
            else {
                int destIndex = Mathf.Min(index + numPositions, _turnOrder.Count - 1);
                _turnOrder.RemoveAt(index);
                _turnOrder.Insert(destIndex, unit);
            }

            CombatUIManager.Instance.TurnOrderPanel.Layout();
        }

        private void OnStatModifierAdded(CombatUnit unit, StatModifier mod) {
            if (mod.StatType == StatType.Initiative) {
                _turnOrderNeedsSorting = true;
            }
        }

        /// <summary>
        /// Units no longer in _units are ignored, so a second kill event for the same unit does
        /// nothing.
        /// </summary>
        private void OnUnitKilled(CombatUnit unit) {
            if (_units.IndexOf(unit) == -1) {
                return;
            }

            // Only enemies are recorded; EndCombat passes this list on in the CombatResult.
            if (unit.Team == CombatTeam.Enemy) {
                _defeatedEnemies.Add(unit);
            }

            // remove unit from list so we don't count its action while ending the turn, if necessary

            _units.Remove(unit);

            // Removing the unit from both order lists keeps it from being selected again.
            _turnOrder.Remove(unit);
            _nextRoundOrder.Remove(unit);

            _battlefield.RemoveUnit(unit);
            RemoveDefender(unit);
            CombatUIManager.Instance.TurnOrderPanel.RemoveUnit(unit);

            if (unit.Cover != null) {
                unit.Cover.Remove();
            }

            // If this kill left a side with no living units and the dead unit was not the acting
            // one, the acting unit's turn is ended so SelectNextUnit can end combat. When the
            // acting unit itself died, this handler leaves its turn alone.
            CombatUnit playerUnit = _units.Find(u => u.Team == CombatTeam.Player && !u.IsDead);

            if (playerUnit == null && unit != _currentUnit) {
                EndUnitTurn(_currentUnit);
                return;
            }

            CombatUnit enemyUnit = _units.Find(u => u.Team == CombatTeam.Enemy && !u.IsDead);

            if (enemyUnit == null && unit != _currentUnit) {
                EndUnitTurn(_currentUnit);
                return;
            }
        }

        // end both rounds and fire an event that states this
        public void EndRound() {
            // Raises RoundEnded and starts the next round after a one-second delay.
            Debug.Log("CombatManager: EndRound");
            Events.RoundEnded(_roundNumber);
            CombatUIManager.Instance.TurnOrderPanel.EndRound();
            DOVirtual.DelayedCall(1, StartRound);
        }

        public void StartRetreat(CombatUnit unit) {
            // Only the first retreat request counts. The current turn ends at once, and every
            // player unit selected afterwards ends its turn as soon as it is selected.
            if (_retreating != null) {
                return;
            }

            _retreating = unit;
            EndUnitTurn(_currentUnit);
        }

        /// <summary>
        /// Resets the per-card state, then runs the card's Lua script inside a do...end block.
        /// Before that, its placeholders are expanded with the ability rank for ability cards and
        /// with the unit's stats plus equipment bonus attack stats. If the script made the action
        /// async, CardFinished completes the card later; otherwise it finishes here.
        /// </summary>
        public void PlayCard(PlayCardAction action) {
            Debug.Log("CombatManager: PlayCard " + action.unit + " " + action.card.Name + " " + action.cardIndex);

            // Cleared so that only initiative changes made while this card resolves trigger a
            // re-sort in CardAnimationFinished.
            _turnOrderNeedsSorting = false;

            _attackChain.Clear();
            _lastCardAttackTargets.Clear();
            _lastCardTargets.Clear();

            _currentCardAction = action;
            _currentActionIsAsync = false;
            _currentCard = action.card;
            LuaCombat.UpdateCurrentCard(_currentCard);

            Events.PlayingCard(action.unit, action.card);

            string script = string.Format("do\n{0}\nend\n", action.card.Script);
            var characterAbility = _currentCard.Source as CharacterAbility;
            if (characterAbility != null) {
                script = characterAbility.ExpandValues(script, _currentUnit.Character.GetAbilityRank(characterAbility), false);
            }

            // Cloned so that adding the equipment bonus for placeholder expansion leaves the
            // unit's real stats unchanged.
            Stats effectiveStats = action.unit.Stats.Clone();
            effectiveStats.AddStats(action.unit.Inventory.GetBonusAttackStats());
            script = _currentCard.ExpandValues(script, effectiveStats, false);

            Lua.Result r = Lua.Run(script);

            // On the synchronous path exactly one outcome applies. An explicit false return fails
            // the card. Chain entries, which can only come from ApplyDamage because it does not
            // mark the action async, go through ShowAttackResults. Otherwise the card succeeds
            // with nothing to show.
            if (!_currentActionIsAsync) {
                if (r.HasReturnValue && r.luaValue is LuaBoolean && !r.AsBool) {
                    _currentUnit.Controller.CardFinished(false, action);
                }
                else if (_attackChain.Count > 0) {
                    AnimationManager.Instance.StartAnimationBlock();
                    ShowAttackResults();
                }
                else {
                    _currentUnit.Controller.CardFinished(true, action);
                    CardAnimationFinished();
                }

                // Card state is cleared only on the synchronous path; an async card keeps it for
                // CardFinished and CardAnimationFinished.
                _currentCard = null;
                LuaCombat.UpdateCurrentCard(null);
                _currentCardAction = null;
            }
        }

        /// <summary>
        /// Tells the controller that a card of nextCardType is queued for the current action. It
        /// marks the action async, so the card completes through CardFinished, and clears the card
        /// prompt.
        /// </summary>
        public void CardQueued(CardType nextCardType) {
            _currentActionIsAsync = true;
            _currentUnit.Controller.CardQueued(_currentCardAction, nextCardType);
            CombatUIManager.Instance.SetCardPrompt(null);
        }

        /// <summary>
        /// Completes an async card; synchronous cards ignore this call apart from the prompt reset.
        /// Bonus stats are dropped first, so they cannot carry over into the next attack. A
        /// successful card with attack entries goes through ShowAttackResults. Otherwise the
        /// controller is told the outcome: success runs CardAnimationFinished after animations, and
        /// failure cancels the animation block.
        /// </summary>
        public void CardFinished(bool success) {
            _bonusStats = null;
            if (_currentActionIsAsync) {
                AnimationManager.Instance.StartAnimationBlock();
                if (success && _attackChain.Count > 0) {
                    ShowAttackResults();
                }
                else {
                    _currentUnit.Controller.CardFinished(success, _currentCardAction);

                    if (success) {
                        AnimationManager.Instance.WaitForCompletion(CardAnimationFinished, 0.5f);
                    }
                    else {
                        AnimationManager.Instance.CancelAnimationBlock();
                    }
                }
            }
            CombatUIManager.Instance.SetCardPrompt(null);
        }

        /// <summary>
        /// Final step of every card. Initiative changes are applied to the order first, then the
        /// controller and CardPlayed listeners are notified. Temporary modifiers are removed from
        /// all units only after that, so listeners still see the stats as they were during the
        /// card.
        /// </summary>
        private void CardAnimationFinished() {
            if (_turnOrderNeedsSorting) {
                UpdateTurnOrder();
                CombatUIManager.Instance.TurnOrderPanel.Layout();
            }

            _currentUnit.Controller.CardAnimationFinished(_currentCardAction);

            Events.CardPlayed(_currentUnit, _currentCardAction.card, _lastCardAttackTargets, _lastCardTargets);

            foreach (var u in _units) {
                u.Stats.RemoveTemporaryModifiers();
            }

            _currentCard = null;
            LuaCombat.UpdateCurrentCard(null);
        }

        // function to create new attack stats for shots with different multipliers
        Stats[] _bonusStats;

        /// <summary>
        /// Per-shot stats for the next BuildAttack, where entry i applies to the i-th target.
        /// AttackUnits clears them after building its attack, and CardFinished clears them too.
        /// </summary>
        public void SetBonusAttackStats(Stats[] stats) {
            _bonusStats = stats;
        }

        /// <summary>
        /// Builds a preview attack for the current card and returns one tooltip string per target,
        /// or null when no attack card is active. Lines appear only when they matter. Example: 80
        /// to-hit, 10 evade, 2 shots, 4-6 damage and 2 armor give '80% To Hit', '10% Evade', '2 x
        /// 4-6 DMG', a blank line, then '2 Armor'.
        /// </summary>
        public string[] GetAttackPopupDetails(List<CombatUnit> targets) {
            if (_currentCard == null || !_currentCard.IsAttack) {
                return null;
            }

            // Building the preview runs the same PreAttack handlers and status-effect functions as
            // a real attack. A target with defenders is previewed as a randomly chosen defender.
            var attack = BuildAttack(_currentUnit, targets.ToArray(), null, _currentCard);
            var result = new string[targets.Count];

            for (int t = 0; t < attack.targets.Count; t++) {
                CombatUnit u = attack.targets[t].targetUnit;
                float toHit = attack.targets[t].attackStats.GetToHitChance(_currentCard);
                float evade = u.Stats.GetEvasionChance(_currentCard);
                int shots = attack.targets[t].attackStats.GetTotalNumberOfAttacks(_currentCard.IsMultiHit);

                float damageMin, damageMax;
                Stats.CalculateAttackDamage(attack, u, attack.targets[t].attackStats, out damageMin, out damageMax);

                var sb = new StringBuilder();
                if (toHit < 100) {
                    sb.Append(string.Format("{0}% To Hit\n", toHit));
                }
                if (evade > 0) {
                    sb.Append(string.Format("{0}% Evade\n", evade));
                }
                if (shots > 1) {
                    sb.Append(string.Format("{0} x ", shots));
                }

                sb.Append(damageMin);
                if (damageMax > damageMin) {
                    sb.Append(string.Format("-{0}", damageMax));
                }
                if (attack.targets[t].attackStats[StatType.ShieldDamageOnly] > 0) {
                    sb.Append(" Shield");
                }
                sb.Append(" DMG\n");
                int shieldChance = Stats.RoundToInt(attack.targets[t].attackStats[StatType.ShieldDamage]);
                if (shieldChance > 0) {
                    sb.Append(string.Format("+{0}% Shield Dmg\n", shieldChance));
                }

                float focus = attack.attacker.GetFocusForTarget(u);
                if (focus > 0) {
                    sb.Append(string.Format("{0} Focus\n", focus));
                }

                float dmgResist = Stats.RoundToInt(u.Stats[StatType.DamageResistance]);
                float armor = Stats.RoundToInt(u.Stats[StatType.Armor]);
                if (dmgResist > 0 || armor > 0) {
                    if (dmgResist > 0) {
                        sb.Append(string.Format("\n{0}% Dmg Resist", dmgResist));
                    }

                    // Armor is left out for shield-only attacks, which the damage line marks with
                    // ' Shield'.
                    if (armor > 0 && attack.targets[t].attackStats[StatType.ShieldDamageOnly] == 0) {
                        sb.Append(string.Format("\n{0} Armor", armor));
                    }
                }

                result[t] = sb.ToString();
            }

            return result;
        }

        // constructs a basic Attack with the appropriate stats for each target
        public Attack BuildAttack(CombatUnit attacker, CombatUnit[] targets, Stats[] addedStats = null, Card attackCard = null, WeaponType weaponType = WeaponType.None) {
            // The card falls back from the argument to the current card, and then to LuaCombat's
            // original card.
            var attack = new Attack();
            attack.card = attackCard;
            if (attack.card == null) {
                attack.card = GetCurrentCard();
            }
            if (attack.card == null) {
                attack.card = LuaCombat.GetOriginalCard();
            }

            // equipment

            Equipment rangedEquipment = attacker.Inventory.GetBestWeapon("Equipment_Weapon_Ranged");
            Equipment meleeEquipment = attacker.Inventory.GetBestWeapon("Equipment_Weapon_Melee");

            // With an explicit weapon type, the attacker's best weapon of that kind is used.
            // Otherwise the card's source equipment is used, or else the best melee or ranged
            // weapon matching the card.
            if (weaponType == WeaponType.Ranged) {
                if (rangedEquipment != null) {
                    attack.equipment = rangedEquipment;
                }
            }
            else if (weaponType == WeaponType.Melee) {
                if (meleeEquipment != null) {
                    attack.equipment = meleeEquipment;
                }
            }
            else {
                attack.equipment = attack.card.Source as Equipment;
                if (attack.equipment == null) {
                    attack.equipment = attack.card.IsMelee ? meleeEquipment : rangedEquipment;
                }
            }

            // The default ranged weapon is used when ranged was requested or the card is not
            // melee. A melee card with a melee request or no request gets the default melee
            // weapon.
            if (attack.equipment == null) {
                if (weaponType == WeaponType.Ranged || !attack.card.IsMelee) {
                    attack.equipment = GetDefaultRangedEquipment();
                }
                else {
                    attack.equipment = GetDefaultMeleeEquipment();
                }
            }
            // Base stats are layered in order: the weapon, then equipment bonus attack stats, the
            // caller's added stats, the attacker's stats and finally the card's stats.
            attack.baseAttackStats = attack.equipment.GetAttackStats();

            // stats

            attack.baseAttackStats.AddStats(attacker.Inventory.GetBonusAttackStats());

            if (addedStats != null) {
                foreach (Stats s in addedStats) {
                    attack.baseAttackStats.AddStats(s);
                }
            }

            attack.baseAttackStats.AddStats(attacker.Stats);
            attack.baseAttackStats.AddStats(attack.card.Stats);

            // While the attacker's Fear stat is above zero, every attack gets a fixed to-hit
            // penalty and a misfire bonus.
            if (attacker.Stats[StatType.Fear] > 0) {
                attack.baseAttackStats.AddStats(new Stat[] {
                    new Stat { StatType = StatType.ToHitChance, ModifierType = StatModifierType.Add, Value = -25 },
                    new Stat { StatType = StatType.MisfireChance, ModifierType = StatModifierType.Add, Value = 15 } });
            }

            // status effects
            attack.statusEffects = StatusEffect.CombineEffects(attack.equipment.GetStatusEffects(), attack.card.StatusEffects);

            // attack specifics

            attack.attacker = attacker;
            attack.targets = new List<AttackTarget>();

            // Creates one AttackTarget per entry in targets; the loop index doubles as the shot
            // index into _bonusStats.
            for (int shot = 0; shot < targets.Length; ++shot) {
                var newTarget = new AttackTarget();
                newTarget.targetUnit = targets[shot];

                // check for an intercept effect
                if (newTarget.targetUnit.Defenders.Count > 0) {
                    // A target with defenders is replaced by one of them picked at random, and
                    // that defender takes this shot.
                    newTarget.targetUnit = newTarget.targetUnit.Defenders[UnityEngine.Random.Range(0, newTarget.targetUnit.Defenders.Count)];
                }

                Stats attackStats = attack.baseAttackStats.Clone();
                var addedStatsTarget = new Stats();

                // The bonus is also saved in additionalStats, because attackStats is rebuilt below
                // after handlers may have changed the base stats. Example: two bonus entries and
                // three targets give the first two targets their bonus and the third none.
                if (_bonusStats != null && _bonusStats.Length >= shot + 1) {
                    addedStatsTarget.AddStats(_bonusStats[shot]);
                    attackStats.AddStats(_bonusStats[shot]);
                }

                newTarget.additionalStats = addedStatsTarget;
                newTarget.attackStats = attackStats;
                newTarget.shotResults = new List<ShotResult>();

                attack.targets.Add(newTarget);
            }

            // line everyone up for the Attack
            foreach (var u in _units) {
                // PreAttack handlers of every player-team unit may rewrite the attack, whoever the
                // attacker is. Status effects on the attack get the same chance afterwards.
                if (u.Team != CombatTeam.Player) {
                    continue;
                }
                attack = LuaEvents.InvokeHandlers<Attack>(u, LuaHandlerType.PreAttack, attack, u);
            }

            foreach (var effect in attack.statusEffects) {
                attack = effect.InvokePreAttackFunc(attack);
            }

            // Per-target stats are rebuilt from the possibly changed base stats plus each target's
            // saved bonus.
            foreach (var target in attack.targets) {
                Stats attackStats = attack.baseAttackStats.Clone();
                attackStats.AddStats(target.additionalStats);
                target.attackStats = attackStats;
            }

            // Damage is read from the final base stats, so handler changes to them are counted.
            attack.damageValue = attack.baseAttackStats.GetBaseDamage();

            return attack;
        }

        // resolves attacking targets with an attacker and attack values, including new additional stats if provided
        public AttackResult[] AttackUnits(CombatUnit attacker, CombatUnit[] targets, Stats[] addedStats = null, Card attackCard = null, WeaponType weaponType = WeaponType.None) {
            // Any attack makes the current card async, so the card finishes through CardFinished
            // rather than at the end of PlayCard.
            SetAsyncAction();

            var results = new List<AttackResult>();
            // An attack made while other entries are already in the chain, such as one raised by a
            // handler during another attack, is flagged as a reaction on each of its results.
            bool isReaction = _attackChain.Count > 0;
            Attack attack = BuildAttack(attacker, targets, addedStats, attackCard, weaponType);
            // Bonus stats apply to this attack only.
            _bonusStats = null;

            Stats.CalculateHits(attack);

            var targetsArray = attack.targets.Select(at => at.targetUnit);
            Events.UnitsAttacked(attacker, targetsArray, attack.card);

            var entry = new AttackEntry();
            entry.attack = attack;
            entry.showPanel = true;

            // Each target's result passes through the defender's Defense handlers and then the
            // attacker's Attack handlers before it is applied. Every target also joins the card's
            // attack-target set.
            for (int t = 0; t < attack.targets.Count; ++t) {
                AttackTarget target = attack.targets[t];
                AttackResult result = Stats.CalculateAttackResult(attack, target);
                result.isReaction = isReaction;

                // send result to defender to check if their abilities modify it
                result = LuaEvents.InvokeHandlers<AttackResult>(target.targetUnit, LuaHandlerType.Defense, result, attacker, attack.card);

                // send result to attacker to check if their abilities further modify it. ex; incoming damage bonus
                result = LuaEvents.InvokeHandlers<AttackResult>(attacker, LuaHandlerType.Attack, result, target.targetUnit, attack.card);

                // clear all damage each time to reapply results from results damage values so the abilities modifying it can apply over multiple for Defense results
                // after the result is sent, apply result to unit's health stats. send result to defender to check if their abilities modify it
                result.totalRawDamage = 0f;
                result.totalDamage = 0f;
                result.totalShieldDamage = 0f;
                result.totalHealthDamage = 0f;
                target.targetUnit.ProcessAttackResult(attack, result);
                target.attackResult = result;

                // store new results for later
                results.Add(result);

                _lastCardAttackTargets.Add(target.targetUnit);
            }

            // save results to the queue
            entry.results = results;
            // The entry is only queued here; ShowAttackResults and ShowUnitResults later display
            // its damage numbers and comic panel from the chain.
            _attackChain.Add(entry);

            return results.ToArray();
        }

        /// <summary>
        /// One queued attack with its per-target results. Only AttackUnits sets showPanel; entries
        /// from ApplyDamage leave it false and never get a comic panel.
        /// </summary>
        private class AttackEntry {
            public Attack attack;
            public List<AttackResult> results;
            public bool showPanel;
        }

        /// <summary>
        /// Attacks raised during the current card or turn, in order. The chain is cleared at the
        /// start of each turn, each card and each end-of-turn tick.
        /// </summary>
        private List<AttackEntry> _attackChain;

        /// <summary>
        /// Applies a fixed amount of damage as one guaranteed hit, with no hit roll. It can still
        /// be redirected to a random defender. Only the target's Defense handlers run, with the
        /// card's owner as attacker; Attack handlers do not. The entry has no attacker, so it
        /// cannot misfire, it gets no panel, and it does not make the action async.
        /// </summary>
        public void ApplyDamage(CombatUnit target, Card card, float damage, Stats attackStats) {
            var attack = new Attack();
            attack.card = card;
            attack.damageValue = damage;
            attack.bypassHitCheck = true;
            attack.baseAttackStats = attackStats;
            var attackTarget = new AttackTarget();
            attack.targets = new List<AttackTarget>();
            attack.targets.Add(attackTarget);

            attackTarget.targetUnit = target;
            if (target.Defenders.Count > 0) {
                attackTarget.targetUnit = target.Defenders[UnityEngine.Random.Range(0, target.Defenders.Count)];
            }

            attackTarget.attackStats = attackStats;
            attackTarget.shotResults = new List<ShotResult>();
            attackTarget.shotResults.Add(new ShotResult { hit = HitResult.Hit });

            AttackResult result = Stats.CalculateAttackResult(attack, attackTarget);
            result.isReaction = _attackChain.Count > 0;

            var entry = new AttackEntry();
            entry.attack = attack;
            _attackChain.Add(entry);

            result = LuaEvents.InvokeHandlers<AttackResult>(attackTarget.targetUnit, LuaHandlerType.Defense, result, attack.card.Owner, attack.card);

            result.totalRawDamage = 0f;
            result.totalDamage = 0f;
            result.totalShieldDamage = 0f;
            result.totalHealthDamage = 0f;
            attackTarget.targetUnit.ProcessAttackResult(attack, result);
            attackTarget.attackResult = result;

            entry.results = new List<AttackResult> { result };

            _lastCardAttackTargets.Add(attackTarget.targetUnit);
        }

        // logic for checking for a new animation panel, no additional panels, or additional comic panel targets
        private void ShowAttackResults() {
            // Only the first entry with showPanel gets a comic scene; ShowUnitResults shows every
            // entry's numbers afterwards. With no panel entry, the card finishes at once and the
            // caller's animation block is cancelled.
            int index = -1;
            for (int i = 0; i < _attackChain.Count; ++i) {
                if (_attackChain[i].showPanel) {
                    index = i;
                    break;
                }
            }

            bool showPanel = index != -1;

            if (!showPanel) {
                ShowUnitResults();
                AnimationManager.Instance.CancelAnimationBlock();
                _currentUnit.Controller.CardFinished(true, _currentCardAction);

                var attacks = _attackChain.Select(c => c.attack).ToArray();
                Events.AttackChainFinished(attacks);

                CardAnimationFinished();
            }
            else {
                Attack attack = _attackChain[index].attack;
                var results = _attackChain[index].results;
                // The card is finished only from the scene's completion callback, so the next step
                // waits until the panel ends.
                ComicSceneDirector.Instance.ShowScene(attack, results.ToArray(), () => {
                    ShowUnitResults();
                    _currentUnit.Controller.CardFinished(true, _currentCardAction);

                    var attacks = _attackChain.Select(c => c.attack).ToArray();
                    Events.AttackChainFinished(attacks);

                    CardAnimationFinished();
                });
            }
        }

        // shows the HP & Shield damage numbers after an attack of atleast 1 unit
        private void ShowUnitResults() {
            // Entries whose attack or target lacks stats are skipped for the damage display but
            // still checked for misfires.
            for (int i = 0; i < _attackChain.Count; i++) {
                Attack attack = _attackChain[i].attack;
                foreach (var target in attack.targets) {
                    if (attack.baseAttackStats != null && target.attackStats != null) {
                        Stats.PostProcessAttack(attack, target.targetUnit, target.attackStats, target.attackResult);
                        target.targetUnit.ShowAttackResults(attack, target.attackResult);
                    }
                }

                ProcessMisfires(attack);
            }
        }

        // hits the attacker with a response attack if a misfire has occurred
        private void ProcessMisfires(Attack attack) {
            // Attacks without an attacker, as built by ApplyDamage, cannot misfire back.
            if (attack.attacker == null) {
                return;
            }

            foreach (AttackTarget target in attack.targets) {
                foreach (ShotResult result in target.shotResults) {
                    if (result.hit == HitResult.Misfire) {
                        // Each misfired shot hits the attacker as a guaranteed hit for half that
                        // shot's base damage: a shot of 10 deals 5. It is applied directly with
                        // empty attack stats and labelled MISFIRE, outside the chain and without
                        // handlers.
                        var misfireAttack = new Attack();
                        misfireAttack.bypassHitCheck = true;
                        misfireAttack.card = attack.card;
                        misfireAttack.damageValue = result.baseAttackDamage / 2f;
                        var misfireAttackTarget = new AttackTarget();
                        misfireAttackTarget.targetUnit = attack.attacker;
                        misfireAttackTarget.attackStats = new Stats();
                        misfireAttackTarget.shotResults = new List<ShotResult>();
                        misfireAttackTarget.shotResults.Add(new ShotResult { hit = HitResult.Hit });
                        misfireAttack.targets = new List<AttackTarget>();
                        misfireAttack.targets.Add(misfireAttackTarget);
                        AttackResult misfireResult = Stats.CalculateAttackResult(misfireAttack, misfireAttackTarget);
                        attack.attacker.ProcessAttackResult(misfireAttack, misfireResult, "MISFIRE");
                    }
                }
            }
        }

        // summons a unit during combat
        public CombatUnit[] SummonUnit(string unitPrefabName, CombatUnit summoner, int amount, int summonLimit, int maxUnits) {
            // Creates up to amount units from a template under UnitTemplates. Returns null if the
            // template fails to load, and an empty array when units of that template name already
            // number maxUnits or more. Otherwise the count is capped at summonLimit minus this
            // summoner's current summons of that template. Example: summonLimit 3, one earlier
            // summon, amount 5 gives 2 units.
            Debug.Log("SummonUnit " + unitPrefabName);

            UnitTemplate template = Resources.Load<UnitTemplate>(Path.Combine(unitResourcesPath, unitPrefabName));
            if (template == null) {
                Debug.LogError("SummonUnit: failed to load template " + unitPrefabName);
                return null;
            }

            int remainingLimit = summonLimit;
            int currentTotal = 0;
            foreach (var u in _units) {
                if (u.Template != null && u.Template.unitName == template.unitName) {
                    currentTotal++;
                    if (u.Summoner == summoner) {
                        remainingLimit--;
                    }
                }
            }

            if (currentTotal >= maxUnits) {
                return new CombatUnit[] { };
            }

            var units = new CombatUnit[Mathf.Min(amount, remainingLimit)];
            for (int u = 0; u < units.Length; ++u) {
                var unit = template.GetUnit();
                unit.Initialize();
                unit.Summoner = summoner;
                summoner.SummonedUnits.Add(unit);

                // Summons join the summoner's team whatever their template says.
                unit.Team = summoner.Team;

                UnitView view = Instantiate(template.unitView).GetComponent<UnitView>();
                view.characterMap = unit.CharacterMap;

                // create unit or enemy's controller if they are human-controlled with a player neuro chip(eg. contractors), or Enemy AI
                if (unit.AIScript == null) {
                    unit.Controller = new PlayerUnitController();
                    unit.Controller.Initialize(unit, ExecuteUnitAction, EndUnitTurn);
                }
                else {
                    unit.Controller = view.gameObject.AddComponent<AIUnitController>();
                    unit.Controller.Initialize(unit, ExecuteUnitAction, EndUnitTurn);
                }
                unit.Controller.SetUnitView(view);
                view.AddColliders();

                Instance.Battlefield.AddSupportUnit(unit);
                // The summon is appended to this round first. Unless the summoner has
                // FastDeployment, MoveUnitToNextRound takes it back out and queues it for the next
                // round by initiative, so only fast-deployed summons act in the current round.
                _turnOrder.Add(unit);

                if (summoner.Stats[StatType.FastDeployment] == 0) {
                    MoveUnitToNextRound(unit);
                }

                CombatUIManager.Instance.TurnOrderPanel.AddUnit(unit);

                unit.Controller.SetHandPanel(CombatUIManager.Instance.TurnOrderPanel.HandPanel);

                // Unlike AddUnit, summons get no ID from the serial and are placed in the support
                // area rather than a column.
                _units.Add(unit);
                Events.UnitAdded(unit);

                units[u] = unit;
            }
            return units;
        }

        // uses the unitCoverPrefab to initialize and display a Cover asset over a unit, as well as their own HP bar of set health
        public UnitCover CreateCover(string spritePath, CombatUnit unit, int maxHealth, LuaFunction callback) {
            // A unit can carry only one cover; a second request returns null and leaves the
            // existing cover in place.
            if (unit.Cover != null) {
                return null;
            }

            UnitCover uc = Instantiate(unitCoverPrefab).GetComponent<UnitCover>();
            uc.Initialize(spritePath, unit, maxHealth, callback);
            Battlefield.LayoutColumns(false);
            return uc;
        }
    }
}
