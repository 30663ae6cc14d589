// Stand-in for UnityEngine.BoxCollider2D: a box-shaped 2D collider; like every 2D collider here it takes no part
// in raycasts or overlap tests.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
    }
}
