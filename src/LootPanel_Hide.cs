/*
 * The closing half of the loot panel: Hide, used by Leave and TakeAll. It stops listening to the
 * loot list, fades the panel out, then hides the list, deactivates the panel and reports
 * completion to whoever opened it (the loot tile, which then destroys the panel). The room UI lock
 * taken in SelectItems is released at once. A second Hide while fading does nothing, so the lock
 * is released only once.
 */
using DG.Tweening;
using UnityEngine;

namespace Derelicts
{
	public partial class LootPanel
	{
		private bool _isHiding;

		public void Hide()
		{
			if (_isHiding)
			{
				return;
			}
			_isHiding = true;

			lootInventoryPanel.OnTakeItem -= OnTakeItem;
			leaveButton.interactable = false;
			takeAllButton.interactable = false;

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.DOFade(0, 0.3f).OnComplete(() =>
			{
				if (this == null)
				{
					// Destroyed while fading.
					return;
				}
				lootInventoryPanel.Hide();
				gameObject.SetActive(false);
				_completeCallback.SafeInvoke();
			});

			UIManager.Instance.UnlockRoomUI();
		}
	}
}
