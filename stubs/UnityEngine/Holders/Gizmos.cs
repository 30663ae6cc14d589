// Stand-in for UnityEngine.Gizmos: editor drawing, which does nothing here.
namespace UnityEngine
{
    public class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
