// Part of the Dialogue System stand-in: converts between Language.Lua values and plain C# values for
// registered functions and for the field setters of DialogueLua.
using System;
using System.Globalization;
using Language.Lua;

namespace PixelCrushers.DialogueSystem
{
    internal static class LuaInterop
    {
        public static object ToClr(LuaValue value, Type type)
        {
            value = value ?? LuaNil.Nil;
            if (typeof(LuaValue).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(value) ? value : null;
            }
            if (value == LuaNil.Nil)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(object))
            {
                LuaFunction function = value as LuaFunction;
                if (function != null)
                {
                    return new LuaFunc(function.Invoke);
                }
                return value is LuaTable ? value : value.Value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type == typeof(bool))
            {
                return value.GetBooleanValue();
            }
            if (type == typeof(LuaFunc))
            {
                LuaFunction function = value as LuaFunction;
                return function != null ? new LuaFunc(function.Invoke) : null;
            }
            if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
            {
                double number = 0;
                if (value is LuaNumber)
                {
                    number = ((LuaNumber)value).Number;
                }
                else if (value is LuaString)
                {
                    string text = ((LuaString)value).Text;
                    if (type.IsEnum && Enum.IsDefined(type, text))
                    {
                        return Enum.Parse(type, text);
                    }
                    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                }
                else if (value is LuaBoolean)
                {
                    number = ((LuaBoolean)value).BoolValue ? 1 : 0;
                }
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, (long)number);
                }
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            object clr = value.Value;
            return clr != null && type.IsInstanceOfType(clr) ? clr : null;
        }

        public static LuaValue FromClr(object value)
        {
            if (value == null)
            {
                return LuaNil.Nil;
            }
            LuaValue luaValue = value as LuaValue;
            if (luaValue != null)
            {
                return luaValue;
            }
            if (value is bool)
            {
                return LuaBoolean.From((bool)value);
            }
            if (value is string)
            {
                return new LuaString((string)value);
            }
            if (value is Enum || value.GetType().IsPrimitive || value is decimal)
            {
                return new LuaNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            LuaFunc function = value as LuaFunc;
            if (function != null)
            {
                return LuaRuntime.FromDyn(LuaRuntime.Callback(function));
            }
            return new LuaUserdata(value, null);
        }
    }
}
