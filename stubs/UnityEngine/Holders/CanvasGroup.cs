// Stand-in for UnityEngine.CanvasGroup: holds the alpha of a group of UI elements.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float _alpha = 1f;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }
    }
}
