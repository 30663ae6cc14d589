/*
 * The test object LuaBinding hands to Lua: Initialize builds the table the object's userdata uses,
 * whose TestCallback(fn) (called with a dot, no self) stores a Lua function together with this
 * object. CallCallbacks then calls every stored function with its object's result string, so each
 * snippet's callback hears the value of the object it was given.
 */
using System.Collections.Generic;
using Language.Lua;

public class BindTest
{
    private static readonly List<KeyValuePair<BindTest, LuaFunction>> _callbacks = new List<KeyValuePair<BindTest, LuaFunction>>();

    private string _result;

    public LuaTable Initialize(string result)
    {
        _result = result;

        var table = new LuaTable();
        table.Register("TestCallback", TestCallback);
        table.SetNameValue("__index", table);
        return table;
    }

    public static void CallCallbacks()
    {
        foreach (KeyValuePair<BindTest, LuaFunction> callback in _callbacks.ToArray())
        {
            callback.Value.Invoke(new LuaString(callback.Key._result));
        }
    }

    private LuaValue TestCallback(LuaValue[] args)
    {
        LuaFunction callback = args.Length > 0 ? args[0] as LuaFunction : null;
        if (callback != null)
        {
            _callbacks.Add(new KeyValuePair<BindTest, LuaFunction>(this, callback));
        }
        return LuaNil.Nil;
    }
}
