// Stand-in for UnityEngine.TextGenerationSettings: what a TextGenerator lays text out with.
namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public int fontSize;
        public float lineSpacing;
        public float scaleFactor;
        public Vector2 generationExtents;
    }
}
