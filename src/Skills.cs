/*
 * Turns a character's skill stats into card bonuses and tooltip text. Each bonus formula reads its
 * factor from GameManager.Config.skillBonuses at call time. Most formulas scale a value by 1 +
 * skill × factor / 100; critical chance and card draw add skill × factor instead, and loot returns
 * skill × factor alone. ApplyBonus, Damage and Duration pick the formula from the bonus type and
 * card type, then look up the matching skill in a Stats. GetDetailsText runs the same formulas on
 * a base of 100 to show each bonus as a percentage.
 */
namespace Derelicts
{
    using System.Text;
    using UnityEngine;

    public static class Skills
    {
        /// <summary>
        /// Only the five card skills map to a card type; any other stat returns CardType.None.
        /// </summary>
        public static CardType SkillToCardType(StatType skill)
        {
            switch (skill)
            {
                case StatType.Weaponry:
                    return CardType.Weapon;
                case StatType.Tech:
                    return CardType.Tech;
                case StatType.Medical:
                    return CardType.Medical;
                case StatType.Scavenging:
                    return CardType.Scavenging;
                case StatType.Speech:
                    return CardType.Speech;
            }

            return CardType.None;
        }

        public static string GetTitle(StatType skill)
        {
            // The stat's display name is wrapped in a rich-text color tag.
            return string.Format("<color=#a94976>{0}</color>", skill.GetProperties().displayName);
        }

        public static string GetDetailsText(StatType skill, float stat)
        {
            var sb = new StringBuilder();

            string sTitle = GetTitle(skill);
            sb.Append(string.Format("{0} {1}\n\n", sTitle, stat));

            switch (skill)
            {
                case StatType.Weaponry:
                    {
                        // Feeding in 100 and subtracting 100 turns a multiplier into a percentage:
                        // with a factor of 1 and a skill of 20, WeaponryDamage gives 120 and the
                        // line reads +20%.
                        sb.Append(string.Format("+{0}% damage on {1} cards\n", Stats.RoundToInt(WeaponryDamage(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% duration on {1} cards\n", Stats.RoundToInt(WeaponryDuration(stat, 100f) - 100f), sTitle));
                        // Critical chance is additive, so a base of 0 yields the bonus points
                        // directly.
                        sb.Append(string.Format("+{0}% critical chance on {1} cards\n", Stats.RoundToInt(WeaponryCriticalChance(stat, 0f)), sTitle));
                        break;
                    }
                case StatType.Tech:
                    {
                        sb.Append(string.Format("+{0}% shield damage on {1} cards\n", Stats.RoundToInt(TechShieldDamage(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% shields restored on {1} cards\n", Stats.RoundToInt(TechShieldRestore(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% duration on {1} cards\n", Stats.RoundToInt(TechDuration(stat, 100f) - 100f), sTitle));
                        break;
                    }
                case StatType.Medical:
                    {
                        sb.Append(string.Format("+{0}% more powerful {1} card buffs\n", Stats.RoundToInt(MedicalBuff(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% temporary health from {1} cards\n", Stats.RoundToInt(MedicalHealth(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% duration on {1} cards\n", Stats.RoundToInt(MedicalDuration(stat, 100f) - 100f), sTitle));
                        break;
                    }
                case StatType.Scavenging:
                    {
                        sb.Append(string.Format("+{0}% damage on {1} cards\n", Stats.RoundToInt(ScavengingDamage(stat, 100f) - 100f), sTitle));
                        // This line uses fixed skill thresholds of 50 and 100 rather than calling
                        // ScavengingCardDraw: 49 shows +0, 50 shows +1, and 100 or more shows +2.
                        if (stat < 50f)
                            sb.Append(string.Format("+0 card draw / discard on {0} cards\n", sTitle));
                        else if (stat < 100f)
                            sb.Append(string.Format("+1 card draw / discard on {0} cards\n", sTitle));
                        else
                            sb.Append(string.Format("+2 card draw / discard on {0} cards\n", sTitle));

                        // The loot bonus is already a percentage, so nothing is subtracted.
                        sb.Append(string.Format("+{0}% more loot\n", Stats.RoundToInt(ScavengingLootBonus(stat))));
                        break;
                    }
                case StatType.Speech:
                    {
                        sb.Append(string.Format("+{0}% more powerful {1} card buffs\n", Stats.RoundToInt(SpeechBuff(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% duration on {1} cards\n", Stats.RoundToInt(SpeechDuration(stat, 100f) - 100f), sTitle));
                        sb.Append(string.Format("+{0}% more credits from contracts and tasks\n", Stats.RoundToInt(SpeechCredits(stat, 100f) - 100f), sTitle));
                        break;
                    }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only Damage and Duration look at cardType; the named bonuses use their own skill
        /// whatever the card type. Bonus types without a case return the value unchanged.
        /// </summary>
        public static float ApplyBonus(SkillBonusType bonusType, CardType cardType, Stats stats, float value)
        {
            switch (bonusType)
            {
                case SkillBonusType.Damage:
                    return Damage(cardType, stats, value);
                case SkillBonusType.Duration:
                    return Duration(cardType, stats, value);
                case SkillBonusType.WeaponryCriticalChance:
                    return WeaponryCriticalChance(stats[StatType.Weaponry], value);
                case SkillBonusType.TechShieldDamage:
                    return TechShieldDamage(stats[StatType.Tech], value);
                case SkillBonusType.TechShieldRestore:
                    return TechShieldRestore(stats[StatType.Tech], value);
                case SkillBonusType.MedicalBuff:
                    return MedicalBuff(stats[StatType.Medical], value);
                case SkillBonusType.MedicalHealth:
                    return MedicalHealth(stats[StatType.Medical], value);
                case SkillBonusType.ScavengingCardDraw:
                    return ScavengingCardDraw(stats[StatType.Scavenging], value);
                case SkillBonusType.ScavengingLoot:
                    // The loot bonus ignores value and returns only the percentage derived from
                    // the skill.
                    return ScavengingLootBonus(stats[StatType.Scavenging]);
                case SkillBonusType.SpeechBuff:
                    return SpeechBuff(stats[StatType.Speech], value);
                case SkillBonusType.SpeechCredits:
                    return SpeechCredits(stats[StatType.Speech], value);
            }

            return value;
        }

        public static float Damage(CardType cardType, Stats stats, float value)
        {
            // Only Weapon and Scavenging cards get a damage bonus; other card types keep the value
            // unchanged.
            if (cardType == CardType.Weapon)
            {
                return WeaponryDamage(stats[StatType.Weaponry], value);
            }

            if (cardType == CardType.Scavenging)
            {
                return ScavengingDamage(stats[StatType.Scavenging], value);
            }

            return value;
        }

        public static float Duration(CardType cardType, Stats stats, float value)
        {
            // Scavenging and all card types not listed have no duration bonus and keep the value
            // unchanged.
            switch (cardType)
            {
                case CardType.Weapon:
                    return WeaponryDuration(stats[StatType.Weaponry], value);
                case CardType.Tech:
                    return TechDuration(stats[StatType.Tech], value);
                case CardType.Medical:
                    return MedicalDuration(stats[StatType.Medical], value);
                case CardType.Speech:
                    return SpeechDuration(stats[StatType.Speech], value);
            }

            return value;
        }

        /// <summary>
        /// Example: a skill of 30 with a configured factor of 2 scales the value by 1.6, so 10
        /// damage becomes 16.
        /// </summary>
        public static float WeaponryDamage(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.weaponryDamage / 100f));
        }

        public static float WeaponryDuration(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.weaponryDuration / 100f));
        }

        public static float WeaponryCriticalChance(float skill, float value)
        {
            // Adds skill × factor points: with a skill of 10 and a factor of 0.5, a base of 5
            // becomes 10.
            return value + (skill * GameManager.Config.skillBonuses.weaponryCriticalChance);
        }

        public static float TechShieldDamage(float skill, float value)
        {
            // Same scaling as WeaponryDamage; the parentheses sit differently, but the arithmetic
            // is the same.
            return value * (1f + (skill * GameManager.Config.skillBonuses.techShieldDamage) / 100f);
        }

        public static float TechShieldRestore(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.techShieldRestore) / 100f);
        }

        public static float TechDuration(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.techDuration) / 100f);
        }

        public static float MedicalBuff(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.medicalBuff) / 100f);
        }

        public static float MedicalHealth(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.medicalTemporaryHealth) / 100f);
        }

        public static float MedicalDuration(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.medicalDuration) / 100f);
        }

        public static float ScavengingDamage(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.scavengingDamage / 100f));
        }

        public static float ScavengingCardDraw(float skill, float value)
        {
            // Additive, like critical chance; the result is a float and may be fractional.
            return value + (skill * GameManager.Config.skillBonuses.scavengingCardDraw);
        }

        public static float ScavengingLootBonus(float skill)
        {
            // Returns a percentage of extra loot rather than a scaled value.
            return skill * GameManager.Config.skillBonuses.scavengingLoot;
        }

        public static float SpeechBuff(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.speechBuff / 100f));
        }

        public static float SpeechDuration(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.speechDuration / 100f));
        }

        public static float SpeechCredits(float skill, float value)
        {
            return value * (1f + (skill * GameManager.Config.skillBonuses.speechCredits / 100f));
        }
    }
}
