// Stand-in for the Dialogue System's Subtitle: one line to show, with its speaker and dialogue entry.
namespace PixelCrushers.DialogueSystem
{
    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public FormattedText formattedText;
        public DialogueEntry dialogueEntry;
    }
}
