/*
 * Loads an asset named by its project path, the form saved tile data and ship parameters keep
 * (for example "Assets/Resources/UnitTemplates/Enemies/Drone.prefab"). A path under
 * Assets/Resources/ is loaded with Resources.Load after dropping that prefix and the extension;
 * any other path, or a missing asset, gives null. The nested Attribute marks a string field as
 * such a path and names the asset type it must point at.
 */
using System;
using System.IO;
using UnityEngine;

namespace Derelicts
{
    public static class AssetPath
    {
        private const string ResourcesPrefix = "Assets/Resources/";

        public class Attribute : PropertyAttribute
        {
            public Type assetType;

            public Attribute(Type assetType)
            {
                this.assetType = assetType;
            }
        }

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            string normalized = path.Replace("\\", "/");
            if (!normalized.StartsWith(ResourcesPrefix, StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogWarning("AssetPath: not under " + ResourcesPrefix + ": " + path);
                return null;
            }

            string resourcePath = normalized.Substring(ResourcesPrefix.Length);
            if (Path.HasExtension(resourcePath))
            {
                resourcePath = Path.ChangeExtension(resourcePath, null);
            }
            return Resources.Load<T>(resourcePath);
        }
    }
}
