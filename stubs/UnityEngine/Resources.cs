// Stand-in for UnityEngine.Resources: loads assets from every folder named Resources under
// Application.dataPath (paths relative to it, without extension); file format in AssetFiles.cs.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Each Load or LoadAll call rescans the tree under Application.dataPath for Resources folders
    /// and walks them in ordinal path order, so Load returns the first root's match while LoadAll
    /// gathers matches from all roots.
    /// </summary>
    public static class Resources
    {
        private static IEnumerable<string> Roots()
        {
            string data = Application.dataPath;
            if (!Directory.Exists(data))
            {
                yield break;
            }
            List<string> roots = new List<string>();
            foreach (string dir in Directory.EnumerateDirectories(data, "*", SearchOption.AllDirectories))
            {
                if (string.Equals(Path.GetFileName(dir), "Resources", System.StringComparison.OrdinalIgnoreCase))
                {
                    roots.Add(dir);
                }
            }
            roots.Sort(System.StringComparer.Ordinal);
            foreach (string r in roots)
            {
                yield return r;
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            foreach (string root in Roots())
            {
                string file = AssetFiles.FindFile(root, path, typeof(T));
                if (file != null)
                {
                    return AssetFiles.LoadFile(file, typeof(T)) as T;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            foreach (string root in Roots())
            {
                string dir = AssetFiles.FindDirectory(root, path ?? string.Empty);
                if (dir == null)
                {
                    continue;
                }
                foreach (string file in AssetFiles.FilesIn(dir, true))
                {
                    if (AssetFiles.FileLoadsAs(file, typeof(T)))
                    {
                        T asset = AssetFiles.LoadFile(file, typeof(T)) as T;
                        if (asset != null)
                        {
                            result.Add(asset);
                        }
                    }
                }
            }
            return result.ToArray();
        }
    }
}
