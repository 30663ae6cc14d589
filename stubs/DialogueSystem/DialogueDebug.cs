// Stand-in for the Dialogue System's DialogueDebug: whether warnings are logged.
namespace PixelCrushers.DialogueSystem
{
    public static class DialogueDebug
    {
        public static bool LogWarnings { get; set; } = true;
    }
}
