/*
 * The grid of ability buttons on the crew screen's ability page: one row per character level, each
 * direct child of this object being the row of that level (first child level 1) and holding that
 * level's AbilityButtons. AbilityPanel fills it in level order: a call for a new level (newLevel, or
 * a level other than the previous call's) starts at the first button of that row and clears the
 * row, later calls for the same level take the next button. Buttons of abilities the character is
 * too low to learn are not interactable. Rank -1 marks the specialization choice and -2 the locked
 * specialization slot (AbilityButton shows both).
 */
using UnityEngine;

namespace Derelicts
{
    public class CharacterAbilityLayout : MonoBehaviour
    {
        private AbilityButton[][] _rows;
        private int _lastLevel;
        private int _column;

        private void Awake()
        {
            InitializeButtons();
        }

        public void ResetButtons()
        {
            InitializeButtons();
            foreach (var row in _rows)
            {
                ClearRow(row);
            }
            _lastLevel = 0;
            _column = 0;
        }

        public void SetAbility(int level, bool newLevel, CharacterAbility ability, int rank, bool unlocked)
        {
            InitializeButtons();

            int rowIndex = level - 1;
            if (rowIndex < 0 || rowIndex >= _rows.Length)
            {
                Debug.LogWarning("CharacterAbilityLayout: no row for level " + level);
                return;
            }

            if (newLevel || level != _lastLevel)
            {
                _column = 0;
                ClearRow(_rows[rowIndex]);
            }
            else
            {
                _column++;
            }
            _lastLevel = level;

            var buttons = _rows[rowIndex];
            if (_column >= buttons.Length)
            {
                Debug.LogWarning("CharacterAbilityLayout: too many abilities on level " + level);
                return;
            }

            var button = buttons[_column];
            button.SetAbility(ability, rank);
            button.SetInteractable(unlocked);
        }

        private void InitializeButtons()
        {
            if (_rows != null)
            {
                return;
            }

            _rows = new AbilityButton[transform.childCount][];
            for (int i = 0; i < transform.childCount; i++)
            {
                _rows[i] = transform.GetChild(i).GetComponentsInChildren<AbilityButton>();
                foreach (var button in _rows[i])
                {
                    button.Initialize();
                }
            }
        }

        private static void ClearRow(AbilityButton[] row)
        {
            foreach (var button in row)
            {
                button.SetAbility(null, 0);
                button.SetInteractable(false);
            }
        }
    }
}
