/*
 * Builds and keeps one Unity mesh that draws a HexMap. Each tile becomes an inner hexagon in
 * submesh 0, textured from a random atlas cell, plus six edge quads in submesh 1. Enclosed holes
 * get transparent placeholder tiles. Setting Map subscribes to the map's events and rebuilds at
 * once. In play mode, add and remove events only mark the geometry dirty, and LateUpdate rebuilds
 * once per frame. Tile changes only rewrite vertex colors, using _tileVertices to find each tile's
 * vertices. The component also converts between world positions and axial coordinates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Diagnostics;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace Derelicts {
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    [ExecuteInEditMode]
    public class HexMesh : MonoBehaviour {

        /// <summary>
        /// This is the distance from a tile's center to a corner. The inner face uses 92.5% of it,
        /// and the edge band spans 92.5% to 107.5%.
        /// </summary>
        public const float hexRadius = 2f;
        public const float hexEdgeThickness = 0.15f;
      
        /// <summary>
        /// This atlas is assigned to the renderer's shared material on every rebuild. It is treated
        /// as a grid of textureRows by textureColumns cells.
        /// </summary>
        public Texture2D mapTexture;
        
        public int textureRows;
        public int textureColumns;

        private Mesh _mesh;

        private HexMap _map;
        public HexMap Map { 
            get { return _map; } 
            // The old map's handlers are removed before the new map is subscribed, so they aren't
            // registered twice. The new value must be non-null because it is subscribed to
            // directly.
            set { 
                if (_map != null) {
                    _map.OnTileAdded -= OnMapChanged;
                    _map.OnTileRemoved -= OnMapChanged;
                    _map.OnTileChanged -= OnTileChanged;
                    _map.OnMapReset -= OnMapReset;
                }
                _map = value;
                _map.OnTileAdded += OnMapChanged;
                _map.OnTileRemoved += OnMapChanged;
                _map.OnTileChanged += OnTileChanged;
                _map.OnMapReset += OnMapReset;
                GenerateMesh();
            } 
        }

        /// <summary>
        /// center is the index of the tile's first inner vertex, and six consecutive vertices
        /// follow. edges holds the first index of each of the six four-vertex edge quads.
        /// </summary>
        private class TileVertices {
            public int center;
            public int[] edges;
        }
        private List<Vector3> _vertices = new List<Vector3>();
        private List<int> _centerTriangles = new List<int>();
        private List<int> _edgeTriangles = new List<int>();
        private List<Vector2> _uvs = new List<Vector2>();
        private List<Color> _colors = new List<Color>();
        private Dictionary<Vector2i, TileVertices> _tileVertices = new Dictionary<Vector2i, TileVertices>();

        /// <summary>
        /// Add and remove events set this in play mode. LateUpdate rebuilds and clears it, so
        /// several changes in one frame cost one rebuild.
        /// </summary>
        private bool _isMapUpdated;
        private bool _colorsUpdated;

        #region coordinate conversion
        // Converting from world position to hex tilemap position
        public Vector2i WorldToHexPosition(Vector3 pos) {
            Vector3 fromCenter = pos - transform.position;
            var q = (fromCenter.x * Mathf.Sqrt(3) / 3 - fromCenter.y / 3) / 2;
            var r = fromCenter.y * 2f / 3 / 2;
            Vector2 axial = CubeToAxial(RoundToCube(AxialToCube(new Vector2(q, r))));
            return new Vector2i((int)axial.x, (int)axial.y);
        }

        // Converting from hex tilemap position to world position
        public Vector3 HexToWorldPosition(Vector2i tilePosition) {
            // Uses a pointy-top layout with hexRadius 2. Columns are 2√3 apart and rows 3 apart,
            // and each row step shifts x by √3. For example, (0,1) maps to (√3, 3, 0).
            Vector3 localPos = new Vector3(2f * Mathf.Sqrt(3) * (tilePosition.x + tilePosition.y / 2f), 3 * tilePosition.y, 0);
            return localPos + transform.position;
        }

        public Vector3 HexToLocalPosition(Vector2i tilePosition) {
            return new Vector3(2f * Mathf.Sqrt(3) * (tilePosition.x + tilePosition.y / 2f), 3 * tilePosition.y, 0);
        }
        #endregion

        #region public updates

        public void Refresh() {
            GenerateMesh();
        }

        /// <summary>
        /// By default this only marks colors dirty for LateUpdate. With now set to true, it
        /// rewrites them at once, which needs an existing mesh.
        /// </summary>
        public void RefreshColors(bool now = false) {
            _colorsUpdated = true;
            if (now) UpdateTileColors();
        }

        /// <summary>
        /// Tiles at or beyond range from currentTile switch to fog colors: scanned becomes fog, and
        /// explored becomes explored-in-fog. Tiles inside range and other colors are left alone.
        /// With range 3, a tile at distance 3 is fogged. Only tile data changes here, and the mesh
        /// shows it on the next color refresh.
        /// </summary>
        public void UpdateFogColor(MapTile currentTile, float range) {

            foreach (var tile in _map.Tiles) {
                float distance = _map.Distance(tile.Position, currentTile.Position);

                if (distance >= range) {
                    if (tile.Color == tileColors.scanned) {
                        tile.Visibility = TileVisibility.Fog;
                        tile.Color = tileColors.fog;
                    }
                    else if (tile.Color == tileColors.explored) {
                        tile.Visibility = TileVisibility.ExploredInFog;
                        tile.Color = tileColors.exploredInFog;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Atlas dimensions are clamped to at least 1 so the UV sizes and GetUVCenter never divide
        /// by zero.
        /// </summary>
        private void OnValidate() {
            if (textureRows < 1) textureRows = 1;
            if (textureColumns < 1) textureColumns = 1;
        }

        /// <summary>
        /// Supplies the reference colors that UpdateFogColor compares tile colors against.
        /// </summary>
        private MapTileColors tileColors = new MapTileColors();
        /// <summary>
        /// Highlight colors override the tile's own colors when set. This writes the six inner
        /// vertices at center to center+5 and the four vertices of each edge quad. The tile must be
        /// in _tileVertices, so the mesh must have been rebuilt since the tile was added.
        /// </summary>
        private void UpdateTileColor(MapTile tile, ref Color32[] meshColors) {
            TileVertices v = _tileVertices[tile.Position];
            Color32 color = tile.HighlightColor ?? tile.Color;
            Color32 edgeColor = tile.HighlightEdgeColor ?? tile.EdgeColor;
            for (int k = 0; k < 6; k++) {
                meshColors[v.center + k] = color;
                int edgeIndex = v.edges[k];
                for (int ek = 0; ek < 4; ek++) {
                    meshColors[edgeIndex + ek] = edgeColor;
                }
            }
        }

        /// <summary>
        /// Reads the mesh's current colors, overwrites the vertices of every tile including
        /// placeholders, and writes the array back in one assignment.
        /// </summary>
        private void UpdateTileColors() {
            Color32[] colors = _mesh.colors32;

            foreach (MapTile tile in _map.AllTiles) {
                UpdateTileColor(tile, ref colors);
            }
            _mesh.colors32 = colors;
            _colorsUpdated = false;
        }

        /// <summary>
        /// Unsubscribes so the map stops calling this component, then frees the generated mesh.
        /// Destroy can't be used outside play mode, which is why DestroyImmediate is used there.
        /// </summary>
        private void OnDestroy() {
            if (_map != null) {
                _map.OnTileAdded -= OnMapChanged;
                _map.OnTileRemoved -= OnMapChanged;
                _map.OnTileChanged -= OnTileChanged;
                _map.OnMapReset -= OnMapReset;
            }
            if (_mesh != null) {
                if (Application.isPlaying)
                    Destroy(_mesh);
                else
                    DestroyImmediate(_mesh);
            }
        }

        private void OnMapReset() {
            GenerateMesh();
        }

        /// <summary>
        /// In play mode this defers the rebuild to LateUpdate. In edit mode it rebuilds
        /// immediately.
        /// </summary>
        private void OnMapChanged(MapTile tile) {
            if (Application.isPlaying) _isMapUpdated = true;
            else {
                Debug.Log("generate");
                GenerateMesh();
            }
        }

        private void OnTileChanged(MapTile tile) {
            RefreshColors();
        }

        /// <summary>
        /// The geometry rebuild runs first. It requests a color refresh itself, and the second
        /// check applies that refresh in the same frame.
        /// </summary>
        void LateUpdate() {
            if (_isMapUpdated) { 
                GenerateMesh();
                _isMapUpdated = false;
            }
            if (_colorsUpdated) {
                UpdateTileColors();
            }

        }

        #region Generation

        /// <summary>
        /// Clears all buffers and adds each real tile's hexagon and edges. FillHoles then adds
        /// placeholders, and CreateMesh uploads everything. Vertex indices follow creation order,
        /// which _tileVertices records. Every rebuild re-rolls each tile's random atlas cell.
        /// </summary>
        void GenerateMesh() {

            var sw = new Stopwatch();
            sw.Start();
            GetComponent<MeshRenderer>().sharedMaterial.mainTexture = mapTexture;

            _vertices.Clear();
            _centerTriangles.Clear();
            _edgeTriangles.Clear();
            _uvs.Clear();
            _colors.Clear();

            _tileVertices.Clear();

            if (_map.Tiles.Count > 0) {
                foreach (MapTile tile in _map.Tiles) {
                    CreateTile(tile);
                    CreateEdges(tile);
                }
            }
            FillHoles();
            CreateMesh();
            // Vertex colors were already filled from tile.Color and EdgeColor. This refresh also
            // applies any highlight colors.
            RefreshColors();

            Debug.Log("generated mesh in " + sw.ElapsedMilliseconds + " ms");
            Debug.Log(string.Format("{0} tiles, {1} verts", _map.AllTiles.Count, _mesh.vertices.Length));
       }

        Vector2 CubeToAxial(Vector3 cube) {
            return new Vector2(cube.x, cube.z);
        }

        Vector3 AxialToCube(Vector2 axial) {
            return new Vector3(axial.x, -axial.x - axial.y, axial.y);
        }

        /// <summary>
        /// Each axis is rounded, then the axis with the largest rounding error is recomputed from
        /// the other two so the three still sum to 0. For example, (0.4, -0.7, 0.3) rounds to (0,
        /// -1, 0). The x error of 0.4 is largest, so x becomes 1, giving (1, -1, 0).
        /// </summary>
        Vector3 RoundToCube(Vector3 cube) {
            float rX = Mathf.Round(cube.x);
            float rY = Mathf.Round(cube.y);
            float rZ = Mathf.Round(cube.z);

            float xDiff = Mathf.Abs(rX - cube.x);
            float yDiff = Mathf.Abs(rY - cube.y);
            float zDiff = Mathf.Abs(rZ - cube.z);

            if (xDiff > yDiff && xDiff > zDiff)
                rX = -rY - rZ;
            else if (yDiff > zDiff)
                rY = -rX - rZ;
            else rZ = -rX - rY;

            return new Vector3(rX, rY, rZ);
        }

        /// <summary>
        /// Directions three steps apart are opposite. East 0 maps to west 3, and northwest 4 maps
        /// to 7 % 6 = 1, southeast.
        /// </summary>
        int OppositeDir(int dir) {
            return (dir + 3) % 6;
        }


        /// <summary>
        /// Adds six corner vertices starting at -30° in 60° steps, all sharing one atlas cell.
        /// There is no center vertex, so AddHexTriangles fills the hexagon from its corners.
        /// </summary>
        void CreateTile(MapTile tile) {
            int tileCenterIndex = _vertices.Count;

            var pos = HexToLocalPosition(tile.Position);

            float angle = -30f * Mathf.Deg2Rad;

            float sideSegmentDegrees = 60f * Mathf.Deg2Rad;

            // Random.Range with ints excludes its maximum, so a 4x4 atlas picks a cell from 0 to
            // 15. Atlases larger than 24 cells use only the first 24.
            var uvCenter = GetUVCenter(UnityEngine.Random.Range(0, Mathf.Min(24, textureRows * textureColumns)));
            // A half-cell size per axis keeps the corner UVs inside the chosen cell around its
            // center.
            float uvXSize = 0.5f / textureColumns;
            float uvYSize = 0.5f / textureRows;


            for (int i = 0; i < 6; i++) {
                Vector3 vert = new Vector3(hexRadius * Mathf.Cos(angle), hexRadius * Mathf.Sin(angle), 0);
                Vector2 uv = new Vector2(Mathf.Cos(angle) * uvXSize, Mathf.Sin(angle) * uvYSize);

                // The face shrinks to 92.5% so it meets the inner side of this tile's edge band.
                Vector3 innerVert = 0.925f * vert;
                _vertices.Add(pos + innerVert);
                _uvs.Add(uvCenter + uv);
                _colors.Add(tile.Color);
                angle += sideSegmentDegrees;
            }

            _tileVertices.Add(tile.Position, new TileVertices() { center = tileCenterIndex });

            AddHexTriangles(tileCenterIndex, ref _centerTriangles);

        }

        /// <summary>
        /// Cells are in row-major order: row is index divided by columns, and column is the
        /// remainder. The result is the cell's UV center. With 4 columns and 2 rows, index 5 gives
        /// row 1, column 1, and UV (0.375, 0.75).
        /// </summary>
        Vector2 GetUVCenter(int textureIndex) {
            float uvx = 1f / textureColumns;
            float uvy = 1f / textureRows;

            var row = textureIndex / textureColumns;
            var col = textureIndex - row * textureColumns;

            return new Vector2(uvx * (col + 0.5f), uvy * (row + 0.5f));
        }

        /// <summary>
        /// Splits the corners at index to index+5 into four triangles: 0-5-4, 0-4-1, 1-4-3 and
        /// 1-3-2.
        /// </summary>
        void AddHexTriangles(int index, ref List<int> triangles) {
            triangles.Add(index);
            triangles.Add(index + 5);
            triangles.Add(index + 4);
            triangles.Add(index);
            triangles.Add(index + 4);
            triangles.Add(index + 1);
            triangles.Add(index + 1);
            triangles.Add(index + 4);
            triangles.Add(index + 3);
            triangles.Add(index + 1);
            triangles.Add(index + 3);
            triangles.Add(index + 2);
        }

        /// <summary>
        /// Adds one quad per side, between corner i and corner i+1 and wrapping from 5 to 0. Each
        /// quad spans 92.5% to 107.5% of the radius, so the bands of adjacent tiles overlap across
        /// their shared side. Edge vertices get zero UVs and the tile's edge color. This must run
        /// after CreateTile for the same tile, because it fills in the entry CreateTile created.
        /// </summary>
        void CreateEdges(MapTile tile) {

            var tilePos = HexToLocalPosition(tile.Position);

            float angle = -30f * Mathf.Deg2Rad;
            float sideSegmentDegrees = 60f * Mathf.Deg2Rad;

            int[] edgeTileStartIndexes = new int[6];
            for (int i = 0; i < 6; i++) {
                float angleA = angle + i * sideSegmentDegrees;
                float angleB = angle + ((i + 1) % 6) * sideSegmentDegrees;
                Vector3 vertA = new Vector3(hexRadius * Mathf.Cos(angleA), hexRadius * Mathf.Sin(angleA), 0);
                Vector3 vertB = new Vector3(hexRadius * Mathf.Cos(angleB), hexRadius * Mathf.Sin(angleB), 0); ;

                Vector3 innerEdgeA = 0.925f * vertA;
                Vector3 innerEdgeB = 0.925f * vertB;
                Vector3 outerEdgeB = 1.075f * vertB;
                Vector3 outerEdgeA = 1.075f * vertA;

                int edgeStartIndex = _vertices.Count;
                edgeTileStartIndexes[i] = edgeStartIndex;

                _vertices.Add(tilePos + innerEdgeA);
                _vertices.Add(tilePos + innerEdgeB);
                _vertices.Add(tilePos + outerEdgeB);
                _vertices.Add(tilePos + outerEdgeA);

                _uvs.Add(Vector2.zero);
                _uvs.Add(Vector2.zero);
                _uvs.Add(Vector2.zero);
                _uvs.Add(Vector2.zero);

                _colors.Add(tile.EdgeColor);
                _colors.Add(tile.EdgeColor);
                _colors.Add(tile.EdgeColor);
                _colors.Add(tile.EdgeColor);

                _edgeTriangles.Add(edgeStartIndex);
                _edgeTriangles.Add(edgeStartIndex + 1);
                _edgeTriangles.Add(edgeStartIndex + 2);
                _edgeTriangles.Add(edgeStartIndex);
                _edgeTriangles.Add(edgeStartIndex + 2);
                _edgeTriangles.Add(edgeStartIndex + 3);
            }
            _tileVertices[tile.Position].edges = edgeTileStartIndexes;
        }

        /// <summary>
        /// Adds a placeholder, with geometry, for each empty position in the map's bounding box
        /// that can't reach the border set by walking through empty cells. With no tiles, min stays
        /// above max, so nothing is tested or added. Placeholders come after all real tiles in
        /// vertex order.
        /// </summary>
        void FillHoles() {
            _map.ClearEmptyTiles();

            // figure out bounds
            Vector2i min = new Vector2i(1000, 1000);
            Vector2i max = new Vector2i(-1000, -1000);
            foreach (var tile in _map.Tiles) {
                min.x = Mathf.Min(tile.Position.x, min.x);
                min.y = Mathf.Min(tile.Position.y, min.y);
                max.x = Mathf.Max(tile.Position.x, max.x);
                max.y = Mathf.Max(tile.Position.y, max.y);
            }
            HashSet<Vector2i> outside = new HashSet<Vector2i>();
            for (int x = min.x - 1; x < max.x + 1; x++) {
                outside.Add(new Vector2i(x, min.y - 1));
                outside.Add(new Vector2i(x, max.y));
            }
            for (int y = min.y - 1; y < max.y + 1; y++) {
                outside.Add(new Vector2i(min.x - 1, y));
                outside.Add(new Vector2i(max.x, y));
            }

            // populate holes map
            for (int x = min.x; x < max.x; x++) {
                for (int y = min.y; y < max.y; y++) {
                    Vector2i position = new Vector2i(x, y);
                    if (_map.GetTile(position) != null) continue;

                    // Each tested position gets a fresh visited set, so every flood runs
                    // independently.
                    HashSet<Vector2i> walkedTiles = new HashSet<Vector2i>();
                    var isHole = IsHole(position, outside, ref walkedTiles);

                    if (isHole) {
                        var tile = _map.AddEmptyTile(position);
                        if (tile != null) {
                            CreateTile(tile);
                            CreateEdges(tile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a depth-first flood through empty neighbors. Real tiles block the walk, visited
        /// cells are skipped, and reaching any border position returns false at once. The result is
        /// true only when every path is blocked. Recursion depth grows with the size of the empty
        /// region.
        /// </summary>
        private bool IsHole(Vector2i position, HashSet<Vector2i> outside, ref HashSet<Vector2i> walkedTiles) {
            walkedTiles.Add(position);
            for (int i = 0; i < 6; i++) {
                Vector2i neighborPos = _map.GetNeighborPosition(position, (MapDirection)i);
                if (_map.GetTile(neighborPos) != null) continue;
                if (walkedTiles.Contains(neighborPos)) continue;

                // found outside!
                if (outside.Contains(neighborPos)) return false;

                if (!IsHole(neighborPos, outside, ref walkedTiles)) return false;
            }
            return true;
        }

        /// <summary>
        /// The previous mesh is destroyed and a new one built. HideAndDontSave keeps the generated
        /// mesh out of the hierarchy and out of saved scenes.
        /// </summary>
        void CreateMesh() { 
            if (_mesh != null){ 
                if (Application.isPlaying)
                    Destroy(_mesh);
                else
                    DestroyImmediate(_mesh);
            }

            _mesh = new Mesh();
            _mesh.hideFlags = HideFlags.HideAndDontSave;

            _mesh.SetVertices(_vertices);
            _mesh.SetUVs(0, _uvs);
            _mesh.SetColors(_colors);
            // generate normals
            Vector3 normal = new Vector3(0, 0, -1);
            Vector3[] normals = new Vector3[_vertices.Count];
            for (int i = 0; i < _vertices.Count; i++){ 
                normals[i] = normal;
            }
            _mesh.normals = normals;
            // Submesh 0 holds the tile faces and submesh 1 the edge bands, matching the two
            // triangle lists.
            _mesh.subMeshCount = 2;

            _mesh.SetTriangles(_centerTriangles, 0);
            _mesh.SetTriangles(_edgeTriangles, 1);
            _mesh.RecalculateBounds();

            GetComponent<MeshFilter>().sharedMesh = _mesh;
        }

        #endregion
    }
}
