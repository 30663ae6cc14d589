/*
 * Extends the TextMeshPro dialogue UI so conversations feed a scrolling log, alerts go through a
 * custom popup, and speaker portraits come from the crew leader or from a randomly chosen tile
 * portrait. Start registers two Lua functions and records the subtitle timing settings. The
 * conversation handlers then hook input when a conversation starts, add each line to the scroll
 * area, and speed up subtitles when a line is cancelled. That speed-up is undone on the next
 * player line or the next conversation start. At the end, input hooks are removed and the UI locks
 * released. The cancel message and parameter are set by the line and response-menu handlers and
 * read by OnConversationCancel's button handler, OnCancelButton.
 */
using UnityEngine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.TextMeshPro;
using TMPro;

namespace Derelicts
{
    public class DerelictsDialogueUI : TextMeshProDialogueUI
    {
        public Canvas dialogueCanvas;
        public ConversationScrollArea conversationArea;
        /// <summary>
        /// Actor id compared with subtitle.speakerInfo.id; matching lines are centered in the log
        /// and keep the NPC portrait and name that were shown before the subtitle.
        /// </summary>
        public int narratorId;
        public GameObject PCPanel;
        public GameObject NPCPanel;
        public AlertPopup alertPopup;
        public CreditsDisplay creditPanel;
        /// <summary>
        /// Duration in seconds that ShowAlert uses for every alert, whatever duration the caller
        /// passes.
        /// </summary>
        public float minAlertTime;
        public BarkUI barkUI = null;

        /// <summary>
        /// Set by OnConversationRestart; the next OnConversationEnd then skips closing the scroll
        /// area and raising DialogueEnded, and clears the flag.
        /// </summary>
        private bool _restartConversation;

        /// <summary>
        /// Name of the method sent through DialogueManager's SendMessage when cancel is pressed;
        /// null between conversations, so cancel does nothing then.
        /// </summary>
        private string _cancelMessage;
        private object _cancelParameter;

        /// <summary>
        /// Captured in Start so the values forced by OnConversationLineCancelled (1000 chars per
        /// second, zero minimum seconds) can be put back.
        /// </summary>
        private float _originalSubtitleCPS;
        private float _originalSubtitleDelay;

        /// <summary>
        /// Set by RemoveNPCsAfterConversation and consumed once by OnConversationEnd.
        /// </summary>
        private bool _removeNPCAfterConversation;

        private string _randomNPCName;

        public static DerelictsDialogueUI Instance
        {
            get
            {
                // Returns null when there is no DialogueManager or when its dialogue UI is not
                // this type, because of the "as" cast.
                return DialogueManager.HasInstance ? DialogueManager.Instance.DialogueUI as DerelictsDialogueUI : null;
            }
        }

        /// <summary>
        /// When true, both ShowAlert and ShowAlertTimed drop the message without showing anything.
        /// </summary>
        public bool MuteAlerts
        {
            set;
            get;
        }

        public override void Start()
        {
            base.Start();
            // The lambda only supplies the MethodInfo, so its arguments are placeholders. The
            // parameter is a double because Lua numbers arrive as doubles.
            Lua.RegisterFunction("ShowAlertTimed", this, SymbolExtensions.GetMethodInfo(() => ShowAlertTimed(string.Empty, 0)));

            // The existing binding is removed first so the name points at this class's version
            // instead.
            Lua.UnregisterFunction("SetQuestEntryState");
            Lua.RegisterFunction("SetQuestEntryState", this, SymbolExtensions.GetMethodInfo(() => SetQuestEntryState(string.Empty, 0, string.Empty)));

            // Reads DialogueManager.Instance directly, so a DialogueManager must exist when Start
            // runs.
            _originalSubtitleCPS = DialogueManager.Instance.displaySettings.subtitleSettings.subtitleCharsPerSecond;
            _originalSubtitleDelay = DialogueManager.Instance.displaySettings.subtitleSettings.minSubtitleSeconds;
        }

        public void RemoveNPCsAfterConversation()
        {
            _removeNPCAfterConversation = true;
        }


        /// <summary>
        /// For example, entry 3 gives "Entry_3".
        /// </summary>
        private string GetEntryFieldName(int entryNumber)
        {
            return string.Format("Entry_{0}", entryNumber);
        }

        /// <summary>
        /// For example, entry 2 gives "Entry_2_State", the quest field written by
        /// SetQuestEntryState.
        /// </summary>
        private string GetEntryStateFieldName(int entryNumber)
        {
            return string.Format("Entry_{0}_State", entryNumber);
        }

        /// <summary>
        /// The entry number is truncated by the int cast, so 2.9 sets entry 2. The method writes
        /// the state field, refreshes the quest tracker, and calls OnQuestEntryStateChange if a
        /// DialogueSystemEvents component is present. An unknown quest only logs a warning, and
        /// only when warnings are enabled.
        /// </summary>
        public void SetQuestEntryState(string questTitle, double entryNumber, string state)
        {
            if (DialogueLua.DoesTableElementExist("Quest", questTitle))
            {
                DialogueLua.SetQuestField(questTitle, GetEntryStateFieldName((int)entryNumber), state);
                DialogueManager.SendUpdateTracker();
                var dialogueEvents = DialogueManager.Instance.GetComponent<DialogueSystemEvents>();
                if (dialogueEvents != null)
                {
                    dialogueEvents.OnQuestEntryStateChange(questTitle, (int)entryNumber);
                }
            }
            else if (DialogueDebug.LogWarnings)
            {
                Debug.LogWarning("Dialogue System: Quest '" + questTitle + "' doesn't exist. Can't set entry " + (int)entryNumber + " state to " + state);
            }
        }

        //This is the alert function that takes an explicit duration
        public override void ShowAlert(string message, float duration)
        {
            if (MuteAlerts)
                return;

            //'duration' is ignored; alerts are always shown for minAlertTime
            alertPopup.ShowText(message, minAlertTime);
        }

        /// <summary>
        /// Unlike ShowAlert, this method honors the duration it is given, cast from the Lua double
        /// to float.
        /// </summary>
        public void ShowAlertTimed(string message, double duration)
        {
            if (MuteAlerts)
                return;

            alertPopup.ShowText(message, (float)duration);
        }

        /// <summary>
        /// The NPC portrait and name are captured before base.ShowSubtitle overwrites them, so they
        /// can be restored afterwards for narrator lines and random-tile NPCs.
        /// </summary>
        public override void ShowSubtitle(Subtitle subtitle)
        {
            //We're going to get wonky with these sprites.
            Sprite npcPortrait = dialogue.npcSubtitle.portraitImage.sprite;
            string npcName = dialogue.npcSubtitle.portraitName.text;
            // An empty TileNPCTags value marks an ordinary actor; any other value marks an NPC
            // whose identity comes from the current tile.
            string randomNPCTags = DialogueLua.GetActorField(subtitle.speakerInfo.nameInDatabase, "TileNPCTags").AsString;
            if (subtitle.speakerInfo.characterType == CharacterType.NPC && (randomNPCTags != string.Empty))
            {
                // The tile's portrait name replaces the name the base call would show for this
                // NPC.
                npcName = GameManager.Player.CurrentTile.GetPortraitName();
            }

            //Call the base function
            base.ShowSubtitle(subtitle);

            //Change the image & color if this is our narrator, or the player
            if (subtitle.speakerInfo.characterType == CharacterType.NPC && (randomNPCTags != string.Empty))
            {
                dialogue.npcSubtitle.portraitName.text = npcName;
            }
            // Narrator lines put back the captured NPC portrait and name, so the conversant's
            // panel stays unchanged while the narrator speaks.
            if (subtitle.speakerInfo.id == narratorId)
            {
                dialogue.npcSubtitle.portraitImage.sprite = npcPortrait;
                dialogue.npcSubtitle.portraitName.text = npcName;
            }
            else if (subtitle.speakerInfo.characterType == CharacterType.PC)
            {
                // Without a GameManager or a leader, the portrait and name set by the base call
                // stay in place.
                if (!GameManager.HasInstance)
                    return;

                Character c = GameManager.State.GetLeader();
                if (c == null)
                    return;

                dialogue.pcSubtitle.portraitImage.sprite = c.Portrait;
                dialogue.pcSubtitle.portraitName.text = c.Name;
            }
        }

        public void OnConversationStart(Transform actor)
        {
            // Automatic focus on response buttons is enabled only while a controller is the active
            // input.
            autoFocus = InputManager.Instance.IsControllerActive;

            // Clears any skip mode and fast subtitle timing left over from a previous
            // conversation.
            conversationArea.SkipAhead = false;
            DialogueManager.Instance.displaySettings.subtitleSettings.subtitleCharsPerSecond = _originalSubtitleCPS;
            DialogueManager.Instance.displaySettings.subtitleSettings.minSubtitleSeconds = _originalSubtitleDelay;
            PCPanel.SetActive(true);
            NPCPanel.SetActive(true);

            if (InputManager.HasInstance)
            {
                // These handlers are removed in OnConversationEnd.
                InputManager.Instance.onCancel += OnCancelButton;
                InputManager.Instance.AddListener(InputManager.RoomActions.MoveUp, MoveResponseUp);
                InputManager.Instance.AddListener(InputManager.RoomActions.MoveDown, MoveResponseDown);
            }

            if (UIManager.HasInstance)
            {
                UIManager.Instance.LockRoomUI(); //Lock out the room cursor
                UIManager.Instance.Lock();      //Lock out our input while we're in menus
            }

            //Set the player's side to be the crew leader
            Character leader = GameManager.State.GetLeader();
            dialogue.pcSubtitle.portraitImage.sprite = leader.Portrait;
            dialogue.pcSubtitle.portraitName.text = leader.Name;

            //Set the Portrait of the NPC; Override with a random glyph if flagged
            CharacterInfo conversantInfo = DialogueManager.Instance.ConversationModel.ConversantInfo;
            if (conversantInfo != null)
            {
                string randomNPCTags = DialogueLua.GetActorField(conversantInfo.nameInDatabase, "TileNPCTags").AsString;
                // A random NPC's portrait path is picked once per encounter and stored in the
                // encounter's save data, so repeat conversations on the same tile show the same
                // face. If the tile has no encounter, the path stays null.
                if (randomNPCTags != string.Empty)
                {
                    EncounterTile encounter = GameManager.Player.CurrentTile.GetContents<EncounterTile>();
                    string randomNPCPortraitPath = null;
                    if (encounter != null)
                    {
                        if (string.IsNullOrEmpty(encounter.saveData.RandomNPCPortraitPath))
                        {
                            randomNPCPortraitPath = CharacterPortrait.GetRandomPortraitPath(randomNPCTags);
                            encounter.saveData.RandomNPCPortraitPath = randomNPCPortraitPath;
                        }
                        else
                        {
                            randomNPCPortraitPath = encounter.saveData.RandomNPCPortraitPath;
                        }
                    }
                    Texture2D texture = CharacterPortrait.GetPortrait(randomNPCPortraitPath);
                    dialogue.npcSubtitle.portraitImage.sprite = UITools.CreateSprite(texture);
                    dialogue.npcSubtitle.portraitName.text = GameManager.Player.CurrentTile.GetPortraitName();

                    //Set the Char file to be ready if they log their thing
                    conversantInfo.Name = GameManager.Player.CurrentTile.GetPortraitName();
                    conversantInfo.portrait = texture;
                }
                else
                {
                    dialogue.npcSubtitle.portraitImage.sprite = UITools.CreateSprite(conversantInfo.portrait);
                    dialogue.npcSubtitle.portraitName.text = conversantInfo.Name;
                }

                //Get any flip data
                UnityEngine.UI.UIFlippable flipper = dialogue.npcSubtitle.portraitImage.GetComponent<UnityEngine.UI.UIFlippable>();
                if (flipper != null)
                {
                    // Horizontal is the inverse of the actor's FlipPortrait field: FlipPortrait
                    // true leaves the image unflipped.
                    flipper.Horizontal = !DialogueLua.GetActorField(conversantInfo.nameInDatabase, "FlipPortrait").AsBool;
                }
            }
        }

        /// <summary>
        /// Moves the UI selection to the current button's upward navigation neighbor. It does
        /// nothing if nothing is selected, the selection is not a Button, or there is no neighbor.
        /// </summary>
        private void MoveResponseUp()
        {
            UnityEngine.GameObject currentSelection = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            if (currentSelection != null)
            {
                UnityEngine.UI.Button btn = currentSelection.GetComponent<UnityEngine.UI.Button>();
                if (btn != null)
                {
                    UnityEngine.UI.Selectable newSelection = btn.FindSelectableOnUp();
                    if (newSelection != null)
                    {
                        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(newSelection.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Same as MoveResponseUp but follows the downward navigation neighbor.
        /// </summary>
        private void MoveResponseDown()
        {
            UnityEngine.GameObject currentSelection = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            if (currentSelection != null)
            {
                UnityEngine.UI.Button btn = currentSelection.GetComponent<UnityEngine.UI.Button>();
                if (btn != null)
                {
                    UnityEngine.UI.Selectable newSelection = btn.FindSelectableOnDown();
                    if (newSelection != null)
                    {
                        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(newSelection.gameObject);
                    }
                }
            }
        }

        public void OnConversationLine(Subtitle subtitle)
        {
            // The cancel target is set before the empty-text check, so cancel still reaches the
            // current subtitle even when no log line is added.
            _cancelMessage = "OnCancelSubtitle";
            _cancelParameter = subtitle;

            if (subtitle == null || string.IsNullOrEmpty(subtitle.formattedText.text))
                return;

            var line = new ConversationLine();
            line.text = subtitle.formattedText.text;

            //Player portion lines are left aligned by default
            if (subtitle.speakerInfo.characterType == CharacterType.PC)
            {
                // A player line ends skip mode and restores normal subtitle timing.
                conversationArea.SkipAhead = false;
                DialogueManager.Instance.displaySettings.subtitleSettings.subtitleCharsPerSecond = _originalSubtitleCPS;
                DialogueManager.Instance.displaySettings.subtitleSettings.minSubtitleSeconds = _originalSubtitleDelay;
                line.alignment = TextAnchor.MiddleLeft;
            }
            //Narrator portions are centered by default
            else if (subtitle.speakerInfo.id == narratorId)
            {
                line.alignment = TextAnchor.MiddleCenter;
            }
            //Everything else is right-aligned by default
            else
            {
                line.alignment = TextAnchor.MiddleRight;
            }

            line.dialogue = subtitle.dialogueEntry;
            conversationArea.ShowConversationLine(line);
        }

        public void OnConversationResponseMenu(Response[] responses)
        {
            // While a response menu is open, cancel sends OnCancelResponseMenu with no argument.
            _cancelMessage = "OnCancelResponseMenu";
            _cancelParameter = null;
        }

        /// <summary>
        /// Enters skip mode. At 1000 chars per second with no minimum time, the following lines
        /// pass almost at once until a player line or a new conversation resets the timing.
        /// </summary>
        public void OnConversationLineCancelled(Subtitle subtitle)
        {
            conversationArea.SkipAhead = true;
            DialogueManager.Instance.displaySettings.subtitleSettings.subtitleCharsPerSecond = 1000f;
            DialogueManager.Instance.displaySettings.subtitleSettings.minSubtitleSeconds = 0;
        }

        public void OnConversationEnd(Transform actor)
        {
            _cancelMessage = null;
            _cancelParameter = null;

            if (InputManager.HasInstance)
            {
                InputManager.Instance.onCancel -= OnCancelButton;
                InputManager.Instance.RemoveListener(InputManager.RoomActions.MoveUp, MoveResponseUp);
                InputManager.Instance.RemoveListener(InputManager.RoomActions.MoveDown, MoveResponseDown);
            }

            // On a restart, the log and the DialogueEnded event are left alone so the conversation
            // continues in the same view.
            if (!_restartConversation)
            {
                conversationArea.EndConversation();
                Events.DialogueEnded();
            }
            _restartConversation = false;

            if (_removeNPCAfterConversation)
            {
                // Removes enemy units once, then clears the flag so later conversations do not
                // repeat it.
                CombatManager.Instance.RemoveEnemyUnits();
                _removeNPCAfterConversation = false;
            }

            if (UIManager.HasInstance)
            {
                UIManager.Instance.UnlockRoomUI(); //Releases the room cursor
                UIManager.Instance.Unlock();      //Unlocks our input after we're done in the menus
            }
        }

        /// <summary>
        /// Closes the log, raises DialogueEnded and releases the UI locks without checking the
        /// restart flag.
        /// </summary>
        public void OnConversationCancelled(Transform actor)
        {
            conversationArea.EndConversation();
            Events.DialogueEnded();

            if (UIManager.HasInstance)
            {
                UIManager.Instance.UnlockRoomUI(); //Releases the room cursor
                UIManager.Instance.Unlock();      //Unlocks our input after we're done in the menus
            }
        }

        public void OnConversationRestart()
        {
            _restartConversation = true;
        }

        public void OnCancelButton()
        {
            if (_cancelMessage != null)
            {
                // DontRequireReceiver means the message is dropped silently if no component
                // handles it.
                DialogueManager.Instance.SendMessage(_cancelMessage, _cancelParameter, SendMessageOptions.DontRequireReceiver);
            }
        }


    }
}
