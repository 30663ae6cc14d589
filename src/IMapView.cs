/*
 * Presents an IMap on screen. It covers or uncovers the map, flashes or blinks single tiles, and
 * manages path, highlight, fog and visibility colors, exposing the tile colors it uses and an
 * Initialize step for setup.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Derelicts
{
    public interface IMapView
    {
        IMap Map { get; }
        /// <summary>
        /// WorldToTilePosition and TileToWorldPosition convert in opposite directions, while
        /// TileToLocalPosition gives the same tile in the view's local space.
        /// </summary>
        Vector2i WorldToTilePosition(Vector3 worldPosition);
        Vector3 TileToWorldPosition(Vector2i tilePosition);
        Vector3 TileToLocalPosition(Vector2i tilePosition);
        MapTileColors TileColors { get; }
        void Initialize();
        void CoverMap(bool cover = true);
        void FlashTile(MapTile cursorPointTile);
        void BlinkTile(MapTile targetTile);
        void SetPath(List<MapTile> path);
        void SetHighlightedPath(List<MapTile> path);
        void SetTileHighlighted(MapTile tile);
        void RefreshColors();
        void ClearHighlights();
        void ClearHighlight(MapTile tile);
        void ReturnColorToNormal(MapTile tile);
        void ClearPath();
        Color TileColorForVisibility(MapTile tile);
        void ChangeHighlightPathToConfirmed();
        void UpdateFogColor(MapTile currentTile, float range);
    }
}
