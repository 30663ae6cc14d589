/*
 * Rolls loot from CSV tables. Enemy drops read the enemy's row in the UnitDrops table, while ship
 * loot first rolls a drop type from the ship's table. In both cases WeightedChoice picks how many
 * drops to make, and each drop goes through GetDropFromTable. That method rolls a DropType with
 * RollDropType and turns it into a random plain item, generated equipment, a nested table rolled
 * again, or a database item found by ID or by name. The methods that read UnitDrops load the
 * database first if no instance exists.
 */
namespace Derelicts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class LootGenerator
    {
        /// <summary>
        /// The Conditional attribute removes calls to this method from builds where UNITY_EDITOR is
        /// not defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        static void Log(string text)
        {
            Debug.Log(text);
        }

        /// <summary>
        /// Splits input strings into an array, adds level * change to base chance, and returns the next chosen
        /// number from the list.  (Such as, for drop number.)
        /// </summary>
        public static int WeightedChoice(string baseChances, string increasePerLevel, int level, int bonus = 0)
        {
            // Both lists are comma separated and matched by index. Example: bases "50,30,20",
            // increases "-2,1,1" and level 5 give chances 40, 35 and 25 with running totals 40, 75
            // and 100; a roll of 60 returns 1, and the same roll with bonus 20 becomes 80 and
            // returns 2.
            string[] bases = baseChances.Split(',');
            string[] increases = increasePerLevel.Split(',');

            float total = 0;
            float rand = UnityEngine.Random.Range(0f, 99.999f);
            // The bonus shifts the roll toward later entries and is capped so the roll stays below
            // the 100 that a full list sums to.
            rand = Mathf.Min(rand + bonus, 99.999f);

            for (int i = 0; i < bases.Length; ++i)
            {
                float chance, increase;
                // Invariant culture parses "12.5" the same way in every locale; an entry that
                // fails to parse is skipped and adds nothing to the total.
                if (float.TryParse(bases[i], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out chance) && float.TryParse(increases[i], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out increase))
                {
                    chance += level * increase;
                    total += chance;

                    if (rand < total)
                    {
                        return i;                        
                    }
                }
            }

            // Reached when the roll is not below the final running total; index 0 is then used as
            // a fallback.
            Debug.LogError("Chances don't sum up to 100? " + baseChances + "; " + increasePerLevel);
            return 0;
        }

        public bool LootTableExistsForName(string enemyName)
        {
            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }

            var unitDropsTable = CSVReader.GetTable("UnitDrops");
            var dict = unitDropsTable.Find(l => l["UnitName"] == enemyName);
            return dict != null;
        }

        public List<InventoryItem> EnemyDrop(LootParameters loot)
        {
            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }

            var unitDropsTable = CSVReader.GetTable("UnitDrops");

            // Find yields null when no row matches the enemy name, and the check below then
            // returns null rather than an empty list.
            var dict = unitDropsTable.Find(l => l["UnitName"] == loot.EnemyName);

            if (dict == null)
                return null;

            int numDrops = WeightedChoice(dict["NumDropChances"], dict["NumDropIncrease"], loot.Level, loot.NumDropsRollBonus);
            List<InventoryItem> ret = new List<InventoryItem>();
            // Drops that resolve to null are left out, so the list can be shorter than numDrops,
            // or empty.
            for (int i = 0; i < numDrops; ++i)
            {
                var item = GetDropFromTable(loot, dict["DropTypeTable"]);
                if (item != null)
                    ret.Add(item);
            }

            return ret;
        }

        public List<InventoryItem> LootSpawn(ShipParameters ship, LootParameters loot)
        {
            var items = new List<InventoryItem>();

            // Ships without a table of their own use GenericShipLoot.
            string lootTable = string.IsNullOrEmpty(ship.LootTable) ? "GenericShipLoot" : ship.LootTable;
            var dropTable = RollDropType(loot, lootTable);

            // The rolled DropType picks the row whose count chances are used, and below it also
            // serves as the table that each drop is rolled from.
            var shipRow = CSVReader.GetTable(lootTable).Find(l => l["DropType"] == dropTable);

            int numDrops = WeightedChoice(shipRow["NumDropChances"], shipRow["NumDropIncrease"], loot.Level, loot.NumDropsRollBonus);

            for (int i = 0; i < numDrops; ++i)
            {
                var item = GetDropFromTable(loot, dropTable);
                if (item != null)
                    items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Walks the rows, adding Chance plus ChangePerLevel times level, until the total passes a
        /// roll between 0 and 100; the last row examined wins. Example: chances 60 and 40 with a
        /// roll of 70 give totals 60 then 100, so row 1 is chosen. If the totals never pass the
        /// roll, the last row is returned.
        /// </summary>
        private string RollDropType(LootParameters loot, string table)
        {
            var lootTable = CSVReader.GetTable(table);
            float spinner = UnityEngine.Random.Range(0f, 100f);
            float total = 0;
            int lootIndex = 0;
            for (int i = 0; i < lootTable.Count && total <= spinner; ++i)
            {
                float chance = lootTable.GetFloat(i, "Chance");
                chance += lootTable.GetFloat(i, "ChangePerLevel") * loot.Level;
                total += chance;
                lootIndex = i;
            }

            return lootTable[lootIndex]["DropType"];
        }

        /// <summary>
        /// Checks run in this order: the two keywords, a table with that name (rolled again
        /// recursively), a database entry with that ID, then the first item whose Name matches,
        /// which is cloned. Null comes back when nothing matches.
        /// </summary>
        public InventoryItem GetDropFromTable(LootParameters loot, string table)
        {
            InventoryItem item = null;
            string type = RollDropType(loot, table);
            if (type == "AnyItem")
            {
                item = AnyItem(loot);
            }
            else if (type == "AnyEquipment")
            {
                item = AnyEquipment(loot);
            }
            else if (CSVReader.GetTable(type) != null)
            {
                item = GetDropFromTable(loot, type);
            }
            else if (Database.Instance.GetEntry<InventoryItem>(type) != null)
            {
                item = InventoryItem.CreateItem(type);
            }
            else
            {
                var entries = Database.Instance.GetEntries<InventoryItem>().Where(i => i.Name == type);
                if (entries.Any())
                {
                    item = entries.First().Clone();
                }
            }

            return item;
        }

        private static Func<InventoryItem, bool> acq;

        public InventoryItem AnyItem(LootParameters loot)
        {
            // Picks uniformly among items that are not equipment and are not flagged as excluded
            // from loot. Unity's integer Random.Range excludes its upper bound, so Length itself
            // is never picked.
            var items = Database.Instance.GetEntries<InventoryItem>().Where(i => i.GetProperty<EquipmentTypeProperty>(false) == null && !i.IsNotLootDrop);
            var array = items.ToArray();
            var choice = array[UnityEngine.Random.Range(0, array.Length)];
            return choice.Clone();
        }

        public InventoryItem AnyEquipment(LootParameters loot)
        {
            EquipmentGenerator generator = new EquipmentGenerator(loot);
            return generator.Generate();
        }
    }
}
