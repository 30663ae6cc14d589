// Stand-in for the Dialogue System's DialogueLua: reads and writes the database's Lua tables Variable,
// Quest (= Item) and Actor, whose records are keyed by StringToTableIndex of their names.
using System.Text;
using Language.Lua;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        /// <summary>The key form of a name: every character other than a letter, a digit or _ becomes _.</summary>
        public static string StringToTableIndex(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            StringBuilder key = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                key.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return key.ToString();
        }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(DialogueDatabase.Table("Variable").GetValue(StringToTableIndex(variable)));
        }

        public static void SetVariable(string variable, object value)
        {
            DialogueDatabase.Table("Variable").SetNameValue(StringToTableIndex(variable), LuaInterop.FromClr(value));
        }

        public static Lua.Result GetQuestField(string quest, string field)
        {
            return GetField("Item", quest, field);
        }

        public static void SetQuestField(string quest, string field, object value)
        {
            DialogueDatabase.ElementOrNew("Item", quest).SetNameValue(StringToTableIndex(field), LuaInterop.FromClr(value));
        }

        public static Lua.Result GetActorField(string actor, string field)
        {
            return GetField("Actor", actor, field);
        }

        public static bool DoesTableElementExist(string table, string element)
        {
            return DialogueDatabase.Element(table, element) != null;
        }

        private static Lua.Result GetField(string table, string element, string field)
        {
            LuaTable record = DialogueDatabase.Element(table, element);
            return new Lua.Result(record != null ? record.GetValue(StringToTableIndex(field)) : LuaNil.Nil);
        }
    }
}
