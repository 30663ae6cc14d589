/*
 * Receives notices from its DragAndDropSlot instances when an item changes or is activated, or the
 * slot is right-clicked.
 */
namespace Derelicts
{
    public interface IDragAndDropSlotOwner
    {
        void DragAndDropSlotChanged(DragAndDropSlot slot, IDragAndDropObject item);
        void DragAndDropItemActivated(DragAndDropSlot slot, IDragAndDropObject item);
        void DragAndDropSlotRightClicked(DragAndDropSlot slot);
    }
}
