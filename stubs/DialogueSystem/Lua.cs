// Stand-in for the Dialogue System's Lua layer (PixelCrushers.DialogueSystem.Lua) over the Language.Lua
// façade (MoonSharp underneath): runs Lua code in the one shared environment and registers C# methods as
// Lua functions (Lua numbers reach them as double, strings as string, booleans as bool).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Language.Lua;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>The value a chunk returned, read in the form the caller wants.</summary>
        public struct Result
        {
            public LuaValue luaValue;

            public Result(LuaValue value)
            {
                luaValue = value;
            }

            public bool HasReturnValue
            {
                get { return luaValue != null && luaValue != LuaNil.Nil; }
            }

            /// <summary>The text of the value; "" for nil.</summary>
            public string AsString
            {
                get { return HasReturnValue ? luaValue.ToString() : string.Empty; }
            }

            /// <summary>A boolean as is, the text "true", a non-zero number; false otherwise.</summary>
            public bool AsBool
            {
                get
                {
                    if (luaValue is LuaBoolean)
                    {
                        return ((LuaBoolean)luaValue).BoolValue;
                    }
                    if (luaValue is LuaString)
                    {
                        return string.Equals(((LuaString)luaValue).Text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                    }
                    if (luaValue is LuaNumber)
                    {
                        return ((LuaNumber)luaValue).Number != 0;
                    }
                    return false;
                }
            }

            public int AsInt
            {
                get { return (int)AsDouble(); }
            }

            private double AsDouble()
            {
                if (luaValue is LuaNumber)
                {
                    return ((LuaNumber)luaValue).Number;
                }
                double number;
                if (luaValue is LuaString && double.TryParse(((LuaString)luaValue).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                if (luaValue is LuaBoolean)
                {
                    return ((LuaBoolean)luaValue).BoolValue ? 1 : 0;
                }
                return 0;
            }
        }

        static Lua()
        {
            LuaRuntime.Print = message => Debug.Log(message);
        }

        /// <summary>The global environment (every global variable and function).</summary>
        public static LuaTable Environment
        {
            get { return LuaRuntime.Globals; }
        }

        /// <summary>Runs a chunk and returns its (first) return value. Errors are logged unless
        /// allowExceptions, when they are thrown.</summary>
        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode))
            {
                return new Result(LuaNil.Nil);
            }
            if (debug)
            {
                Debug.Log("Dialogue System: Lua(" + luaCode + ")");
            }
            try
            {
                LuaValue value = LuaRuntime.FromResult(LuaRuntime.Script.DoString(luaCode));
                LuaMultiValue multiple = value as LuaMultiValue;
                if (multiple != null)
                {
                    value = multiple.Values.Length > 0 ? multiple.Values[0] : LuaNil.Nil;
                }
                return new Result(value);
            }
            catch (Exception e)
            {
                if (allowExceptions)
                {
                    throw;
                }
                InterpreterException luaError = e as InterpreterException;
                string message = luaError != null ? luaError.DecoratedMessage ?? luaError.Message : e.ToString();
                Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + message + "'");
                return new Result(LuaNil.Nil);
            }
        }

        /// <summary>Makes a C# method callable from Lua under a global name.</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            if (method == null)
            {
                Debug.LogError("Dialogue System: no method to register as Lua function " + functionName);
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object instance = method.IsStatic ? null : target;
            LuaFunc function = args =>
            {
                object[] call = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    LuaValue arg = i < args.Length ? args[i] : LuaNil.Nil;
                    call[i] = LuaInterop.ToClr(arg, parameters[i].ParameterType);
                }
                object result;
                try
                {
                    result = method.Invoke(instance, call);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                    throw;
                }
                return method.ReturnType == typeof(void) ? LuaNil.Nil : LuaInterop.FromClr(result);
            };
            Environment.Register(functionName, function);
        }

        public static void UnregisterFunction(string functionName)
        {
            Environment.SetNameValue(functionName, LuaNil.Nil);
        }
    }
}
