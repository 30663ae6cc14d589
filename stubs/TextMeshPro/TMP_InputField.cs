// Stand-in for TMPro.TMP_InputField (TextMeshPro): an editable text field. Nobody types here; setting text
// raises onValueChanged when the text changes, as in TextMeshPro.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [UnityEngine.SerializeField]
        private string _text = string.Empty;
        private OnChangeEvent _onValueChanged;

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged ?? (_onValueChanged = new OnChangeEvent()); }
            set { _onValueChanged = value; }
        }

        public string text
        {
            get { return _text; }
            set
            {
                string newText = value ?? string.Empty;
                if (_text == newText)
                {
                    return;
                }
                _text = newText;
                onValueChanged.Invoke(_text);
            }
        }
    }
}
