/*
 * The tip box beside a zoomed card. Show joins a prefix (e.g. why the card is disabled) with the
 * tip text of each of the card's tip tags, looked up in the panel's tip list; with nothing to say
 * the panel stays hidden.
 */
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Derelicts
{
    public class CardTipPanel : MonoBehaviour
    {
        [System.Serializable]
        public class CardTip
        {
            public string tag;
            public string text;
        }

        public TextMeshProUGUI text;
        public CardTip[] tips;
        public float fadeDuration = 0.15f;

        public bool IsVisible { get; private set; }

        public void Show(string[] tipTags, string prefix)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }

            // The prefix brings its own spacing; tips are separated by a blank line.
            bool firstTip = true;
            if (tipTags != null)
            {
                foreach (string tag in tipTags)
                {
                    string tip = GetTip(tag);
                    if (string.IsNullOrEmpty(tip))
                    {
                        continue;
                    }
                    if (!firstTip)
                    {
                        sb.Append("\n\n");
                    }
                    sb.Append(tip);
                    firstTip = false;
                }
            }

            if (sb.Length == 0)
            {
                Hide();
                return;
            }

            text.text = sb.ToString().TrimEnd();
            IsVisible = true;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();

            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = 0f;
                group.DOFade(1f, fadeDuration);
            }
        }

        public void Hide()
        {
            IsVisible = false;
            gameObject.SetActive(false);
        }

        private string GetTip(string tag)
        {
            if (tips == null || string.IsNullOrEmpty(tag))
            {
                return null;
            }
            foreach (CardTip tip in tips)
            {
                if (string.Equals(tip.tag, tag, System.StringComparison.OrdinalIgnoreCase))
                {
                    return tip.text;
                }
            }
            Debug.LogWarning("No card tip for tag " + tag);
            return null;
        }
    }
}
