// Stand-in for the Dialogue System's TextMesh Pro subtitle panel: the speaker's portrait image and name.
using UnityEngine.UI;
using TMPro;

namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    [System.Serializable]
    public class TextMeshProSubtitleControls
    {
        public Image portraitImage;
        public TextMeshProUGUI portraitName;
    }
}
