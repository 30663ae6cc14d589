/*
 * Drives mission progress and mission alerts from Dialogue System quest data. Goals live in Lua
 * quest fields: quest-level "Item_Goal", "Kill_Goal", "Goal" and "Progress", plus per-entry fields
 * named by the Entry helpers, with entry 0 standing for the quest itself. Inventory additions and
 * unit kills update Progress and mark quests or entries successful when goals are reached. Quest
 * and entry state changes, delivered through DialogueSystemEvents, show alerts, run cleanup Lua
 * and rebuild the table of items that active quests need, which inventory items use to flag
 * themselves. Level-ups are batched into one alert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

using PixelCrushers.DialogueSystem;

using Derelicts;

namespace Derelicts {
	public class QuestTracker : MonoBehaviour {
		
		/// <summary>
		/// Item goal name to the total count asked for by active quests and their assigned entries;
		/// UpdateItemsNeededForQuests clears and rebuilds it.
		/// </summary>
		Dictionary <string, int> _itemsNeededForQuests;
		
		void Start ()
		{
			//DEV: register standard quest callbacks (could also register on enable)
			var dialogueEvents = DialogueManager.Instance.GetComponent <DialogueSystemEvents>();
			// Listeners attach only if the Dialogue Manager carries a DialogueSystemEvents
			// component; without it, quest state changes raise no alerts here.
			if (dialogueEvents != null)

			{
				dialogueEvents.questEvents.onQuestStateChange.AddListener(OnQuestStateChanged);
				dialogueEvents.questEvents.onQuestEntryStateChange.AddListener(OnQuestEntryStateChanged);
			}
			
			_itemsNeededForQuests = new Dictionary <string, int>();
			
			Events.OnLevelUp += OnLevelUp;
			Events.OnUnitKilled += OnUnitKilled;
		}
		
		void OnDestroy ()
		{
			//DEV: unregister callbacks (otherwise you'll get errors when scene changes)
			if (DialogueManager.HasInstance)

			{
				var dialogueEvents = DialogueManager.Instance.GetComponent <DialogueSystemEvents>();
				if (dialogueEvents != null)

				{
					dialogueEvents.questEvents.onQuestStateChange.RemoveListener(OnQuestStateChanged);
					dialogueEvents.questEvents.onQuestEntryStateChange.RemoveListener(OnQuestEntryStateChanged);
				}
			}
			
			if (GameManager.HasInstance)
			{
				GameManager.State.Inventory.OnItemAdded -= OnItemsAdded;
			}
			
			Events.OnLevelUp -= OnLevelUp;
			Events.OnUnitKilled -= OnUnitKilled;
		}
		
		/// <summary>
		/// Hands out the live dictionary, so callers see later rebuilds.
		/// </summary>
		public Dictionary <string, int> GetItemsNeededForQuests ()
		{
			return _itemsNeededForQuests;
		}
		
		/// <summary>
		/// Replaces every "[SHIP]" placeholder with the quest's "Ship" field.
		/// </summary>
		public static string GetQuestDescription (string quest)
		{
			string ship = DialogueLua.GetQuestField (quest, "Ship").AsString;
			return QuestLog.GetQuestDescription (quest).Replace ("[SHIP]", ship);
		}
		
		public static string GetQuestTitle (string quest)
		{
			string ship = DialogueLua.GetQuestField (quest, "Ship").AsString;
			return QuestLog.GetQuestTitle (quest).Replace ("[SHIP]", ship);
		}
		
		/// <summary>
		/// Contracts show only the description. Other quests add one line per entry that is Active
		/// (dash) or Success (green check), with the text placed at 5em by a TextMeshPro pos tag.
		/// Entries are numbered from 1, and entries in any other state are left out.
		/// </summary>
		public string GetQuestDetails (string quest)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append (GetQuestDescription (quest));
			if (DialogueLua.GetQuestField (quest, "Is_Contract").AsBool == false)
			{
				stringBuilder.Append ("\n\n");
				int entries = QuestLog.GetQuestEntryCount (quest);
				for (int i = 1; i <= entries; i++)
				{
					QuestState state = QuestLog.GetQuestEntryState (quest, i);
					string text = QuestLog.GetQuestEntry (quest, i);
					Debug.Log (i + " " + state + " " + text);
					switch (state)
					{
						case QuestState.Active: case QuestState.Success:
						if (state == QuestState.Success)	// completed color
					 		stringBuilder.Append ("<color=#10a010>√</color>");
						else	// normal color
							stringBuilder.Append ("-");
						stringBuilder.Append ("<pos=5em>");
						stringBuilder.Append (text);
						stringBuilder.Append ("</pos>\n");
						break;
					}
				}
			}
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Example: quest A has Item_Goal "Ore" with Goal 3, and its assigned entry 1 asks for Ore
		/// with goal 2, so Ore maps to 5. A Progress of -1 keeps a goal out of the total. Only
		/// Unassigned entries are skipped, so entries already succeeded still count.
		/// </summary>
		void UpdateItemsNeededForQuests ()
		{
			_itemsNeededForQuests.Clear();
			
			string[] activeQuests = QuestLog.GetAllQuests (QuestState.Active);
			
			foreach (string q in activeQuests)
			{
				string itemGoal = DialogueLua.GetQuestField (q, "Item_Goal").AsString;
				int itemProgress = DialogueLua.GetQuestField (q, "Progress").AsInt;	// -1 means used for description
				if (!string.IsNullOrEmpty (itemGoal) && itemProgress != -1)
				{
					int goal = DialogueLua.GetQuestField (q, "Goal").AsInt;
					if (_itemsNeededForQuests.ContainsKey (itemGoal))
					{
						_itemsNeededForQuests [itemGoal] += goal;
					}
					else
					{
						_itemsNeededForQuests.Add (itemGoal, goal);
					}
					Debug.Log ("update " + itemGoal + " " + goal);
				}
				
				for (int i = 1; i <= QuestLog.GetQuestEntryCount (q); ++i)
				{
					if (QuestLog.GetQuestEntryState (q, i) == QuestState.Unassigned)
						continue;
					
					itemGoal = DialogueLua.GetQuestField (q, GetEntryItemGoalFieldName (i)).AsString;
					itemProgress = DialogueLua.GetQuestField (q, GetEntryProgressFieldName (i)).AsInt;	// -1 means used for description
					if (!string.IsNullOrEmpty (itemGoal) && itemProgress != -1)
					{
						int goal = DialogueLua.GetQuestField (q, GetEntryGoalFieldName (i)).AsInt;
						if (_itemsNeededForQuests.ContainsKey (itemGoal))
						{
							_itemsNeededForQuests [itemGoal] += goal;
						}
						else
						{
							_itemsNeededForQuests.Add (itemGoal, goal);
						}
						Debug.Log ("update entry " + itemGoal + " " + goal);
					}
				}
			}
		}
		
		/// <summary>
		/// Example: holding 4 Ore when 5 are needed flags Ore, while holding 6 does not. The flag
		/// is only ever set to true, never cleared.
		/// </summary>
		public void CheckQuestItems ()
		{
			//listen for inventory changes
			GameManager.State.Inventory.OnItemAdded += OnItemsAdded;
			
			UpdateItemsNeededForQuests ();
			
			foreach (InventoryItem item in GameManager.State.Inventory.GetAllItems ())
			{
				if (_itemsNeededForQuests.ContainsKey (item.DatabaseName))
				{
					if (GameManager.State.Inventory.GetItemCount (item.DatabaseName) <= _itemsNeededForQuests [item.DatabaseName])
						item.IsNeededForQuest = true;
				}
			}
		}
		
		List <Character> _levelUpCharacters = new List <Character>();
		
		/// <summary>
		/// Only the first level-up schedules ShowLevelUp, 0.3 seconds later; later ones in that
		/// window just join the list, so three characters leveling together get one alert.
		/// ShowLevelUp clears the list, which reopens it for the next batch.
		/// </summary>
		private void OnLevelUp (Character character)
		{
			_levelUpCharacters.Add (character);
			if (_levelUpCharacters.Count == 1)
				Invoke ("ShowLevelUp", 0.3f);
		}
		
		private void ShowLevelUp ()
		{
			DerelictsDialogueUI.Instance.ShowAlert ("<color=#beb4b4>" + "LEVEL UP" + "</color>\n\nAbility points available", 2f);
			_levelUpCharacters.Clear();
			Events.Tutorial ("09_LevelUp");
			AudioManager.PlayUISound ("Level Up");
		}
		
		/// <summary>
		/// When the quest turns Active, the alert announces the new mission and quest-level item
		/// progress is synced with the current inventory, so a quest for items already held can
		/// succeed at once. When it turns Success, the quest's "Cleanup" Lua runs first and the
		/// alert stays 3 seconds instead of 2. The needed-items table is rebuilt before the alert
		/// in both cases.
		/// </summary>
		private void OnQuestStateChanged (string quest)
		{
			Debug.Log ("Quest state changed: " + quest + " -> " + QuestLog.GetQuestState (quest));
			StringBuilder stringBuilder = new StringBuilder();
			QuestState state = QuestLog.GetQuestState (quest);
			float duration = 2f;
			if (state == QuestState.Active)	// quest accepted
			{
				stringBuilder.Append (string.Format ("<color=#d0d0d0>{0}</color>\n\n", "NEW MISSION"));
				stringBuilder.Append (QuestTracker.GetQuestTitle (quest));
				string itemGoal = DialogueLua.GetQuestField (quest, "Item_Goal").AsString;
				if (!string.IsNullOrEmpty (itemGoal))
					UpdateItemProgress (quest, 0, itemGoal);
				AudioManager.PlayUISound ("Mission Accepted");
			}
			else if (state == QuestState.Success)
			{
				//run the cleanup script any
				string cleanup = DialogueLua.GetQuestField (quest, "Cleanup").AsString;
				if (!string.IsNullOrEmpty (cleanup))
					Lua.Run (cleanup);
				
				stringBuilder.Append (string.Format ("<color=#d0d0d0>{0}</color>\n\n", QuestTracker.GetQuestTitle (quest)));
				stringBuilder.Append (string.Format ("<color=#10a010>{0}</color>", "COMPLETED"));
				duration = 3f;	// longer so we can see the rewards
				
				Events.Tutorial ("15_MissionCompleted");
				AudioManager.PlayUISound ("Mission Completed");
			}
			
			UpdateItemsNeededForQuests ();
			
			DerelictsDialogueUI.Instance.ShowAlertTimed (stringBuilder.ToString(), duration);
		}
		
		private void OnQuestEntryStateChanged (string quest, int entry)
		{
			// Entry changes are ignored unless the quest itself is Active.
			if (QuestLog.GetQuestState (quest) != QuestState.Active)
				return;
			
			Debug.Log ("Quest entry state changed: " + quest + ":" + entry + " -> " + QuestLog.GetQuestEntryState (quest, entry));
			
			// A newly active entry syncs its item progress with the inventory, the same way a
			// newly accepted quest does.
			if (QuestLog.GetQuestEntryState (quest, entry) == QuestState.Active)
			{
				//check if item goal for update progress
				string itemGoal = DialogueLua.GetQuestField (quest, GetEntryItemGoalFieldName (entry)).AsString;
				if (!string.IsNullOrEmpty (itemGoal))
					UpdateItemProgress (quest, entry, itemGoal);
				
				UpdateItemsNeededForQuests ();
				return;
			}
			else if (QuestLog.GetQuestEntryState (quest, entry) == QuestState.Success)
			{
				// Two alerts are shown: the entry line in grey for 1 second, then the same line
				// with a green check for 4 seconds.
				StringBuilder greyAlert = new StringBuilder();
				Events.Tutorial ("08_MissionCheckpoint");
				greyAlert.Append (string.Format ("<color=#d0d0d0>{0}</color>\n\n", QuestTracker.GetQuestTitle (quest)));
				greyAlert.Append(GetEntryLine (quest, entry, false));
				DerelictsDialogueUI.Instance.ShowAlertTimed(greyAlert.ToString().TrimEnd(new char[]{'\n'}), 1f);
				AudioManager.PlayUISound ("Mission Updated");
				StringBuilder checkedAlert = new StringBuilder();
				checkedAlert.Append (string.Format ("<color=#d0d0d0>{0}</color>\n\n", QuestTracker.GetQuestTitle (quest)));
				checkedAlert.Append(GetEntryLine (quest, entry, true));
				DerelictsDialogueUI.Instance.ShowAlertTimed(checkedAlert.ToString().TrimEnd(new char[]{'\n'}), 4f);
				
					// Chains entries: if the finished entry had positive progress and a later
					// entry exists, the next one is activated. For example, entry 2 of 3
					// succeeding with Entry_2_Progress 5 activates entry 3, while progress 0 or
					// the last entry leaves things as they are.
					if (DialogueLua.GetQuestField (quest, GetEntryProgressFieldName (entry)).AsInt > 0 && QuestLog.GetQuestEntryCount (quest) > entry)
					{
						Debug.Log ("Auto-activated quest " + quest + " entry " + (entry + 1));
						DerelictsDialogueUI.Instance.SetQuestEntryState (quest, entry + 1, "active");
					}
			}
			
			UpdateItemsNeededForQuests ();
		}
		
		//update goal where special items are used
		private void OnItemsAdded (int index, InventoryItem item)
		{
			// After flagging the item, progress is pushed to every active quest, and every Active
			// entry, whose item goal matches the item's Name.
			if (item == null)
			{
				Debug.LogWarning ("OnItemsAdded: item == null???");
				return;
			}
			
			if (_itemsNeededForQuests.ContainsKey (item.DatabaseName))
			{
				if (GameManager.State.Inventory.GetItemCount (item.DatabaseName) <= _itemsNeededForQuests [item.DatabaseName])
					item.IsNeededForQuest = true;
			}
			
			string[] activeQuests = QuestLog.GetAllQuests (QuestState.Active);
			
			foreach (string q in activeQuests)
			{
				string itemGoal = DialogueLua.GetQuestField (q, "Item_Goal").AsString;
				if (itemGoal == item.Name)
					UpdateItemProgress (q, 0, item.Name);
				
				for (int i = 1; i <= QuestLog.GetQuestEntryCount (q); ++i)
				{
					//this should take automatic failure actions into consideration - skip fail states
					if (QuestLog.GetQuestEntryState (q, i) != QuestState.Active)
						continue;
					
					itemGoal = DialogueLua.GetQuestField (q, GetEntryItemGoalFieldName (i)).AsString;
					if (itemGoal == item.Name)
						UpdateItemProgress (q, i, itemGoal);
				}
			}
		}
		
		/// <summary>
		/// Uses the whole inventory count, not just the added item, clamped to the goal. With goal
		/// 3, holding 5 writes Progress 3 and succeeds, while holding 2 writes 2. A goal of 0 or
		/// less is logged and progress is left untouched.
		/// </summary>
		void UpdateItemProgress (string quest, int entry, string itemName)
		{
			int itemCount = GameManager.State.Inventory.GetItemCount (itemName);
			
			if (entry == 0)
			{
				//don't update quest if it's a success already or something
				if (QuestLog.GetQuestState (quest) == QuestState.Success)
					return;
				
				int goal = DialogueLua.GetQuestField (quest, "Goal").AsInt;
				if (goal <= 0)
				{
					Debug.LogError ("Quest " + quest + " has invalid Goal: " + goal);
					return;
				}
				
				itemCount = Mathf.Min (itemCount, goal);
				Debug.Log ("UpdateItemProgress: " + quest + " " + itemName + " -> " + itemCount);
				DialogueLua.SetQuestField (quest, "Progress", itemCount);
				
				if (itemCount >= goal)
				{
					QuestLog.SetQuestState (quest, QuestState.Success);
				}
			}
			else
			{
				//don't update entry if it's a success already or something
				if (QuestLog.GetQuestEntryState (quest, entry) != QuestState.Active)
					return;
				
				int goal = DialogueLua.GetQuestField (quest, GetEntryGoalFieldName (entry)).AsInt;
				if (goal <= 0)
				{
					Debug.LogError ("Entry " + entry + " of quest " + quest + " has invalid Goal: " + goal);
					return;
				}
				
				itemCount = Mathf.Min (itemCount, goal);
				Debug.Log ("UpdateItemProgress: " + quest + " " + entry + " " + itemName + " -> " + itemCount);
				DialogueLua.SetQuestField (quest, GetEntryProgressFieldName (entry), itemCount);
				
				if (itemCount >= goal)
				{
					DerelictsDialogueUI.Instance.SetQuestEntryState (quest, entry, "success");
				}
			}
			
		}
		
		/// <summary>
		/// Every matching quest-level and entry goal gets one kill, so one unit can advance several
		/// goals at once; entries are checked whatever their state.
		/// </summary>
		private void OnUnitKilled (CombatUnit unit)
		{
			string[] activeQuests = QuestLog.GetAllQuests (QuestState.Active);
			foreach (string q in activeQuests)
			{
				string killGoal = DialogueLua.GetQuestField (q, "Kill_Goal").AsString;
				if (killGoal == unit.Name)
					UpdateKillProgress (q, 0);
				for (int i = 1; i <= QuestLog.GetQuestEntryCount (q); ++i)
				{
					killGoal = DialogueLua.GetQuestField (q, GetEntryKillGoalFieldName (i)).AsString;
					if (killGoal == unit.Name)
						UpdateKillProgress (q, i);
				}
			}
		}
		
		/// <summary>
		/// Adds one kill to the stored progress, capped at the goal: Progress 2 with Goal 3 becomes
		/// 3 and marks success, and further kills keep it at 3.
		/// </summary>
		void UpdateKillProgress (string quest, int entry)
		{
			if (entry == 0)
			{
				int progress = DialogueLua.GetQuestField (quest, "Progress").AsInt;
				int goal = DialogueLua.GetQuestField (quest, "Goal").AsInt;
				if (goal <= 0)
				{
					Debug.LogError ("Quest " + quest + " has invalid Goal: " + goal);
					return;
				}
				progress = Mathf.Min (progress + 1, goal);
				DialogueLua.SetQuestField (quest, "Progress", progress);
				
				if (progress >= goal)
				{
					QuestLog.SetQuestState (quest, QuestState.Success);
				}
			}
			else
			{
				int progress = DialogueLua.GetQuestField (quest, GetEntryProgressFieldName (entry)).AsInt;
				int goal = DialogueLua.GetQuestField (quest, GetEntryGoalFieldName (entry)).AsInt;
				if (goal <= 0)
				{
					Debug.LogError ("Entry " + entry + " of quest " + quest + " has invalid Goal: " + goal);
					return;
				}
				progress = Mathf.Min (progress + 1, goal);
				DialogueLua.SetQuestField (quest, GetEntryProgressFieldName (entry), progress);
				
				if (progress >= goal)
				{
					DerelictsDialogueUI.Instance.SetQuestEntryState (quest, entry, "success");
				}
			}
		}
		
		//helper in case we add something like "GOAL_1" etc
		//must correspond exactly to lua names, EACH character is used
		public static string GetEntryItemGoalFieldName (int entry)
		{
			// Entry 2 yields "Entry_2_Item_Goal"; the three helpers below follow the same pattern
			// with their own suffix.
			return string.Format ("Entry_{0}_Item_Goal", entry);
		}
		
		public static string GetEntryKillGoalFieldName (int entry)
		{
			return string.Format ("Entry_{0}_Kill_Goal", entry);
		}
		
		public static string GetEntryProgressFieldName (int entry)
		{
			return string.Format ("Entry_{0}_Progress", entry);
		}
		
		public static string GetEntryGoalFieldName (int entry)
		{
			return string.Format ("Entry_{0}_Goal", entry);
		}
		
		/// <summary>
		/// Completed lines are green with a check-mark prefix and uncompleted ones are grey with
		/// spaces. Each ends with a newline that callers trim.
		/// </summary>
		private string GetEntryLine (string quest, int entry, bool completed)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append (string.Format ("<color={0}>", (completed ? "#10a010" : "#d0d0d0")));
			stringBuilder.Append (string.Format ("{0}  {1}</color>\n", (completed ? "√  " : "  "), QuestLog.GetQuestEntry ( quest, entry )));
			return stringBuilder.ToString();
		}
		
	}
}
