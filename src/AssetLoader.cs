/*
 * Loads asset bundles by name from an AssetBundles folder under StreamingAssets and caches each
 * one in a static dictionary, so later loads and asset lookups reuse it. LoadAsset loads a bundle
 * on first use. UnloadBundle unloads it and removes it from the cache, so the next load reads the
 * file again.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Derelicts
{
    
    public class AssetLoader : MonoBehaviour
    {
        public const string AssetBundlePath = "AssetBundles";

        /// <summary>
        /// Keyed by the name given to LoadBundle and shared by every static method in this class.
        /// </summary>
        private static Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

        public static void Initialize()
        {
            if (Application.isPlaying)
            {
                // A persistent host object is created only in play mode.
                var singletonObject = new GameObject("AssetLoader", typeof(AssetLoader));
                DontDestroyOnLoad(singletonObject);
            }

            Debug.Log("AssetLoader initialized");
        }

        public static AssetBundle LoadBundle(string name)
        {
            if (!(_loadedBundles.ContainsKey(name)))
            {
                string assetBundlePath = Path.Combine(Application.streamingAssetsPath, AssetBundlePath);
                AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(assetBundlePath, name));

                // A failed load is not cached, so this call returns null and a later call tries
                // the file again.
                if (bundle != null)
                {
                    _loadedBundles.Add(name, bundle);
                    Debug.Log("Loaded asset bundle " + name);

                    return bundle;
                }
            }
            else
            {
                return _loadedBundles[name];
            }

            return null;
        }

        public static Object LoadAsset(string bundleName, string assetName)
        {
            if (!_loadedBundles.ContainsKey(bundleName))
            {
                if (LoadBundle(bundleName) == null)
                {
                    return null;
                }
            }
                
            return _loadedBundles[bundleName].LoadAsset(assetName);
        }

        public static void UnloadBundle(string name)
        {
            if (_loadedBundles.ContainsKey(name))
            {
                // Passing true also unloads objects already loaded from this bundle.
                _loadedBundles[name].Unload(true);
                _loadedBundles.Remove(name);
            }
        }
    }
}
