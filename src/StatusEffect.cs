/*
 * Describes a chance-based status effect loaded from XML: which stat it changes, how and by how
 * much, for how many turns, and the names of optional Lua functions run when it starts and before
 * an attack. Each value lives in a Unity-serialized private field exposed through an XmlElement
 * property, so the same data works with both serializers. GetDescription builds tooltip text, and
 * the two Invoke methods look up the named function in the Dialogue System Lua environment on
 * every call and pass it wrapped game objects. CombineEffects relies on Clone to merge two effect
 * lists without changing either input.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Language.Lua;
using PixelCrushers.DialogueSystem;

namespace Derelicts
{
    [Serializable]
    public class StatusEffect
    {
        /// <summary>
        /// Membership here, not the stat's flags, decides IsStatusEffect: Cold and Knockdown are
        /// both NegativeEffect in the stat table, but only Knockdown is listed.
        /// </summary>
        public static HashSet<StatType> statusEffectTypes = new HashSet<StatType>
            {
                StatType.Knockdown,
                StatType.Stun,
                StatType.Invisibility,
                StatType.Accurate,
                StatType.Radiation,
                StatType.DisableActions,
                StatType.Root,
                StatType.Taunt,
                StatType.Overload,
                StatType.Fear,
                StatType.Confusion,
                StatType.FastDeployment,
            };

        /// <summary>
        /// Chance in percent; the fallback description truncates it with an int cast, so 25.9 shows
        /// as 25.
        /// </summary>
        [SerializeField] private float _chancePct;
        [SerializeField] private StatType _chanceStat;
        [SerializeField] private bool _addChanceStat;
        [SerializeField] private StatType _statType;
        [SerializeField] private StatModifierType _modifierType;
        [SerializeField] private float _value;
        [SerializeField] private int _turns;
        [SerializeField] private string _effectPrefabName;
        /// <summary>
        /// Names of global Lua functions, resolved at each invoke instead of at load, so a wrong
        /// name only appears later as a logged error.
        /// </summary>
        [SerializeField] private string _startFunc;
        [SerializeField] private string _preattackFunc;

        static public Dictionary<StatType, string> defaultStatusEffectPrefabs = new Dictionary<StatType, string>
        {
            { StatType.Radiation, "RadiationEffect" }
        };

        [XmlElement]
        public float ChancePct
        {
            get { return _chancePct; }
            set { _chancePct = value; }
        }

        [XmlElement]
        public StatType ChanceStat
        {
            get { return _chanceStat; }
            set { _chanceStat = value; }
        }

        [XmlElement]
        public bool AddChanceStat
        {
            get { return _addChanceStat; }
            set { _addChanceStat = value; }
        }

        [XmlElement]
        public StatType StatType
        {
            get { return _statType; }
            set { _statType = value; }
        }

        [XmlElement]
        public StatModifierType ModifierType
        {
            get { return _modifierType; }
            set { _modifierType = value; }
        }

        [XmlElement]
        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        [XmlElement]
        public int Turns
        {
            get { return _turns; }
            set { _turns = value; }
        }

        [XmlElement]
        public string EffectPrefabName
        {
            get { return _effectPrefabName; }
            set { _effectPrefabName = value; }
        }

        [XmlElement]
        public string StartFunc
        {
            get { return _startFunc; }
            set { _startFunc = value; }
        }

        [XmlElement]
        public string PreAttackFunc
        {
            get { return _preattackFunc; }
            set { _preattackFunc = value; }
        }

        /// <summary>
        /// Template with string.Format placeholders such as {0}, filled with rounded ItemValues,
        /// and $(n:word) tokens for pluralized words; when it is set, ItemValues must be non-null.
        /// </summary>
        [XmlElement]
        public string DescriptionFormat { get; set; }

        [XmlElement]
        public float[] ItemValues { get; set; }

        /// <summary>
        /// Set only at runtime and never written to XML.
        /// </summary>
        [XmlIgnore]
        public CharacterAbility AbilitySource { get; set; }

        public StatusEffect()
        {
            
        }

        /// <summary>
        /// Copies every property; ItemValues gets a new array with the same elements, so editing
        /// the copy's values leaves the original alone, and a null array stays null. AbilitySource
        /// is shared, not copied.
        /// </summary>
        public StatusEffect Clone()
        {
            var copy = new StatusEffect();
            copy.ChancePct = this.ChancePct;
            copy.ChanceStat = this.ChanceStat;
            copy.AddChanceStat = this.AddChanceStat;
            copy.StatType = this.StatType;
            copy.ModifierType = this.ModifierType;
            copy.Value = this.Value;
            copy.Turns = this.Turns;
            copy.EffectPrefabName = this.EffectPrefabName;
            copy.StartFunc = this.StartFunc;
            copy.PreAttackFunc = this.PreAttackFunc;
            copy.DescriptionFormat = this.DescriptionFormat;
            if (ItemValues != null)
            {
                copy.ItemValues = new float[ItemValues.Length];
                Array.Copy(ItemValues, copy.ItemValues, ItemValues.Length);
            }
            copy.AbilitySource = AbilitySource;
            return copy;
        }

        /// <summary>
        /// With DescriptionFormat "Deals {0} over $(1:turn)" and ItemValues {12, 3}, the token
        /// becomes Pluralize(3, "turn") and {0} becomes "12". Without a format, ChancePct 25.9,
        /// AddChanceStat true, StatType Stun and Turns 2 give "+25% Stun (" plus Pluralize(2,
        /// "turn") plus ")".
        /// </summary>
        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(DescriptionFormat))
            {
                var itemValues = new string[ItemValues.Length];
                for (int i = 0; i < ItemValues.Length; ++i)
                {
                    itemValues[i] = Stats.RoundToInt(ItemValues[i]).ToString();
                }
                // \d matches a single digit, so only indices 0 to 9 work, and an index past
                // ItemValues throws IndexOutOfRangeException.
                var regex = new Regex(@"\$\((\d):([^)]*)\)");
                var description = regex.Replace(DescriptionFormat, m =>
                {
                    var valueIndex = int.Parse(m.Groups[1].Value);
                    return UIHelpers.Pluralize(Stats.RoundToInt(ItemValues[valueIndex]), m.Groups[2].Value, false);
                });
                // Runs after the token replacement, so braces in pluralized text are read as
                // placeholders, and {n} with n at or beyond ItemValues.Length throws
                // FormatException.
                return string.Format(description, itemValues);
            }

            var valueString = string.Format("{0}{1}%", AddChanceStat ? "+" : string.Empty, (int)ChancePct);
            return string.Format("{0} {1} ({2})", valueString, StatType, UIHelpers.Pluralize(Turns, "turn", false));
        }

        /// <summary>
        /// Calls the function with the effect, attacker, target and shot; a returned Lua table
        /// replaces shot through the ref parameter, while any other result or a missing function
        /// leaves shot unchanged.
        /// </summary>
        public void InvokeStartFunc(CombatUnit attacker, CombatUnit target, ref ShotResult shot)
        {
            var func = Lua.Environment.GetValue(_startFunc) as LuaFunction;
            if (func == null)
            {
                Debug.LogError("InvokeStartFunc: Function " + _startFunc + " not found");
                return;
            }

            var result = func.Invoke(new LuaValue[] {
                LuaStatusEffect.Create(this),
                LuaWrappers.Unit(attacker),
                LuaWrappers.Unit(target),
                LuaWrappers.ShotResult(shot) }) as LuaTable;

            if (result != null)
            {
                shot = LuaWrappers.TableToShotResult(result);
            }
        }

        /// <summary>
        /// A null name returns the attack silently. The function must return userdata wrapping an
        /// Attack; a non-userdata result or a missing function logs an error and returns the
        /// original attack.
        /// </summary>
        public Attack InvokePreAttackFunc(Attack attack)
        {
            if (_preattackFunc == null)
                return attack;

            var func = Lua.Environment.GetValue(_preattackFunc) as LuaFunction;
            if (func == null)
            {
                Debug.LogError("InvokePreAttackFunc: Function " + _preattackFunc + " not found");
                return attack;
            }

            var returnVal = func.Invoke(new LuaValue[] {
                LuaStatusEffect.Create(this),
                LuaWrappers.Attack(attack) }) as LuaUserdata;

            if (returnVal == null)
            {
                Debug.LogError("PreAttackFunc " + _preattackFunc + " returned invalid Attack");
                return attack;
            }

            return (Attack) returnVal.Value;
        }


        public static bool IsStatusEffect(StatType type)
        {
            return statusEffectTypes.Contains(type);
        }

        /// <summary>
        /// Effects match when ChanceStat, StatType and ModifierType agree; ChancePct is not
        /// compared. A match keeps effect1's other fields but takes the larger Value and Turns, so
        /// Stun for 1 turn merged with Stun for 3 gives one Stun for 3 turns. Unmatched effects2
        /// entries follow all of effects1, in order.
        /// </summary>
        public static StatusEffect[] CombineEffects(StatusEffect[] effects1, StatusEffect[] effects2)
        {
            var result = new List<StatusEffect>();
            var combined = new List<StatusEffect>();
            foreach (var effect1 in effects1)
            {
                var copy = effect1.Clone();
                result.Add(copy);
                foreach (var effect2 in effects2)
                {
                    if (effect1.ChanceStat == effect2.ChanceStat && effect1.StatType == effect2.StatType &&
                        effect1.ModifierType == effect2.ModifierType)
                    {
                        copy.Value = Mathf.Max(copy.Value, effect2.Value);
                        copy.Turns = Mathf.Max(copy.Turns, effect2.Turns);
                        combined.Add(effect2);
                    }
                }
            }

            foreach (var effect in effects2)
            {
                // Contains uses reference equality because StatusEffect does not override Equals,
                // so it skips only the exact effects2 objects matched above.
                if (!combined.Contains(effect))
                {
                    result.Add(effect.Clone());
                }
            }

            return result.ToArray();
        }
    }
}
