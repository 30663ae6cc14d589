/*
 * An integer 2D position (map tiles, ship piece tiles, page sizes) with value equality, so it works
 * as a dictionary key. x and y are public fields, the form Unity's serializer, XmlSerializer and
 * the saved game's serializer (which writes a struct without properties by its fields) all read.
 */
using System;
using UnityEngine;

namespace Derelicts
{
    [Serializable]
    public struct Vector2i : IEquatable<Vector2i>
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Rounds each coordinate to the nearest integer.
        /// </summary>
        public Vector2i(Vector2 v)
        {
            x = Mathf.RoundToInt(v.x);
            y = Mathf.RoundToInt(v.y);
        }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        public static Vector2i operator +(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x + b.x, a.y + b.y);
        }

        public static Vector2i operator -(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(Vector2i a, Vector2i b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2i a, Vector2i b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2i other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2i && this == (Vector2i)obj;
        }

        public override int GetHashCode()
        {
            return (x * 73856093) ^ (y * 19349663);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", x, y);
        }
    }
}
