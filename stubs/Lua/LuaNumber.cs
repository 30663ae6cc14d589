// Stand-in for Language.Lua's number value (Dialogue System interpreter façade over MoonSharp): all numbers are doubles.
using System.Globalization;
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaNumber : LuaValue
    {
        public LuaNumber(double number)
        {
            Number = number;
        }

        public double Number { get; }

        public static explicit operator LuaNumber(double number)
        {
            return new LuaNumber(number);
        }

        public override object Value
        {
            get { return Number; }
        }

        public override bool Equals(object obj)
        {
            LuaNumber other = obj as LuaNumber;
            return other != null && other.Number == Number;
        }

        public override int GetHashCode()
        {
            return Number.GetHashCode();
        }

        public override string ToString()
        {
            return Number.ToString("R", CultureInfo.InvariantCulture);
        }

        internal override DynValue ToDynValue()
        {
            return DynValue.NewNumber(Number);
        }
    }
}
