/*
 * Builds the move path the player plans on the map, one segment at a time. MakePath previews a
 * path from the end of the committed path, or from the current tile when none is committed, to the
 * hovered tile, and adds the preview to the committed list when Select is pressed. TryUpdatePath
 * checks the target, runs the pathfinder, shows the energy cost and highlights the preview through
 * the map view. The map view and pathfinder have to be set before paths are built.
 */
using UnityEngine;

namespace Derelicts
{
    public class PathController : MonoBehaviour
    {
        IMapView _mapView;
        TileMapPathfinder _pathfinder;
        MapTile _currentTile;
        MapTile _goalTile;
        MapTile _endingTile;

        System.Collections.Generic.List<MapTile> _testPath;
        /// <summary>
        /// Length of the committed path, lowered by one for each tile removed as the player moves.
        /// </summary>
        int _pathLength;

        public void SetMapView(IMapView mapView)
        {
            _mapView = mapView;
        }

        public void SetPathFinder(TileMapPathfinder pathfinder)
        {
            _pathfinder = pathfinder;
        }

        public void UpdateCurrentTile(MapTile playerPositionTile)
        {
            _currentTile = playerPositionTile;
        }

        /// <summary>
        /// Removes every entry that shares a position with a used tile or with the player's tile;
        /// i-- revisits the index after RemoveAt. Example: [A,B,C], used [A], player on B leaves
        /// [C] and lowers _pathLength by 2. With no used tiles nothing is removed.
        /// </summary>
        public void RemoveCurrentTileFromPath(MapTile playerPositionTile, System.Collections.Generic.List<MapTile> usedTiles, ref System.Collections.Generic.List<MapTile> mapTiles)
        {
            foreach (var moveTile in usedTiles)
            {
                for (int i = 0; i < mapTiles.Count; i++)
                {
                    if (mapTiles[i].Position == moveTile.Position || playerPositionTile.Position == mapTiles[i].Position)
                    {
                        mapTiles.RemoveAt(i);
                        _pathLength--;
                        i--;
                    }
                }
            }
        }

        public void RemoveAllFromPath(ref System.Collections.Generic.List<MapTile> mapTiles)
        {
            // Clears the view before emptying the list, since the view may hold the same list from
            // SetPath and would otherwise have no tiles left to reset.
            _mapView.ClearPath();
            mapTiles.Clear();
            if (_testPath != null)
                _testPath.Clear();
        }

        public System.Collections.Generic.List<MapTile> MakePath(MapTile tile, System.Collections.Generic.List<MapTile> mapTiles)
        {
            if (mapTiles.Count > 0)
            {
                _testPath = TryUpdatePath(mapTiles[mapTiles.Count - 1], tile);

            }
            else
            {
                // With nothing committed, hovering the same end tile again keeps the previous
                // preview instead of searching again.
                if (tile != _endingTile)
                    _testPath = TryUpdatePath(_currentTile, tile);
            }

            if (_testPath != null && _testPath.Count > 0 && InputManager.Actions.Select.WasPressed)
            {
                for (int i = 0; i < _testPath.Count; i++)
                {
                    mapTiles.Add(_testPath[i]);
                }

                _goalTile = mapTiles[mapTiles.Count - 1];
                _pathLength = mapTiles.Count;
                _mapView.SetPath(mapTiles);
                // The preview tiles are already copied into mapTiles, so clearing the preview does
                // not shorten the committed path.
                _testPath.Clear();
            }

            return mapTiles;
        }

        System.Collections.Generic.List<MapTile> TryUpdatePath(MapTile startingTile, MapTile endTile)
        {
            // Set before the checks, so even a rejected target counts as the last one tried by
            // MakePath.
            _endingTile = endTile;

            System.Collections.Generic.List<MapTile> path = new System.Collections.Generic.List<MapTile>();

            if (endTile == null || endTile.IsEmpty || endTile.HasStatus(MapTile.StatusFlags.Locked))
                return null;

            // A covered target is accepted only if some non-null, unlocked neighbor can be reached
            // from it.
            if (endTile.Visibility == TileVisibility.Covered)
            {
                bool foundNeighbor = false;
                foreach (var neighbor in _mapView.Map.GetNeighbors(endTile))
                {
                    if (neighbor == null || neighbor.HasStatus(MapTile.StatusFlags.Locked))
                        continue;

                    System.Collections.Generic.List<MapTile> neighborPath = new System.Collections.Generic.List<MapTile>();

                    if (_pathfinder.FindPath(endTile, neighbor, neighborPath, PathFinderOptions.None))
                    {
                        foundNeighbor = true;
                        break;
                    }
                }

                if (!foundNeighbor)
                    return null;
            }

            if (_pathfinder.FindPath(startingTile, _endingTile, path, PathFinderOptions.None))
            {
                // While AlternativeAction is held, the cost shown includes the committed path,
                // e.g. 2 preview tiles plus 3 committed shows 5 EP.
                if (InputManager.Actions.AlternativeAction)
                {
                    PopUpEnergyCost(path.Count + _pathLength);
                }
                else
                {
                    PopUpEnergyCost(path.Count);
                }

                _mapView.ClearHighlights();
                _mapView.SetHighlightedPath(path);
            }
            else
            {
                UIManager.Instance.energyUsagePopUp.ChangeText(string.Empty);
                return null;
            }

            return path;
        }

        public MapTile GetGoalTile()
        {
            return _goalTile;
        }

        /// <summary>
        /// Compares positions with _goalTile, which is only set once MakePath commits a path.
        /// </summary>
        public bool IsThisGoalTile(MapTile newGoalTile)
        {

            if (newGoalTile == null) return false;

            if (newGoalTile.Position == _goalTile.Position)
                return true;

            return false;
        }

        public void PopUpEnergyCost(int energyCost)
        {

            // Shows the cost as the number followed by " EP", e.g. "5 EP".
            UIManager.Instance.energyUsagePopUp.ChangeText(string.Empty + energyCost + " EP");
        }
    }
}
