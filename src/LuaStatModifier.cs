/*
 * Wraps a StatModifier as Lua userdata whose table carries fields copied at creation (Card,
 * StatType, ModifierType), plus functions to get and set turns and value and to ask whether the
 * modifier is a buff or a debuff. The copied fields are fixed when Create runs. The functions
 * instead read the live modifier passed as their first argument, so turns and value always reflect
 * the current object. Every function checks its arguments with LuaWrappers.CheckArguments and
 * returns nil if that check fails.
 */
using Language.Lua;
using UnityEngine;

namespace Derelicts
{
    public static class LuaStatModifier
    {
        public static LuaUserdata Create(StatModifier modifier)
        {
            LuaTable modTable = new LuaTable();
            // Pointing __index at the table itself lets method calls such as mod:GetTurns() find
            // the functions registered below. Writes from scripts through __newindex land in this
            // same table.
            modTable.SetNameValue("__index", modTable);
            modTable.SetNameValue("__newindex", modTable);

            // Card stays null unless the modifier's source is a CardModifier, so for ability or
            // other sources LuaWrappers.Card receives null.
            Card card = null;
            CardModifier cardMod = modifier.Source as CardModifier;
            if (cardMod != null)
            {
                card = cardMod.card;
            }

            modTable.SetNameValue("Card", LuaWrappers.Card(card));
            // Enums are exposed as their integer values, so scripts compare these fields against
            // numbers.
            modTable.SetNameValue("StatType", new LuaNumber((int)modifier.StatType));
            modTable.SetNameValue("ModifierType", new LuaNumber((int)modifier.ModifierType));

            modTable.Register("GetTurns", GetTurns);
            modTable.Register("SetTurns", SetTurns);
            modTable.Register("GetValue", GetValue);
            modTable.Register("SetValue", SetValue);
            modTable.Register("IsBuff", IsBuff);
            modTable.Register("IsDebuff", IsDebuff);

            // The modifier itself becomes the userdata's value, which is what args[0].Value
            // returns in each function below.
            LuaUserdata userData = new LuaUserdata(modifier, modTable);

            return userData;
        }

        private static LuaValue GetTurns(LuaValue[] args)
        {
            // When called with method syntax, args[0] is the userdata itself and is checked to
            // hold a StatModifier.
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "GetTurns", true, args,
                new[] { typeof(StatModifier) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            int turns = modifier.TurnsLeft;

            return new LuaNumber(turns);
        }

        private static LuaValue SetTurns(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "SetTurns", true, args,
                new[] { typeof(StatModifier), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            // The int cast truncates toward zero, so passing 2.7 sets TurnsLeft to 2 and passing
            // -0.5 sets it to 0.
            int turns = (int)((LuaNumber)args[1]).Number;

            modifier.TurnsLeft = turns;

            return LuaNil.Nil;
        }

        private static LuaValue GetValue(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "GetValue", true, args,
                new[] { typeof(StatModifier) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            // The value is returned as a float.
            float value = modifier.Value;

            return new LuaNumber(value);
        }

        private static LuaValue SetValue(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "SetValue", true, args,
                new[] { typeof(StatModifier), typeof(LuaNumber) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            // The number is cast to int before it is stored, so a script that passes 1.5 stores 1.
            int value = (int)((LuaNumber)args[1]).Number;

            modifier.Value = value;

            return LuaNil.Nil;
        }

        private static LuaValue IsBuff(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "IsBuff", true, args,
                new[] { typeof(StatModifier) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            // The result is whatever StatModifier.IsPositive reports. IsDebuff below asks
            // IsNegative separately rather than negating this answer.
            return LuaBoolean.From(modifier.IsPositive());
        }

        private static LuaValue IsDebuff(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaStatModifier", "IsDebuff", true, args,
                new[] { typeof(StatModifier) }))
            {
                return LuaNil.Nil;
            }

            StatModifier modifier = args[0].Value as StatModifier;
            return LuaBoolean.From(modifier.IsNegative());
        }
    }
}
