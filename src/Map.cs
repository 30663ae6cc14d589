using System;
using System.Collections.Generic;
using System.Linq;
using Polenter.Serialization;
using UnityEngine;

namespace Derelicts
{
    /// <summary>
    /// A basic hexagonal map
    /// </summary>
    public class Map : IMap
    {
        [SerializeField] MapTileDictionary _tiles = new MapTileDictionary();
        [NonSerialized] MapTile _landingTile;
        [NonSerialized] Rect? _bounds;

        public Map()
        {
            _tiles = new MapTileDictionary();
        }

        public event Action<MapTile> OnTileAdded;
        public event Action<MapTile> OnTileRemoved;
        public event Action<MapTile> OnTileChanged;
        public event Action<MapTile, MapTile.StatusFlags, MapTile.StatusFlags> OnTileStatusChanged;
        public event Action OnMapReset;

        public Rect Bounds
        {
            get
            {
                if (_bounds == null)
                    RecalculateBounds();
                return _bounds.Value;
            }
        }

        /// <summary>
        /// Returns a read-only collection of standard map tiles
        /// </summary>
        public List<MapTile> Tiles
        {
            get
            {
                var ret = new List<MapTile>();
                ret.AddRange(_tiles.Values);
                return ret;
            }
        }

        /// <summary>
        /// Returns a read/write list of ALL map tiles, including null ones
        /// </summary>
        public List<MapTile> AllTiles
        {
            set
            {
                _tiles = new MapTileDictionary();
                foreach (var tile in value)
                {
                    _tiles.Add(tile.Position, tile);
                }
            }
            get
            {
                return Tiles;
            }
        }

        public int RandomSeed { get; set; }

        /// <summary>
        /// Clears the entire map, resetting it from scratch
        /// </summary>
        public void ClearMap()
        {
            _tiles.Clear();
            _landingTile = null;
            _bounds = null;
            OnMapReset.SafeInvoke();
        }

        public void ClearTileContents()
        {
            foreach (var tile in _tiles.Values)
            {
                tile.Contents = new TileContents[0];
                tile.ContentData = null;
            }
        }

        public Rect RecalculateBounds()
        {
            var min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            var max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (var tile in _tiles.Values)
            {
                if (tile.Position.x < min.x) min.x = tile.Position.x;
                if (tile.Position.x > max.x) max.x = tile.Position.x;
                if (tile.Position.y < min.y) min.y = tile.Position.y;
                if (tile.Position.y > max.y) max.y = tile.Position.y;
            }

            _bounds = new Rect { min = min, max = max };
            return _bounds.Value;
        }

        /// <summary>
        /// Adds a map tile at the given position
        /// </summary>
        public void SetTile(Vector2i position, MapTile tile)
        {
            // null tiles are a special case - remove the tile instead
            if (tile == null)
            {
                if (_tiles.ContainsKey(position))
                {
                    // remove it
                    var old = _tiles[position];
                    _tiles.Remove(old.Position);
                    OnTileRemoved.SafeInvoke(old);
                    RecalculateBounds();
                }

                return;
            }

            tile.Position = position;
            if (_tiles.ContainsKey(position))
            {
                _tiles[position] = tile;
                OnTileChanged.SafeInvoke(_tiles[position]);
                RecalculateBounds();
            }
            else
            {
                _tiles[position] = tile;
                OnTileAdded.SafeInvoke(tile);
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Replaces the contents at the given position
        /// </summary>
        public void RegisterContents(Vector2i position, TileContents[] contents)
        {
            var tile = GetTile(position);
            if (tile == null)
            {
                Debug.LogError("Invalid position for tile contents " + contents + ": " + position);
                return;
            }

            tile.Contents = contents;
            foreach (var c in tile.Contents)
                c.Initialize();
        }

        /// <summary>
        /// Adds contents to a tile, allowing for multiple contents on the same tile
        /// </summary>
        public void AddTileContent(Vector2i position, TileContents c)
        {
            var tile = GetTile(position);
            if (tile.Contents == null)
            {
                tile.Contents = new []{c};
            }
            else
            {
                var newContents = new List<TileContents>();
                newContents.AddRange(tile.Contents);
                newContents.Add(c);

                tile.Contents = newContents.ToArray();
            }

            c.Initialize();
        }

        /// <summary>
        /// Removes contents from a tile, allowing for multiple contents on the same tile
        /// </summary>
        public void RemoveTileContent(Vector2i position, TileContents c)
        {
            var tile = GetTile(position);

            var newContents = new List<TileContents>();
            newContents.AddRange(tile.Contents);
            newContents.Remove(c);

            tile.Contents = newContents.ToArray();
        }

        /// <summary>
        /// Sets the highlight colors of the given tile
        /// </summary>
        public void SetHighlightColors(Vector2i position, Color? color, Color? edgeColor)
        {
            if (!_tiles.ContainsKey(position)) return;

            _tiles[position].HighlightColor = color;
            _tiles[position].HighlightEdgeColor = edgeColor;
            OnTileChanged.SafeInvoke(_tiles[position]);
        }

        /// <summary>
        /// Sets the colors of the given tile
        /// </summary>
        public void SetColors(Vector2i position, Color color, Color edgeColor)
        {
            if (!_tiles.ContainsKey(position)) return;

            _tiles[position].Color = color;
            _tiles[position].EdgeColor = edgeColor;
            OnTileChanged.SafeInvoke(_tiles[position]);
        }

        /// <summary>
        /// Return the tile at the given position
        /// </summary>
        public MapTile GetTile(Vector2i position)
        {
            MapTile tile = null;
            if (_tiles.ContainsKey(position))
                tile = _tiles[position];

            return tile;
        }

        /// <summary>
        /// Return the tile at the given position
        /// </summary>
        public MapTile GetTile(int x, int y)
        {
            return GetTile(new Vector2i(x, y));
        }

        public MapTile GetLandingTile()
        {
            if (_landingTile == null)
                _landingTile = Tiles.Find(t => t.GetContentData<LandingTileData>() != null);

            return _landingTile;
        }

        public Vector2i GetNeighborPosition(Vector2i position, TileDirection direction)
        {
            var neighborOffset = _neighborOffsets[(int)direction];
            return position + neighborOffset;
        }

        /// <summary>
        /// Returns the neighbor to the given position
        /// </summary>
        public MapTile GetNeighbor(Vector2i position, TileDirection direction)
        {
            var neighborOffset = _neighborOffsets[(int)direction];
            var neighborPos = position + neighborOffset;

            return GetTile(neighborPos);
        }

        /// <summary>
        /// Returns the neighbor to the given position
        /// </summary>
        public MapTile GetNeighbor(MapTile tile, TileDirection direction)
        {
            return GetNeighbor(tile.Position, direction);
        }

        /// <summary>
        /// Returns all neighbors of the given tile (no diagonal restriction)
        /// </summary>
        public MapTile[] GetNeighbors(Vector2i position)
        {
            var neighbors = new List<MapTile>();
            for (var i = 0; i < _neighborOffsets.Length; i++)
            {
                var neighborPos = GetNeighborPosition(position, (TileDirection)i);
                if (_tiles.ContainsKey(neighborPos))
                    neighbors.Add(_tiles[neighborPos]);
            }

            return neighbors.ToArray();
        }

        /// <summary>
        /// Returns all neighbors that are present on the map
        /// </summary>
        public MapTile[] GetNeighbors(Vector2i position, bool diagonalCheck)
        {
            var neighbors = new List<MapTile>();
            for (var i = 0; i < _neighborOffsets.Length; i++)
            {
                var neighborPos = GetNeighborPosition(position, (TileDirection)i);
                if (diagonalCheck)
                {
                    if (IsDiagonalTileReachable(position, neighborPos) && _tiles.ContainsKey(neighborPos))
                    {
                        neighbors.Add(_tiles[neighborPos]);
                    }
                }
                else if (_tiles.ContainsKey(neighborPos))
                    neighbors.Add(_tiles[neighborPos]);
            }

            return neighbors.ToArray();
        }

        public MapTile[] GetNeighbors(MapTile tile)
        {
            return GetNeighbors(tile.Position);
        }

        public MapTile[] GetNeighbors(MapTile tile, bool diagonalCheck)
        {
            return GetNeighbors(tile.Position, diagonalCheck);
        }

        public MapTile[] GetTilesWithinDistance(Vector2i position, int distance)
        {
            var tiles = _tiles.Values.Where(t => Distance(t.Position, position) <= distance);
            return tiles.ToArray();
        }

        public void ChangeTileStatus(MapTile tile, MapTile.StatusFlags flags)
        {
            var oldStatus = tile.Status;
            tile.Status = flags;
            OnTileStatusChanged.SafeInvoke(tile, oldStatus, flags);
        }

        public int Distance(Vector2i p1, Vector2i p2)
        {
            var dx = Mathf.Abs(p2.x - p1.x);
            var dy = Mathf.Abs(p2.y - p1.y);
            return Mathf.Max(dx, dy);
        }
        
        static Vector2i[] _neighborOffsets = new[]
        {
            new Vector2i(0, 1), new Vector2i(0, -1), new Vector2i(1, 0),
            new Vector2i(1, 1), new Vector2i(1, -1), new Vector2i(-1, 0), 
            new Vector2i(-1, 1), new Vector2i(-1, -1)
        };

        /// <summary>
        /// determines whether a diagonal tile is reachable. A direct diagonal link is not reachable if the lateral neighbors of the 2 tiles exist
        /// </summary>
        private bool IsDiagonalTileReachable(Vector2i currentTilePos, Vector2i otherTilePos)
        {            
            var offsetToNeighbor = otherTilePos - currentTilePos;

            //connection is not diagonal
            if (offsetToNeighbor.ToVector2().magnitude <= 1)
            {
                return true;
            }
            
            var horizontalNeighborOffset = new Vector2i(offsetToNeighbor.x, 0);
            var verticalNeighborOffset = new Vector2i(0, offsetToNeighbor.y);
           
            var horizontalTile = GetTile(currentTilePos + horizontalNeighborOffset);
            var verticalTile = GetTile(currentTilePos + verticalNeighborOffset);

            if (horizontalTile == null && verticalTile == null)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A storage for color sets defining the map's current visual representation
    /// </summary>
    [Serializable]
    public class MapTileColors
    {
        public Color highlighted = new Color(68f / 255f, 174f / 255f, 168f / 255f);
        public Color highlightedDarker = new Color(89f / 255f, 128f / 255f, 125f / 255f); 
        public Color confirmedPath = new Color(74f / 255f, 150f / 255f, 146f / 255f);
        public Color covered = new Color(52f / 255f, 39f / 255f, 49f / 255f);
        public Color scanned = new Color(86f / 255f, 101f / 255f, 115f / 255f);
        public Color explored = new Color(190f / 255f, 180f / 255f, 180f / 255f);
        public Color exploredInFog = new Color(141f / 255f, 125f / 255f, 125f / 255f);
        public Color fog = new Color(63f / 255f, 71f / 255f, 79f / 255f);
        public Color shielded = new Color(68f / 255f, 174f / 255f, 168f / 255f);
        public Color danger = new Color(169f / 255f, 73f / 255f, 118f / 255f);
        public Color locked = new Color(133f / 255f, 68f / 255f, 68f / 255f);
    }

    /// <summary>
    /// A single tile on the board. Pretty much contains all information on a map tile.
    /// </summary>
    [Serializable]
    public class MapTile
    {
        [SerializeField] Vector2i _position;
        [SerializeField] int _textureIndex;
        [SerializeField] Color _color;
        [SerializeField] Color _edgeColor;
        [SerializeField] string[] _tags;
        [SerializeField] StatusFlags _status;
        [SerializeField] string _displayName;
        
        TileVisibility _visibility;
        List<ShipPiece> _connectedPieces = new List<ShipPiece>();

        [Flags]
        public enum StatusFlags
        {
            Locked = 1,
        }

        public MapTile()
        {
            Color = Color.black;
            EdgeColor = Color.clear;
            Contents = new TileContents[0];
        }

        public MapTile(Vector2i position)
        {
            Position = position;
            Color = Color.white;
            EdgeColor = Color.clear;
            Contents = new TileContents[0];
        }

        public string ContentTitle { get; set; }

        /// <summary>
        /// Overrides the default portrait name for this tile
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public int ContentIndex { get; set; }

        /// <summary>
        /// The serializable data for each content on this tile
        /// </summary>
        public TileContentData[] ContentData { get; set; }

        /// <summary>
        /// Additional tile contents not directly assignable
        /// </summary>
        [ExcludeFromSerialization]
        public TileContents[] Contents { get; set; }

        /// <summary>
        /// Extra data markers which may affect tile activity
        /// </summary>
        public string[] Tags { get { return _tags; } set { _tags = value; } }

        [ExcludeFromSerialization]
        public List<ShipPiece> ConnectedPieces { get { return _connectedPieces; } set { _connectedPieces = value; } }

        public TileVisibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                foreach (var c in Contents)
                    c.OnVisibilityChanged(_visibility);
            }
        }

        public StatusFlags Status { get { return _status; } set { _status = value; } }

        /// <summary>
        /// Returns the name to be used when showing a portrait
        /// </summary>
        public string GetPortraitName()
        {
            return _displayName != null ? _displayName : ContentTitle;
        }

        /// <summary>
        /// Returns whether a status flag is present
        /// </summary>
        public bool HasStatus(StatusFlags status)
        {
            return (_status & status) != 0;
        }

        /// <summary>
        /// Adds or removes a status flag
        /// </summary>
        public void SetStatusFlag(StatusFlags flag, bool isOn)
        {
            if (isOn)
                _status |= flag;
            else
                _status &= ~flag;
        }

        /// <summary>
        /// Adds a tag to the tile
        /// </summary>
        public void AddTag(string tag)
        {
            if (!HasTag(tag))
            {
                if (_tags == null)
                {
                    _tags = new[] { tag };
                }
                else
                {
                    var newTags = new string[Tags.Length + 1];
                    Array.Copy(Tags, newTags, Tags.Length);
                    newTags[Tags.Length] = tag;
                    _tags = newTags;
                }
            }
        }

        /// <summary>
        /// Returns whether a specific tag is assigned to this tile
        /// </summary>
        public bool HasTag(string tag)
        {
            if (_tags == null) return false;
            return Array.IndexOf(_tags, tag) != -1;
        }

        /// <summary>
        /// The row/column position of this tile
        /// </summary>
        public Vector2i Position { get { return _position; } set { _position = value; } }

        /// <summary>
        /// The texture index for this tile (i.e. which tile PNG is displayed)
        /// </summary>
        public int TextureIndex { get { return _textureIndex; } set { _textureIndex = value; } }

        /// <summary>
        /// The color of the tile (this is overriden by some maps to have different colors)
        /// </summary>
        [ExcludeFromSerialization] public Color Color { get { return _color; } set { _color = value; } }

        /// <summary>
        /// An optional color of the outer edge of the tile
        /// </summary>
        [ExcludeFromSerialization] public Color EdgeColor { get { return _edgeColor; } set { _edgeColor = value; } }

        /// <summary>
        /// A highlight color that can optionally be applied to the tile and its edge
        /// </summary>
        [ExcludeFromSerialization] public Color? HighlightColor { get; set; }

        /// <summary>
        /// A highlight color that can optionally be applied to the tile and its edge
        /// </summary>
        [ExcludeFromSerialization] public Color? HighlightEdgeColor { get; set; }

        /// <summary>
        /// Some tiles are used as placeholders (e.g. for instantiating corridors later or for not displaying a tile)
        /// </summary>
        public bool IsEmpty { get; set; }
        
        /// <summary>
        /// Returns the contents on this tile of type T
        /// </summary>
        public T GetContents<T>() where T : TileContents
        {
            foreach (var c in Contents)
            {
                var asT = c as T;
                if (asT != null)
                    return asT;
            }

            return null;
        }

        /// <summary>
        /// Returns the tile content data on this tile that matches the 
        /// given tile content data type.
        /// </summary>
        public T GetContentData<T>() where T : TileContentData
        {
            if (ContentData == null) return null;

            foreach (var d in ContentData)
            {
                var asT = d as T;
                if (asT != null)
                {
                    return asT;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the tile content data on this tile that matches the 
        /// given tile content data type.
        /// </summary>
        public TileContentData GetContentData(Type contentType)
        {
            if (ContentData == null) return null;

            foreach (var d in ContentData)
            {
                if (d.GetType() == contentType)
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds tile content to the list of content associated with this tile
        /// </summary>
        public void AddContentData(TileContentData data)
        {
            if (ContentData == null)
            {
                ContentData = new TileContentData[0];
            }

            var newData = new TileContentData[ContentData.Length + 1];
            Array.Copy(ContentData, newData, ContentData.Length);
            newData[ContentData.Length] = data;
            ContentData = newData;
        }

        /// <summary>
        /// Deletes tile content from the list of content associated with this tile
        /// </summary>
        public void RemoveContentData<T>() where T : TileContentData
        {
            if (ContentData == null)
                return;

            ContentData = ContentData.Where(c => !(c is T)).ToArray();
        }

        /// <summary>
        /// Removes tile contents from the tile
        /// </summary>
        public void RemoveContents<T>() where T : TileContents
        {
            if (Contents == null)
                return;

            foreach (var c in Contents)
                if (c is T)
                    UnityEngine.Object.Destroy(c);

            Contents = Contents.Where(c => !(c is T)).ToArray();
        }
        
        #region"message bubbling"  

        public void OnEnterTile()
        {
            foreach (var c in Contents)
                c.OnEnterTile();
        }

        public void OnPrepareRoom()
        {
            foreach (var c in Contents)
                c.OnPrepareRoom();
        }

        public void OnEnterRoom()
        {
            foreach (var c in Contents)
                c.OnEnterRoom();
        }

        public void OnExitRoom()
        {
            foreach (var c in Contents)
                c.OnExitRoom();
        }
        #endregion
    }
}
