/*
 * Holds items in a fixed-length array of slots where null means empty, so an item keeps its index
 * until that slot is written. AddItem fills the lowest empty slot and raises both the change and
 * add events, while SetItem writes any slot, null included, and raises only the change event. Name
 * lookups and counts compare against each item's Name, and Resize grows or cuts the slot array.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class ItemInventory
    {
        private const int InitialSize = 100;

        private InventoryItem[] _items;

        public ItemInventory()
        {
            _items = new InventoryItem[InitialSize];
        }

        /// <summary>
        /// new ItemInventory() with no argument binds to the parameterless constructor; this one
        /// runs only when a size is passed.
        /// </summary>
        public ItemInventory(int size = InitialSize)
        {
            _items = new InventoryItem[size];
        }

        public InventoryItem[] Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public int Length
        {
            get { return _items != null ? _items.Length : 0; }
        }

        public event Action<int, InventoryItem> OnItemChanged;

        public event Action<int, InventoryItem> OnItemAdded;

        public InventoryItem GetItem(int index)
        {
            // An out-of-range index gives null instead of throwing, the same result as an empty
            // slot.
            if (index < 0 || index >= _items.Length)
            {
                return null;
            }

            return _items[index];
        }

        public int FindIndex(string itemName) =>
            Array.FindIndex(_items, item => item != null && item.Name == itemName);

        public void SetItem(int index, InventoryItem item)
        {
            _items[index] = item;
            OnItemChanged.SafeInvoke(index, item);
        }

        /// <summary>
        /// The index of the filled slot is returned, or -1 when every slot is taken, in which case
        /// no event is raised.
        /// </summary>
        public int AddItem(InventoryItem item)
        {
            for (int index = 0; index < _items.Length; index++)
            {
                if (_items[index] == null)
                {
                    _items[index] = item;
                    Debug.Log("additem: " + index + " " + _items[index]);
                    OnItemChanged.SafeInvoke(index, item);
                    OnItemAdded.SafeInvoke(index, item);
                    return index;
                }
            }

            return -1;
        }

        public InventoryItem[] GetAllItems() => _items.Where(item => item != null).ToArray();

        // Returns count of all items or of a specific item by Name. Returns 0 if specified item isn't found.
        public int GetItemCount(string name)
        {
            // A null name counts every occupied slot.
            if (name == null)
                return _items.Count(item => item != null);
            return _items.Count(item => item != null && item.Name == name);
        }

        public event Action<int> OnInventoryResized;

        public void Resize(int numItems)
        {
            if (_items == null)
            {
                _items = new InventoryItem[InitialSize];
                OnInventoryResized.SafeInvoke(numItems);
                return;
            }
            if (numItems != _items.Length)
            {
                // Array.Resize keeps the existing items in the first numItems slots and drops
                // those beyond when shrinking.
                Array.Resize(ref _items, numItems);
                OnInventoryResized.SafeInvoke(numItems);
            }
        }

        public int GetEnergyReserve()
        {
            if (_items == null)
                return 0;
            // Each small cell counts 10 and each medium cell 30, so two small cells and one medium
            // cell give 50.
            var cells10 = _items.Count(item => item != null && item.Name == "Small Energy Cell") * 10;
            var cells30 = _items.Count(item => item != null && item.Name == "Medium Energy Cell") * 30;
            return cells10 + cells30;
        }
    }
}
