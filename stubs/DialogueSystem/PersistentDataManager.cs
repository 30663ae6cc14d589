// Stand-in for the Dialogue System's PersistentDataManager: the dialogue state (the Variable, Actor and
// Quest/Item tables) travels as one Lua string; applying it restarts the database and runs that string.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Language.Lua;

namespace PixelCrushers.DialogueSystem
{
    public static class PersistentDataManager
    {
        /// <summary>Save every field of every quest/item record (this stand-in always does).</summary>
        public static bool includeAllItemData;

        public static string GetSaveData()
        {
            StringBuilder data = new StringBuilder();
            // The real GetSaveData can also save conversation SimStatus when the dialogue manager
            // asks for it, whereas this stub writes only these three tables.
            foreach (string tableName in new[] { "Variable", "Actor", "Item" })
            {
                LuaTable table = DialogueDatabase.Table(tableName);
                foreach (KeyValuePair<LuaValue, LuaValue> pair in table.Pairs())
                {
                    if (!IsSaved(pair.Value))
                    {
                        continue;
                    }
                    data.Append(tableName).Append('[');
                    AppendValue(data, pair.Key, 0);
                    data.Append("] = ");
                    AppendValue(data, pair.Value, 0);
                    data.Append('\n');
                }
            }
            return data.ToString();
        }

        public static void ApplySaveData(string saveData)
        {
            DialogueDatabase.Load();
            if (!string.IsNullOrEmpty(saveData))
            {
                Lua.Run(saveData);
            }
            // The real ApplySaveData also tells the scene's persistent-data components to apply
            // the restored state through OnApplyPersistentData, whereas this stub only sends the
            // tracker update after running the Lua.
            DialogueManager.SendUpdateTracker();
        }

        private static bool IsSaved(LuaValue value)
        {
            return value is LuaNumber || value is LuaString || value is LuaBoolean || value is LuaTable;
        }

        private static void AppendValue(StringBuilder data, LuaValue value, int depth)
        {
            if (value is LuaNumber)
            {
                double number = ((LuaNumber)value).Number;
                if (double.IsNaN(number))
                {
                    data.Append("(0/0)");
                }
                else if (double.IsInfinity(number))
                {
                    data.Append(number > 0 ? "math.huge" : "-math.huge");
                }
                else
                {
                    data.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is LuaBoolean)
            {
                data.Append(value.ToString());
            }
            else if (value is LuaString)
            {
                data.Append('"');
                foreach (char c in ((LuaString)value).Text)
                {
                    switch (c)
                    {
                        case '\\': data.Append("\\\\"); break;
                        case '"': data.Append("\\\""); break;
                        case '\n': data.Append("\\n"); break;
                        case '\r': data.Append("\\r"); break;
                        case '\0': data.Append("\\0"); break;
                        default: data.Append(c); break;
                    }
                }
                data.Append('"');
            }
            else if (value is LuaTable && depth < 16)
            {
                data.Append('{');
                foreach (KeyValuePair<LuaValue, LuaValue> pair in ((LuaTable)value).Pairs())
                {
                    if (!IsSaved(pair.Value) || !(pair.Key is LuaString || pair.Key is LuaNumber || pair.Key is LuaBoolean))
                    {
                        continue;
                    }
                    data.Append('[');
                    AppendValue(data, pair.Key, depth + 1);
                    data.Append("] = ");
                    AppendValue(data, pair.Value, depth + 1);
                    data.Append(", ");
                }
                data.Append('}');
            }
            else
            {
                data.Append("nil");
            }
        }
    }
}
