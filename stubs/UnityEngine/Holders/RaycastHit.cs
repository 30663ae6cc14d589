// Stand-in for UnityEngine.RaycastHit: a 3D raycast hit. Raycasts hit nothing here, so none is ever filled in.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public float distance { get; set; }
        public Transform transform { get; }
    }
}
