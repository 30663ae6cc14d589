/*
 * Defines the database types for ability trees, abilities and class stat rows. An ability keeps
 * per-rank number tables by name; rank r reads index r - 1. Stat bonuses, card counts ("Cards")
 * and text placeholders all refer to those names. GetDescription first cuts DetailText to the
 * lines for a rank with GetTextForRank, then fills the placeholders with ExpandValues. AbilityTree
 * turns CharacterClassStat rows into additive stats for a given level.
 */
using UnityEngine;
using System;
using System.Text;

namespace Derelicts
{
    public class AbilityTreePropertyAttribute : PropertyAttribute
    {
        public bool specializationsOnly = false;
    }

    [System.Xml.Serialization.XmlRoot]
    public class AbilityTree : DatabaseEntry
    {
        [System.Xml.Serialization.XmlElement]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement]
        public StatType PrimarySkillStat { get; set; }

        [System.Xml.Serialization.XmlArray, System.Xml.Serialization.XmlArrayItem("SkillStat")]
        public CharacterClassStat[] Skills { get; set; }

        /// <summary>
        /// Each row gives BaseValue + IncreasePerLevel × max(level - 1, 0) as an Add modifier. For
        /// example, base 10 and +2 per level give 16 at level 4; level 1 or below gives the base,
        /// 10.
        /// </summary>
        public System.Collections.Generic.List<Stat> GetStatsForLevel(int level)
        {
            var stats = new System.Collections.Generic.List<Stat>();
            foreach (var skill in this.Skills)
            {
                var value = skill.BaseValue + skill.IncreasePerLevel * Mathf.Max(level - 1, 0);
                stats.Add(new Stat {
                    StatType = skill.StatType,
                    ModifierType = StatModifierType.Add,
                    Value = value
                });
            }
            return stats;
        }
    }

    /// <summary>
    /// Values[i] is the amount at rank i + 1. Clone copies the array, so edits to a copy leave the
    /// original alone.
    /// </summary>
    [Serializable]
    public class AbilityValue
    {
        public AbilityValue()
        {
            Values = new float[0];
        }

        [System.Xml.Serialization.XmlElement]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlArray]
        public float[] Values { get; set; }

        [System.Xml.Serialization.XmlElement]
        public SkillBonusType BonusType { get; set; }

        public AbilityValue Clone()
        {
            var copy = new AbilityValue();
            copy.Name = Name;
            copy.Values = new float[Values.Length];
            Array.Copy(Values, copy.Values, Values.Length);
            copy.BonusType = this.BonusType;
            return copy;
        }
    }

    /// <summary>
    /// Value is either a numeric literal or the name of an AbilityValue; GetStats decides which at
    /// the chosen rank.
    /// </summary>
    [Serializable]
    public class AbilityStatBonus
    {
        [System.Xml.Serialization.XmlElement]
        public StatType StatType { get; set; }

        [System.Xml.Serialization.XmlElement]
        public StatModifierType ModifierType { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Value { get; set; }

        public AbilityStatBonus Clone()
        {
            return new AbilityStatBonus()
            {
                StatType = this.StatType,
                ModifierType = this.ModifierType,
                Value = this.Value,
            };
        }
    }

    [System.Xml.Serialization.XmlRoot]
    public class CharacterAbility : DatabaseEntry, IStatSource, ICardSource, IModifierSource
    {
        [System.Xml.Serialization.XmlElement]
        public DatabaseEntryRef<AbilityTree> Tree { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string ShortName { get; set; }

        [System.Xml.Serialization.XmlElement]
        public int Level { get; set; }

        [System.Xml.Serialization.XmlElement]
        public int NumberOfRanks { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string DetailText { get; set; }

        [System.Xml.Serialization.XmlArray]
        public AbilityValue[] Values { get; set; }

        [System.Xml.Serialization.XmlArray, System.Xml.Serialization.XmlArrayItem("StatBonus")]
        public AbilityStatBonus[] StatBonuses { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string CardId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string LuaStartFunction { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string LuaStatFunction { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Comments { get; set; }

        public string Description { get { return this.Name; } }

        /// <summary>
        /// Returns the bonus type of the first value whose name matches exactly (case-sensitive),
        /// or None when none does.
        /// </summary>
        public SkillBonusType GetValueBonusType(string valueName)
        {
            foreach (var value in this.Values)
            {
                if (value.Name.Equals(valueName))
                {
                    return value.BonusType;
                }
            }
            return SkillBonusType.None;
        }

        /// <summary>
        /// A rank outside 1..NumberOfRanks, or an unknown name, gives 0. For example, Values {5, 8,
        /// 12} at rank 2 gives 8. A table shorter than the rank throws IndexOutOfRangeException.
        /// </summary>
        public float GetValue(string valueName, int rank)
        {
            if (rank < 1 || rank > this.NumberOfRanks)
            {
                return 0;
            }

            foreach (var value in this.Values)
            {
                if (value.Name.Equals(valueName))
                {
                    return value.Values[rank - 1];
                }
            }
            return 0;
        }

        /// <summary>
        /// The "Cards" value is truncated to an int; an ability with no CardId always gives 0.
        /// </summary>
        public int GetNumberOfCards(int rank)
        {
            if (string.IsNullOrEmpty(CardId))
            {
                return 0;
            }
            return (int)GetValue("Cards", rank);
        }

        /// <summary>
        /// Lines before any tag are kept. A tag at or below the rank clears everything collected so
        /// far, so the highest qualifying section wins. The first tag above the rank skips the rest
        /// until an [End], and only lines after an [End] are added afterwards. For example, "intro
        /// / [Rank 1] A / [Rank 2] B / [End] / outro" gives "A\noutro" at rank 1, "B\noutro" at
        /// rank 2 and "intro\noutro" at rank 0.
        /// </summary>
        public static string GetTextForRank(string text, int rank)
        {
            // read the text line-by-line, and pull out only the lines for the provided rank
            // conditional statements are in the form of [Rank <rank>] and closed by [End]

            var lines = System.Text.RegularExpressions.Regex.Split(text, "\r\n|\r|\n");
            StringBuilder result = new StringBuilder();

            bool found = false;
            bool end = false;
            foreach (var line in lines)
            {
                // A tag may sit anywhere in the line, and its whole line is dropped; the lazy
                // ".*?" lets "[Rank 12]" capture 12.
                var match = System.Text.RegularExpressions.Regex.Match(line, @"\[Rank.*?(\d+)\]",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    if (found)
                    {
                        continue;
                    }

                    int value = int.Parse(match.Groups[1].Value);
                    if (value > rank)
                    {
                        found = true;
                        continue;
                    }
                    else
                    {
                        // Clearing here also drops any intro text gathered before the qualifying
                        // tag.
                        result.Length = 0;
                    }
                }
                else
                {
                    match = System.Text.RegularExpressions.Regex.Match(line, @"\[End\]",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        end = true;
                        continue;
                    }
                    else if (!found || end)
                    {
                        result.Append(line);
                        result.Append("\n");
                    }
                }
            }
            // Lines are joined with "\n" whatever the input's line endings, and trailing newlines
            // are trimmed.
            return result.ToString().TrimEnd(new [] { '\n' });
        }

        /// <summary>
        /// The rank is clamped into 1..NumberOfRanks, unlike GetValue, which returns 0 out of
        /// range. Tokens are replaced in the same order as Card.ExpandValues, but from the per-rank
        /// table with no skill bonus. For example, 0.3 with rounding gives "%Name" = 30 and
        /// "%%Name" = -70.
        /// </summary>
        public string ExpandValues(string text, int rank, bool roundToInt)
        {
            rank = Mathf.Clamp(rank, 1, this.NumberOfRanks);

            string result = text;
            foreach (var value in this.Values)
            {
                float amount = value.Values[rank - 1];
                float valueAmount = amount * 100;
                if (roundToInt)
                {
                    valueAmount = Stats.RoundToInt(valueAmount);
                }

                result = result.Replace("%%" + value.Name, (valueAmount - 100).ToString());
                result = result.Replace("%" + value.Name, valueAmount.ToString());

                float rawValue = roundToInt ? Stats.RoundToInt(amount) : amount;
                result = result.Replace("$" + value.Name, rawValue.ToString());

                System.Text.RegularExpressions.Regex regex = 
                    new System.Text.RegularExpressions.Regex(String.Format("\\$\\({0}:([^)]*)\\)", value.Name));
                result = regex.Replace(result, (m) =>
                    {
                        return UIHelpers.Pluralize((int)rawValue, m.Groups[1].Value);
                    });
            }
            return result;
        }

        public string GetDescription(int rank)
        {
            string txt = GetTextForRank(this.DetailText, rank);
            return ExpandValues(txt, rank, true);
        }

        /// <summary>
        /// Builds a new array on each call, one Stat per bonus, with Source set to this ability.
        /// Numeric text is parsed with the invariant culture; other text is looked up with
        /// GetValue, so it gives 0 for an unknown name or a rank out of range.
        /// </summary>
        public Stat[] GetStats(int rank)
        {
            var stats = new System.Collections.Generic.List<Stat>();
            foreach (var bonus in this.StatBonuses)
            {
                var stat = new Stat()
                {
                    StatType = bonus.StatType,
                    ModifierType = bonus.ModifierType,
                    Source = this
                };
                float value = 0;
                if (float.TryParse(bonus.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    stat.Value = value;
                }
                else
                {
                    stat.Value = this.GetValue(bonus.Value, rank);
                }
                stats.Add(stat);
            }
            return stats.ToArray();
        }

        /// <summary>
        /// Copies the editable fields and deep-clones Values and StatBonuses; Tree and the database
        /// ID are not copied. If this ability's arrays are null, the copy keeps its own.
        /// </summary>
        public void CopyTo(CharacterAbility copy)
        {
            copy.Name = this.Name;
            copy.ShortName = this.ShortName;
            copy.Level = this.Level;
            copy.NumberOfRanks = this.NumberOfRanks;
            copy.DetailText = this.DetailText;
            copy.Comments = this.Comments;
            
            if (this.Values != null)
            {
                copy.Values = new AbilityValue[this.Values.Length];
                for (int i = 0; i < this.Values.Length; i++)
                {
                    copy.Values[i] = this.Values[i].Clone();
                }
            }
            if (this.StatBonuses != null)
            {
                copy.StatBonuses = new AbilityStatBonus[this.StatBonuses.Length];
                for (int i = 0; i < this.StatBonuses.Length; i++)
                {
                    copy.StatBonuses[i] = this.StatBonuses[i].Clone();
                }
            }

            copy.CardId = this.CardId;
            copy.LuaStartFunction = this.LuaStartFunction;
            copy.LuaStatFunction = this.LuaStatFunction;
        }
    }

    public class CharacterClassPropertyAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// One stat row of a tree; AbilityTree.GetStatsForLevel grows it linearly by IncreasePerLevel
    /// for each level above 1.
    /// </summary>
    public class CharacterClassStat
    {
        [System.Xml.Serialization.XmlElement]
        public StatType StatType { get; set; }

        [System.Xml.Serialization.XmlElement]
        public float BaseValue { get; set; }

        [System.Xml.Serialization.XmlElement]
        public float IncreasePerLevel { get; set; }
    }
}
