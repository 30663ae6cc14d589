// Stand-in for UnityEngine.Collider2D: a 2D collider without a shape, which contains no point.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool OverlapPoint(Vector2 point)
        {
            return false;
        }
    }
}
