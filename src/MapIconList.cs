/*
 * The sprite shown on the map for each MapIconType, set up as an asset and handed to IconUtility by
 * the UIManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    public class MapIconList : ScriptableObject
    {
        [Serializable]
        public class MapIcon
        {
            public MapIconType type;
            public Sprite icon;
        }

        public List<MapIcon> icons = new List<MapIcon>();
    }
}
