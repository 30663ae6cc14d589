/*
 * The in-game menu of the station and the ship: resume, settings, and save and quit to the main
 * menu. The settings button hides the menu and opens the GameSettingsPanel, which brings the menu
 * back when it closes; the menu counts as open meanwhile, so closing the menu (the menu button
 * again) also cancels the settings panel. Save and quit is disabled while the room UI is locked
 * (combat, dialogue, loot), through EnableSaveQuit. The buttons are wired in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class PauseMenu : MonoBehaviour
    {
        public GameSettingsPanel settingsPanel;
        public Button resumeButton;
        public Button settingsButton;
        public Button saveQuitButton;

        private bool _saveQuitEnabled = true;

        public bool IsVisible { get; private set; }

        private void Awake()
        {
            if (resumeButton != null)
            {
                resumeButton.onClick.AddListener(OnResumeButton);
            }
            if (settingsButton != null)
            {
                settingsButton.onClick.AddListener(OnSettingsButton);
            }
            if (saveQuitButton != null)
            {
                saveQuitButton.onClick.AddListener(OnSaveQuitButton);
                saveQuitButton.interactable = _saveQuitEnabled;
            }
        }

        public void Show(bool show)
        {
            if (show)
            {
                IsVisible = true;
                GetComponent<PanelFader>().Show(true);
            }
            else
            {
                IsVisible = false;
                if (settingsPanel != null && settingsPanel.IsVisible)
                {
                    // Closing the menu from the settings page drops the settings edits.
                    settingsPanel.OnHide = null;
                    settingsPanel.OnCancelButton();
                }
                GetComponent<PanelFader>().Show(false);
            }
        }

        public void EnableSaveQuit(bool enable)
        {
            _saveQuitEnabled = enable;
            if (saveQuitButton != null)
            {
                saveQuitButton.interactable = enable;
            }
        }

        public void OnResumeButton()
        {
            AudioManager.PlayUISound("Cancel");
            Show(false);
        }

        public void OnSettingsButton()
        {
            AudioManager.PlayUISound("Confirm");
            GetComponent<PanelFader>().Show(false);
            settingsPanel.OnHide = OnSettingsHidden;
            settingsPanel.Show(true);
        }

        public void OnSaveQuitButton()
        {
            if (!_saveQuitEnabled)
            {
                return;
            }

            AudioManager.PlayUISound("Confirm");
            Show(false);
            GameManager.Instance.SaveGame();
            GameManager.Instance.ReturnToMainMenu();
        }

        private void OnSettingsHidden()
        {
            settingsPanel.OnHide = null;
            if (IsVisible)
            {
                GetComponent<PanelFader>().Show(true);
            }
        }
    }
}
