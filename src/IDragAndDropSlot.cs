/*
 * A numbered slot holding one draggable item, told when a drag is cancelled, accepted (optionally
 * as a swap) or finished.
 */
namespace Derelicts
{
    public interface IDragAndDropSlot
    {
        int SlotId { get; set; }
        IDragAndDropObject Item { get; set; }
        void DragCancelled(IDragAndDropObject obj);
        void AcceptDrop(IDragAndDropObject obj, bool swap);
        void DragFinished(IDragAndDropObject obj);
    }
}
