/*
 * Builds a ship map by filling a grid of square slots with randomly picked, flipped and rotated
 * tile pieces and linking touching pieces into a ShipGraph. An attempt is accepted when more than
 * a third of the slots hold pieces, the graph is connected and a landing tile can reach the end
 * piece; then enemies, loot and quest content are placed. Generate resets shared state and either
 * drains the PlacePieces iterator for up to 20 attempts or leaves it for StepGenerator to advance
 * one piece per call. RestartGenerator clears _map, _graph and _placedPieces between attempts, and
 * UpdateGraph depends on earlier pieces already being in _placedPieces and on the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Derelicts
{
    public class GridShipGenerator : MonoBehaviour
    {
        public ShipParametersTemplate shipTemplate;
        /// <summary>
        /// Supplies PieceSize, GridPositions, percentages and spawn densities; it must be assigned
        /// before Generate, since every placement step reads it.
        /// </summary>
        public ShipParameters shipParameters;
        public bool editMode;

        public Vector2i[] Tiles { get; private set; }
        public Map Map { get { return _map; } }
        public ShipGraph Graph { get { return _graph; } }
        public SavedShipInfo ShipInfo { get; set; }

        private Map _map;
        private ShipPiece[] _pieces;
        /// <summary>
        /// Keyed by grid square coordinate, not tile position, so UpdateGraph can find a
        /// neighbouring piece from a tile outside the current square.
        /// </summary>
        private Dictionary<Vector2i, ShipPiece> _placedPieces;
        /// <summary>
        /// Attempts remaining: ResetGenerator sets it to 20 and each finished PlacePieces run
        /// lowers it by one.
        /// </summary>
        private int _iterationsLeft;
        private bool _mapReady;
        /// <summary>
        /// The current PlacePieces iterator; each MoveNext places at most one grid square.
        /// </summary>
        private IEnumerator _generator;
        private ShipGraph _graph;


        /// <summary>
        /// Initializes the generator. Does not need to be called when actual ship generation is used.
        /// </summary>
        public void Initialize()
        {
            if(!Database.HasInstance())
            {
                DatabaseManager.Load();
            }
            CSVReader.LoadTables(false);

            if(shipTemplate == null)
            {
                shipTemplate = ScriptableObject.CreateInstance<ShipParametersTemplate>();
            }
        }

        /// <summary>
        /// Generates a random ship.
        /// </summary>
        /// <param name="pieceSet">Prefix for the ship piece set</param>
        /// <param name="step">Generates the ship step by step instead of all at once</param>
        public bool Generate(string pieceSet = "", bool step = false)
        {
            // An unknown prefix yields an empty piece array, which ends generation here before any
            // map work.
            ResetGenerator(pieceSet);

            if(_pieces == null || _pieces.Length == 0)
            {
                Debug.LogError("Invalid piece prefix");
                return false;
            }

            // Step mode only prepares the first attempt; the caller then advances it through
            // StepGenerator.
            if(step)
            {
                RestartGenerator();
                _generator = PlacePieces();
            }
            else
            {
                // Each pass is one complete attempt; for example, if the first three fail,
                // _iterationsLeft drops from 20 to 17 before the fourth begins.
                while (!_mapReady && _iterationsLeft > 0)
                {
                    RestartGenerator();
                    _generator = PlacePieces();
                    // Draining the iterator runs every slot and then the acceptance checks.
                    while(_generator.MoveNext()){}
                    _iterationsLeft--;
                }

                if(!_mapReady && _iterationsLeft <= 0)
                {
                    Debug.Log( "Ship generation failed" );
                    return false;
                }
            }

            return true;
        }

        private void ResetGenerator( string pieceSet )
        {
            _graph = new ShipGraph();
            _placedPieces = new Dictionary<Vector2i, ShipPiece>();
            _pieces = GetPieceSet(pieceSet);
                
            // The map object is reused across Generate calls and only cleared between attempts.
            if(_map == null)
            {
                _map = new Map();
            }

            _iterationsLeft = 20;
            _mapReady = false;
        }

        private void RestartGenerator()
        {
            _map.ClearMap();
            _graph.Clear();
            _placedPieces.Clear();
        }

        /// <summary>
        /// Needs Generate with step set to true first, otherwise _generator is null. It returns
        /// true once the map is ready and also once attempts run out without a ready map, so
        /// _mapReady shows which of the two happened.
        /// </summary>
        public bool StepGenerator()
        {
            if (!_generator.MoveNext())
            {
                _iterationsLeft--;
                if (!_mapReady && _iterationsLeft > 0)
                {
                    RestartGenerator();
                    _generator = PlacePieces();
                }
                else
                {
                    return true;
                }

            }
            return _mapReady;
        }

        /// <summary>
        /// Forces both loop conditions to end; _mapReady becomes true whether or not the map was
        /// finished.
        /// </summary>
        public void StopGenerator()
        {
            _iterationsLeft = 0;
            _mapReady = true;
        }

        /// <summary>
        /// Floor division keeps tiles left of or above the grid in negative squares; with PieceSize
        /// 5, tile (-1, 7) maps to square (-1, 1).
        /// </summary>
        private Vector2i GetSquarePosition(Vector2i tilePosition)
        {
            return new Vector2i(
                Mathf.FloorToInt(tilePosition.x / (float)shipParameters.PieceSize),
                Mathf.FloorToInt(tilePosition.y / (float)shipParameters.PieceSize) );
        }

        /// <summary>
        /// An empty name returns every piece; a prefix of "Hull" keeps names starting with "Hull/"
        /// but not "HullX/".
        /// </summary>
        private ShipPiece[] GetPieceSet(string pieceSet)
        {
            var pieces = Database.Instance.GetEntries<ShipPiece>();
            if(!string.IsNullOrEmpty(pieceSet))
            {
                string prefix = pieceSet + "/";
                pieces = pieces.Where( p => p.Name.StartsWith(prefix) ).ToArray();
            }
            return pieces;
        }

        private IEnumerator PlacePieces()
        {
            foreach (var square in shipParameters.GridPositions)
            {
                // Range(0, 100) gives 0 to 99, so a percentage of 30 leaves roughly 30% of slots
                // empty and out of _placedPieces.
                if (UnityEngine.Random.Range(0, 100) < shipParameters.EmptySquarePercentage )
                {
                    continue;
                }

                ShipPiece originalPiece = null;

                // Each matching override is rolled separately, and a later success replaces an
                // earlier choice.
                foreach ( var g in shipParameters.GridOverrides )
                {
                    if ( g.position == square && UnityEngine.Random.Range( 0, 100 ) < shipParameters.GridOverridePercentage )
                    {
                        var pieceSet = GetPieceSet( g.pieceSet );
                        originalPiece = pieceSet[ UnityEngine.Random.Range( 0, pieceSet.Length ) ];
                    }
                }

                if ( originalPiece == null )
                {
                    originalPiece = _pieces[ UnityEngine.Random.Range( 0, _pieces.Length ) ];
                }

                // Works on a fresh piece and a PieceSize by PieceSize grid indexed by each tile's
                // local position, which must lie in 0 to PieceSize-1.
                ShipPiece piece = new ShipPiece();
                piece.Name = originalPiece.Name;
                piece.Tiles = originalPiece.Tiles.ToArray();
                ShipPiece.Tile[,] tmpPiece = new ShipPiece.Tile[ shipParameters.PieceSize, shipParameters.PieceSize ];
                foreach ( var tile in piece.Tiles )
                {
                    tmpPiece[ tile.Position.x, tile.Position.y ] = tile.Clone();
                }

                // Create variety from basic pieces
                FlipPiece( ref tmpPiece, UnityEngine.Random.value < 0.5f, UnityEngine.Random.value < 0.5f );
                // Zero to three quarter turns on top of the optional mirrors give the rotated and
                // mirrored variants of one design.
                RotatePiece( ref tmpPiece, UnityEngine.Random.Range( 0, 4 ) );

                // Converts the slot to a tile origin; square (2, 1) with PieceSize 5 starts at
                // tile (10, 5).
                Vector2i basePos = new Vector2i( square.x * shipParameters.PieceSize, square.y * shipParameters.PieceSize );
                for(int i=0;i<shipParameters.PieceSize; ++i )
                {
                    for (int j = 0; j < shipParameters.PieceSize; ++j)
                    {
                        if ( tmpPiece[ i, j ] != null )
                        {
                            // Positions are rewritten after the transforms so each tile matches
                            // the cell it ended up in, shifted to map coordinates.
                            tmpPiece[ i, j ].Position = new Vector2i(i + basePos.x, j + basePos.y);
                        }
                    }
                }

                List<ShipPiece.Tile> newTiles = new List<ShipPiece.Tile>();

                // Draw piece to map
                foreach (var tile in tmpPiece)
                {
                    if (tile == null)
                        continue;

                    var mapTile = new MapTile();
                    mapTile.Tags = tile.Tags;
                    // Default tags are copied into a new array so each tile holds its own array.
                    if(mapTile.Tags == null || mapTile.Tags.Length == 0)
                    {
                        // If the piece doesn't specify the tags, assign default tags
                        if (shipParameters.DefaultTags != null)
                        {
                            mapTile.Tags = new string[ shipParameters.DefaultTags.Length ];
                            Array.Copy( shipParameters.DefaultTags, mapTile.Tags, shipParameters.DefaultTags.Length );
                        }
                    }
                    mapTile.ConnectedPieces.Add(piece);
                    _map.SetTile(tile.Position, mapTile);
                    newTiles.Add(tile);
                }

                // Reset piece tiles
                piece.Tiles = newTiles.ToArray();

                // Dictionary.Add throws on a repeated key, so GridPositions must not list a square
                // twice.
                _placedPieces.Add( square, piece );
                // Must follow drawing and registration, because edge detection reads this piece's
                // own map tiles and looks up neighbours in _placedPieces.
                UpdateGraph( basePos, piece );

                yield return true;
            }

            // With 12 positions at least 5 pieces are needed; when none are placed the count test
            // fails first, so Nodes[0] is never read on an empty graph.
            if ( _placedPieces.Count > shipParameters.GridPositions.Length / 3 && CheckConnectivity( _graph.Nodes[ 0 ], new HashSet<ShipGraphNode>() ) )
            {
                _mapReady = FindStartEndNodes();
            }

            if (_mapReady)
            {
                // Generate mandatory stuff
                // Enemies
                int numEnemies = Mathf.RoundToInt(_graph.Nodes.Length * shipParameters.EnemySpawnDensity);
                EnemySpawnGenerator enemyGen = new EnemySpawnGenerator( _map, _graph );
                enemyGen.PlaceSpawns(shipParameters.ShipLevel, numEnemies, null);

                // Loot
                int numLoot = Mathf.RoundToInt(_graph.Nodes.Length * shipParameters.LootSpawnDensity);
                int lootBonus = 0;
                if(GameManager.HasInstance)
                {
                    // Sums each character's scavenging bonus and truncates it to an int; without a
                    // GameManager the bonus stays 0.
                    lootBonus = (int)GameManager.State.Characters.Sum(c => Skills.ScavengingLootBonus(c.Stats.GetValue(StatType.Scavenging)));
                }
                LootSpawnGenerator lootGen = new LootSpawnGenerator(_map, _graph);
                lootGen.PlaceLoot(numLoot, lootBonus);

                // Quest specific content
                QuestContentGenerator questGen = GetComponent<QuestContentGenerator>();
                questGen.PlaceQuests(_map, _graph, ShipInfo, shipParameters);
            }
        }

        /// <summary>
        /// Recursive depth-first walk sharing one visited set; only the outermost return value is
        /// used, and it is true when the walk reaches every node.
        /// </summary>
        private bool CheckConnectivity( ShipGraphNode startNode, HashSet<ShipGraphNode> visited )
        {
            visited.Add( startNode );
            foreach(var edge in startNode.edges)
            {
                if (!visited.Contains(edge.node))
                {
                    CheckConnectivity( edge.node, visited );
                }
            }

            return visited.Count == _graph.Nodes.Length;
        }

        private bool FindStartEndNodes()
        {
            // Find the node with fewest doors and pick one of them as end.
            ShipGraphNode[] endCandidates = _graph.Nodes.GroupBy(n => n.edges.Count * 1000 + n.edges.Sum(e => e.connectors.Count)).OrderBy(g => g.Key).First().ToArray();
            _graph.EndNode = endCandidates[ UnityEngine.Random.Range( 0, endCandidates.Length ) ];

            // Calculate hop count from each node to end and get a node furthest away (prefer corners).
            ShipGraphNode[] startCandidates = _graph.Nodes.GroupBy( n => _graph.ShortestPath(n, _graph.EndNode, null).Count - n.edges.Count ).OrderByDescending( g => g.Key ).First().ToArray();
            ShipGraphNode start = startCandidates[ UnityEngine.Random.Range( 0, startCandidates.Length ) ];
            _graph.StartNode = start;
            // Pick a random tile of the start node
            var startTiles = start.piece.Tiles;
            var startTile = startTiles[ UnityEngine.Random.Range( 0, startTiles.Length ) ];

            // Make sure it is a usable spawn point
            MapTile landingSpot = _map.GetTile( startTile.Position );
            // Existing tags are dropped so the landing tag is the only one left on this tile.
            landingSpot.Tags = null;
            landingSpot.AddTag( "landing" );

            TileMapPathfinder pathfinder = new TileMapPathfinder( _map );
            List<MapTile> path = new List<MapTile>();
            bool p = false;
            // One end-piece tile reaching the landing is enough; if none can, the attempt fails
            // and _mapReady stays false.
            foreach(var tile in _graph.EndNode.piece.Tiles)
            {
                var mapTile = _map.GetTile(tile.Position);
                if(pathfinder.FindPath(mapTile, landingSpot, path, PathFinderOptions.NoRestrictions))
                {
                    p = true;
                    break;
                }
            }
            if(!p)
            {
                return false;
            }
            ShipContentGenerator.CreateLanding( landingSpot );
            return true;
        }

        private Vector2i[] GetTilePositions(ShipGraphNode node)
        {
            // Subtracts half a piece from the node centre; centre (12.5, 7.5) with PieceSize 5
            // gives origin (10, 5).
            Vector2i basePos = new Vector2i( 
                (int)(node.center.x - shipParameters.PieceSize/2f),
                (int)(node.center.y - shipParameters.PieceSize/2f) );

            return node.piece.Tiles.Select( t => basePos + t.Position ).ToArray();
        }

        private void FlipPiece( ref ShipPiece.Tile[,] piece, bool horizontal, bool vertical )
        {
            ShipPiece.Tile[,] tmpPiece = new ShipPiece.Tile[ shipParameters.PieceSize, shipParameters.PieceSize ];
            for(int i = 0;i < shipParameters.PieceSize; ++i )
            {
                for(int j = 0;j < shipParameters.PieceSize; ++j )
                {
                    // Mirrors indices; with PieceSize 5 a horizontal flip moves column 0 to column
                    // 4.
                    int x = horizontal ? shipParameters.PieceSize - i - 1: i;
                    int y = vertical ? shipParameters.PieceSize - j - 1 : j;
                    tmpPiece[ x, y ] = piece[ i, j ];
                }
            }

            // Array.Copy writes the result back into the caller's grid in place, element by
            // element in row-major order.
            Array.Copy( tmpPiece, piece, shipParameters.PieceSize * shipParameters.PieceSize );
        }

        private void RotatePiece( ref ShipPiece.Tile[,] piece, int rotation )
        {
            ShipPiece.Tile[,] tmpPiece = new ShipPiece.Tile[ shipParameters.PieceSize, shipParameters.PieceSize ];
            for(int r=0; r<rotation; ++r )
            {
                for (int i = 0; i < shipParameters.PieceSize; ++i)
                {
                    for (int j = 0; j < shipParameters.PieceSize; ++j)
                    {
                        // One clockwise quarter turn per pass; with PieceSize 3 the cell old[2, 0]
                        // moves to new[0, 0], and tmpPiece is fully overwritten on each pass.
                        tmpPiece[i, j] = piece[shipParameters.PieceSize - j - 1, i];
                    }
                }

                Array.Copy(tmpPiece, piece, shipParameters.PieceSize * shipParameters.PieceSize);
            }
        }

        private void UpdateGraph( Vector2i basePos, ShipPiece piece )
        {
            var node = _graph.AddNode(piece);
            // The centre is the middle of the square; origin (10, 5) with PieceSize 5 gives (12.5,
            // 7.5).
            node.center = basePos.ToVector2() + new Vector2(shipParameters.PieceSize / 2f, shipParameters.PieceSize / 2f);
            // Go through tiles around the piece. If the other tile
            // has a piece assigned, add an edge.
            for(int i = 0; i < shipParameters.PieceSize; ++i)
            {
                // Vertical faces
                var northPos = new Vector2i(basePos.x + i, basePos.y - 1);
                // A piece only finds neighbours placed before it, because later squares are still
                // empty on the map, so each touching pair is linked when its second piece arrives.
                if (_map.GetTile(basePos.x + i, basePos.y) != null && _map.GetTile(northPos) != null)
                {
                    // Any filled tile outside this square belongs to an earlier piece, since the
                    // map was cleared and only placed pieces were drawn.
                    ShipPiece otherPiece = _placedPieces[GetSquarePosition(northPos)];
                    _graph.AddEdge( piece, otherPiece, northPos );
                }

                var southPos = new Vector2i(basePos.x + i, basePos.y + shipParameters.PieceSize);
                if (_map.GetTile(basePos.x + i, basePos.y + shipParameters.PieceSize - 1) != null && _map.GetTile(southPos) != null)
                {
                    ShipPiece otherPiece = _placedPieces[GetSquarePosition(southPos)];
                    _graph.AddEdge( piece, otherPiece, southPos );
                }
            }
            for(int j = 0; j < shipParameters.PieceSize; ++j)
            {
                // Horizontal faces
                var westPos = new Vector2i(basePos.x - 1, basePos.y + j);
                if (_map.GetTile(basePos.x, basePos.y + j) != null && _map.GetTile(westPos) != null)
                {
                    ShipPiece otherPiece = _placedPieces[GetSquarePosition(westPos)];
                    _graph.AddEdge( piece, otherPiece, westPos );
                }

                var eastPos = new Vector2i(basePos.x + shipParameters.PieceSize, basePos.y + j);
                if (_map.GetTile(basePos.x + shipParameters.PieceSize - 1, basePos.y + j) != null && _map.GetTile(eastPos) != null)
                {
                    ShipPiece otherPiece = _placedPieces[GetSquarePosition(eastPos)];
                    _graph.AddEdge( piece, otherPiece, eastPos );
                }
            }
        }
    }
}
