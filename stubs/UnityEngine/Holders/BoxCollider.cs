// Stand-in for UnityEngine.BoxCollider: holds the centre (local to its object) and size of a 3D box collider.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 _center;
        [SerializeField]
        private Vector3 _size = new Vector3(1, 1, 1);

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }
    }
}
