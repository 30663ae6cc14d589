/*
 * The station shop. In Buy mode the inventory panel shows the shop's stock, in Sell mode the crew's
 * inventory; clicking or selecting an item shows it in the ShopDetailsPanel, whose button buys or
 * sells it. Buying takes the item's AdjustedBuyPrice from the credits and moves the item into the
 * crew inventory, and is refused without enough credits or a free inventory cell. Selling pays the
 * AdjustedSellPrice, moves the item into the stock (so it can be bought back) and is refused for
 * quest items. The stock is rolled by the LootGenerator at the crew's level: on the first Show and
 * again once the game time has advanced by the configured restock time since the last roll. Like
 * the other base screens, Initialize runs before the screen is first deactivated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class ShopScreen : MonoBehaviour
    {
        public enum ShopMode
        {
            Buy,
            Sell
        }

        public InventoryPanel inventoryPanel;
        public ShopDetailsPanel detailsPanel;
        public CreditsDisplay creditsDisplay;
        public ToggleButton buyTabButton;
        public ToggleButton sellTabButton;
        public int stockSize = 12;

        private ItemInventory _stock;
        private int _restockTime;
        private InventoryItem _selectedItem;
        private Button _tradeButton;
        private bool _isInitialized;

        public ShopMode Mode { get; private set; } = ShopMode.Buy;

        #region Unity

        private void OnEnable()
        {
            Events.OnSlotClicked += OnSlotClicked;
            Events.OnSlotSelected += OnSlotSelected;
        }

        private void OnDisable()
        {
            Events.OnSlotClicked -= OnSlotClicked;
            Events.OnSlotSelected -= OnSlotSelected;
        }

        #endregion

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            detailsPanel.Initialize(this);

            // The details panel's button label sits on the button itself.
            _tradeButton = detailsPanel.buttonText.transform.parent.GetComponent<Button>();
            _tradeButton.onClick.AddListener(OnTradeButton);

            buyTabButton.Button.onClick.AddListener(() => SetMode(ShopMode.Buy));
            sellTabButton.Button.onClick.AddListener(() => SetMode(ShopMode.Sell));
        }

        public void Show(bool show)
        {
            if (show)
            {
                Initialize();
                if (_stock == null || GameManager.State.Time >= _restockTime + Mathf.Max(1, GameManager.Config.shopRestockTime))
                {
                    Restock();
                }

                GetComponent<PanelFader>().Show(true);
                creditsDisplay.SetCredits(GameManager.State.Credits);
                detailsPanel.Show();
                SetMode(ShopMode.Buy);
            }
            else
            {
                DragAndDropHandler.Instance.CancelDrag();
                GetComponent<PanelFader>().Show(false);
            }
        }

        public void OnCloseButton()
        {
            DragAndDropHandler.Instance.CancelDrag();
            GetComponent<PanelFader>().Show(false, () =>
            {
                gameObject.SetActive(false);
                BaseUIManager.Instance.ReturnToBase();
            });
        }

        private void SetMode(ShopMode mode)
        {
            DragAndDropHandler.Instance.CancelDrag();
            Mode = mode;
            buyTabButton.SetSelected(mode == ShopMode.Buy);
            sellTabButton.SetSelected(mode == ShopMode.Sell);

            inventoryPanel.SetInventory(CurrentInventory, 0);
            inventoryPanel.Show();
            SelectItem(null);
        }

        private ItemInventory CurrentInventory
        {
            get { return (Mode == ShopMode.Buy) ? _stock : GameManager.State.Inventory; }
        }

        private void Restock()
        {
            _restockTime = GameManager.State.Time;
            _stock = new ItemInventory(stockSize);

            var generator = new LootGenerator();
            var parameters = new LootParameters
            {
                Level = Mathf.Max(1, GameManager.State.GetMaxCharacterLevel())
            };

            // Two equipment mods for every other item.
            for (int i = 0; i < stockSize; i++)
            {
                InventoryItem item = (i % 3 == 2) ? generator.AnyItem(parameters) : generator.AnyEquipment(parameters);
                if (item != null)
                {
                    item.HasBeenInspected = true;
                    _stock.AddItem(item);
                }
            }
        }

        #region Selection

        private void OnSlotClicked(DragAndDropSlot slot, int clickCount)
        {
            OnSlotSelected(slot);
        }

        private void OnSlotSelected(DragAndDropSlot slot)
        {
            if (!IsShopSlot(slot) || slot.Item == null)
            {
                return;
            }
            SelectItem(slot.Item as InventoryItem);
        }

        private bool IsShopSlot(DragAndDropSlot slot)
        {
            for (Transform t = slot.transform; t != null; t = t.parent)
            {
                if (t == inventoryPanel.transform)
                {
                    return true;
                }
            }
            return false;
        }

        private void SelectItem(InventoryItem item)
        {
            _selectedItem = item;
            detailsPanel.SetItem(item);
            if (item != null && Mode == ShopMode.Sell && item.IsQuestItem)
            {
                _tradeButton.interactable = false;
            }
        }

        #endregion

        #region Trade

        private void OnTradeButton()
        {
            if (_selectedItem == null)
            {
                return;
            }

            // A drag still holding the item would put it back into its old slot.
            DragAndDropHandler.Instance.CancelDrag();

            bool traded = (Mode == ShopMode.Buy) ? Buy(_selectedItem) : Sell(_selectedItem);
            AudioManager.PlayUISound(traded ? "Confirm" : "Cancel");
            if (traded)
            {
                SelectItem(null);
            }
        }

        private bool Buy(InventoryItem item)
        {
            int index = Array.IndexOf(_stock.Items, item);
            if (index < 0)
            {
                return false;
            }

            var state = GameManager.State;
            int price = item.AdjustedBuyPrice;
            if (state.Credits < price)
            {
                return false;
            }
            if (state.Inventory.GetItemCount(null) >= state.Inventory.Length)
            {
                if (DerelictsDialogueUI.Instance != null)
                {
                    DerelictsDialogueUI.Instance.ShowAlert("Inventory full", 2f);
                }
                return false;
            }

            state.UseCredits(price, true);
            _stock.SetItem(index, null);
            item.HasBeenInspected = false;
            state.Inventory.AddItem(item);
            return true;
        }

        private bool Sell(InventoryItem item)
        {
            var state = GameManager.State;
            int index = Array.IndexOf(state.Inventory.Items, item);
            if (index < 0 || item.IsQuestItem)
            {
                return false;
            }

            int price = item.AdjustedSellPrice;
            state.Inventory.SetItem(index, null);
            state.UseCredits(-price, true);
            // A full stock grows by a cell, so the sold item can still be bought back.
            if (_stock.AddItem(item) < 0)
            {
                _stock.Resize(_stock.Length + 1);
                _stock.AddItem(item);
            }
            return true;
        }

        #endregion
    }
}
