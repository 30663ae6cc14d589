/*
 * Carries one item between drag-and-drop slots. StartDrag picks the item up from a slot, Drop asks
 * the target slot through CanAcceptItem and moves it: Accept puts the item in the target and
 * empties the source (DragFinished), Swap exchanges the two slots' items (AcceptDrop with swap on
 * both), Reject and Ignore leave both slots as they were (DragCancelled on the source). Dropping on
 * the source itself cancels. Source stays set while the target decides, because the slots' rules
 * look at where the item comes from; it is cleared before the slots change, so a slot that sees
 * its own item replaced during the drop does not cancel the finished drag.
 */
namespace Derelicts
{
    public class DragAndDropHandler
    {
        private static DragAndDropHandler _instance;

        private DragAndDropSlot _source;
        private IDragAndDropObject _item;

        public static DragAndDropHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DragAndDropHandler();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The slot the dragged item was picked up from; null when nothing is dragged.
        /// </summary>
        public DragAndDropSlot Source
        {
            get { return _source; }
        }

        public IDragAndDropObject Item
        {
            get { return _item; }
        }

        public bool IsDragging
        {
            // Unity's null check: a source destroyed during the drag counts as no drag.
            get { return _source != null && _item != null; }
        }

        public void StartDrag(DragAndDropSlot source)
        {
            CancelDrag();
            if (source == null || source.Item == null)
            {
                return;
            }

            _source = source;
            _item = source.Item;
            source.Highlight(DragAndDropAccept.Accept);
        }

        /// <summary>
        /// Drops the dragged item on target and returns what the target answered.
        /// </summary>
        public DragAndDropAccept Drop(DragAndDropSlot target)
        {
            if (!IsDragging)
            {
                Clear();
                return DragAndDropAccept.Ignore;
            }

            if (target == null || target == _source)
            {
                CancelDrag();
                return DragAndDropAccept.Ignore;
            }

            DragAndDropAccept accept = target.CanAcceptItem(_item);
            DragAndDropSlot source = _source;
            IDragAndDropObject item = _item;
            Clear();
            source.ResetHighlight();
            target.ResetHighlight();

            switch (accept)
            {
                case DragAndDropAccept.Accept:
                    target.AcceptDrop(item, false);
                    source.DragFinished(item);
                    break;
                case DragAndDropAccept.Swap:
                    IDragAndDropObject targetItem = target.Item;
                    target.AcceptDrop(item, true);
                    source.AcceptDrop(targetItem, true);
                    break;
                case DragAndDropAccept.Reject:
                    AudioManager.PlayUISound("Cancel");
                    source.DragCancelled(item);
                    break;
                default:
                    source.DragCancelled(item);
                    break;
            }
            return accept;
        }

        public void CancelDrag()
        {
            DragAndDropSlot source = _source;
            IDragAndDropObject item = _item;
            Clear();
            if (source != null)
            {
                source.DragCancelled(item);
            }
        }

        private void Clear()
        {
            _source = null;
            _item = null;
        }
    }
}
