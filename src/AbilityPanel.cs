/*
 * Edits one character's ability ranks and selected-card counts, with a cancel/apply step.
 * SetCharacter rebuilds the grid from the database through ResetAbilities. Clicks come back
 * through OnAbilityButton, OnAddCard and OnRemoveCard, which change the character directly after
 * EnsureBackup has taken a deep snapshot of Abilities on the first edit. Cancel puts the snapshot
 * back and rebuilds; Apply only drops it, so a non-null backup is the unsaved-changes flag, and
 * the pulsing cancel/apply buttons are shown along with it. Choosing a specialization opens a
 * separate panel and disables the top menu and the hand panel until its callback runs.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class AbilityPanel : MonoBehaviour
    {
        public CharacterAbilityLayout abilityLayout;
        public TextMeshProUGUI abilityPointsText;
        public Button cancelButton;
        public Button applyButton;
        public GameObject specializationPanelPrefab;

        private Character _character;
        // Deep copy of the original set of abilities, for undo operations
        private Dictionary<string, OwnedAbility> _backup;

        /// <summary>
        /// Looping colour tweens on the cancel/apply backgrounds; they are null whenever they are
        /// not running.
        /// </summary>
        private Tweener _cancelTweener;
        private Tweener _applyTweener;

        private void Awake()
        {
        }

        public bool HasUnsavedChanges()
        {
            // True from the first edit until Cancel, Apply or SetCharacter.
            return (_backup != null);
        }

        public void SetCharacter(Character character)
        {
            _character = character;
            _backup = null;
            // A character with no class gets an empty grid and no cancel/apply buttons.
            if (character.Class == null)
            {
                abilityLayout.ResetButtons();
                SetApplyButtonsActive(false);
            }
            else
            {
                ResetAbilities();
            }
        }

        private void ResetAbilities()
        {
            // Class-tree abilities are sorted by level and then by name. The first ability of each
            // level is flagged newLevel, and because lastLevel starts at 0 the very first ability
            // counts as new. The last argument unlocks the slot once the character's level has
            // reached the ability's level.
            var abilities = from db in Database.Instance.GetEntries<CharacterAbility>()
                            where (db.Tree.Equals(_character.Class.AbilityTree))
                            orderby db.Level, db.Name
                            select db;
            int lastLevel = 0;
            foreach (CharacterAbility ability in abilities)
            {
                bool newLevel = (ability.Level != lastLevel);
                abilityLayout.SetAbility(ability.Level, newLevel, ability, _character.GetAbilityRank(ability), (ability.Level <= _character.Level));
                lastLevel = ability.Level;
            }

            // Specialization abilities are sorted by level only and never start a new level row.
            if (_character.Specialization != null)
            {
                abilities = from db in Database.Instance.GetEntries<CharacterAbility>()
                            where (db.Tree.Equals(_character.Specialization))
                            orderby (db.Level)
                            select db;

                foreach (CharacterAbility ability in abilities)
                {
                    abilityLayout.SetAbility(ability.Level, false, ability, _character.GetAbilityRank(ability), (ability.Level <= _character.Level));
                }
            }
            else
            {
                // With no specialization, slots for levels 4 to 10 are cleared, and then level 4
                // gets a placeholder: rank -1 (choose) if the character is level 4 or higher,
                // otherwise rank -2 (locked). AbilityButton turns these ranks into the prompt
                // text.
                for (int i = 4; i <= 10; i++)
                {
                    abilityLayout.SetAbility(i, false, null, 0, false);
                }

                if (_character.Level >= 4)
                {
                    abilityLayout.SetAbility(4, false, null, -1, true);
                }
                else
                {
                    abilityLayout.SetAbility(4, false, null, -2, false);
                }
            }

            abilityPointsText.text = UIHelpers.Pluralize(_character.GetAvailableAbilityPoints(), "ABILITY POINT", true);
            // A rebuild always hides the cancel/apply buttons, including the rebuild after a
            // specialization is chosen.
            SetApplyButtonsActive(false);
        }

        public void SetApplyButtonsActive(bool active)
        {
            // The buttons' parent objects are shown and hidden, and their Image components are
            // what pulse.
            cancelButton.transform.parent.gameObject.SetActive(active);
            applyButton.transform.parent.gameObject.SetActive(active);
            if (active)
            {
                // Each tween is created only once per activation, so repeated calls with true do
                // not stack tweens. It yoyos forever between the current colour and this
                // blue-grey, taking 1 second each way.
                var color = new Color(0.4f, 0.5f, 0.6f);
                if (_cancelTweener == null)
                {
                    var img = cancelButton.transform.parent.GetComponent<Image>();
                    _cancelTweener = img.DOColor(color, 1f).SetLoops(-1, LoopType.Yoyo);
                }

                if (_applyTweener == null)
                {
                    var img = applyButton.transform.parent.GetComponent<Image>();
                    _applyTweener = img.DOColor(color, 1f).SetLoops(-1, LoopType.Yoyo);
                }
            }
            else
            {
                if (_cancelTweener != null)
                {
                    // Killed with completion and set to null so that the next activation builds a
                    // fresh tween.
                    _cancelTweener.Kill(true);
                    _cancelTweener = null;
                }

                if (_applyTweener != null)
                {
                    _applyTweener.Kill(true);
                    _applyTweener = null;
                }
            }
        }

        public void CancelChanges()
        {
            // The live dictionary is replaced by the deep copy rather than reverted in place.
            _character.Abilities = _backup;
            _backup = null;
            ResetAbilities();
        }

        public void ApplyChanges()
        {
            // The edits are already on the character, so applying only drops the backup and
            // refreshes the crew UI.
            _backup = null;
            SetApplyButtonsActive(false);
            CrewUI.Instance.Refresh();
        }

        private void SelectSpecialization()
        {
            // Whichever of the two UI managers exists takes care of the top menu.
            if (BaseUIManager.HasInstance)
            {
                BaseUIManager.Instance.EnableTopMenu(false);
            }
            else
            {
                UIManager.Instance.EnableTopMenu(false);
            }
            CrewUI.Instance.HandPanel.IsActive = false;

            var panel = Instantiate(specializationPanelPrefab).GetComponent<AbilitySpecializationPanel>();
            panel.transform.SetParent(CrewUI.Instance.Canvas.transform, false);
            // The panel calls OnSpecializationSelected back with itself and the chosen tree id.
            panel.Show(OnSpecializationSelected);
        }

        private void OnSpecializationSelected(AbilitySpecializationPanel panel, string abilityTreeId)
        {
            if (BaseUIManager.HasInstance)
            {
                BaseUIManager.Instance.EnableTopMenu(true);
            }
            else
            {
                UIManager.Instance.EnableTopMenu(true);
            }
            CrewUI.Instance.HandPanel.IsActive = true;

            // An empty id means the panel was dismissed. A chosen specialization is set without
            // EnsureBackup, so CancelChanges does not undo it.
            if (!string.IsNullOrEmpty(abilityTreeId))
            {
                _character.Specialization = new DatabaseEntryRef<AbilityTree>(ID.GetID(abilityTreeId));
                ResetAbilities();
            }

            panel.Hide();
        }

        public void OnAbilityButton(AbilityButton button)
        {
            AudioManager.PlayUISound("Ability Button");
            // Rank -1 marks the choose-specialization placeholder rather than a real ability.
            if (button.GetRank() == -1)
            {
                SelectSpecialization();
            }
            else
            {
                CharacterAbility ability = button.GetAbility();
                if (_character.CanUpgradeAbility(ability))
                {
                    // The snapshot must be taken before the first change, or Cancel would restore
                    // an already edited state.
                    EnsureBackup();
                    int rank = _character.GetAbilityRank(ability);
                    _character.SetAbilityRank(ability, rank + 1);

                    // The owned entry is looked up by the ability's DatabaseID string after
                    // SetAbilityRank has run.
                    OwnedAbility owned = _character.Abilities[ability.DatabaseID.ToString()];
                    // If every card GetNumberOfCards gave for the old rank was selected, the new
                    // card is selected automatically. For example, a count of 2 with 2 selected
                    // becomes 3 selected after the upgrade, but 1 selected stays at 1.
                    if (owned.numCardsSelected == ability.GetNumberOfCards(rank))
                    {
                        owned.numCardsSelected++;
                    }

                    // Hiding and then showing the details refreshes them for the new rank.
                    CrewUI.Instance.HideDetails();
                    CrewUI.Instance.ShowAbilityDetails(button.GetAbility(), (RectTransform)button.transform);
                    abilityPointsText.text = UIHelpers.Pluralize(_character.GetAvailableAbilityPoints(), "ABILITY POINT", true);
                    // Passing upgrade true makes the button animate the newly filled dot.
                    button.SetAbility(ability, _character.GetAbilityRank(ability), true);
                    SetApplyButtonsActive(true);
                }
            }
        }

        public void OnAddCard(AbilityButton button)
        {
            CharacterAbility ability = button.GetAbility();
            OwnedAbility owned = _character.Abilities[ability.DatabaseID.ToString()];
            // Selection is capped at GetNumberOfCards for the current rank and spends no points.
            if (owned.numCardsSelected < ability.GetNumberOfCards(owned.rank))
            {
                EnsureBackup();
                owned.numCardsSelected++;
                UpdateSelectedCards(owned.numCardsSelected);
                SetApplyButtonsActive(true);
            }
        }

        public void OnRemoveCard(AbilityButton button)
        {
            CharacterAbility ability = button.GetAbility();
            OwnedAbility owned = _character.Abilities[ability.DatabaseID.ToString()];
            // The count never goes below zero.
            if (owned.numCardsSelected > 0)
            {
                EnsureBackup();
                owned.numCardsSelected--;
                UpdateSelectedCards(owned.numCardsSelected);
                SetApplyButtonsActive(true);
            }
        }

        /// <summary>
        /// Copies each OwnedAbility field by field, because the handlers change the live objects in
        /// place. A plain dictionary copy would share those objects and Cancel would restore the
        /// edited values. Only the first edit after a reset takes the snapshot.
        /// </summary>
        private void EnsureBackup()
        {
            if (_backup == null)
            {
                _backup = new Dictionary<string, OwnedAbility>();
                foreach (var pair in _character.Abilities)
                {
                    _backup.Add(pair.Key, new OwnedAbility
                    {
                        ability = pair.Value.ability,
                        rank = pair.Value.rank,
                        numCardsSelected = pair.Value.numCardsSelected
                    });
                }
            }
        }

        /// <summary>
        /// Enables the first numSelected card panels in the details hand and disables the rest. For
        /// example, 2 selected out of 4 panels enables panels 0 and 1.
        /// </summary>
        private void UpdateSelectedCards(int numSelected)
        {
            var cardPanels = CrewUI.Instance.DetailsPanel.HandPanel.CardPanels;
            for (int i = 0; i < cardPanels.Count; i++)
            {
                cardPanels[i].SetEnabled(i < numSelected);
            }
        }

        public void OnCancelButton()
        {
            AudioManager.PlayUISound("Cancel");
            CancelChanges();
        }

        public void OnApplyButton()
        {
            AudioManager.PlayUISound("Confirm");
            ApplyChanges();
        }
    }
}
