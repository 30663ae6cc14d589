// Stand-in for UnityEngine.UI.LayoutGroup (Unity's uGUI): holds the padding and child alignment of a layout
// group. Children are not laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        private RectOffset _padding = new RectOffset();
        [SerializeField]
        private TextAnchor _childAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return _childAlignment; }
            set { _childAlignment = value; }
        }
    }
}
