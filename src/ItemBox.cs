/*
 * Shows an item's icon in its first child Image and reports pointer enter and exit over it through
 * onHover, with true on enter and false on exit.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
	public class ItemBox : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public Action<InventoryItem, bool> onHover;

		/// <summary>
		/// The item must be non-null, because its Icon is read immediately.
		/// </summary>
		public void SetItem(InventoryItem item)
		{
			_item = item;
			Image icon = transform.GetChild(0).GetComponent<Image>();
			icon.sprite = item.Icon;
		}

		public void OnPointerEnter(PointerEventData data)
		{
			onHover.SafeInvoke(_item, true);
		}

		public void OnPointerExit(PointerEventData data)
		{
			onHover.SafeInvoke(_item, false);
		}

		private InventoryItem _item;
	}
}
