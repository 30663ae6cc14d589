/*
 * Exposes a combat Attack to Lua scripts as userdata. Its table holds the card, equipment and
 * attacker as wrapped values, plus functions that read and rewrite the attack's base stats,
 * targets and status effects. Each function expects the attack userdata as its first argument,
 * which a Lua colon call supplies, and returns nil when LuaWrappers.CheckArguments rejects the
 * arguments. Targets use Lua's 1-based indexes mapped to 0-based list positions; getters return
 * nil for an out-of-range index and setters do nothing. Setters write straight into the Attack, so
 * later reads in C# or Lua see the change.
 */
using Language.Lua;
using System.Collections.Generic;

namespace Derelicts
{
    public static class LuaAttack
    {
        public static LuaUserdata Create(Attack attack)
        {
            var table = new LuaTable();

            // These three are wrapped once, so they reflect the attack as it was when Create ran.
            // Targets, stats and effects are read through functions at call time instead.
            table.SetNameValue("Card", LuaWrappers.Card(attack.card));
            table.SetNameValue("Equipment", LuaWrappers.Equipment(attack.equipment));
            table.SetNameValue("Attacker", LuaWrappers.Unit(attack.attacker));

            table.Register("GetBaseStats", GetBaseStats);
            table.Register("SetBaseStats", SetBaseStats);

            table.Register("GetTargetCount", GetTargetCount);
            table.Register("GetTarget", GetTarget);
            table.Register("GetTargetStats", GetTargetStats);
            table.Register("SetTarget", SetTarget);
            table.Register("SetTargetStats", SetTargetStats);

            table.Register("GetStatusEffects", GetStatusEffects);
            table.Register("SetStatusEffects", SetStatusEffects);

            // With the table passed to LuaUserdata below, pointing __index at itself lets lookups
            // such as attack.Card or attack:GetTarget(1) resolve to its entries.
            table.SetNameValue("__index", table);

            return new LuaUserdata(attack, table);
        }

        public static LuaValue GetBaseStats(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(GetBaseStats), true, args,
                typeof(Attack)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            attack.baseAttackStats.Dump();
            return LuaWrappers.Stats(attack.baseAttackStats);
        }

        public static LuaValue SetBaseStats(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(SetBaseStats), true, args,
                typeof(Attack), typeof(Stats)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            var value = args[1].Value as Stats;

            // Assigns the reference, so the Stats object passed from Lua becomes the attack's base
            // stats rather than having its fields copied.
            attack.baseAttackStats = value;

            return LuaNil.Nil;
        }

        public static LuaValue GetTargetCount(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(GetTargetCount), true, args,
                typeof(Attack)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;

            // Scripts can loop from 1 to this count with GetTarget and GetTargetStats, since those
            // take 1-based indexes.
            return new LuaNumber(attack.targets.Count);
        }

        public static LuaValue GetTarget(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(GetTarget), true, args,
                typeof(Attack), typeof(LuaNumber)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            // Converts Lua's 1-based index to a list index. The cast truncates, so 2 and 2.7 both
            // give 1, the second target; 0 or any negative number gives an index below zero.
            var targetIndex = (int)((LuaNumber)args[1]).Number - 1;

            // Out-of-range indexes return nil instead of reaching the list indexer, so scripts can
            // probe past the end.
            if (targetIndex < 0 || targetIndex >= attack.targets.Count)
            { return LuaNil.Nil; }

            return LuaWrappers.Unit(attack.targets[targetIndex].targetUnit);
        }

        public static LuaValue GetTargetStats(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(GetTargetStats), true, args,
                typeof(Attack), typeof(LuaNumber)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            var targetIndex = (int)((LuaNumber)args[1]).Number - 1;

            if (targetIndex < 0 || targetIndex >= attack.targets.Count)
            { return LuaNil.Nil; }

            // Returns the per-target extra stats, not the attack's base stats.
            return LuaWrappers.Stats(attack.targets[targetIndex].additionalStats);
        }

        public static LuaValue SetTarget(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(SetTarget), true, args,
                typeof(Attack), typeof(LuaNumber), typeof(CombatUnit)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            var targetIndex = (int)((LuaNumber)args[1]).Number - 1;

            // An out-of-range index is ignored and nil is returned either way, so a script cannot
            // tell whether the write happened. The target list is never grown.
            if (0 <= targetIndex && targetIndex < attack.targets.Count)
            {
                var target = args[2].Value as CombatUnit;

                attack.targets[targetIndex].targetUnit = target;
            }

            return LuaNil.Nil;
        }

        public static LuaValue SetTargetStats(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(SetTargetStats), true, args,
                typeof(Attack), typeof(LuaNumber), typeof(Stats)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            var targetIndex = (int)((LuaNumber)args[1]).Number - 1;

            if (0 <= targetIndex && targetIndex < attack.targets.Count)
            {
                var stats = args[2].Value as Stats;

                attack.targets[targetIndex].additionalStats = stats;
            }

            return LuaNil.Nil;
        }

        public static LuaValue GetStatusEffects(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(GetStatusEffects), true, args,
                typeof(Attack)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;

            var list = new LuaTable();

            // A fresh table on each call: adding or removing entries in it leaves the attack
            // unchanged until the table is passed to SetStatusEffects.
            foreach (var effect in attack.statusEffects)
            {
                list.AddValue(LuaWrappers.StatusEffect(effect));
            }

            return list;
        }

        public static LuaValue SetStatusEffects(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments(nameof(LuaAttack), nameof(SetStatusEffects), true, args,
                typeof(Attack), typeof(LuaTable)))
            { return LuaNil.Nil; }

            var attack = args[0].Value as Attack;
            // Taken from args[1] itself rather than its Value, matching the LuaTable type given to
            // CheckArguments for this slot.
            var rawList = args[1] as LuaTable;

            var list = new List<StatusEffect>();

            foreach (var value in rawList.ListValues)
            {
                // Entries that are not status effects are dropped without error, so a table
                // holding only numbers yields an empty array.
                var effect = value.Value as StatusEffect;
                if (effect != null)
                { list.Add(effect); }
            }

            // Replaces the whole array, so an empty table clears every status effect on the
            // attack.
            attack.statusEffects = list.ToArray();

            return LuaNil.Nil;
        }
    }
}
