/*
 * Gathers the game's shared enumerations for scenes, combat, cards, Lua events and handlers, map
 * icons and directions, stats and their modifiers, status icons and tile visibility. Most begin
 * with None = 0, so a field or array element that was never assigned reads as None. The three
 * [Flags] enums give each member its own bit so values can be combined. The rest are plain,
 * mutually exclusive choices whose unnumbered members count up by one from the member before.
 */
using System;

namespace Derelicts
{
    /// <summary>
    /// Base, Map, Room and Combat take 1 to 4 implicitly, so reordering them changes their numbers.
    /// </summary>
    public enum ActiveScene
    {
        None = 0,
        Base,
        Map,
        Room,
        Combat
    }

    /// <summary>
    /// There is no None member here, so a default AnchorType is Panel, the member at 0.
    /// </summary>
    public enum AnchorType { Panel, Attacker, Defender, DefendersCenter }

    public enum AudioMixerType { None = 0, Effects, UI }

    public enum CardHighlight { None = 0, Highlight, Dim }

    public enum CardSymbolType
    {
        None = 0,
        ArmorBuff,
        ArmorDebuff,
        BuffGeneral,
        DrawCards,
        Invisibility,
        PickCards,
        DamageArea,
        DamageGeneral,
        DamageMelee,
        DamageRanged,
        DebuffMissChance,
        DebuffRestrictive,
        DebuffSevere,
        MedicalEnergize,
        MedicalHeal,
        MedicalPurify,
        ShieldsDamageArea,
        Summon,
        DamageResistanceDebuff,
        DamageResistanceBuff,
        Reflect,
        ShieldsRecharge
    }

    public enum CardType { None = 0, Weapon, Tech, Medical, Speech, Scavenging }

    public enum CombatEnd { None = 0, PlayerWon, PlayerEscaped, GameOver }

    public enum CombatTeam { None = 0, Player, Enemy }

    public enum ComicPanelEffectType { None = 0, Anchored, Shot }

    /// <summary>
    /// The first six members repeat CardType's names at the same numbers 0 to 5, so a cast between
    /// the two enums keeps those. Ability, Melee and Attack follow at 6, 7 and 8 and have no
    /// CardType counterpart.
    /// </summary>
    public enum DisabledCardType { None = 0, Weapon, Tech, Medical, Speech, Scavenging, Ability, Melee, Attack }

    /// <summary>
    /// Ignore is 0, so an unset DragAndDropAccept means Ignore rather than Reject.
    /// </summary>
    public enum DragAndDropAccept { Ignore = 0, Accept, Swap, Reject }

    public enum GameSettingType { None = 0, Toggle, Slider, Button, Resolution }

    public enum HitResult { None = 0, Missed, Evaded, Hit, Misfire, Retargeted }

    public enum LuaEventType
    {
        None = 0,
        RoundStarted,
        RoundEnded,
        TurnStarted,
        TurnEnded,
        StatChanged,
        StatModifierAdded,
        StatModifierRemoved,
        UnitAdded,
        UnitKilled,
        UnitsAttacked,
        AttackChainFinished,
        UnitEffectEnded,
        PlayingCard,
        HandChanged,
        CardPlayed
    }

    public enum LuaHandlerType { None = 0, PreAttack, Attack, Defense, AddModifier, AddEffect }

    /// <summary>
    /// Six directions run counter-clockwise from E = 0 to SE = 5, unlike the four-way
    /// TileDirection.
    /// </summary>
    public enum MapDirection { E = 0, NE, NW, W, SW, SE }

    public enum MapIconType
    {
        None = 0,
        Console,
        Energy,
        Friendly,
        Landing,
        Locked,
        LootWeak,
        LootMedium,
        LootStrong,
        Self,
        Unknown
    }

    /// <summary>
    /// None = 0 is distinct from NoRestrictions = 1, so an unset option is neither of the named
    /// modes.
    /// </summary>
    public enum PathFinderOptions { None = 0, NoRestrictions, UncoveredOnly }

    public enum SkillBonusType
    {
        None = 0,
        Damage,
        Duration,
        WeaponryCriticalChance,
        TechShieldDamage,
        TechShieldRestore,
        MedicalBuff,
        MedicalHealth,
        ScavengingCardDraw,
        ScavengingLoot,
        SpeechBuff,
        SpeechCredits
    }

    /// <summary>
    /// Members use the single bits 1, 2, 4, 8 and 16 and combine with |. For example, PercentValue
    /// | RoundToInt is 5, and HasFlag(RoundToInt) on it is true.
    /// </summary>
    [Flags]
    public enum StatFlags : int
    {
        None = 0,
        PercentValue = 1 << 0,
        Support = 1 << 1,
        RoundToInt = 1 << 2,
        PositiveEffect = 1 << 3, //Default is positive - do not set if the effect is neutral
        NegativeEffect = 1 << 4,
    }

    /// <summary>
    /// Bits 1, 2 and 4 combine the same way, so HideIcon | Temporary is 5.
    /// </summary>
    [Flags]
    public enum StatModifierFlags : int
    {
        None = 0,
        HideIcon = 1 << 0,
        HideDescription = 1 << 1,
        Temporary = 1 << 2
    }

    public enum StatModifierType
    {
        None = 0,
        Add,
        AddToBase,  //This modifier is before everything else
        Multiply
    }

    /// <summary>
    /// Members count up from None = 0 without gaps, so MaxShields is 1 and Shields is 2. Inserting
    /// a member anywhere shifts the number of every member after it.
    /// </summary>
    public enum StatType : int
    {
        None = 0,
        MaxShields,
        Shields,
        Health,         //Attacker loses health when combat ends and he is killed. All units gain health with quest reward.
        Damage,
        DamageRange,
        DamageResistance,
        CriticalChance,
        MeleeCriticalChance,
        RangedCriticalChance,
        CriticalDamageMultiplier,
        Evasion,
        CardEnergyCost,
        CardsToPlay,
        Initiative,
        EnergyEfficiency,   //Just modifies card usage cost
        Knockdown,          //Bool KnockdownStat - set true every turn persistently by equipment, and applies an effect which is cancelled by the local function luaKnockdownStatChanged in CombatController
        Stun,               //Bool StunStat - Same as Knockdown
        Invisibility,       //Bool InvisibilityStat - Same as knockdown, enables activates the multiplier
        ToHitChance,
        Accurate,
        RecycleChance,
        StaggerChance,
        StunChance,
        Overload,           //Not listed
        IgnoreDamageResistance,
        InstantKillChance,
        InvisibilityDamageMultiplier,
        FireChance,
        ColdChance,
        AcidChance,
        ShockChance,
        EnergyGain,
        Cold,               //Applies to the units, debuff from Rimebreath
        Radiation,          //Applies to the units, amount of damage after each turn
        MaxHealth,
        PunctureChance,
        DelayTurn,
        NumberOfAttacks,
        DamageRangeMultiplierMin,
        DamageRangeMultiplierMax,
        DisableActions,
        OverrideWeaponDamage,
        ShieldDamage,
        MisfireChance,
        NumberOfShots,      //How many shots to do when using a weapon
        Root,               //Disables movement - Stun chance applies this
        RootChance,
        Taunt,
        Armor,              //Reduces damage by fixed amount
        ShieldDrain,        //Amount of shields to steal from target
        Fear,
        Confusion,
        RangedToHitChance,
        MeleeToHitChance,
        RangedEvasion,
        MeleeEvasion,
        SpreadChance,
        SpreadToHitChance,
        FastDeployment,     //Changes card deploy count from 3 to 4

        //Hotshot Stats
        Weaponry,
        Tech,
        Scavenging,
        Medical,
        Speech,
        Focus,
        PriceBonus,         //Only affect repair, buy, sell 

        QuestRewardBonus,
        ScanRange,          //How far faction can see unexplored tiles
        ShieldDamageOnly
    }

    public enum StatusIconType
    {
        None = 0,
        Buff,
        Debuff,
        AbilityLock,
        CardDebuff,
        Disruption,
        EvationBuff,
        InitiativeBuff,
        Knockback,
        MentalBuff,
        MentalDebuff,
        MissChance,
        DamageOverTime,
        Overload,
        Taunt,
        Stun,
        Energize
    }

    /// <summary>
    /// Four directions run clockwise from N = 0.
    /// </summary>
    public enum TileDirection { N = 0, E, S, W }

    /// <summary>
    /// Invisible is 0, so an unset TileVisibility reads as Invisible.
    /// </summary>
    public enum TileVisibility { Invisible = 0, Covered, Unexplored, Explored, ExploredInFog, Fog }

    /// <summary>
    /// No member is 0, so default(UnitType) has no name, and Biological | Mechanical gives 3.
    /// </summary>
    [Flags]
    public enum UnitType : int
    {
        Biological = 1 << 0,
        Mechanical = 1 << 1,
    }

    public enum WeaponType { None = 0, Ranged, Melee }
}
