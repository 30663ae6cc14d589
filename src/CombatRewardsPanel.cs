/*
 * Runs the post-combat rewards screen. Show stores the callbacks, subscribes to the loot panel,
 * locks the room UI and starts the animation coroutine. That coroutine fades and widens the panel,
 * then builds level-up panels and shows the loot and buttons. Leave and TakeAll only report
 * completion, and Hide must then unsubscribe, unlock and destroy the panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
public class CombatRewardsPanel : MonoBehaviour
{
	public GameObject characterLevelUpPanelPrefab;
	public RectTransform characterLayout;
	public LootInventoryPanel lootInventoryPanel;
	public Button leaveButton;
	public Button takeAllButton;

	private Action<InventoryItem> _itemTakenCallback;
	private Action _completeCallback;

	private List<CharacterLevelUpPanel> _characterPanels;

	public void Show(int xpGained, List<InventoryItem> loot, Action<InventoryItem> onItemTaken, Action onComplete)
	{
		gameObject.SetActive(true);

		_itemTakenCallback = onItemTaken;
		_completeCallback = onComplete;

		lootInventoryPanel.OnTakeItem += OnTakeItem;

		UIManager.Instance.LockRoomUI();

		StartCoroutine(AnimateThings(xpGained, loot));
	}

	private IEnumerator AnimateThings(int xpGained, List<InventoryItem> items)
	{
		// Disable the buttons until we're ready
		leaveButton.gameObject.SetActive(false);
		takeAllButton.gameObject.SetActive(false);

		// Fade it in
		CanvasGroup background = GetComponent<CanvasGroup>();
		background.alpha = 0;
		lootInventoryPanel.GetComponent<CanvasGroup>().alpha = 0;
		RectTransform rt = (transform as RectTransform);
		float width = rt.sizeDelta.x;
		// Width is collapsed to zero and tweened back to the stored value with the 0.3s fade, so
		// the panel grows sideways as it appears.
		rt.sizeDelta = new Vector2(0f, rt.sizeDelta.y);
		Tweener fade = background.DOFade(1, 0.3f);
		rt.DOSizeDelta(new Vector2(width, rt.sizeDelta.y), 0.3f);
		yield return fade.WaitForCompletion();

		// This runs as its own coroutine, so the character panels appear alongside the loot list
		// instead of delaying it.
		StartCoroutine(AddCharacterPanels(xpGained));

		WaitForSeconds wait = new WaitForSeconds(0.15f);

		lootInventoryPanel.Show(items);
		
		yield return wait;

		// With loot, both buttons show. Without loot, only the second button shows, relabelled OK,
		// so it simply closes the screen.
		if (items.Count > 0)
		{
			leaveButton.gameObject.SetActive(true);
			yield return wait;
			takeAllButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "TAKE ALL";
		}
		else
		{
			takeAllButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "OK";
		}

		takeAllButton.gameObject.SetActive(true);
	}

	private IEnumerator AddCharacterPanels(int xpGained)
	{
		_characterPanels = new List<CharacterLevelUpPanel>();
		foreach (Character c in GameManager.State.Characters)
		{
			// Characters at zero or negative health get no panel and so no XP.
			if (c.Health <= 0) continue;

			CharacterLevelUpPanel panel = Instantiate(characterLevelUpPanelPrefab).GetComponent<CharacterLevelUpPanel>();
			panel.transform.SetParent(characterLayout, false);
			panel.SetCharacter(c);
			_characterPanels.Add(panel);

			yield return new WaitForSeconds(0.15f);
		}

		foreach (CharacterLevelUpPanel panel in _characterPanels)
		{
			// Make sure we don't exceed the cap
			int exp = xpGained;
			// Grants are clamped so experience ends one below GetLevelXP(4). For example, if that
			// is 1000 and experience is 950, a 100 XP reward becomes 999 - 950 = 49.
			if (panel.Character.Experience + xpGained > GameManager.Config.GetLevelXP(4) - 1)
			{
				exp = (GameManager.Config.GetLevelXP(4) - 1) - panel.Character.Experience;
			}

			panel.AddXP(exp);
		}
	}

	private void OnTakeItem(InventoryItem item)
	{
		_itemTakenCallback?.Invoke(item);
	}

	public void Leave()
	{
		_completeCallback?.Invoke();
	}

	public void TakeAll()
	{
		// Take all the remaining loot
		lootInventoryPanel.TakeAll();
		
		// Close the mission complete window
		_completeCallback?.Invoke();
	}

	public void Hide()
	{
		// This pairs with the subscription in Show. Without it, each later Show would add another
		// handler.
		lootInventoryPanel.OnTakeItem -= OnTakeItem;
		// Fade it out
		CanvasGroup background = GetComponent<CanvasGroup>();
		// Cleanup waits for the fade to finish, but the room UI is unlocked right away.
		background.DOFade(0, 0.3f).OnComplete(() =>
		{
			lootInventoryPanel.Hide();
	        foreach (CharacterLevelUpPanel panel in _characterPanels)
	        {
	            Destroy(panel.gameObject);
	        }
	        _characterPanels.Clear();
			gameObject.SetActive(false);
		});

		UIManager.Instance.UnlockRoomUI();
	}

}
}
