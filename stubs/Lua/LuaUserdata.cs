// Stand-in for Language.Lua's userdata (Dialogue System interpreter façade over MoonSharp): a C# object with
// its own metatable. Lua reads fields and calls methods (obj:Method()) through the metatable's __index and
// writes through __newindex, as for any Lua userdata; the same LuaUserdata comes back to C# each time.
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaUserdata : LuaValue
    {
        private readonly object _value;
        private DynValue _dyn;

        public LuaUserdata(object value, LuaTable metatable)
        {
            _value = value;
            MetaTable = metatable;
        }

        public LuaTable MetaTable { get; }

        public override object Value
        {
            get { return _value; }
        }

        public override string ToString()
        {
            return _value != null ? _value.ToString() : "userdata";
        }

        internal override DynValue ToDynValue()
        {
            if (_dyn == null)
            {
                _dyn = UserData.Create(this, LuaUserdataDescriptor.Instance);
            }
            return _dyn;
        }
    }
}
