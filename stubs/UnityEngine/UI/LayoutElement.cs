// Stand-in for UnityEngine.UI.LayoutElement (Unity's uGUI): holds a preferred width (-1 when unset).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private float _preferredWidth = -1f;

        public float preferredWidth
        {
            get { return _preferredWidth; }
            set { _preferredWidth = value; }
        }
    }
}
