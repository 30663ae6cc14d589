// Stand-in for the Dialogue System's DialogueSystemController, the dialogue manager component of the scene.
// It loads the dialogue database (see DialogueDatabase) and registers the library's Lua functions on Awake.
// StartConversation sends OnConversationStart to the manager, the dialogue UI and both participants, then
// plays the conversation's dialogue entries (ConversationController): its lines go to the dialogue UI's
// ShowSubtitle and as OnConversationLine, its player choices as OnConversationResponseMenu and the dialogue
// UI's response buttons. OnCancelSubtitle (the dialogue UI's cancel) ends the shown line early and sends
// OnConversationLineCancelled; OnCancelResponseMenu (its cancel at the response menu) sends
// OnConversationCancelled and stops the conversation. The conversation ends where its entries end, or on StopConversation, sending
// OnConversationEnd (which DialogueSystemEvents turns into conversationEvents.onConversationEnd). A
// conversation started while one runs starts after it.
using System.Collections.Generic;
using Language.Lua;
using PixelCrushers.DialogueSystem.TextMeshPro;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemController : MonoBehaviour
    {
        private sealed class PendingConversation
        {
            public string Title;
            public Transform Actor;
            public Transform Conversant;
            public int EntryId;
        }

        public DisplaySettings displaySettings = new DisplaySettings();

        private TextMeshProDialogueUI _dialogueUI;
        private int _conversationNumber;
        private readonly Queue<PendingConversation> _queued = new Queue<PendingConversation>();

        /// <summary>The dialogue UI: the one under the manager, else the first in the scene.</summary>
        public TextMeshProDialogueUI DialogueUI
        {
            get
            {
                if (_dialogueUI == null)
                {
                    _dialogueUI = GetComponentInChildren<TextMeshProDialogueUI>();
                    if (_dialogueUI == null)
                    {
                        _dialogueUI = FindObjectOfType<TextMeshProDialogueUI>();
                    }
                }
                return _dialogueUI;
            }
        }

        public ConversationModel ConversationModel { get; private set; }
        public string LastConversationStarted { get; private set; }
        public Transform CurrentActor { get; private set; }
        public Transform CurrentConversant { get; private set; }
        public bool IsConversationActive { get; private set; }
        internal ConversationController CurrentConversation { get; private set; }

        private void Awake()
        {
            DialogueManager.Register(this);
            DialogueDatabase.EnsureLoaded();
            DialogueLuaFunctions.Register();
        }

        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            if (IsConversationActive)
            {
                _queued.Enqueue(new PendingConversation { Title = title, Actor = actor, Conversant = conversant, EntryId = initialDialogueEntryID });
                return;
            }

            LuaTable record = DialogueDatabase.Element("Conversation", title);
            if (record == null)
            {
                Debug.LogWarning("Dialogue System: conversation '" + title + "' is not in the dialogue database; it runs with no lines");
            }
            LastConversationStarted = title;
            CurrentActor = actor;
            CurrentConversant = conversant;
            IsConversationActive = true;
            ConversationModel = new ConversationModel
            {
                ConversantInfo = MakeCharacterInfo(record, "Conversant", conversant, CharacterType.NPC)
            };
            int number = ++_conversationNumber;
            Debug.Log("Dialogue System: conversation '" + title + "' started");

            Send("OnConversationStart", actor);
            if (IsConversationActive && _conversationNumber == number)
            {
                CurrentConversation = new ConversationController(this, record);
                StartCoroutine(CurrentConversation.Play(initialDialogueEntryID));
            }
        }

        public void StopConversation()
        {
            if (!IsConversationActive)
            {
                return;
            }
            IsConversationActive = false;
            CurrentConversation = null;
            if (DialogueUI != null)
            {
                DialogueUI.HideResponses();
            }
            _conversationNumber++;
            Debug.Log("Dialogue System: conversation '" + LastConversationStarted + "' ended");
            Send("OnConversationEnd", CurrentActor);

            if (_queued.Count > 0 && !IsConversationActive)
            {
                PendingConversation next = _queued.Dequeue();
                StartConversation(next.Title, next.Actor, next.Conversant, next.EntryId);
            }
        }

        /// <summary>The cancel message of the dialogue UI: the line being shown ends now.</summary>
        private void OnCancelSubtitle(Subtitle subtitle)
        {
            if (CurrentConversation != null)
            {
                CurrentConversation.CancelSubtitle();
            }
        }

        /// <summary>The cancel message of the dialogue UI at the response menu: the conversation is cancelled.</summary>
        private void OnCancelResponseMenu()
        {
            if (IsConversationActive)
            {
                Send("OnConversationCancelled", CurrentActor);
                StopConversation();
            }
        }

        internal void Send(string message, object parameter)
        {
            List<GameObject> receivers = new List<GameObject>();
            AddReceiver(receivers, gameObject);
            AddReceiver(receivers, DialogueUI != null ? DialogueUI.gameObject : null);
            AddReceiver(receivers, CurrentActor != null ? CurrentActor.gameObject : null);
            AddReceiver(receivers, CurrentConversant != null ? CurrentConversant.gameObject : null);
            foreach (GameObject receiver in receivers)
            {
                if (receiver != null)
                {
                    receiver.SendMessage(message, parameter, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        private static void AddReceiver(List<GameObject> receivers, GameObject receiver)
        {
            if (receiver != null && !receivers.Contains(receiver))
            {
                receivers.Add(receiver);
            }
        }

        // A participant (or an entry's speaker) from the record's actor name, else the transform's name; the
        // shown name is the transform's OverrideActorName, else the actor record's Display_Name or Name.
        internal static CharacterInfo MakeCharacterInfo(LuaTable conversation, string field, Transform transform, CharacterType defaultType)
        {
            LuaString recordName = conversation != null ? conversation.GetValue(field) as LuaString : null;
            string actorName = recordName != null ? recordName.Text : transform != null ? transform.name : null;
            if (string.IsNullOrEmpty(actorName))
            {
                return null;
            }

            LuaTable actor = DialogueDatabase.Element("Actor", actorName);
            CharacterInfo info = new CharacterInfo
            {
                nameInDatabase = actorName,
                characterType = defaultType,
                Name = actorName
            };
            if (actor != null)
            {
                LuaValue isPlayer = actor.GetValue("IsPlayer");
                if (isPlayer != LuaNil.Nil)
                {
                    info.characterType = isPlayer.GetBooleanValue() ? CharacterType.PC : CharacterType.NPC;
                }
                LuaNumber id = actor.GetValue("ID") as LuaNumber;
                info.id = id != null ? (int)id.Number : 0;
                string displayName = actor.GetValue("Display_Name") is LuaString ? actor.GetValue("Display_Name").ToString() : actor.GetValue("Name") is LuaString ? actor.GetValue("Name").ToString() : null;
                if (!string.IsNullOrEmpty(displayName))
                {
                    info.Name = displayName;
                }
            }
            OverrideActorName overrideName = transform != null ? transform.GetComponent<OverrideActorName>() : null;
            if (overrideName != null && !string.IsNullOrEmpty(overrideName.overrideName))
            {
                info.Name = overrideName.overrideName;
            }
            return info;
        }
    }
}
