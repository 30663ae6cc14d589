// Stand-in for UnityEngine.LayerMask: layer names and indices. Unity's built-in layers keep their indices;
// any other name gets the next free user layer (from 8) the first time it is asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };
        private static int s_nextUserLayer = 8;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            int layer;
            if (s_layers.TryGetValue(layerName, out layer))
            {
                return layer;
            }
            if (s_nextUserLayer > 31)
            {
                return -1;
            }
            layer = s_nextUserLayer++;
            s_layers[layerName] = layer;
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null)
            {
                return mask;
            }
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
