// Stand-in for UnityEngine.TextGenerator: lays text out in a plain monospaced font (each character half the
// font size wide, each line 1.2 font sizes high), wrapping at spaces to the width of the settings' extents.
// Characters sit on lines going down from y = 0; the first character of a line is at x = 0.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TextGenerator
    {
        private readonly List<UICharInfo> _characters = new List<UICharInfo>();
        private readonly List<UILineInfo> _lines = new List<UILineInfo>();

        public int characterCount
        {
            get { return _characters.Count; }
        }

        public IList<UICharInfo> characters
        {
            get { return _characters; }
        }

        public int lineCount
        {
            get { return _lines.Count; }
        }

        public IList<UILineInfo> lines
        {
            get { return _lines; }
        }

        /// <summary>
        /// Lays str out with settings; there is always at least one line.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            _characters.Clear();
            _lines.Clear();
            str = str ?? string.Empty;

            float scale = settings.scaleFactor > 0 ? settings.scaleFactor : 1f;
            float lineSpacing = settings.lineSpacing > 0 ? settings.lineSpacing : 1f;
            float charWidth = settings.fontSize * 0.5f * scale;
            int lineHeight = Mathf.RoundToInt(settings.fontSize * 1.2f * lineSpacing * scale);
            float maxWidth = settings.generationExtents.x * scale;

            float x = 0;
            float topY = 0;
            _lines.Add(new UILineInfo { height = lineHeight });
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                bool breakLine = false;
                if (x > 0 && c != '\n' && c != ' ' && (i == 0 || str[i - 1] == ' '))
                {
                    // At the start of a word: wrap if the word does not fit on the rest of the line.
                    int end = i;
                    while (end < str.Length && str[end] != ' ' && str[end] != '\n')
                    {
                        end++;
                    }
                    breakLine = maxWidth > 0 && x + (end - i) * charWidth > maxWidth;
                }
                if (breakLine)
                {
                    x = 0;
                    topY -= lineHeight;
                    _lines.Add(new UILineInfo { height = lineHeight });
                }

                _characters.Add(new UICharInfo { cursorPos = new Vector2(x, topY) });
                if (c == '\n')
                {
                    x = 0;
                    topY -= lineHeight;
                    _lines.Add(new UILineInfo { height = lineHeight });
                }
                else
                {
                    x += charWidth;
                }
            }
            return true;
        }
    }
}
