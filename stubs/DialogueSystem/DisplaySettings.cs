// Stand-in for the Dialogue System's display settings of the dialogue manager (the subtitle timing the game tunes).
namespace PixelCrushers.DialogueSystem
{
    [System.Serializable]
    public class DisplaySettings
    {
        public SubtitleSettings subtitleSettings = new SubtitleSettings();
    }
}
