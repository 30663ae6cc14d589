// Stand-in for TMPro.TMP_Text (TextMeshPro): the base of the text components. It keeps its text, size and
// alignment and measures text in a plain monospaced font (each character half the font size wide, each line
// 1.2 font sizes high; rich-text tags take no room).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_tags = new Regex("<[^<>]*>");

        [SerializeField]
        private string _text = string.Empty;
        [SerializeField]
        private float _fontSize = 36f;
        [SerializeField]
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public float fontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                SetVerticesDirty();
            }
        }

        public TextAlignmentOptions alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// The width and height the current text needs without wrapping.
        /// </summary>
        public Vector2 GetPreferredValues()
        {
            string plain = s_tags.Replace(_text ?? string.Empty, string.Empty);
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Mathf.Max(longest, line.TrimEnd('\r').Length);
            }
            return new Vector2(longest * _fontSize * 0.5f, lines.Length * _fontSize * 1.2f);
        }
    }
}
