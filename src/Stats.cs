/*
 * A set of stats and the combat maths that read them. A stat's value is built from three layers:
 * the base (a value set with SetBaseValue or moved with AddToBase, else the stat's default from
 * the stat table, e.g. 100 for To Hit), the fixed stats (equipment, class, ability, card entries)
 * and the modifiers (temporary changes with a turn count). AddToBase entries join the base, the
 * base is then multiplied by every Multiply entry, and the Add entries (and entries with no type)
 * are added last: value = (base + AddToBase) * Multiply + Add. Stats flagged RoundToInt in the
 * table read rounded. AddStats merges another set's layers without its defaults, so stats layered
 * from several sources count each default once; another set's modifiers join as fixed entries.
 *
 * Attacks: each target gets GetTotalNumberOfAttacks shots. A shot misfires with MisfireChance
 * (only when there is an attacker), misses unless it passes GetToHitChance, is evaded with the
 * target's GetEvasionChance, and otherwise hits; bypassHitCheck makes every shot hit. A hit deals
 * (base damage + a roll of 0..DamageRange) times a roll between DamageRangeMultiplierMin and Max
 * (1 when unset), times 1.25 (InvisibilityDamageMultiplier) while the attacker is invisible, plus
 * the attacker's focus on the target; a critical hit (attacks with an attacker only: CriticalChance
 * plus the melee or ranged chance) multiplies it by CriticalDamageMultiplier percent. The
 * target's DamageResistance (percent, lessened by the attacker's IgnoreDamageResistance percent)
 * and then its Armor (not against shield-only attacks) reduce it, rounded, never below 0. Shields
 * take damage first; ShieldDamage adds its percent against shields, ShieldDamageOnly never reaches
 * health, and a puncture goes straight to health. A hit also rolls InstantKillChance, PunctureChance,
 * StaggerChance and each status effect of the attack (ChancePct, plus the ChanceStat value when
 * AddChanceStat is set); what fires goes into the shot's triggered effects. Each hit with an
 * attacker gains it its Focus stat in focus on the target; after the attack is shown,
 * PostProcessAttack adds that focus and drains ShieldDrain percent of the shield damage dealt into
 * the attacker's shields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Derelicts
{
    public class Stats
    {
        public List<Stat> fixedStats = new List<Stat>();
        public List<StatModifier> modifiers = new List<StatModifier>();
        public CombatUnit owner;

        /// <summary>
        /// Bases set by SetBaseValue/AddToBase; a stat missing here has its table default as base.
        /// </summary>
        private readonly Dictionary<StatType, float> _baseValues = new Dictionary<StatType, float>();

        public Stats()
        {
        }

        public Stats(CombatUnit owner)
        {
            this.owner = owner;
        }

        public float this[StatType type]
        {
            get { return GetValue(type); }
        }

        public float GetValue(StatType type)
        {
            float baseValue = GetBase(type);
            float add = 0f;
            float multiply = 1f;

            foreach (Stat stat in fixedStats)
            {
                if (stat.StatType == type)
                {
                    Accumulate(stat.ModifierType, stat.Value, ref baseValue, ref add, ref multiply);
                }
            }
            foreach (StatModifier modifier in modifiers)
            {
                if (modifier.StatType == type)
                {
                    Accumulate(modifier.ModifierType, modifier.Value, ref baseValue, ref add, ref multiply);
                }
            }

            float value = baseValue * multiply + add;
            StatProperties properties;
            if (StatTypeExtensions.statProperties.TryGetValue(type, out properties) && (properties.flags & StatFlags.RoundToInt) != 0)
            {
                value = RoundToInt(value);
            }
            return value;
        }

        public void SetBaseValue(StatType type, float value)
        {
            _baseValues[type] = value;
        }

        /// <summary>
        /// Moves the stat's base by amount and returns the stat's new value. When amount is not
        /// negative, Shields and Health are held at MaxShields and MaxHealth. The owner hears of the
        /// change through Events.StatChanged.
        /// </summary>
        public float AddToBase(StatType type, float amount)
        {
            float oldValue = GetValue(type);
            _baseValues[type] = GetBase(type) + amount;

            if (amount >= 0f && (type == StatType.Shields || type == StatType.Health))
            {
                float max = GetValue(type == StatType.Shields ? StatType.MaxShields : StatType.MaxHealth);
                float value = GetValue(type);
                if (value > max)
                {
                    _baseValues[type] -= value - max;
                }
            }

            float newValue = GetValue(type);
            if (owner != null)
            {
                Events.StatChanged(owner, type, newValue - oldValue);
            }
            return newValue;
        }

        public void AddStats(Stats other)
        {
            if (other == null)
            {
                return;
            }

            fixedStats.AddRange(other.fixedStats);
            foreach (StatModifier modifier in other.modifiers)
            {
                fixedStats.Add(new Stat { StatType = modifier.StatType, ModifierType = modifier.ModifierType, Value = modifier.Value });
            }
            foreach (KeyValuePair<StatType, float> pair in other._baseValues)
            {
                float current;
                _baseValues[pair.Key] = _baseValues.TryGetValue(pair.Key, out current) ? current + pair.Value : pair.Value;
            }
        }

        public void AddStats(IEnumerable<Stat> stats)
        {
            if (stats == null)
            {
                return;
            }

            foreach (Stat stat in stats)
            {
                if (stat != null)
                {
                    fixedStats.Add(stat);
                }
            }
        }

        /// <summary>
        /// A copy with its own lists holding the same Stat and StatModifier objects, and no owner.
        /// </summary>
        public Stats Clone()
        {
            var copy = new Stats();
            CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// Makes target hold the same stats, modifiers and bases as this set; its owner is kept.
        /// </summary>
        public void CopyTo(Stats target)
        {
            if (target == this)
            {
                return;
            }

            target.fixedStats.Clear();
            target.fixedStats.AddRange(fixedStats);
            target.modifiers.Clear();
            target.modifiers.AddRange(modifiers);
            target._baseValues.Clear();
            foreach (KeyValuePair<StatType, float> pair in _baseValues)
            {
                target._baseValues[pair.Key] = pair.Value;
            }
        }

        public void Clear()
        {
            fixedStats.Clear();
            modifiers.Clear();
            _baseValues.Clear();
        }

        /// <summary>
        /// Adds a modifier owned by this set's owner. In combat every unit's AddModifier handlers may
        /// change it or turn it down (a handler returning nil), in which case null is returned.
        /// </summary>
        public StatModifier AddModifier(StatType type, float value, int turns, IModifierSource source, string effectPrefabName, StatModifierType modifierType = StatModifierType.Add, StatModifierFlags flags = StatModifierFlags.None)
        {
            var modifier = new StatModifier(type, value, turns, source, effectPrefabName, modifierType, flags);
            modifier.Owner = owner;

            if (owner != null)
            {
                CombatManager combat = CombatManager.Instance;
                if (combat != null && combat.Units != null)
                {
                    foreach (CombatUnit unit in combat.Units.ToArray())
                    {
                        modifier = LuaEvents.InvokeHandlers(unit, LuaHandlerType.AddModifier, modifier, owner);
                        if (modifier == null)
                        {
                            return null;
                        }
                    }
                }
            }

            modifiers.Add(modifier);
            if (owner != null)
            {
                Events.StatModifierAdded(owner, modifier);
            }
            return modifier;
        }

        public void RemoveModifier(StatModifier modifier)
        {
            if (modifiers.Remove(modifier) && owner != null)
            {
                Events.StatModifierRemoved(owner, modifier);
            }
        }

        /// <summary>
        /// Removes the modifiers that are buffs when flags has PositiveEffect and those that are
        /// debuffs when it has NegativeEffect.
        /// </summary>
        public void RemoveAllModifiers(StatFlags flags)
        {
            bool positive = (flags & StatFlags.PositiveEffect) != 0;
            bool negative = (flags & StatFlags.NegativeEffect) != 0;
            foreach (StatModifier modifier in modifiers.ToArray())
            {
                if ((positive && modifier.IsPositive()) || (negative && modifier.IsNegative()))
                {
                    RemoveModifier(modifier);
                }
            }
        }

        /// <summary>
        /// Removes the modifiers flagged Temporary, which last only for the card that made them.
        /// </summary>
        public void RemoveTemporaryModifiers()
        {
            foreach (StatModifier modifier in modifiers.ToArray())
            {
                if ((modifier.Flags & StatModifierFlags.Temporary) != 0)
                {
                    RemoveModifier(modifier);
                }
            }
        }

        /// <summary>
        /// Counts one turn off every modifier and removes those that run out.
        /// </summary>
        public void TickModifiers()
        {
            foreach (StatModifier modifier in modifiers.ToArray())
            {
                if (modifiers.Contains(modifier) && !modifier.Tick())
                {
                    RemoveModifier(modifier);
                }
            }
        }

        /// <summary>
        /// The value of every stat that some entry, modifier or base of this set names.
        /// </summary>
        public Dictionary<StatType, float> GetAllStats()
        {
            var types = new List<StatType>();
            foreach (StatType type in fixedStats.Select(s => s.StatType).Concat(modifiers.Select(m => m.StatType)).Concat(_baseValues.Keys))
            {
                if (type != StatType.None && !types.Contains(type))
                {
                    types.Add(type);
                }
            }

            var result = new Dictionary<StatType, float>();
            foreach (StatType type in types)
            {
                result[type] = GetValue(type);
            }
            return result;
        }

        /// <summary>
        /// To Hit in percent, 0 to 100: ToHitChance scaled by the melee or ranged hit chance (both
        /// 100 by default) for such a card; Accurate makes it at least 100.
        /// </summary>
        public float GetToHitChance(Card card)
        {
            float chance = this[StatType.ToHitChance];
            if (card != null)
            {
                if (card.IsMelee)
                {
                    chance *= this[StatType.MeleeToHitChance] / 100f;
                }
                else if (card.IsRanged)
                {
                    chance *= this[StatType.RangedToHitChance] / 100f;
                }
            }
            if (this[StatType.Accurate] > 0f)
            {
                chance = Mathf.Max(chance, 100f);
            }
            return Mathf.Clamp(RoundToInt(chance), 0, 100);
        }

        /// <summary>
        /// Evasion in percent, 0 to 100: Evasion plus the melee or ranged evasion for such a card.
        /// </summary>
        public float GetEvasionChance(Card card)
        {
            float chance = this[StatType.Evasion];
            if (card != null)
            {
                if (card.IsMelee)
                {
                    chance += this[StatType.MeleeEvasion];
                }
                else if (card.IsRanged)
                {
                    chance += this[StatType.RangedEvasion];
                }
            }
            return Mathf.Clamp(RoundToInt(chance), 0, 100);
        }

        /// <summary>
        /// NumberOfAttacks (at least one), plus the bonus burst hits of NumberOfShots for a
        /// multi-hit card.
        /// </summary>
        public int GetTotalNumberOfAttacks(bool isMultiHit)
        {
            int attacks = Mathf.Max(1, RoundToInt(this[StatType.NumberOfAttacks]));
            if (isMultiHit)
            {
                attacks += Mathf.Max(0, RoundToInt(this[StatType.NumberOfShots]));
            }
            return attacks;
        }

        /// <summary>
        /// Damage, or OverrideWeaponDamage when that is set.
        /// </summary>
        public float GetBaseDamage()
        {
            float overrideDamage = this[StatType.OverrideWeaponDamage];
            return Mathf.Max(0f, overrideDamage > 0f ? overrideDamage : this[StatType.Damage]);
        }

        /// <summary>
        /// InvisibilityDamageMultiplier while Invisibility is set, else 1.
        /// </summary>
        public float GetDamageMultiplier()
        {
            return this[StatType.Invisibility] > 0f ? this[StatType.InvisibilityDamageMultiplier] : 1f;
        }

        public void Dump()
        {
            var sb = new StringBuilder("Stats:");
            foreach (KeyValuePair<StatType, float> pair in GetAllStats())
            {
                sb.AppendFormat(" {0}={1}", pair.Key, pair.Value);
            }
            foreach (StatModifier modifier in modifiers)
            {
                sb.AppendFormat(" [{0} {1} {2} turns:{3}]", modifier.StatType, modifier.ModifierType, modifier.Value, modifier.TurnsLeft);
            }
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Rounds to the nearest integer, halves away from zero (2.5 gives 3, -2.5 gives -3).
        /// </summary>
        public static int RoundToInt(float value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rolls every shot of every target (see the header for the order of the rolls).
        /// </summary>
        public static void CalculateHits(Attack attack)
        {
            if (attack == null || attack.targets == null)
            {
                return;
            }

            Card card = attack.card;
            bool multiHit = card != null && card.IsMultiHit;
            foreach (AttackTarget target in attack.targets)
            {
                Stats stats = target.attackStats ?? attack.baseAttackStats ?? new Stats();
                if (target.shotResults == null)
                {
                    target.shotResults = new List<ShotResult>();
                }
                target.shotResults.Clear();

                int shots = stats.GetTotalNumberOfAttacks(multiHit);
                for (int i = 0; i < shots; i++)
                {
                    var shot = new ShotResult();
                    shot.equipment = attack.equipment;
                    shot.hit = RollHit(attack, target.targetUnit, stats);
                    target.shotResults.Add(shot);
                }
            }
        }

        /// <summary>
        /// Works out the damage of each hit shot against the target and the effects it triggers;
        /// nothing is applied to the target yet. The totals are the sums over the shots, the shield
        /// and health split reckoned from the target's shields now.
        /// </summary>
        public static AttackResult CalculateAttackResult(Attack attack, AttackTarget target)
        {
            var result = new AttackResult();
            result.target = target.targetUnit;
            result.equipment = attack.equipment;
            if (target.shotResults == null)
            {
                target.shotResults = new List<ShotResult>();
            }
            result.shotResults = target.shotResults.ToArray();

            Stats stats = target.attackStats ?? new Stats();
            CombatUnit defender = target.targetUnit;
            float shields = defender != null && defender.Stats != null ? defender.Stats[StatType.Shields] : 0f;

            foreach (ShotResult shot in result.shotResults)
            {
                shot.baseAttackDamage = attack.damageValue;
                if (shot.equipment == null)
                {
                    shot.equipment = attack.equipment;
                }
                if (shot.hit == HitResult.Hit)
                {
                    ResolveShot(attack, defender, stats, shot, ref shields);
                }
                if (shot.triggeredEffects == null)
                {
                    shot.triggeredEffects = new HashSet<StatType>();
                }
                if (shot.statusEffects == null)
                {
                    shot.statusEffects = new StatusEffect[0];
                }

                result.triggeredEffects.UnionWith(shot.triggeredEffects);
                result.totalRawDamage += shot.rawDamage;
                result.totalDamage += shot.damage;
                result.totalShieldDamage += shot.shieldDamage;
                result.totalHealthDamage += shot.healthDamage;
                result.focusGained += shot.focusGained;
            }
            return result;
        }

        /// <summary>
        /// The damage range one shot of the attack would deal to the target, after its defences,
        /// without critical hits.
        /// </summary>
        public static void CalculateAttackDamage(Attack attack, CombatUnit target, Stats attackStats, out float min, out float max)
        {
            Stats stats = attackStats ?? new Stats();
            float low, high;
            GetRangeMultipliers(stats, out low, out high);
            float bonus = GetFocusBonus(attack.attacker, target);
            bool shieldOnly = stats[StatType.ShieldDamageOnly] > 0f;

            min = ApplyDefences(ScaleDamage(attack.damageValue, 0f, low, stats) + bonus, stats, target, shieldOnly);
            max = ApplyDefences(ScaleDamage(attack.damageValue, stats[StatType.DamageRange], high, stats) + bonus, stats, target, shieldOnly);
        }

        /// <summary>
        /// The damage a card deals in its owner's hands before any target's defences, for the
        /// card face: the card's weapon (or the character's best weapon of the card's kind) layered
        /// with the equipment bonus, the character's stats and the card's stats.
        /// </summary>
        public static void CalculateBaseCardDamage(Card card, Character character, out int repeatCount, out float low, out float high)
        {
            Equipment equipment = card.Source as Equipment;
            if (equipment == null && character != null && character.Inventory != null)
            {
                equipment = character.Inventory.GetBestWeapon(card.IsMelee ? "Equipment_Weapon_Melee" : "Equipment_Weapon_Ranged");
            }

            Stats stats = equipment != null && equipment.Stats != null ? equipment.GetAttackStats() : new Stats();
            if (character != null && character.Inventory != null)
            {
                stats.AddStats(character.Inventory.GetBonusAttackStats());
                stats.AddStats(character.Stats);
            }
            stats.AddStats(card.Stats);

            float lowMultiplier, highMultiplier;
            GetRangeMultipliers(stats, out lowMultiplier, out highMultiplier);
            float baseDamage = stats.GetBaseDamage();
            low = RoundToInt(ScaleDamage(baseDamage, 0f, lowMultiplier, stats));
            high = RoundToInt(ScaleDamage(baseDamage, stats[StatType.DamageRange], highMultiplier, stats));
            repeatCount = stats.GetTotalNumberOfAttacks(card.IsMultiHit);
        }

        /// <summary>
        /// Runs after the attack has been applied and shown: the attacker drains ShieldDrain percent
        /// of the shield damage dealt into its own shields and keeps the focus it gained on the
        /// target.
        /// </summary>
        public static void PostProcessAttack(Attack attack, CombatUnit target, Stats attackStats, AttackResult result)
        {
            CombatUnit attacker = attack.attacker;
            if (result == null || attacker == null || target == null)
            {
                return;
            }

            float drain = attackStats != null ? attackStats[StatType.ShieldDrain] : 0f;
            if (drain > 0f && result.totalShieldDamage > 0f && !attacker.IsDead)
            {
                float amount = RoundToInt(result.totalShieldDamage * drain / 100f);
                if (amount > 0f)
                {
                    attacker.Heal(amount, 0f, "DRAIN");
                }
            }

            if (result.focusGained != 0)
            {
                attacker.SetFocus(target, attacker.GetFocusForTarget(target) + result.focusGained);
            }
        }

        private float GetBase(StatType type)
        {
            float value;
            if (_baseValues.TryGetValue(type, out value))
            {
                return value;
            }
            StatProperties properties;
            return StatTypeExtensions.statProperties.TryGetValue(type, out properties) ? properties.defaultValue : 0f;
        }

        private static void Accumulate(StatModifierType modifierType, float value, ref float baseValue, ref float add, ref float multiply)
        {
            switch (modifierType)
            {
                case StatModifierType.AddToBase:
                    baseValue += value;
                    break;
                case StatModifierType.Multiply:
                    multiply *= value;
                    break;
                default:
                    add += value;
                    break;
            }
        }

        private static bool Roll(float chancePct)
        {
            if (chancePct <= 0f)
            {
                return false;
            }
            if (chancePct >= 100f)
            {
                return true;
            }
            return UnityEngine.Random.value * 100f < chancePct;
        }

        private static HitResult RollHit(Attack attack, CombatUnit target, Stats stats)
        {
            if (attack.bypassHitCheck)
            {
                return HitResult.Hit;
            }
            if (attack.attacker != null && Roll(stats[StatType.MisfireChance]))
            {
                return HitResult.Misfire;
            }
            if (!Roll(stats.GetToHitChance(attack.card)))
            {
                return HitResult.Missed;
            }
            if (target != null && target.Stats != null && Roll(target.Stats.GetEvasionChance(attack.card)))
            {
                return HitResult.Evaded;
            }
            return HitResult.Hit;
        }

        private static void ResolveShot(Attack attack, CombatUnit defender, Stats stats, ShotResult shot, ref float shields)
        {
            var triggered = new HashSet<StatType>();
            var statusEffects = new List<StatusEffect>();

            float low, high;
            GetRangeMultipliers(stats, out low, out high);
            float extra = UnityEngine.Random.Range(0, Mathf.Max(0, (int)stats[StatType.DamageRange]) + 1);
            float damage = ScaleDamage(attack.damageValue, extra, UnityEngine.Random.Range(low, high), stats);
            damage += GetFocusBonus(attack.attacker, defender);

            Card card = attack.card;
            if (attack.attacker != null)
            {
                float critical = stats[StatType.CriticalChance];
                if (card != null && card.IsMelee)
                {
                    critical += stats[StatType.MeleeCriticalChance];
                }
                else if (card != null && card.IsRanged)
                {
                    critical += stats[StatType.RangedCriticalChance];
                }
                if (Roll(critical))
                {
                    damage *= stats[StatType.CriticalDamageMultiplier] / 100f;
                    triggered.Add(StatType.CriticalChance);
                }
                shot.focusGained = RoundToInt(stats[StatType.Focus]);
            }
            shot.attackDamage = damage;

            if (Roll(stats[StatType.InstantKillChance]))
            {
                triggered.Add(StatType.InstantKillChance);
            }
            if (Roll(stats[StatType.PunctureChance]))
            {
                triggered.Add(StatType.PunctureChance);
            }
            if (Roll(stats[StatType.StaggerChance]))
            {
                triggered.Add(StatType.StaggerChance);
            }
            bool shieldOnly = stats[StatType.ShieldDamageOnly] > 0f;
            if (shieldOnly)
            {
                triggered.Add(StatType.ShieldDamageOnly);
            }

            if (attack.statusEffects != null)
            {
                foreach (StatusEffect effect in attack.statusEffects)
                {
                    float chance = effect.ChancePct + (effect.AddChanceStat ? stats[effect.ChanceStat] : 0f);
                    if (!Roll(chance))
                    {
                        continue;
                    }
                    statusEffects.Add(effect.Clone());
                    if (effect.ChanceStat != StatType.None)
                    {
                        triggered.Add(effect.ChanceStat);
                    }
                    if (effect.StatType != StatType.None)
                    {
                        triggered.Add(effect.StatType);
                    }
                }
            }

            shot.rawDamage = RoundToInt(damage);
            shot.damage = ApplyDefences(damage, stats, defender, shieldOnly);

            if (triggered.Contains(StatType.PunctureChance))
            {
                shot.shieldDamage = 0f;
                shot.healthDamage = shot.damage;
            }
            else if (shieldOnly)
            {
                shot.shieldDamage = Mathf.Min(shot.damage, shields);
                shot.healthDamage = 0f;
            }
            else if (stats[StatType.ShieldDamage] > 0f && shields > 0f)
            {
                float bonus = 1f + stats[StatType.ShieldDamage] / 100f;
                shot.shieldDamage = Mathf.Min(RoundToInt(shot.damage * bonus), shields);
                shot.healthDamage = Mathf.Max(0f, RoundToInt(shot.damage - shot.shieldDamage / bonus));
                triggered.Add(StatType.ShieldDamage);
            }
            else
            {
                shot.shieldDamage = Mathf.Min(shot.damage, shields);
                shot.healthDamage = shot.damage - shot.shieldDamage;
            }
            shields = Mathf.Max(0f, shields - shot.shieldDamage);

            shot.triggeredEffects = triggered;
            shot.statusEffects = statusEffects.ToArray();
        }

        private static void GetRangeMultipliers(Stats stats, out float low, out float high)
        {
            low = stats[StatType.DamageRangeMultiplierMin];
            high = stats[StatType.DamageRangeMultiplierMax];
            if (low <= 0f && high <= 0f)
            {
                low = high = 1f;
            }
            else if (low <= 0f)
            {
                low = high;
            }
            else if (high < low)
            {
                high = low;
            }
        }

        private static float ScaleDamage(float baseDamage, float extra, float rangeMultiplier, Stats stats)
        {
            return (baseDamage + extra) * rangeMultiplier * stats.GetDamageMultiplier();
        }

        private static float GetFocusBonus(CombatUnit attacker, CombatUnit target)
        {
            return attacker != null && target != null ? attacker.GetFocusForTarget(target) : 0f;
        }

        private static float ApplyDefences(float damage, Stats attackStats, CombatUnit target, bool shieldOnly)
        {
            if (target != null && target.Stats != null)
            {
                float ignore = Mathf.Clamp(attackStats[StatType.IgnoreDamageResistance], 0f, 100f);
                float resistance = Mathf.Clamp(target.Stats[StatType.DamageResistance] * (1f - ignore / 100f), 0f, 100f);
                damage *= 1f - resistance / 100f;
                if (!shieldOnly)
                {
                    damage -= target.Stats[StatType.Armor];
                }
            }
            return Mathf.Max(0, RoundToInt(damage));
        }
    }
}
