/*
 * Holds one fixed table that maps each StatType to its display name, behaviour flags, starting
 * value and status icon, plus extension methods that read it. Every lookup indexes the dictionary
 * directly, so a stat with no entry makes GetProperties, IsSupport and IsPercentValue throw
 * KeyNotFoundException instead of falling back to a default. Flags form a bit mask, so one stat
 * can carry several at once: Evasion is a percent value, a support stat and a positive effect.
 * UnitEffect.IsPositive and IsNegative test the same StatFlags values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// Per-stat settings kept as a value type, so whatever a lookup returns is a copy, and
    /// assigning to its fields changes nothing stored in statProperties.
    /// </summary>
    public struct StatProperties
    {
        /// <summary>
        /// Text shown for the stat, written by hand for each entry instead of being taken from the
        /// enum name.
        /// </summary>
        public string displayName;
        /// <summary>
        /// Bit mask of StatFlags values; entries combine them with | and the extension methods test
        /// single flags with &amp;.
        /// </summary>
        public StatFlags flags;
        /// <summary>
        /// Starting number recorded for the stat; most entries leave it at 0, while a few set it,
        /// such as 5 for Critical Hit, 1 for Cards To Play and 100 for the to-hit chances.
        /// </summary>
        public float defaultValue;
        /// <summary>
        /// Icon linked to the stat; in this table only Stun and Overload set one, and every other
        /// entry keeps None.
        /// </summary>
        public StatusIconType iconType;

        /// <summary>
        /// Only the name is required; leaving out the rest gives no flags, a default of 0 and no
        /// icon, which is why Stun and Overload pass 0 explicitly just to reach the icon argument.
        /// </summary>
        public StatProperties(string name, StatFlags statFlags = StatFlags.None, float defValue = 0.0f,
            StatusIconType defaultIcon = StatusIconType.None)
        {
            displayName = name;
            flags = statFlags;
            defaultValue = defValue;
            iconType = defaultIcon;
        }
    }

    public static class StatTypeExtensions
    {
        /// <summary>
        /// Built once, when the class is first used. The collection initializer calls Add, so
        /// listing a StatType twice throws during type initialization and leaves every member of
        /// this class unusable. Display names need not match enum names: Speech shows as Mental,
        /// ColdChance as Cryo Chance and CriticalChance as Critical Hit. Stats not listed here have
        /// no properties at all, and entries such as Delay Turn and Override Weapon Damage carry no
        /// flags.
        /// </summary>
        public static Dictionary<StatType, StatProperties> statProperties = new Dictionary<StatType, StatProperties>
        {
            {StatType.None, new StatProperties("None", StatFlags.None)},
            {StatType.MaxShields, new StatProperties("Max Shields", StatFlags.Support | StatFlags.RoundToInt | StatFlags.PositiveEffect)},
            {StatType.Shields, new StatProperties("Shields", StatFlags.Support)},
            {StatType.Health, new StatProperties("Health", StatFlags.Support | StatFlags.RoundToInt)},
            {StatType.Damage, new StatProperties("Damage", StatFlags.PositiveEffect)},
            {StatType.DamageRange, new StatProperties("Damage Range", StatFlags.PositiveEffect)},
            {StatType.DamageResistance, new StatProperties("Damage Resistance", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.CriticalChance, new StatProperties("Critical Hit", StatFlags.PercentValue | StatFlags.PositiveEffect, 5.0f)},
            {StatType.MeleeCriticalChance, new StatProperties("Melee Critical Hit", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.RangedCriticalChance, new StatProperties("Ranged Critical Hit", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.CriticalDamageMultiplier, new StatProperties("Critical Damage Bonus", StatFlags.PercentValue | StatFlags.PositiveEffect, 200.0f)},
            {StatType.Evasion, new StatProperties("Evasion", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.CardEnergyCost, new StatProperties("Card Energy Cost", StatFlags.NegativeEffect)},
            {StatType.CardsToPlay, new StatProperties("Cards To Play", StatFlags.Support | StatFlags.PositiveEffect, 1.0f)},
            {StatType.Initiative, new StatProperties("Initiative", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.EnergyEfficiency, new StatProperties("Energy Efficiency", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Knockdown, new StatProperties("Knockdown", StatFlags.NegativeEffect)},
            {StatType.Stun, new StatProperties("Stun", StatFlags.NegativeEffect, 0, StatusIconType.Stun)},
            {StatType.Invisibility, new StatProperties("Invisibility", StatFlags.PositiveEffect)},
            {StatType.ToHitChance, new StatProperties("To Hit", StatFlags.PercentValue | StatFlags.PositiveEffect, 100.0f)},
            {StatType.Accurate, new StatProperties("Accurate", StatFlags.PositiveEffect)},
            {StatType.RecycleChance, new StatProperties("Recycle", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.StaggerChance, new StatProperties("Stagger", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.StunChance, new StatProperties("Stun Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.Overload, new StatProperties("Overload", StatFlags.NegativeEffect, 0, StatusIconType.Overload)},
            {StatType.IgnoreDamageResistance, new StatProperties("Ignore Damage Resistance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.InstantKillChance, new StatProperties("Lethal Hit", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.InvisibilityDamageMultiplier, new StatProperties("Invisibility Damage Bonus", StatFlags.PositiveEffect, 1.25f)},
            {StatType.FireChance, new StatProperties("Fire Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.ColdChance, new StatProperties("Cryo Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.AcidChance, new StatProperties("Acid Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.ShockChance, new StatProperties("Shock Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.EnergyGain, new StatProperties("Energy Gain", StatFlags.PositiveEffect)},
            {StatType.Cold, new StatProperties("Cryo", StatFlags.NegativeEffect)},
            {StatType.Radiation, new StatProperties("Radiation", StatFlags.NegativeEffect)},
            {StatType.MaxHealth, new StatProperties("Max Health", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.PunctureChance, new StatProperties("Puncture", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.DelayTurn, new StatProperties("Delay Turn", StatFlags.None)},
            {StatType.NumberOfAttacks, new StatProperties("Number Of Attacks", StatFlags.PositiveEffect)},
            {StatType.DamageRangeMultiplierMin, new StatProperties("Damage Multiplier Min", StatFlags.PositiveEffect)},
            {StatType.DamageRangeMultiplierMax, new StatProperties("Damage Multiplier Max", StatFlags.PositiveEffect)},
            {StatType.DisableActions, new StatProperties("No Actions", StatFlags.NegativeEffect)},
            {StatType.OverrideWeaponDamage, new StatProperties("Override Weapon Damage", StatFlags.None)},
            {StatType.ShieldDamage, new StatProperties("Extra Shield Damage", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.MisfireChance, new StatProperties("Misfire", StatFlags.PercentValue | StatFlags.NegativeEffect)},
            {StatType.NumberOfShots, new StatProperties("Bonus Burst Hits", StatFlags.PositiveEffect)},
            {StatType.Root, new StatProperties("Root", StatFlags.NegativeEffect)},
            {StatType.RootChance, new StatProperties("Root Chance", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.Taunt, new StatProperties("Taunt", StatFlags.PositiveEffect)},
            {StatType.Armor, new StatProperties("Armor", StatFlags.Support | StatFlags.RoundToInt | StatFlags.PositiveEffect)},
            {StatType.ShieldDrain, new StatProperties("Shield Drain", StatFlags.PercentValue | StatFlags.PositiveEffect)},
            {StatType.Fear, new StatProperties("Fear", StatFlags.NegativeEffect)},
            {StatType.Confusion, new StatProperties("Confused", StatFlags.NegativeEffect)},
            {StatType.RangedToHitChance, new StatProperties("Ranged Hit Chance", StatFlags.PercentValue | StatFlags.PositiveEffect, 100.0f)},
            {StatType.MeleeToHitChance, new StatProperties("Melee Hit Chance", StatFlags.PercentValue | StatFlags.PositiveEffect, 100.0f)},
            {StatType.RangedEvasion, new StatProperties("Ranged Evasion", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.MeleeEvasion, new StatProperties("Melee Evasion", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.SpreadChance, new StatProperties("Spread", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.SpreadToHitChance, new StatProperties("Spread Hit Chance", StatFlags.PercentValue | StatFlags.Support | StatFlags.PositiveEffect, 100.0f)},
            {StatType.FastDeployment, new StatProperties("Fast Deployment", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Weaponry, new StatProperties("Weaponry", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Tech, new StatProperties("Tech", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Scavenging, new StatProperties("Scavenging", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Medical, new StatProperties("Medical", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Speech, new StatProperties("Mental", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.Focus, new StatProperties("Focus", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.PriceBonus, new StatProperties("Price Bonus", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.QuestRewardBonus, new StatProperties("Quest Reward Bonus", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.ScanRange, new StatProperties("Scan Range", StatFlags.Support | StatFlags.PositiveEffect)},
            {StatType.ShieldDamageOnly, new StatProperties("Shield Damage Only", StatFlags.PositiveEffect)}
        };

        /// <summary>
        /// Returns a copy of the stored entry; for a StatType missing from the table the indexer
        /// throws instead of returning an empty StatProperties.
        /// </summary>
        public static StatProperties GetProperties(this StatType stat)
        {
            return statProperties[stat];
        }

        /// <summary>
        /// ANDs the stat's flags with Support and checks for a non-zero result: Health, flagged
        /// Support and RoundToInt, gives true, while Damage, flagged only PositiveEffect, gives
        /// false.
        /// </summary>
        public static bool IsSupport(this StatType stat)
        {
            return (statProperties[stat].flags & StatFlags.Support) > 0;
        }

        /// <summary>
        /// Same bit test with PercentValue: Critical Hit and Evasion give true, while Damage Range
        /// and Armor give false.
        /// </summary>
        public static bool IsPercentValue(this StatType stat)
        {
            return (statProperties[stat].flags & StatFlags.PercentValue) > 0;
        }
    }
}
