/*
 * A selectable slot that holds one draggable item (inventory cells, equipment mod slots). The first
 * child's Image shows the item's icon. Clicking a slot picks its item up through the
 * DragAndDropHandler, and clicking another slot drops it there if that slot's CanAcceptItem agrees;
 * a double click activates the item through the owner, a right click opens the slot's menu
 * (OnMenuClick). Every left click is reported as Events.SlotClicked before the drag logic runs, so a
 * listener may take the item out of the slot first (the loot panel does). Hover and selection are
 * reported as Events.SlotSelected and Events.SlotDeselected. While an item is dragged over it, the
 * slot's own Image is tinted with the colour of the answer it would give.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
    public class DragAndDropSlot : Selectable, IDragAndDropSlot, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
    {
        private const float DoubleClickTime = 0.3f;

        public Color acceptColor = new Color(0.5f, 0.9f, 0.5f);
        public Color rejectColor = new Color(0.9f, 0.4f, 0.4f);

        protected IDragAndDropObject _item;
        protected IDragAndDropSlotOwner _owner;

        private Image _background;
        private Color _backgroundColor = Color.white;
        private Image _icon;
        private float _lastClickTime = float.NegativeInfinity;
        private int _clickCount;

        public int SlotId { get; set; }

        public IDragAndDropObject Item
        {
            get { return _item; }
            set { SetItem(value); }
        }

        protected override void Awake()
        {
            base.Awake();

            _background = GetComponent<Image>();
            if (_background != null)
            {
                _backgroundColor = _background.color;
            }
            if (transform.childCount > 0)
            {
                _icon = transform.GetChild(0).GetComponent<Image>();
            }
        }

        protected override void OnDisable()
        {
            // A slot that goes away while its item is dragged ends the drag.
            if (DragAndDropHandler.Instance.Source == this)
            {
                DragAndDropHandler.Instance.CancelDrag();
            }
            base.OnDisable();
        }

        public virtual void Initialize(IDragAndDropSlotOwner owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Shows item in the slot without telling the owner; the owner calls this itself when its
        /// data changes.
        /// </summary>
        public virtual void SetItem(IDragAndDropObject item)
        {
            var handler = DragAndDropHandler.Instance;
            if (handler.Source == this && item != handler.Item)
            {
                // The dragged item left this slot by other means, so there is nothing left to drop.
                handler.CancelDrag();
            }

            _item = item;
            UpdateIcon();
        }

        public virtual void UpdateIcon()
        {
            if (_icon == null)
            {
                return;
            }
            _icon.sprite = (_item != null) ? _item.Icon : null;
            _icon.enabled = (_item != null);
        }

        public void Highlight(DragAndDropAccept accept)
        {
            if (_background == null)
            {
                return;
            }
            switch (accept)
            {
                case DragAndDropAccept.Accept:
                case DragAndDropAccept.Swap:
                    _background.color = acceptColor;
                    break;
                case DragAndDropAccept.Reject:
                    _background.color = rejectColor;
                    break;
                default:
                    _background.color = _backgroundColor;
                    break;
            }
        }

        public void ResetHighlight()
        {
            Highlight(DragAndDropAccept.Ignore);
        }

        /// <summary>
        /// The world position of the middle of the slot's right edge, or of its left edge.
        /// </summary>
        public Vector3 GetWorldAnchor(bool rightSide)
        {
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            // Corners come bottom-left, top-left, top-right, bottom-right.
            return rightSide ? (corners[2] + corners[3]) / 2 : (corners[0] + corners[1]) / 2;
        }

        #region Drag and drop

        /// <summary>
        /// Whether the item dragged from DragAndDropHandler.Instance.Source may come into this slot:
        /// by default an empty slot accepts it and a full one swaps.
        /// </summary>
        public virtual DragAndDropAccept CanAcceptItem(IDragAndDropObject item)
        {
            return (_item == null) ? DragAndDropAccept.Accept : DragAndDropAccept.Swap;
        }

        public virtual void AcceptDrop(IDragAndDropObject obj, bool swap)
        {
            SetItem(obj);
            ResetHighlight();
            if (_owner != null)
            {
                _owner.DragAndDropSlotChanged(this, obj);
            }
        }

        public virtual void DragFinished(IDragAndDropObject obj)
        {
            SetItem(null);
            ResetHighlight();
            if (_owner != null)
            {
                _owner.DragAndDropSlotChanged(this, null);
            }
        }

        public virtual void DragCancelled(IDragAndDropObject obj)
        {
            ResetHighlight();
        }

        public virtual void OnMenuClick()
        {
        }

        #endregion

        #region Events

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            if (eventData != null && eventData.button == PointerEventData.InputButton.Right)
            {
                DragAndDropHandler.Instance.CancelDrag();
                OnMenuClick();
                return;
            }

            if (Time.unscaledTime - _lastClickTime <= DoubleClickTime)
            {
                _clickCount++;
            }
            else
            {
                _clickCount = 1;
            }
            _lastClickTime = Time.unscaledTime;

            Click(_clickCount);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            Click(1);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            var handler = DragAndDropHandler.Instance;
            if (handler.IsDragging && handler.Source != this)
            {
                Highlight(CanAcceptItem(handler.Item));
            }
            Events.SlotSelected(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (DragAndDropHandler.Instance.Source != this)
            {
                ResetHighlight();
            }
            Events.SlotDeselected(this);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            Events.SlotSelected(this);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            Events.SlotDeselected(this);
        }

        private void Click(int clickCount)
        {
            Events.SlotClicked(this, clickCount);

            var handler = DragAndDropHandler.Instance;
            if (clickCount == 2 && _item != null)
            {
                // The first click of a double click picked the item up; using it puts it back.
                handler.CancelDrag();
                if (_owner != null)
                {
                    _owner.DragAndDropItemActivated(this, _item);
                }
            }
            else if (handler.IsDragging)
            {
                handler.Drop(this);
            }
            else if (_item != null)
            {
                handler.StartDrag(this);
            }
        }

        #endregion
    }
}
