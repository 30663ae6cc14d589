/*
 * Builds one quad per map tile into a single Unity mesh and keeps it in step with the Map it
 * subscribes to. Assigning Map swaps the event handlers and rebuilds at once. After that, tile
 * additions and removals trigger a full rebuild, deferred to LateUpdate in play mode, while tile
 * changes only flag a vertex-color pass. GenerateMesh fills the shared lists through CreateTile,
 * then CreateMesh copies them into a fresh Mesh, and _tileVertexBase lets colors be rewritten
 * without rebuilding geometry.
 */
using System;
using System.Collections.Generic;
using Derelicts;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Derelicts
{
    // Creates and renders a mesh representation of a |Map|
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class TileMapMesh : MonoBehaviour
    {
        public Texture2D mapTexture;

        // The number of different tile designs
        public int numTileTextures;

        public int textureRows;
        public int textureColumns;

        /// <summary>
        /// The edge length of one square tile in local units; every tile/position conversion scales
        /// by it.
        /// </summary>
        private const float tileSize = 3.5f; // Size of tile 3.5f
        /// <summary>
        /// Half the width and height of one texture cell in UV space, set in GenerateMesh.
        /// </summary>
        private Vector2 _uvExtents;

        public float GetTileSize()
        {
            return tileSize;
        }
        // Mesh data
        private Mesh _mesh;

        // Room data model
        private Map _map;
        public Map Map
        {
            get
            {
                return _map;
            }
            set
            {
                // Handlers come off the old map before going onto the new one, so a replaced map
                // stops driving this mesh; assigning null only detaches and keeps the current
                // mesh.
                if (_map != null)
                {
                    _map.OnTileAdded -= OnMapChanged;
                    _map.OnTileRemoved -= OnMapChanged;
                    _map.OnTileChanged -= OnTileChanged;
                    _map.OnMapReset -= OnMapReset;
                }

                _map = value;
                AutoRefresh = true;

                if (_map != null)
                {
                    _map.OnTileAdded += OnMapChanged;
                    _map.OnTileRemoved += OnMapChanged;
                    _map.OnTileChanged += OnTileChanged;
                    _map.OnMapReset += OnMapReset;

                    GenerateMesh();
                }
            }
        }

        public bool AutoRefresh
        {
            get;
            set;
        }

       
        private List<Vector3> _vertices = new List<Vector3>();
        private List<int> _triangles = new List<int>();
        private List<Vector2> _uvs = new List<Vector2>();
        private List<Color> _colors = new List<Color>();
        /// <summary>
        /// Maps a tile position to the index of that tile's first vertex; it is valid only for the
        /// geometry from the latest GenerateMesh.
        /// </summary>
        private Dictionary<Vector2i, int> _tileVertexBase = new Dictionary<Vector2i, int>();
        private MapTileColors tileColors = new MapTileColors();
        public Vector2i WorldToTilePosition(Vector3 worldPos)
        {
            Vector3 localPos = (worldPos - this.transform.position) / tileSize;
            // Floor rather than rounding, so any point inside a tile maps to it: with a local x of
            // 7.2, 7.2/3.5 ≈ 2.06 gives column 2.
            return new Vector2i(Mathf.FloorToInt(localPos.x), Mathf.FloorToInt(localPos.y));
        }

        public Vector3 TileToWorldPosition(Vector2i tilePos)
        {
            // Returns the tile centre: tile (2,0) gives local x 2*3.5+1.75 = 8.75, and then the
            // transform's position is added.
            Vector3 pos = new Vector3(tilePos.x * tileSize + tileSize / 2, tilePos.y * tileSize + tileSize / 2);
            return pos + this.transform.position;
        }

        public Vector3 TileToLocalPosition(Vector2i tilePos)
        {
            return new Vector3(tilePos.x * tileSize, tilePos.y * tileSize);
        }

        public void Refresh()
        {
            GenerateMesh();
        }

        public void RefreshColors()
        {
            _colorsUpdated = true;
        }

        private void OnValidate()
        {
            if (textureRows < 1)
            {
                textureRows = 1;
            }

            if (textureColumns < 1)
            {
                textureColumns = 1;
            }
        }

        private void UpdateTileColor(MapTile tile, ref Color32[] meshColors)
        {
            // The tile must have been meshed by the latest GenerateMesh, because the lookup has no
            // fallback for unknown positions.
            int index = _tileVertexBase[tile.Position];
            // A highlight color, when set, replaces the tile's own color on all four vertices.
            Color32 newColor = tile.HighlightColor.HasValue ? (Color32) tile.HighlightColor : tile.Color;
            for (int i = 0; i < 4; i++)
            {
                meshColors[index + i] = newColor;
            }
        }

        void OnDestroy()
        {
            if (_map != null)
            {
                _map.OnTileAdded -= OnMapChanged;
                _map.OnTileRemoved -= OnMapChanged;
                _map.OnTileChanged -= OnTileChanged;
                _map.OnMapReset -= OnMapReset;
            }
            if (_mesh != null)
            {
                // Destroy is not allowed outside play mode, so the editor path destroys
                // immediately.
                if (Application.isPlaying)
                {
                    Destroy(_mesh);
                }
                else
                {
                    DestroyImmediate(_mesh);
                }
            }
        }

        private void OnMapReset()
        {
            GenerateMesh();
        }

        private void OnMapChanged(MapTile tile)
        {
            if (!AutoRefresh)
            {
                return;
            }

            // In play mode, many additions or removals in one frame collapse into one rebuild; in
            // edit mode each event rebuilds.
            if (Application.isPlaying)
            {
                _isMapUpdated = true;                
            }
            else
            {
                GenerateMesh();
            }
        }

        private void OnTileChanged(MapTile tile)
        {
            RefreshColors();
        }

        private bool _isMapUpdated;
        private bool _colorsUpdated;

        void LateUpdate()
        {
            if (_map == null)
            {
                return;
            }

            // Geometry is rebuilt before the color pass, and GenerateMesh raises _colorsUpdated,
            // so a rebuilt mesh gets highlight colors in the same frame.
            if (_isMapUpdated)
            {
                GenerateMesh();
                _isMapUpdated = false;
            }

            if (_colorsUpdated)
            {
                // The array is copied out, edited per tile and assigned back, because editing the
                // returned array alone does not change the mesh.
                var meshColors = _mesh.colors32;
                foreach (var tile in _map.Tiles)
                {
                    UpdateTileColor(tile, ref meshColors);
                }
                _mesh.colors32 = meshColors;                
                _colorsUpdated = false;
            }
        }

        public void UpdateFogColor(MapTile currentTile, float range)
        {
            // Each tile at or beyond range from currentTile is dimmed by matching its current
            // color: the scanned color becomes Fog and the explored color becomes ExploredInFog.
            // Closer tiles and tiles of other colors are left unchanged.
            foreach (var tile in _map.Tiles)
            {
                var distance = Vector2.Distance(tile.Position.ToVector2(), currentTile.Position.ToVector2());
                if (distance >= range)
                {
                    if (tile.Color == tileColors.scanned)
                    {
                        tile.Visibility = TileVisibility.Fog;
                        tile.Color = tileColors.fog;
                    }
                    else if(tile.Color == tileColors.explored)
                    {
                        tile.Visibility = TileVisibility.ExploredInFog;
                        tile.Color = tileColors.exploredInFog;
                    }
                }
            }            
        }
        private void GenerateMesh()
        {
            if (_map == null)
            {
                return;
            }

            Stopwatch meshTime = new Stopwatch();
            meshTime.Start();

            // Select and scale texture based on room size
            GetComponent<MeshRenderer>().sharedMaterial.mainTexture = mapTexture;
            // Half a cell per axis: with 4 columns and 2 rows the extents are (0.125, 0.25).
            _uvExtents = new Vector2(0.5f / textureColumns, 0.5f / textureRows);

            // Clear mesh data
            _vertices.Clear();
            _triangles.Clear();
            _uvs.Clear();
            _colors.Clear();
            _tileVertexBase.Clear();

            // Create new mesh data
            if (_map.Tiles.Count > 0)
            {
                foreach (var tile in _map.Tiles)
                {
                    CreateTile(tile);
                }
            }

            // Generate a mesh and apply mesh data to it
            CreateMesh();
            RefreshColors();            
        }

        // Create verts and tris for individual tile
        private void CreateTile(MapTile tile)
        {
            // The vertex count before adding is this tile's base index, and its four vertices
            // occupy base to base+3.
            int baseVertexIndex = _vertices.Count;

            // |pos| is the lower-left corner of the tile
            var pos = TileToLocalPosition(tile.Position);

            // Create a square of verts and tris
         _vertices.Add(new Vector3(pos.x, pos.y));
            _vertices.Add(new Vector3(pos.x, pos.y + tileSize));
            _vertices.Add(new Vector3(pos.x + tileSize, pos.y + tileSize));
            _vertices.Add(new Vector3(pos.x + tileSize, pos.y));
            
            // Vertex colors
            _colors.Add(tile.Color);
            _colors.Add(tile.Color);
            _colors.Add(tile.Color);
            _colors.Add(tile.Color);

            // Triangles (0,1,2) and (0,2,3) split the quad along its lower-left to upper-right
            // diagonal, each wound clockwise when seen from negative z, matching the (0,0,-1)
            // normals.
            _triangles.Add(baseVertexIndex);
            _triangles.Add(baseVertexIndex + 1);
            _triangles.Add(baseVertexIndex + 2);
            _triangles.Add(baseVertexIndex);
            _triangles.Add(baseVertexIndex + 2);
            _triangles.Add(baseVertexIndex + 3);

            // Each tile gets a random design on every rebuild, so designs reshuffle whenever the
            // mesh is regenerated; the UV corners follow the vertex order.
            var uv = GetUVCenter(UnityEngine.Random.Range(0, numTileTextures));
            _uvs.Add(new Vector2(uv.x - _uvExtents.x, uv.y - _uvExtents.y));
            _uvs.Add(new Vector2(uv.x - _uvExtents.x, uv.y + _uvExtents.y));
            _uvs.Add(new Vector2(uv.x + _uvExtents.x, uv.y + _uvExtents.y));
            _uvs.Add(new Vector2(uv.x + _uvExtents.x, uv.y - _uvExtents.y));

            _tileVertexBase[tile.Position] = baseVertexIndex;
        }

        // Get the UV center for a tile texture.  textureIndex is at least 0, and less than the number of tile textures
        private Vector2 GetUVCenter(int textureIndex)
        {
            float rowSize = 1.0f / textureColumns;
            float colSize = 1.0f / textureRows;
            // Indices fill a row before moving up: with 4 columns, 2 rows and index 5, row 1 and
            // column 1 give centre (0.375, 0.75), so the cell spans u 0.25–0.5 and v 0.5–1.0.
            int row = textureIndex / textureColumns;
            int col = (textureIndex - row * textureColumns);

            return new Vector2(rowSize * (col + 0.5f), colSize * (row + 0.5f));
        }

        private void CreateMesh()
        {
            if (_mesh != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(_mesh);
                }
                else
                {
                    DestroyImmediate(_mesh);
                }
            }

            // Configure mesh
            _mesh = new Mesh();
            // HideAndDontSave keeps the generated mesh out of the hierarchy and scene files, so it
            // is destroyed explicitly here and in OnDestroy.
            _mesh.hideFlags = HideFlags.HideAndDontSave;

            _mesh.SetVertices(_vertices);
            _mesh.SetUVs(0, _uvs);
            _mesh.SetColors(_colors);

            Vector3 normal = new Vector3(0, 0, -1);
            var normals = new Vector3[_vertices.Count];
            for (int i = 0; i < _vertices.Count; i++)
            {
                normals[i] = normal;
            }
            _mesh.normals = normals;
            _mesh.SetTriangles(_triangles, 0);            
            // Bounds are recomputed from the new vertices so that culling matches the rebuilt map.
            _mesh.RecalculateBounds();

            GetComponent<MeshFilter>().sharedMesh = _mesh;
        }
    }   
}
