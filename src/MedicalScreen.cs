/*
 * Shows the medical bay with one row per party slot and heals a character to full for a credit
 * cost. Show fills three rows and the credit display before fading in. OnHealButton charges and
 * heals one row, then rechecks the other rows' buttons. OnCloseButton fades out, then returns to
 * base.
 */
using UnityEngine;
using DG.Tweening;

namespace Derelicts
{
	public class MedicalScreen : MonoBehaviour 
	{

		public PatientRow[] patientRows;
        public CreditsDisplay creditsDisplay;
        


        public void Show(bool show)
        {
            if (show)
            {
                creditsDisplay.SetCredits(GameManager.State.Credits);
                // Always fills three rows, passing null for slots past the party size, so
                // patientRows needs at least three entries.
                for (int i = 0; i < 3; i++)
                {
                    if (i >= GameManager.State.Characters.Count)
                    {
                        patientRows[i].SetCharacter(null);
                        continue;
                    }

                    patientRows[i].SetCharacter(GameManager.State.Characters[i]);

                }

                GetComponent<PanelFader>().Show(true, null);
            }
            else
            {
                GetComponent<PanelFader>().Show(false, null);
            }
        }

        public void OnHealButton(int row)
        {
            patientRows[row].AnimateHeal();
            // The cost is read before Health is set to full.
            GameManager.State.UseCredits(patientRows[row].GetHealCost(), true);
            GameManager.State.Characters[row].Health = GameManager.State.Characters[row].MaxHealth;

            // The other rows are rechecked after the charge; the healed row is not.
            for(int i = 0; i < 3; i++)
            {
                if (i != row)
                {
                    patientRows[i].UpdateHealButtonStatus();
                }
            }
        }

        public void OnCloseButton()
        {
            GetComponent<PanelFader>().Show(false, () =>
            {
                gameObject.SetActive(false);
                BaseUIManager.Instance.ReturnToBase();
            });
        }

	}
}
