/*
 * Bridges a unit's Stats object into Lua. Create returns userdata whose functions read stat
 * values, edit the fixed stat list by a 1-based index, and add, list or remove timed stat
 * modifiers. ParseStatTable converts Lua arrays of stat triples into Stat objects. When a stat or
 * modifier is created, its source is taken from ambient state at call time: the current ability
 * from LuaWrappers, the LuaCombat callback owner, or the combat manager's current card. Every
 * registered function checks its argument types and returns nil if the check fails.
 */
using Derelicts;
using System.Collections.Generic;
using Language.Lua;
using UnityEngine;

namespace Derelicts
{
    public static class LuaStats
    {
        /// <summary>
        /// Creates a LuaUserData representing a Stats object, registering all the corresponding functions.
        /// </summary>
        public static LuaUserdata Create(Stats stats)
        {
            // The table holds only functions. Each function receives the Stats object as args[0]
            // through method-call syntax, so the table keeps no per-object state.
            LuaTable table = new LuaTable();
            // user.Stats:GetValue(tag)
            table.Register("GetValue", GetValue);
            // user.Stats:AddToBase(tag, value)
            table.Register("AddToBase", AddToBase);
            // user.Stats:AddStat(tag, value, modifierType) modifierType optional
            table.Register("AddStat", AddStat);
            // user.Stats:GetStatCount()
            table.Register("GetStatCount", GetStatCount);
            // user.Stats:GetStat(index) first stat is index=1
            table.Register("GetStat", GetStat);
            // user.Stats:SetStat(index, type, modifierType, value)
            table.Register("SetStat", SetStat);
            // user.Stats:GetModifiers()
            table.Register("GetModifiers", GetModifiers);
            // user.Stats:AddModifier(statType, value, duration)
            table.Register("AddModifier", AddModifier);
            // user.Stats:RemoveModifier(mod)
            table.Register("RemoveModifier", RemoveModifier);
            // user.Stats:RemoveModifiers(predicate)
            table.Register("RemoveModifiers", RemoveModifiers);

            // Setting __index to the table itself lets calls such as user.Stats:GetValue(tag)
            // resolve to the registered functions.
            table.SetNameValue("__index", table);

            return new LuaUserdata(stats, table);
        }

        public static List<Stat> ParseStatTable(LuaTable statTable)
        {
            // A null table gives an empty list. An entry that isn't a table, or that lacks any of
            // its three numbers, is logged and skipped, and parsing continues with the next entry.
            List<Stat> stats = new List<Stat>();
            if (statTable != null)
            {
                foreach (LuaValue statEntryValue in statTable.ListValues)
                {
                    LuaTable statEntry = statEntryValue as LuaTable;

                    if (statEntry == null)
                    {
                        Debug.LogError("LuaUnit.ParseStatTable: Invalid stat entry");
                        continue;
                    }

                    // The slots are Lua's 1-based positions: {statType, modifierType, value}. For
                    // example, {2, 0, 5} gives a Stat with StatType cast from 2, ModifierType cast
                    // from 0 and Value 5.
                    LuaNumber luaStatType = statEntry.GetValue(1) as LuaNumber;
                    LuaNumber luaStatModifierType = statEntry.GetValue(2) as LuaNumber;
                    LuaNumber luaStatValue = statEntry.GetValue(3) as LuaNumber;

                    if (luaStatType == null || luaStatModifierType == null || luaStatValue == null)
                    {
                        Debug.LogError("LuaUnit.ParseStatTable: Invalid stat entry");
                        continue;
                    }

                    Stat stat = new Stat {
                        StatType = (StatType)luaStatType.Number,
                        ModifierType = (StatModifierType)luaStatModifierType.Number,
                        Value = (float)luaStatValue.Number };

                    // Stats parsed inside a CardModifier's callback are attributed to that
                    // modifier's card; any other callback owner falls back to the current combat
                    // card.
                    if (LuaCombat.callbackOwner is CardModifier)
                    {
                        stat.Source = ((CardModifier)LuaCombat.callbackOwner).card;
                    }
                    else
                    {
                        stat.Source = CombatManager.Instance.GetCurrentCard();
                    }

                    stats.Add(stat);
                }
            }

            return stats;
        }

        //user.Stats:GetValue(StatType index)
        private static LuaValue GetValue(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "GetValue", true, args, new[] { typeof (Stats) , typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            // The number is truncated to int and cast to StatType, so scripts pass the enum's
            // integer value. The result is whatever the Stats indexer computes for that type.
            int statIndex = (int) ((LuaNumber) args[1]).Number;
            return new LuaNumber(stats[(StatType) statIndex]);
        }

        //user.Stats:AddToBase(StatType statIndex, float stat)
        private static LuaValue AddToBase(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "AddToBase", true, args, new[] { typeof(Stats), typeof(LuaNumber), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            int statIndex = (int) ((LuaNumber) args[1]).Number;
            float statAmt = (float) ((LuaNumber) args[2]).Number;
            // Returns to Lua whatever value Stats.AddToBase produces.
            float result = stats.AddToBase((StatType) statIndex, statAmt);
            return new LuaNumber(result);
        }

        //user.Stats:AddStat(StatType statType, float stat, ModifierType modifierType)
        private static LuaValue AddStat(LuaValue[] args)
        {
            // Only three arguments are type-checked. An optional fourth modifier type is read
            // without a check, so a non-number there throws on the cast.
            if (!LuaWrappers.CheckArguments("LuaStats", "AddStat", true, args, new[] { typeof(Stats), typeof(LuaNumber), typeof(LuaNumber)}))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;

            StatType statType = (StatType)(int)((LuaNumber)args[1]).Number;
            float stat = (float) ((LuaNumber) args[2]).Number;

            // When no fourth argument is given, the modifier type defaults to Add.
            StatModifierType statModifierType = StatModifierType.Add;
            if (args.Length > 3)
            {
                statModifierType = (StatModifierType)(int)((LuaNumber)args[3]).Number;
            }

            Stat statObj = new Stat {StatType = statType, Value = stat, ModifierType = statModifierType};
            // The current ability is the source when one is active, and otherwise the current
            // combat card. Unlike AddModifier, this function never consults
            // LuaCombat.callbackOwner.
            if (LuaWrappers.GetCurrentAbility() != null)
            {
                statObj.Source = LuaWrappers.GetCurrentAbility();
            }
            else
            {
                statObj.Source = CombatManager.Instance.GetCurrentCard();
            }
            // The stat is wrapped in a one-element array because AddStats takes a collection.
            stats.AddStats(new[] { statObj });
            return LuaNil.Nil;
        }

        //user.Stats:GetStatCount()
        private static LuaValue GetStatCount(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "GetStatCount", true, args, new[] { typeof(Stats) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;

            // Counts fixedStats only; timed modifiers are not included.
            return new LuaNumber(stats.fixedStats.Count);
        }

        // user.Stats:GetStat(index)
        // Will throw an exception if index is out of bounds (1 - statCount)
        private static LuaValue GetStat(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "GetStat", true, args, new[] { typeof(Stats), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            int index = (int)((LuaNumber) args[1]).Number;

            // Converts the 1-based Lua index to a 0-based list index: 1 reads fixedStats[0], while
            // 0 or count+1 falls outside the list.
            Stat statData = stats.fixedStats[index-1];

            // Returns three values, so a script can write local t, m, v = user.Stats:GetStat(1).
            return new LuaMultiValue(new LuaValue[] { new LuaNumber((int)statData.StatType), new LuaNumber((int)statData.ModifierType), new LuaNumber(statData.Value) });
        }

        // user.Stats:SetStat(index, type, modifierType, value)
        // Will modify a given stat.
        // Will throw exception if index is out of bounds (1 - statCount)
        private static LuaValue SetStat(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "SetStat", true, args, new[] { typeof(Stats), typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            int index = (int)((LuaNumber)args[1]).Number;

            // Only StatType, ModifierType and Value are overwritten on the clone. The list slot
            // then receives the clone instead of the old object being edited in place.
            Stat newStat = stats.fixedStats[index - 1].Clone();
            newStat.StatType = (StatType)(int) ((LuaNumber)args[2]).Number;
            newStat.ModifierType = (StatModifierType)(int)((LuaNumber)args[3]).Number;
            newStat.Value = (float)((LuaNumber)args[4]).Number;

            stats.fixedStats[index - 1] = newStat;

            return LuaNil.Nil;
        }

        //user.Stats:GetModifiers() returns all currently active stat modifiers
        private static LuaValue GetModifiers(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "GetModifiers", true, args, new[] { typeof(Stats) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            // A new Lua array is built on each call, with every current modifier wrapped by
            // LuaWrappers.StatModifier. Adding to or removing from this table does not change
            // stats.modifiers.
            LuaTable modifiers = new LuaTable();

            foreach (StatModifier mod in stats.modifiers)
            {
                modifiers.AddValue(LuaWrappers.StatModifier(mod));
            }

            return modifiers;
        }

        //user.Stats:AddModifier(StatType statType, float value, int turns, string description (optional), ModifierType modifierType (optional), Flags flags (optional))
        private static LuaValue AddModifier(LuaValue[] args)
        {
            // Four arguments are required. Description, modifier type and flags in positions 5 to
            // 7 are optional and read by position.
            if (!LuaWrappers.CheckArguments("LuaStats", "AddModifier", true, args, new[] { typeof(Stats), typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;

            int statTypeArg = (int)((LuaNumber)args[1]).Number;
            StatType type = (StatType)statTypeArg;
            float value = (float)(((LuaNumber)args[2]).Number);
            int turns = (int)((LuaNumber)args[3]).Number;

            IModifierSource source;
            // The source is chosen in this order: the current ability, wrapped as an
            // AbilityModifier named after it; then the callback owner; then a CardModifier for the
            // current combat card.
            if (LuaWrappers.GetCurrentAbility() != null)
            {
                source = new AbilityModifier() {Description = LuaWrappers.GetCurrentAbility().Name};
            }
            else if (LuaCombat.callbackOwner != null)
            {
                source = LuaCombat.callbackOwner;
            }
            else
            {
                source = new CardModifier() {card = CombatManager.Instance.GetCurrentCard()};
            }

            StatModifierType modifierType = StatModifierType.Add;
            StatModifierFlags modifierFlags = StatModifierFlags.None;

            string description = null;
            if (args.Length >= 5)
            {
                // A fifth argument that isn't a string leaves the description null without an
                // error, so a script can pass a placeholder there and still supply a modifier
                // type.
                if (args[4] is LuaString)
                {
                    description = ((LuaString)args[4]).Text;
                }
            }

            // Arguments are positional, so supplying flags in position 7 also requires something
            // in positions 5 and 6.
            if (args.Length >= 6)
            {
                modifierType = (StatModifierType) (int) ((LuaNumber)args[5]).Number;
            }

            if (args.Length >= 7)
            {
                modifierFlags = (StatModifierFlags)(int)((LuaNumber)args[6]).Number;
            }

            // Returns the new modifier wrapped for Lua, so a script can keep it and later pass it
            // to RemoveModifier.
            return LuaWrappers.StatModifier(stats.AddModifier(type, value, turns, source, description, modifierType, modifierFlags));
        }

        private static LuaValue RemoveModifier(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "RemoveModifier", true, args, new[] { typeof(Stats), typeof(StatModifier) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            StatModifier statMod = args[1].Value as StatModifier;

            stats.RemoveModifier(statMod);

            return LuaNil.Nil;
        }

        //Remove stat modifiers for which the given predicate function returns TRUE
        //Modifiers are passed into the predicate function as StatModifier objects
        private static LuaValue RemoveModifiers(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStats", "RemoveModifiers", true, args, new[] { typeof(Stats), typeof(LuaFunction) }))
            {
                return LuaNil.Nil;
            }

            Stats stats = args[0].Value as Stats;
            LuaFunction predicate = (LuaFunction)args[1];

            // The loop walks a snapshot copy, so removals inside the loop don't change the
            // sequence being enumerated.
            List<StatModifier> modifiersToRemove = new List<StatModifier>();
            modifiersToRemove.AddRange(stats.modifiers);

            foreach (StatModifier statMod in modifiersToRemove)
            {
                // The predicate is called once per modifier with the wrapped modifier as its only
                // argument.
                LuaValue value = predicate.Invoke(new LuaValue[] { LuaWrappers.StatModifier(statMod) });

                // A result that isn't a LuaBoolean is logged and that modifier is kept.
                if (!(value is LuaBoolean))
                {
                    Debug.LogError("LuaStats: Invalid return value from RemoveModifiers() predicate, expected boolean");
                    continue;
                }

                if (value.GetBooleanValue())
                {
                    stats.RemoveModifier(statMod);
                }
            }

            return LuaNil.Nil;
        }
    }
}
