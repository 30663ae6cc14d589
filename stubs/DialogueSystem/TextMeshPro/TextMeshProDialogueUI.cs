// Stand-in for the Dialogue System's TextMesh Pro dialogue UI (base of the game's dialogue UI): holds the
// subtitle panels' portrait image and name. Panels the scene leaves unassigned are made as child objects.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    public class TextMeshProDialogueUI : MonoBehaviour
    {
        public TextMeshProDialogueControls dialogue = new TextMeshProDialogueControls();
        public bool autoFocus;

        private void Awake()
        {
            EnsureControls();
        }

        public virtual void Start()
        {
            EnsureControls();
        }

        /// <summary>Shows a message for a while; this base only logs it.</summary>
        public virtual void ShowAlert(string message, float duration)
        {
            Debug.Log("Dialogue System: alert: " + message);
        }

        /// <summary>Puts the speaker's name and portrait on the PC or NPC subtitle panel.</summary>
        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            if (subtitle == null || subtitle.speakerInfo == null)
            {
                return;
            }
            EnsureControls();
            TextMeshProSubtitleControls panel = subtitle.speakerInfo.characterType == CharacterType.PC ? dialogue.pcSubtitle : dialogue.npcSubtitle;
            panel.portraitName.text = subtitle.speakerInfo.Name;
            if (subtitle.speakerInfo.portrait != null)
            {
                panel.portraitImage.sprite = UITools.CreateSprite(subtitle.speakerInfo.portrait);
            }
        }

        private void EnsureControls()
        {
            if (dialogue == null)
            {
                dialogue = new TextMeshProDialogueControls();
            }
            EnsurePanel(dialogue.npcSubtitle ?? (dialogue.npcSubtitle = new TextMeshProSubtitleControls()), "NPC");
            EnsurePanel(dialogue.pcSubtitle ?? (dialogue.pcSubtitle = new TextMeshProSubtitleControls()), "PC");
        }

        private void EnsurePanel(TextMeshProSubtitleControls panel, string prefix)
        {
            if (panel.portraitImage == null)
            {
                GameObject image = new GameObject(prefix + " Portrait Image");
                image.transform.SetParent(transform, false);
                panel.portraitImage = image.AddComponent<Image>();
            }
            if (panel.portraitName == null)
            {
                GameObject text = new GameObject(prefix + " Portrait Name");
                text.transform.SetParent(transform, false);
                panel.portraitName = text.AddComponent<TextMeshProUGUI>();
            }
        }
    }
}
