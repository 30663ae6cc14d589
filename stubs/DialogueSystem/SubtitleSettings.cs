// Stand-in for the Dialogue System's subtitle settings: how long a subtitle stays (chars per second, minimum).
namespace PixelCrushers.DialogueSystem
{
    [System.Serializable]
    public class SubtitleSettings
    {
        public float subtitleCharsPerSecond = 30f;
        public float minSubtitleSeconds = 2f;
    }
}
