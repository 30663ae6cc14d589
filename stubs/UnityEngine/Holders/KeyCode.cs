// Stand-in for UnityEngine.KeyCode: the keys the game asks Input about and the shift key that InControl's
// Key.Shift binding reads (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        F2 = 283,
        F9 = 290,
        LeftShift = 304
    }
}
