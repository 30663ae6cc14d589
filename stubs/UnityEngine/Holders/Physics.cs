// Stand-in for UnityEngine.Physics: there are no 3D colliders, so raycasts hit nothing.
namespace UnityEngine
{
    public class Physics
    {
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return 0;
        }
    }
}
