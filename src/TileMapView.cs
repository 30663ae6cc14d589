/*
 * Presents a Map through a TileMapMesh. It converts between world and tile coordinates, recolors
 * tiles for visibility, paths, highlights and lock status, and builds content GameObjects for
 * tiles. LoadXmlMap deserializes a map with SharpSerializer and hands it to SetMap, which binds it
 * to the mesh and subscribes to tile status changes; it then creates content objects and raises
 * OnMapLoaded. Initialize loads when no map is bound and then initializes every tile's contents.
 * Looping DOTween tweens animate the active and cursor-target tiles, one held at a time in
 * _tileTweener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Polenter.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Derelicts
{
    /// <summary>
    /// A 2D tile map.
    /// </summary>
    [RequireComponent(typeof(TileMapMesh))]
    [ExecuteInEditMode]
    public class TileMapView : MonoBehaviour, IMapView
    {
        public Map mapAsset;

        public TextAsset xmlMapAsset;

        public MapTileColors tileColors;

        /// <summary>
        /// Unity does not serialize this field; it is filled by LoadXmlMap, which runs on enable in
        /// edit mode or from Initialize when no map is bound.
        /// </summary>
        [NonSerialized]
        public Map map;

        private TileMapMesh _mesh;

        public event Action OnMapLoaded;

        // Tile at the cursor position
        private MapTile _activeTile;

        /// <summary>
        /// Shared by SetActiveTile and FlashTile; each kills the previous looping tween before
        /// starting another.
        /// </summary>
        private Tweener _tileTweener;

        // Hacky variables to visualize pathfinding.
        private List<MapTile> _movePath;
        /// <summary>
        /// _movePath holds tiles drawn in the darker highlight by SetPath; _highlightedPath holds
        /// tiles drawn in the plain highlight by SetHighlightedPath.
        /// </summary>
        private List<MapTile> _highlightedPath;

        /// <summary>
        /// Tile the flashing cursor tween targets; the first FlashTile call only records it.
        /// </summary>
        private MapTile _cursorTargetTile;

        public TileMapMesh View
        {
            get { return _mesh; }
        }

        public MapTileColors TileColors
        {
            get { return tileColors; }
        }

        public IMap Map
        {
            get { return map; }
        }

        public int Seed
        {
            get;
            set;
        }

        // -----------------------------------------------
        // Public Methods
        // -----------------------------------------------

        public void OnEnable ()
        {
            // In edit mode the XML map is also reloaded, so the scene shows it without entering
            // play mode.
            _mesh = GetComponent<TileMapMesh>();

            if ( !Application.isPlaying && xmlMapAsset != null )
            {
                LoadXmlMap( xmlMapAsset );
            }
        }

        public void OnDisable()
        {
            // Drops the generated mesh and the status handler, so a later enable or SetMap does
            // not register the handler twice.
            var filter = GetComponent<MeshFilter>();
            if ( filter != null )
            {
                filter.mesh = null;
            }

            if (map != null)
            {
                map.OnTileStatusChanged -= OnTileStatusChanged;
            }

        }

        public void SetMap ( Map _map )
        {
            map = _map;

            if ( _mesh == null )
            {
                _mesh = GetComponent<TileMapMesh>();
            }

            _mesh.Map = map;

            // Create a randomized seed for the random generator (or else it gets the default seed).
            if ( _map.RandomSeed == 0 )
            {
                // Random.Range with int bounds excludes the maximum, so the seed lies from
                // int.MinValue to int.MaxValue - 1 and may itself be zero.
                _map.RandomSeed = Random.Range( int.MinValue, int.MaxValue );
            }

            if ( map != null )
            {
                // Status changes then reach OnTileStatusChanged, which recolors tiles whose lock
                // changes and refreshes the mesh.
                map.OnTileStatusChanged += OnTileStatusChanged;
            }
        }

        public Vector2i WorldToTilePosition ( Vector3 worldPosition )
        {
            return _mesh.WorldToTilePosition ( worldPosition );
        }

        public Vector3 TileToWorldPosition ( Vector2i tilePosition )
        {
            return _mesh.TileToWorldPosition( tilePosition );
        }

        public Vector3 TileToLocalPosition ( Vector2i tilePosition )
        {
            return _mesh.TileToLocalPosition ( tilePosition );
        }

        public void RefreshTileColors ()
        {
            // Recomputes every tile's base color from its visibility, then pushes all of them to
            // the mesh in one refresh.
            foreach ( var tile in map.Tiles )
            {
                tile.Color = TileColorForVisibility( tile );
            }

            RefreshColors();
        }


        public void RefreshColors()
        {
            _mesh.RefreshColors();
        }

        public void UpdateIcons ()
        {
            // Only tiles that already carry a TileIcon are touched; no icons are added here.
            foreach ( var tile in map.Tiles )
            {
                var icon = tile.GetContents<TileIcon>();

                if ( icon != null )
                {
                    icon.UpdateMapIcon();
                }
            }
        }

        public void UpdateFogColor(MapTile currentTile, float range)
        {
            _mesh.UpdateFogColor(currentTile, range);
        }

        /**
         * Cover the tiles on the game start by set the tile color to clear,
         * Then they will lerp back to their original or covered colors after the first scan
         */
        public void CoverMap(bool cover = true)
        {
            // Both branches set the color to clear; empty tiles become explored and the rest
            // invisible. With cover false, only the mesh is refreshed.
            if (cover)
            {
                foreach (var tile in map.Tiles)
                {
                    if (tile.IsEmpty)
                    {
                        tile.Color = Color.clear;
                        tile.Visibility = TileVisibility.Explored;
                    }
                    else
                    {
                        tile.Color = Color.clear;
                        tile.Visibility = TileVisibility.Invisible;
                    }
                }
            }
            _mesh.RefreshColors();
        }

        public void SetActiveTile ( MapTile tile )
        {
            // Selecting the current tile again does nothing, so its tween keeps running.
            if ( tile != _activeTile )
            {
                if ( _activeTile != null )
                {
                    // Kill(false) stops the old tween without jumping it to its end value, and the
                    // old tile's highlight is then removed.
                    _tileTweener.Kill(false);
                    map.SetHighlightColors(_activeTile.Position, null, null);
                }

                _activeTile = tile;

                // Tweens from the tile's base color to the highlight color over 0.3 s and loops
                // forever in yoyo, so the tile pulses until another tile is selected.
                _tileTweener = DOTween.To (() => tile.Color, c => map.SetHighlightColors ( _activeTile.Position, c, _activeTile.EdgeColor), tileColors.highlighted, 0.3f ).SetLoops( -1, LoopType.Yoyo );
            }
        }

        public void ClearPath()
        {
            // Clear highlight on existing path
            if ( _movePath != null )
            {
                // Each path tile loses its highlight and gets its fill and edge reset to its
                // visibility color; the path list itself is kept.
                foreach ( var tile in _movePath )
                {
                    map.SetHighlightColors ( tile.Position, null, null );

                    var color = TileColorForVisibility( tile );
                    map.SetColors( tile.Position, color, color );
                }
            }
        }

        public Color TileColorForVisibility(MapTile tile)
        {
            // Covered is the default, so any visibility not matched below keeps the covered color.
            // Example: Unexplored maps to the scanned color and Invisible to fully transparent.
            Color tileColor = TileColors.covered;
            if (tile.Visibility == TileVisibility.Explored)
            {
                tileColor = TileColors.explored;
            }
            else if (tile.Visibility == TileVisibility.Covered)
            {
                tileColor = TileColors.covered;
            }
            else if (tile.Visibility == TileVisibility.Fog)
            {
                tileColor = TileColors.fog;
            }
            else if (tile.Visibility == TileVisibility.Unexplored)
            {
                tileColor = TileColors.scanned;
            }
            else if (tile.Visibility == TileVisibility.ExploredInFog)
            {
                tileColor = TileColors.exploredInFog;
            }
            else if (tile.Visibility == TileVisibility.Invisible)
            {
                tileColor = Color.clear;
            }

            return tileColor;
        }

        public void ClearHighlights()
        {
            // Only tiles still showing the plain highlight are cleared; tiles with the darker
            // move-path shade keep it.
            if ( _highlightedPath != null )
            {
                foreach (var tile in _highlightedPath)
                {
                    var color = tile.HighlightColor;
                    if ( color.HasValue && color.Value == tileColors.highlighted)
                    {
                        map.SetHighlightColors ( tile.Position, null, null );
                    }
                }
            }
        }

        public void ClearHighlight(MapTile tile)
        {
            if (tile != null)
            {
                var color = tile.HighlightColor;
                // Besides removing the highlight, this sets the base color to clear, hiding the
                // tile until something recolors it.
                if (color.HasValue && color.Value == tileColors.highlighted)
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
                // Unlike ClearHighlight, this removes any highlight whatever its color and leaves
                // the base color alone.
                map.SetHighlightColors(tile.Position, null, null);
            }
        }

        public void SetTileHighlighted(MapTile tile)
        {
            var color = tile.HighlightColor;
            // Skips tiles that already show either highlight shade, so the darker move-path shade
            // is never replaced by the plain one.
            if (!color.HasValue || (color.Value != tileColors.highlighted && color.Value != tileColors.highlightedDarker))
            {
                map.SetHighlightColors(tile.Position, tileColors.highlighted, tile.EdgeColor);
            }
        }

        public void FlashTile(MapTile cursorPointTile)
        {
            // On the first call the tile is only recorded; flashing starts once the cursor reaches
            // a different tile.
            if (_cursorTargetTile != null)
            {
                if (cursorPointTile.Position != _cursorTargetTile.Position)
                {
                    if (_tileTweener != null)
                    {
                        // Kill(true) completes the old tween first, snapping its tile to the final
                        // highlight color before the old target's highlight is cleared.
                        _tileTweener.Kill(true);
                        _tileTweener = null;
                    }
                    //if tile are not move hightlight, clear the color, then continue cursor point to new target
                    var color = cursorPointTile.HighlightColor;
                    // The check reads the new tile's highlight: if it carries the darker move-path
                    // shade, the target stays the same and no new flash starts, while the old
                    // tween has already been stopped.
                    if (!(color.HasValue && color.Value == tileColors.highlightedDarker))
                    {
                        map.SetHighlightColors(_cursorTargetTile.Position, null, null);
                        _cursorTargetTile = cursorPointTile;

                        //flashing new target tiles
                        _tileTweener = DOTween.To(() => _cursorTargetTile.Color, c => map.SetHighlightColors(cursorPointTile.Position, c, cursorPointTile.EdgeColor), tileColors.highlighted, 0.35f).SetLoops(-1, LoopType.Yoyo);
                    }
                }
            }
            else
            {
                _cursorTargetTile = cursorPointTile;
            }
        }

        public void BlinkTile(MapTile targetTile)
        {
            if (targetTile != null)
            {
                // Two 0.2 s steps, first to white and then to the explored color, played twice:
                // the tile blinks for 0.8 s and ends on the explored color. The sequence is not
                // stored, so nothing here can stop it.
                Sequence s = DOTween.Sequence();
                s.Append(DOTween.To(() => targetTile.Color, c => targetTile.Color = c, Color.white, 0.2f).SetEase(Ease.InSine));
                s.Append(DOTween.To(() => targetTile.Color, c => targetTile.Color = c, TileColors.explored, 0.2f).SetEase(Ease.InSine));
                s.SetLoops(2);
            }
        }

        public void ChangeHighlightPathToConfirmed()
        {
            if ( _movePath != null )
            {
                foreach ( var tile in _movePath )
                {
                    // This writes base colors through SetColors, while the darker shade SetPath
                    // applied is a highlight color and is left as it is.
                    map.SetColors ( tile.Position, TileColors.confirmedPath, tile.EdgeColor );
                }
            }
        }

        public void SetHighlightedPath ( List<MapTile> path )
        {
            _highlightedPath = path;

            if ( _highlightedPath != null )
            {
                foreach ( var tile in _highlightedPath )
                {
                    var color = tile.HighlightColor;
                    // Same rule as SetTileHighlighted; the list is stored so ClearHighlights can
                    // later undo the tiles that still show the plain shade.
                    if ( !color.HasValue || ( color.Value != tileColors.highlighted && color.Value != tileColors.highlightedDarker ) )
                    {
                        map.SetHighlightColors ( tile.Position, tileColors.highlighted, tile.EdgeColor );
                    }
                }
            }
        }

        public void SetPath ( List<MapTile> path )
        {
            _movePath = path;

            if ( _movePath != null )
            {
                foreach ( var tile in _movePath )
                {
                    // This compares the tile's base color, not its highlight color, with the
                    // darker shade before applying that shade as a highlight.
                    if ( tile.Color != tileColors.highlightedDarker )
                    {
                        map.SetHighlightColors ( tile.Position, tileColors.highlightedDarker, tile.EdgeColor );
                    }
                }
            }
        }

        /// <summary>
        /// Find or add a container for tile contents.
        /// The container should have script components to handle all the content, but only one of each type of script
        /// per tile.
        /// </summary>
        /// <param name='tile'>
        /// The tile.
        /// </param>
        private GameObject FindOrAddTileContainer ( MapTile tile )
        {
            // All contents of a tile share one GameObject, so when any exist, the first content's
            // object is the container.
            if ( tile.Contents != null && tile.Contents.Length > 0 )
            {
                return tile.Contents[ 0 ].gameObject;
            }

            var gameObject = new GameObject ( "Tile Content" );

            // Move towards the camera a bit so tile content appear in front of the tile.
            var pos = _mesh.TileToWorldPosition ( tile.Position );
            // A z of -0.1 replaces the tile's z rather than offsetting it.
            gameObject.transform.position = new Vector3 ( pos.x, pos.y, -0.1f );

            return gameObject;
        }

        /// <summary>
        /// Get a tile content script, add it if it doesn't already exist.
        /// </summary>
        /// <returns>
        /// The tile content.
        /// </returns>
        /// <param name='tile'>
        /// Tile.
        /// </param>
        /// <typeparam name='T'>
        /// The 1st type parameter.
        /// </typeparam>
        private T EnsureTileContent<T> ( MapTile tile ) where T : TileContents
        {
            // See if this tile has the script.
            var script = tile.GetContents<T> ();

            if ( script != null )
            {
                return script;
            }

            // If not, find the tile container object and add the script.
            var container = FindOrAddTileContainer ( tile );

            script = container.AddComponent<T> ();

            // Tile and View are set before the script is added to the map, so the content can
            // reach its tile and this view.
            script.Tile = tile;
            script.View = this;

            map.AddTileContent ( tile.Position, script );

            return script;
        }

        private void OnTileStatusChanged ( MapTile tile, MapTile.StatusFlags old, MapTile.StatusFlags status )
        {
            //dont update tile color if the tile is covered by fog of war;
            if (tile.Visibility == TileVisibility.Covered)
            {
                return;
            }

            // Only a change in the Locked bit recolors the tile; other flag changes just refresh
            // the mesh. Example: old = Locked and new = 0 is an unlock, so the existing icon is
            // updated and the color reverts.
            if ( ( old & MapTile.StatusFlags.Locked ) != ( status & MapTile.StatusFlags.Locked ) )
            {
                if ( ( status & MapTile.StatusFlags.Locked ) != 0 )
                {
                    // Lock gained: make sure a TileIcon exists; setting Tile and View again also
                    // covers an icon that already existed.
                    var icon = EnsureTileContent<TileIcon> ( tile );
                    icon.Tile = tile;
                    icon.View = this;
                }
                else
                {
                    var icon = tile.GetContents<TileIcon>();
                    if (icon != null)
                    {
                        icon.UpdateMapIcon();
                    }
                }

                // When unlocked, explored and explored-in-fog tiles both use the explored color
                // and every other visibility uses the scanned color.
                if (tile.HasStatus(MapTile.StatusFlags.Locked))
                {
                    tile.Color = tileColors.locked;
                }
                else
                {
                    if (tile.Visibility == TileVisibility.Explored)
                    {
                        tile.Color = tileColors.explored;
                    }
                    else if (tile.Visibility == TileVisibility.ExploredInFog)
                    {
                        tile.Color = tileColors.explored;
                    }
                    else
                    {
                        tile.Color = tileColors.scanned;
                    }
                }
            }

            _mesh.RefreshColors();
        }

        public void RegisterEditorContents()
        {
            // Editor capture: existing contents are cleared, then each child of the Contents
            // object becomes saved data on the tile beneath its position.
            map.ClearTileContents();

            var contentsRoot = transform.Find("Contents");

            if (contentsRoot != null)
            {
                foreach (Transform objTransform in contentsRoot)
                {
                    // GetComponentsInChildren returns an empty array when nothing matches, so an
                    // object with no TileContents still stores an empty data array.
                    var components = objTransform.GetComponentsInChildren<TileContents>();

                    if (components != null)
                    {
                        var data = new List<TileContentData>();
                        var pos = _mesh.WorldToTilePosition(objTransform.transform.position);

                        foreach (var component in components)
                        {
                            data.Add(component.SaveData);
                        }

                        var tile = map.GetTile(pos);
                        // Name and sibling index are saved so CreateTileContentsFromMap can
                        // rebuild the object with the same name and order.
                        tile.ContentTitle = objTransform.name;
                        tile.ContentIndex = objTransform.GetSiblingIndex();
                        tile.ContentData = data.ToArray();
                    }
                }
            }
        }

        public void CreateTileContentsFromMap()
        {
            // Note: We assume that existing tile contents have already been cleared.
            var contentsRoot = transform.Find("Contents");

            if (contentsRoot != null)
            {
                // Destroy is deferred to the end of the frame in play mode, so the old root still
                // exists alongside the new one until then; edit mode needs DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(contentsRoot.gameObject);
                }
                else
                {
                    DestroyImmediate(contentsRoot.gameObject);
                }
            }

            var rootObj = new GameObject("Contents");
            contentsRoot = rootObj.transform;
            contentsRoot.SetParent(transform, false);

            // Maps each tile to the transform created for it; used after all objects exist to
            // restore the saved order.
            var mapTileByGO = new Dictionary<MapTile, Transform>();

            foreach (var tile in map.Tiles)
            {
                if (tile.ContentData == null)
                {
                    continue;
                }

                // Create objects:
                var tileGameObj = new GameObject(tile.ContentTitle);
                tileGameObj.transform.SetParent(contentsRoot, false);
                tileGameObj.transform.position = TileToWorldPosition(tile.Position);
                // Moved slightly toward the camera so the contents draw in front of the tile.
                tileGameObj.transform.Translate(new Vector3(0, 0, -0.01f));

                mapTileByGO.Add(tile, tileGameObj.transform);

                // create data:
                var contents = new List<TileContents>();

                foreach (var data in tile.ContentData)
                {
                    // The component type comes from the data type's full name with every "Data"
                    // removed; for example, a TileNPCData record creates a TileNPC. Type.GetType
                    // then looks up that full name.
                    var className = data.GetType().ToString().Replace("Data", string.Empty);
                    var component = Type.GetType(className);

                    var contentMono = (TileContents)tileGameObj.AddComponent(component);
                    contentMono.Tile = tile;
                    contentMono.View = this;

                    contentMono.SaveData = data;
                    contents.Add(contentMono);
                }

                tile.Contents = contents.ToArray();
            }

            foreach (var keyValue in mapTileByGO)
            {
                // Sibling indexes are applied only after all objects exist, because an index set
                // earlier would be clamped to the few siblings created so far.
                keyValue.Value.SetSiblingIndex(keyValue.Key.ContentIndex);
            }
        }

        /// <summary>
        /// Initialize all tile contents after the map view is created
        /// </summary>
        private void InitializeTileContents()
        {
            foreach (var tile in map.Tiles)
            {
                //Every tile with locked status should have a tile icon attached to display the lock icon
                if (tile.HasStatus(MapTile.StatusFlags.Locked))
                {
                    EnsureTileContent<TileIcon>(tile);
                }

                // Each tile's Contents array is iterated without a null check, so every tile must
                // have one by this point.
                foreach (var mapTileContent in tile.Contents)
                {
                    mapTileContent.Initialize();
                }
            }
        }

        public void Initialize()
        {
            // Loads from the XML asset if either the map or the mesh binding is missing; otherwise
            // the map already set is kept.
            if (map == null || _mesh.Map == null)
            {
                LoadXmlMap(xmlMapAsset);
            }
            InitializeTileContents();
        }

        public void LoadXmlMap(TextAsset xmlAsset)
        {
            var serializer = new SharpSerializer();

            using (var stream = new MemoryStream())
            {
                // The XML text is written into a memory stream and rewound, because the serializer
                // reads from a stream.
                var writer = new StreamWriter(stream);
                writer.Write(xmlAsset.text);
                writer.Flush();

                stream.Position = 0;
                map = (Map)serializer.Deserialize(stream);

                SetMap(map);

                // Content objects are rebuilt before OnMapLoaded fires, so listeners see the map
                // with its objects in place.
                CreateTileContentsFromMap();

                OnMapLoaded.SafeInvoke();
            }
        }
    }
}
