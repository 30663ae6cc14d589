/*
 * A settings control is initialized with a name, title and value, and SetValue can skip
 * notifications when asked.
 */
namespace Derelicts
{
    public interface ISettingsControl
    {
        string SettingName { get; }
        object Value { get; }
        void Initialize(string settingName, string title, object value);
        void SetValue(object value, bool sendNotifications = true);
    }
}
