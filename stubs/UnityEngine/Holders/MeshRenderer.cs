// Stand-in for UnityEngine.MeshRenderer: draws the mesh of the MeshFilter beside it (here: nothing).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
