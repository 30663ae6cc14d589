/*
 * Shows a character's level and XP, then animates gained experience over animationDuration
 * seconds. The number counts up on an ease-out curve, and the level label advances and flashes for
 * each threshold crossed. SetCharacter must run first, since AddXP reads the stored Character. The
 * animation only changes the display; this code never writes experience or level back to the
 * character.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts {

	public class CharacterLevelUpPanel : MonoBehaviour {

		public Image portrait;
		public TextMeshProUGUI characterName;
		public TextMeshProUGUI nickname;
		public TextMeshProUGUI characterClass;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI xpText;
		public Image xpBar;
		public float animationDuration;

		public Character Character {
			get;
			private set;
		}

		public void SetCharacter(Character c) {

			Character = c;

			portrait.sprite = c.Portrait;
			characterName.text = c.Name;
			nickname.text = c.Nickname;
			characterClass.text = c.Class != null ? c.Class.Name : string.Empty;
			levelText.text = string.Format("LEVEL {0}", c.Level);

			// The XP label's denominator is the total needed to reach the next level.
			int currentLevelXP = GameManager.Instance.config.GetLevelXP(c.Level + 1);
			SetXPText(c.Experience, currentLevelXP);
			xpBar.fillAmount = c.GetFractionToNextLevel();
		}

		private void SetXPText(int xp, int nextLevelXP) {
			xpText.text = string.Format("XP {0}/{1}", xp, nextLevelXP);
		}

		public void AddXP(int xp) {
			StartCoroutine(AnimateXP(xp));
		}

		private IEnumerator AnimateXP(int xp) {

			int target = Character.Experience + xp;

			int level = Character.Level;
			int levelXP = GameManager.Instance.config.GetLevelXP(Character.Level);
			int nextLevelXP = GameManager.Instance.config.GetLevelXP(Character.Level + 1);
			int currentXP = 0;

			// Runs once per frame. The while loop handles crossing several levels in one step:
			// currentXP 650 with thresholds 300 and 600 advances two levels. The bar shows
			// progress within the current level, so levelXP 100, nextLevelXP 300 and currentXP 200
			// give (200-100)/(300-100) = 0.5.
			System.Action update = () => {

				// next level threshold reached
				while(currentXP >= nextLevelXP) {

					level++;
					levelXP = nextLevelXP;
					nextLevelXP = GameManager.Instance.config.GetLevelXP(level + 1);
					levelText.text = string.Format("LEVEL {0}", level);

					DG.Tweening.Sequence s = DG.Tweening.DOTween.Sequence();
					Color c = levelText.color;

					// Flashes the label to white, then eases back to the colour it had when the
					// level was crossed.
					s.Append(levelText.DOColor(Color.white, 0.15f));
					s.Append(levelText.DOColor(c, 0.45f).SetEase(Ease.OutCubic));

					Events.Tutorial("09_LevelUp");

				}

				SetXPText(currentXP, nextLevelXP);
				xpBar.fillAmount = ((float) (currentXP - levelXP) / (nextLevelXP - levelXP));

			};

			float timePassed = 0f;

			while(timePassed < animationDuration) {
				
				// Eases from the character's current Experience to target, using elapsed time as a
				// fraction of the duration.
				currentXP = (int) DG.Tweening.DOVirtual.EasedValue(Character.Experience, target, timePassed / animationDuration, Ease.OutQuad);
				update();

				timePassed += Time.deltaTime;

				yield return null;
			}

			// Snapping to the target ensures the final value is shown even when the last frame
			// falls short of it, or when animationDuration is zero and the loop never runs.
			currentXP = target;
			update();
		}
	}

}
