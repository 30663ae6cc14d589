// Stand-in for UnityEngine.UICharInfo: where a TextGenerator placed one character.
namespace UnityEngine
{
    public struct UICharInfo
    {
        public Vector2 cursorPos;
    }
}
