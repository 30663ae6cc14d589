/*
 * Card data is read from XML database entries, and per-character Card instances are built from
 * those templates. CreateInstance and CopyTo deep-clone Values and Stats, and re-point each cloned
 * stat's Source at the new card, so editing an instance leaves the template alone. All other
 * arrays are shared by reference. ExpandValues fills description placeholders from card values and
 * skill stats. ExpandAbilityStats resolves stat text through the CharacterAbility set as Source.
 * Disable and Enable keep a counter, so nested disables need the same number of enables before the
 * card is usable again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Derelicts
{
    /// <summary>
    /// A named number that ExpandValues substitutes into card text, optionally scaled by a skill
    /// bonus of BonusType; Clone copies all three fields so instances never share a value object
    /// with the template.
    /// </summary>
    [Serializable]
    public class CardValue
    {
        [System.Xml.Serialization.XmlElement]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlElement]
        public float Value { get; set; }
        [System.Xml.Serialization.XmlElement]
        public SkillBonusType BonusType { get; set; }

        public CardValue Clone()
        {
            return new CardValue()
            {
                Name = this.Name,
                Value = this.Value,
                BonusType = this.BonusType,
            };
        }
    }

    [System.Xml.Serialization.XmlRoot]
    public class Card : DatabaseEntry, System.IEquatable<Card>, IModifierSource, IStatSource
    {
        /// <summary>
        /// Every array starts empty rather than null, so loops such as ExpandValues and the HashSet
        /// built in HasProperty work on a card whose data never sets them.
        /// </summary>
        public Card()
        {
            this.Stats = new Stat[0];
            Values = new CardValue[0];
            StatusIcons = new StatusIconType[0];
            StatusEffects = new StatusEffect[0];
            AttackerAnimations = new string[0];
            DefenderAnimations = new string[0];
            AttackerEffectTags = new string[0];
            DefenderEffectTags = new string[0];
            AttackerSoundTags = new string[0];
            DefenderSoundTags = new string[0];
            TipTags = new string[0];
            Properties = new string[0];
        }

        /// <summary>
        /// Recomputed from DatabaseID on each read; there is no setter, so the ID is changed
        /// through DatabaseID.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ID")]
        public string CardID { get { return this.DatabaseID.ToString(); } }

        [System.Xml.Serialization.XmlElement]
        public CardType Type { get; set; }

        [System.Xml.Serialization.XmlElement]
        public CardSymbolType Symbol { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string SymbolText { get; set; }

        [System.Xml.Serialization.XmlArray, System.Xml.Serialization.XmlArrayItem("Icon")]
        public StatusIconType[] StatusIcons { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Group { get; set; }

        /// <summary>
        /// For example, Group "Melee" and Name "Slash" give "Melee/Slash"; a null or empty Group
        /// gives just the Name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public string NameWithGroup
        {
            get
            {
                if (!string.IsNullOrEmpty(Group))
                {
                    return string.Format("{0}/{1}", this.Group, Name);
                }
                else
                {
                    return Name;
                }
            }
        }

        [System.Xml.Serialization.XmlElement]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlArray]
        public CardValue[] Values { get; set; }

        private string _script;

        /// <summary>
        /// Lazily loaded through AssetLoader from "cardscripts" at ScriptPath on the first read,
        /// then cached. If no asset comes back the field stays null and the load is tried again on
        /// the next read. Assigning the text directly, as CreateInstance and CopyTo do, fills the
        /// cache so the new card never loads it itself.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public string Script
        {
            get {
                if (_script != null)
                    return _script;
                TextAsset asset = (TextAsset)AssetLoader.LoadAsset("cardscripts", ScriptPath);
                if (asset != null)
                    _script = asset.text;
                return _script;
            }
            set { _script = value; }
        }

        [System.Xml.Serialization.XmlElement]
        public string ScriptPath { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool IsAttack { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool IsMelee { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool IsRanged { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool IsMultiHit { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool IsAbility { get; set; }

        /// <summary>
        /// Runtime-only; Character.GetAllCards sets it to the owning character's rank in the source
        /// ability.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerialization, System.Xml.Serialization.XmlIgnore]
        public int AbilityRank { get; set; }

        [System.Xml.Serialization.XmlArray]
        public Stat[] Stats { get; set; }

        [System.Xml.Serialization.XmlArray]
        public StatusEffect[] StatusEffects { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] AttackerAnimations { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] DefenderAnimations { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool DisableShieldEffect { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] AttackerEffectTags { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] DefenderEffectTags { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] AttackerSoundTags { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] DefenderSoundTags { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] TipTags { get; set; }

        [System.Xml.Serialization.XmlArray]
        public string[] Properties { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Comments { get; set; }

        /// <summary>
        /// Builds a fresh instance from the database template, or logs and returns null for an
        /// unknown ID. The ID is parsed again from the string rather than copied. If the template
        /// has no Values, the constructor's empty array stays. DisableCount starts at 0, so every
        /// new instance is enabled.
        /// </summary>
        public static Card CreateInstance(string databaseId)
        {
            Card entry = Database.Instance.GetEntry<Card>(databaseId);
            if (entry == null)
            {
                Debug.LogError("Card not found: " + databaseId);
                return null;
            }

            Card card = new Card();
            card.DatabaseID = ID.GetID(databaseId);
            card.Type = entry.Type;
            card.Symbol = entry.Symbol;
            card.SymbolText = entry.SymbolText;
            card.StatusIcons = entry.StatusIcons;
            card.Name = entry.Name;
            card.Group = entry.Group;
            card.Description = entry.Description;
            card.ScriptPath = entry.ScriptPath;
            card.Script = entry.Script;
            card.IsAttack = entry.IsAttack;
            card.IsMelee = entry.IsMelee;
            card.IsRanged = entry.IsRanged;
            card.IsMultiHit = entry.IsMultiHit;
            card.IsAbility = entry.IsAbility;
            card.AbilityRank = entry.AbilityRank;
            
            if (entry.Values != null)
            {
                card.Values = new CardValue[entry.Values.Length];
                for (int i = 0; i < entry.Values.Length; i++)
                {
                    card.Values[i] = entry.Values[i].Clone();
                }
            }

            if (entry.Stats != null)
            {
                card.Stats = new Stat[entry.Stats.Length];
                for (int i = 0; i < entry.Stats.Length; i++)
                {
                    card.Stats[i] = entry.Stats[i].Clone();
                    // Stats cloned from the template would still point at the template, so each is
                    // re-pointed at this instance.
                    card.Stats[i].Source = card;
                }
            }
            else
            {
                card.Stats = new Stat[0];
            }
            // These arrays are shared with the template, so changing an element on one instance
            // changes every instance and the template.
            card.StatusEffects = entry.StatusEffects;
            card.AttackerAnimations = entry.AttackerAnimations;
            card.DefenderAnimations = entry.DefenderAnimations;
            card.DisableShieldEffect = entry.DisableShieldEffect;
            card.AttackerEffectTags = entry.AttackerEffectTags;
            card.DefenderEffectTags = entry.DefenderEffectTags;
            card.AttackerSoundTags = entry.AttackerSoundTags;
            card.DefenderSoundTags = entry.DefenderSoundTags;
            card.TipTags = entry.TipTags;
            card.Properties = entry.Properties;
            card.Comments = entry.Comments;
            card.DisableCount = 0;
            return card;
        }

        /// <summary>
        /// Returns an empty string, not null, for an unknown ID.
        /// </summary>
        public static string GetCardName(string cardId)
        {
            Card card = Database.Instance.GetEntry<Card>(cardId);
            return card != null ? card.Name : string.Empty;
        }

        public static ID CreateID()
        {
            return DatabaseManager.CreateUniqueID("Card");
        }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public ICardSource Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// The setter reads value.Character, so assigning null throws a NullReferenceException; it
        /// also overwrites Character with the owner's character.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public CombatUnit Owner
        {
            get { return _owner; }
            set { 
                _owner = value;
                this.Character = _owner.Character;
            }
        }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public Character Character { get; set; }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public InventoryItem Mod { get; set; }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public bool IsQueued { get; set; }

        /// <summary>
        /// True only while no Disable call is still waiting for its matching Enable.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public bool Enabled
        {
            get { return DisableCount == 0; }
        }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public int DisableCount { get; set; }

        [System.Xml.Serialization.XmlIgnore, Polenter.Serialization.ExcludeFromSerialization]
        public string DisableReason { get; set; }

        public string GetScriptAssetPath()
        {
            return System.IO.Path.Combine("CardScripts", ScriptPath);
        }

        public override string ToString()
        {
            // Shows the name with the first five characters of the ID string dropped; an ID string
            // shorter than five characters makes Substring throw.
            return string.Format("{0} ({1})", Name, DatabaseID.ToString().Substring(5));
        }

        /// <summary>
        /// Equality is by reference, so two instances made from the same template by CreateInstance
        /// are never equal.
        /// </summary>
        public bool Equals(Card other)
        {
            return object.ReferenceEquals(this, other);
        }

        /// <summary>
        /// The set is built from Properties on the first call and cached. Replacing Properties
        /// afterwards does not change the answer.
        /// </summary>
        public bool HasProperty(string prop)
        {
            if (_properties == null)
            {
                _properties = new HashSet<string>(Properties);
            }

            return _properties.Contains(prop);
        }

        /// <summary>
        /// Source must already be a CharacterAbility, or the cast throws; GetAllCards sets it
        /// before calling this. A stat whose TextValue is a number parsed with the invariant
        /// culture uses that number, for example "0.5" gives 0.5 and "1,500" gives 1500. Any other
        /// text is looked up as an ability value name at the given rank, and unknown names give 0.
        /// </summary>
        public void ExpandAbilityStats(int rank)
        {
            var ability = (CharacterAbility)Source;
            foreach (var stat in Stats)
            {
                float value = 0;
                if (float.TryParse(stat.TextValue, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    stat.Value = value;
                }
                else
                {
                    stat.Value = ability.GetValue(stat.TextValue, rank);
                }
            }
        }

        /// <summary>
        /// For each value, the skill-adjusted amount replaces tokens in this order: "%%Name" with
        /// percent minus 100, "%Name" with percent, "$Name" with the raw amount, then
        /// "$(Name:word)" with the word pluralized by the truncated raw amount. Unadjusted 1.25
        /// with roundToInt false gives "%%Name" = 25, "%Name" = 125 and "$Name" = 1.25.
        /// </summary>
        public string ExpandValues(string text, Stats skillStats, bool roundToInt)
        {
            string result = text;
            foreach (var value in this.Values)
            {
                float skillBonus = value.Value;
                // With null skillStats the stored value is used unchanged.
                if (skillStats != null)
                {
                    skillBonus = Skills.ApplyBonus(value.BonusType, this.Type, skillStats, value.Value);
                }
                float valueAmount = skillBonus * 100;
                if (roundToInt)
                {
                    valueAmount = Derelicts.Stats.RoundToInt(valueAmount);
                }

                // "%%" must go before "%", because "%Name" is a substring of "%%Name" and would
                // otherwise leave a stray "%".
                result = result.Replace("%%" + value.Name, (valueAmount - 100).ToString());
                result = result.Replace("%" + value.Name, valueAmount.ToString());
                
                float rawValue = roundToInt ? Derelicts.Stats.RoundToInt(skillBonus) : skillBonus;
                result = result.Replace("$" + value.Name, rawValue.ToString());

                // "$Name" has already been replaced above, but "$(Name:" is untouched by that,
                // because "(" follows "$".
                System.Text.RegularExpressions.Regex regex = 
                    new System.Text.RegularExpressions.Regex(String.Format("\\$\\({0}:([^)]*)\\)", value.Name));
                result = regex.Replace(result, (m) =>
                    {
                        return UIHelpers.Pluralize((int)rawValue, m.Groups[1].Value);
                    });
            }
            return result;
        }

        /// <summary>
        /// The count is floored at 0. For example, two Disable calls followed by one Enable leave
        /// the count at 1 and return false; a second Enable returns true and clears the reason.
        /// Calling this on an already enabled card also returns true.
        /// </summary>
        public bool Enable()
        {
            this.DisableCount = Mathf.Max(DisableCount - 1, 0);
            if (DisableCount == 0)
            {
                this.DisableReason = string.Empty;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only on the change from enabled to disabled, when the count becomes 1. An
        /// empty reason keeps the earlier one, so the first non-empty reason stays until a later
        /// one replaces it.
        /// </summary>
        public bool Disable(string reason = "")
        {
            DisableCount++;
            if (reason != string.Empty)
            {
                this.DisableReason = reason;
            }
            return DisableCount == 1;
        }

        /// <summary>
        /// Uses the same cloning rules as CreateInstance but also carries runtime state: disable
        /// count, source, character and owner. If this card's Stats or Values are null, the copy
        /// keeps its own arrays.
        /// </summary>
        public void CopyTo(Card copy)
        {
            copy.DatabaseID = this.DatabaseID;
            copy.Type = this.Type;
            copy.Symbol = this.Symbol;
            copy.SymbolText = this.SymbolText;
            copy.StatusIcons = this.StatusIcons;
            copy.Name = this.Name;
            copy.Group = this.Group;
            copy.Description = this.Description;
            copy.ScriptPath = this.ScriptPath;
            copy.Script = this.Script;
            copy.IsAttack = this.IsAttack;
            copy.IsMelee = this.IsMelee;
            copy.IsRanged = this.IsRanged;
            copy.IsMultiHit = this.IsMultiHit;
            copy.IsAbility = this.IsAbility;
            copy.AbilityRank = this.AbilityRank;
            if (this.Stats != null)
            {
                copy.Stats = new Stat[this.Stats.Length];
                for (int i = 0; i < this.Stats.Length; i++)
                {
                    copy.Stats[i] = this.Stats[i].Clone();
                    copy.Stats[i].Source = copy;
                }
            }
            if (this.Values != null)
            {
                copy.Values = new CardValue[this.Values.Length];
                for (int i = 0; i < this.Values.Length; i++)
                {
                    copy.Values[i] = this.Values[i].Clone();
                }
            }
            copy.StatusEffects = this.StatusEffects;
            copy.AttackerAnimations = this.AttackerAnimations;
            copy.DefenderAnimations = this.DefenderAnimations;
            copy.DisableShieldEffect = this.DisableShieldEffect;
            copy.AttackerEffectTags = this.AttackerEffectTags;
            copy.DefenderEffectTags = this.DefenderEffectTags;
            copy.AttackerSoundTags = this.AttackerSoundTags;
            copy.DefenderSoundTags = this.DefenderSoundTags;
            copy.TipTags = this.TipTags;
            copy.Properties = this.Properties;
            copy.Comments = this.Comments;
            copy.DisableCount = this.DisableCount;
            copy.Source = this.Source;
            copy.Character = this.Character;
            // Owner is copied only when set, because its setter dereferences the value; when set,
            // it also replaces the Character assigned just above with the owner's character.
            if (this.Owner != null)
            {
                copy.Owner = Owner;
            }
        }

        private ICardSource _source;
        /// <summary>
        /// Cache filled on the first HasProperty call.
        /// </summary>
        private HashSet<string> _properties;

        private CombatUnit _owner;
    }

    /// <summary>
    /// GetDisplayName throws KeyNotFoundException for any CardType missing from the table. Note
    /// that Speech is shown as "Mental".
    /// </summary>
    public static class CardTypeExtensions
    {
        public static Dictionary<CardType, string> displayNames;

        public static string GetDisplayName(this CardType type)
        {
            return displayNames[type];
        }

        static CardTypeExtensions()
        {
            displayNames = new Dictionary<CardType, string>
            {
                { CardType.None, string.Empty },
                { CardType.Weapon, "Weapon" },
                { CardType.Tech, "Tech" },
                { CardType.Medical, "Medical" },
                { CardType.Speech, "Mental" },
                { CardType.Scavenging, "Scavenging" }
            };
        }
    }
}
