// Stand-in for Language.Lua's nil value (Dialogue System interpreter façade over MoonSharp): one shared object.
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaNil : LuaValue
    {
        public static readonly LuaNil Nil = new LuaNil();

        private LuaNil()
        {
        }

        public override object Value
        {
            get { return null; }
        }

        public override bool GetBooleanValue()
        {
            return false;
        }

        public override string ToString()
        {
            return "nil";
        }

        internal override DynValue ToDynValue()
        {
            return DynValue.Nil;
        }
    }
}
