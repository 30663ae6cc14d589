// Stand-in for UnityEngine.UI.CanvasScaler (Unity's uGUI): holds the reference resolution (Unity's default
// 800x600 unless set).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        private Vector2 _referenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return _referenceResolution; }
            set { _referenceResolution = value; }
        }
    }
}
