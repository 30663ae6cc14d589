/*
 * Holds one stat entry: a stat type, an add or multiply modifier, a number and an optional text.
 * Unity serializes it through the private fields, and XML through the matching properties. Source
 * and Ability are runtime links that are left out of both XML and Polenter serialization. The
 * description methods format the entry for display, and ToString formats it for logs.
 */
namespace Derelicts
{
    using System;
    using UnityEngine;
    using Polenter.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    public class Stat
    {
        [SerializeField]
        private StatType _statType;

        [SerializeField]
        private StatModifierType _modifierType;

        [SerializeField]
        private float _value;

        [SerializeField]
        private string _textValue;

        public Stat()
        {
        }

        [XmlElement]
        public StatType StatType
        {
            get
            {
                return _statType;
            }

            set
            {
                _statType = value;
            }
        }

        [XmlElement]
        public StatModifierType ModifierType
        {
            get
            {
                return _modifierType;
            }

            set
            {
                _modifierType = value;
            }
        }

        [XmlElement]
        public float Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        [XmlElement]
        public string TextValue
        {
            get
            {
                return _textValue;
            }

            set
            {
                _textValue = value;
            }
        }

        [XmlIgnore]
        [ExcludeFromSerialization]
        public IStatSource Source
        {
            get; set;
        }

        [ExcludeFromSerialization]
        [XmlIgnore]
        public CharacterAbility Ability
        {
            get; set;
        }

        public Stat Clone()
        {
            // Copies Source but not Ability, so a clone loses its ability link.
            return new Stat() { StatType = StatType, ModifierType = ModifierType, Value = Value, TextValue = TextValue, Source = Source };
        }

        public string GetDescription(bool signed = false)
        {
            string statname = StatType.GetProperties().displayName;
            // Multiply values are factors: 1.25 shows as "+25% name", 0.8 as "-20% name", and 1 as
            // "0% name".
            if (ModifierType == StatModifierType.Multiply)
            {
                return string.Format("{1:+#;-#;0}% {0}", statname, (Value - 1f) * 100f);
            }
            else
            {
                // Percent-valued stats get a % after the number; when signed is set, positives get
                // a +, so 5 shows as +5 while 0 stays 0.
                string percent = StatType.IsPercentValue() ? "%" : string.Empty;
                if (signed)
                {
                    return string.Format("{1:+#;-#;0}{2} {0}", statname, Stats.RoundToInt(Value), percent);
                }
                return string.Format("{1}{2} {0}", statname, Stats.RoundToInt(Value), percent);
            }
        }

        /// <summary>
        /// Same formatting rules as the additive case of GetDescription, but with the name first,
        /// as in "name: +5%".
        /// </summary>
        public static string MakeDescription(StatType type, float value, bool signed = false)
        {
            string statname = type.GetProperties().displayName;
            string percent = type.IsPercentValue() ? "%" : string.Empty;
            if (signed)
            {
                return string.Format("{0}: {1:+#;-#;0}{2}", statname, Stats.RoundToInt(value), percent);
            }
            return string.Format("{0}: {1}{2}", statname, Stats.RoundToInt(value), percent);
        }
        
        public override string ToString()
        {
            string str;
            if (ModifierType == StatModifierType.Multiply)
            {
                // Uses the raw enum name rather than the display name; Source's name is appended
                // when a Source is set.
                str = string.Format("{0} *{1}", StatType, Value);
            }
            else
            {
                str = string.Format("{0} {1:+#;-#;0}", StatType, Value);
            }

            if (Source != null)
            {
                str += string.Format(" ({0})", Source.Name);
            }

            return str;
        }
    }
}
