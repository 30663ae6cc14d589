/*
 * One entry of the settings menu: the control that shows it, the PlayerPrefs key that stores it
 * ("Group/Name", the group being the settings panel's tab) and the title shown beside the control.
 */
namespace Derelicts
{
    public class GameSetting
    {
        public GameSettingType type;
        public string prefsName;
        public string settingName;
        public object defaultValue;

        public GameSetting(GameSettingType type, string prefsName, string settingName, object defaultValue)
        {
            this.type = type;
            this.prefsName = prefsName;
            this.settingName = settingName;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// The part of prefsName before the first slash.
        /// </summary>
        public string Group
        {
            get
            {
                int slash = prefsName.IndexOf('/');
                return slash < 0 ? string.Empty : prefsName.Substring(0, slash);
            }
        }
    }
}
