/*
 * Shows the credit total and tweens it over 0.5s on each credits-changed event, listening only
 * while enabled. It can also slide itself vertically and show a floating signed popup.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Derelicts
{
public class CreditsDisplay : MonoBehaviour
{
	public string format;
	public TextMeshProUGUI text;
	public TextMeshProUGUI popupText;

	private int _displayedCredits;
	private float _risePanelAmount = 70f;
	private float _riseDuration = 0.5f;
	
	public bool IsVisible { get; private set; }

	private void OnEnable()
	{
		Events.OnCreditsChanged += OnCreditsChanged;
		// Enabling snaps the text to the current total without animating.
		SetCredits(GameManager.State.Credits);
	}

	private void OnDisable()
	{
		Events.OnCreditsChanged -= OnCreditsChanged;
	}

	private void OnCreditsChanged(int amount, int old)
	{
		// The tween calls SetCredits each step, so the text shows the intermediate values.
		DOTween.To(() => _displayedCredits, SetCredits, amount, 0.5f);
	}

	public void SetCredits(int amount)
	{
		_displayedCredits = amount;
		text.text = string.Format(format, amount);
	}

	public void MovePanel(bool onScreen)
	{
		IsVisible = onScreen;
		// Scales 70 units on a 1080-high reference to the real screen, so a 720-pixel screen moves
		// about 46.7.
		float move = _risePanelAmount / 1080.0f * Screen.height;
		if (onScreen)
		{
			transform.DOMoveY(transform.position.y + move, _riseDuration);
		}
		else
		{
			transform.DOMoveY(transform.position.y - move, _riseDuration);
		}
	}

	public void ShowPopup(int amount)
	{
		// Reset its position
		RectTransform rt = popupText.transform as RectTransform;
		rt.anchoredPosition = Vector2.zero;

		popupText.text = string.Format("{0:+0;-0}<size=24><color=#803a30>CC</color></size>", amount);
		popupText.DOFade(1, 0.3f);
		rt.DOAnchorPosY(rt.anchoredPosition.y + 75, 2);
		// The fade-out begins at 1.5s while the 2s rise is still running.
		popupText.DOFade(0, 0.5f).SetDelay(1.5f);
	}
	
}
}
