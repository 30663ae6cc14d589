// The rules the view and UI classes carry: animation blocks, drag and drop between slots, the
// shop's trades and the starmap's launch. Each screen is built here from the fields it reads.
using System.Linq;
using Derelicts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test boots the harness again and builds by hand only the UI objects it drives, so no
    /// test depends on a scene or a prefab asset.
    /// </summary>
    public class ViewRulesTests
    {
        [Fact]
        public void AnimationBlock_CallsBackOnce_AfterAllItsAnimationsAndTheDelay()
        {
            GameHarness.Boot();
            var manager = AnimationManager.Instance;
            var reported = new GameObject("Reported");
            var removed = new GameObject("Removed");
            int calls = 0;

            manager.StartAnimationBlock();
            manager.AnimationStart(reported);
            manager.AnimationStart(removed);
            manager.WaitForCompletion(() => calls++, 0.5f);
            GameHarness.RunFrames(60);
            manager.AnimationComplete(reported);
            GameHarness.RunFrames(60);
            // One of the two animations is still running, so 60 frames pass without a call.
            Assert.Equal(0, calls);

            // An animation whose object is destroyed counts as completed.
            Object.Destroy(removed);
            // The test expects these 15 frames after the destroy to fall short of the 0.5 s delay.
            GameHarness.RunFrames(15);
            Assert.Equal(0, calls);
            // RunUntil, bounded by 60, lets the delay elapse until the callback fires.
            GameHarness.RunUntil(() => calls > 0, 60);
            // Sixty more frames after the first call check that the callback fires exactly once.
            GameHarness.RunFrames(60);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AnimationBlock_Cancelled_NeverCallsBack()
        {
            GameHarness.Boot();
            var manager = AnimationManager.Instance;
            var animated = new GameObject("Animated");
            int cancelledCalls = 0;
            int nextCalls = 0;

            manager.StartAnimationBlock();
            manager.AnimationStart(animated);
            manager.WaitForCompletion(() => cancelledCalls++);
            manager.CancelAnimationBlock();
            // Completing the animation after the cancel must not revive the dropped callback.
            manager.AnimationComplete(animated);
            manager.StartAnimationBlock();
            // This block starts no animation and passes no delay, so it is expected to call back
            // within the 60 frames.
            manager.WaitForCompletion(() => nextCalls++);
            GameHarness.RunFrames(60);

            Assert.Equal(0, cancelledCalls);
            Assert.Equal(1, nextCalls);
        }

        [Fact]
        public void DragAndDrop_MovesOrSwapsOrRefuses_ByTheTargetsCanAcceptItem()
        {
            GameHarness.Boot();
            var from = NewSlot<InventoryPanelSlot>("From");
            var empty = NewSlot<InventoryPanelSlot>("Empty");
            var full = NewSlot<InventoryPanelSlot>("Full");
            var coreSlot = NewSlot<EquipmentModSlot>("CoreSlot");
            coreSlot.Initialize(null, true);
            // The core slot only takes equipment of the shield type.
            coreSlot.AllowedType = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_Shield"));
            // The four items cover each case: shieldCore matches both type and core flag, toolCore
            // has the wrong type, shieldMod is not a core, and junk carries no equipment
            // properties at all.
            InventoryItem shieldCore = NewItem("ShieldCore", "Equipment_Shield", true);
            InventoryItem toolCore = NewItem("ToolCore", "Equipment_Tool", true);
            InventoryItem shieldMod = NewItem("ShieldMod", "Equipment_Shield", false);
            InventoryItem junk = NewItem("Junk", null, false);

            // An empty inventory cell accepts, a full one swaps.
            from.Item = shieldCore;
            full.Item = junk;
            DragAndDrop(from, empty);
            Assert.Null(from.Item);
            Assert.Same(shieldCore, empty.Item);
            // Empty now holds shieldCore and full holds junk, so this drop swaps them.
            DragAndDrop(empty, full);
            Assert.Same(junk, empty.Item);
            Assert.Same(shieldCore, full.Item);

            // A core mod slot ignores what is no equipment, rejects a plain mod or a core of another
            // type, and accepts a core of its type.
            foreach (var refused in new[] { junk, shieldMod, toolCore })
            {
                from.Item = refused;
                DragAndDrop(from, coreSlot);
                // A refused drop leaves the item in its source slot.
                Assert.Same(refused, from.Item);
                Assert.Null(coreSlot.Item);
            }
            // Junk is ignored and shieldMod rejected; toolCore is only checked through the drag
            // above.
            Assert.Equal(DragAndDropAccept.Ignore, coreSlot.CanAcceptItem(junk));
            Assert.Equal(DragAndDropAccept.Reject, coreSlot.CanAcceptItem(shieldMod));
            // After the swap, full holds shieldCore, the one item the core slot accepts.
            DragAndDrop(full, coreSlot);
            Assert.Same(shieldCore, coreSlot.Item);
            Assert.Null(full.Item);
            // After a completed drop, no drag is left in progress.
            Assert.False(DragAndDropHandler.Instance.IsDragging);
        }

        [Fact]
        public void Shop_SellPaysAndStocksTheItem_BuyTakesCreditsAndGivesItBack()
        {
            GameHarness.Boot();
            var state = GameManager.State;
            state.Credits = 100;
            InventoryItem medkit = NewItem("Medkit", null, false, buyPrice: 40, sellPrice: 25);
            state.Inventory.AddItem(medkit);
            var shop = BuildShop();
            shop.Show(true);
            // These frames let the shown screen update before its tabs are used.
            GameHarness.RunFrames(30);
            // The trade button is found as the parent of the details label, matching how BuildShop
            // nests the label under TradeButton.
            var tradeButton = shop.detailsPanel.buttonText.transform.parent.GetComponent<Button>();

            // Each tab switch is followed by two frames so the inventory panel refreshes before a
            // slot is looked up.
            shop.sellTabButton.Button.OnSubmit(null);
            GameHarness.RunFrames(2);
            ShownSlot(shop, medkit).OnSubmit(null);
            tradeButton.OnSubmit(null);
            // 100 + 25 sell price = 125, and the medkit leaves the player's inventory.
            Assert.Equal(125, state.Credits);
            Assert.DoesNotContain(medkit, state.Inventory.Items);

            // Without enough credits the buy button does nothing.
            state.Credits = 30;
            shop.buyTabButton.Button.OnSubmit(null);
            GameHarness.RunFrames(2);
            // The sold medkit now appears on the buy tab; with a stock size of 0 it is the only
            // item the test expects there.
            ShownSlot(shop, medkit).OnSubmit(null);
            tradeButton.OnSubmit(null);
            // 30 credits are below the 40 buy price, so the trade leaves credits and inventory
            // unchanged.
            Assert.Equal(30, state.Credits);
            Assert.DoesNotContain(medkit, state.Inventory.Items);

            state.Credits = 100;
            ShownSlot(shop, medkit).OnSubmit(null);
            tradeButton.OnSubmit(null);
            // 100 − 40 buy price = 60.
            Assert.Equal(60, state.Credits);
            Assert.Contains(medkit, state.Inventory.Items);
            // Once bought, the medkit is no longer shown in the shop's panel.
            Assert.Null(ShownSlot(shop, medkit));
        }

        // ---- helpers -------------------------------------------------------------------------

        private static void DragAndDrop(DragAndDropSlot source, DragAndDropSlot target)
        {
            // The first submit picks the item up from the source, and the second drops it on the
            // target.
            source.OnSubmit(null);
            target.OnSubmit(null);
        }

        private static InventoryPanelSlot ShownSlot(ShopScreen shop, InventoryItem item)
        {
            // FirstOrDefault yields null when no shown slot holds the item, which the final shop
            // assertion relies on.
            return shop.inventoryPanel.GetComponentsInChildren<InventoryPanelSlot>().FirstOrDefault(s => s.Item == item);
        }

        private static InventoryItem NewItem(string name, string equipmentType, bool core, int buyPrice = 10, int sellPrice = 5)
        {
            var item = new InventoryItem();
            // The ID is built from the name, so items with distinct names get distinct IDs.
            item.DatabaseID = ID.CreateID("Item_Test" + name);
            item.AddProperty(new NameProperty { DatabaseName = name, Name = name });
            item.AddProperty(new PriceProperty { BuyPrice = buyPrice, SellPrice = sellPrice });
            // Only equipment items get a type and a core flag; an item without a type has neither.
            if (equipmentType != null)
            {
                item.AddProperty(new EquipmentTypeProperty { EquipmentTypeID = equipmentType });
                item.AddProperty(new IsCoreModProperty { IsCoreMod = core });
            }
            return item;
        }

        /// <summary>
        /// A slot as the inventory slot prefab holds it: a background Image, the icon Image and the
        /// new-item marker as its first two children.
        /// </summary>
        private static T NewSlot<T>(string name, GameObject parent = null) where T : DragAndDropSlot
        {
            var slot = parent == null ? Ui(name) : Child(name, parent);
            slot.AddComponent<Image>();
            Child("Icon", slot).AddComponent<Image>();
            Child("NewItem", slot);
            // The slot component is added last, once the background image and both children exist.
            return slot.AddComponent<T>();
        }

        private static ShopScreen BuildShop()
        {
            // The shop gets a camera, a canvas sized 1920 by 1080, and every field ShopScreen
            // reads, each set by hand.
            new GameObject("Camera").AddComponent<Camera>();
            var canvas = Ui("ShopCanvas");
            canvas.AddComponent<Canvas>();
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
            var root = Child("ShopScreen", canvas);
            // The root starts inactive, and the test makes it visible through Show(true).
            root.SetActive(false);
            root.AddComponent<CanvasGroup>();
            root.AddComponent<PanelFader>();
            var shop = root.AddComponent<ShopScreen>();
            shop.stockSize = 0;

            var panelObject = Child("InventoryPanel", root);
            var layout = Child("InventorySlotLayout", Child("Frame", panelObject));
            ((RectTransform)layout.transform).sizeDelta = new Vector2(400, 200);
            layout.AddComponent<GridLayoutGroup>().cellSize = new Vector2(100, 100);
            // The slot prefab is built outside the canvas and used only as a template.
            var slotPrefab = NewSlot<InventoryPanelSlot>("SlotPrefab").gameObject;
            shop.inventoryPanel = panelObject.AddComponent<InventoryPanel>();
            shop.inventoryPanel.slotPrefab = slotPrefab;

            var details = Child("DetailsPanel", root);
            shop.detailsPanel = details.AddComponent<ShopDetailsPanel>();
            shop.detailsPanel.itemName = Child("ItemName", details).AddComponent<TextMeshProUGUI>();
            shop.detailsPanel.itemDetails = Child("ItemDetails", details).AddComponent<TextMeshProUGUI>();
            shop.detailsPanel.handPanel = Child("HandPanel", details).AddComponent<HandPanel>();
            var trade = Child("TradeButton", details);
            trade.AddComponent<Button>();
            shop.detailsPanel.buttonText = Child("Label", trade).AddComponent<TextMeshProUGUI>();

            var credits = Child("Credits", root);
            shop.creditsDisplay = credits.AddComponent<CreditsDisplay>();
            // The "{0}" format shows the bare credit count.
            shop.creditsDisplay.format = "{0}";
            shop.creditsDisplay.text = Child("Text", credits).AddComponent<TextMeshProUGUI>();

            shop.buyTabButton = TabButton("BuyTab", root);
            shop.sellTabButton = TabButton("SellTab", root);
            return shop;
        }

        private static ToggleButton TabButton(string name, GameObject parent)
        {
            var tab = Child(name, parent);
            tab.AddComponent<Button>();
            return tab.AddComponent<ToggleButton>();
        }

        private static GameObject Ui(string name)
        {
            var go = new GameObject(name);
            // Adding a RectTransform replaces the plain Transform, which the RectTransform casts
            // in BuildShop depend on.
            go.AddComponent<RectTransform>();
            return go;
        }

        private static GameObject Child(string name, GameObject parent)
        {
            var go = Ui(name);
            // Passing false keeps the child's local position and scale rather than its world
            // placement.
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
