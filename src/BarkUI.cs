/*
 * The game's bark UI: the Dialogue System barks a line through it (BarkUITrigger makes this object
 * the barker), and it shows the line in a speech bubble at TriggerPosition (1920x1080 reference
 * space, 0,0 bottom left) with the bubble's tail on the SpeechBubbleAlignment side, optionally next
 * to a portrait. The trigger sets ShowPortrait, OverridePortrait and PortraitName before each bark;
 * without an override the speaker's own portrait and name are used. The bark stays up for the
 * Dialogue System's subtitle time (characters per second, at least the minimum subtitle seconds),
 * or until OnContinue closes it. A new bark replaces the one playing.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.TextMeshPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class BarkUI : TextMeshProBarkUI
    {
        public TMPSpeechBubble speechBubble;
        public Color bubbleColor = Color.white;

        [Space]
        public GameObject portraitPanel;
        public Image portraitImage;
        public TextMeshProUGUI portraitNameText;

        private Coroutine _barkCoroutine;

        public bool ShowPortrait { get; set; }

        public Sprite OverridePortrait { get; set; }

        public string PortraitName { get; set; }

        public TextAnchor SpeechBubbleAlignment { get; set; } = TextAnchor.MiddleCenter;

        public Vector2 TriggerPosition { get; set; }

        public bool IsPlaying { get; private set; }

        private void Awake()
        {
            HideBark();
        }

        public override void Bark(Subtitle subtitle)
        {
            string text = (subtitle != null && subtitle.formattedText != null) ? subtitle.formattedText.text : null;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (_barkCoroutine != null)
            {
                StopCoroutine(_barkCoroutine);
                _barkCoroutine = null;
            }

            IsPlaying = true;
            _barkCoroutine = StartCoroutine(PlayBark(subtitle, text));
        }

        /// <summary>
        /// Closes the bark that is playing, as the player skipping it would.
        /// </summary>
        public void OnContinue()
        {
            if (_barkCoroutine != null)
            {
                StopCoroutine(_barkCoroutine);
                _barkCoroutine = null;
            }
            HideBark();
        }

        private IEnumerator PlayBark(Subtitle subtitle, string text)
        {
            SetPortrait(subtitle);

            speechBubble.gameObject.SetActive(true);
            speechBubble.SetText(text, SpeechBubbleAlignment, bubbleColor);

            // The bubble's frame is sized by its layout groups, which update before the next frame.
            yield return null;
            speechBubble.FinalizeLayout();
            speechBubble.Show(TriggerPosition);

            var settings = DialogueManager.Instance.displaySettings.subtitleSettings;
            float duration = Mathf.Max(settings.minSubtitleSeconds, text.Length / Mathf.Max(1f, settings.subtitleCharsPerSecond));
            yield return new WaitForSeconds(duration);

            _barkCoroutine = null;
            HideBark();
        }

        private void SetPortrait(Subtitle subtitle)
        {
            if (portraitPanel == null)
            {
                return;
            }

            portraitPanel.SetActive(ShowPortrait);
            if (!ShowPortrait)
            {
                return;
            }

            var speaker = subtitle.speakerInfo;
            Sprite portrait = OverridePortrait;
            if (portrait == null && speaker != null && speaker.portrait != null)
            {
                portrait = UITools.CreateSprite(speaker.portrait);
            }
            portraitImage.sprite = portrait;

            string speakerName = PortraitName;
            if (string.IsNullOrEmpty(speakerName) && speaker != null)
            {
                speakerName = speaker.Name;
            }
            portraitNameText.text = speakerName;
        }

        private void HideBark()
        {
            IsPlaying = false;
            if (speechBubble != null)
            {
                speechBubble.gameObject.SetActive(false);
            }
            if (portraitPanel != null)
            {
                portraitPanel.SetActive(false);
            }
        }
    }
}
