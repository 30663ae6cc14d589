/*
 * A player character's runtime state is combined from inventory, bonus stats, owned ability ranks,
 * class and specialization to produce stats, combat cards and a CombatUnit. Stats, GetCombatUnit
 * and UpdateMaxShieldsAndHealth each rebuild their totals from a clone of the inventory support
 * stats, adding other layers on top. Abilities is keyed by the ability's DatabaseID string. An
 * OwnedAbility's ability reference may be null until GetAllCards loads it from the database, and
 * GetAbilityStats dereferences it. XP, level and ability points are derived from GameManager
 * config tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Derelicts
{
    /// <summary>
    /// numCardsSelected is how many of the ability's cards to include; GetAllCards caps it by the
    /// count allowed at the current rank.
    /// </summary>
    public class OwnedAbility
    {
        public CharacterAbility ability;
        public int rank;
        public int numCardsSelected;
    }

    public class Character
    {
        public string Name { get; set; }
        public string Nickname { get; set; }
        public Sprite Portrait { get; set; }
        public CharacterClass Class { get; set; }
        public DatabaseEntryRef<AbilityTree> Specialization { get; set; }
        public int Level {get; set;}
        public int Experience {get; set;}
        public int Health {get; set;}
        public int MaxHealth {get; set;}
        public int BaseHealth { get; set; }
        public int Shields {get; set;}
        public int MaxShields {get; set;}
        public int Order {get; set;}
        public CharacterInventory Inventory {get; set;}

        public Dictionary<string, OwnedAbility> Abilities { get; set; }

        public GameObject UnitView { get; set; }
        public string CharacterMap { get; set; }
        public int MissionCost { get; set; }
        public Stat[] BonusStats { get; set; }

        /// <summary>
        /// Builds a new Stats object on every read, in this order: inventory support stats, bonus
        /// stats, ability stats, class stats for Level, then specialization stats for Level - 2.
        /// AbilityTree clamps low levels, so at level 3 or below the specialization adds only its
        /// base values.
        /// </summary>
        public Stats Stats
        {
            get {
                Stats stats = Inventory.GetSupportStats().Clone();
                stats.AddStats(this.BonusStats);
                stats.AddStats(this.GetAbilityStats());
                if (Class != null)
                {
                    stats.AddStats(Class.GetStatsForLevel(Level));
                }
                if (Specialization != null)
                {
                    stats.AddStats(Specialization.Entry.GetStatsForLevel(Level - 2));
                }
                return stats;
            }
        }

        /// <summary>
        /// Ability cards are made one instance per copy: for example, 3 selected but 2 allowed at
        /// the current rank gives 2 cards. Each description is first cut down to its rank section,
        /// then filled from the ability's per-rank values. The card's stat text is resolved after
        /// that. Last, every card in the list, inventory cards included, is filled from the
        /// character stats plus the inventory's bonus attack stats.
        /// </summary>
        public List<Card> GetAllCards()
        {
            var list = Inventory.GetAllCards();

            foreach (var key in Abilities.Keys)
            {
                if (Abilities[key].ability == null)
                {
                    // The ability is loaded here and stored on the OwnedAbility, so later calls
                    // such as GetAbilityStats can use it.
                    Abilities[key].ability = Database.Instance.GetEntry<Derelicts.CharacterAbility>(key);
                }
                var ability = Abilities[key].ability;

                if (!string.IsNullOrEmpty(ability.CardId))
                {
                    int numCards = Mathf.Min(Abilities[key].numCardsSelected,
                        ability.GetNumberOfCards(Abilities[key].rank));
                    for (int i = 0; i < numCards; i++)
                    {
                        Card card = Card.CreateInstance(ability.CardId);
                        card.Source = ability;
                        card.Character = this;
                        int rank = GetAbilityRank(ability);
                        card.Description = CharacterAbility.GetTextForRank(card.Description, rank);
                        card.Description = ability.ExpandValues(card.Description, rank, true);
                        card.ExpandAbilityStats(rank);
                        card.AbilityRank = rank;
                        list.Add(card);
                    }
                }
            }

            Stats stats = this.Stats.Clone();
            stats.AddStats(Inventory.GetBonusAttackStats());
            foreach (var card in list)
            {
                card.Description = card.ExpandValues(card.Description, stats, true);
            }
            return list;
        }

        /// <summary>
        /// Only support, bonus and ability stats count here; class and specialization stats are
        /// left out. Shields are refilled to the new maximum. Without a Class, the earlier
        /// BaseHealth is kept. For example, base 50 plus a MaxHealth stat of 10 gives MaxHealth 60.
        /// </summary>
        public void UpdateMaxShieldsAndHealth()
        {
            Stats stats = this.Inventory.GetSupportStats().Clone();
            stats.AddStats(this.BonusStats);
            stats.AddStats(this.GetAbilityStats());

            MaxShields = Stats.RoundToInt(stats[StatType.MaxShields]);
            Shields = MaxShields;

            if (Class != null)
            {
                BaseHealth = (int)Class.GetStatForLevel(StatType.MaxHealth, Level);
            }
            MaxHealth = BaseHealth + Stats.RoundToInt(stats[StatType.MaxHealth]);
        }

        public void Heal()
        {
            this.Health = MaxHealth;
        }

        /// <summary>
        /// For example, thresholds 100 and 300 with 150 XP give (150 - 100) / 200 = 0.25.
        /// </summary>
        public float GetFractionToNextLevel()
        {
            int curr = GameManager.Instance.config.GetLevelXP(this.Level);
            int next = GameManager.Instance.config.GetLevelXP(this.Level + 1);
            return (float)(this.Experience - curr) / (next - curr);
        }

        /// <summary>
        /// Experience is capped at one less than GetLevelXP(4) before the level is recomputed. The
        /// LevelUp event fires once even when several levels are gained at once. The capped total
        /// is returned.
        /// </summary>
        public int AddXP(int xp)
        {
            this.Experience += xp;
            this.Experience = Mathf.Min(this.Experience, GameManager.Config.GetLevelXP(4) - 1);
            int prevLevel = this.Level;
            Level = GameManager.Instance.config.GetLevelForXP(this.Experience);
            if (this.Level > prevLevel)
            {
                Events.LevelUp(this);
            }
            return Experience;
        }

        /// <summary>
        /// Returns 0 for an ability the character does not own.
        /// </summary>
        public int GetAbilityRank(CharacterAbility ability)
        {
            if (this.Abilities.ContainsKey(ability.DatabaseID.ToString()))
            {
                return this.Abilities[ability.DatabaseID.ToString()].rank;
            }
            return 0;
        }

        public List<Stat> GetAbilityStats()
        {
            List<Stat> stats = new List<Stat>();
            foreach (var key in Abilities.Keys)
            {
                stats.AddRange(Abilities[key].ability.GetStats(Abilities[key].rank));
            }
            return stats;
        }

        /// <summary>
        /// Total points for the level minus the sum of owned ranks; for example, 5 points with
        /// ranks 2 and 1 leaves 2. The result can go below zero if ranks exceed the level's total.
        /// </summary>
        public int GetAvailableAbilityPoints()
        {
            var total = GameManager.Config.GetTotalAbilityPointsForLevel(this.Level);
            foreach (var key in Abilities.Keys)
            {
                total -= Abilities[key].rank;
            }
            return total;
        }

        /// <summary>
        /// Needs a free point, a rank below NumberOfRanks, and the ability's tree matching either
        /// the class tree or the specialization.
        /// </summary>
        public bool CanUpgradeAbility(CharacterAbility ability)
        {
            if (GetAvailableAbilityPoints() <= 0)
            {
                return false;
            }
            if (GetAbilityRank(ability) >= ability.NumberOfRanks)
            {
                return false;
            }
            return ability.Tree.Equals(this.Class.AbilityTree) ||
                ability.Tree.Equals(this.Specialization);
        }

        /// <summary>
        /// An existing rank is overwritten without clamping, and its selected card count is left as
        /// it was. A new entry is clamped to 1..NumberOfRanks, and its selected card count starts
        /// at the ability's card count for the requested rank.
        /// </summary>
        public void SetAbilityRank(CharacterAbility ability, int rank)
        {
            if (this.Abilities.ContainsKey(ability.DatabaseID.ToString()))
            {
                Abilities[ability.DatabaseID.ToString()].rank = rank;
            }
            else
            {
                var o = new OwnedAbility();
                o.ability = ability;
                o.rank = Mathf.Clamp(rank, 1, ability.NumberOfRanks);
                if (!string.IsNullOrEmpty(ability.CardId))
                {
                    o.numCardsSelected = ability.GetNumberOfCards(rank);
                }
                Abilities.Add(ability.DatabaseID.ToString(), o);
            }
        }

        /// <summary>
        /// The unit shares this character's Inventory. Its stats are layered the same way as the
        /// Stats property, with the unit set as their owner.
        /// </summary>
        public CombatUnit GetCombatUnit()
        {
            CombatUnit unit = new CombatUnit();
            unit.Character = this;
            unit.CharacterMap = this.CharacterMap;
            unit.Team = CombatTeam.Player;
            unit.Type = UnitType.Biological | UnitType.Mechanical;
            unit.Name = this.Name;
            unit.Level = this.Level;
            unit.Order = this.Order;
            unit.Portrait = this.Portrait;
            unit.Inventory = this.Inventory;
            unit.Stats = this.Inventory.GetSupportStats().Clone();
            unit.Stats.owner = unit;

            unit.Stats.AddStats(this.BonusStats);
            unit.Stats.AddStats(this.GetAbilityStats());
            if (this.Class != null)
            {
                unit.Stats.AddStats(this.Class.GetStatsForLevel(Level));
            }
            if (this.Specialization != null)
            {
                unit.Stats.AddStats(this.Specialization.Entry.GetStatsForLevel(Level - 2));
            }
            // Shields start full at MaxShields, while Health carries over the character's current
            // value.
            unit.Stats.SetBaseValue(StatType.Shields, unit.Stats[StatType.MaxShields]);
            unit.Stats.SetBaseValue(StatType.Health, this.Health);
            float maxHealth = unit.Stats[StatType.MaxHealth];
            // When GetValue reports no positive MaxHealth, the base is set from the indexer
            // reading if that is positive, and otherwise from the character's MaxHealth property.
            if (unit.Stats.GetValue(StatType.MaxHealth) <= 0)
            {
                unit.Stats.SetBaseValue(StatType.MaxHealth, maxHealth > 0 ? maxHealth : this.MaxHealth);
            }
            return unit;
        }
    }
}
