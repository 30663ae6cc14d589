/*
 * Gives read and change access to a tile map. Callers can get tiles by position, the landing tile,
 * neighbors with an optional diagonal check, tiles within a distance, and distances between
 * positions, and can change status flags, tile contents and highlight colors. Tiles and AllTiles
 * are exposed as two lists, while Bounds and RandomSeed describe the map as a whole.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Derelicts
{
    public interface IMap
    {
        List<MapTile> Tiles { get; }
        List<MapTile> AllTiles { get; }
        Rect Bounds { get; }
        int RandomSeed { get; }
        /// <summary>
        /// Both colors are nullable, so a caller may pass null for either one.
        /// </summary>
        void SetHighlightColors(Vector2i position, Color? color, Color? edgeColor);
        MapTile GetTile(Vector2i position);
        MapTile GetLandingTile();
        MapTile[] GetNeighbors(MapTile tile);
        MapTile[] GetNeighbors(MapTile tile, bool diagonalCheck);
        MapTile[] GetNeighbors(Vector2i position);
        MapTile[] GetNeighbors(Vector2i position, bool diagonalCheck);
        MapTile[] GetTilesWithinDistance(Vector2i position, int distance);
        void ChangeTileStatus(MapTile tile, MapTile.StatusFlags flags);
        void AddTileContent(Vector2i position, TileContents c);
        void RemoveTileContent(Vector2i position, TileContents c);
        int Distance(Vector2i a, Vector2i b);
    }
}
