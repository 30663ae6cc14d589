/*
 * The crew screen overlay, shared by the station's scanner and the ship's crew and inventory
 * buttons. It shows one crew member at a time in one of two pages: Character (abilities) or
 * Inventory (equipment and the shared inventory). The character panel, the skills panel and the
 * hand of the member's cards are on both pages. ShowCharacter and ShowInventory take the index of
 * the crew member, -1 keeping the one shown last; Hide deactivates the overlay and sets the mode to
 * Hidden, which is how the UI managers tell whether it is open. The ability details box beside the
 * ability buttons (with the ability's cards) and the confirm dialog for unsaved ability changes are
 * run from here as well. Next/previous character input switches members while the overlay is open,
 * asking first about unsaved ability changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class CrewUI : MonoBehaviour
    {
        public enum UIMode
        {
            Hidden,
            Character,
            Inventory
        }

        public CharacterPanel characterPanel;
        public SkillsPanel skillsPanel;
        public AbilityPanel abilityPanel;
        public EquipmentPanel equipmentPanel;
        public InventoryPanel inventoryPanel;
        public HandPanel handPanel;
        public DetailsPanel detailsPanel;
        public GameObject confirmDialogPrefab;

        private static CrewUI _instance;

        private Canvas _canvas;
        private ConfirmDialog _confirmDialog;
        private int _characterIndex;
        private bool _isHandInitialized;
        private bool _inputHooked;

        #region Properties

        public static CrewUI Instance
        {
            get
            {
                if (_instance == null) { _instance = FindObjectOfType<CrewUI>(); }
                return _instance;
            }
        }

        public UIMode Mode { get; private set; } = UIMode.Hidden;

        public bool IsVisible
        {
            get { return Mode != UIMode.Hidden; }
        }

        public CharacterPanel CharacterPanel
        {
            get { return characterPanel; }
        }

        public SkillsPanel SkillsPanel
        {
            get { return skillsPanel; }
        }

        public AbilityPanel AbilityPanel
        {
            get { return abilityPanel; }
        }

        public HandPanel HandPanel
        {
            get { return handPanel; }
        }

        public DetailsPanel DetailsPanel
        {
            get { return detailsPanel; }
        }

        /// <summary>
        /// The canvas the overlay is drawn on; pop-ups such as the specialization panel are parented
        /// to it.
        /// </summary>
        public Canvas Canvas
        {
            get { return _canvas; }
        }

        #endregion

        #region Unity

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (this != _instance)
            {
                Destroy(gameObject);
                return;
            }

            Transform t = transform;
            while (t != null && _canvas == null)
            {
                _canvas = t.GetComponent<Canvas>();
                t = t.parent;
            }

            if (detailsPanel != null)
            {
                detailsPanel.Hide();
            }

            // The crew's own inventory lets items be used (double click); the shop's does not.
            if (inventoryPanel != null)
            {
                inventoryPanel.EnableItemUse = true;
            }
        }

        private void Start()
        {
            // The overlay starts closed; it is activated by whoever opens it.
            if (Mode == UIMode.Hidden)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            if (!_inputHooked && InputManager.HasInstance)
            {
                InputManager.Instance.AddListener(InputManager.InventoryActions.NextCharacter, OnNextCharacterButton);
                InputManager.Instance.AddListener(InputManager.InventoryActions.PreviousCharacter, OnPreviousCharacterButton);
                _inputHooked = true;
            }
        }

        private void OnDisable()
        {
            if (_inputHooked && InputManager.HasInstance)
            {
                InputManager.Instance.RemoveListener(InputManager.InventoryActions.NextCharacter, OnNextCharacterButton);
                InputManager.Instance.RemoveListener(InputManager.InventoryActions.PreviousCharacter, OnPreviousCharacterButton);
            }
            _inputHooked = false;
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        #endregion

        #region Pages

        public void ShowCharacter(int index)
        {
            Show(UIMode.Character, index);
        }

        public void ShowInventory(int index)
        {
            Show(UIMode.Inventory, index);
        }

        public void Hide()
        {
            DragAndDropHandler.Instance.CancelDrag();
            HideDetails();
            Mode = UIMode.Hidden;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the current page again from the game state, after changes that affect the crew
        /// member's stats or cards.
        /// </summary>
        public void Refresh()
        {
            if (Mode == UIMode.Hidden)
            {
                return;
            }
            UpdatePages();
        }

        /// <summary>
        /// Lays out the current crew member's cards in the hand panel.
        /// </summary>
        public void UpdateCards()
        {
            var character = GetCurrentCharacter();
            if (character == null || handPanel == null)
            {
                return;
            }

            if (!_isHandInitialized)
            {
                handPanel.Initialize(false);
                handPanel.IsActive = true;
                _isHandInitialized = true;
            }
            handPanel.ShowHand(new Hand(character.GetAllCards()));
            handPanel.LayoutCards(false);
        }

        public Character GetCurrentCharacter()
        {
            var characters = GameManager.State.Characters;
            if (characters.Count == 0)
            {
                return null;
            }
            _characterIndex = Mathf.Clamp(_characterIndex, 0, characters.Count - 1);
            return characters[_characterIndex];
        }

        private void Show(UIMode mode, int index)
        {
            if (GameManager.State.Characters.Count == 0)
            {
                Debug.LogWarning("CrewUI: there is no crew to show");
                return;
            }

            if (index >= 0)
            {
                _characterIndex = index;
            }

            gameObject.SetActive(true);
            HideDetails();
            Mode = mode;

            bool characterPage = (mode == UIMode.Character);
            abilityPanel.gameObject.SetActive(characterPage);
            equipmentPanel.gameObject.SetActive(!characterPage);
            inventoryPanel.gameObject.SetActive(!characterPage);

            UpdatePages();
        }

        private void UpdatePages()
        {
            var character = GetCurrentCharacter();
            if (character == null)
            {
                return;
            }

            characterPanel.SetCharacter(character);
            skillsPanel.SetCharacter(character);

            if (Mode == UIMode.Character)
            {
                abilityPanel.SetCharacter(character);
            }
            else if (Mode == UIMode.Inventory)
            {
                equipmentPanel.SetInventory(character.Inventory);
                if (inventoryPanel.Inventory != GameManager.State.Inventory)
                {
                    inventoryPanel.SetInventory(GameManager.State.Inventory, 0);
                }
                inventoryPanel.Show();
            }

            UpdateCards();
        }

        public void OnNextCharacterButton()
        {
            ChangeCharacter(1);
        }

        public void OnPreviousCharacterButton()
        {
            ChangeCharacter(-1);
        }

        private void ChangeCharacter(int step)
        {
            int count = GameManager.State.Characters.Count;
            if (Mode == UIMode.Hidden || count < 2)
            {
                return;
            }

            Action change = () =>
            {
                DragAndDropHandler.Instance.CancelDrag();
                HideDetails();
                _characterIndex = (_characterIndex + step + count) % count;
                UpdatePages();
            };

            if (abilityPanel.HasUnsavedChanges())
            {
                ShowConfirmDialog("Abilities Updated",
                    "You have unfinished ability changes.\nDo you want to keep the changes?",
                    "APPLY", "CANCEL",
                    (result) =>
                    {
                        if (result)
                        {
                            abilityPanel.ApplyChanges();
                        }
                        else
                        {
                            abilityPanel.CancelChanges();
                        }
                        change();
                    });
            }
            else
            {
                change();
            }
        }

        #endregion

        #region Details

        /// <summary>
        /// Shows the ability's name and text at the crew member's rank (rank 1 for an ability not
        /// learned yet) beside the anchor, with the cards the ability gives at that rank; cards not
        /// selected for the deck are shown disabled.
        /// </summary>
        public void ShowAbilityDetails(CharacterAbility ability, RectTransform anchor)
        {
            var character = GetCurrentCharacter();
            if (ability == null || character == null)
            {
                return;
            }

            int rank = character.GetAbilityRank(ability);
            int shownRank = Mathf.Max(rank, 1);
            detailsPanel.SetDetails(ability.Name.ToUpper(), ability.GetDescription(shownRank));

            var hand = detailsPanel.HandPanel;
            if (hand != null)
            {
                var cards = new List<Card>();
                int numCards = ability.GetNumberOfCards(shownRank);
                for (int i = 0; i < numCards; i++)
                {
                    Card card = Card.CreateInstance(ability.CardId);
                    card.Source = ability;
                    card.Character = character;
                    card.Description = CharacterAbility.GetTextForRank(card.Description, shownRank);
                    card.Description = ability.ExpandValues(card.Description, shownRank, true);
                    card.Description = card.ExpandValues(card.Description, character.Stats, true);
                    card.AbilityRank = shownRank;
                    cards.Add(card);
                }

                hand.Initialize(false);
                hand.ShowHand(cards.Count > 0 ? new Hand(cards) : null);
                hand.LayoutCards(false);

                OwnedAbility owned;
                if (rank > 0 && character.Abilities.TryGetValue(ability.DatabaseID.ToString(), out owned))
                {
                    var cardPanels = hand.CardPanels;
                    for (int i = 0; i < cardPanels.Count; i++)
                    {
                        cardPanels[i].SetEnabled(i < owned.numCardsSelected);
                    }
                }
            }

            detailsPanel.SetRightSide(true);
            detailsPanel.ShowConnector(true);

            if (anchor != null)
            {
                var corners = new Vector3[4];
                anchor.GetWorldCorners(corners);
                // Corners come bottom-left, top-left, top-right, bottom-right: the middle of the
                // anchor's right edge.
                MoveDetails((corners[2] + corners[3]) / 2);
            }

            detailsPanel.Show();
        }

        public void HideDetails()
        {
            if (detailsPanel != null)
            {
                detailsPanel.Hide();
            }
        }

        /// <summary>
        /// Moves the details box to a world position, converted to the canvas position the box is
        /// placed by.
        /// </summary>
        public void MoveDetails(Vector3 worldPosition)
        {
            RectTransform canvasRect = _canvas.transform as RectTransform;

            Vector3 onScreen;
            if (_canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                onScreen = _canvas.worldCamera.WorldToScreenPoint(worldPosition);
            }
            else
            {
                onScreen = RectTransformUtility.WorldToScreenPoint(null, worldPosition);
            }

            var position = new Vector2((onScreen.x / Screen.width) * canvasRect.rect.width,
                (onScreen.y / Screen.height) * canvasRect.rect.height);
            RectTransform detailsRect = detailsPanel.transform as RectTransform;
            detailsRect.anchoredPosition = position;
        }

        #endregion

        #region Confirm dialog

        /// <summary>
        /// Asks a yes/no question over the crew screen; onResult gets true for the confirm button.
        /// </summary>
        public void ShowConfirmDialog(string title, string text, string confirmLabel, string cancelLabel, Action<bool> onResult)
        {
            if (_confirmDialog == null)
            {
                _confirmDialog = Instantiate(confirmDialogPrefab).GetComponent<ConfirmDialog>();
                _confirmDialog.transform.SetParent(_canvas.transform, false);
            }

            _confirmDialog.transform.SetAsLastSibling();
            _confirmDialog.Title = title;
            _confirmDialog.Details = text;
            _confirmDialog.ConfirmButtonText = confirmLabel;
            _confirmDialog.CancelButtonText = cancelLabel;
            _confirmDialog.Show(onResult);
        }

        #endregion
    }
}
