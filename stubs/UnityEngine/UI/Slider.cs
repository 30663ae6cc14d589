// Stand-in for UnityEngine.UI.Slider (Unity's uGUI): holds a value clamped to minValue..maxValue and raises
// onValueChanged when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float _minValue;
        [SerializeField]
        private float _maxValue = 1f;
        [SerializeField]
        private float _value;
        private SliderEvent _onValueChanged;

        public SliderEvent onValueChanged
        {
            get { return _onValueChanged ?? (_onValueChanged = new SliderEvent()); }
            set { _onValueChanged = value; }
        }

        public float value
        {
            get { return _value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            // This stub only clamps. Unity also rounds here when wholeNumbers is set and updates
            // the fill and handle.
            float newValue = Mathf.Clamp(input, _minValue, _maxValue);
            if (_value == newValue)
            {
                return;
            }
            _value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }
}
