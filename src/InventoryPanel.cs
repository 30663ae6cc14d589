/*
 * Shows an ItemInventory one page at a time in a grid of reusable slot objects. SetInventory
 * attaches the inventory and marks the layout invalid; Show then waits one frame, reads the grid's
 * column and row count from the GridLayoutGroup, and rebuilds the slots only when that count
 * changes. Slot ids start at 100 and map to inventory indices as page times slots per page plus
 * the id offset. While enabled, the panel follows inventory change and resize events and paging
 * input; drag-and-drop callbacks write item moves and uses back into the inventory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameDataEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class InventoryPanel : MonoBehaviour, IDragAndDropSlotOwner
    {
        /// <summary>
        /// Slot ids begin here; for example, id 103 is array slot 3.
        /// </summary>
        private const int InventorySlotsStart = 100;

        public GameObject slotPrefab;
        public TMPro.TextMeshProUGUI titleText;
        private RectTransform _layout;
        private ItemInventory _inventory;
        private int _currentPage;
        private int _slotsPerPage;
        private int _numPages;
		/// <summary>
		/// One slot per visible grid cell, reused for every page.
		/// </summary>
		InventoryPanelSlot[] _slots;
		private bool _isLayoutValid;
        /// <summary>
        /// Stops OnEnable from subscribing a second time when SetInventory has already subscribed.
        /// </summary>
        private bool _eventsHooked;
        private Vector2i _pageSize;

        /// <summary>
        /// The page to show after the next layout; a resize sets it to the current page so the view
        /// stays in place.
        /// </summary>
        private int _initialPage;

        public event Action OnLayoutValid;

        public event Action<InventoryPanelSlot> OnSlotMenuClick;

        public ItemInventory Inventory
        {
            get
            {
                return _inventory;
            }
        }

        public bool EnableItemUse { get; set; }

        public int NumItemsPerPage
        {
            get
            {
                return _slotsPerPage;
            }
        }

        public Vector2i PageSize
        {
            get
            {
                return _pageSize;
            }
        }

        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private void Start()
        {
        }

		public void Initialize()
		{
			_layout = transform.Find("Frame/InventorySlotLayout") as RectTransform;
		}

        /// <summary>
        /// Inventory events are hooked once, but the paging input listeners are added on each
        /// enable and removed on each disable.
        /// </summary>
        void OnEnable()
        {
            if (_inventory != null)
            {
                if (!_eventsHooked)
                {
                    _inventory.OnItemChanged += OnItemChanged;
                    _inventory.OnInventoryResized += OnInventoryResized;
                    _eventsHooked = true;
                }
                if (InputManager.HasInstance)
                {
                    InputManager.Instance.AddListener(InputManager.InventoryActions.NextPage, OnNextPage);
                    InputManager.Instance.AddListener(InputManager.InventoryActions.PreviousPage, OnPreviousPage);
                }
            }
        }
		
        void OnDisable()
        {
            UnsubscribeEvents();
        }

        void OnDestroy()
        {
            UnsubscribeEvents();
        }

        private void UnsubscribeEvents()
        {
            if (_inventory != null)
            {
                _inventory.OnItemChanged -= OnItemChanged;
                _inventory.OnInventoryResized -= OnInventoryResized;
                _eventsHooked = false;
                if (InputManager.HasInstance)
                {
                    InputManager.Instance.RemoveListener(InputManager.InventoryActions.NextPage, OnNextPage);
                    InputManager.Instance.RemoveListener(InputManager.InventoryActions.PreviousPage, OnPreviousPage);
                }
            }
        }

		/// <summary>
		/// Detaches from the previous inventory and attaches to the new one, which must not be
		/// null. The next Show rebuilds the layout.
		/// </summary>
		public void SetInventory(ItemInventory inventory, int initialPage = 0)
		{
            if (_inventory != null && _eventsHooked)
            {
                _inventory.OnItemChanged -= OnItemChanged;
                _inventory.OnInventoryResized -= OnInventoryResized;
                _eventsHooked = false;
            }

			_inventory = inventory;
			_inventory.OnItemChanged += OnItemChanged;
			_inventory.OnInventoryResized += OnInventoryResized;
            _eventsHooked = true;
			_isLayoutValid = false;
            _initialPage = initialPage;
		}
        
		public void Show()
		{
			if (!_isLayoutValid)
			{
				StartCoroutine(DelayedLayout());
			}
			else
			{
				ShowPage(_currentPage);
			}
		}

        /// <summary>
        /// Waits one frame so the layout group has its final size before the grid dimensions are
        /// read.
        /// </summary>
        private IEnumerator DelayedLayout()
        {
            yield return null;
            LayoutSlots();
        }

		public void LayoutSlots()
		{
			GridLayoutGroup gridLayoutGroup = _layout.GetComponent<GridLayoutGroup>();
			int newNumColumns, newNumRows;
			UIHelpers.CalculateGridLayoutDimensions(gridLayoutGroup, out newNumColumns, out newNumRows, false);
			// Slots are rebuilt on the first layout or when the cell count changes; otherwise the
			// existing slots are cleared and reused.
			if (_slotsPerPage== 0 || newNumColumns * newNumRows != _slotsPerPage)
			{
				// rebuild layout
				_slotsPerPage= newNumColumns * newNumRows;
				if (_slots != null)
				{
					foreach (var slot in _slots)
					{
						Destroy(slot.gameObject);
					}
				}

				_slots = new InventoryPanelSlot[_slotsPerPage];
				int slotId = InventorySlotsStart;
				for (int i = 0; i < _slotsPerPage; ++i)
				{
					_slots[i] = GameObject.Instantiate(slotPrefab).GetComponent<InventoryPanelSlot>();
                    _slots[i].SlotId = slotId++;
					_slots[i].transform.SetParent(_layout, false);
					_slots[i].Initialize(this);
				}
			}
			else
			{
				// clear existing items
				foreach (var slot in _slots)
				{
					slot.SetItem(null);
				}
			}

			_pageSize = new Vector2i(newNumColumns, newNumRows);
			// For example, 25 items with 12 slots per page gives ceil(2.08) = 3 pages.
			_numPages = Mathf.CeilToInt(_inventory.Length / (float)_slotsPerPage);
            _currentPage = Mathf.Clamp(_initialPage, 0, _numPages - 1);
			_isLayoutValid = true;

			ShowPage(_currentPage);
		}

        public DragAndDropSlot GetSlot(int slotId)
        {
            return _slots[slotId - InventorySlotsStart];
        }

        public void SelectSlot(int slotId)
        {
            _slots[slotId - InventorySlotsStart].Select();
        }

		/// <summary>
		/// For example, with 25 items, 12 per page and page 2: start is 24 and count is 1, so slot
		/// 0 shows item 24.
		/// </summary>
		public void ShowPage(int page)
		{
            _currentPage = Mathf.Clamp(page, 0, _numPages - 1);

            if (titleText != null)
            {
                titleText.text = string.Format("INVENTORY {0}/{1}", page + 1, _numPages);
            }

			int start = _slotsPerPage * page;
			int count = Mathf.Min(_slotsPerPage, _inventory.Length - start);
            for (int i = 0; i < count; ++i)
            {
                _slots[i].gameObject.SetActive(true);
				_slots[i].SetItem(_inventory.GetItem(start + i));
            }

			// Runs only when the page has fewer items than cells, which is the last page; there
			// the trailing cells are hidden.
			for (int i = count; i < _slotsPerPage; ++i)
			{
				_slots[i].gameObject.SetActive(page < _numPages - 1);
			}

            // Raised after every page display, not only after a relayout.
            if (OnLayoutValid != null)
            {
                OnLayoutValid();
            }
		}

		public void OnPreviousPage()
		{
			// Moving back from page 0 wraps to the last page; with a single page, the page is
			// unchanged and nothing is redrawn.
			int newPage = _currentPage - 1;
			if (newPage < 0)
			{
				newPage = _numPages - 1;
			}
			if (newPage != _currentPage)
			{
				ShowPage(newPage);
			}
		}

		public void OnNextPage()
		{
			// Moving forward from the last page wraps to page 0.
			int newPage = _currentPage + 1;
			if (newPage >= _numPages)
			{
				newPage = 0;
			}
			if (newPage != _currentPage)
			{
				ShowPage(newPage);
			}			
		}
		
        public int PageStartIndex()
        {
            return _currentPage * _slotsPerPage;
        }

        /// <summary>
        /// For example, on page 1 with 12 slots per page, slot id 105 maps to 12 + 5 = 17.
        /// </summary>
        public int SlotIdToInventoryIndex(int slotId)
        {
            return PageStartIndex() + slotId - InventorySlotsStart;
        }

        // IDragAndDropSlotOwner
        public void DragAndDropSlotChanged(DragAndDropSlot slot, IDragAndDropObject item)
        {
			// The slot is located by reference in the array, which gives the same offset that its
			// id would give.
			int index = Array.IndexOf(_slots, slot);
            _inventory.SetItem(PageStartIndex() + index, item as InventoryItem);
        }

        public void DragAndDropItemActivated(DragAndDropSlot slot, IDragAndDropObject item)
        {
            // The item is removed from the inventory only when use is enabled and Use reports
            // success; the resulting change event then clears the slot.
            if (EnableItemUse && item.Use())
            {
                _inventory.SetItem(SlotIdToInventoryIndex(slot.SlotId), null);
            }
        }

        public void DragAndDropSlotRightClicked(DragAndDropSlot slot)
        {
            if (OnSlotMenuClick != null)
            {
                OnSlotMenuClick((InventoryPanelSlot)slot);
            }
        }



        // ItemInventory events
        private void OnItemChanged(int index, InventoryItem item)
        {
            // Changes outside the visible page are ignored; for example, page 1 with 12 per page
            // shows indices 12 to 23.
            if (index < PageStartIndex() || index >= PageStartIndex() + _slotsPerPage)
            {
                return;
            }

			_slots[index - PageStartIndex()].SetItem(item);
		}

        private void OnInventoryResized(int newSize)
        {
            // Keeps the current page across the relayout, which recomputes the page count and
            // clamps the page to it.
            _initialPage = _currentPage;
            LayoutSlots();
            ShowPage(_currentPage);
        }

    }
}
