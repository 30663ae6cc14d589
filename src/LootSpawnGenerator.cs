using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Derelicts
{
    public class LootSpawnGenerator
    {
        private Map _map;
        private ShipGraph _graph;
        private Vector2 _landingNodeCenter;

        public LootSpawnGenerator( Map map, ShipGraph graph )
        {
            _map = map;
            _graph = graph;
        }

        public void PlaceLoot( int numSpawns, int lootBonus = 0 )
        {
            List<ShipGraphNode> nodes = new List<ShipGraphNode>( _graph.Nodes );

            _landingNodeCenter = _graph.StartNode.center;

            // Remove the starting node as landing zone should not have any loot spawns
            nodes.Remove(_graph.StartNode);
            nodes.Sort(NodeSort);

            // Count the number of "dead end" nodes
            int deadCount = nodes.Count( n => n.edges.Count <= 2 );

            // Spawn at most only half of loot into dead ends
            int deadLootLimit = Mathf.Min( deadCount, numSpawns / 2 );

            for (int i = 0; i < numSpawns; ++i)
            {
                MapTile tile = null;

                bool placed = false;
                int tries = 0;
                ShipGraphNode node = i < deadLootLimit ? nodes[i] : nodes[UnityEngine.Random.Range(0, nodes.Count)];
                while (!placed && tries++ < 100)
                {
                    var spawnTile = node.piece.Tiles[UnityEngine.Random.Range(0, node.piece.Tiles.Length)];
                    tile = _map.GetTile(spawnTile.Position);

                    // Check if this tile already has loot or enemy spawn on it
                    if (tile.GetContentData<LootSpawnData>() == null && tile.GetContentData<EncounterTileData>() == null)
                    {
                        placed = true;
                    }
                }

                // Position not found, give up :(
                if (!placed)
                {
                    Debug.Log("Infinite loop in loot placement???");
                    return;
                }

                ShipContentGenerator.CreateLootSpawn(tile, null);
            }
        }


        int NodeSort(ShipGraphNode n1, ShipGraphNode n2)
        {
            int o = n1.edges.Count.CompareTo(n2.edges.Count);
            if (o != 0)
            {
                return o;
            }

            var d1 = n1.center - _landingNodeCenter;
            var d2 = n2.center - _landingNodeCenter;

            return d1.magnitude.CompareTo(d2.magnitude);
        }
    }
}
