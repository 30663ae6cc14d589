// Stand-in for the Language.Lua interpreter that ships with the Dialogue System: the value classes are a
// thin façade over MoonSharp 2.0.0, which runs the Lua code. LuaValue is the base of every value the game
// handles; each Lua value reaches C# as exactly one of LuaNil, LuaBoolean, LuaNumber, LuaString, LuaTable,
// LuaUserdata, LuaFunction (or LuaMultiValue for several returned values).
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public abstract class LuaValue
    {
        /// <summary>The CLR value: the double, string, bool, the wrapped object of a userdata, the table itself.</summary>
        public virtual object Value
        {
            get { return this; }
        }

        /// <summary>Lua truthiness: everything except nil and false is true.</summary>
        public virtual bool GetBooleanValue()
        {
            return true;
        }

        internal abstract DynValue ToDynValue();

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }
    }
}
