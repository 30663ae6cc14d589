// Stand-in for UnityEngine.UI.ScrollRect (Unity's uGUI): holds its content, viewport and scroll position.
// Nothing scrolls on its own.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private RectTransform _viewport;
        [SerializeField]
        private float _verticalNormalizedPosition;

        public RectTransform content
        {
            get { return _content; }
            set { _content = value; }
        }

        public RectTransform viewport
        {
            get { return _viewport; }
            set { _viewport = value; }
        }

        /// <summary>
        /// The vertical scroll position: 1 at the top, 0 at the bottom.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return _verticalNormalizedPosition; }
            set { _verticalNormalizedPosition = value; }
        }
    }
}
