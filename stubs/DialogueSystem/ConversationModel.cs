// Stand-in for the Dialogue System's conversation model: who takes part in the running conversation.
namespace PixelCrushers.DialogueSystem
{
    public class ConversationModel
    {
        public CharacterInfo ConversantInfo { get; internal set; }
    }
}
