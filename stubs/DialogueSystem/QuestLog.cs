// Stand-in for the Dialogue System's QuestLog: quests are records of the Quest table; a quest's state is its
// field "State" and entry n's state the field "Entry_n_State" ("unassigned", "active", "success", "failure",
// "abandoned", "grantable", "returnToNPC"); entry n's text is "Entry_n", the number of entries "Entry_Count".
// State changes reach DialogueSystemEvents on the dialogue manager and the quest tracker message.
using System;
using System.Collections.Generic;
using Language.Lua;

namespace PixelCrushers.DialogueSystem
{
    public static class QuestLog
    {
        /// <summary>The names of the quests in any of the given states, sorted.</summary>
        public static string[] GetAllQuests(QuestState flags)
        {
            // The real GetAllQuests also takes optional sortByName and group arguments, whereas
            // this stub always sorts by name and never filters by group.
            List<string> names = new List<string>();
            LuaTable quests = DialogueDatabase.Table("Item");
            foreach (KeyValuePair<string, LuaTable> record in Records(quests))
            {
                if (record.Value.GetValue("Is_Item").GetBooleanValue())
                {
                    continue;
                }
                if ((StringToState(record.Value.GetValue("State").ToString()) & flags) != 0)
                {
                    LuaValue name = record.Value.GetValue("Name");
                    names.Add(name is LuaString ? name.ToString() : record.Key);
                }
            }
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        public static QuestState GetQuestState(string questName)
        {
            return StringToState(DialogueLua.GetQuestField(questName, "State").AsString);
        }

        public static void SetQuestState(string questName, QuestState state)
        {
            DialogueLua.SetQuestField(questName, "State", StateToString(state));
            DialogueManager.SendUpdateTracker();
            DialogueSystemEvents events = DialogueManager.HasInstance ? DialogueManager.Instance.GetComponent<DialogueSystemEvents>() : null;
            if (events != null)
            {
                events.OnQuestStateChange(questName);
            }
        }

        public static void StartQuest(string questName)
        {
            SetQuestState(questName, QuestState.Active);
        }

        public static int GetQuestEntryCount(string questName)
        {
            return DialogueLua.GetQuestField(questName, "Entry_Count").AsInt;
        }

        public static QuestState GetQuestEntryState(string questName, int entryNumber)
        {
            return StringToState(DialogueLua.GetQuestField(questName, "Entry_" + entryNumber + "_State").AsString);
        }

        /// <summary>
        /// This stub makes it internal, whereas the real QuestLog.SetQuestEntryState is public, so
        /// code outside this assembly cannot call it here.
        /// </summary>
        internal static void SetQuestEntryState(string questName, int entryNumber, QuestState state)
        {
            DialogueLua.SetQuestField(questName, "Entry_" + entryNumber + "_State", StateToString(state));
            DialogueManager.SendUpdateTracker();
            DialogueSystemEvents events = DialogueManager.HasInstance ? DialogueManager.Instance.GetComponent<DialogueSystemEvents>() : null;
            if (events != null)
            {
                events.OnQuestEntryStateChange(questName, entryNumber);
            }
        }

        public static string GetQuestEntry(string questName, int entryNumber)
        {
            return DialogueLua.GetQuestField(questName, "Entry_" + entryNumber).AsString;
        }

        public static string GetQuestGroup(string questName)
        {
            return DialogueLua.GetQuestField(questName, "Group").AsString;
        }

        /// <summary>The field "Display_Name" if set, else the quest's name.</summary>
        public static string GetQuestTitle(string questName)
        {
            string title = DialogueLua.GetQuestField(questName, "Display_Name").AsString;
            return !string.IsNullOrEmpty(title) ? title : questName;
        }

        /// <summary>"Success_Description" or "Failure_Description" when the quest ended so and has one, else
        /// "Description".</summary>
        public static string GetQuestDescription(string questName)
        {
            QuestState state = GetQuestState(questName);
            string field = state == QuestState.Success ? "Success_Description" : state == QuestState.Failure ? "Failure_Description" : null;
            if (field != null)
            {
                string text = DialogueLua.GetQuestField(questName, field).AsString;
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return DialogueLua.GetQuestField(questName, "Description").AsString;
        }

        /// <summary>
        /// This stub makes it internal, whereas the real StateToString is public.
        /// </summary>
        internal static string StateToString(QuestState state)
        {
            switch (state)
            {
                case QuestState.Active: return "active";
                case QuestState.Success: return "success";
                case QuestState.Failure: return "failure";
                case QuestState.Abandoned: return "abandoned";
                case QuestState.Grantable: return "grantable";
                case QuestState.ReturnToNPC: return "returnToNPC";
                default: return "unassigned";
            }
        }

        /// <summary>
        /// This stub makes it internal, whereas the real StringToState is public.
        /// </summary>
        internal static QuestState StringToState(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "active": return QuestState.Active;
                case "success": case "done": return QuestState.Success;
                case "failure": return QuestState.Failure;
                case "abandoned": return QuestState.Abandoned;
                case "grantable": return QuestState.Grantable;
                case "returntonpc": return QuestState.ReturnToNPC;
                default: return QuestState.Unassigned;
            }
        }

        private static IEnumerable<KeyValuePair<string, LuaTable>> Records(LuaTable table)
        {
            foreach (KeyValuePair<LuaValue, LuaValue> pair in table.Pairs())
            {
                LuaTable record = pair.Value as LuaTable;
                if (record != null)
                {
                    yield return new KeyValuePair<string, LuaTable>(pair.Key.ToString(), record);
                }
            }
        }
    }
}
