/*
 * Bar screen holding the contracts and mercenaries panels. Show(true) refreshes the credit
 * display, fades in and refreshes both panels one frame later. Closing fades out, deactivates the
 * screen and returns to the base view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{

    public class BarScreen : MonoBehaviour
    {
        public ContractsPanel contractsPanel;
        public MercenariesPanel mercenariesPanel;
        public CreditsDisplay creditsDisplay;

        //---------------------------------------------------------------------

        public void Initialize()
        {
            mercenariesPanel.Initialize();
        }

        public void Show(bool show)
        {
            if (show)
            {
                // Credits are read on every show, so the display matches the current game state.
                creditsDisplay.SetCredits(GameManager.State.Credits);

                GetComponent<PanelFader>().Show(true);
                StartCoroutine(FadeIn());
            }
            else
            {
                GetComponent<PanelFader>().Show(show);
            }
        }

        private System.Collections.IEnumerator FadeIn()
        {
            // Give chance for level contracts to be initialized first
            yield return null;
            contractsPanel.UpdateContents();
            mercenariesPanel.UpdateContents();
        }

        //---------------------------------------------------------------------

        public void OnCloseButton()
        {
            // Deactivation and the return to base wait until the fade-out finishes.
            GetComponent<PanelFader>().Show(false, () => {
                gameObject.SetActive(false);
                BaseUIManager.Instance.ReturnToBase();
            });
        }
    }
}
