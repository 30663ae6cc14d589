// Stand-in for the Dialogue System's TextMesh Pro dialogue controls: the NPC and PC subtitle panels.
namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    [System.Serializable]
    public class TextMeshProDialogueControls
    {
        public TextMeshProSubtitleControls npcSubtitle = new TextMeshProSubtitleControls();
        public TextMeshProSubtitleControls pcSubtitle = new TextMeshProSubtitleControls();
    }
}
