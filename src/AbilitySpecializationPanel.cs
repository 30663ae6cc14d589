/*
 * Lets the player pick one ability tree as a permanent specialization. Show stores the callback,
 * fades the panel in, fills the fixed list of tree buttons from the database and selects the first
 * tree. Clicking a list entry calls SetSelectedTree, which moves the toggle highlight and fills
 * the ability buttons with that tree's abilities. Cancel reports null through the callback. Select
 * asks for confirmation and then reports the chosen tree's database ID as a string. Hide fades out
 * and then destroys the panel's object.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{

    public class AbilitySpecializationPanel : MonoBehaviour
    {
        public Transform abilityList;
        public Transform abilityButtons;
        public TextMeshProUGUI skillTitle;

        // Events
        private Action<AbilitySpecializationPanel, string> _callback;

        // State
        private int _selectedIndex;
        private AbilityTree[] _abilityTrees;

        //---------------------------------------------------------------------

        public void Show(Action<AbilitySpecializationPanel, string> callback)
        {
            _callback = callback;
            // -1 means nothing is selected yet, so the SetSelectedTree(0) call below is not
            // skipped as a repeat and does not try to clear an earlier toggle.
            _selectedIndex = -1;

            GetComponent<PanelFader>().Show(true);
            InitializeAbilityList();
            SetSelectedTree(0);
        }

        public void Hide()
        {
            GetComponent<PanelFader>().Show(false, () =>
            {
                Destroy(gameObject);
            });
        }

        private void InitializeAbilityList()
        {
            // Sorting by name makes the list order, and so every button index, alphabetical.
            _abilityTrees = Database.Instance.GetEntries<AbilityTree>().OrderBy(t => t.Name).ToArray();

            // Filter out specializations by class
            var specializations = Database.Instance.GetEntries<CharacterClass>().Select(c => c.AbilityTree.Entry)
                .ToList();
            // Removes each tree that some character class uses as its own tree, leaving only the
            // choosable specializations; Except also drops duplicates.
            _abilityTrees = _abilityTrees.Except(specializations).ToArray();

            // The list has a fixed number of child buttons: child i shows tree i, leftover
            // children are blanked and disabled, and trees beyond the child count get no button.
            for (int i = 0; i < abilityList.childCount; i++)
            {
                Transform child = abilityList.GetChild(i);
                TextMeshProUGUI label = child.GetChild(0).GetComponent<TextMeshProUGUI>();
                Button button = child.GetComponent<Button>();

                if (i < _abilityTrees.Length)
                {
                    label.text = _abilityTrees[i].Name;
                    button.interactable = true;

                    // Copying the loop variable gives each click handler its own index instead of
                    // the value i has after the loop ends.
                    int buttonIndex = i;
                    button.onClick.AddListener(() =>
                    {
                        AudioManager.PlayUISound("Ability Button");
                        SetSelectedTree(buttonIndex);
                    });
                }
                else
                {
                    label.text = string.Empty;
                    button.interactable = false;
                }
            }
        }

        private void SetSelectedTree(int index)
        {
            // Clicking the tree that is already selected does nothing.
            if (_selectedIndex == index) return;
            if (_selectedIndex != -1)
            {
                var toggleButton = abilityList.GetChild(_selectedIndex).GetComponent<ToggleButton>();
                toggleButton.SetSelected(false);
            }
            _selectedIndex = index;

            // Highest level comes first, so the first ability button shows the tree's
            // highest-level ability.
            var abilities = Database.Instance.GetEntries<CharacterAbility>()
                .Where(a => a.Tree.Entry == _abilityTrees[_selectedIndex])
                .OrderByDescending(a => a.Level)
                .ToArray();

            for (int i = 0; i < abilityButtons.childCount; i++)
            {
                AbilityButton button = abilityButtons.GetChild(i).GetComponent<AbilityButton>();
                button.SetAbility(abilities[i], 0, false);
            }

            skillTitle.text = $"Main Skill: {_abilityTrees[_selectedIndex].PrimarySkillStat}";

            var newToggle = abilityList.GetChild(_selectedIndex).GetComponent<ToggleButton>();
            newToggle.SetSelected(true);
        }

        //---------------------------------------------------------------------

        public void OnCancelButton()
        {
            AudioManager.PlayUISound("Cancel");
            _callback.SafeInvoke(this, null);
        }

        public void OnSelectButton()
        {
            AudioManager.PlayUISound("Confirm");
            string message = 
                $"Are you sure you want to pick the <color=#a94976>{_abilityTrees[_selectedIndex].Name}</color> " +
                "specialization?\n\nThis selection can not be changed.";
            // The callback runs only when the dialog is confirmed; declining leaves this panel
            // open with the same selection.
            CrewUI.Instance.ShowConfirmDialog("Confirm Specialization", message, "OK", "CANCEL", (result) => {
                if (result)
                {
                    _callback.SafeInvoke(this, _abilityTrees[_selectedIndex].DatabaseID.ToString());
                }
            });
        }
    }
}
