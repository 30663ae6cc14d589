/*
 * Loot container view. Show copies the given items into a fresh ItemInventory, binds it to the
 * inventory panel and subscribes to global slot events. Selecting a slot positions and shows a
 * details panel. Clicking a slot raises OnTakeItem and empties it, and TakeAll does the same for
 * every occupied index. Event subscriptions end in OnDisable, and the details panel, created once
 * under the root canvas, is destroyed with this object.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
	public class LootInventoryPanel : MonoBehaviour
	{
		public event Action<InventoryItem> OnTakeItem;

		public GameObject detailsPanelPrefab;
		public InventoryPanel inventoryPanel;

		public void Show(List<InventoryItem> items)
		{
			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.DOFade(1, 0.15f);

			_inventory = new ItemInventory();
			foreach (InventoryItem item in items)
			{
				_inventory.AddItem(item);
			}
			inventoryPanel.SetInventory(_inventory, 0);
			inventoryPanel.Show();

			// Created only on the first Show and reused on later calls.
			if (_detailsPanel == null)
			{
				_detailsPanel = Instantiate(detailsPanelPrefab).GetComponent<DetailsPanel>();
				_detailsPanel.transform.SetParent(transform.root, false);
			}

			Events.OnSlotSelected += OnSlotSelected;
			Events.OnSlotDeselected += OnSlotDeselected;
			Events.OnSlotClicked += OnSlotClicked;
		}

		public void Hide()
		{
			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.alpha = 0;
		}

		/// <summary>
		/// For each occupied index it raises the event before clearing the slot, so listeners
		/// receive the item while it is still present.
		/// </summary>
		public void TakeAll()
		{
			for (int i = 0; i < _inventory.Length; i++)
			{
				if (_inventory.GetItem(i) != null)
				{
					OnTakeItem.SafeInvoke(_inventory.GetItem(i));
					_inventory.SetItem(i, null);
				}
			}
		}

		private void OnDisable()
		{
			Events.OnSlotSelected -= OnSlotSelected;
			Events.OnSlotDeselected -= OnSlotDeselected;
			Events.OnSlotClicked -= OnSlotClicked;
		}

		private void OnDestroy()
		{
			if (_detailsPanel != null)
			{
				Destroy(_detailsPanel.gameObject);
			}
		}

		private void OnSlotSelected(DragAndDropSlot slot)
		{
			if (slot.Item == null)
			{
				return;
			}

			_detailsPanel.SetItem((InventoryItem)slot.Item);
			_detailsPanel.FixedWidth = 0;
			_detailsPanel.ShowConnector(false);
			_detailsPanel.SetRightSide(false);

			// Converts the slot's world anchor to screen pixels, using the canvas camera for
			// camera-space canvases, then scales it into root canvas units. On a 1920-pixel-wide
			// screen with a 1600-unit canvas, x=960 becomes 800.
			Vector3 anchor = slot.GetWorldAnchor(false);
			RectTransform rect = transform.root as RectTransform;
			Canvas canvas = rect.GetComponent<Canvas>();

			Vector3 anchorOnScreen;
			if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
			{
				anchorOnScreen = canvas.worldCamera.WorldToScreenPoint(anchor);
			}
			else
			{
				anchorOnScreen = RectTransformUtility.WorldToScreenPoint(null, anchor);
			}

			Vector2 pos = new Vector2((anchorOnScreen.x / Screen.width) * rect.rect.width, (anchorOnScreen.y / Screen.height) * rect.rect.height);
			RectTransform detailsRect = _detailsPanel.transform as RectTransform;
			detailsRect.anchoredPosition = pos;

			_detailsPanel.Show();
		}

		private void OnSlotDeselected(DragAndDropSlot slot)
		{
			_detailsPanel.Hide();
		}

		private void OnSlotClicked(DragAndDropSlot slot, int clickCount)
		{
			if (slot.Item == null)
			{
				return;
			}

			OnTakeItem.SafeInvoke(slot.Item as InventoryItem);

			// The slot ID is mapped through the panel to an inventory index before the item is
			// cleared.
			_inventory.SetItem(inventoryPanel.SlotIdToInventoryIndex(slot.SlotId), null);
		}

		private ItemInventory _inventory;
		private DetailsPanel _detailsPanel;
	}
}
