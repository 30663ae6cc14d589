/*
 * Turns a hex colour string such as "9b394d" (RRGGBB, optionally with a leading '#' and a trailing
 * AA alpha byte) into a Color. A string that is not such a colour gives opaque black and logs an
 * error.
 */
using System.Globalization;
using UnityEngine;

namespace Derelicts
{
    public static class HexRGB
    {
        public static UnityEngine.Color Color(string hex)
        {
            string digits = hex == null ? string.Empty : hex.Trim().TrimStart('#');
            uint value;
            if ((digits.Length != 6 && digits.Length != 8) ||
                !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                Debug.LogError("HexRGB: invalid colour " + hex);
                return UnityEngine.Color.black;
            }

            if (digits.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            return new UnityEngine.Color(
                ((value >> 24) & 0xFF) / 255f,
                ((value >> 16) & 0xFF) / 255f,
                ((value >> 8) & 0xFF) / 255f,
                (value & 0xFF) / 255f);
        }
    }
}
