/*
 * Extends a draggable object into an inventory item with an id, name, icon, description, buy and
 * sell prices and an inspected flag. OnPickup returns an IInventoryItem.
 */
using UnityEngine;

namespace Derelicts
{
    public interface IInventoryItem : IDragAndDropObject
    {
        int Id { get; set; }
        string Name { get; }
        Sprite InventoryIcon { get; }
        string Description { get; }
        int BuyPrice { get; set; }
        int SellPrice { get; set; }
        bool HasBeenInspected { get; set; }
        IInventoryItem OnPickup();
    }
}
