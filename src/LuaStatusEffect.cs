/*
 * Exposes StatusEffect objects to Lua. Create copies an effect's fields into a table attached to
 * userdata that wraps the effect. CreateNew builds a new effect from eight positional script
 * arguments and then passes it through Create, so new and existing effects reach scripts in the
 * same shape. The table fields are copies taken at creation and don't follow later changes to the
 * effect.
 */
using Language.Lua;

namespace Derelicts
{
    public static class LuaStatusEffect
    {
        public static LuaUserdata Create(StatusEffect effect)
        {
            LuaTable effTable = new LuaTable();
            // __index and __newindex both point at the table itself, so script reads and writes
            // resolve against this copy.
            effTable.SetNameValue("__index", effTable);
            effTable.SetNameValue("__newindex", effTable);

            effTable.SetNameValue("ChancePct", new LuaNumber(effect.ChancePct));
            effTable.SetNameValue("ChanceStat", new LuaNumber((int)effect.ChanceStat));
            effTable.SetNameValue("AddChanceStat", LuaBoolean.From(effect.AddChanceStat));
            effTable.SetNameValue("StatType", new LuaNumber((int)effect.StatType));
            effTable.SetNameValue("ModifierType", new LuaNumber((int)effect.ModifierType));
            effTable.SetNameValue("Value", new LuaNumber(effect.Value));
            effTable.SetNameValue("Turns", new LuaNumber(effect.Turns));
            // When ItemValues has entries, it becomes a 1-based Lua array of numbers. A null or
            // empty array is stored as nil, so scripts should test ItemValues for nil rather than
            // for length zero.
            if (effect.ItemValues != null && effect.ItemValues.Length > 0)
            { 
                LuaTable itemValues = new LuaTable();

                for (int i = 0; i < effect.ItemValues.Length; i++)
                {
                    itemValues.AddValue(new LuaNumber(effect.ItemValues[i]));
                }

                effTable.SetNameValue("ItemValues", itemValues);
            }
            else
            {
                 effTable.SetNameValue("ItemValues", LuaNil.Nil);
            }
            effTable.SetNameValue("EffectPrefabName", new LuaString(effect.EffectPrefabName));

            LuaUserdata userData = new LuaUserdata(effect, effTable);

            return userData;
        }

        public static LuaValue CreateNew(LuaValue[] args)
        {
            // The eight required types, in order, are: chance percent, chance stat, add-chance
            // flag, stat type, modifier type, value, turns and prefab name.
            if (!LuaWrappers.CheckArguments("LuaStatusEffect", "CreateNew", false, args,
                new[] { typeof(LuaNumber), typeof(LuaNumber), typeof(LuaBoolean),
                typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber),
                typeof(LuaString) }))
            {
                return LuaNil.Nil;
            }

            // Turns is truncated to int, and EffectPrefabName takes the eighth argument's
            // ToString(). AbilitySource is whatever ability LuaWrappers reports at the moment of
            // the call.
            StatusEffect effect = new StatusEffect
            {
                ChancePct = (float)((LuaNumber)args[0]).Number,
                ChanceStat = (StatType)(int)((LuaNumber)args[1]).Number,
                AddChanceStat = args[2].GetBooleanValue(),
                StatType = (StatType)(int)((LuaNumber)args[3]).Number,
                ModifierType = (StatModifierType)(int)((LuaNumber)args[4]).Number,
                Value = (float)((LuaNumber)args[5]).Number,
                Turns = (int)((LuaNumber)args[6]).Number,
                EffectPrefabName = args[7].ToString(),
                AbilitySource = LuaWrappers.GetCurrentAbility()
            };

            // The new effect is returned as userdata through Create, giving it the same table
            // shape as an existing effect.
            return Create(effect);
        }
    }
}
