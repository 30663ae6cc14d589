/*
 * The quest log over the crew screen: a list with one button per active quest (titles with the
 * ship name filled in) and the selected quest's title and details. Details come from the scene's
 * QuestTracker (description plus the active and completed entries) or, without a tracker, from the
 * quest description alone. Show rebuilds the list from the Dialogue System's QuestLog each time,
 * keeping the selection when that quest is still active; Hide closes the panel.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class QuestLogPanel : MonoBehaviour
    {
        public RectTransform questListLayout;
        public GameObject questButtonPrefab;
        public TextMeshProUGUI title;
        public TextMeshProUGUI details;

        private readonly List<string> _quests = new List<string>();
        private readonly List<Button> _buttons = new List<Button>();
        private string _selectedQuest;
        private QuestTracker _questTracker;

        public void Show()
        {
            gameObject.SetActive(true);
            if (_questTracker == null)
            {
                _questTracker = FindObjectOfType<QuestTracker>();
            }
            UpdateContents();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void UpdateContents()
        {
            foreach (var button in _buttons)
            {
                Destroy(button.gameObject);
            }
            _buttons.Clear();
            _quests.Clear();

            _quests.AddRange(QuestLog.GetAllQuests(QuestState.Active));
            for (int i = 0; i < _quests.Count; i++)
            {
                var button = Instantiate(questButtonPrefab).GetComponent<Button>();
                button.transform.SetParent(questListLayout, false);
                button.GetComponentInChildren<TextMeshProUGUI>().text = QuestTracker.GetQuestTitle(_quests[i]).ToUpper();

                int index = i;
                button.onClick.AddListener(() => SelectQuest(index));
                _buttons.Add(button);
            }

            int selected = _quests.IndexOf(_selectedQuest);
            SelectQuest(selected >= 0 ? selected : 0);
        }

        private void SelectQuest(int index)
        {
            if (index < 0 || index >= _quests.Count)
            {
                _selectedQuest = null;
                title.text = "NO ACTIVE MISSIONS";
                details.text = string.Empty;
                return;
            }

            _selectedQuest = _quests[index];
            title.text = QuestTracker.GetQuestTitle(_selectedQuest).ToUpper();
            details.text = (_questTracker != null) ? _questTracker.GetQuestDetails(_selectedQuest) : QuestTracker.GetQuestDescription(_selectedQuest);

            for (int i = 0; i < _buttons.Count; i++)
            {
                var toggle = _buttons[i].GetComponent<ToggleButton>();
                if (toggle != null)
                {
                    toggle.SetSelected(i == index);
                }
            }
        }
    }
}
