/*
 * Exposes an Equipment object to Lua as userdata whose metatable holds its name and two methods.
 * Lua calls each method with the userdata as the first argument, CheckArguments validates it, and
 * the Equipment is read back from the userdata's Value.
 */
using Language.Lua;

namespace Derelicts {
	public static class LuaEquipment {
		public static LuaUserdata Create(Equipment equipment) {
			LuaTable metatable = new LuaTable();
			metatable.SetNameValue("Name", new LuaString(equipment.Name));
			metatable.Register("GetMods",                LuaEquipment.GetMods);
			metatable.Register("GetAttackStats",         LuaEquipment.GetAttackStats);
			// Pointing __index at the metatable itself lets lookups of Name, GetMods and
			// GetAttackStats on the userdata resolve to the entries set above.
			metatable.SetNameValue("__index", metatable);

			return new LuaUserdata(equipment, metatable);
		}

		public static LuaValue GetMods(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaEquipment", "GetMods", true, args, typeof(Equipment)))
				return LuaNil.Nil;

			Equipment equipment = (args[0].Value as Equipment);
			LuaTable modTable = new LuaTable();
			// Null slots in Mods are skipped, so the returned table lists only the mods present,
			// with no gaps.
			foreach (InventoryItem mod in equipment.Mods) {
				if (mod != null)
					modTable.AddValue(LuaWrappers.InventoryItem(mod));
			}

			return modTable;
		}

		public static LuaValue GetAttackStats(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaEquipment", "GetAttackStats", true, args, typeof(Equipment)))
				return LuaNil.Nil;

			Equipment equipment = (args[0].Value as Equipment);
			return LuaWrappers.Stats(equipment.GetAttackStats());
		}
	}
}
