/*
 * Shows dialogue lines as speech bubbles in a scroll view. ShowConversationLine records a line and
 * queues it, followed by any lines held back by QueueLine. It starts AddLines if that is idle, and
 * AddLines drains the queue one bubble at a time, growing the content, scrolling down and pausing.
 * EndConversation stops the coroutine and clears all collections and bubbles.
 */
using DG.Tweening;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
public class ConversationScrollArea : MonoBehaviour, IPointerClickHandler
{
	public RectTransform content;
	public GameObject speechBubblePrefab;
	public GameObject scrollIndicator;
	public Color defaultBubbleColor;
	public Color narratorBubbleColor;
	public Vector2 margin;
	public float spacing;
	public float narratorExtraSpacing;
	public Vector2 bubbleGenerationExtents;
	public float minBubbleHeight;
	public Vector2 bubbleMargin;
	public float tailHeight;

	private ScrollRect _scrollRect;
	private Coroutine _lineCoroutine;
	private Queue<ConversationLine> _lineQueue = new Queue<ConversationLine>();
	private List<ConversationLine> _lines = new List<ConversationLine>();
	private List<ConversationLine> _queuedLines = new List<ConversationLine>();

	public bool SkipAhead { get; set; }

	private void Awake()
	{
		_scrollRect = GetComponent<ScrollRect>();
	}
	void Start ()
	{
	}

	public int GetConversationId()
	{
		if (_lines.Count > 0)
		{
			return _lines[_lines.Count - 1].dialogue.conversationID;
		}
		
		return -1;
	}

	public void ShowConversationLine(ConversationLine line)
	{
		// A line matching the last one's conversation and entry ids is ignored, so a repeated call
		// adds no duplicate bubble.
		if (_lines.Count > 0 &&
			_lines[_lines.Count - 1].dialogue.conversationID == line.dialogue.conversationID &&
			_lines[_lines.Count - 1].dialogue.id == line.dialogue.id)
		{
			return;
		}
		
		_lines.Add(line);

		// Enqueue it
		_lineQueue.Enqueue(line);

		// Held-back lines go after the new line, then the hold list is emptied so each shows once.
		if (_queuedLines.Count > 0)
		{
			foreach (ConversationLine ql in _queuedLines)
			{
				_lineQueue.Enqueue(ql);
			}

			_queuedLines.Clear();
		}
		
		// Only one coroutine runs at a time. It clears this field when the queue empties, so a
		// later line starts it again.
		if (_lineCoroutine == null)
		{
			_lineCoroutine = StartCoroutine(AddLines());
		}
	}

	public void QueueLine(ConversationLine line)
	{
		foreach (ConversationLine l in _queuedLines)
		{
			if (l.dialogue.conversationID == line.dialogue.conversationID && l.dialogue.id == line.dialogue.id)
			{
				return;
			}
		}
		
		_queuedLines.Add(line);
	}

	public void EndConversation()
	{
		if (_lineCoroutine != null)
		{
			StopCoroutine(_lineCoroutine);
			_lineCoroutine = null;
		}

		_lineQueue.Clear();
		_lines.Clear();
		_queuedLines.Clear();
		
		foreach (Transform c in content)
		{
			Destroy(c.gameObject);
		}

		content.DOKill();
		content.sizeDelta = new Vector2(content.sizeDelta.x, 0);
	}

	private IEnumerator AddLines()
	{
		do
			{
				ConversationLine line = _lineQueue.Dequeue();

				// Add a speech bubble
				TMPSpeechBubble bubble = Instantiate(speechBubblePrefab).GetComponent<TMPSpeechBubble>();
				bubble.transform.SetParent(content, false);

				// Set the text and alignment
				bubble.SetText(line.text, line.alignment, line.alignment == TextAnchor.MiddleCenter ? narratorBubbleColor : defaultBubbleColor);

				yield return null;

				Vector2 size = bubble.FinalizeLayout();
				// Set the size of the content
				Vector2 newContentSize = content.sizeDelta + new Vector2(0, size.y + spacing);
			
				// Scroll down
				_scrollRect.DOVerticalNormalizedPos(0, 0.1f);
			
				// Tween the size of the content
				Vector2 newSize = newContentSize;
				// Centred lines use the narrator colour and get extra space. The bubble is placed
				// using newContentSize, without that extra, so the gap falls below it.
				if (line.alignment == TextAnchor.MiddleCenter)
				{
					newSize.y += narratorExtraSpacing;
				}
				
				// Expand the content for the new bubble
				Tweener resize = content.DOSizeDelta(newSize, 0.3f).SetEase(Ease.OutSine);
			
				yield return resize.WaitForCompletion();

				// Figure out the correct position of this bubble
				float viewportWidth = _scrollRect.viewport.sizeDelta.x;
				float x = 0;
				if (line.alignment == TextAnchor.MiddleLeft)
				{
					// Side bubbles shift by half the width difference. A viewport of 800 and
					// content of 600 gives x = -100 for left, +100 for right and 0 for centred.
					x -= (viewportWidth - content.sizeDelta.x) / 2;
				}
				else if (line.alignment == TextAnchor.MiddleRight)
				{
					x += (viewportWidth - content.sizeDelta.x) / 2;
				}
			
				// For example, content grown to 300 with a 100-high bubble and margin.y of 10 puts
				// the bubble at y = -190.
				bubble.Show(new Vector2(x, -newContentSize.y + size.y + margin.y));

				// Wait a bit
				float wait = 1f;
				// Pauses about one second per bubble, and ends the pause as soon as SkipAhead is
				// true.
				while (wait > 0 && !SkipAhead)
				{
					wait -= Time.deltaTime;
					yield return null;
				}

			} while (_lineQueue.Count > 0);

		_lineCoroutine = null;
	}

	void Update ()
	{
		// At exactly 0.05, neither branch fires and the indicator keeps its state.
		if (_scrollRect.verticalNormalizedPosition > 0.05f && !scrollIndicator.activeSelf)
		{
			scrollIndicator.SetActive(true);
		} else if (_scrollRect.verticalNormalizedPosition < 0.05f && scrollIndicator.activeSelf)
		{
			scrollIndicator.SetActive(false);
		}
	}

	public void OnPointerClick(PointerEventData data)
	{
		// Any click on the area is passed to the dialogue UI's cancel handler.
		DerelictsDialogueUI.Instance.OnCancelButton();
	}
}
}
