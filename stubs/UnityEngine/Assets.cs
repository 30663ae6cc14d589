// Stand-ins for the engine's asset types. Text assets hold their file's text; art is never decoded: a Sprite,
// Texture, AudioClip, Material, Shader or Mesh is a blank object named after its asset.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        private TextAsset()
        {
            _bytes = new byte[0];
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            _bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                // Unity drops a UTF-8 byte order mark.
                if (_bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF)
                {
                    return Encoding.UTF8.GetString(_bytes, 3, _bytes.Length - 3);
                }
                return Encoding.UTF8.GetString(_bytes);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    // Mesh data is only stored; nothing draws it.
    public sealed class Mesh : Object
    {
        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Vector2> _uv = new List<Vector2>();
        private readonly List<Color> _colors = new List<Color>();
        private readonly List<List<int>> _triangles = new List<List<int>> { new List<int>() };

        /// <summary>
        /// Unity's Mesh.vertices can also be set, but this stub only reads it, so vertices change
        /// only through SetVertices.
        /// </summary>
        public Vector3[] vertices
        {
            get { return _vertices.ToArray(); }
        }

        public Vector3[] normals { get; set; }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[_colors.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = _colors[i];
                }
                return result;
            }
            set
            {
                _colors.Clear();
                if (value != null)
                {
                    foreach (Color32 c in value)
                    {
                        _colors.Add(c);
                    }
                }
            }
        }

        public int subMeshCount
        {
            get { return _triangles.Count; }
            set
            {
                while (_triangles.Count < value)
                {
                    _triangles.Add(new List<int>());
                }
                while (_triangles.Count > value && _triangles.Count > 1)
                {
                    _triangles.RemoveAt(_triangles.Count - 1);
                }
            }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            _vertices.Clear();
            _vertices.AddRange(inVertices);
        }

        /// <summary>
        /// UVs for any channel other than 0 are dropped, unlike Unity, which stores channels 0 to
        /// 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                _uv.Clear();
                _uv.AddRange(uvs);
            }
        }

        public void SetColors(List<Color> inColors)
        {
            _colors.Clear();
            _colors.AddRange(inColors);
        }

        /// <summary>
        /// An out-of-range submesh index grows subMeshCount here, where Unity reports an error
        /// instead.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            subMeshCount = System.Math.Max(subMeshCount, submesh + 1);
            _triangles[submesh] = new List<int>(triangles);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which recomputes the mesh bounds from its
        /// vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }
}
