// Stand-in for Language.Lua's boolean value (Dialogue System interpreter façade over MoonSharp): two shared objects.
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaBoolean : LuaValue
    {
        public static readonly LuaBoolean True = new LuaBoolean(true);
        public static readonly LuaBoolean False = new LuaBoolean(false);

        private LuaBoolean(bool value)
        {
            BoolValue = value;
        }

        public bool BoolValue { get; }

        public static LuaBoolean From(bool value)
        {
            return value ? True : False;
        }

        public override object Value
        {
            get { return BoolValue; }
        }

        public override bool GetBooleanValue()
        {
            return BoolValue;
        }

        public override string ToString()
        {
            return BoolValue ? "true" : "false";
        }

        internal override DynValue ToDynValue()
        {
            return BoolValue ? DynValue.True : DynValue.False;
        }
    }
}
