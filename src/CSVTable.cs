/*
 * One CSV table: a list of rows, each a dictionary from column name to cell text, holding every
 * column of the header (an empty cell is an empty string). The typed readers parse a cell with the
 * invariant culture and read an empty cell as 0. A ranged cell is written "min-max" (for example
 * "2-5", "-3--1" or "0.5-1.5"); a plain number is a range of one value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Derelicts
{
    public class CSVTable : List<Dictionary<string, string>>
    {
        private static readonly Regex RangeRegex = new Regex(@"^\s*(-?\d+(?:\.\d+)?)\s*-\s*(-?\d+(?:\.\d+)?)\s*$");

        public float GetFloat(int row, string column)
        {
            return ParseFloat(this[row][column]);
        }

        /// <summary>
        /// A cell with a fraction is rounded to the nearest integer.
        /// </summary>
        public int GetInt(int row, string column)
        {
            return Stats.RoundToInt(ParseFloat(this[row][column]));
        }

        public void GetIntRange(int row, string column, out int min, out int max)
        {
            float fmin, fmax;
            GetRange(this[row][column], out fmin, out fmax);
            min = Stats.RoundToInt(fmin);
            max = Stats.RoundToInt(fmax);
        }

        /// <summary>
        /// Rolls an integer between the bounds of the cell's range, both included.
        /// </summary>
        public int GetRangedInt(int row, string column)
        {
            int min, max;
            GetIntRange(row, column, out min, out max);
            return Random.Range(min, max + 1);
        }

        /// <summary>
        /// Rolls a value in the cell's range, weighted by the curve: a uniform roll in [0, 1] is
        /// mapped through the curve and then placed between the bounds.
        /// </summary>
        public float GetWeightedRangedFloat(int row, string column, AnimationCurve weight)
        {
            float min, max;
            GetRange(this[row][column], out min, out max);
            float t = Random.value;
            if (weight != null)
            {
                t = weight.Evaluate(t);
            }
            return min + t * (max - min);
        }

        private static void GetRange(string text, out float min, out float max)
        {
            Match match = RangeRegex.Match(text ?? string.Empty);
            if (match.Success)
            {
                min = ParseFloat(match.Groups[1].Value);
                max = ParseFloat(match.Groups[2].Value);
                if (max < min)
                {
                    float swap = min;
                    min = max;
                    max = swap;
                }
            }
            else
            {
                min = max = ParseFloat(text);
            }
        }

        private static float ParseFloat(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0f;
            }
            float value;
            if (!float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                Debug.LogError("CSVTable: not a number: " + text);
                return 0f;
            }
            return value;
        }
    }
}
