// Part of the Language.Lua stand-in (Dialogue System interpreter façade over MoonSharp): tells MoonSharp how
// to index a LuaUserdata, by its own metatable (__index / __newindex tables or functions, other metamethods).
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Language.Lua
{
    internal sealed class LuaUserdataDescriptor : IUserDataDescriptor
    {
        public static readonly LuaUserdataDescriptor Instance = new LuaUserdataDescriptor();

        public string Name
        {
            get { return "userdata"; }
        }

        public Type Type
        {
            get { return typeof(LuaUserdata); }
        }

        public DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            LuaUserdata userdata = (LuaUserdata)obj;
            Table meta = userdata.MetaTable != null ? userdata.MetaTable.Table : null;
            // With no metatable, or no __index in it, this gives nil, whereas standard Lua raises
            // an error when such a userdata is indexed.
            return IndexThrough(script, meta, userdata.ToDynValue(), index, 0);
        }

        public bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            LuaUserdata userdata = (LuaUserdata)obj;
            Table meta = userdata.MetaTable != null ? userdata.MetaTable.Table : null;
            DynValue handler = meta != null ? meta.RawGet("__newindex") : null;
            if (handler == null || handler.IsNil())
            {
                return false;
            }
            if (handler.Type == DataType.Table)
            {
                handler.Table.Set(index, value);
                return true;
            }
            script.Call(handler, userdata.ToDynValue(), index, value);
            return true;
        }

        public string AsString(object obj)
        {
            return obj.ToString();
        }

        public DynValue MetaIndex(Script script, object obj, string metaname)
        {
            LuaUserdata userdata = (LuaUserdata)obj;
            if (userdata.MetaTable == null)
            {
                return null;
            }
            DynValue value = userdata.MetaTable.Table.RawGet(metaname);
            return value != null && !value.IsNil() ? value : null;
        }

        public bool IsTypeCompatible(Type type, object obj)
        {
            return obj != null && type.IsInstanceOfType(obj);
        }

        // Lua's rule for t[k] through __index: a table handler is indexed in turn (its own metatable
        // included), a function handler is called with (self, key).
        private static DynValue IndexThrough(Script script, Table meta, DynValue self, DynValue key, int depth)
        {
            if (meta == null || depth > 100)
            {
                return DynValue.Nil;
            }
            DynValue handler = meta.RawGet("__index");
            if (handler == null || handler.IsNil())
            {
                return DynValue.Nil;
            }
            if (handler.Type == DataType.Table)
            {
                DynValue value = handler.Table.RawGet(key);
                if (value != null && !value.IsNil())
                {
                    return value;
                }
                return IndexThrough(script, handler.Table.MetaTable, handler, key, depth + 1);
            }
            return script.Call(handler, self, key).ToScalar();
        }
    }
}
