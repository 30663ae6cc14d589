/*
 * Fills a character summary card (portrait, name, class, level, health, shields and experience
 * bar) from either a roster Character or a CombatUnit in battle. The two setters write the same UI
 * fields independently of each other. Only SetCharacter records the Character property.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts {
	public class CharacterInfoPanel : MonoBehaviour {

		public Image portrait;
		public TextMeshProUGUI characterName;
		public TextMeshProUGUI nickname;
		public TextMeshProUGUI characterClass;
		public TextMeshProUGUI level;
		public Image xpBar;
		public TextMeshProUGUI health;
		public TextMeshProUGUI shields;

		/// <summary>
		/// Holds the character last passed to SetCharacter; SetUnit leaves it unchanged.
		/// </summary>
		public Character Character {
			get;
			private set;
		}

		public void SetCharacter(Character c) {

			Character = c;

			portrait.sprite = c.Portrait;
			characterName.text = c.Name;
			nickname.text = "Biomechanical";
			// A character without a class shows an empty class label.
			characterClass.text = c.Class != null ? c.Class.Name : string.Empty;
			level.text = string.Format("LEVEL {0}", c.Level);
			health.text = string.Format("HEALTH: {0}/{1}", Stats.RoundToInt(c.Health), Stats.RoundToInt(c.MaxHealth));
			shields.text = string.Format("SHIELDS: {0}/{1}", Stats.RoundToInt(c.Shields), Stats.RoundToInt(c.MaxShields));
			xpBar.fillAmount = c.GetFractionToNextLevel();
		}

		public void SetUnit(CombatUnit u) {

			portrait.sprite = u.Portrait;
			characterName.text = u.Name;
			// Combat values come from the unit's own stat table, not from a Character, and are
			// rounded to whole numbers for display.
			health.text = string.Format("HEALTH: {0}/{1}", Stats.RoundToInt(u.Stats[StatType.Health]), Stats.RoundToInt(u.Stats[StatType.MaxHealth]));
			shields.text = string.Format("SHIELDS: {0}/{1}", Stats.RoundToInt(u.Stats[StatType.Shields]), Stats.RoundToInt(u.Stats[StatType.MaxShields]));
			level.text = string.Format("LEVEL {0}", u.Level);

			// A unit backed by a character replaces the unit name and shows that character's class
			// and XP. Other units clear both fields so values from a previously shown card don't
			// remain.
			if(u.Character != null) {
				characterName.text = u.Character.Name;
				characterClass.text = u.Character.Class != null ? u.Character.Class.Name : string.Empty;
				xpBar.fillAmount = u.Character.GetFractionToNextLevel();
			}
			else {
				characterClass.text = string.Empty;
				xpBar.fillAmount = 0;
			}

			nickname.text = CombatUnit.UnitTypeToString(u.Type);
		}
	}

}
