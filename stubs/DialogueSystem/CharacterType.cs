// Stand-in for the Dialogue System's CharacterType: player or non-player character.
namespace PixelCrushers.DialogueSystem
{
    public enum CharacterType
    {
        PC,
        NPC
    }
}
