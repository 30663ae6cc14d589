// Stand-in for UnityEngine.Collider: the base of the 3D colliders, which take no part in raycasts here.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
