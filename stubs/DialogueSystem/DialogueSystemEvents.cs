// Stand-in for the Dialogue System's DialogueSystemEvents component (on the dialogue manager): turns quest
// changes and the conversation-end message into UnityEvents.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemEvents : MonoBehaviour
    {
        [System.Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationEnd = new TransformEvent();
        }

        [System.Serializable]
        public class QuestEvents
        {
            public StringEvent onQuestStateChange = new StringEvent();
            /// <summary>
            /// The real component's entry event carries one QuestEntryArgs value holding the quest
            /// name and entry number, whereas this stub passes them as two separate arguments.
            /// </summary>
            public StringIntEvent onQuestEntryStateChange = new StringIntEvent();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();
        public QuestEvents questEvents = new QuestEvents();

        public void OnQuestStateChange(string questName)
        {
            questEvents.onQuestStateChange.Invoke(questName);
        }

        public void OnQuestEntryStateChange(string questName, int entryNumber)
        {
            questEvents.onQuestEntryStateChange.Invoke(questName, entryNumber);
        }

        private void OnConversationEnd(Transform actor)
        {
            conversationEvents.onConversationEnd.Invoke(actor);
        }
    }
}
