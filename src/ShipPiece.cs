/*
 * A database entry, loaded from XML, that describes a ship piece as tiles with positions, tags and
 * connectors. Direction is a 4-bit flag set ordered clockwise (Right, Down, Left, Up), so a
 * quarter turn is a left rotation within 4 bits, and the opposite side is a shift by two bits.
 * Connector queries filter tiles either by direction bits or by In/Out type. OnPostLoad turns an
 * unset AllowedRotations into all four rotations.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Derelicts
{
    [XmlRoot]
    public class ShipPiece : DatabaseEntry
    {
        [Flags]
        public enum Direction
        {
            Right = 1,
            Down = 2,
            Left = 4,
            Up = 8
        }

        [Flags]
        public enum ConnectorTypes
        {
            In = 1,
            Out = 2
        }

        [XmlRoot]
        public class Tile
        {
            [XmlElement]
            public Vector2i Position { get; set; }

            [XmlArray]
            public string[] Tags { get; set; } = null;

            [XmlElement]
            public ConnectorTypes Connector { get; set; }

            [XmlElement]
            public Direction Connectors { get; set; }

            /// <summary>
            /// Changes this tile's Connectors in place, one quarter turn per loop step.
            /// </summary>
            public void RotateConnectors(int numRotations)
            {
                for (int i = 0; i < numRotations; i++)
                {
                    int val = (int)Connectors;
                    // Rotates left within 4 bits, and the Up bit wraps around to Right. For
                    // example, Right|Up (9) becomes (18|1)&15 = 3, which is Right|Down.
                    val = ((val << 1) | (val >> 3)) & 0x0F;
                    Connectors = (Direction)val;
                }
            }

            public static Direction GetMatchingDirection(Direction dir)
            {
                int val = (int)dir;
                // Swaps each bit with its opposite: Right (1) with Left (4) and Down (2) with Up
                // (8). For example, Right|Down (3) becomes 12, which is Left|Up.
                val = ((val & 0x01) << 2) | ((val & 0x02) << 2) | ((val & 0x04) >> 2) | ((val & 0x08) >> 2);
                return (Direction)val;
            }

            /// <summary>
            /// Does the same rotation as RotateConnectors on a plain value, without changing any
            /// tile.
            /// </summary>
            public static Direction GetRotatedDirection(Direction dir, int numRotations)
            {
                int val = (int)dir;
                for (int i = 0; i < numRotations; i++)
                {
                    val = ((val << 1) | (val >> 3)) & 0x0F;
                }
                return (Direction)val;
            }

            public bool HasTag(string tag)
            {
                if (Tags == null)
                {
                    return false;
                }

                return (Array.IndexOf(Tags, tag) != -1);
            }

            public Tile Clone()
            {
                var clone = new Tile();
                clone.Position = Position;
                if (Tags != null)
                {
                    clone.Tags = new string[Tags.Length];
                    Array.Copy(Tags, clone.Tags, Tags.Length);
                }
                clone.Connector = Connector;
                clone.Connectors = Connectors;
                return clone;
            }
        }

        public ShipPiece()
        {
            // Tiles starts empty rather than null, so the connector queries on a fresh piece
            // return empty arrays.
            Tiles = new Tile[0];
        }

        [XmlElement]
        public string Name { get; set; }

        [XmlArray]
        public Tile[] Tiles { get; set; }

        [XmlElement]
        public Direction AllowedRotations { get; set; }

        [XmlElement]
        public string ColorTheme { get; set; } = null;

        /// <summary>
        /// With matchDirection 0 every tile with connector bits is returned. Otherwise only tiles
        /// with a connector on the opposite side are returned, so asking for Right returns tiles
        /// whose Connectors include Left.
        /// </summary>
        public Tile[] GetConnectors(Direction matchDirection = 0)
        {
            var connectors = new List<Tile>();
            Direction matching = Tile.GetMatchingDirection(matchDirection);
            foreach (Tile tile in Tiles)
            {
                if (tile.Connectors == 0)
                {
                    continue;
                }
                if ((matchDirection == 0) || ((tile.Connectors & matching) != 0))
                {
                    connectors.Add(tile);
                }
            }
            return connectors.ToArray();
        }

        /// <summary>
        /// The default includes both In and Out. A tile whose Connector is 0 is never returned.
        /// </summary>
        public Tile[] GetConnectorTiles(ConnectorTypes connectorTypes = ConnectorTypes.In | ConnectorTypes.Out)
        {
            var connectorTiles = new List<Tile>();
            foreach (Tile tile in Tiles)
            {
                if ((tile.Connector & connectorTypes) > 0)
                {
                    connectorTiles.Add(tile);
                }
            }
            return connectorTiles.ToArray();
        }

        protected override void OnPostLoad()
        {
            // A value of 0 after loading means unset, so all four rotations are allowed.
            if (AllowedRotations == 0)
            {
                AllowedRotations = Direction.Right | Direction.Down | Direction.Left | Direction.Up;
            }
        }
    }
}
