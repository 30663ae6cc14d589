// Stand-in for Language.Lua's function value (Dialogue System interpreter façade over MoonSharp): a Lua
// closure (or a registered C# function) that C# can keep and call later.
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaFunction : LuaValue
    {
        private readonly DynValue _function;

        internal LuaFunction(DynValue function)
        {
            _function = function;
        }

        /// <summary>Calls the function; no result gives LuaNil.Nil, several results a LuaMultiValue.</summary>
        public LuaValue Invoke(params LuaValue[] args)
        {
            args = args ?? new LuaValue[0];
            DynValue[] dynArgs = new DynValue[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                dynArgs[i] = LuaRuntime.ToDyn(args[i]);
            }
            return LuaRuntime.FromResult(LuaRuntime.Script.Call(_function, dynArgs));
        }

        public override string ToString()
        {
            return "function";
        }

        internal override DynValue ToDynValue()
        {
            return _function;
        }
    }
}
