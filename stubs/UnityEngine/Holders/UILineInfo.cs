// Stand-in for UnityEngine.UILineInfo: one line laid out by a TextGenerator.
namespace UnityEngine
{
    public struct UILineInfo
    {
        public int height;
    }
}
