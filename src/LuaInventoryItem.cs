/*
 * Wraps an InventoryItem as Lua userdata holding its name, its wrapped equipment, its equipment
 * type id as a string and its stat values, along with a GetCards method that builds cards from the
 * item.
 */
using Language.Lua;

namespace Derelicts {
	public static class LuaInventoryItem {
		public static LuaUserdata Create(InventoryItem item) {
			LuaTable metatable = new LuaTable();
			metatable.SetNameValue("Name",           new LuaString(item.Name));
			metatable.SetNameValue("Equipment",      LuaWrappers.Equipment(item.Equipment));
			metatable.SetNameValue("EquipmentType",  new LuaString(item.EquipmentType.Entry.DatabaseID.ToString()));
			
			LuaTable itemValues = new LuaTable();
			StatsProperty statProp = item.GetProperty<StatsProperty>(false);
			// An item without a stats property or values gets an empty ItemValues table.
			if (statProp != null && statProp.ItemValues != null) {
				foreach (float value in item.GetProperty<StatsProperty>(false).ItemValues) {
					itemValues.AddValue(new LuaNumber(value));
				}
			}
			metatable.SetNameValue("ItemValues", itemValues);
			
			metatable.Register("GetCards", LuaInventoryItem.GetCards);

			metatable.SetNameValue("__index", metatable);

			return new LuaUserdata(item, metatable);
		}

		public static LuaValue GetCards(LuaValue[] args) {
			if (!LuaWrappers.CheckArguments("LuaInventoryItem", "GetCards", true, args, typeof(InventoryItem)))
				return LuaNil.Nil;

			InventoryItem item = (args[0].Value as InventoryItem);
			bool shuffle = false;
			// An optional second argument turns on shuffling; when it is left out, shuffle is
			// false.
			if (args.Length > 1) {
				shuffle = args[1].GetBooleanValue();
			}

			LuaTable cardTable = new LuaTable();
			CardsProperty cardProp = item.GetProperty<CardsProperty>(false);
			// An item without a cards property gives an empty table; otherwise the equipment's
			// card replacements are passed to CreateCards.
			if (cardProp != null) {
				var replacements = item.Equipment.GetCardReplacements();
				var cards = item.CreateCards(replacements, shuffle);
				foreach (Card card in cards) {
					cardTable.AddValue(LuaWrappers.Card(card));
				}
			}

			return cardTable;
		}
	}
}
