/*
 * Game over screen. On Start it fades the panel in, chooses the death text from OutOfEnergy, and
 * either fills or hides the arena summary, which lists the crew and who killed them. Both buttons
 * hide the canvas and report Quit or Restart through OnButtonPressed. OutOfEnergy and
 * ShowArenaScore must be set before Start runs to have any effect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Text;

namespace Derelicts
{
    public class GameOverPanel : MonoBehaviour
    {
        public enum GameOverResult
        {
            Quit,
            Restart
        }

        public event System.Action<GameOverPanel, GameOverResult> OnButtonPressed;

        public GameObject panel;
        public Text reasonText;

        public string combatDeathText = "You were defeated in combat and your remains are left to rot in the derelict.";
        public string energyDeathText = "You ran out of energy and your remains are left to rot in the derelict.";

        public bool OutOfEnergy { get; set; }
        public bool ShowArenaScore { get; set; }
        public GameObject arenaPanel;
        public TextMeshProUGUI crewText;
        public TextMeshProUGUI killedByText;

        void Start()
        {
            if (ShowArenaScore)
            {
                ShowArenaPanel();
            } else
            {
                arenaPanel.SetActive(false);
            }
            var cg = panel.GetComponent<CanvasGroup>();
            // Alpha is set to zero first so that the half-second fade starts from invisible.
            cg.alpha = 0; 
            cg.DOFade(1f, 0.5f);
            reasonText.text = OutOfEnergy ? energyDeathText : combatDeathText;
        }

        public void ShowArenaPanel()
        {
            arenaPanel.SetActive(true);

            StringBuilder str = new StringBuilder();
            foreach(var c in GameManager.State.Characters)
            {
                // A character with no class is listed with an empty class name.
                string cname = c.Class != null ? c.Class.Name : string.Empty;
                str.Append(string.Format("{0} - Lvl {1} {2}\n", c.Name, c.Level, cname));
            }
            crewText.text = str.ToString();
            killedByText.text = GameManager.State.ArenaScore.KilledBy;
        }

        public void OnQuitButton()
        {
            // The canvas is hidden before listeners are told, so the screen is gone whatever they
            // do next.
            GetComponent<Canvas>().enabled = false;
            OnButtonPressed.SafeInvoke(this, GameOverResult.Quit);
        }

        public void OnRestartButton()
        {
            GetComponent<Canvas>().enabled = false;
            OnButtonPressed.SafeInvoke(this, GameOverResult.Restart);
        }
    }
}
