// Stand-in for Language.Lua's C# function delegate (Dialogue System interpreter façade over MoonSharp):
// a C# function callable from Lua receives every argument as a LuaValue (for obj:Method(), args[0] is obj).
namespace Language.Lua
{
    public delegate LuaValue LuaFunc(LuaValue[] args);
}
