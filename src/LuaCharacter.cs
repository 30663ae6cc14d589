/*
 * Exposes a Character to Lua as userdata carrying a table with its Name and ClassID, the class's
 * DatabaseID as text.
 */
using UnityEngine;
using Language.Lua;

namespace Derelicts
{
    public class LuaCharacter : MonoBehaviour
    {
        // Create a LuaUserdata wrapper for Character
        public static LuaUserdata Create(Character character)
        {
            LuaTable table = new LuaTable();
            table.SetNameValue("Name", new LuaString(character.Name));
            string className = character.Class == null ? string.Empty : character.Class.DatabaseID.ToString();
            table.SetNameValue("ClassID", new LuaString(className));


            // Pointing __index at the table itself lets field lookups that fall through to it
            // resolve Name and ClassID.
            table.SetNameValue("__index", table);
            return new LuaUserdata(character, table);
        }
    }
}
