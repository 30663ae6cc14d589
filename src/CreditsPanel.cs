/*
 * Shows a scrolling credits screen that fades in, loops its text and returns control through a
 * callback when dismissed. Show fills the text, resets the scroll to the top and subscribes Hide
 * to the cancel input. Hide unsubscribes only once its fade-out finishes. Update scrolls toward
 * the bottom at a speed derived from the line count, pauses three seconds at the end, then jumps
 * back to the top.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class CreditsPanel : MonoBehaviour
	{
		public TextAsset creditsText;
		public float scrollSpeed;
		public ScrollRect scrollRect;
		public TextMeshProUGUI textField;

		private Action _callback;
		private float _verticalSpeed;
		private bool _ended;
		private float _endTime;

		public void Show(Action callback)
		{
			_callback = callback;
			gameObject.SetActive(true);
			GetComponent<CanvasGroup>().DOFade(1, 0.3f);
			textField.text = creditsText.text;
			scrollRect.verticalNormalizedPosition = 1.0f;
			_endTime = 0;
			
			InputManager.Instance.onCancel += Hide;
		}

		public void Hide()
		{
			GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(() =>
			{
				InputManager.Instance.onCancel -= Hide;
				gameObject.SetActive(false);
				_callback.SafeInvoke();
			});
		}

		private void Update()
		{
			// The speed is computed once, on the first Update, and kept afterwards. Lines are
			// newlines plus one: 9 newlines give 10 lines and a rate of (50/10)*scrollSpeed =
			// 5*scrollSpeed normalized units per second, so longer credits scroll more slowly.
			if (_verticalSpeed == 0)
			{
				int lines = 1;
				int index = 0;
				while ((index = creditsText.text.IndexOf('\n', index)) != -1)
				{
					lines++;
					++index;
				}
				_verticalSpeed = (50.0f / lines) * scrollSpeed;
			}

			if (scrollRect.verticalNormalizedPosition > 0.0f)
			{
				scrollRect.verticalNormalizedPosition -= _verticalSpeed * Time.deltaTime;
			}
			else
			{
				// On the first frame at the bottom, records the time. About three seconds later,
				// it clears the flag and restarts from the top.
				if (!_ended)
				{
					_ended = true;
					_endTime = Time.time;
				}
				else
				{
					if (Time.time > _endTime + 3)
					{
						_ended = false;
						scrollRect.verticalNormalizedPosition = 1.0f;
					}
				}
			}
		}
	}
}
