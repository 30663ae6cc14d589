// Stand-in for UnityEngine.AssetBundle: a bundle is a folder (Assets/StreamingAssets/AssetBundles/<bundle>/);
// each file in it is an asset named by its path inside the folder without extension (file format in
// AssetFiles.cs). LoadAsset also finds an asset by its bare file name, as Unity does. A bundle that
// Unity's bundle build makes from a folder of the project (s_builtFrom) is that folder itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // Bundle name -> the folder under Assets/ whose files Unity's bundle build puts into it: the
        // database bundle holds the XML that DatabaseManager's save methods write.
        private static readonly Dictionary<string, string> s_builtFrom = new Dictionary<string, string>
        {
            { "database", "XMLDatabase" },
        };

        private string _folder;
        private readonly List<Object> _loaded = new List<Object>();

        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            string name = path == null ? null : Path.GetFileName(path.TrimEnd('/', '\\'));
            string source;
            if (name != null && s_builtFrom.TryGetValue(name, out source))
            {
                path = Path.Combine(Application.dataPath, source);
            }
            if (path == null || !Directory.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle._folder = path;
            bundle.name = name;
            return bundle;
        }

        public Object LoadAsset(string name)
        {
            if (_destroyed || string.IsNullOrEmpty(name))
            {
                return null;
            }
            string wanted = name.Replace('\\', '/');
            List<string> files = AssetFiles.FilesIn(_folder, true).ToList();
            string file = files.FirstOrDefault(f => string.Equals(AssetName(f), wanted, StringComparison.OrdinalIgnoreCase))
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), wanted, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                return null;
            }
            Object asset = AssetFiles.LoadFile(file, typeof(Object));
            if (asset != null && !_loaded.Contains(asset))
            {
                _loaded.Add(asset);
            }
            return asset;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> result = new List<T>();
            if (_destroyed)
            {
                return result.ToArray();
            }
            foreach (string file in AssetFiles.FilesIn(_folder, true))
            {
                if (AssetFiles.FileLoadsAs(file, typeof(T)))
                {
                    T asset = AssetFiles.LoadFile(file, typeof(T)) as T;
                    if (asset != null)
                    {
                        if (!_loaded.Contains(asset))
                        {
                            _loaded.Add(asset);
                        }
                        result.Add(asset);
                    }
                }
            }
            return result.ToArray();
        }

        private string AssetName(string file)
        {
            string relative = Path.GetRelativePath(_folder, file).Replace('\\', '/');
            string ext = Path.GetExtension(relative);
            return ext.Length == 0 ? relative : relative.Substring(0, relative.Length - ext.Length);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in _loaded)
                {
                    AssetFiles.Forget(o);
                    DestroyImmediate(o);
                }
            }
            _loaded.Clear();
            _destroyed = true;
        }
    }
}
