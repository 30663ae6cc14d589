/*
 * Sizes a legacy-Text speech bubble to fit its text, places the tail, and pops the bubble in.
 * SetText hides the bubble through CanvasGroup alpha and measures the text with a TextGenerator.
 * It then sizes the text and background, adds the tail height unless the text is centred, and
 * positions or hides the tail. It returns the root size so the caller can choose a position for
 * Show. Show restores the alpha and scales the bubble up from zero with an overshoot tween. Awake
 * expects the background as child 0 with the text inside it, and the tail as child 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class SpeechBubble : MonoBehaviour
	{
		public bool flipVertical;
		public Vector2 Margins { get; set; }

		private RectTransform _rt;
		private Text _text;
		private Image _bg;
		private Image _tail;
		private float _tailY;

		#region Mono Methods

		private void Awake()
		{
			_rt = transform as RectTransform;
			_bg = transform.GetChild(0).GetComponent<Image>();
			_text = _bg.transform.GetChild(0).GetComponent<Text>();
			_tail = transform.GetChild(1).GetComponent<Image>();
			// The tail's authored y is kept, so repeated calls always place the tail from that
			// original value rather than from its last moved position.
			_tailY = _tail.GetComponent<RectTransform>().anchoredPosition.y;
		}

		#endregion

		public Vector2 SetText(string text, TextAnchor alignment, Color bgColor)
		{
			GetComponent<CanvasGroup>().alpha = 0;
			_text.text = text;
			_text.alignment = alignment;
			_bg.color = bgColor;
			
			var layoutGroup = _bg.GetComponent<HorizontalLayoutGroup>();
			Margins = new Vector2(layoutGroup.padding.left + layoutGroup.padding.right, layoutGroup.padding.top + layoutGroup.padding.bottom);

			var generator = new TextGenerator();
			// Measuring inside a 600 by 500 box caps the wrapping width. Left and right become the
			// extreme cursor x values across all characters, so the width spans the widest line.
			var settings = _text.GetGenerationSettings(new Vector2(600, 500));
			generator.Populate(text, settings);
			var left = float.PositiveInfinity;
			var right = float.NegativeInfinity;
			for (int ctr = 0; ctr < generator.characterCount; ++ctr)
			{
				var info = generator.characters[ctr];
				left = Mathf.Min(info.cursorPos.x, left);
				right = Mathf.Max(info.cursorPos.x, right);
			}
			// This assumes every line is as tall as the first, so three lines of 20 give 60.
			float height = generator.lines[0].height * generator.lineCount;
			var size = new Vector2(right - left, height);
			var bgrt = _bg.transform as RectTransform;
			var textrt = _text.transform as RectTransform;
			
			textrt.sizeDelta = new Vector2(right - left, height);
			bgrt.sizeDelta = new Vector2(size.x / _text.pixelsPerUnit + Margins.x, size.y / _text.pixelsPerUnit + Margins.y);
			
			var sizeDelta = bgrt.sizeDelta;
			var tailrt = _tail.transform as RectTransform;

			// adapt to tail presence / location
			if (alignment != TextAnchor.MiddleCenter)
			{
				sizeDelta += new Vector2(0, tailrt.sizeDelta.y);
			}
			_rt.sizeDelta = sizeDelta;
			
			if (flipVertical)
			{
				bgrt.anchoredPosition = new Vector2(0, bgrt.sizeDelta.y - sizeDelta.y);
			}

			var flip = _tail.GetComponent<UIFlippable>();
			if (alignment == TextAnchor.MiddleCenter)
			{
				_tail.gameObject.SetActive(false);
			}
			else
			{
				_tail.gameObject.SetActive(true);
				// This is half the background width minus half the tail width. A 200-wide
				// background with a 20-wide tail gives 90, which is mirrored to -90 for left
				// alignment.
				var x = bgrt.sizeDelta.x / 2 - tailrt.sizeDelta.x / 2; // X centering
				var y = _tailY;
				if (flipVertical)
				{
					y = sizeDelta.y - (_tailY - tailrt.sizeDelta.y);
					bgrt.anchoredPosition = new Vector2(0, bgrt.sizeDelta.y - sizeDelta.y);
					flip.Vertical = true;
				}
				else
				{
					bgrt.anchoredPosition = new Vector2(0, 0);
					flip.Vertical = false;
				}

				if (alignment == TextAnchor.MiddleLeft)
				{
					tailrt.anchoredPosition = new Vector2(-x, y);
					flip.Horizontal = true;
				}
				else
				{
					tailrt.anchoredPosition = new Vector2(x, y);
					flip.Horizontal = false;
				}
			}
			return sizeDelta;
		}

		public void Show(Vector2 position)
		{
			var rt = transform as RectTransform;
			rt.anchoredPosition = position;
			GetComponent<CanvasGroup>().alpha = 1;
			rt.localScale = Vector3.zero;
			rt.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
		}
	}
}
