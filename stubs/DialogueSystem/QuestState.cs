// Stand-in for the Dialogue System's QuestState: the state of a quest or quest entry, as flags so that
// several can be asked for at once. Kept in the Quest table as the strings of QuestLog.
namespace PixelCrushers.DialogueSystem
{
    [System.Flags]
    public enum QuestState
    {
        Unassigned = 1,
        Active = 2,
        Success = 4,
        Failure = 8,
        Abandoned = 16,
        Grantable = 32,
        ReturnToNPC = 64
    }
}
