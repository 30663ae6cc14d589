/*
 * After combat on this tile, optionally adds an NPC unit from a template path, then starts the
 * dialogue named in the save data. The conversation end is caught through the Dialogue System's
 * events listener, which then removes itself and invokes the base trigger's callback. A missing
 * template stops the coroutine before any conversation or callback.
 */
using System.Collections;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;

namespace Derelicts
{
    public class StartConversationAfterCombat : CombatTileTrigger
    {
        /// <summary>
        /// OnConversationEnd acts only when this object's DidStartConversation flag is set.
        /// </summary>
        public StartConversationAfterCombatData saveData;

        private bool _didStartConversation;

        public override TileContentData SaveData
        {
            get { return saveData; }
            // The cast throws for any object that is not StartConversationAfterCombatData.
            set { saveData = (StartConversationAfterCombatData)value; }
        }

        protected override IEnumerator PostCombatAction(CombatResult result)
        {
            // Create NPC unit if needed
            if (!string.IsNullOrEmpty(saveData.NPCTemplate))
            {
                UnitTemplate template = AssetPath.Load<UnitTemplate>(saveData.NPCTemplate);
                if (template == null)
                {
                    Debug.Log("Unit template not found, path: " + saveData.NPCTemplate);
                    // Ends the coroutine without starting a conversation or invoking the callback.
                    yield break;
                }

                CombatUnit combatUnit = template.GetUnit(0);
                // Adds the unit from GetUnit(0) with the template's view and character map.
                CombatManager.Instance.AddUnit(combatUnit, template.unitView, template.characterMap);
            }

            // Start a conversation
            saveData.DidStartConversation = true;

            DialogueSystemEvents events = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();
            // The listener is attached before the conversation starts so its end event is caught.
            events.conversationEvents.onConversationEnd.AddListener(OnConversationEnd);
            DialogueManager.StartConversation(saveData.ConversationTitle, GameManager.Player.transform);
        }

        // This function is called after the dialogue finishes
        public void OnConversationEnd(Transform actor)
        {
            if (saveData.DidStartConversation == true)
            {
                DialogueSystemEvents events = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();
                // Removing the listener first means the callback runs once per started
                // conversation.
                events.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnd);
                _callback.SafeInvoke();
            }
        }
    }
}
