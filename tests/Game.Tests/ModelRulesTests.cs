// The rules of the game's model classes: Stats' combat maths, ID and DatabaseEntryRef equality,
// CSVTable's ranged reads and the database read from its asset bundle.
using System.Collections.Generic;
using System.Linq;
using Derelicts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The Stats and CSVTable tests build their objects directly, while the ID and Database tests
    /// call GameHarness.Boot first. Those tests change static state such as the ID registry and
    /// Database.Instance, so they rely on the assembly-wide setting that stops tests from running
    /// in parallel.
    /// </summary>
    public class ModelRulesTests
    {
        [Fact]
        public void ToHitChance_ScaledByCardKind_LiftedByAccurate_DecidesTheShots()
        {
            var stats = new Stats();
            stats.SetBaseValue(StatType.ToHitChance, 80f);
            stats.SetBaseValue(StatType.MeleeToHitChance, 50f);
            // A null card uses ToHitChance unchanged. A melee card scales it by MeleeToHitChance
            // as a percentage: 80 × 50 / 100 = 40. The ranged card here gets the plain 80.
            Assert.Equal(80f, stats.GetToHitChance(null));
            Assert.Equal(40f, stats.GetToHitChance(new Card { IsMelee = true }));
            Assert.Equal(80f, stats.GetToHitChance(new Card { IsRanged = true }));

            // 150 is over the cap, so the chance is clamped to 100.
            stats.SetBaseValue(StatType.ToHitChance, 150f);
            Assert.Equal(100f, stats.GetToHitChance(null));

            // With a zero chance, every shot misses. NumberOfAttacks = 3 gives the one target
            // three shot results.
            stats.SetBaseValue(StatType.ToHitChance, 0f);
            stats.SetBaseValue(StatType.NumberOfAttacks, 3f);
            var attack = NewAttack(10f, stats);
            Stats.CalculateHits(attack);
            Assert.Equal(new[] { HitResult.Missed, HitResult.Missed, HitResult.Missed }, attack.targets[0].shotResults.Select(s => s.hit));

            // Accurate lifts the chance to 100 even though ToHitChance is 0 and a melee card would
            // scale it. Re-running CalculateHits then turns all three shots into hits.
            stats.SetBaseValue(StatType.Accurate, 1f);
            Assert.Equal(100f, stats.GetToHitChance(new Card { IsMelee = true }));
            Stats.CalculateHits(attack);
            Assert.All(attack.targets[0].shotResults, s => Assert.Equal(HitResult.Hit, s.hit));
        }

        [Fact]
        public void EvasionChance_AddsTheCardKindsEvasion_WithinZeroToHundred()
        {
            // Evasion adds the card kind's evasion instead of scaling: 20 + 30 = 50 for melee, and
            // 20 + 90 = 110 for ranged, which is clamped to 100.
            var stats = new Stats();
            stats.SetBaseValue(StatType.Evasion, 20f);
            stats.SetBaseValue(StatType.MeleeEvasion, 30f);
            stats.SetBaseValue(StatType.RangedEvasion, 90f);
            Assert.Equal(20f, stats.GetEvasionChance(null));
            Assert.Equal(50f, stats.GetEvasionChance(new Card { IsMelee = true }));
            Assert.Equal(100f, stats.GetEvasionChance(new Card { IsRanged = true }));

            // A negative total is clamped up to 0.
            stats.SetBaseValue(StatType.Evasion, -40f);
            Assert.Equal(0f, stats.GetEvasionChance(null));
        }

        [Fact]
        public void Damage_RollsBaseUpToBasePlusDamageRange_TimesTheRangeMultipliers()
        {
            // A fixed seed makes the random rolls below repeat from run to run.
            UnityEngine.Random.InitState(7);
            var stats = new Stats();
            stats.SetBaseValue(StatType.DamageRange, 4f);
            var attack = NewAttack(10f, stats);
            // This skips the hit check so every shot lands and carries damage into the rolls.
            attack.bypassHitCheck = true;

            float min, max;
            // The bounds are the attack's damage plus DamageRange: 10 to 10 + 4 = 14. With 300
            // rolls, each whole value in that range is expected to show up.
            Stats.CalculateAttackDamage(attack, null, stats, out min, out max);
            Assert.Equal(10f, min);
            Assert.Equal(14f, max);
            Assert.Equal(new float[] { 10, 11, 12, 13, 14 }, RollDamage(attack, 300).Distinct().OrderBy(d => d));

            // The multipliers scale the bounds: min 10 × 0.5 = 5, max 14 × 2 = 28.
            stats.SetBaseValue(StatType.DamageRangeMultiplierMin, 0.5f);
            stats.SetBaseValue(StatType.DamageRangeMultiplierMax, 2f);
            Stats.CalculateAttackDamage(attack, null, stats, out min, out max);
            Assert.Equal(5f, min);
            Assert.Equal(28f, max);
            Assert.All(RollDamage(attack, 300), d => Assert.InRange(d, 5f, 28f));
        }

        [Fact]
        public void Modifiers_LayerOnTheBase_AndTickOutAfterTheirTurns()
        {
            var stats = new Stats();
            stats.SetBaseValue(StatType.Damage, 10f);
            // The Multiply stat applies to the base before the added modifiers: 10 × 2 + 3 + 1 =
            // 24, not (10 + 3 + 1) × 2 = 28.
            stats.AddStats(new[] { new Stat { StatType = StatType.Damage, ModifierType = StatModifierType.Multiply, Value = 2f } });
            StatModifier twoTurns = stats.AddModifier(StatType.Damage, 3f, 2, null, null);
            // A turn count of -1 keeps this modifier through every tick.
            StatModifier lasting = stats.AddModifier(StatType.Damage, 1f, -1, null, null);
            Assert.Equal(24f, stats[StatType.Damage]);

            // The first tick only lowers TurnsLeft from 2 to 1, so the value stays at 24.
            stats.TickModifiers();
            Assert.Equal(24f, stats[StatType.Damage]);
            Assert.Equal(1, twoTurns.TurnsLeft);

            // The second tick removes the two-turn modifier, which takes its 3 away: 24 − 3 = 21.
            stats.TickModifiers();
            Assert.Equal(21f, stats[StatType.Damage]);
            Assert.DoesNotContain(twoTurns, stats.modifiers);
            Assert.Contains(lasting, stats.modifiers);
        }

        [Fact]
        public void RoundToInt_RoundsHalvesAwayFromZero_AndRoundsTheStatsFlaggedSo()
        {
            // Halves round away from zero in both directions, unlike banker's rounding, which
            // would give 2 and -2.
            Assert.Equal(3, Stats.RoundToInt(2.5f));
            Assert.Equal(-3, Stats.RoundToInt(-2.5f));
            Assert.Equal(2, Stats.RoundToInt(2.4f));

            var stats = new Stats();
            // Armor is rounded when it is read, so 2.5 comes back as 3. Damage keeps its fraction.
            stats.SetBaseValue(StatType.Armor, 2.5f);
            stats.SetBaseValue(StatType.Damage, 2.5f);
            Assert.Equal(3f, stats[StatType.Armor]);
            Assert.Equal(2.5f, stats[StatType.Damage]);
        }

        [Fact]
        public void ID_IsOneObjectPerString_AndEqualByStringAcrossAReload()
        {
            GameHarness.Boot();
            // IDs are interned by string, so CreateID returns the same object. An unknown string
            // gives the shared NoID, and an empty string counts as no ID.
            ID shield = ID.GetID("Equipment_Shield");
            Assert.False(ID.IsNullOrNoID(shield));
            Assert.Same(shield, ID.CreateID("Equipment_Shield"));
            Assert.Same(ID.NoID, ID.GetID("Equipment_NotInTheDatabase"));
            Assert.True(ID.IsNullOrNoID(null));
            Assert.True(ID.IsNullOrNoID(ID.CreateID(string.Empty)));

            // ClearIDs empties the registry, so lookups give NoID until DatabaseManager.Load
            // registers the strings again. The new object differs from the old one but compares
            // equal and hashes the same.
            ID.ClearIDs();
            Assert.Same(ID.NoID, ID.GetID("Equipment_Shield"));
            DatabaseManager.Load();
            ID again = ID.GetID("Equipment_Shield");
            Assert.True(shield == again);
            Assert.Equal(shield.GetHashCode(), again.GetHashCode());
            Assert.False(shield == ID.GetID("Equipment_Tool"));
        }

        [Fact]
        public void DatabaseEntryRef_EqualByID_NoIDEqualsNull_EntryLookedUp()
        {
            GameHarness.Boot();
            var shield = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_Shield"));
            // A ref read from its stored string form equals one built from the ID.
            var readShield = new DatabaseEntryRef<EquipmentType> { _IDSurrogate = "Equipment_Shield" };
            var tool = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_Tool"));
            // A ref to NoID compares equal to null, while a ref to a real ID does not.
            var none = new DatabaseEntryRef<EquipmentType>(ID.NoID);

            Assert.True(shield == readShield);
            Assert.True(shield.Equals(readShield));
            Assert.True(shield != tool);
            Assert.False(shield.Equals(tool));
            Assert.True(none == null);
            Assert.False(shield == null);

            Assert.Equal("Shield", shield.Entry.Name);
            // The implicit conversion looks up the entry just as Entry does.
            EquipmentType entry = tool;
            Assert.Equal("Tool", entry.Name);
            Assert.Null(none.Entry);
            // The lookup is filtered by entry type, so an equipment ID under CharacterClass gives
            // null.
            Assert.Null(new DatabaseEntryRef<CharacterClass>(ID.GetID("Equipment_Shield")).Entry);
        }

        [Fact]
        public void CSVTable_ReadsRangedCells_AndWeightsTheRollByTheCurve()
        {
            UnityEngine.Random.InitState(7);
            // The cells cover a plain range, a range with negative ends, a single value and a
            // fractional range.
            var table = new CSVTable
            {
                new Dictionary<string, string> { { "Range", "2-5" } },
                new Dictionary<string, string> { { "Range", "-3--1" } },
                new Dictionary<string, string> { { "Range", "4" } },
                new Dictionary<string, string> { { "Range", "0.5-1.5" } },
            };

            int min, max;
            table.GetIntRange(0, "Range", out min, out max);
            Assert.Equal((2, 5), (min, max));
            // The leading minus belongs to the first number, so "-3--1" splits into -3 and -1.
            table.GetIntRange(1, "Range", out min, out max);
            Assert.Equal((-3, -1), (min, max));
            // A single value gives the same min and max.
            table.GetIntRange(2, "Range", out min, out max);
            Assert.Equal((4, 4), (min, max));

            // Rolls include both ends; 200 rolls are expected to hit all four values.
            var rolls = Enumerable.Range(0, 200).Select(_ => table.GetRangedInt(0, "Range"));
            Assert.Equal(new[] { 2, 3, 4, 5 }, rolls.Distinct().OrderBy(r => r));

            // A curve with one key gives 0.25 everywhere. The float becomes 0.5 + 0.25 × (1.5 −
            // 0.5) = 0.75, checked to four decimal places.
            var quarter = new AnimationCurve { keys = new[] { new Keyframe { time = 0f, value = 0.25f } } };
            Assert.Equal(0.75f, table.GetWeightedRangedFloat(3, "Range", quarter), 4);
            // With no curve, the roll still stays inside the range.
            Assert.All(Enumerable.Range(0, 50), _ => Assert.InRange(table.GetWeightedRangedFloat(3, "Range", null), 0.5f, 1.5f));
        }

        [Fact]
        public void Database_ReadsTheBundle_ResolvesReferences_AndReloadReplaces()
        {
            GameHarness.Boot();
            // Loading again after Boot lets the entry count be compared across two loads.
            DatabaseManager.Load();
            int classCount = Database.Instance.GetEntries<CharacterClass>().Length;

            var soldier = Database.Instance.GetEntry<CharacterClass>("Class_00A001");
            Assert.Equal("Soldier", soldier.Name);
            // Each entry points back to its database, and its AbilityTree reference resolves to
            // another entry.
            Assert.Same(Database.Instance, soldier.Database);
            Assert.Equal("Soldier", soldier.AbilityTree.Entry.Name);
            Assert.Null(Database.Instance.GetEntry<EquipmentType>("Class_00A001"));
            Assert.Null(Database.Instance.GetEntry<CharacterClass>("Class_NotInTheDatabase"));

            // A reload replaces the entries instead of adding to them. The count stays the same
            // and the entry is a new object.
            DatabaseManager.Load();
            Assert.Equal(classCount, Database.Instance.GetEntries<CharacterClass>().Length);
            Assert.NotSame(soldier, Database.Instance.GetEntry<CharacterClass>("Class_00A001"));
        }

        private static Attack NewAttack(float damage, Stats stats)
        {
            // The single target uses the given stats, which serve as both attacker and target
            // stats in these tests.
            return new Attack
            {
                damageValue = damage,
                targets = new List<AttackTarget> { new AttackTarget { attackStats = stats } },
            };
        }

        private static List<float> RollDamage(Attack attack, int times)
        {
            var damage = new List<float>();
            for (int i = 0; i < times; i++)
            {
                // CalculateHits runs again on each pass so every roll draws fresh shots. Damage is
                // then collected from each shot.
                Stats.CalculateHits(attack);
                AttackResult result = Stats.CalculateAttackResult(attack, attack.targets[0]);
                damage.AddRange(result.shotResults.Select(s => s.damage));
            }
            return damage;
        }
    }
}
