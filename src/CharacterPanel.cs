/*
 * Drives a crew member detail view. It resolves the character from the game state's roster and
 * titles the panel with the member's position out of the roster size. It then hands the character
 * to the info and equipment child panels. Awake must run before any setter so the title text and
 * child panels are found.
 */
using TMPro;
using UnityEngine;

namespace Derelicts {
	public class CharacterPanel : MonoBehaviour {

		private TextMeshProUGUI _titleText;
		private const string TitleFormat = "MERCENARY {0}/{1}";

		private Character _character;
		private CharacterInfoPanel _infoPanel;
		private EquipmentStatsPanel _equipmentPanel;

		private void Awake() {
			_titleText = transform.Find("Frame/Title").GetComponent<TextMeshProUGUI>();
			_infoPanel = GetComponentInChildren<CharacterInfoPanel>();
			_equipmentPanel = GetComponentInChildren<EquipmentStatsPanel>();
		}

		public void SetCharacter(Character c) {

			// A character not in the roster gives -1, so the title shows 0 as its position.
			int index = GameManager.State.Characters.IndexOf(c);

			SetTitle(index + 1);

			_character = c;
			_infoPanel.SetCharacter(c);
			_equipmentPanel.SetCharacter(c);
		}

		public void SetCharacter(int index) {

			Character c = GameManager.State.Characters[index];

			SetTitle(index + 1);

			_character = c;
			_infoPanel.SetCharacter(c);
			_equipmentPanel.SetCharacter(c);
		}

		/// <summary>
		/// Resets the character's max health & shields, and updates 
		/// the character panel & crew cards.
		/// </summary>
		public void UpdatePanel() {
			// Does nothing until a character has been set.
			if(_character != null) {
				_character.UpdateMaxShieldsAndHealth();
				SetCharacter(_character);
				CrewUI.Instance.UpdateCards();
			}
		}

		/// <summary>
		/// Takes the 1-based position; the total is the current roster count.
		/// </summary>
		private void SetTitle(int index) {
			_titleText.text = string.Format(TitleFormat, index, GameManager.State.Characters.Count);
		}
	}

}
