// Stand-in for the UI flip component UnityEngine.UI.UIFlippable: holds whether the graphic is mirrored
// horizontally and vertically (no mesh is drawn in the stand-in).
namespace UnityEngine.UI
{
    public class UIFlippable : MonoBehaviour
    {
        [SerializeField] private bool _horizontal;
        [SerializeField] private bool _vertical;

        public bool Horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }

        public bool Vertical
        {
            get { return _vertical; }
            set { _vertical = value; }
        }
    }
}
