// Stand-in for UnityEngine.UI.Image (Unity's uGUI): holds its sprite and fill amount.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite _sprite;
        [SerializeField]
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set
            {
                _sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// The filled fraction, clamped to 0..1 as in Unity.
        /// </summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set
            {
                _fillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }
    }
}
