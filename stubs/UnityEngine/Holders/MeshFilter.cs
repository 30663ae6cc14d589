// Stand-in for UnityEngine.MeshFilter: holds the mesh of its object. The stand-in does not give each filter
// its own copy, so mesh and sharedMesh are the same mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh _sharedMesh;

        public Mesh mesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }
    }
}
