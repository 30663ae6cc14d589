using System.Collections.Generic;
using System.IO;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// Defines the data, extra components, and methods of a loot spawn
    /// </summary>
    public class LootSpawn : TileContents
    {
        public LootSpawnData saveData;

        private List<InventoryItem> _inventory;
        private LootPanel _lootPanel;

        public override TileContentData SaveData
        {
            get { return saveData; }
            set { saveData = (LootSpawnData)value; }
        }

        public LootPanel LootPanel { get { return _lootPanel; } }

        public int NumItems { get { return saveData.Items != null ? saveData.Items.Count : 0; } }

        public List<InventoryItem> Items { get { return saveData.Items; } }

        public bool AutoGenerateLoot { get { return saveData.AutoGenerateLoot; } }

        public bool IsCleared { get { return saveData.IsCleared; } }

        public override void Initialize()
        {
            ContentId = "LootSpawn";
            if (saveData == null)
                saveData = new LootSpawnData();

            if (saveData.Items == null)
            {
                saveData.Items = new List<InventoryItem>();

                // convert template lists to items
                if (saveData.LootIds != null)
                {
                    foreach (var lootId in saveData.LootIds)
                        saveData.Items.Add(InventoryItem.CreateItem(lootId));
                    saveData.LootIds = null;
                }
            }
            else
            {
                // if we loaded this from a saved game, the items might not have their icons assigned, so make sure they all get images
                foreach (var item in saveData.Items)
                    item.UpdateIcon();
            }
            base.Initialize();
        }

        /// <summary>
        /// Takes an item out of the spawn
        /// </summary>
        public InventoryItem TakeItem(InventoryItem item)
        {
            saveData.Items.Remove(item);
            if (saveData.Items.Count == 0)
                saveData.IsCleared = true;

            var ti = GetComponent<TileIcon>();
            if (ti != null)
                ti.UpdateMapIcon();

            // run any triggers
            var scripts = item.GetProperty<ScriptsProperty>();
            if (scripts != null && !string.IsNullOrEmpty(scripts.OnPickupScript))
                Lua.Run(scripts.OnPickupScript);

            return item;
        }

        /// <summary>
        /// Chooses loot from a list of possibilities according to the drop chances of an enemy (i.e. because this loot will be dropped by an enemy)
        /// </summary>
        public void RollEnemyLoot(string[] enemyTemplates, int level, int lootBonus = 0)
        {
            // find the appropriate tables
            var lootGenerator = new LootGenerator();
            var lootParams = new LootParameters {Level = level, NumDropsRollBonus = lootBonus};
            saveData.Items = new List<InventoryItem>();

            foreach (var enemyTemplate in enemyTemplates)
            {
                var enemyName = Path.GetFileNameWithoutExtension(enemyTemplate);

                // if the full template name has a loot table, use it
                if (lootGenerator.LootTableExistsForName(enemyName))
                    lootParams.EnemyName = enemyName;

                // otherwise, try to get a partial name
                else
                {
                    var enemySpaceIndex = enemyName.IndexOf(' ');
                    lootParams.EnemyName = enemySpaceIndex != -1 ? enemyName.Substring(0, enemySpaceIndex) : enemyName;
                }

                // roll and add possible loot
                var loot = lootGenerator.EnemyDrop(lootParams);
                if (loot != null)
                    saveData.Items.AddRange(loot);
            }
        }

        /// <summary>
        /// Chooses loot from a list of possibilities according to the drop chances of this container
        /// </summary>
        public void RollLoot(int level, int lootBonus = 0)
        {
            var lootGenerator = new LootGenerator();
            var lootParams = new LootParameters {Level = level, NumDropsRollBonus = lootBonus};

            // this will sometimes generate empty crates if we had a shortage, so make sure we always get *something*
            for (var i = 0; (saveData.Items == null || saveData.Items.Count == 0) && i < 100; i++)
                saveData.Items = lootGenerator.LootSpawn(GameManager.Instance.CurrentShip.ShipParameters, lootParams);

            saveData.AutoGenerateLoot = false;
        }

        public void RollLootWithParameters(IEnumerable<LootSpawnParameters> parameters)
        {
            saveData.Items = new List<InventoryItem>();
            var shipLevel = GameManager.Instance.CurrentShipLevel;
            foreach (var param in parameters)
            {
                var lootLevel = param.Level > 0 ? param.Level : shipLevel;
                if (param.RollEquipment)
                {
                    var item = DialogueHelpers.RollMod(lootLevel, param.EquipmentType, param.ModType, param.MinEquipmentModifiers, param.MinEquipmentLevel);
                    if (item != null)
                        saveData.Items.Add(item);
                }
                else
                {
                    var item = DialogueHelpers.RollItem(param.LootTableOrItem, lootLevel);
                    if (item != null)
                        saveData.Items.Add(item);
                }
            }

            saveData.AutoGenerateLoot = false;
        }

        public LootPanel ShowLootPanel(System.Action<InventoryItem> onItemTaken, System.Action onComplete, bool skipAnimation = false)
        {
            if (_lootPanel == null)
            {
                // show the panel
                var lootPanelPrefab = Resources.Load<GameObject>("UI/LootPanel");
                _lootPanel = Instantiate(lootPanelPrefab).GetComponent<LootPanel>();
                _lootPanel.transform.SetParent(UIManager.Instance.RoomCanvas.transform, false);
                _lootPanel.SelectItems(saveData.Items, onItemTaken, onComplete);
            }

            Events.Tutorial("07_Loot");

            return _lootPanel;
        }

        public void HideLootPanel()
        {
            if (_lootPanel != null)
            {
                Destroy(_lootPanel.gameObject);
                _lootPanel = null;
            }
        }
    }
}
