/*
 * Shows one piece of equipment as a row of mod slots. Slot 0 holds the core item and slots 1 and 2
 * hold extension mods. SetEquipment copies the equipment's Mods into the slots, hands the allowed
 * type to each slot it fills, and dims and disables the row when there is nothing that may be
 * modified. When a slot reports a drop, the change is written into Equipment. A new core sends
 * incompatible extensions back to the shared inventory, and the crew character and skills panels
 * are refreshed. Initialize must run first so that each slot knows its owner and which slot is the
 * core.
 */
using UnityEngine;
using TMPro;

namespace Derelicts
{
    public class EquipmentElement : MonoBehaviour, IDragAndDropSlotOwner
    {
        public EquipmentModSlot[] modSlots;
        public TextMeshProUGUI title;

        public Equipment Equipment { get; private set; }

        private int _index;
        private DatabaseEntryRef<EquipmentType> _allowedType;

        /// <summary>
        /// Binds every slot to this element as its owner; only index 0 is flagged as the core slot,
        /// which the slots use to match core items to it.
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i < modSlots.Length; ++i)
            {
                modSlots[i].Initialize(this, i == 0);
            }
        }

        public void SetEquipment(Equipment equipment, DatabaseEntryRef<EquipmentType> equipmentType)
        {
            _allowedType = equipmentType;
            // With no type the null-conditional leaves the title empty rather than throwing.
            title.text = equipmentType?.Entry.Name;

            CanvasGroup cg = GetComponent<CanvasGroup>();
            // A new reference is built on each call, so it is compared with Equals and never by
            // reference.
            var noneType = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_None"));
            // Dims only when there is no equipment and either no type or the none type; a null
            // equipment with a real type stays enabled at full alpha.
            if (equipment == null && (_allowedType == null || _allowedType.Equals(noneType)))
            {
                // don't allow modifying robot equipment
                cg.alpha = 0.5f;
                for (int i = 0; i < modSlots.Length; ++i)
                {
                    modSlots[i].enabled = false;
                }
            }
            else
            {
                cg.alpha = 1f;
                for (int i = 0; i < modSlots.Length; ++i)
                {
                    modSlots[i].enabled = true;
                }
            }

            // Only indices 0 to 2 are refreshed, so modSlots and Mods each need at least three
            // entries, and any slot past index 2 keeps its old item and type.
            Equipment = equipment;
            modSlots[0].SetItem(equipment != null ? equipment.Mods[0] : null);
            modSlots[0].AllowedType = _allowedType;
            modSlots[0].ResetHighlight();
            for (int i = 1; i <= 2; ++i)
            {
                modSlots[i].AllowedType = _allowedType;
                modSlots[i].SetItem(equipment != null ? equipment.Mods[i] : null);
                modSlots[i].ResetHighlight();
            }
        }

        /// <summary>
        /// Does nothing while Equipment is null. Each occupied extension slot is checked against
        /// the current core item; for example, with the core slot empty both extensions go back to
        /// the inventory and are cleared from Equipment and their slots.
        /// </summary>
        public void CheckExtensionMods()
        {
            if (Equipment != null)
            {
                var core = modSlots[0].Item as InventoryItem;
                for (int i = 1; i <= 2; ++i)
                {
                    if (modSlots[i].Item != null)
                    {
                        var item = modSlots[i].Item as InventoryItem;
                        if (item != null && item.IsEquipment)
                        {
                            if (core == null || !item.IsCompatibleWith(core))
                            {
                                Debug.Log("movetoinventory " + item.Name);
                                GameManager.State.Inventory.AddItem(item);
                                Equipment.SetMod(i, null);
                                modSlots[i].SetItem(null);
                            }
                        }
                    }
                }
            }
        }

        #region IDragAndDropSlotOwner Interface

        public void DragAndDropSlotChanged(DragAndDropSlot slot, IDragAndDropObject item)
        {
            Debug.Log(item);
            var mod = item as EquipmentMod;
            Debug.Log($"slot changed: {slot.SlotId} {((mod != null) ? mod.Name : string.Empty)}");
            // The slot's position in modSlots is used as the mod index, so the slot order must
            // match the order of Equipment.Mods.
            int id = System.Array.IndexOf(modSlots, slot);
            Equipment.SetMod(id, item as InventoryItem);
            slot.SetItem(item);

            // Only a core change can invalidate extensions, so only slot 0 triggers the check.
            if (id == 0)
            {
                // if core item for armor, check extension mods
                CheckExtensionMods();
            }

            CrewUI.Instance.CharacterPanel.UpdatePanel();
            CrewUI.Instance.SkillsPanel.UpdatePanel();
        }

        public void DragAndDropItemActivated(DragAndDropSlot slot, IDragAndDropObject item)
        {
            // do nothing
        }

        public void DragAndDropSlotRightClicked(DragAndDropSlot slot)
        {
        }

        #endregion
    }
}
