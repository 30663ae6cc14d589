/*
 * Builds and runs the in-game settings screen. When shown, GameSettingsPanel hides the combat UI,
 * fades itself in, wires the save and load buttons to GameManager, and creates one group button
 * per group reported by GameManager.Settings. Clicking a group rebuilds the content area with one
 * control per setting in that group, picking a prefab by setting type. Each control implements
 * ISettingsControl: Initialize gives it a prefs key, a title and the stored value, and SetValue
 * with sendNotifications false updates the widget without writing back. User edits write through
 * GameManager.Settings.SetValue, and Apply or Cancel then save or reload the whole store before
 * hiding the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Derelicts
{
    public class GameSettingsPanel : MonoBehaviour
    {
        public RectTransform groupButtonLayout;
        public RectTransform contentLayout;
        public UnityEngine.UI.Button saveButton;
        public UnityEngine.UI.Button loadButton;

        [Header("Control Prefabs")]
        public GameObject groupButtonPrefab;
        public GameObject sliderPrefab;
        public GameObject togglePrefab;
        public GameObject buttonPrefab;
        public GameObject resolutionPrefab;

        /// <summary>
        /// Group buttons are built only on the first Show; later Shows just refresh the existing
        /// controls from the stored settings.
        /// </summary>
        private bool _isInitialized;
        private List<ToggleButton> _buttons;
        /// <summary>
        /// Null until the first group is opened, then replaced by a new list on every group switch.
        /// </summary>
        private List<ISettingsControl> _controls;
        /// <summary>
        /// Points at the panel while it is shown and is cleared on hide; the resolution selector
        /// parents its dropdown to this panel.
        /// </summary>
        private static GameSettingsPanel _instance;
        
        public static GameSettingsPanel ActivePanel
        {
            get
            {
                return _instance;
            }
        }

        public bool IsVisible { get; private set; }

        public Action OnHide{ get; set; }

        /// <summary>
        /// Showing and hiding mirror each other: combat UI, fader, visibility flag, save/load
        /// listeners and the static instance are all set on show and undone on hide.
        /// </summary>
        public void Show(bool show)
        {
            if (show)
            {
                _instance = this;
                if (CombatUIManager.HasInstance)
                {
                    CombatUIManager.Instance.ShowCombatUI(false);
                }

                GetComponent<PanelFader>().Show(true);

                IsVisible = true;
                // The save button is optional, but when it is assigned the load button must be
                // too. Listeners are added on every show and removed on every hide, so they are
                // never attached twice.
                if (saveButton != null)
                {
                    saveButton.gameObject.SetActive(true);
                    loadButton.gameObject.SetActive(true);
                    saveButton.onClick.AddListener(GameManager.Instance.OnSaveButton);
                    loadButton.onClick.AddListener(GameManager.Instance.OnLoadButton);
                }
                // Runs after the panel is visible; on a repeat show it refreshes the controls, for
                // example after Cancel reloaded the stored values.
                Initialize();
            }
            else
            {
                _instance = null;
                // OnHide runs before the fade-out and before the combat UI returns.
                OnHide.SafeInvoke();
                GetComponent<PanelFader>().Show(false);

                IsVisible = false;
                if (saveButton != null)
                {
                    saveButton.onClick.RemoveListener(GameManager.Instance.OnSaveButton);
                    loadButton.onClick.RemoveListener(GameManager.Instance.OnLoadButton);
                    saveButton.gameObject.SetActive(false);
                    loadButton.gameObject.SetActive(false);
                }

                if (CombatUIManager.HasInstance)
                {
                    CombatUIManager.Instance.ShowCombatUI(true);
                }
            }
        }

        private void Initialize()
        {
            // Already built: only refresh the controls of the open group, if one is open.
            if (_isInitialized)
            {
                UpdateControls();
                return;
            }

            _buttons = new List<ToggleButton>();
            string[] groups = GameManager.Settings.GetGroups();
            for (int i = 0; i < groups.Length; i++)
            {
                string group = groups[i];

                UnityEngine.UI.Button button = GameObject.Instantiate(groupButtonPrefab).GetComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(groupButtonLayout, false);
                var text = button.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                text.text = group;

                // The loop variable is copied so that each lambda captures its own index; a C# for
                // loop shares a single variable across all iterations.
                int index = i;
                button.onClick.AddListener(() => OnGroupButton(index, group));
                _buttons.Add(button.GetComponent<ToggleButton>());
            }

            // A child named Flex must exist; moving it after the new buttons keeps it as the last
            // element of the layout.
            var flex = groupButtonLayout.Find("Flex");
            flex.SetAsLastSibling();

            _isInitialized = true;
        }        

        /// <summary>
        /// Settings are persisted before the video settings are applied, then the panel hides.
        /// </summary>
        public void OnApplyButton()
        {
            GameManager.Settings.Save();
            GameManager.Settings.ApplyVideoSettings();
            Show(false);
        }

        /// <summary>
        /// Reloading the store discards values the controls wrote since the last save; the widgets
        /// pick up the reloaded values on the next Show.
        /// </summary>
        public void OnCancelButton()
        {
            GameManager.Settings.Load();
            Show(false);
        }

        private void OnGroupButton(int index, string group)
        {
            // Clicking the group that is already open does nothing, so its controls are not
            // rebuilt.
            if (_buttons[index].IsSelected)
            {
                return;
            }

            for (int i = 0; i < _buttons.Count; ++i)
            {
                _buttons[i].SetSelected(i == index);
            }

            CreateControls(group);
        }

        private void UpdateControls()
        {
            // No group has been opened yet, so there is nothing to refresh.
            if (_controls == null)
            {
                return;
            }
            foreach (var control in _controls)
            {
                // SettingName holds the prefs key passed in CreateControls. Passing false stops
                // the widget from echoing the value back into the store.
                control.SetValue(GameManager.Settings.GetValue(control.SettingName), false);
            }
        }
        private void CreateControls(string group)
        {
            // Destroy takes effect at the end of the frame, so the children can still be
            // enumerated while being removed. The Flex spacer is kept.
            foreach (Transform child in contentLayout)
            {
                if (child.name != "Flex")
                {
                    Destroy(child.gameObject);
                }
            }

            _controls = new List<ISettingsControl>();
            var settings = GameManager.Settings.GetGroupSettings(group);
            foreach (var setting in settings)
            {
                var control = ControlForSetting(setting);
                // The prefs key becomes the control's SettingName and the display name becomes its
                // title.
                control.Initialize(setting.prefsName, setting.settingName, GameManager.Settings.GetValue(setting.prefsName));
                _controls.Add(control);
            }

            var flex = contentLayout.Find("Flex");
            flex.SetAsLastSibling();
        }

        /// <summary>
        /// Instantiates the prefab that matches the setting type and parents it under contentLayout
        /// without keeping its world position, so the layout group places it. Returns null when no
        /// prefab matches.
        /// </summary>
        private ISettingsControl ControlForSetting(GameSetting s)
        {
            GameObject control = null;
            ISettingsControl script = null;

            switch (s.type)
            {
                case GameSettingType.Slider:
                    control = GameObject.Instantiate(sliderPrefab);
                    break;
                case GameSettingType.Toggle:
                    control = GameObject.Instantiate(togglePrefab);
                    break;
                case GameSettingType.Button:
                    control = GameObject.Instantiate(buttonPrefab);
                    break;
                case GameSettingType.Resolution:
                    control = GameObject.Instantiate(resolutionPrefab);
                    break;
                default:
                    break;
            }

            if (control != null)
            {
                control.transform.SetParent(contentLayout, false);
                script = control.GetComponent<ISettingsControl>();
            }

            return script;
        }
    }

    /// <summary>
    /// Acts as a trigger rather than a stored value: it has no state to show, so SetValue does
    /// nothing.
    /// </summary>
    public class SettingsButton : MonoBehaviour, ISettingsControl
    {
        public TMPro.TextMeshProUGUI title;
        public UnityEngine.UI.Button button;

        public string SettingName { get; private set; }

        public object Value
        {
            get
            {
                return 0;
            }
        }

        public void Initialize(string settingName, string titleText, object value)
        {
            SettingName = settingName;
            title.text = titleText;
        }

        public void SetValue(object value, bool sendNotifications = true)
        {
        }

        public void OnButtonClicked()
        {
            Debug.Log("click");
            // Every click writes 1 to the setting.
            GameManager.Settings.SetValue(SettingName, 1);
        }
    }

    /// <summary>
    /// Edits a resolution stored as a string such as "1920x1080@60", or "1920x1080" when the
    /// refresh rate is unknown.
    /// </summary>
    public class SettingsResolutionSelector : MonoBehaviour, ISettingsControl
    {
        public TMPro.TextMeshProUGUI title;
        public TMPro.TextMeshProUGUI valueText;
        public GameObject dropdownPrefab;

        private string _selectedText;
        private TextDropdown _dropdown;
        private Resolution[] _resolutions;
        private List<string> _rows;

        public string SettingName { get; private set; }

        public object Value
        {
            get
            {
                return _selectedText;
            }
        }

        public void Initialize(string settingName, string titleText, object value)
        {
            SettingName = settingName;
            title.text = titleText;
            // The stored value must be a string, or the cast throws.
            valueText.text = (string)value;
            _selectedText = (string)value;
        }

        /// <summary>
        /// Needs a shown GameSettingsPanel, because the dropdown is parented to ActivePanel. The
        /// dropdown is created once and reused on later clicks.
        /// </summary>
        public void OnDropdownClicked()
        {
            var panelRect = (RectTransform)GameSettingsPanel.ActivePanel.transform;

            if (_dropdown == null)
            {
                _dropdown = GameObject.Instantiate(dropdownPrefab).GetComponent<TextDropdown>();
                _dropdown.transform.SetParent(panelRect, false);
            }

            Vector3[] corners = new Vector3[4];
            var valueTextRect = (RectTransform)valueText.transform;
            valueTextRect.GetWorldCorners(corners);
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so averaging
            // corners 0 and 3 places the dropdown at the bottom centre of the value text.
            _dropdown.transform.position = (corners[0] + corners[3]) / 2;

            var rect = (RectTransform)_dropdown.transform;
            // The dropdown matches the value text's width and keeps its own height.
            rect.sizeDelta = new Vector2(valueTextRect.rect.width, rect.sizeDelta.y);

            // The array is kept so the row index returned by the dropdown can be mapped back to a
            // resolution.
            _resolutions = Screen.resolutions;
            _rows = new List<string>();
            foreach (var r in Screen.resolutions)
            {
                // A refresh rate of 0 or less is treated as unknown and is left out of the label.
                if (r.refreshRate > 0)
                {
                    // Display rows use "1920x1080 (60 Hz)", while the stored value uses
                    // "1920x1080@60".
                    _rows.Add(string.Format("{0}x{1} ({2} Hz)", r.width, r.height, r.refreshRate));
                }
                else
                {
                    _rows.Add(string.Format("{0}x{1}", r.width, r.height));
                }
            }

            _dropdown.Show(_rows, OnValueSelected);
        }

        private void OnValueSelected(int index)
        {
            // The dropdown reports -1 when the user dismisses it without choosing.
            if (index == -1)
            {
                return; // select canceled
            }

            var selectedResolution = _resolutions[index];
            if (selectedResolution.refreshRate > 0)
            {
                SetValue(string.Format("{0}x{1}@{2}", selectedResolution.width, selectedResolution.height, selectedResolution.refreshRate));
            }
            else
            {
                SetValue(string.Format("{0}x{1}", selectedResolution.width, selectedResolution.height));
            }
        }

        /// <summary>
        /// Only updates the label; with sendNotifications false, as UpdateControls passes, nothing
        /// is written to the store.
        /// </summary>
        public void SetValue(object value, bool sendNotifications = true)
        {
            valueText.text = (string)value;

            if (sendNotifications)
            {
                GameManager.Settings.SetValue(SettingName, value);
            }
        }
    }

    public class SettingsSlider : MonoBehaviour, ISettingsControl
    {
        public TMPro.TextMeshProUGUI title;
        public UnityEngine.UI.Slider slider;
        /// <summary>
        /// Suppresses the single change event caused by a programmatic SetValue so that it is not
        /// written back to the store.
        /// </summary>
        private bool _sendNotifications;

        public string SettingName { get; private set; }

        public object Value
        {
            get
            {
                return slider.value;
            }
        }

        public void Initialize(string settingName, string titleText, object value)
        {
            SettingName = settingName;
            title.text = titleText;
            SetValue(value, false);

            // Set after SetValue because, when the incoming value equals the slider's current one,
            // no change event fires to reset the flag, and user edits would otherwise be ignored.
            _sendNotifications = true;
        }

        /// <summary>
        /// The value must be a boxed float. The flag is changed only when the value really differs,
        /// because assigning an equal value raises no change event and a false flag would then
        /// swallow the next user edit.
        /// </summary>
        public void SetValue(object value, bool sendNotifications = true)
        {
            if (!Mathf.Approximately((float)value, slider.value))
            {
                _sendNotifications = sendNotifications;
            }
            slider.value = (float)value;
        }

        public void OnSliderValueChanged(float value)
        {
            if (_sendNotifications)
            {
                GameManager.Settings.SetValue(SettingName, value);
            }
            // Reset after each event so that only the one programmatic change is skipped.
            _sendNotifications = true;
        }
    }

    /// <summary>
    /// Uses the same notification-suppression scheme as SettingsSlider, for bool values.
    /// </summary>
    public class SettingsToggle : MonoBehaviour, ISettingsControl
    {
        public TMPro.TextMeshProUGUI title;
        public UnityEngine.UI.Toggle toggle;
        private bool _sendNotifications;

        public string SettingName { get; private set; }

        public object Value
        {
            get
            {
                return toggle.isOn;
            }
        }

        public void Initialize(string settingName, string titleText, object value)
        {
            SettingName = settingName;
            title.text = titleText;
            SetValue(value, false);

            _sendNotifications = true;
        }

        public void SetValue(object value, bool sendNotifications = true)
        {
            // Only a real change raises the toggle's event, so only then is the flag set to the
            // caller's choice.
            if ((bool)value != toggle.isOn)
            {
                _sendNotifications = sendNotifications;
            }
            toggle.isOn = (bool)value;
        }

        public void OnToggleValueChanged(bool value)
        {
            if (_sendNotifications)
            {
                GameManager.Settings.SetValue(SettingName, value);
            }
            // Reset so that later user clicks are written to the store again.
            _sendNotifications = true;
        }
    }
}
