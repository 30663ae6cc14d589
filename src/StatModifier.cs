/*
 * Tracks one timed stat change on a combat unit. Tick counts its turns down and posts an event
 * each time, IsPositive and IsNegative classify it by the stat's effect flags, and Cancel removes
 * it from its owner's stats. A TurnsLeft of -1 means the modifier never expires through ticking.
 */
namespace Derelicts
{
    /// <summary>
    /// Represents a temporary change to a creature's stats received from card effects.
    /// Stat modifiers have two durations: some are removed at end of combat, while 
    /// others last a certain number of turns.
    /// </summary>
    public class StatModifier : ITickEffect
    {
        public StatModifier(StatType statType, float value, int turnsLeft, IModifierSource source, string prefabName, StatModifierType modifierType = StatModifierType.Add, StatModifierFlags flags = StatModifierFlags.None)
        {
            StatType = statType;
            Value = value;
            TurnsLeft = turnsLeft;
            Source = source;
            EffectPrefabName = prefabName;
            ModifierType = modifierType;
            Flags = flags;
            // CardName is taken once from the source's description and does not follow later
            // changes to it.
            CardName = Source != null ? Source.Description : string.Empty;
        }

        public StatType StatType { get; private set; }

        public float Value { get; set; }

        public StatModifierType ModifierType { get; private set; }

        public int TurnsLeft { get; set; }

        /// <summary>
        /// When set, the next Tick leaves TurnsLeft unchanged and then clears the flag.
        /// </summary>
        public bool FreeTick { get; set; }

        public IModifierSource Source { get; private set; }

        public CombatUnit Owner { get; set; }

        public string EffectPrefabName { get; set; }

        public StatModifierFlags Flags { get; set; }

        public string CardName { get; private set; }

        public bool Tick()
        {
            // -1 marks a modifier without a turn count: it posts the tick event and always stays.
            if (TurnsLeft == -1)
            {
                Events.PostEffectTick(this);
                return true;
            }

            if (!FreeTick)
            {
                TurnsLeft--;
            }

            FreeTick = false;

            Events.PostEffectTick(this);
            // Returning false tells the caller the modifier has expired. Example: TurnsLeft 2 with
            // FreeTick set stays at 2 on the first tick, drops to 1 on the second, and reaches 0
            // on the third.
            if (TurnsLeft == 0)
            {
                return false;
            }

            return true;
        }

        public bool IsPositive()
        {
            // For a stat flagged as a positive effect, a multiplier above 1 or an addition above 0
            // counts as positive; exactly 1 or 0 is neither. Stats with neither flag are never
            // positive.
            if ((StatType.GetProperties().flags & StatFlags.PositiveEffect) != 0)
            {
                if (ModifierType == StatModifierType.Multiply)
                {
                    return Value > 1f;
                }
                else
                {
                    return Value > 0f;
                }
            }
            else if ((StatType.GetProperties().flags & StatFlags.NegativeEffect) != 0)
            {
                if (ModifierType == StatModifierType.Multiply)
                {
                    return Value < 1f;
                }
                else
                {
                    return Value < 0f;
                }
            }
            else
            {
                return false;
            }
        }

        public bool IsNegative()
        {
            // Mirror of IsPositive: a stat flagged negative is harmful when raised, and a stat
            // flagged positive is harmful when lowered.
            if ((StatType.GetProperties().flags & StatFlags.PositiveEffect) != 0)
            {
                if (ModifierType == StatModifierType.Multiply)
                {
                    return Value < 1f;
                }
                else
                {
                    return Value < 0f;
                }
            }
            else if ((StatType.GetProperties().flags & StatFlags.NegativeEffect) != 0)
            {
                if (ModifierType == StatModifierType.Multiply)
                {
                    return Value > 1f;
                }
                else
                {
                    return Value > 0f;
                }
            }
            else
            {
                return false;
            }
        }

        public void Cancel()
        {
            // Without an owner there are no stats to remove it from.
            if (Owner != null)
            {
                Owner.Stats.RemoveModifier(this);
            }
        }

        public StatModifier Clone()
        {
            // The clone keeps the owner but starts with FreeTick false and takes CardName afresh
            // from the source.
            return new StatModifier(StatType, Value, TurnsLeft, Source, EffectPrefabName, ModifierType, Flags) { Owner = Owner };
        }

        public override string ToString()
        {
            // Status effects show only their name, without a number.
            if (StatusEffect.IsStatusEffect(StatType))
            {
                return StatType.GetProperties().displayName;
            }
            else if (ModifierType == StatModifierType.Multiply)
            {
                return string.Format("{0:+#;-#;0}% {1}", (Value - 1f) * 100f, StatType.GetProperties().displayName);
            }
            else
            {
                return string.Format("{0:+#;-#;0} {1}", Stats.RoundToInt(Value), StatType.GetProperties().displayName);
            }
        }
    }
}
