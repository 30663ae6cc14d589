// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity's uGUI): holds the cell size and spacing of a grid.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private Vector2 _cellSize = new Vector2(100, 100);
        [SerializeField]
        private Vector2 _spacing = new Vector2(0, 0);

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }
    }
}
