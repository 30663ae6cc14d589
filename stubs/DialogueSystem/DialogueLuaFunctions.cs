// Part of the Dialogue System stand-in: the Lua functions the library gives dialogue scripts (alerts, quest
// and entry states). A function the game registered under the same name first is left in place.
using System.Reflection;
using Language.Lua;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Registers the alert and quest-state functions in Lua only under names still unbound, turning
    /// quest states to and from strings through QuestLog; the alert lasts as long as the subtitle
    /// settings give for its length.
    /// </summary>
    internal static class DialogueLuaFunctions
    {
        public static void Register()
        {
            foreach (string name in new[] { "ShowAlert", "SetQuestState", "GetQuestState", "SetQuestEntryState", "GetQuestEntryState" })
            {
                if (Lua.Environment.GetValue(name) == LuaNil.Nil)
                {
                    Lua.RegisterFunction(name, null, typeof(DialogueLuaFunctions).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic));
                }
            }
        }

        private static void ShowAlert(string message)
        {
            if (!DialogueManager.HasInstance || DialogueManager.Instance.DialogueUI == null)
            {
                Debug.Log("Dialogue System: alert: " + message);
                return;
            }
            SubtitleSettings settings = DialogueManager.Instance.displaySettings.subtitleSettings;
            float duration = Mathf.Max(settings.minSubtitleSeconds, message.Length / Mathf.Max(1f, settings.subtitleCharsPerSecond));
            DialogueManager.Instance.DialogueUI.ShowAlert(message, duration);
        }

        private static void SetQuestState(string questName, string state)
        {
            QuestLog.SetQuestState(questName, QuestLog.StringToState(state));
        }

        private static string GetQuestState(string questName)
        {
            return QuestLog.StateToString(QuestLog.GetQuestState(questName));
        }

        private static void SetQuestEntryState(string questName, double entryNumber, string state)
        {
            QuestLog.SetQuestEntryState(questName, (int)entryNumber, QuestLog.StringToState(state));
        }

        private static string GetQuestEntryState(string questName, double entryNumber)
        {
            return QuestLog.StateToString(QuestLog.GetQuestEntryState(questName, (int)entryNumber));
        }
    }
}
