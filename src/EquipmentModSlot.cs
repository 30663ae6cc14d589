/*
 * A drag-and-drop slot for one equipment mod, owned by an EquipmentElement. It decides which
 * dragged items it takes and what happens to the item it already holds. CanAcceptItem runs a chain
 * of checks: it must be an equipment item, core or extension must match the slot, extensions must
 * fit the owner's core mod, and the type must fit AllowedType or its parent. It then picks swap,
 * reject or accept when the slot is occupied. AcceptDrop sends a displaced item back to the shared
 * inventory unless it is being swapped, and then lets the base class finish the drop. AllowedType
 * is set by the owning element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Derelicts
{
    public class EquipmentModSlot : DragAndDropSlot
    {
        public DatabaseEntryRef<EquipmentType> AllowedType { get; set; }
        public bool IsCoreSlot { get { return _isCoreSlot; } }
        /// <summary>
        /// Returns null when the owner is not an EquipmentElement.
        /// </summary>
        public EquipmentElement Element { get { return _owner as EquipmentElement; } }

        private bool _isCoreSlot;

        public void Initialize(EquipmentElement owner, bool isCore)
        {
            base.Initialize(owner);
            _isCoreSlot = isCore;
        }

        public override void AcceptDrop(IDragAndDropObject obj, bool swap)
        {
            Debug.Log("accept: " + obj);
            // _item is still the item held before the drop, since base.AcceptDrop has not run yet.
            var inventoryitem = _item as InventoryItem;
            if (inventoryitem != null)
            {
                if (_isCoreSlot)
                {
                    (_owner as EquipmentElement).CheckExtensionMods();
                }

                // In a swap the old item is not added to the inventory here.
                if (!swap)
                {
                    GameManager.State.Inventory.AddItem(inventoryitem);
                }
            }

            base.AcceptDrop(obj, swap);
            AudioManager.PlayUISound("Mod Equipped");
            // pressing enter will activate the reject!?
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public override DragAndDropAccept CanAcceptItem(IDragAndDropObject item)
        {
            var mod = item as InventoryItem;

            // Anything that is not equipment is ignored rather than rejected.
            if (mod == null || !mod.IsEquipment)
            {
                return DragAndDropAccept.Ignore;
            }

            // Core items fit only the core slot and extension mods fit only extension slots.
            if (mod.IsCore != _isCoreSlot)
            {
                return DragAndDropAccept.Reject;
            }

            // Extensions are checked against the owner's current core mod in Mods[0], so the owner
            // must have Equipment set.
            if (!mod.IsCore && !mod.IsCompatibleWith((_owner as EquipmentElement).Equipment.Mods[0]))
            {
                return DragAndDropAccept.Reject;
            }

            if (AllowedType != null)
            {
                // nothing is allowed
                var noneType = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_None"));
                if (AllowedType.Equals(noneType))
                {
                    return DragAndDropAccept.Reject;
                }

                // The type passes if it is compatible with AllowedType or equals AllowedType's
                // direct parent type; for example, an item of the parent type fits a slot that
                // allows a subtype, and only one level of parent is checked.
                bool typeAllowed = false;
                if (mod.EquipmentType.Entry.IsCompatibleWith(AllowedType))
                    typeAllowed = true;

                if (AllowedType.Entry.ParentType != null)
                {
                    if (mod.EquipmentType.Equals(AllowedType.Entry.ParentType))
                        typeAllowed = true;
                }

                if (!typeAllowed)
                {
                    return DragAndDropAccept.Reject;
                }
            }

            // For an occupied slot the answer depends on the drag source. From another mod slot
            // with no AllowedType it always swaps. From a mod slot with a type, it swaps only when
            // the held item can legally go back into that source, and otherwise it rejects. From
            // any other source it falls through to Accept.
            if (_item != null)
            {
                var source = DragAndDropHandler.Instance.Source as EquipmentModSlot;
                if (source != null)
                {
                    if (source.AllowedType == null)
                    {
                        // inventory sources, always swap
                        return DragAndDropAccept.Swap;
                    } else
                    {
                        // we're being swapped, check that this item can go in the slot
                        var item_ = (InventoryItem)_item; // to get around DatabaseEntryRef == operator!
                        if (item_.EquipmentType.Equals(source.AllowedType) ||
                            (source.AllowedType.Entry.ParentType != null && item_.EquipmentType.Equals(source.AllowedType.Entry.ParentType)))
                        {
                            return DragAndDropAccept.Swap;
                        }
                        return DragAndDropAccept.Reject;
                    }
                }
            }

            return DragAndDropAccept.Accept;
        }

        /// <summary>
        /// Any row above 3 is handled like row 3; shield and tool types match by their own id or by
        /// their direct parent id only.
        /// </summary>
        bool IsTypeOkForPanelRow(InventoryItem mod, int row)
        {
            // row 0 and 1 is for weapons
            // row 2 is shield or nothing
            // row 3 is tool or nothing
            if (row < 2)
            {
                return mod.EquipmentType.Entry.IsWeaponType;
            }
            else
            {
                var parent = mod.EquipmentType.Entry.ParentType;
                if (row == 2)
                {
                    if (mod.EquipmentType.Entry.DatabaseID == ID.GetID("Equipment_Shield"))
                        return true;
                    if (parent != null)
                    {
                        return parent.Entry.DatabaseID == ID.GetID("Equipment_Shield");
                    }
                    return false;
                }
                else
                {
                    if (mod.EquipmentType.Entry.DatabaseID == ID.GetID("Equipment_Tool"))
                        return true;
                    if (parent != null)
                    {
                        return parent.Entry.DatabaseID == ID.GetID("Equipment_Tool");
                    }
                    return false;
                }
            }
        }
    }
}
