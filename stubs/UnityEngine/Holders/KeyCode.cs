// Stand-in for UnityEngine.KeyCode: the keys the game asks Input about (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        F2 = 283,
        F9 = 290
    }
}
