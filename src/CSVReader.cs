/*
 * Loads the game's CSV tables (enemies, spawns, loot, equipment mods and their modifiers, card
 * groups) from the text assets under Resources/CSV, one table per file, named by the file name
 * without extension. The first line of a file is the header. Cells may be quoted with double
 * quotes, so a cell can hold commas ("Pistol,Rifle") or a doubled quote; blank lines are skipped.
 * GetTable loads the tables on first use and answers null for a name no file has.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Derelicts
{
    public static class CSVReader
    {
        /// <summary>
        /// Folder under Resources that holds the .csv files.
        /// </summary>
        private const string ResourcePath = "CSV";

        private static Dictionary<string, CSVTable> _tables;

        /// <summary>
        /// Reads every table; when they are already loaded this does nothing unless reload is true.
        /// </summary>
        public static void LoadTables(bool reload)
        {
            if (_tables != null && !reload)
            {
                return;
            }

            _tables = new Dictionary<string, CSVTable>();
            TextAsset[] assets = Resources.LoadAll<TextAsset>(ResourcePath);
            foreach (TextAsset asset in assets)
            {
                _tables[asset.name] = Parse(asset.text);
            }
            Debug.Log(string.Format("CSVReader: loaded {0} tables", _tables.Count));
        }

        public static CSVTable GetTable(string name)
        {
            if (_tables == null)
            {
                LoadTables(false);
            }

            CSVTable table;
            if (name == null || !_tables.TryGetValue(name, out table))
            {
                return null;
            }
            return table;
        }

        private static CSVTable Parse(string text)
        {
            var table = new CSVTable();
            List<List<string>> lines = SplitLines(text ?? string.Empty);
            if (lines.Count == 0)
            {
                return table;
            }

            List<string> header = lines[0];
            for (int i = 1; i < lines.Count; i++)
            {
                var row = new Dictionary<string, string>();
                for (int c = 0; c < header.Count; c++)
                {
                    if (header[c].Length == 0)
                    {
                        continue;
                    }
                    row[header[c]] = c < lines[i].Count ? lines[i][c] : string.Empty;
                }
                table.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Splits the text into lines of trimmed cells, keeping line breaks and commas that stand
        /// inside quotes. Lines whose cells are all empty are dropped.
        /// </summary>
        private static List<List<string>> SplitLines(string text)
        {
            var lines = new List<List<string>>();
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        cell.Append(ch);
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                }
                else if (ch == ',')
                {
                    cells.Add(cell.ToString().Trim());
                    cell.Length = 0;
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    cells.Add(cell.ToString().Trim());
                    cell.Length = 0;
                    AddLine(lines, cells);
                    cells = new List<string>();
                }
                else
                {
                    cell.Append(ch);
                }
            }

            cells.Add(cell.ToString().Trim());
            AddLine(lines, cells);
            return lines;
        }

        private static void AddLine(List<List<string>> lines, List<string> cells)
        {
            foreach (string cell in cells)
            {
                if (cell.Length > 0)
                {
                    lines.Add(cells);
                    return;
                }
            }
        }
    }
}
