// Stand-in for Language.Lua's multiple-value result (Dialogue System interpreter façade over MoonSharp):
// several values returned from a function, either way between Lua and C#.
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaMultiValue : LuaValue
    {
        public LuaMultiValue(LuaValue[] values)
        {
            Values = values ?? new LuaValue[0];
        }

        public LuaValue[] Values { get; }

        public override object Value
        {
            get { return Values.Length > 0 ? Values[0].Value : null; }
        }

        public override bool GetBooleanValue()
        {
            return Values.Length > 0 && Values[0] != null && Values[0].GetBooleanValue();
        }

        public override string ToString()
        {
            return Values.Length > 0 && Values[0] != null ? Values[0].ToString() : "nil";
        }

        internal override DynValue ToDynValue()
        {
            DynValue[] values = new DynValue[Values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = LuaRuntime.ToDyn(Values[i]);
            }
            return DynValue.NewTuple(values);
        }
    }
}
