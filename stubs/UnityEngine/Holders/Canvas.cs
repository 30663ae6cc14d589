// Stand-in for UnityEngine.Canvas: holds its render mode and camera. Nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField]
        private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField]
        private Camera _worldCamera;

        public RenderMode renderMode
        {
            get { return _renderMode; }
            set { _renderMode = value; }
        }

        public Camera worldCamera
        {
            get { return _worldCamera; }
            set { _worldCamera = value; }
        }
    }
}
