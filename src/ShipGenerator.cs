/*
 * Builds a random ship layout inside a hull outline and then fills it with content. Generate
 * resets state, then runs the PlacePieces iterator up to 20 times until one attempt covers enough
 * of the hull. Each attempt drops a landing piece near the left edge and keeps gluing random
 * rotated pieces onto open connectors through GluePiece, which writes tiles into the shared Map
 * and nodes and edges into the shared ShipGraph. After a good layout it picks a landing spot and
 * the rightmost node as the end, then runs the quest, enemy and loot generators. Passing step =
 * true only prepares the iterator, so StepGenerator can advance it one placement at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
	public class ShipGenerator : MonoBehaviour
	{
		/// <summary>
		/// Filled with a blank instance by Initialize when unset.
		/// </summary>
		public ShipParametersTemplate shipTemplate;

		/// <summary>
		/// Must be assigned before Generate, because ResetGenerator reads its outline settings and
		/// the placement code reads the fill, overlap and adjacency limits from it.
		/// </summary>
		public ShipParameters shipParameters;

		public bool editMode = false;

		ShipOutline _outline;

		public ShipOutline Outline {
			get { return _outline; }
		}

		public Vector2i[] Tiles { get; private set; }

		Map _map;

		public Map Map {
			get { return _map; }
		}

		ShipPiece[] _pieces, _startPieces;

		List<Vector2i> _placedTiles;
	
		/// <summary>
		/// An open attachment point: a map cell of a placed piece, with the flag set of directions
		/// along which a new piece may be glued beside it.
		/// </summary>
		class Connector
		{
			public Vector2i position;
			public ShipPiece.Direction directions;
		}

		/// <summary>
		/// Grows with each glued piece's connectors and is not pruned here, so a connector stays a
		/// candidate after a piece has been attached to it.
		/// </summary>
		List<Connector> _availableConnectors;

		ShipGraph _graph;

		public ShipGraph Graph {
			get { return _graph; }
		}

		/// <summary>
		/// Remaining layout attempts; ResetGenerator sets it to 20, and it drops by one each time a
		/// PlacePieces run finishes.
		/// </summary>
		int _iterationsLeft;

		/// <summary>
		/// Set only when a PlacePieces run ends at or above the minimum fill, or forced by
		/// StopGenerator.
		/// </summary>
		bool _mapReady;

		/// <summary>
		/// The running attempt; StepGenerator needs Generate(step: true) to have set it first.
		/// </summary>
		IEnumerator _generator;

		/// <summary>
		/// ResetGenerator reads Database.Instance, so the database has to be loaded first, which
		/// this does when no instance exists.
		/// </summary>
		public void Initialize() {
			if (!Database.HasInstance())
				DatabaseManager.Load();
			
			if (shipTemplate == null)
				shipTemplate = ScriptableObject.CreateInstance<ShipParametersTemplate>();
		}

		public bool Generate(string pieceSet = "", bool step = false)
		{
			ResetGenerator(pieceSet);

			// Check pieces
			if (_pieces == null || _pieces.Length == 0) {
				// Empty when the database holds no pieces or when no name starts with pieceSet
				// followed by "/".
				Debug.LogError("Invalid piece prefix");
				return false;
			}

			if (step) {
				_map.ClearMap();
				_graph.Clear();
				// In step mode the attempt loop lives in StepGenerator, and the landing, quest,
				// enemy and loot steps below are not run.
				_generator = PlacePieces();
				return true;
			}

			// Generate
			while (!_mapReady && _iterationsLeft > 0) {
				// Each attempt starts from an empty map and graph, because GluePiece counts
				// overlaps and neighbors against whatever tiles are already there.
				_map.ClearMap();
				_graph.Clear();
				// Draining the iterator runs a whole attempt at once; only the final fill check
				// inside PlacePieces sets _mapReady.
				_generator = PlacePieces();
				while (_generator.MoveNext());
				--_iterationsLeft;
			}

			// Generation failed
			if (!_mapReady && _iterationsLeft <= 0) {
				Debug.Log("Ship generation failed");
				return false;
			}

			// Landing tags come from the start piece that PlacePieces glues first; cells that
			// later pieces overlap keep their original tags, so these survive.
			MapTile[] landingTiles = _map.Tiles.Where(t => t.HasTag("landing")).ToArray();
			MapTile landingTile = landingTiles[UnityEngine.Random.Range(0, landingTiles.Length)];
            ShipContentGenerator.CreateLanding(landingTile);

			// Assign start and end nodes
			ShipGraphNode startNode = _graph.StartNode, endNode = startNode;
            // Keeps the node whose center has the largest x, starting from the start node: with
            // the start at x 2.5 and nodes at 7.5 and 10.5, the 10.5 node becomes the end.
            foreach (ShipGraphNode node in _graph.Nodes)
                if (node.center.x - startNode.center.x > endNode.center.x - startNode.center.x)
                    endNode = node;
			_graph.EndNode = endNode;

			// Generate quest content
			if (shipParameters.QuestRecipePaths != null) {
				// Each recipe runs in list order against the same map, graph and parameters.
				var contentGenerator = GetComponent<QuestContentGenerator>();

				foreach (var recipePath in shipParameters.QuestRecipePaths)
				{
					var questRecipe = AssetPath.Load<TextAsset>(recipePath);
                	contentGenerator.GenerateContent(_map, _graph, shipParameters, questRecipe);
				}
			}

			// Generate enemies
			int numEnemies = Mathf.RoundToInt(_graph.Nodes.Length * shipParameters.EnemySpawnDensity);
			// Counts scale with node count, and Mathf.RoundToInt rounds halves to even: 10 nodes
			// at density 0.25 give 2 spawns, 12 nodes give 3.
			EnemySpawnGenerator enemySpawner = new EnemySpawnGenerator(_map, _graph);
			enemySpawner.PlaceSpawns(shipParameters.ShipLevel, numEnemies, null);

			// Generate loot
			int numLootSpawns = Mathf.RoundToInt(_graph.Nodes.Length * shipParameters.LootSpawnDensity);
			// Summed scavenging bonus of all party characters, truncated to int; it stays 0 when
			// no GameManager exists.
			int lootModifier = 0;
			if (GameManager.HasInstance)
				lootModifier = (int)GameManager.State.Characters.Sum(
					c => Skills.ScavengingLootBonus(c.Stats.GetValue(StatType.Scavenging)));
			LootSpawnGenerator lootSpawner = new LootSpawnGenerator(_map, _graph);
			lootSpawner.PlaceLoot(numLootSpawns, lootModifier);

			return true;
		}

		void ResetGenerator(string pieceSet)
		{
			// A fresh graph for each Generate call, while the map object is kept and cleared
			// before each attempt.
			_graph = new ShipGraph();

			_pieces = Database.Instance.GetEntries<ShipPiece>();
			if (!string.IsNullOrEmpty(pieceSet)) {
				// The trailing slash keeps only names in that set's folder: pieceSet "Hull" keeps
				// "Hull/..." but not "HullB/...".
				string prefix = pieceSet + "/";
				_pieces = _pieces.Where(p => p.Name.StartsWith(prefix)).ToArray();
			}

			// Start pieces are found by tile tag, while PlacePieces drops landing pieces from
			// later picks by the name substring "Landing".
			_startPieces = _pieces.Where(p => p.Tiles.Any(tile => tile.HasTag("landing"))).ToArray();

			// Generate hull outline
			_outline = new ShipOutline();
			// The outline is rebuilt on every call, so each Generate gets a new hull shape that
			// all its attempts share.
			_outline.Generate(shipParameters.OutlineParameters);

			if (_map == null) _map = new Map();
			_iterationsLeft = 20;
			_mapReady = false;
		}

		/// <summary>
		/// Advances the current attempt by one placement. It returns true once stepping is over:
		/// the attempt that just ended reached the fill target, the attempt budget is used up, or
		/// StopGenerator set _mapReady. While an attempt is still running it returns false
		/// otherwise. Success and exhaustion both return true.
		/// </summary>
		public bool StepGenerator() {
			bool finished = !_generator.MoveNext();

			if (finished) {
				--_iterationsLeft;

				if (!_mapReady && _iterationsLeft > 0) {
					_map.ClearMap();
					_graph.Clear();
					_generator = PlacePieces();
				}
				else return true;
			}

			return _mapReady;
		}

		/// <summary>
		/// Makes the next StepGenerator call return true and ends the attempt loop; it does not
		/// check the fill, so the map stays as far as it got.
		/// </summary>
		public void StopGenerator() {
			_iterationsLeft = 0;
			_mapReady = true;
		}

		IEnumerator PlacePieces()
		{
			// The fill target is a share of hull tiles: with 400 hull tiles and
			// MinimumFillPercentage 60, placing goes on until 240 tiles are on the map.
			int numFree = _outline.HullTiles.Count;

			_placedTiles = new List<Vector2i>();
			_availableConnectors = new List<Connector>();

			// Filter out landing pieces
			ShipPiece[] availablePieces = _pieces.Where(p => !p.Name.Contains("Landing")).ToArray();

			// Randomly place landing piece
			PlaceLandingPiece();

			// Add pieces until minimum fill percentage is met
			bool placementOk = true;
			// Runs until the fill target is met, a whole set of rounds fails, or no connector is
			// open, for example when the landing piece could not be placed.
			while (placementOk && (100f * _placedTiles.Count / numFree) < shipParameters.MinimumFillPercentage) {
				if (_availableConnectors.Count == 0) break;

				// Up to 20 rounds. Each round shuffles a copy of the open connectors and tries
				// each once with a random direction, piece and rotation, stopping at the first
				// successful glue.
				int maxPieceIterations = 20;
				placementOk = false;

				// Keep placing pieces until a placement is successful or we hit iteration limit
				while (!placementOk && maxPieceIterations > 0) {
					// Get connectors in random order
					var connectors = new List<Connector>(_availableConnectors);
					// A copy is shuffled so the shared list keeps its order and can grow inside
					// GluePiece while this round walks it.
					ShuffleConnectors(connectors);

					// Try each connector
					int i = 0;
					while (!placementOk && i < connectors.Count) {
						Connector mapConnector = connectors[i];

						var connectorDirections = ((ShipPiece.Direction[])Enum.GetValues(typeof(ShipPiece.Direction)))
							.Where(d => (mapConnector.directions & d) != 0).ToArray();
						// One of the connector's set direction flags is picked at random to glue
						// along.
						ShipPiece.Direction gluedDirection = connectorDirections[UnityEngine.Random.Range(0, connectorDirections.Length)];

						ShipPiece p = availablePieces[UnityEngine.Random.Range(0, availablePieces.Length)];

						// Choose random orientation (right-angle rotations only)
						int rotation = UnityEngine.Random.Range(0, 4);

						// Find matching connector in p
						ShipPiece.Direction matchDir = ShipPiece.Tile.GetMatchingDirection(ShipPiece.Tile.GetRotatedDirection(gluedDirection, 3 - rotation));

						// Skip to next connector if none match
						ShipPiece.Tile[] matchingConnectors = p.GetConnectors(matchDir);
						// A piece with no connector facing the needed way uses up this connector's
						// try; the round moves on instead of picking another piece.
						if (matchingConnectors.Length == 0) { ++i; continue; }

						ShipPiece.Tile pConnector = matchingConnectors[UnityEngine.Random.Range(0, matchingConnectors.Length)];

						// Rotate piece accordingly
						var rotatedP = GetRotatedPiece(p, pConnector.Position, rotation);

						// Test piece overlaps along direction
						placementOk = GluePiece(rotatedP, mapConnector, gluedDirection);
						++i;
					}

					--maxPieceIterations;
				}

				// One step per outer pass, that is per placed piece or per failed set of rounds;
				// Generate and StepGenerator only call MoveNext and do not read the value.
				yield return placementOk;
			}

			// Checked once after placing stops, so a run counts as ready only by its final fill.
			if ((100f * _placedTiles.Count / numFree) >= shipParameters.MinimumFillPercentage) {
				_mapReady = true;
			}
		}

		// Randomly place landing pad piece off to the left side
		ShipPiece PlaceLandingPiece()
		{
			// Hull tiles with x below TopLeft.x + leftMargin are candidates; the margin grows by
			// one after each round of 10 tries, widening the band from 3 columns.
			int leftMargin = 3;

			var tries = 10;
			// The post-decrement test runs the loop 11 times (tries 10 down to 0), so up to 110
			// placements are tried before null is returned.
			while (tries-- >= 0) {
				Vector2i[] borderTiles = _outline.HullTiles.Where(t => t.x < _outline.TopLeft.x + leftMargin).ToArray();

				for (int i = 0; i < 10; i++) {
					Vector2i mapConnector = borderTiles[UnityEngine.Random.Range(0, borderTiles.Length)];

					ShipPiece p = _startPieces[UnityEngine.Random.Range(0, _startPieces.Length)];

					// Make copy of piece so we don't modify the prefab
					ShipPiece pCopy = new ShipPiece();
					// GluePiece moves each tile's Position in place, so it is given tile copies;
					// the copy carries no Name.
					List<ShipPiece.Tile> copyTiles = new List<ShipPiece.Tile>();
					foreach (ShipPiece.Tile t in p.Tiles) {
						var copyTile = new ShipPiece.Tile {
							Position = t.Position,
							Connector = t.Connector,
							Connectors = t.Connectors,
							Tags = t.Tags
						};
						copyTiles.Add(copyTile);
					}
					pCopy.Tiles = copyTiles.ToArray();

					Connector connector = new Connector {
						position = mapConnector,
						directions = 0
					};
					// Direction 0 matches none of GluePiece's direction tests, so the piece's
					// origin sits on the chosen hull tile itself. As the first piece glued after
					// the graph is cleared, it becomes StartNode.
					bool placementCheck = GluePiece(pCopy, connector, 0);
					if (placementCheck) {
						// The database piece is returned, while the map and graph hold pCopy.
						return p;
					}
				}

				++leftMargin;
			}

			return null;
		}

		void ShuffleConnectors(List<Connector> connectors)
		{
			int n = connectors.Count;

			// Shuffle connectors
			while (n > 1) {
				--n;
				// Fisher–Yates: the int Range excludes its max, so k lies in 0..n and each slot
				// from the end swaps with a random slot at or before it.
				int k = UnityEngine.Random.Range(0, n + 1);
				Connector value = connectors[k];
				connectors[k] = connectors[n];
				connectors[n] = value;
			}
		}

		// Returns a copy of the piece with tiles translated and rotated
		ShipPiece GetRotatedPiece(ShipPiece piece, Vector2i origin, int rotation)
		{
			// Create a copy of the piece with tiles relative to origin
			List<ShipPiece.Tile> rotatedTiles = new List<ShipPiece.Tile>();
			foreach (ShipPiece.Tile tile in piece.Tiles) {
				var rotatedTile = new ShipPiece.Tile {
					Position = tile.Position - origin,
					Connector = tile.Connector,
					Connectors = tile.Connectors,
					Tags = tile.Tags
				};
				rotatedTile.RotateConnectors(rotation);
				rotatedTiles.Add(rotatedTile);
			}

			// Each pass turns every position a quarter turn, (x, y) to (y, -x): (2, 1) becomes (1,
			// -2), then (-2, -1). RotateConnectors already turned the connector flags by the same
			// count.
			for (int i = 0; i < rotation; i++) {
				for (int j = 0; j < rotatedTiles.Count; j++) {
					var p = rotatedTiles[j].Position;
					rotatedTiles[j].Position = new Vector2i(p.y, -p.x);
				}
			}

			// Only Name and Tiles are carried over. The result is a new object, which keeps graph
			// keys distinct between placements.
			return new ShipPiece {
				Name = piece.Name,
				Tiles = rotatedTiles.ToArray()
			};
		}
	
		/// <summary>
		/// Tries to place piece beside mapConnector along direction and, on success, records it in
		/// the graph, map and connector list. Every rejection returns before the graph or map is
		/// touched, so a failed call changes nothing shared, though the piece's tiles have already
		/// been moved; callers therefore pass copies.
		/// </summary>
		bool GluePiece(ShipPiece piece, Connector mapConnector, ShipPiece.Direction direction)
		{
			List<ShipPiece.Tile> translatedTiles = new List<ShipPiece.Tile>();
			List<Connector> tileConnectors = new List<Connector>();

			int tilesOverlapping = 0, tilesAdjacent = 0;
			Dictionary<ShipPiece, List<Vector2i>> pieceConnections = new Dictionary<ShipPiece, List<Vector2i>>();

			// Move piece to connecting point and add tiles
			Vector2i offset = mapConnector.position;
			// Only the first set flag, checked in the order Right, Down, Left, Up, moves the
			// offset one tile, and Down lowers y. With no flag set, as for the landing piece, the
			// offset is the connector cell itself.
			if ((direction & ShipPiece.Direction.Right) != 0) ++offset.x;
			else if ((direction & ShipPiece.Direction.Down) != 0) --offset.y;
			else if ((direction & ShipPiece.Direction.Left) != 0) --offset.x;
			else if ((direction & ShipPiece.Direction.Up) != 0) ++offset.y;
			foreach (var tile in piece.Tiles) {
				tile.Position += offset;

				// Check for overlapping tiles
				if (!_outline.HullTiles.Contains(tile.Position)) return false;

				// Shared cells are allowed up to MaxOverlapTiles and still link the new piece to
				// every piece already on that cell.
				if (_placedTiles.Contains(tile.Position)) {
					++tilesOverlapping;
					if (tilesOverlapping > shipParameters.MaxOverlapTiles) return false;

					// We still want to save info to connect to neighboring piece
					MapTile mapTile = _map.GetTile(tile.Position);
					foreach (ShipPiece neighborPiece in mapTile.ConnectedPieces) {
						AddNodeConnections(pieceConnections, neighborPiece, tile.Position);
					}
				}
				
				// Check for adjacent tiles
				MapTile[] adjacentTiles = _map.GetNeighbors(tile.Position);
				// Neighbor counts add up over all tiles, so a map tile beside two of the new tiles
				// counts twice. The new piece's own cells are not written yet and do not count.
				tilesAdjacent += adjacentTiles.Length;
				if (tilesAdjacent > shipParameters.MaxAdjacentTiles) return false;

				// Make a node connection for each neighboring piece
				foreach (MapTile neighborTile in adjacentTiles) {
					foreach (ShipPiece neighborPiece in neighborTile.ConnectedPieces) {
						AddNodeConnections(pieceConnections, neighborPiece, tile.Position);
					}
				}

				translatedTiles.Add(tile);

				// The cell at offset is the joining connector and is skipped; other tiles with
				// nonzero flags become new open connectors.
				if ((tile.Position != offset) && tile.Connectors != 0) {
					tileConnectors.Add(new Connector {
						position = tile.Position,
						directions = tile.Connectors
					});
				}
			}

			// Added before the edges, because AddEdge looks up both pieces' nodes.
			_graph.AddNode(piece);

			// Add edges to the new node
			foreach (var neighborPiece in pieceConnections.Keys) {
				foreach (var connectionTile in pieceConnections[neighborPiece]) {
					// Several cells may link the same pair; MakeEdge merges them into one edge per
					// direction and lists each cell once.
					_graph.AddEdge(piece, neighborPiece, connectionTile);
				}
			}

			// Update map
			foreach (var tile in translatedTiles) {
				MapTile mapTile = _map.GetTile(tile.Position);
				
				// Only a new cell takes this piece's tags and counts toward the fill; an
				// overlapped cell keeps its tags and just gains another owning piece.
				if (mapTile == null) {
					mapTile = new MapTile();
					mapTile.Tags = tile.Tags;
					mapTile.ConnectedPieces.Add(piece);
					_map.SetTile(tile.Position, mapTile);
					_placedTiles.Add(tile.Position);
				}
				else {
					mapTile.ConnectedPieces.Add(piece);
				}
			}

			_availableConnectors.AddRange(tileConnectors);

			return true;
		}

		/// <summary>
		/// Groups contact cells by neighboring piece, creating the list on first use.
		/// </summary>
		void AddNodeConnections(Dictionary<ShipPiece, List<Vector2i>> connections, ShipPiece piece, Vector2i position)
		{
			if (connections.ContainsKey(piece))
				connections[piece].Add(position);
			else {
				var connTiles = new List<Vector2i>();
				connTiles.Add(position);
				connections.Add(piece, connTiles);
			}
		}
	}
	
	// Controls the position (in tiles) of various things on the ship
	public class ShipParameters
	{
		public ShipOutlineParameters OutlineParameters { get; set; }
		
		public Vector2i[] GridPositions { get; set; }
		public GridPieceOverride[] GridOverrides { get; set; }
		public float GridOverridePercentage { get; set; }
		public float EmptySquarePercentage { get; set; }
		
		public string PieceSet { get; set; }
		public int PieceSize { get; set; }
		
		public string[] DefaultTags { get; set; }

		/// <summary>
		/// Percent on a 0–100 scale, compared with 100 times placed tiles divided by hull tiles.
		/// </summary>
		public float MinimumFillPercentage { get; set; }
		/// <summary>
		/// Per-glue limits: cells shared with placed pieces, and neighbor tiles summed over the
		/// piece's tiles.
		/// </summary>
		public int MaxOverlapTiles { get; set; }
		public int MaxAdjacentTiles { get; set; }

		public float EnemySpawnDensity { get; set; }
		public float LootSpawnDensity { get; set; }
		public int ShipLevel { get; set; }
		public string LootTable { get; set; }

		public string[] QuestRecipePaths { get; set; }

		public class GridPieceOverride
		{
			public Vector2i position;
			public string pieceSet;
		}
	}
}
