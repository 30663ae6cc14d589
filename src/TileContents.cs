using UnityEngine;

namespace Derelicts
{
    public abstract class TileContents : MonoBehaviour
    {
        public virtual string ContentId
        {
            get;
            set;
        }

        public virtual MapTile Tile
        {
            get;
            set;
        }

        public virtual Component View
        {
            get;
            set;
        }

        // Optional BaseTileData; changes on temporary objects don't save
        public virtual TileContentData SaveData
        {
            get;
            set;
        }

        // Call once during map setup after content has been attached to the tile
        public virtual void Initialize()
        {
            if (SaveData != null && SaveData.AdditionalPrefabPaths != null)
            {
                foreach (var prefabPath in SaveData.AdditionalPrefabPaths)
                {
                    LoadPrefab(prefabPath);
                }
            }
        }

        // Called when the player moves or the tile is revealed/hidden
        public virtual void OnVisibilityChanged(TileVisibility visibility)
        {
        }

        // Player enters the tile
        public virtual void OnEnterTile()
        {
        }

        // Called when a battle is about to begin
        public virtual void OnPrepareRoom()
        {
        }

        // Called when a battle begins; |OnExitRoom| will not be called until the curren battle ends
        public virtual void OnEnterRoom()
        {           
        }

        // Called when a battle ends
        public virtual void OnExitRoom()
        {            
        }

        protected GameObject LoadPrefab(string path)
        {
            GameObject instance = null;
            if(string.IsNullOrEmpty(path))
            {
                Debug.LogError(string.Format("Empty path in tile contents: {0}/{1}", gameObject.name,
                    this.GetType()));
                return null;
            }
            var prefab = AssetPath.Load<GameObject>(path);
            if(prefab != null)
            {
                instance = Instantiate(prefab);
                instance.transform.SetParent(this.transform, false);
                instance.transform.position = (View as IMapView).TileToWorldPosition(Tile.Position);
            }
            else
            {
                Debug.LogError(string.Format("Invalid prefab path in tile contents: {0}/{1}: {2}", gameObject.name,
                    this.GetType(), path));
            }
            return instance;
        }
    }
}
