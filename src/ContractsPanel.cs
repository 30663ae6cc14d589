/*
 * Lists contract quests and lets the player take or complete the selected one. UpdateContents
 * rebuilds the buttons from unassigned and active quests, works out how far the selected button's
 * border reaches toward the details panel, and reselects the stored index. SetSelectedQuest fills
 * the details for that index, and OnAcceptButton completes or starts the quest, then rebuilds
 * everything. _displayedQuests and _buttons share indices, so both are rebuilt together.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using TMPro;

namespace Derelicts
{
	public class ContractsPanel : MonoBehaviour 
	{

		public RectTransform contractListLayout;
        public RectTransform detailsPanel;
        public GameObject contractButtonPrefab;
        public TextMeshProUGUI title;
        public TextMeshProUGUI details;
        public TextMeshProUGUI payment;
        public Button acceptButton;

        public GameObject statusPanel;
        public TextMeshProUGUI statusText;

        private List<string> _displayedQuests;
        private List<ContractButton> _buttons;
        private int _selectedQuestIndex = 0;
        private float _panelGap;

        public void UpdateContents()
        {
            // Only children that carry a Button are destroyed, so other children of the layout
            // stay in place.
            _buttons = new List<ContractButton>();
            foreach (Transform child in contractListLayout)
            {
                if (child.GetComponent<Button>() != null)
                {
                    Destroy(child.gameObject);
                }
            }

            var quests = QuestLog.GetAllQuests(QuestState.Unassigned | QuestState.Active);
            _displayedQuests = new List<string>();

            foreach (var quest in quests)
            {
                var isContract = DialogueLua.GetQuestField(quest, "Is_Contract").AsBool;
                if (!isContract) continue;

                var questGroup = QuestLog.GetQuestGroup(quest);
                // Contracts in the Main or Side groups are listed only once their Used field is
                // true; other groups need only Is_Contract.
                if (questGroup == "Main" || questGroup == "Side")
                {
                    var isUsed = DialogueLua.GetQuestField(quest, "Used").AsBool;
                    if (!isUsed) continue;
                }

                var questState = QuestLog.GetQuestState(quest);
                // Unassigned contracts are offered to take; active ones appear only while
                // CanQuestBeCompleted holds, so contracts still in progress are hidden.
                if (questState == QuestState.Unassigned)
                {
                    _displayedQuests.Add(quest);
                }
                else if (CanQuestBeCompleted(quest))
                {
                    _displayedQuests.Add(quest);
                }
                
            }

            var listBackground = (contractListLayout.parent as RectTransform);

            var corners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[0]
            // is the details panel's bottom-left and corners[3] the background's bottom-right,
            // both mapped into the details panel's parent space.
            detailsPanel.GetWorldCorners(corners);
            var detailsTopLeft = detailsPanel.parent.InverseTransformPoint(corners[0]);
            listBackground.GetWorldCorners(corners);
            var backgroundTopRight = detailsPanel.parent.InverseTransformPoint(corners[3]);

            var backgroundWidth = listBackground.GetRectTransformSize().x;
            var contractWidth = contractListLayout.GetRectTransformSize().x;
            // The gap is the distance from the background's right edge to the details panel's left
            // edge, plus half of what the background's width exceeds the list's by, plus 8. With
            // edges at 300 and 400 and widths 320 and 300: 100 + 10 + 8 = 118.
            _panelGap = ((detailsTopLeft.x - backgroundTopRight.x) + (backgroundWidth - contractWidth) / 2) + 8f;
            

			for (int i = 0; i < _displayedQuests.Count; i++)
            {
                var btn = Instantiate(contractButtonPrefab).GetComponent<ContractButton>();
                _buttons.Add(btn);
                btn.Initialize(contractListLayout, QuestTracker.GetQuestTitle(_displayedQuests[i]).ToUpper());
                btn.SetExtended(0f);

				// Copies i so each listener keeps its own index; the for-loop variable is shared,
				// so capturing it directly would give every button the final count.
				var index = i;

				btn.GetComponent<Button>().onClick.AddListener (() => 
					{
						SetSelectedQuest(index);
					});
            }

            // init selected quest
            SetSelectedQuest(_selectedQuestIndex);



        }

        public void SetSelectedQuest(int index)
        {
            var originalIndex = _selectedQuestIndex;
            _selectedQuestIndex = index;

            // Out-of-range indices fall back to the first quest, or to -1 when the list is empty;
            // a stored 2 becomes 0 after the list shrinks to two quests.
            if (_selectedQuestIndex == -1 || _selectedQuestIndex > _displayedQuests.Count - 1)
            {
                _selectedQuestIndex = _displayedQuests.Count > 0 ? 0 : -1;
            }

            // The old button is reset only if that index still exists in the current list.
            if (originalIndex != -1 && originalIndex < _displayedQuests.Count)
            {
                _buttons[originalIndex].SetExtended(0f);
            }

            

            if (_selectedQuestIndex == -1)
            {
                title.text = string.Empty;
                details.text = string.Empty;
                payment.text = string.Empty;
                acceptButton.gameObject.SetActive(false);
                if (statusPanel != null) statusPanel.SetActive(false);
            }
			else
            {
                var quest = _displayedQuests[_selectedQuestIndex];

                title.text = QuestTracker.GetQuestTitle(quest).ToUpper();
                details.text = QuestTracker.GetQuestDescription(quest);
                var payValue = DialogueLua.GetQuestField(quest, "Payment").AsInt;
                payValue = GameManager.State.GetQuestRewardWithBonus(payValue);
                payment.text = string.Format("{0}cc UPON COMPLETION", payValue);
                _buttons[_selectedQuestIndex].SetExtended(_panelGap);

                acceptButton.gameObject.SetActive(true);
                var acceptText = acceptButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                // The same button takes a contract or completes it, depending on whether the
                // quest's last entry is active.
                acceptText.text = CanQuestBeCompleted(quest) ? "COMPLETE" : "TAKE CONTRACT";

            }

            

        }

        public void OnAcceptButton()
        {
            if (_selectedQuestIndex == -1)
                return;

            var quest = _displayedQuests[_selectedQuestIndex];
            // A completable quest is marked Success and paid out, then item goals are cleared for
            // the quest itself (slot 0) and for each entry from 1 to entryCount.
            if (CanQuestBeCompleted(quest))
            {
                QuestLog.SetQuestState(quest, QuestState.Success);

                var payValue = DialogueLua.GetQuestField(quest, "Payment").AsInt;
                payValue = GameManager.State.GetQuestRewardWithBonus(payValue);
                if (payValue > 0)
                {
                    // The reward is paid only when it is positive, and it is passed to UseCredits
                    // negated.
                    GameManager.State.UseCredits(-payValue, true);
                }

                var itemGoal = DialogueLua.GetQuestField(quest, "Item_Goal").AsString;
                if (!string.IsNullOrEmpty(itemGoal))
                {
                    DialogueHelpers.ClearItemGoal(quest, 0, true);
                }
                    

                var entryCount = QuestLog.GetQuestEntryCount(quest);
                for (int i = 1; i <= entryCount; i++)
                {
                    var entryItemGoal = DialogueLua.GetQuestField(quest, QuestTracker.GetEntryItemGoalFieldName(i)).AsString;
                    if (!string.IsNullOrEmpty(entryItemGoal))
                    {
                        DialogueHelpers.ClearItemGoal(quest, i, true);
                    }
                }
            }
            else
            {
                QuestLog.StartQuest(quest);

                var startEntryCount = QuestLog.GetQuestEntryCount(quest);
                if (startEntryCount > 0)
                {
                    DerelictsDialogueUI.Instance.SetQuestEntryState(quest, 1, "active");
                }
                
            }

            // Rebuilding reapplies the filters, so a completed quest drops out and the stored
            // selection is clamped to the new list.
            UpdateContents();
        }

        /// <summary>
        /// Entries are numbered from 1, so entryCount is the last one: with 3 entries the quest is
        /// completable when entry 3 is Active, and a quest with no entries never is.
        /// </summary>
        private bool CanQuestBeCompleted(string quest)
        {
            var entryCount = QuestLog.GetQuestEntryCount(quest);
            return entryCount > 0 && QuestLog.GetQuestEntryState(quest, entryCount) == QuestState.Active;
        }

	}
}
