/*
 * Stores a hex grid of map tiles keyed by axial coordinates and raises events when tiles are
 * added, replaced, removed, recolored, re-flagged or the map is reset. Real tiles live in a
 * serialized dictionary. Placeholder empty tiles for enclosed holes live in a separate,
 * unserialized dictionary, which HexMesh.FillHoles clears and refills. Neighbor lookups add one of
 * six fixed axial offsets, chosen by casting MapDirection to an index. Distance is hex distance
 * worked out from cube coordinates. Each tile holds its contents as an array, and registering or
 * adding contents calls Initialize on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.spacepuppy.Collections;

using Random = UnityEngine.Random;

namespace Derelicts {
    /// <summary>
    /// This closed, non-generic subclass gives Unity's serializer a concrete type for the tile
    /// dictionary.
    /// </summary>
    [Serializable]
    public class MapTileDictionary : SerializableDictionaryBase<Vector2i, MapTile> { }

    [CreateAssetMenu(menuName="Derelicts/Hex Map")]
    public class HexMap : ScriptableObject, IMap {

        [SerializeField]
        private MapTileDictionary _tiles = new MapTileDictionary();

        /// <summary>
        /// Empty tiles are kept out of _tiles, so Tiles, GetTile, GetTile(tag) and GetLandingTile
        /// never return them. Only AllTiles and the queries that take includeEmpty can see them.
        /// </summary>
        private Dictionary<Vector2i, MapTile> _emptyTiles = new Dictionary<Vector2i, MapTile>();

        public event Action<MapTile> OnTileAdded;
        public event Action<MapTile> OnTileRemoved;
        public event Action<MapTile> OnTileChanged;
        public event Action<MapTile, MapTile.StatusFlags, MapTile.StatusFlags> OnTileStatusChanged;
        public event Action OnMapReset;

        public Rect Bounds {
            get {
                return new Rect();
            }
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it freely, but each access
        /// copies every tile.
        /// </summary>
        public List<MapTile> Tiles {
            get { 
                List<MapTile> tiles = new List<MapTile>();
                tiles.AddRange(_tiles.Values);
                return tiles;
            }
        }

        /// <summary>
        /// Real tiles come first, followed by placeholders. The list comes fresh from Tiles, so
        /// appending to it doesn't affect any other caller's list.
        /// </summary>
        public List<MapTile> AllTiles {
            get { 
                List<MapTile> tiles = Tiles;
                tiles.AddRange(_emptyTiles.Values);
                return tiles;
            }
        }

        public int RandomSeed { get; set; }

        /// <summary>
        /// The order must match MapDirection values 0 to 5, because directions index this array
        /// through a cast. Opposite directions sit three apart: east is 0 and west is 3.
        /// </summary>
        private static Vector2i[] _neighborOffsets = {
            // east
            new Vector2i(1,  0),
            // southeast
            new Vector2i(0,  1),
            // southwest
            new Vector2i(-1, 1),
            // west
            new Vector2i(-1, 0),
            // northwest
            new Vector2i(0, -1),
            // northeast
            new Vector2i(1, -1),
        };

        /// <summary>
        /// Clears only real tiles and the cached landing tile. Placeholders stay until
        /// ClearEmptyTiles runs. OnMapReset fires after the clearing.
        /// </summary>
        public void ClearMap() {
            _tiles.Clear();
            _landingTile = null;

            ActionExtension.SafeInvoke(OnMapReset);
        }

        /// <summary>
        /// Passing null removes the tile at that position and raises OnTileRemoved instead of
        /// storing a null. A non-null tile gets its Position overwritten with the key, so the key
        /// and Position always agree for tiles set here.
        /// </summary>
        public void SetTile(Vector2i position, MapTile tile) {

            // don't fill the whole map with null values
            if (tile == null) {
                if (_tiles.ContainsKey(position)) {
                    MapTile t = _tiles[position];
                    _tiles.Remove(t.Position);
                    ActionExtension.SafeInvoke(OnTileRemoved, t);
                }
                return;
            }

            tile.Position = position;

            // Replacing an occupied position raises OnTileChanged. Filling a new position raises
            // OnTileAdded.
            if (_tiles.ContainsKey(position)) {
                _tiles[position] = tile;
                ActionExtension.SafeInvoke(OnTileChanged, tile);
            } else {
                _tiles[position] = tile;
                ActionExtension.SafeInvoke(OnTileAdded, tile);
            }
        }

        /// <summary>
        /// Replaces any earlier contents array as a whole, then initializes each entry. An unknown
        /// position logs an error and changes nothing.
        /// </summary>
        public void RegisterContents(Vector2i position, TileContents[] contents) {

            Debug.Log("RegisterContents " + position + " " + contents);
            MapTile tile = GetTile(position);
            if (tile == null) {
                Debug.LogError("Invalid position for tile contents " + contents + ": " + position);
                return;
            }

            tile.Contents = contents;

            foreach (var c in tile.Contents) {
                c.Initialize();
            }
        }

        /// <summary>
        /// Appends by copying into a new array. GetTile returns null for unknown positions and
        /// placeholders, so the position must hold a real tile.
        /// </summary>
        public void AddTileContent(Vector2i position, TileContents c) {
            MapTile tile = GetTile(position);
            if (tile.Contents == null) {
                tile.Contents = new [] {c};
            } else {
                List<TileContents> contents = new List<TileContents>();
                contents.AddRange(tile.Contents);
                contents.Add(c);
                tile.Contents = contents.ToArray();
            }

            c.Initialize();
        }
        /// <summary>
        /// Only the first matching reference is removed, and no event is raised. The contents array
        /// is rebuilt even when c isn't present.
        /// </summary>
        public void RemoveTileContent(Vector2i position, TileContents c) {
            MapTile tile = GetTile(position);
            List<TileContents> contents = new List<TileContents>();
            contents.AddRange(tile.Contents);
            contents.Remove(c);
            tile.Contents = contents.ToArray();
        }

        public void ClearEmptyTiles() {
            _emptyTiles.Clear();
        }

        /// <summary>
        /// Returns null if the position already holds a real tile or a placeholder, so each
        /// position gets at most one. New placeholders are fully transparent in both fill and edge
        /// color.
        /// </summary>
        public MapTile AddEmptyTile(Vector2i position) {
            if (_emptyTiles.ContainsKey(position) || _tiles.ContainsKey(position)) return null;

            MapTile tile = new MapTile();
            tile.Position = position;
            tile.IsEmpty = true;
            tile.Color = Color.clear;
            tile.EdgeColor = Color.clear;
            _emptyTiles.Add(tile.Position, tile);
            return tile;
        }

        /// <summary>
        /// Passing null for a color clears that highlight, because HexMesh falls back with ?? to
        /// the tile's own color. Positions without a real tile are ignored.
        /// </summary>
        public void SetHighlightColors(Vector2i position, Color? color, Color? edgeColor) {
            if (!_tiles.ContainsKey(position)) return;
            _tiles[position].HighlightColor = color;
            _tiles[position].HighlightEdgeColor = edgeColor;
            ActionExtension.SafeInvoke(OnTileChanged, _tiles[position]);
        }

        private MapTile _landingTile;
        /// <summary>
        /// The first non-null result is cached. A null result isn't cached, so later calls search
        /// again. ClearMap resets the cache.
        /// </summary>
        public MapTile GetLandingTile() {
            if (_landingTile == null) {
                _landingTile = Tiles.Find(t => t.GetContents<LandingTile>() != null);
            }
            return _landingTile;
        }
        public MapTile GetTile(Vector2i position) {
            MapTile tile = null;
            if (_tiles.ContainsKey(position)) {
                tile = _tiles[position];
            }
            return tile;
        }
        /// <summary>
        /// Keeps the last match found, so when several tiles carry the tag, the one latest in
        /// dictionary order wins. The result is null when none match.
        /// </summary>
        public MapTile GetTile(string tag) {
            MapTile tile = null;
            for (int i = 0; i < _tiles.Count; i++) {
                if (Tiles[i].Tags.Contains(tag)) {
                    tile = Tiles[i];
                }
            }
            return tile;
        }

        /// <summary>
        /// This is pure offset arithmetic, and the result may be a position with no tile.
        /// </summary>
        public Vector2i GetNeighborPosition(Vector2i position, MapDirection direction) {
            return position + _neighborOffsets[(int)direction];
        }

        /// <summary>
        /// Real tiles take priority. A placeholder is returned only when includeEmpty is set and no
        /// real tile occupies the position.
        /// </summary>
        public MapTile GetNeighbor(Vector2i position, MapDirection direction, bool includeEmpty = false) {
            Vector2i neighborPos = position + _neighborOffsets[(int)direction];
            MapTile tile = GetTile(neighborPos);
            if (tile == null && includeEmpty && _emptyTiles.ContainsKey(neighborPos)) {
                tile = _emptyTiles[neighborPos];
            }
            return tile;
        }
        public MapTile GetNeighbor(MapTile tile, MapDirection direction, bool includeEmpty = false) {
            return GetNeighbor(tile.Position, direction, includeEmpty);
        }

        /// <summary>
        /// The result ranges from 0 to 6.
        /// </summary>
        public int GetNumberOfNeighbors(Vector2i position, bool includeEmpty = false) {
            int num = 0;
            for (int i = 0; i < 6; i++) {
                if (GetNeighbor(position, (MapDirection)i, includeEmpty) != null) num ++;
            }

            return num;
        }

        // returned array must be size 6 with our without null values
        public MapTile[] GetNeighbors(Vector2i position, bool includeEmpty = false) {
            // Index i holds the neighbor in direction i, so callers can map each slot back to its
            // direction.
            MapTile[] neighbors = new MapTile[6];
            for (int i = 0; i < 6; i++) {
                neighbors[i] = GetNeighbor(position, (MapDirection)i, includeEmpty);
            }
            return neighbors;
        }
        public MapTile[] GetNeighbors(MapTile tile, bool includeEmpty = false) {
            return GetNeighbors(tile.Position, includeEmpty);
        }
        public MapTile[] GetNeighbors(Vector2i position) {
            return GetNeighbors(position, false);
        }
        public MapTile[] GetNeighbors(MapTile tile) {
            return GetNeighbors(tile.Position);
        }

        /// <summary>
        /// Scans every tile linearly using the hex Distance. Distance 0 yields only the tile at
        /// position, if it exists. Distance 1 adds up to six neighbors.
        /// </summary>
        public MapTile[] GetTilesWithinDistance(Vector2i position, int distance, bool includeEmpty = false) {
            List<MapTile> allTiles = new List<MapTile>();
            allTiles.AddRange(_tiles.Values);
            if (includeEmpty) allTiles.AddRange(_emptyTiles.Values);

            var tilesInRange = allTiles.Where(t => Distance(position, t.Position) <= distance);
            return tilesInRange.ToArray();
        }
        public MapTile[] GetTilesWithinDistance(Vector2i position, int distance) {
            return GetTilesWithinDistance(position, distance, false);
        }

        /// <summary>
        /// All flags are replaced at once. Both the old and new sets go to listeners so they can
        /// compare which bits changed.
        /// </summary>
        public void ChangeTileStatus(MapTile tile, MapTile.StatusFlags flags) {
            MapTile.StatusFlags oldFlags = tile.Status;
            tile.Status = flags;
            ActionExtension.SafeInvoke(OnTileStatusChanged, tile, oldFlags, flags);
        }

        /// <summary>
        /// Hex distance is half the sum of the three cube-coordinate differences. For (0,0) to
        /// (2,-1), that is (2 + 1 + 1) / 2 = 2. For a direct neighbor such as (1,-1), it is (1 + 0
        /// + 1) / 2 = 1.
        /// </summary>
        public int Distance(Vector2i p1, Vector2i p2) {
            return (Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.x + p1.y - p2.x - p2.y) + Mathf.Abs(p1.y - p2.y)) / 2;
        }
    }
}
