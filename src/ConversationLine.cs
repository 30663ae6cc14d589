/*
 * Holds one line's text, alignment and source dialogue entry for the scroll area.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
public struct ConversationLine
{
	public string text;
	public TextAnchor alignment;
	public DialogueEntry dialogue;

	public ConversationLine(string _text, TextAnchor _alignment, DialogueEntry _dialogue)
	{
		text = _text;
		alignment = _alignment;
		dialogue = _dialogue;
	}
}
}
