// Stand-in for UnityEngine.UI.Text (Unity's uGUI legacy text): holds its text and alignment and hands its
// settings to a TextGenerator for measuring. The font is Unity's default size, 14.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private const int DefaultFontSize = 14;

        [SerializeField]
        private string _text = string.Empty;
        [SerializeField]
        private TextAnchor _alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Pixels per UI unit; the stand-in's canvases are not scaled, so this is 1.
        /// </summary>
        public float pixelsPerUnit
        {
            get { return 1f; }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.fontSize = DefaultFontSize;
            settings.lineSpacing = 1f;
            settings.scaleFactor = pixelsPerUnit;
            return settings;
        }
    }
}
