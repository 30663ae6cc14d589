// Stand-in for the Dialogue System's BarkStarter: barks the line of a conversation (its "Text" field in the
// Conversation table) through the bark UI on the conversant (the barker; this object if unset).
using Language.Lua;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class BarkStarter : MonoBehaviour
    {
        public string barkConversation;
        public Transform conversant;

        public void TryBark(Transform target)
        {
            Transform speaker = conversant != null ? conversant : transform;
            AbstractBarkUI barkUI = speaker.GetComponentInChildren<AbstractBarkUI>();
            if (barkUI == null)
            {
                Debug.LogWarning("Dialogue System: no bark UI on " + speaker.name);
                return;
            }
            LuaTable record = string.IsNullOrEmpty(barkConversation) ? null : DialogueDatabase.Element("Conversation", barkConversation);
            string text = record != null && record.GetValue("Text") is LuaString ? record.GetValue("Text").ToString() : string.Empty;
            Subtitle subtitle = new Subtitle
            {
                speakerInfo = new CharacterInfo { nameInDatabase = speaker.name, Name = speaker.name, characterType = CharacterType.NPC },
                formattedText = new FormattedText(text),
                dialogueEntry = new DialogueEntry()
            };
            barkUI.Bark(subtitle);
        }
    }
}
