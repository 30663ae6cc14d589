// Part of the Language.Lua stand-in (Dialogue System interpreter façade over MoonSharp): the one MoonSharp
// script whose globals are the Lua environment, and the conversions between MoonSharp values and the
// Language.Lua classes (kept one-to-one, so a table or function seen twice is the same C# object).
using System;
using System.Runtime.CompilerServices;
using MoonSharp.Interpreter;

namespace Language.Lua
{
    internal static class LuaRuntime
    {
        private static Script _script;
        private static readonly ConditionalWeakTable<Table, LuaTable> Tables = new ConditionalWeakTable<Table, LuaTable>();
        private static readonly ConditionalWeakTable<object, LuaFunction> Functions = new ConditionalWeakTable<object, LuaFunction>();

        /// <summary>Where Lua's print goes (the dialogue system points it at the engine's log).</summary>
        public static Action<string> Print = Console.WriteLine;

        public static Script Script
        {
            get
            {
                if (_script == null)
                {
                    _script = new Script(CoreModules.Preset_Complete);
                    _script.Options.DebugPrint = s => Print(s);
                }
                return _script;
            }
        }

        public static LuaTable Globals
        {
            get { return Wrap(Script.Globals); }
        }

        public static void Remember(Table table, LuaTable wrapper)
        {
            Tables.AddOrUpdate(table, wrapper);
        }

        public static LuaTable Wrap(Table table)
        {
            return Tables.GetValue(table, t => new LuaTable(t));
        }

        public static LuaValue FromDyn(DynValue value)
        {
            if (value == null)
            {
                return LuaNil.Nil;
            }
            switch (value.Type)
            {
                case DataType.Boolean:
                    return LuaBoolean.From(value.Boolean);
                case DataType.Number:
                    return new LuaNumber(value.Number);
                case DataType.String:
                    return new LuaString(value.String);
                case DataType.Table:
                    return Wrap(value.Table);
                case DataType.Function:
                    return Functions.GetValue(value.Function, f => new LuaFunction(value));
                case DataType.ClrFunction:
                    return Functions.GetValue(value.Callback, f => new LuaFunction(value));
                case DataType.UserData:
                    LuaUserdata userdata = value.UserData.Object as LuaUserdata;
                    return userdata ?? new LuaUserdata(value.UserData.Object, null);
                case DataType.Tuple:
                    return FromResult(value);
                default:
                    // A coroutine (MoonSharp's thread type) or a void value reaches C# as nil
                    // here, although in Lua a thread is a value of its own.
                    return LuaNil.Nil;
            }
        }

        /// <summary>A call's result: nothing is nil, one value itself, several a LuaMultiValue.</summary>
        public static LuaValue FromResult(DynValue value)
        {
            if (value == null || value.Type != DataType.Tuple)
            {
                return FromDyn(value);
            }
            DynValue[] tuple = value.Tuple;
            if (tuple == null || tuple.Length == 0)
            {
                return LuaNil.Nil;
            }
            if (tuple.Length == 1)
            {
                return FromDyn(tuple[0]);
            }
            LuaValue[] values = new LuaValue[tuple.Length];
            for (int i = 0; i < tuple.Length; i++)
            {
                values[i] = FromDyn(tuple[i]);
            }
            return new LuaMultiValue(values);
        }

        public static DynValue ToDyn(LuaValue value)
        {
            return value == null ? DynValue.Nil : value.ToDynValue();
        }

        public static DynValue Callback(LuaFunc function)
        {
            DynValue callback = DynValue.NewCallback((context, args) =>
            {
                LuaValue[] luaArgs = new LuaValue[args.Count];
                for (int i = 0; i < luaArgs.Length; i++)
                {
                    luaArgs[i] = FromDyn(args.RawGet(i, true) ?? DynValue.Nil);
                }
                return ToDyn(function(luaArgs));
            }, function.Method.Name);
            return callback;
        }
    }
}
