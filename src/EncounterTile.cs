/*
 * Map tile content that runs a dialogue encounter. Entering the tile on the map for the first time
 * stops the player and moves to a generated room, and entering that room starts the conversation
 * named in the saved data and marks the tile visited. In the room it also places a talk button
 * above the first enemy unit, and the button and the input manager's select event can both start
 * the conversation again. The button is hidden on selection changes and when a conversation
 * starts, and destroyed when leaving the room or destroying this component. The visited flag,
 * cleared flag and conversation title all live in the EncounterTileData exposed as SaveData.
 */
using Core = Derelicts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Derelicts
{
    public class EncounterTile : TileContents
    {
        public EncounterTile() : base() { }

        /// <summary>
        /// The SaveData setter casts to EncounterTileData, so assigning any other content data type
        /// throws.
        /// </summary>
        public EncounterTileData saveData;
        /// <summary>
        /// Stays null while no button exists; CreateTalkButton checks it to avoid making a second
        /// button.
        /// </summary>
        private GameObject _talkButton = null;

        public override TileContentData SaveData
        {
            get
            {
                return saveData;
            }
            set
            {
                saveData = (EncounterTileData)value;
            }
        }

        public bool IsCleared
        {
            get { return saveData.IsCleared; }
            set { saveData.IsCleared = value; }
        }

        /// <summary>
        /// Resetting the flag makes the next map entry transition to the room again, and the next
        /// room entry start the conversation again.
        /// </summary>
        public void ClearVisited()
        {
            saveData.HasBeenVisited = false;
        }

        public override void Initialize()
        {
            ContentId = "EncounterTile";
            base.Initialize();
        }

        /// <summary>
        /// The button is parented to the room canvas, not to this object, so it has to be destroyed
        /// separately.
        /// </summary>
        void OnDestroy()
        {
            if(_talkButton != null)
            {
                Destroy(_talkButton);
            }
        }

        /// <summary>
        /// Only on the first visit: the player is stopped and, unless a room scene is already
        /// active, a generated room is loaded for this tile's position.
        /// </summary>
        public override void OnEnterTile()
        {
            if (!saveData.HasBeenVisited)
            {
                // Start the scene transition immediately
                GameManager.Player.StopMoving();
                if (GameSceneManager.Instance.ActiveScene != ActiveScene.Room)
                {
                    GameSceneManager.Instance.TransitionToGeneratedRoom(Tile.Position, null);
                }
            }
        }

        public override void OnEnterRoom()
        {
            CreateTalkButton();

            // Start conversation on the first visit
            if (!saveData.HasBeenVisited)
            {
                StartConversation();
            }
        }

        public void StartConversation()
        {
            // Override the actor's name with the tile's portrait name
            OverrideActorName actorName = GetComponent<OverrideActorName>();
            if (actorName == null) actorName = gameObject.AddComponent<OverrideActorName>();
            // The tile's portrait name replaces the name shown for this object, which is passed as
            // the conversant.
            actorName.overrideName = Tile.GetPortraitName();

            // Start the conversation
            DialogueManager.StartConversation(saveData.ConversationTitle, GameManager.Player.transform, this.transform);
            // Visited is set as soon as the conversation starts, so later room entries do not
            // start it on their own; the talk button still can.
            saveData.HasBeenVisited = true;
        }

        /// <summary>
        /// Returns the view of the first enemy unit in combat order, or null when there are no
        /// enemies.
        /// </summary>
        private UnitView FindNPC()
        {
            foreach (var unit in CombatManager.Instance.Units)
            {
                if (unit.Team == CombatTeam.Enemy)
                {
                    return unit.View;
                }
            }
            return null;
        }

        private void CreateTalkButton()
        {
            // Returns early when a button already exists, when no prefab is set, or when there is
            // no enemy to place it above.
            if (_talkButton != null)
            {
                return;
            }
            if (UIManager.Instance.talkButtonPrefab != null)
            {
                UnitView npc = FindNPC();
                if (npc == null)
                {
                    // No NPCs, don't show button
                    return;
                }

                _talkButton = Instantiate(UIManager.Instance.talkButtonPrefab);
                RectTransform buttonRect = _talkButton.transform as RectTransform;
                Canvas sceneCanvas = UIManager.Instance.RoomCanvas;
                // Passing false keeps the prefab's local layout values relative to the canvas.
                buttonRect.SetParent(sceneCanvas.transform, false);

                // The label comes from the tile's TileNPC content when present; otherwise the
                // prefab's own text stays.
                var saveContents = Tile.GetContents<TileNPC>();
                if (saveContents != null)
                {
                    Text buttonText = buttonRect.GetChild(0).GetComponent<Text>();
                    if (buttonText != null)
                    {
                        buttonText.text = saveContents.ButtonText;
                    }
                }

                // Position the button in the middle of the screen above the NPC

                // Find the screen position of the NPC then map it into a relative screen position
                Vector3 followPos = npc.transform.position + npc.AdjustedHUDOffset;
                Vector3 newPos = CombatUIManager.Instance.BattlefieldCamera.WorldToViewportPoint(followPos);
                // Viewport coordinates run from 0 to 1, and screenScale turns them into anchored
                // canvas units. For example, (0.5, 0.8) with a scale of (1920, 1080) gives (960,
                // 864).
                Vector2 uiScalePos = new Vector2(newPos.x * CombatUIManager.Instance.screenScale.x, newPos.y * CombatUIManager.Instance.screenScale.y);
                buttonRect.anchoredPosition = uiScalePos;

                // Button click starts the conversation
                _talkButton.GetComponent<Button>().onClick.AddListener(StartConversation);
                // While the button is up, the select input also starts the conversation.
                // HideTalkButton, OnConversationStart and OnExitRoom remove this handler.
                Core.InputManager.Instance.onSelect += StartConversation;
            }
        }

        /// <summary>
        /// Shows the talk button when this tile's npc is selected, so it doesn't get in the way of other buttons
        /// </summary>
        public void ShowTalkButton()
        {
            if (_talkButton != null)
            {
                _talkButton.SetActive(true);
                Core.InputManager.Instance.onSelect += StartConversation;
            }
        }

        /// <summary>
        /// Hides the talk button when the a different enemy is selected, or nothing is selected
        /// </summary>
        public void HideTalkButton()
        {
            if (_talkButton != null)
            {
                _talkButton.SetActive(false);
                Core.InputManager.Instance.onSelect -= StartConversation;
            }
        }

        /// <summary>
        /// Hides the button and stops the select input from starting a second conversation while
        /// one is running.
        /// </summary>
        public void OnConversationStart(Transform actor)
        {
            if (_talkButton != null)
            {
                _talkButton.SetActive(false);
                Core.InputManager.Instance.onSelect -= StartConversation;
            }
        }

        public void OnConversationEnd(Transform actor)
        {
        }

        /// <summary>
        /// Unsubscribes even when no button exists; removing a handler that is not attached has no
        /// effect in C#.
        /// </summary>
        public override void OnExitRoom()
        {
            if (_talkButton != null)
            {
                Destroy(_talkButton);
                _talkButton = null;
            }
            Core.InputManager.Instance.onSelect -= StartConversation;
        }
    }
}
