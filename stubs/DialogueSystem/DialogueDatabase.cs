// Part of the Dialogue System stand-in: the dialogue database. Its quests, actors, variables and
// conversations are data, shipped as one Lua file, Assets/DialogueDatabase/Database.lua (under
// Application.dataPath), which fills the global tables Actor, Quest (the same table as Item), Variable and
// Conversation. It is run the first time any of these tables is needed (the dialogue manager's Awake at
// the latest) and again before a saved game's dialogue state is applied.
using System.IO;
using Language.Lua;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    internal static class DialogueDatabase
    {
        private static bool _loaded;

        public static string FilePath
        {
            get { return Path.Combine(Application.dataPath, "DialogueDatabase", "Database.lua"); }
        }

        public static void EnsureLoaded()
        {
            if (!_loaded)
            {
                Load();
            }
        }

        /// <summary>The next use runs the database file again (a new session, after EngineLoop.Reset).</summary>
        public static void Unload()
        {
            _loaded = false;
        }

        /// <summary>Starts the tables afresh and runs the database file, if there is one.</summary>
        public static void Load()
        {
            _loaded = true;
            LuaTable env = Lua.Environment;
            env.SetNameValue("Actor", new LuaTable());
            LuaTable items = new LuaTable();
            env.SetNameValue("Item", items);
            env.SetNameValue("Quest", items);
            env.SetNameValue("Variable", new LuaTable());
            env.SetNameValue("Conversation", new LuaTable());

            string path = FilePath;
            if (File.Exists(path))
            {
                Lua.Run(File.ReadAllText(path));
            }
            else
            {
                Debug.Log("Dialogue System: no dialogue database at " + path);
            }

            // The file may replace Quest or Item wholesale; both names stay one table.
            LuaTable quests = env.GetValue("Quest") as LuaTable;
            if (quests != null && quests != items)
            {
                env.SetNameValue("Item", quests);
            }
            else if (env.GetValue("Item") is LuaTable)
            {
                env.SetNameValue("Quest", env.GetValue("Item"));
            }
            foreach (string name in new[] { "Actor", "Item", "Variable", "Conversation" })
            {
                if (!(env.GetValue(name) is LuaTable))
                {
                    env.SetNameValue(name, new LuaTable());
                }
            }
            if (!(env.GetValue("Quest") is LuaTable))
            {
                env.SetNameValue("Quest", env.GetValue("Item"));
            }
        }

        public static LuaTable Table(string name)
        {
            EnsureLoaded();
            LuaTable table = Lua.Environment.GetValue(name) as LuaTable;
            if (table == null)
            {
                table = new LuaTable();
                Lua.Environment.SetNameValue(name, table);
            }
            return table;
        }

        /// <summary>The record of a quest, actor... by its name, or null.</summary>
        public static LuaTable Element(string table, string element)
        {
            return Table(table).GetValue(DialogueLua.StringToTableIndex(element)) as LuaTable;
        }

        /// <summary>The record of a quest, actor... by its name, made if missing.</summary>
        public static LuaTable ElementOrNew(string table, string element)
        {
            LuaTable record = Element(table, element);
            if (record == null)
            {
                record = new LuaTable();
                record.SetNameValue("Name", new LuaString(element));
                Table(table).SetNameValue(DialogueLua.StringToTableIndex(element), record);
            }
            return record;
        }
    }
}
