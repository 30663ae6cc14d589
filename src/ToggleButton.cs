/*
 * A button that stays lit while it is selected, for tab rows and on/off buttons (crew, inventory,
 * quest log, settings groups). Clicking does not change the selection: the owner listens to Button
 * and calls SetSelected, so it decides which button of a group is lit. The button's Image is tinted
 * with selectedColor while selected and normalColor otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class ToggleButton : MonoBehaviour
    {
        public Color normalColor = Color.white;
        public Color selectedColor = new Color(0.4f, 0.5f, 0.6f);

        private Button _button;
        private Image _image;
        private bool _isSelected;

        public Button Button
        {
            get
            {
                // Looked up on first use, so owners can reach the button from their Start even when
                // this object has not woken yet.
                if (_button == null)
                {
                    _button = GetComponent<Button>();
                }
                return _button;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
        }

        private void Awake()
        {
            UpdateColor();
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            UpdateColor();
        }

        private void UpdateColor()
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }
            if (_image != null)
            {
                _image.color = _isSelected ? selectedColor : normalColor;
            }
        }
    }
}
