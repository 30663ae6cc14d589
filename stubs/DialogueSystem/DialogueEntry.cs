// Stand-in for the Dialogue System's DialogueEntry: a node of a conversation, named by conversation and entry ids.
namespace PixelCrushers.DialogueSystem
{
    [System.Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
    }
}
