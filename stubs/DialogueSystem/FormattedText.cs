// Stand-in for the Dialogue System's FormattedText: a line's text after markup.
namespace PixelCrushers.DialogueSystem
{
    public class FormattedText
    {
        public string text;

        public FormattedText(string text)
        {
            this.text = text;
        }
    }
}
