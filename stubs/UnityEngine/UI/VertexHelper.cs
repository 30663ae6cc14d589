// Stand-in for UnityEngine.UI.VertexHelper (Unity's uGUI): collects the vertices and triangles a graphic
// builds in OnPopulateMesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Color32> _colors = new List<Color32>();
        private readonly List<Vector4> _uv0s = new List<Vector4>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount
        {
            get { return _positions.Count; }
        }

        public void Clear()
        {
            _positions.Clear();
            _colors.Clear();
            _uv0s.Clear();
            _indices.Clear();
        }

        /// <summary>
        /// Only position, colour and uv0 are kept; Unity also stores default uv1, normal and
        /// tangent for each vertex.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            _positions.Add(position);
            _colors.Add(color);
            _uv0s.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }
}
