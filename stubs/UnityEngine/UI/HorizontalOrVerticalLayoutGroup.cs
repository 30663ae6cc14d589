// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup (Unity's uGUI): holds the spacing between children.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float _spacing;

        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }
    }
}
