// Stand-in for UnityEngine.SpriteRenderer: holds its sprite, colour and flip. Sprites are placeholders without
// pixels, so a sprite counts as one world unit square, scaled by the object's local scale.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Sprite _sprite;
        [SerializeField]
        private Color _color = Color.white;
        [SerializeField]
        private bool _flipX;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public bool flipX
        {
            get { return _flipX; }
            set { _flipX = value; }
        }

        public override Bounds bounds
        {
            get
            {
                if (_sprite == null)
                {
                    return base.bounds;
                }
                Vector3 scale = transform.localScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 0));
            }
        }
    }
}
