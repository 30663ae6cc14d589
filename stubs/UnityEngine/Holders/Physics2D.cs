// Stand-in for UnityEngine.Physics2D: 2D colliders take no part in raycasts here, so raycasts hit nothing.
namespace UnityEngine
{
    public class Physics2D
    {
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance, int layerMask)
        {
            return 0;
        }
    }
}
