// Stand-in for UnityEngine.RaycastHit2D: a 2D raycast hit. Raycasts hit nothing here, so none is ever filled in.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Transform transform { get; }
    }
}
