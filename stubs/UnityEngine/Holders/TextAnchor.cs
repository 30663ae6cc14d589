// Stand-in for UnityEngine.TextAnchor: where text or layout children are anchored.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5
    }
}
