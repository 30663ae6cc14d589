/*
 * Represents one unit during combat: it owns stats, a deck and hand built from equipped cards,
 * ticking effects, Lua event handlers and per-target focus values. Initialize must run before
 * other members, since it creates those collections and draws the opening hand. UnsubscribeEvents
 * must run when the unit leaves combat. Attacks are applied in two steps: ProcessAttackResult
 * changes stats, and ShowAttackResults refreshes the view, shows popups and handles death. Card
 * availability comes from refcounted type disables plus Lua predicates, which
 * UpdateCardEnabledStatus re-evaluates. Health bar refreshes are deferred while a card is being
 * played and flushed once one is played.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Language.Lua;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Derelicts
{
    public class CombatUnit : IDamageable, IStatSource
    {
        /// <summary>
        /// Initialize takes the deck from this inventory when Character is null.
        /// </summary>
        protected CharacterInventory _inventory;
        protected UnitView _view;
        protected string _name;
        protected IUnitController _controller;
        protected Stats _stats;
        protected Deck _deck;
        protected Hand _hand;
        protected Vector2i _position;
        protected int _maxHandSize;
        /// <summary>
        /// Ticking effects owned by this unit; AddEffect sets each effect's Owner to this unit.
        /// </summary>
        protected List<ITickEffect> _effects;
        /// <summary>
        /// Lua callbacks registered through AddHandler, each stamped with an id from the shared
        /// static serial.
        /// </summary>
        protected List<LuaEventCallback> _handlers;
        /// <summary>
        /// Set when a health or shield change happens while a card is being played; OnCardPlayed,
        /// Heal, SetShieldsHealth and ShowAttackResults clear it after refreshing the health bars.
        /// </summary>
        protected bool _hudNeedsUpdate;
        protected List<CombatUnit> _defenders;


        /// <summary>
        /// Raised by Move with the new grid position and the caller's completion callback; the
        /// unit's own position is already updated when it fires.
        /// </summary>
        public event System.Action<Vector2i, System.Action> OnUnitMove;
        public Character Character { get; set; }

        // attributes
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public UnitTemplate Template { get; set; }

        public string TemplateName { get; set; }

        public UnitType Type { get; set; }

        /// <summary>
        /// Reads the Biological and Mechanical flags: both set gives "Biomechanical", one gives its
        /// own name, and neither gives an empty string.
        /// </summary>
        public static string UnitTypeToString(UnitType type)
        {
            if ((type & UnitType.Biological) != 0 && (type & UnitType.Mechanical) != 0) {
                return "Biomechanical";
            }
            else if ((type & UnitType.Biological) != 0) {
                return "Biological";
            }
            else if ((type & UnitType.Mechanical) != 0) {
                return "Mechanical";
            }
            return string.Empty;
        }

        public int Level { get; set; }

        public IUnitController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public UnitView View
        {
            get {
                return _view;
            }
            set {
                _view = value;
            }
        }

        public TextAsset AIScript { get; set; }

        public string CharacterMap { get; set; }

        public Sprite Portrait { get; set; }

        public CombatTeam Team { get; set; }

        public int Order { get; set; }
        public bool HasRetreated { get; set; }

        public int ID { get; set; }

        public CharacterInventory Inventory
        {
            get { return _inventory; }
            set { _inventory = value; }
        }

        public Stats Stats
        {
            get { return _stats; }
            set {
                // Also points the stats back at this unit as their owner.
                _stats = value;
                _stats.owner = this;
            }
        }

        public List<ITickEffect> Effects
        {
            get { return _effects; }
        }

        public List<LuaEventCallback> Handlers
        {
            get { return _handlers; }
        }

        public List<CombatUnit> Defenders
        {
            get { return _defenders; }
        }

        public Vector2i Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public CombatUnit Summoner { get; set; }

        public List<CombatUnit> SummonedUnits { get; set; }

        public bool CanPlayThisTurn { get; set; }
        public bool CanBoost { get; set; }

        public UnitCover Cover { get; set; }

        public Deck Deck { get { return _deck; } }

        public Hand Hand { get { return _hand; } }

        public int MaxHandSize
        {
            get { return _maxHandSize; }
            set { _maxHandSize = value; }
        }

        /// <summary>
        /// A unit at exactly 0 health counts as dead, as does any negative value.
        /// </summary>
        public bool IsDead {
            get {
                return Stats[StatType.Health] <= 0;
            }
        }

        /// <summary>
        /// Called from ProcessAttackResult for each hit shot that dealt more than zero damage.
        /// </summary>
        public DamageReceivedDelegate OnDamageReceived { get; set; }

        /// <summary>
        /// Run this after Stats is assigned, because drawing the opening hand reads the Overload
        /// stat; the static event subscriptions made here are removed by UnsubscribeEvents.
        /// </summary>
        public virtual void Initialize()
        {
            _focus = new Dictionary<CombatUnit, float>();
            _effects = new List<ITickEffect>();
            _handlers = new List<LuaEventCallback>();
            _defenders = new List<CombatUnit>();

            // build character deck from items
            List<Card> equippedCards = (Character != null) ? Character.GetAllCards() : _inventory.GetAllCards();
            // A Character, when set, supplies the cards; otherwise the inventory must be set or
            // the line above throws.
            _deck = new Deck(equippedCards);
            foreach(Card card in _deck.Cards)
            {
                // Every card in the deck is marked as owned by this unit before any is drawn.
                card.Owner = this;
            }

            _deck.Shuffle();
            _hand = new Hand();
            _hand.Unit = this;
            // Hand size starts at the configured starting size; the MaxHandSize setter can change
            // it later.
            _maxHandSize = GameManager.Instance.config.startingHandSize;

            // Each draw may return null (overloaded, or no card even after a reshuffle), so the
            // opening hand can be smaller than the configured size.
            for(int i = 0; i < _maxHandSize; ++i)
            {
                // populates the new character's active hand
                DrawCard(noShuffle:false);
            }

            // Subscribed only after the opening draws: OnCardAdded calls UpdateCardEnabledStatus,
            // which reads _disabledCards, and that dictionary is only created just below.
            _hand.OnCardAdded += OnCardAdded;

            _disabledCards = new Dictionary<DisabledCardType, DisabledCard>();
            _disabledCardRules = new Dictionary<int, DisabledCardRule>();

            SummonedUnits = new List<CombatUnit>();

            // These events are static and fire for every unit, so the stat handlers below first
            // check that the event concerns this unit.
            Events.OnStatModifierAdded += OnStatModifierAdded;
            Events.OnStatModifierRemoved += OnStatModifierRemoved;
            Events.OnStatChanged += OnStatChanged;
            Events.OnCardPlayed += OnCardPlayed;
        }
        /// <summary>
        /// Per-type disable counter; the reason is the Lua callback owner name recorded when the
        /// entry was first created, and later calls do not update it.
        /// </summary>
        protected class DisabledCard
        {
            public int refcount;
            public string reason;
        }
        /// <summary>
        /// A Lua predicate that receives a wrapped card and must return true for the card to stay
        /// enabled.
        /// </summary>
        protected class DisabledCardRule
        {
            public LuaFunction ruleFunc;
            public string reason;
        }
        protected Dictionary<DisabledCardType, DisabledCard> _disabledCards;
        protected Dictionary<int, DisabledCardRule> _disabledCardRules;
        /// <summary>
        /// Static counter shared by all units and by both handlers and enable rules, so ids handed
        /// out by AddHandler and AddCardEnableRule are distinct across units and across both kinds.
        /// </summary>
        protected static int _handlerSerial;

        ~CombatUnit()
        {
            UnsubscribeEvents();
        }

        /// <summary>
        /// Drops the unit's hand and static event handlers. The static events hold the unit, so
        /// the finalizer alone never runs; CombatManager calls this when the unit leaves combat.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (_hand != null)
                _hand.OnCardAdded -= OnCardAdded;

            Events.OnStatModifierAdded -= OnStatModifierAdded;
            Events.OnStatModifierRemoved -= OnStatModifierRemoved;
            Events.OnStatChanged -= OnStatChanged;
            Events.OnCardPlayed -= OnCardPlayed;
        }

        /// <summary>
        /// Besides storing the effect, this adds the unit to CombatManager's CardTargets.
        /// </summary>
        public void AddEffect(ITickEffect effect)
        {
            effect.Owner = this;
            _effects.Add(effect);
            CombatManager.Instance.CardTargets.Add(this);
        }

        public void RemoveEffect(ITickEffect effect)
        {
            _effects.Remove(effect);
        }

        /// <summary>
        /// Walks backward so that removing an expired effect does not shift the ones still to be
        /// visited. A false return from Tick marks the effect as finished; the Count check skips
        /// the removal when Tick has already shrunk the list below this index. Ticking stops as
        /// soon as the unit dies, leaving the earlier entries unticked.
        /// </summary>
        public void TickEffects()
        {
            for(int i = _effects.Count - 1; i >= 0; i--)
            {
                ITickEffect effect = _effects[i];
                if(!effect.Tick() && _effects.Count > i)
                {
                    _effects.RemoveAt(i);
                }

                if(IsDead)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only calls Cancel on each effect; nothing here removes entries from _effects. Walking
        /// backward keeps the loop valid if Cancel removes its own entry.
        /// </summary>
        public void RemoveAllEffects()
        {
            for(int i = _effects.Count - 1; i >= 0; i--)
            {
                ITickEffect effect = _effects[i];
                effect.Cancel();
            }
        }

        /// <summary>
        /// The returned id is what RemoveHandler and GetHandler use to find the handler later.
        /// </summary>
        public int AddHandler(LuaEventCallback handler)
        {
            int id = _handlerSerial++;
            handler.id = id;
            _handlers.Add(handler);
            return id;
        }

        /// <summary>
        /// Removes every handler with that id; an unknown id changes nothing.
        /// </summary>
        public void RemoveHandler(int id)
        {
            _handlers.RemoveAll(h => h.id == id);
        }

        public void RemoveAllHandlers()
        {
            _handlers.Clear();
        }

        /// <summary>
        /// Returns the default value when no handler has that id.
        /// </summary>
        public LuaEventCallback GetHandler(int id)
        {
            return _handlers.Find(h => h.id == id);
        }


        /// <summary>
        /// Only the stored position changes here; animating the move and calling onComplete are
        /// left to OnUnitMove subscribers.
        /// </summary>
        public void Move(Vector2i position, System.Action onComplete = null)
        {
            Debug.Log("unit move " + position);
            _position = position;

            OnUnitMove.SafeInvoke(position, onComplete);
        }

        /// <summary>
        /// Refcounted disable per card type: disabling adds one, and enabling subtracts one with a
        /// floor of zero. For example, two disables and one enable leave the count at 1, so the
        /// type stays disabled. Enabling a type with no entry just creates one at 0. The hand is
        /// re-evaluated after every call.
        /// </summary>
        public void EnableCardType(DisabledCardType cardType, bool enabled)
        {
            int count = enabled ? -1 : 1;
            if(_disabledCards.ContainsKey(cardType))
            {
                _disabledCards[cardType].refcount = Mathf.Max(_disabledCards[cardType].refcount + count, 0);
            }
            else
            {
                _disabledCards.Add(cardType, new DisabledCard { refcount = enabled ? 0 : 1, reason = LuaCombat.GetCallbackOwnerName() });
            }

            UpdateCardEnabledStatus();
        }

        /// <summary>
        /// Registers a predicate that can veto any card in the hand and re-evaluates the hand at
        /// once; the returned id is what RemoveCardEnableRule takes.
        /// </summary>
        public int AddCardEnableRule(LuaFunction predicate)
        {
            int id = _handlerSerial++;
            _disabledCardRules.Add(id, new DisabledCardRule { ruleFunc = predicate, reason = LuaCombat.GetCallbackOwnerName() });
            UpdateCardEnabledStatus();
            return id;
        }

        public void RemoveCardEnableRule(int id)
        {
            _disabledCardRules.Remove(id);
            UpdateCardEnabledStatus();
        }

        /// <summary>
        /// Recomputes every hand card from scratch, checking active type disables first and then
        /// every Lua rule. A card stays enabled only if no flag matches and every rule returns
        /// true. The stored reason is the last one assigned in these loops.
        /// </summary>
        void UpdateCardEnabledStatus()
        {
            // Only types whose refcount is still above zero count as active.
            DisabledCardType[] disableFlags = _disabledCards.Where(kv => kv.Value.refcount > 0).Select(kv => kv.Key).ToArray();

            foreach(var card in _hand.Cards)
            {
                bool enableCard = true;
                string disableReason = string.Empty;
                foreach(var cardType in disableFlags)
                {
                    if(cardType == DisabledCardType.None)
                    {
                        continue;
                    }
                    disableReason = _disabledCards[cardType].reason;
                    if(cardType == DisabledCardType.Attack && card.IsAttack)
                    {
                        enableCard = false;
                    }
                    else if(cardType == DisabledCardType.Melee && card.IsMelee)
                    {
                        enableCard = false;
                    }
                    else if((int)cardType == (int)card.Type)
                    {
                        enableCard = false;
                    }
                }

                foreach(var rule in _disabledCardRules.Values)
                {
                    // Every rule is called for every card, even after an earlier check has already
                    // disabled it.
                    LuaValue canUseCard = rule.ruleFunc.Invoke(LuaWrappers.Card(card));
                    if(!canUseCard.GetBooleanValue())
                    {
                        disableReason = rule.reason;
                        enableCard = false;
                    }
                }

                // Enable and Disable run only on an actual state change; a card that stays
                // disabled only gets its reason updated when the reason differs.
                if(enableCard && !card.Enabled)
                {
                    card.Enable();
                }
                else if(!enableCard)
                {
                    if(card.Enabled)
                    {
                        card.Disable(disableReason);
                    }
                    else if(disableReason != card.DisableReason)
                    {
                        card.DisableReason = disableReason;
                    }
                }
            }
        }

        #region Focus
        /// <summary>
        /// Per-target focus values; a target with no entry reads as 0.
        /// </summary>
        protected Dictionary<CombatUnit, float> _focus;

        public float GetFocusForTarget(CombatUnit target)
        {                
            return _focus.ContainsKey(target) ? _focus[target] : 0f;
        }

        public void ResetFocus()
        {
            _focus.Clear();
        }

        public void SetFocus(CombatUnit target, float focus)
        {
            _focus[target] = focus;
        }

        #endregion
        /// <summary>
        /// An Overload above zero blocks drawing and returns null. An empty deck is reshuffled and
        /// drawn from once more, unless noShuffle is set. A drawn card goes into the hand and
        /// raises HandChanged as an addition.
        /// </summary>
        public Card DrawCard(bool noShuffle = false)
        {
            if(Stats[StatType.Overload] > 0)
            {
                return null;
            }
            Card card = _deck.DrawCard();
            if(card == null && !noShuffle)
            {
                _deck.Shuffle();
                card = _deck.DrawCard();
            }
            if(card != null)
            {
                _hand.AddCard(card);
                Events.HandChanged(this, true, new [] { card });
            }
            return card;
        }

        /// <summary>
        /// Returns null, not an empty array, while overloaded. Each draw gets one reshuffle retry,
        /// so the result may hold fewer than numCards: asking for 3 when only 2 can be drawn
        /// returns 2. A single HandChanged event covers the batch, and none is raised when nothing
        /// was drawn.
        /// </summary>
        public Card[] DrawCards(int numCards)
        {
            if(Stats[StatType.Overload] > 0)
            {
                return null;
            }
            List<Card> drawn = new List<Card>();
            for(int i = 0; i < numCards; ++i)
            {
                Card card = _deck.DrawCard();
                if(card == null)
                {
                    _deck.Shuffle();
                    card = _deck.DrawCard();
                }
                if(card != null)
                {
                    drawn.Add(card);
                    _hand.AddCard(card);
                }
            }
            if(drawn.Count > 0)
            {
                Events.HandChanged(this, true, drawn);
            }
            return drawn.ToArray();
        }

        /// <summary>
        /// The index must be valid for the hand; the card moves to the discard pile and HandChanged
        /// is raised as a removal.
        /// </summary>
        public void Discard(int index)
        {
            Card card = _hand[index];
            _hand.Discard(index);
            _deck.AddToDiscardPile(card);
            Events.HandChanged(this, false, new [] { card });
        }

        /// <summary>
        /// The card always goes to the discard pile, even when it was not in the hand; HandChanged
        /// is raised only when it was found there.
        /// </summary>
        public void Discard(Card card)
        {
            int index = _hand.Cards.IndexOf(card);
            if(index != -1) {
                _hand.Discard(index);
                Events.HandChanged(this, false, new [] { card });
            }
            _deck.AddToDiscardPile(card);
        }

        /// <summary>
        /// Only cards the hand actually returns are moved to the discard pile; HandChanged is
        /// raised even when that list is empty.
        /// </summary>
        public void Discard(List<int> indexes)
        {
            List<Card> result = _hand.Discard(indexes);
            foreach(Card c in result)
            {
                _deck.AddToDiscardPile(c);
            }
            Events.HandChanged(this, false, result);
        }

        /// <summary>
        /// Works like the index overload but takes cards; cards the hand does not return are not
        /// added to the discard pile.
        /// </summary>
        public void Discard(List<Card> cards)
        {
            List<Card> result = _hand.Discard(cards);
            foreach(Card c in result)
            {
                _deck.AddToDiscardPile(c);
            }
            Events.HandChanged(this, false, result);
        }
        /// <summary>
        /// With respectTeam, a "friendly" card takes its candidates from this unit's own team,
        /// itself included, and any other card takes them from other teams. Without respectTeam,
        /// every unit but this one is a candidate. One candidate is chosen at random, and an "area"
        /// card adds that target's adjacent units.
        /// </summary>
        public List<CombatUnit> PickRandomTargets(Card card, bool respectTeam)
        {
            List<CombatUnit> candidates = new List<CombatUnit>();
            if(respectTeam)
            {
                if(card.HasProperty("friendly"))
                {
                    candidates.AddRange(CombatManager.Instance.Units.Where(u => u.Team == Team));
                }
                else
                {
                    candidates.AddRange(CombatManager.Instance.Units.Where(u => u.Team != Team));
                }
            }
            else
            {            
                candidates.AddRange(CombatManager.Instance.Units.Where(u => u != this));
            }

            // Random.Range with int arguments excludes the upper bound, so any index it returns is
            // valid; an empty candidate list makes this indexer throw.
            var target = candidates[Random.Range(0, candidates.Count)];

            List<CombatUnit> result = new List<CombatUnit>();
            result.Add(target);
            if(card.HasProperty("area"))
            {
                result.AddRange(CombatManager.Instance.Battlefield.GetAdjacentUnits(target));
            }
            return result;
        }

        public void Heal(float shields, float health, string popupText = null)
        {
            // Any Radiation above zero blocks the heal entirely and shows a popup instead.
            if(_stats[StatType.Radiation] > 0)
            {
                View.ShowTextPopup("RADIATED", Color.cyan);
                return;
            }
            // Both the amounts and the resulting totals are rounded, and only the difference from
            // the current values is added to the base stats.
            shields = Stats.RoundToInt(shields);
            health = Stats.RoundToInt(health);
            float curShields = _stats[StatType.Shields];
            float curHealth = _stats[StatType.Health];
            float newShields = Stats.RoundToInt(curShields + shields);
            float newHealth = Stats.RoundToInt(curHealth + health);
            _stats.AddToBase(StatType.Shields, newShields - curShields);
            _stats.AddToBase(StatType.Health, newHealth - curHealth);
            // show heal/popup text
            float incShields = newShields - curShields;
            float incHealth = newHealth - curHealth;
            string preText = string.IsNullOrEmpty(popupText) ? string.Empty : popupText + " ";
            // Only one popup is shown: the shield gain when there is one, otherwise the health
            // gain.
            if(incShields > 0)
            {
                View.ShowTextPopup(preText + incShields, Color.cyan);
            }
            else if(incHealth > 0)
            {
                View.ShowTextPopup(preText + incHealth, Color.green);
            }
            View.UpdateHealthBars();
            // The bars were just refreshed, so any deferred refresh is cleared.
            _hudNeedsUpdate = false;
            View.UpdateIdleAnimation();
        }

        public void SetShieldsHealth(float shields, float health)
        {
            Stats.SetBaseValue(StatType.Shields, shields);
            Stats.SetBaseValue(StatType.Health, health);
            Stats.AddToBase(StatType.Shields, 0);
            Stats.AddToBase(StatType.Health, 0);
            View.UpdateHealthBars();
            _hudNeedsUpdate = false;
        }

        /// <summary>
        /// The flags pick positive effects, negative effects or both; matching effects are
        /// cancelled, and stat modifiers with the same flags are removed.
        /// </summary>
        public void CancelEffectsAndModifiers(StatFlags flags)
        {
            for(int i = _effects.Count - 1; i >= 0; i--)
            {
                var effect = _effects[i];
                if(((flags & StatFlags.PositiveEffect) > 0 && effect.IsPositive()) || ((flags & StatFlags.NegativeEffect) > 0 && effect.IsNegative()))
                {
                    effect.Cancel();
                }
            }

            Stats.RemoveAllModifiers(flags);
        }

        /// <summary>
        /// Applies each shot to this unit's stats and adds the hit shots to the result's totals;
        /// popups and death handling are left to ShowAttackResults.
        /// </summary>
        public void ProcessAttackResult(Attack attack, AttackResult result, string prefix = "")
        {
            for(int i = 0; i < result.shotResults.Length; ++i)
            {
                ShotResult shot = result.shotResults[i];

                // Missed and evaded shots change nothing. Only Hit results are processed below, so
                // Retargeted shots are skipped here.
                if(shot.hit == HitResult.Missed || shot.hit == HitResult.Evaded)
                {
                    continue;
                }

                if(shot.hit == HitResult.Hit)
                {
                    // Apply status effects
                    ApplyStatusEffects(ref shot, attack);

                    // Apply damage
                    ProcessShotDamage(shot);

                    result.totalRawDamage += shot.rawDamage;
                    result.totalDamage += shot.damage;
                    result.totalShieldDamage += shot.shieldDamage;
                    result.totalHealthDamage += shot.healthDamage;

                    // A triggered delay pushes the unit back by the DelayTurn stat truncated to an
                    // integer, and only when that stat is above zero.
                    if(shot.triggeredEffects.Contains(StatType.DelayTurn) && _stats[StatType.DelayTurn] > 0)
                    {
                        CombatManager.Instance.DelayUnit(this, (int)_stats[StatType.DelayTurn]);
                    }

                    // Stagger discards one random card, and only from a non-empty hand.
                    if(shot.triggeredEffects.Contains(StatType.StaggerChance) && Hand.Cards.Count > 0)
                    {
                        Discard(UnityEngine.Random.Range(0, Hand.Cards.Count));
                    }

                    if(shot.damage > 0 && OnDamageReceived != null)
                    {
                        OnDamageReceived(this, shot);
                    }
                }
            }

            // Writes the rounded shields and health back to the Character so its values match the
            // combat stats.
            if(Character != null)
            {
                Character.Shields = Stats.RoundToInt(_stats[StatType.Shields]);
                Character.Health = Stats.RoundToInt(_stats[StatType.Health]);
            }
        }

        /// <summary>
        /// Instant kill zeroes shields and health and skips the split below. Puncture sends all
        /// damage to health and leaves shieldDamage as given. In any other case, unless a
        /// shield-damage effect keeps the precomputed split, shields absorb damage first: 15 damage
        /// against 10 shields gives 10 shield damage and 5 health damage. Shields are floored at
        /// zero; health is not, so it can go negative.
        /// </summary>
        protected void ProcessShotDamage(ShotResult shot)
        {
            if(shot.triggeredEffects.Contains(StatType.InstantKillChance))
            {
                shot.rawDamage = 1000000;
                shot.damage = 1000000;
                _stats.SetBaseValue(StatType.Shields, 0);
                _stats.SetBaseValue(StatType.Health, 0);
                return;
            }
            if(shot.triggeredEffects.Contains(StatType.PunctureChance))
            {
                shot.healthDamage = shot.damage;
            }
            else if(!shot.triggeredEffects.Contains(StatType.ShieldDamage) && !shot.triggeredEffects.Contains(StatType.ShieldDamageOnly))
            {
                shot.healthDamage = Mathf.Max(shot.damage - _stats[StatType.Shields], 0f);
                shot.shieldDamage = shot.damage - shot.healthDamage;
            }

            float oldShields = _stats[StatType.Shields];

            if(shot.shieldDamage > 0)
            {
                _stats.AddToBase(StatType.Shields, -shot.shieldDamage);
                if(_stats[StatType.Shields] < 0)
                {
                    _stats.SetBaseValue(StatType.Shields, 0);
                }
            }

            float oldHealth = _stats[StatType.Health];

            if(shot.healthDamage > 0)
            {
                _stats.AddToBase(StatType.Health, -shot.healthDamage);
            }
            Debug.Log($"{Name}: {shot.shieldDamage} shield dmg ({oldShields} -> {_stats[StatType.Shields]}), {shot.healthDamage} health dmg ({oldHealth} -> {_stats[StatType.Health]})");
        }

        /// <summary>
        /// A Turns value of 0 becomes a one-turn modifier flagged hidden and temporary. The
        /// modifier's source is the ability when one is set, otherwise the attacking card. A
        /// status's own prefab name overrides the default prefab for its stat. StartFunc runs even
        /// for statuses with no stat type.
        /// </summary>
        protected void ApplyStatusEffects(ref ShotResult shot, Attack attack)
        {
            if(shot.statusEffects == null)
            {
                return;
            }

            foreach(var status in shot.statusEffects)
            {
                if(status.StatType != StatType.None)
                {
                    string prefab = null;
                    if(StatusEffect.defaultStatusEffectPrefabs.ContainsKey(status.StatType))
                    {
                        prefab = StatusEffect.defaultStatusEffectPrefabs[status.StatType];
                    }

                    StatModifierFlags flags = StatModifierFlags.None;
                    if(status.Turns == 0)
                    {
                        status.Turns = 1;
                        flags = StatModifierFlags.HideIcon | StatModifierFlags.Temporary;
                    }

                    IModifierSource source;
                    if(status.AbilitySource != null)
                    {
                        source = new AbilityModifier { Description = status.AbilitySource.Name };
                    }
                    else 
                    {
                        source = new CardModifier { card = attack.card };
                    }

                    _stats.AddModifier(status.StatType, status.Value, status.Turns, source, string.IsNullOrEmpty(status.EffectPrefabName) ? prefab : status.EffectPrefabName, status.ModifierType, flags);
                }
                if(!string.IsNullOrEmpty(status.StartFunc))
                {
                    status.InvokeStartFunc(attack.attacker, this, ref shot);
                }
            }
        }

        /// <summary>
        /// Refreshes the bars and idle animation first, then shows one popup per shot, with
        /// Retargeted shots shown like hits. For example, prefix "COUNTER" on a critical 12-damage
        /// shot reads "COUNTER CRITICAL 12", while a lethal shot shows its labels but no number.
        /// </summary>
        public void ShowAttackResults(Attack attack, AttackResult result, string prefix = "")
        {
            View.UpdateHealthBars();
            _hudNeedsUpdate = false;
            View.UpdateIdleAnimation();

            for(int i = 0; i < result.shotResults.Length; ++i)
            {
                ShotResult shot = result.shotResults[i];

                if(shot.hit == HitResult.Missed)
                {
                    View.ShowTextPopup("MISS", Color.red);
                }
                else if(shot.hit == HitResult.Evaded)
                {
                    View.ShowTextPopup("EVADED", Color.cyan);
                }
                else if(shot.hit == HitResult.Hit || shot.hit == HitResult.Retargeted)
                {
                    bool overrideDamageText = false;
                    StringBuilder sb = new StringBuilder();
                    if(prefix != string.Empty)
                    {
                        sb.Append(prefix);
                        sb.Append(" ");
                    }
                    if(shot.triggeredEffects.Contains(StatType.InstantKillChance))
                    {
                        sb.Append("LETHAL ");
                        overrideDamageText = true;
                    }
                    if(shot.triggeredEffects.Contains(StatType.CriticalChance))
                    {
                        sb.Append("CRITICAL ");
                    }
                    // The PUNCTURE label is hidden when the attack bypasses the hit check.
                    if(!attack.bypassHitCheck && shot.triggeredEffects.Contains(StatType.PunctureChance))
                    {
                        sb.Append("PUNCTURE ");
                    }
                    if(shot.triggeredEffects.Contains(StatType.StaggerChance))
                    {
                        sb.Append("STAGGER ");
                    }
                    if(!overrideDamageText)
                    {
                        if(shot.triggeredEffects.Contains(StatType.ShieldDamage) || shot.triggeredEffects.Contains(StatType.ShieldDamageOnly))
                        {
                            // Shield-damage shots show the larger of their shield damage and
                            // health damage.
                            sb.Append(Mathf.Max(shot.shieldDamage, shot.healthDamage));
                        }
                        else
                        {
                            sb.Append(shot.damage);
                        }
                    }

                    View.ShowTextPopup(sb.ToString(), Color.red);
                }
            }

            if(Cover != null)
            {
                Cover.ShowDamage();
            }

            // Death handling lives here, not in ProcessAttackResult: effects are cancelled,
            // handlers are cleared, UnitKilled is raised and the unit is detached from its
            // summoner.
            if(_stats[StatType.Health] <= 0)
            {
                Debug.Log(Name + " killed, attack card: " + (attack.card != null ? attack.card.Name : "<null>"));
                RemoveAllEffects();
                RemoveAllHandlers();
                Events.UnitKilled(this);
                if(Summoner != null)
                {
                    Summoner.SummonedUnits.Remove(this);
                }
            }
        }

        /// <summary>
        /// Each Root modifier adds one melee disable and each removal takes one off, so overlapping
        /// roots keep melee cards disabled until the last one ends. Health and shield modifiers
        /// refresh the bars now, or defer the refresh while a card is being played.
        /// </summary>
        private void OnStatModifierAdded(CombatUnit owner, StatModifier modifier)
        {
            if(owner != this)
            {
                return;
            }
            if(modifier.StatType == StatType.Root)
            {
                EnableCardType(DisabledCardType.Melee, false);
            }
            else if(modifier.StatType == StatType.Shields ||
                    modifier.StatType == StatType.MaxShields ||
                    modifier.StatType == StatType.Health ||
                    modifier.StatType == StatType.MaxHealth)
            {
                if(CombatManager.Instance.GetCurrentCard() != null)
                {
                    _hudNeedsUpdate = true;
                }
                else
                {
                    View.UpdateHealthBars();
                }
            }
        }

        /// <summary>
        /// While CombatManager has a current card, the refresh is deferred until OnCardPlayed;
        /// otherwise the bars update immediately.
        /// </summary>
        public void SetHUDDirty()
        {
            if(CombatManager.Instance.GetCurrentCard() != null)
            {
                _hudNeedsUpdate = true;
            }
            else
            {
                View.UpdateHealthBars();
            }

        }
        /// <summary>
        /// Mirrors OnStatModifierAdded, and also refreshes the idle animation after any of this
        /// unit's modifiers is removed.
        /// </summary>
        private void OnStatModifierRemoved(CombatUnit owner, StatModifier modifier)
        {
            if(owner != this)
            {
                return;
            }
            if(modifier.StatType == StatType.Root)
            {
                EnableCardType(DisabledCardType.Melee, true);
            }
            else if(modifier.StatType == StatType.Shields ||
                    modifier.StatType == StatType.MaxShields ||
                    modifier.StatType == StatType.Health ||
                    modifier.StatType == StatType.MaxHealth)
            {
                SetHUDDirty();
            }
            View.UpdateIdleAnimation();
        }

        private void OnStatChanged(CombatUnit owner, StatType type, float change)
        {
            if(owner != this)
            {
                return;
            }
            if(type == StatType.Shields ||
               type == StatType.MaxShields ||
               type == StatType.Health ||
               type == StatType.MaxHealth)
            {
                SetHUDDirty();
            }
        }

        private void OnCardAdded(Card card)
        {
            UpdateCardEnabledStatus();
        }

        /// <summary>
        /// Fires for a card played by any unit and flushes this unit's deferred health bar refresh.
        /// </summary>
        private void OnCardPlayed(CombatUnit unit, Card card, IEnumerable<CombatUnit> attackTargets, IEnumerable<CombatUnit> otherTargets)
        {
            if(_hudNeedsUpdate)
            {
                View.UpdateHealthBars();
                _hudNeedsUpdate = false;
            }
        }
    }
}
