/*
 * Serializable save data for a bark tile: a bark prefab path plus a shown flag.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Derelicts
{
    [System.Serializable]
    public class BarkTileTriggerData : TileContentData
    {
        public bool HasBeenShown
        {
            get;
            set;
        }        

        /// <summary>
        /// Limits the inspector picker to GameObject assets; only this field is serialized here.
        /// </summary>
        [AssetPath.Attribute(typeof(GameObject))]
        [SerializeField]
        private string _barkPrefabPath;

        public string BarkPrefabPath
        {
            get { return _barkPrefabPath; }
            set { _barkPrefabPath = value; }
        }
    }
}
