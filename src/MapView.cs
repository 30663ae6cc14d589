/*
 * Draws a hex map through the required HexMesh and keeps its tile colors, highlights and per-tile
 * content objects in step with the map's state. OnEnable binds the map to the mesh and subscribes
 * to tile status changes, which OnDisable undoes; Initialize must run after OnEnable so that
 * contents can be attached to the bound map. Path display comes in two layers kept in separate
 * fields: a previewed path in the highlighted color and a committed move path in the darker color,
 * which can later turn to the confirmed color. Most colour changes go through the map's highlight
 * colors, and RefreshColors pushes them to the mesh.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;


namespace Derelicts
{
    [RequireComponent(typeof(HexMesh))]
    [ExecuteInEditMode()]
    public class MapView : MonoBehaviour, IMapView
    {
        /// <summary>
        /// Asset the working map is taken from; the attribute keeps data serialized under the
        /// field's former name.
        /// </summary>
        [FormerlySerializedAs("map")]
        public HexMap mapAsset;
        public MapTileColors tileColors;
        public Sprite lockedTileIcon;
        public Sprite[] lootIcons = new Sprite[3];

        /// <summary>
        /// Working map actually used, never serialized: a runtime copy in play mode, the asset
        /// itself in the editor.
        /// </summary>
        [System.NonSerialized]
        public HexMap map;


        HexMesh _mesh;
        MapTile _activeTile;

        /// <summary>
        /// Looping cursor tween from FlashTile; at most one runs, and it is killed before a new one
        /// starts.
        /// </summary>
        Tweener _tileTweener;
        /// <summary>
        /// Tile the cursor tween targets; null until FlashTile first runs.
        /// </summary>
        MapTile _cursorTargetTile;
        /// <summary>
        /// Same list instance the caller passed to SetPath, not a copy, so later changes the caller
        /// makes to it show up here.
        /// </summary>
        System.Collections.Generic.List<MapTile> _movePath;
        /// <summary>
        /// Same list instance passed to SetHighlightedPath, not a copy.
        /// </summary>
        System.Collections.Generic.List<MapTile> _highlightedPath;

        #region Interface Properties

        public MapTileColors TileColors => tileColors;

        public IMap Map => map;

        public HexMesh View => _mesh;

        #endregion

        public void OnEnable()
        {
            _mesh = GetComponent<HexMesh>();

            // With no asset assigned nothing is bound, and map stays null.
            if (mapAsset != null)
            {
                // Instantiating in play mode keeps runtime tile changes off the asset, while edit
                // mode changes the asset directly.
                if (Application.isPlaying)
                {
                    map = Instantiate(mapAsset);
                }
                else
                {
                    map = mapAsset;
                }

                Debug.Log(map);

                _mesh.Map = map;

                map.OnTileStatusChanged += OnTileStatusChanged;

                // Passing false skips covering the tiles and only pushes the current colors to the
                // mesh.
                CoverMap(false);

            }

        }

        public void OnDisable()
        {
            // Dropping the mesh on disable means the mesh must be rebuilt when the component is
            // enabled again.
            GetComponent<MeshFilter>().mesh = null;

            if (map != null)
                map.OnTileStatusChanged -= OnTileStatusChanged;
        }

        #region Public API

        public Vector2i WorldToTilePosition(Vector3 worldPosition)
        {
            return _mesh.WorldToHexPosition(worldPosition);
        }

        public Vector3 TileToWorldPosition(Vector2i tilePosition)
        {
            return _mesh.HexToWorldPosition(tilePosition);
        }

        public Vector3 TileToLocalPosition(Vector2i tilePosition)
        {
            return _mesh.HexToLocalPosition(tilePosition);
        }

        public void RefreshColors()
        {
            _mesh.RefreshColors(false);
        }

        public void Initialize()
        {
            RegisterTileContents();
        }

        #endregion

        #region Tile mesh interface

        /// <summary>
        /// Rebuilds all tile contents: wipes every tile's list, then attaches each child of the
        /// Contents object to the tile under its position, snaps it to that tile's center at z
        /// -0.1, and finally makes sure every locked tile has a TileIcon. Needs map to be set, so
        /// it only works after OnEnable has bound a map asset.
        /// </summary>
        void RegisterTileContents()
        {
            foreach (MapTile tile in map.Tiles)
            {
                tile.Contents = new TileContents[0];
            }

            var content = this.transform.Find("Contents");
            if (content != null)
            {
                foreach (Transform child in content)
                {
                    var contentArray = child.GetComponentsInChildren<TileContents>();

                    if (contentArray != null)
                    {
                        // Converting to a hex position and back snaps a child placed anywhere
                        // inside a tile to the exact tile center.
                        var position = _mesh.WorldToHexPosition(child.transform.position);

                        var tilePosWorld = _mesh.HexToWorldPosition(position);

                        child.transform.position = new Vector3(tilePosWorld.x, tilePosWorld.y, -0.1f);

                        foreach (var contents in contentArray)
                        {
                            contents.Tile = map.GetTile(position);

                            contents.View = this;
                        }


                        map.RegisterContents(position, contentArray);
                    }
                }
            }


            foreach (var tile in map.Tiles)
            {
                if (tile.HasStatus(MapTile.StatusFlags.Locked))
                {
                    this.EnsureTileContent<TileIcon>(tile);
                }
            }
        }

        /// <summary>
        /// Covering blanks every tile's colors and hides non-empty tiles as Invisible, while empty
        /// tiles count as Explored. The mesh is refreshed whether or not the tiles were changed.
        /// </summary>
        public void CoverMap(bool cover = true)
        {
            if (cover)
            {
                foreach (var tile in map.AllTiles)
                {
                    if (tile.IsEmpty)
                    {
                        tile.Color = Color.clear;
                        tile.EdgeColor = Color.clear;
                        tile.Visibility = TileVisibility.Explored;
                    }
                    else
                    {
                        tile.Color = Color.clear;
                        tile.EdgeColor = Color.clear;
                        tile.Visibility = TileVisibility.Invisible;
                    }
                }
            }

            _mesh.RefreshColors(false);
        }

        public void ClearPath()
        {
            // Only resets highlight colors; the stored list itself is left as is.
            if (_movePath != null)
            {
                foreach (MapTile tile in _movePath)
                {
                    map.SetHighlightColors(tile.Position, null, null);
                }
            }
        }

        /// <summary>
        /// Any visibility not matched below, such as Invisible, falls back to the covered color.
        /// </summary>
        public Color TileColorForVisibility(MapTile tile)
        {
            Color color = TileColors.covered;

            if (tile.Visibility == TileVisibility.Explored)
                color = TileColors.explored;
            else if (tile.Visibility == TileVisibility.Covered)
                color = TileColors.covered;
            else if (tile.Visibility == TileVisibility.Fog)
                color = TileColors.fog;
            else if (tile.Visibility == TileVisibility.Unexplored)
                color = TileColors.scanned;
            else if (tile.Visibility == TileVisibility.ExploredInFog)
                color = TileColors.exploredInFog;

            return color;
        }

        /// <summary>
        /// Resets only tiles still in the plain highlighted color, so a tile of the previewed path
        /// that also carries the darker or confirmed color keeps it.
        /// </summary>
        public void ClearHighlights()
        {
            if (_highlightedPath != null)
            {
                foreach (var tile in _highlightedPath)
                {
                    if (tile.HighlightColor.HasValue)
                        if (tile.HighlightColor == tileColors.highlighted)
                        {
                            map.SetHighlightColors(tile.Position, null, null);
                        }
                }
            }
        }

        /// <summary>
        /// Same color test as ClearHighlights, for one tile, and the tile's base color is also
        /// cleared.
        /// </summary>
        public void ClearHighlight(MapTile tile)
        {
            if (tile != null)
            {
                if (tile.HighlightColor.HasValue)
                    if (tile.HighlightColor == tileColors.highlighted)
                    {
                        map.SetHighlightColors(tile.Position, null, null);
                        tile.Color = Color.clear;
                    }
            }
        }

        public void ReturnColorToNormal(MapTile tile)
        {
            if (tile != null)
            {
                map.SetHighlightColors(tile.Position, null, null);
            }
        }

        /// <summary>
        /// Skips tiles already highlighted or in the darker path color, so a hover never overwrites
        /// a committed path.
        /// </summary>
        public void SetTileHighlighted(MapTile tile)
        {
            if (tile.HighlightColor != tileColors.highlighted && tile.HighlightColor != tileColors.highlightedDarker)
                map.SetHighlightColors(tile.Position, tileColors.highlighted, tile.EdgeColor);
        }


        /// <summary>
        /// The first call only records the target. Later calls on a different tile complete and
        /// kill the running tween, then, unless the new tile already has the darker path color,
        /// reset the old target and start an endless 0.3 s yoyo between its color and the highlight
        /// color. If the new tile has the darker color, the old target is kept and no tween runs.
        /// </summary>
        public void FlashTile(MapTile cursorPointTile)
        {
            if (_cursorTargetTile != null)
            {
                if (cursorPointTile.Position != _cursorTargetTile.Position)
                {
                    if (_tileTweener != null)
                    {
                        _tileTweener.Kill(true);
                        _tileTweener = null;

                    }


                    if (cursorPointTile.HighlightColor != tileColors.highlightedDarker)
                    {
                        map.SetHighlightColors(_cursorTargetTile.Position, null, null);

                        _cursorTargetTile = cursorPointTile;



                        _tileTweener = DOTween.To(() => { return _cursorTargetTile.Color; },
                            c => { map.SetHighlightColors(cursorPointTile.Position, c, cursorPointTile.EdgeColor); },
                            tileColors.highlighted, 0.3f).SetLoops(-1, LoopType.Yoyo);
                    }

                }
            }

            else
            {
                _cursorTargetTile = cursorPointTile;
            }
        }

        /// <summary>
        /// Flashes the tile's base color to white over 0.1 s, then to the explored color over 0.1
        /// s, for 0.2 s in all. The tile's highlight colors are not touched.
        /// </summary>
        public void BlinkTile(MapTile targetTile)
        {
            if (targetTile != null)
            {
                var blinkSeq = DOTween.Sequence();

                blinkSeq.Append(DOTween
                    .To(() => { return targetTile.Color; },
                    c => { targetTile.Color = c; },
                    Color.white, 0.1f)
                    .SetEase(Ease.InSine));

                blinkSeq.Append(DOTween
                    .To(() => { return targetTile.Color; },
                    c => { targetTile.Color = c; }, TileColors.explored, 0.1f)
                    .SetEase(Ease.OutSine));
            }
        }

        public void ChangeHighlightPathToConfirmed()
        {
            if (_movePath != null)
            {
                foreach (MapTile tile in _movePath)
                {
                    map.SetHighlightColors(tile.Position, tileColors.confirmedPath, tile.EdgeColor);

                }
            }
        }

        /// <summary>
        /// Previews a path in the highlighted color, leaving tiles already in the highlighted or
        /// darker color unchanged.
        /// </summary>
        public void SetHighlightedPath(System.Collections.Generic.List<MapTile> path)
        {
            _highlightedPath = path;

            if (_highlightedPath != null)
            {
                foreach (MapTile tile in _highlightedPath)
                {
                    if (tile.HighlightColor != tileColors.highlighted && tile.HighlightColor != tileColors.highlightedDarker)
                        map.SetHighlightColors(tile.Position, tileColors.highlighted, tile.EdgeColor);
                }
            }
        }

        /// <summary>
        /// Marks a committed move path in the darker color; the check here reads the tile's base
        /// Color, not its highlight color.
        /// </summary>
        public void SetPath(System.Collections.Generic.List<MapTile> path)
        {
            _movePath = path;

            if (_movePath != null)
            {
                foreach (MapTile tile in _movePath)
                {
                    if (tile.Color != tileColors.highlightedDarker)
                        map.SetHighlightColors(tile.Position, tileColors.highlightedDarker, tile.EdgeColor);
                }
            }
        }

        public void UpdateFogColor(MapTile currentTile, float range)
        {
            _mesh.UpdateFogColor(currentTile, range);
        }

        /// <summary>
        /// Reuses the GameObject of the tile's first content if there is one; otherwise makes a new
        /// object at the scene root, placed at the tile center at the same z offset as the
        /// registered contents.
        /// </summary>
        GameObject FindOrAddTileContainer(MapTile tile)
        {
            if (tile.Contents != null && tile.Contents.Length > 0)
            {
                return tile.Contents[0].gameObject;
            }

            var go = new GameObject("Tile Content");
            var pos = _mesh.HexToWorldPosition(tile.Position);
            go.transform.position = new Vector3(pos.x, pos.y, -0.1f);

            return go;
        }

        /// <summary>
        /// Returns the tile's existing content of type T, or adds a new T to the tile's container
        /// object, links it to the tile and this view, and registers it with the map.
        /// </summary>
        T EnsureTileContent<T>(MapTile tile) where T : TileContents
        {
            T content = tile.GetContents<T>();

            if (content != null)
            {
                return content;
            }

            var go = FindOrAddTileContainer(tile);
            content = go.AddComponent<T>();
            content.Tile = tile;
            content.View = this;
            map.AddTileContent(tile.Position, content);

            return content;
        }

        void OnTileStatusChanged(MapTile tile, MapTile.StatusFlags old, MapTile.StatusFlags status)
        {
            // if the tile isn't visible don't update the icons or colors cuz they will show anyway
            if (tile.Visibility == TileVisibility.Covered || tile.Visibility == TileVisibility.Invisible) return;

            // Icons and colors change only when the Locked bit itself flips; changes to other
            // flags just lead to a refresh. For example old = Locked and status = 0 means the tile
            // was unlocked: its icon is updated and it is recolored explored or scanned.
            if ((old & MapTile.StatusFlags.Locked) != (status & MapTile.StatusFlags.Locked))
            {
                if ((status & MapTile.StatusFlags.Locked) != 0)
                {
                    var content = EnsureTileContent<TileIcon>(tile);

                    content.Tile = tile;
                    content.View = this;
                }
                else
                {

                    TileIcon icon = tile.GetContents<TileIcon>();
                    if (icon != null)
                    {
                        icon.UpdateMapIcon();
                    }
                }

                if (tile.HasStatus(MapTile.StatusFlags.Locked))
                {
                    tile.Color = tileColors.locked;
                }
                else
                {
                    // Any visible state other than Explored, such as Fog, gets the scanned color.
                    tile.Color = tile.Visibility == TileVisibility.Explored
                        ? tileColors.explored
                        : tileColors.scanned;
                }
            }

            // Reached for every visible tile, even when the Locked bit did not change.
            _mesh.RefreshColors(false);
        }

        #endregion
    }
}
