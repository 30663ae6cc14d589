// Stand-in for UnityEngine.Renderer: holds what is set on it. Nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        private bool _enabled = true;
        [SerializeField]
        private Material _sharedMaterial;
        [SerializeField]
        private string _sortingLayerName = "Default";
        [SerializeField]
        private int _sortingOrder;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }

        public string sortingLayerName
        {
            get { return _sortingLayerName; }
            set { _sortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set { _sortingOrder = value; }
        }

        /// <summary>
        /// The world-space box around what is drawn; a plain renderer draws nothing, so it is a point at
        /// the object's position.
        /// </summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }
}
