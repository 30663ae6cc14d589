// Stand-in for the Dialogue System's Response: a choice of a response menu, the player entry it leads to and
// the text its button shows (the game only passes the menu's array on; the stand-in's dialogue UI reads them).
namespace PixelCrushers.DialogueSystem
{
    public class Response
    {
        internal FormattedText formattedText;
        internal DialogueEntry destinationEntry;
    }
}
