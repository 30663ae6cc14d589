// Stand-in for the Dialogue System's TextMesh Pro bark UI (the game declares a delegate taking one).
namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    public class TextMeshProBarkUI : AbstractBarkUI
    {
    }
}
