// Stand-in for the Dialogue System's TextMesh Pro dialogue UI (base of the game's dialogue UI): holds the
// subtitle panels' portrait image and name. Panels the scene leaves unassigned are made as child objects.
// A response menu is a "Response Menu" child with one Button a response (its label a TextMeshProUGUI child),
// top to bottom, with explicit up/down navigation between them; a click picks that response. With autoFocus
// the first button is selected.
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    public class TextMeshProDialogueUI : MonoBehaviour
    {
        public TextMeshProDialogueControls dialogue = new TextMeshProDialogueControls();
        public bool autoFocus;

        private GameObject _responseMenu;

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

        internal void ShowResponses(Response[] responses, Action<Response> onChosen)
        {
            HideResponses();
            _responseMenu = new GameObject("Response Menu");
            _responseMenu.AddComponent<RectTransform>();
            _responseMenu.transform.SetParent(transform, false);
            Button previous = null;
            for (int i = 0; i < responses.Length; i++)
            {
                Response response = responses[i];
                GameObject buttonObject = new GameObject("Response Button");
                buttonObject.AddComponent<RectTransform>();
                buttonObject.transform.SetParent(_responseMenu.transform, false);
                buttonObject.transform.localPosition = new Vector3(0f, -40f * i, 0f);
                GameObject label = new GameObject("Text");
                label.AddComponent<RectTransform>();
                label.transform.SetParent(buttonObject.transform, false);
                label.AddComponent<TextMeshProUGUI>().text = response.formattedText.text;
                Button button = buttonObject.AddComponent<Button>();
                button.onClick.AddListener(() => onChosen(response));
                button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
                if (previous != null)
                {
                    Navigation down = previous.navigation;
                    down.selectOnDown = button;
                    previous.navigation = down;
                }
                previous = button;
                if (autoFocus && i == 0)
                {
                    button.Select();
                }
            }
        }

        internal void HideResponses()
        {
            if (_responseMenu != null)
            {
                _responseMenu.SetActive(false);
                Destroy(_responseMenu);
                _responseMenu = null;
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
