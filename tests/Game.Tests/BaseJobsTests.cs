// The jobs of the station and around a run, each started from the program's start (GameHarness.Boot).
using System.Linq;
using Derelicts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BaseJobsTests
    {
        /// <summary>
        /// Boots, starts a new game through the main menu and crew creation, and waits at the station.
        /// </summary>
        private static BaseUIManager StartAtStation()
        {
            GameHarness.Boot();
            GameManager.Instance.OnNewGameButton();
            GameManager.Instance.crewCreationPanel.OnStartButton();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
            GameHarness.RunFrames(5);
            return BaseUIManager.Instance;
        }

        private static void Click(Component parent, string path)
        {
            var child = parent.transform.Find(path);
            Assert.True(child != null, "no " + path + " under " + parent.name);
            child.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// One click on a slot, after a pause long enough that it never counts as a double click.
        /// </summary>
        private static void ClickSlot(DragAndDropSlot slot)
        {
            GameHarness.RunFrames(20);
            slot.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        }

        private static DragAndDropSlot InventorySlotOf(InventoryPanel panel, string itemName)
        {
            int index = System.Array.FindIndex(panel.Inventory.Items, i => i != null && i.Name == itemName);
            Assert.True(index >= 0, itemName + " not in the inventory");
            return panel.GetSlot(100 + index - panel.PageStartIndex());
        }

        [Fact]
        public void InventoryAndEquipment_ModsMoveBetweenSlotsAndItemsAreUsed()
        {
            var ui = StartAtStation();
            Lua.Run("AddItem(\"Deflector Core\") AddItem(\"Haggler Module\") AddItem(\"Stim Pack\")");
            var soldier = GameManager.State.Characters[0];
            int shieldsBefore = soldier.MaxShields;

            Click(ui, "ScannerButton");
            Click(ui.scannerCanvasGroup, "InventoryButton");
            GameHarness.RunFrames(3);
            var crew = CrewUI.Instance;
            Assert.Equal(CrewUI.UIMode.Inventory, crew.Mode);
            var shieldRow = crew.equipmentPanel.elements[2];

            // Core mod into the shield's core slot: the shields grow by the mod's 15.
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Deflector Core"));
            ClickSlot(shieldRow.modSlots[0]);
            Assert.Equal("Deflector Core", soldier.Inventory.Equipment[2].Mods[0].Name);
            Assert.Equal(0, GameManager.State.Inventory.GetItemCount("Deflector Core"));
            Assert.Equal(shieldsBefore + 15, soldier.MaxShields);

            // A core mod is refused by an extension slot; the extension goes in beside the core.
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Haggler Module"));
            ClickSlot(shieldRow.modSlots[0]);
            Assert.Equal("Deflector Core", soldier.Inventory.Equipment[2].Mods[0].Name);
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Haggler Module"));
            ClickSlot(shieldRow.modSlots[1]);
            Assert.Equal(10f, soldier.Stats[StatType.PriceBonus]);

            // Taking the core out sends its extension back to the inventory too.
            ClickSlot(shieldRow.modSlots[0]);
            ClickSlot(crew.inventoryPanel.GetSlot(100 + 10));
            Assert.Null(soldier.Inventory.Equipment[2].Mods[0]);
            Assert.Null(soldier.Inventory.Equipment[2].Mods[1]);
            Assert.Equal(1, GameManager.State.Inventory.GetItemCount("Haggler Module"));
            Assert.Equal(shieldsBefore, soldier.MaxShields);

            // Double click uses the stim pack: its OnUse script gives 20 energy and it is gone.
            GameManager.State.UseEnergy(50);
            var stim = InventorySlotOf(crew.inventoryPanel, "Stim Pack");
            ClickSlot(stim);
            stim.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Equal(70, GameManager.State.Energy);
            Assert.Equal(0, GameManager.State.Inventory.GetItemCount("Stim Pack"));
        }
    }
}
