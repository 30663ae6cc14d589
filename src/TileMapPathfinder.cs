using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    // Pathfinder for a TileMap
    public class TileMapPathfinder
    {
        const int MaxNodes = 300;
        int _numNodes;
        IMap _map;
        Node[] _nodes;
        int _numOpen;
        int _numClosed;

        public TileMapPathfinder(IMap map)
        {
            this._map = map;
            _nodes = new Node[MaxNodes];
        }

        // Returns true if a path could be found between |start| and |goal| along valid |tiles|
        public bool FindPath(MapTile start, MapTile goal, List<MapTile> path, PathFinderOptions options = PathFinderOptions.None)
        {
            // Reset allocated nodes
            _numNodes = 0;
            _numOpen = 0;
            _numClosed = 0;

            int startIndex = GetNode(start);
            SetOpen(startIndex, true);

            // While there are still open nodes
            while (_numOpen > 0)
            {
                // Current node is the lowest F Cost
                int current = -1;
                float lowestF = Mathf.Infinity;
                for (int i = 0; i < _numNodes; i++)
                {
                    if (_nodes[i].isOpen && _nodes[i].Fcost < lowestF)
                    {
                        current = i;
                        lowestF = _nodes[i].Fcost;
                    }
                }

                if (_nodes[current].tile == goal)
                {
                    return ConstructPath(current, path);
                }

                SetOpen(current, false);
                SetClosed(current);

                var neighbors = _map.GetNeighbors(_nodes[current].tile);
                foreach (var neighbor in neighbors)
                {
                    if (neighbor == null) continue;

                    // Tile not visible, not allowed
                    if (neighbor.Visibility == TileVisibility.Invisible && options != PathFinderOptions.NoRestrictions)
                    {
                        continue;
                    }

                    // Tile is behind anopher tile which creates a corner
                    // Note: We don't really have diagonal’s, just horizontal and vertical
                    if (IsTileBehindACorner(_nodes[current].tile, neighbor))
                    {
                        continue;
                    }

                    int neighborNode = GetNode(neighbor);
                    if (neighbor.HasStatus(MapTile.StatusFlags.Locked) ||
                        (options == PathFinderOptions.UncoveredOnly && neighbor.Visibility == TileVisibility.Covered))
                    {
                        // Marking them as closed enforces rules without having to have explicit checks later in the loop
                        SetClosed(neighborNode);
                        continue;
                    }

                    // Ignore the neighbor which is already evaluated.
                    bool isClosed = false;
                    for (int i = 0; i < _numNodes; i++)
                    {
                        if (_nodes[i].isClosed && _nodes[i].tile == neighbor)
                        {
                            isClosed = true;
                            break;
                        }
                    }

                    if (isClosed)
                    {
                        continue;
                    }

                    // The distance from start to a neighbor
                    float distance = _nodes[current].Gcost + 1;

                    if (!_nodes[neighborNode].isOpen)
                    {
                        SetOpen(neighborNode, true);
                    }
                    else if (distance >= _nodes[neighborNode].Gcost)
                    {
                        continue;
                    }

                    // This is the best path for this neighbor up to now.
                    _nodes[neighborNode].cameFrom = current;

                    // Update node scores
                    _nodes[neighborNode].Gcost = distance;
                    _nodes[neighborNode].Fcost = _nodes[neighborNode].Gcost + _map.Distance(neighbor.Position, goal.Position);
                }
            }

            // Could not find path
            return false;
        }

        private bool ConstructPath(int current, List<MapTile> path)
        {
            int pathNode = current;
            path.Clear();
            path.Add(_nodes[pathNode].tile);
            while (_nodes[pathNode].cameFrom > 0)
            {
                pathNode = _nodes[pathNode].cameFrom;
                path.Insert(0, _nodes[pathNode].tile);
            }

            return true;
        }

        // Get or create a node for the current tile
        private int GetNode(MapTile tile)
        {
            // First, check if node is already in use
            for (int n = 0; n < _numNodes; n++)
            {
                if (_nodes[n].tile == tile)
                {
                    return n;
                }
            }

            // Set up new node
            if (_numNodes == _nodes.Length)
            {
                System.Array.Resize(ref _nodes, _nodes.Length * 2);
            }
            _nodes[_numNodes].tile = tile;
            _nodes[_numNodes].isOpen = false;
            _nodes[_numNodes].isClosed = false;
            _nodes[_numNodes].Fcost = 0;
            _nodes[_numNodes].Gcost = 0;
            _nodes[_numNodes].cameFrom = -1;

            _numNodes++;

            return _numNodes - 1;
        }

        // Set a node to be evaluated
        private void SetOpen(int nodeIndex, bool open)
        {
            _nodes[nodeIndex].isOpen = open;
            _numOpen = open ? _numOpen + 1 : _numOpen - 1;
        }

        private void SetClosed(int nodeIndex)
        {
            _nodes[nodeIndex].isClosed = true;
            _numClosed++;
        }

        // We should not be able to move diagonally past another tile
        //   Ex.[A][B][C][D]
        //      [E][X][F][G]
        //      Tile X is the current tile the player is moving from
        //      Tile D is the tile the player wants to move to
        //      Tile B and E are locked tiles
        //      Tile D should not need to be evaluated after check on tile E and B (the required neighbors) come back locked
        private bool IsTileBehindACorner(MapTile currentTile, MapTile nextTile)
        {
            // Get the difference of 2 positions then check both x and y of neighbors
            Vector2i difference = nextTile.Position - currentTile.Position;

            Vector2i horizontalDifference = new Vector2i(difference.x, 0);
            Vector2i verticalDifference = new Vector2i(0, difference.y);

            MapTile horizontalNeighbor = _map.GetTile(currentTile.Position + horizontalDifference);
            MapTile verticalNeighbor = _map.GetTile(currentTile.Position + verticalDifference);

            if (horizontalNeighbor == null || horizontalNeighbor.Status == MapTile.StatusFlags.Locked)
            {
                return true;
            }

            if(verticalNeighbor == null || verticalNeighbor.Status == MapTile.StatusFlags.Locked)
            {
                return true;
            }

            return false;
        }

        private struct Node
        {
            public MapTile tile;
            public int cameFrom;
            public float Fcost;
            public float Gcost;
            public bool isOpen;
            public bool isClosed;
        }
    }
}
