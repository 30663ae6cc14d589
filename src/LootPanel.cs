/*
 * Runs the loot screen. SelectItems stores the callbacks, locks the room UI, forwards taken items
 * from the inventory panel and starts an intro animation. The animation hides both buttons, fades
 * in while widening from zero to the panel's width over 0.3 seconds, shows the items, then reveals
 * the leave and take-all buttons 0.15 seconds apart. Take-all and leave both close the panel
 * through Hide.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public partial class LootPanel : MonoBehaviour
	{
		public LootInventoryPanel lootInventoryPanel;
		public Button leaveButton;
		public Button takeAllButton;

		public void SelectItems(List<InventoryItem> items, Action<InventoryItem> onItemTaken, Action onComplete)
		{
			_itemTakenCallback = onItemTaken;
			_completeCallback = onComplete;
			UIManager.Instance.LockRoomUI();

			// Each call adds another handler, so repeated calls without removing it forward each
			// taken item more than once.
			lootInventoryPanel.OnTakeItem += OnTakeItem;

			StartCoroutine(BootAnimation(items));
		}

		private IEnumerator BootAnimation(List<InventoryItem> items)
		{
			leaveButton.gameObject.SetActive(false);
			takeAllButton.gameObject.SetActive(false);

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.alpha = 0;

			RectTransform rt = transform as RectTransform;
			// The width is captured before it is set to zero so that the tween can return to it.
			float width = rt.sizeDelta.x;
			rt.sizeDelta = new Vector2(0, rt.sizeDelta.y);

			Tweener fade = cg.DOFade(1, 0.3f);
			rt.DOSizeDelta(new Vector2(width, rt.sizeDelta.y), 0.3f);

			yield return fade.WaitForCompletion();

			WaitForSeconds wait = new WaitForSeconds(0.15f);

			lootInventoryPanel.Show(items);

			yield return wait;
			leaveButton.gameObject.SetActive(true);

			yield return wait;
			takeAllButton.gameObject.SetActive(true);
		}

		private void OnTakeItem(InventoryItem item)
		{
			_itemTakenCallback.SafeInvoke(item);
		}

		public void TakeAll()
		{
			lootInventoryPanel.TakeAll();

			Hide();
		}

		public void Leave()
		{
			Hide();
		}

		private Action<InventoryItem> _itemTakenCallback;
		private Action _completeCallback;
	}
}
