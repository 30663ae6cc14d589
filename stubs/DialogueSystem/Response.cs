// Stand-in for the Dialogue System's Response: a choice of a response menu.
namespace PixelCrushers.DialogueSystem
{
    public class Response
    {
    }
}
