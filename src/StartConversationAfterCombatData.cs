/*
 * Serializable tile save data naming a conversation and an NPC template to use after combat, plus
 * a flag recording whether that conversation has started.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    [System.Serializable]
    public class StartConversationAfterCombatData : TileContentData
    {
        /// <summary>
        /// The Dialogue System attribute draws a conversation picker for this string in the
        /// inspector.
        /// </summary>
        [ConversationPopup(false)]
        [SerializeField]
        private string _conversationTitle;

        [SerializeField]
        private string _npcTemplate;

        /// <summary>
        /// Hidden in the inspector but still serialized, so the flag persists with the saved data.
        /// </summary>
        [HideInInspector, SerializeField]
        private bool _didStartConversation;

        public string ConversationTitle
        {
            get { return _conversationTitle; }
            set { _conversationTitle = value; }
        }

        public string NPCTemplate
        {
            get { return _npcTemplate; }
            set { _npcTemplate = value; }
        }

        public bool DidStartConversation
        {
            get { return _didStartConversation; }
            set { _didStartConversation = value; }
        }
    }
}
