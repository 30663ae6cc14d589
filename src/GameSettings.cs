/*
 * The player's settings, reached through GameManager.Settings. Values live in memory while the
 * settings panel edits them; Save writes them to PlayerPrefs and Load reads them back, so
 * cancelling the panel restores what was saved. Toggles are bools, sliders floats and the
 * resolution a "WxH" or "WxH@Hz" string (empty keeps the screen as it is).
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class GameSettings
    {
        public const string ShowTutorialTips = "Game/Show Tutorial Tips";
        public const string Resolution = "Video/Resolution";
        public const string Fullscreen = "Video/Fullscreen";
        public const string BoostDrawsCard = "Debug/Boost acts as Draw Card";
        public const string FreeBoost = "Debug/Free Boost";

        private readonly List<GameSetting> _settings;
        /// <summary>
        /// Holds only values set by SetValue or read by Load; a setting missing here falls back to
        /// its defaultValue in GetValue.
        /// </summary>
        private readonly Dictionary<string, object> _values;

        public GameSettings()
        {
            _settings = new List<GameSetting>
            {
                new GameSetting(GameSettingType.Toggle, ShowTutorialTips, "Show Tutorial Tips", true),
                new GameSetting(GameSettingType.Resolution, Resolution, "Resolution", string.Empty),
                new GameSetting(GameSettingType.Toggle, Fullscreen, "Fullscreen", true),
                new GameSetting(GameSettingType.Toggle, BoostDrawsCard, "Boost acts as Draw Card", false),
                new GameSetting(GameSettingType.Toggle, FreeBoost, "Free Boost", false),
            };
            _values = new Dictionary<string, object>();
        }

        public string[] GetGroups()
        {
            // Group cuts each prefsName at its first slash, so "Video/Resolution" and
            // "Video/Fullscreen" both give "Video", and Distinct leaves Game, Video and Debug once
            // each.
            return _settings.Select(s => s.Group).Distinct().ToArray();
        }

        public IEnumerable<GameSetting> GetGroupSettings(string group)
        {
            // The query is lazy: it filters _settings again each time the result is enumerated.
            return _settings.Where(s => s.Group == group);
        }

        public object GetValue(string prefsName)
        {
            object value;
            // An edited or loaded value wins, then the setting's default; an unknown name gives
            // null.
            if (_values.TryGetValue(prefsName, out value))
            {
                return value;
            }
            var setting = Find(prefsName);
            return setting != null ? setting.defaultValue : null;
        }

        public bool GetBool(string prefsName)
        {
            var value = GetValue(prefsName);
            // An unknown name or a non-bool value, such as the resolution string, reads as false.
            return value is bool && (bool)value;
        }

        /// <summary>
        /// Stores the value in the setting's own type (an int 1 for a toggle becomes true). It
        /// takes effect for the game at once; Save keeps it and ApplyVideoSettings applies the
        /// screen settings.
        /// </summary>
        public void SetValue(string prefsName, object value)
        {
            var setting = Find(prefsName);
            if (setting == null)
            {
                Debug.LogWarning("Unknown setting " + prefsName);
                return;
            }

            // Convert stores the value in the setting's own type, so Save's casts and GetBool find
            // that type.
            _values[prefsName] = Convert(setting, value);
        }

        public void Save()
        {
            // Every setting is written, including unedited ones, which GetValue answers with their
            // defaults.
            foreach (var setting in _settings)
            {
                object value = GetValue(setting.prefsName);
                switch (setting.type)
                {
                    case GameSettingType.Toggle:
                        PlayerPrefs.SetInt(setting.prefsName, (bool)value ? 1 : 0);
                        break;
                    case GameSettingType.Slider:
                        PlayerPrefs.SetFloat(setting.prefsName, (float)value);
                        break;
                    case GameSettingType.Resolution:
                        PlayerPrefs.SetString(setting.prefsName, (string)value);
                        break;
                }
            }
            // Flushes the PlayerPrefs writes to disk.
            PlayerPrefs.Save();
        }

        public void Load()
        {
            // Clearing first drops unsaved edits; a key that PlayerPrefs lacks leaves that setting
            // at its default.
            _values.Clear();
            foreach (var setting in _settings)
            {
                if (!PlayerPrefs.HasKey(setting.prefsName))
                {
                    continue;
                }
                switch (setting.type)
                {
                    case GameSettingType.Toggle:
                        // Save writes 1 or 0; any nonzero stored int reads as true.
                        _values[setting.prefsName] = PlayerPrefs.GetInt(setting.prefsName) != 0;
                        break;
                    case GameSettingType.Slider:
                        _values[setting.prefsName] = PlayerPrefs.GetFloat(setting.prefsName);
                        break;
                    case GameSettingType.Resolution:
                        _values[setting.prefsName] = PlayerPrefs.GetString(setting.prefsName);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the resolution ("1920x1080" or "1920x1080@60"; empty keeps the current one)
        /// and the fullscreen flag to the screen.
        /// </summary>
        public void ApplyVideoSettings()
        {
            bool fullscreen = GetBool(Fullscreen);
            int width = Screen.width;
            int height = Screen.height;

            // Convert and the default both keep this value a string, so the cast holds.
            string resolution = (string)GetValue(Resolution);
            if (!string.IsNullOrEmpty(resolution))
            {
                // For "1920x1080@60" the '@' split leaves "1920x1080", and the 'x' split gives
                // "1920" and "1080"; the refresh rate is never used.
                string size = resolution.Split('@')[0];
                string[] parts = size.Split('x');
                int w, h;
                // A malformed size such as "1920" or "axb" keeps the current screen size.
                if (parts.Length == 2 && int.TryParse(parts[0], out w) && int.TryParse(parts[1], out h))
                {
                    width = w;
                    height = h;
                }
            }

            // The fullscreen flag is applied even when the resolution is empty.
            Screen.SetResolution(width, height, fullscreen);
        }

        private GameSetting Find(string prefsName)
        {
            // Null for a name not in the list; SetValue then warns and stores nothing.
            return _settings.FirstOrDefault(s => s.prefsName == prefsName);
        }

        private static object Convert(GameSetting setting, object value)
        {
            switch (setting.type)
            {
                case GameSettingType.Toggle:
                    // For a toggle, 1 or "1" becomes true and 0, "0" or null becomes false; a
                    // string that is not a number makes Convert.ToInt32 throw.
                    return value is bool ? value : System.Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
                case GameSettingType.Slider:
                    // The invariant culture parses "0.5" the same way whatever the machine's
                    // locale.
                    return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case GameSettingType.Resolution:
                    // Null becomes the empty string, which ApplyVideoSettings takes as keeping the
                    // screen size.
                    return value != null ? value.ToString() : string.Empty;
                default:
                    return value;
            }
        }
    }
}
