/*
 * Holds four EquipmentElement rows and maps a CharacterInventory's four equipment entries onto
 * them. Initialization runs lazily on the first OnEnable or SetInventory call, whichever comes
 * first. Every time it is enabled, a coroutine waits two frames and then sets right-hand
 * navigation by hand on four slots. Slots are addressed by flat ids with four ids per row.
 */
using UnityEngine;
using System.Collections;

namespace Derelicts
{
    public class EquipmentPanel : MonoBehaviour
    {
        public EquipmentElement[] elements;

        bool _isInitialized;

        private void OnEnable()
        {
            if (!_isInitialized)
            {
                Initialize();
            }
            StartCoroutine(DelayedLayout());
        }

        IEnumerator DelayedLayout()
        {
            // Two frames are skipped so that layout has placed the slots before
            // FindSelectableOnRight searches by position.
            yield return null;
            yield return null;
            // weird hack to set navigation to right, using different UI navigation automatically sets highest slot as selectable
            var slot = elements[1].modSlots[0];
            // navigation is a struct, so it must be copied, edited and assigned back for the
            // change to apply.
            var nav = slot.navigation;
            nav.selectOnRight = slot.FindSelectableOnRight();
            slot.navigation = nav;

            slot = elements[1].modSlots[2];
            nav = slot.navigation;
            nav.selectOnRight = slot.FindSelectableOnRight();
            slot.navigation = nav;

            slot = elements[3].modSlots[0];
            nav = slot.navigation;
            nav.selectOnRight = slot.FindSelectableOnRight();
            slot.navigation = nav;

            slot = elements[3].modSlots[2];
            nav = slot.navigation;
            nav.selectOnRight = slot.FindSelectableOnRight();
            slot.navigation = nav;
        }

        void Initialize()
        {
            // The count is fixed at four, so elements must have at least four entries.
            for (int i = 0; i < 4; ++i)
            {
                elements[i].Initialize();
            }
            _isInitialized = true;
        }

        public void SetInventory(CharacterInventory inventory)
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            var noneType = new DatabaseEntryRef<EquipmentType>(ID.GetID("Equipment_None"));
            for (int i = 0; i < 4; ++i)
            {
                // If there is equipment and no type, it is shown unrestricted. If there is no
                // equipment or the none type, it is shown dimmed with the none type. Otherwise the
                // equipment is shown with its allowed type.
                if (inventory.Equipment[i] != null && inventory.AllowedEquipmentTypes[i] == null)
                {
                    elements[i].SetEquipment(inventory.Equipment[i], null);
                } else if (inventory.Equipment[i] == null || inventory.AllowedEquipmentTypes[i].Equals(noneType))
                {
                    elements[i].SetEquipment(null, noneType);
                }
                else
                {
                    DatabaseEntryRef<EquipmentType> type = null;
                    if (inventory.AllowedEquipmentTypes != null)
                        type = inventory.AllowedEquipmentTypes[i];
                    elements[i].SetEquipment(inventory.Equipment[i], type);
                }
            }
        }

        public DragAndDropSlot GetSlot(int slotId)
        {
            // For example, slotId 6 gives row 1 and slot index 6 - 4 = 2.
            int row = slotId / 4;
            return elements[row].modSlots[slotId - row*4];
        }

        public void SelectSlot(int slotId)
        {
            int row = slotId / 4;
            var obj = elements[row].modSlots[slotId - row * 4];
            obj.Select();
            // The slot's OnSelect handler is also called directly, with no event data.
            obj.OnSelect(null);
        }
    }
}
