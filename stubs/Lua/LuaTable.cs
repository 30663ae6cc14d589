// Stand-in for Language.Lua's table (Dialogue System interpreter façade over MoonSharp): a view of one
// MoonSharp table. The same Lua table always comes back to C# as the same LuaTable object.
using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace Language.Lua
{
    public class LuaTable : LuaValue
    {
        internal readonly Table Table;

        public LuaTable()
        {
            Table = new Table(LuaRuntime.Script);
            LuaRuntime.Remember(Table, this);
        }

        internal LuaTable(Table table)
        {
            Table = table;
        }

        /// <summary>The number of elements of the array part (Lua's # operator).</summary>
        public int Length
        {
            get { return Table.Length; }
        }

        /// <summary>The elements 1..Length, or null when the array part is empty.</summary>
        public IEnumerable<LuaValue> ListValues
        {
            get
            {
                int length = Table.Length;
                if (length == 0)
                {
                    return null;
                }

                List<LuaValue> values = new List<LuaValue>(length);
                for (int i = 1; i <= length; i++)
                {
                    values.Add(LuaRuntime.FromDyn(Table.RawGet(i)));
                }
                return values;
            }
        }

        public LuaTable MetaTable
        {
            get { return Table.MetaTable != null ? LuaRuntime.Wrap(Table.MetaTable) : null; }
            set { Table.MetaTable = value != null ? value.Table : null; }
        }

        public LuaValue GetValue(string name)
        {
            // No key is ever stored under a null name (an unset function name looks up nothing).
            if (name == null)
            {
                return LuaNil.Nil;
            }
            return LuaRuntime.FromDyn(Table.RawGet(name));
        }

        /// <summary>Array lookup, 1-based as in Lua.</summary>
        public LuaValue GetValue(int index)
        {
            return LuaRuntime.FromDyn(Table.RawGet(index));
        }

        public void SetNameValue(string name, LuaValue value)
        {
            Table.Set(name, LuaRuntime.ToDyn(value));
        }

        /// <summary>Appends to the array part (t[#t + 1] = value).</summary>
        public void AddValue(LuaValue value)
        {
            DynValue dyn = LuaRuntime.ToDyn(value);
            if (dyn.IsNil())
            {
                return;
            }
            Table.Set(Table.Length + 1, dyn);
        }

        /// <summary>Removes the array element at a 1-based index and shifts the rest down (table.remove).</summary>
        public void RemoveAt(int index)
        {
            int length = Table.Length;
            if (index < 1 || index > length)
            {
                return;
            }
            for (int i = index; i < length; i++)
            {
                Table.Set(i, Table.RawGet(i + 1));
            }
            Table.Set(length, DynValue.Nil);
        }

        /// <summary>Stores a C# function under a name.</summary>
        public void Register(string name, LuaFunc function)
        {
            Table.Set(name, LuaRuntime.Callback(function));
        }

        public override object Value
        {
            get { return this; }
        }

        /// <summary>Every key and value (for the dialogue system's own walks over its tables).</summary>
        internal IEnumerable<KeyValuePair<LuaValue, LuaValue>> Pairs()
        {
            List<KeyValuePair<LuaValue, LuaValue>> pairs = new List<KeyValuePair<LuaValue, LuaValue>>();
            foreach (TablePair pair in Table.Pairs)
            {
                pairs.Add(new KeyValuePair<LuaValue, LuaValue>(LuaRuntime.FromDyn(pair.Key), LuaRuntime.FromDyn(pair.Value)));
            }
            return pairs;
        }

        public override string ToString()
        {
            return "table";
        }

        internal override DynValue ToDynValue()
        {
            return DynValue.NewTable(Table);
        }
    }
}
