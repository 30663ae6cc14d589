/*
 * Holds the adjacency graph of placed ship pieces: one node per piece object, and edges that list
 * the map cells where two pieces touch. The first node added to an empty graph becomes StartNode;
 * Clear empties the nodes but leaves StartNode and EndNode until the next AddNode. ShortestPath
 * searches these edges for a route.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
	public class ShipGraphNode
	{
		public ShipPiece piece;
		public Vector2 center;
		public List<ShipGraphEdge> edges;
	}

	public class ShipGraphEdge
	{
		public ShipGraphNode node;
		public ShipPiece neighbor;
		public List<Vector2i> connectors;
	}

	public class ShipGraph
	{
		private Dictionary<ShipPiece, ShipGraphNode> _nodes;

		public ShipGraphNode[] Nodes {
			get { return _nodes.Values.ToArray(); }
		}

		public ShipGraphNode StartNode { get; set; }
		public ShipGraphNode EndNode { get; set; }

		public ShipGraph() {
			_nodes = new Dictionary<ShipPiece, ShipGraphNode>();
		}

		public void Clear() {
			_nodes.Clear();
		}

		public ShipGraphNode AddNode(ShipPiece piece) {
			var node = new ShipGraphNode();
			node.piece = piece;
			
			// Calculate center
			node.center = Vector2.zero;
			foreach (var tile in piece.Tiles) {
				node.center += tile.Position.ToVector2();
			}
			// Mean tile position moved by half a tile to the cell middle: tiles (0,0) and (2,0)
			// give (1.5, 0.5).
			node.center /= piece.Tiles.Length;
			node.center += new Vector2(0.5f, 0.5f);

			node.edges = new List<ShipGraphEdge>();

			if (_nodes.Count == 0)
				StartNode = node;

			_nodes.Add(piece, node);

			return node;
		}

		public ShipGraphNode GetNode(ShipPiece piece) {
			return _nodes[piece];
		}
	
		public void AddEdge(ShipPiece piece, ShipPiece neighbor, Vector2i tile) {
			MakeEdge(piece, neighbor, tile);
			// Stored in both directions, so either node's list reaches the other.
			MakeEdge(neighbor, piece, tile);
		}

		ShipGraphEdge MakeEdge(ShipPiece p1, ShipPiece p2, Vector2i tile) {
			var edge = _nodes[p1].edges.Find(e => e.neighbor == p2);
			if (edge != null) {
				if (!edge.connectors.Contains(tile))
					edge.connectors.Add(tile);
			}
			else {
				edge = new ShipGraphEdge();
				edge.node = _nodes[p2];
				edge.neighbor = p2;
				edge.connectors = new List<Vector2i>();
				edge.connectors.Add(tile);
				_nodes[p1].edges.Add(edge);
			}
			return edge;
		}

		/// <summary>
		/// Unlike the per-cell overload, this adds one directed edge without merging and keeps the
		/// caller's list itself.
		/// </summary>
		public void AddEdge(ShipPiece piece, ShipPiece neighbor, List<Vector2i> connectors) {
			var edges = _nodes[piece].edges;
			edges.Add(new ShipGraphEdge {
				node = _nodes[neighbor],
				neighbor = neighbor,
				connectors = connectors
			});
		}
	
		/// <summary>
		/// Depth-first search over every simple path, returning one with the fewest nodes, both
		/// ends included, or null when n2 cannot be reached. Each branch gets its own path copy;
		/// the cost grows with the number of simple paths.
		/// </summary>
		public List<ShipGraphNode> ShortestPath(ShipGraphNode n1, ShipGraphNode n2, List<ShipGraphNode> path = null) {
			if (path == null)
				path = new List<ShipGraphNode>();
			path.Add(n1);

			if (n1 == n2) return path;

			List<ShipGraphNode> shortest = null;

			foreach (var ed in n1.edges) {
				if (!path.Contains(ed.node)) {
					// Start a new path for each edge
					var newPath = new List<ShipGraphNode>(path);

					var newShortest = ShortestPath(ed.node, n2, newPath);
					if (newShortest != null) {
						if (shortest == null || newShortest.Count < shortest.Count)
							shortest = newShortest;
					}
				}
			}
			return shortest;
		}
	}
}
