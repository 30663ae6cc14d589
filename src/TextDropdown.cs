/*
 * Builds a pop-up list of text buttons, one per entry, and reports the chosen index to a callback.
 * Show creates the buttons under content, can size the panel to fit them, and fades it in.
 * Choosing an entry calls the callback and then Hide, which destroys the buttons and fades the
 * panel out. Pointer enter and exit track whether the cursor is over the panel. A left-button
 * release while the list is visible and the cursor is outside closes it. Hide relies on Show
 * having built the button list first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
	public class TextDropdown : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public GameObject buttonPrefab;
		public Transform content;
		public bool autoResize;

		private List<Button> _buttons;
		private Action<int> _callback;
        private bool _hasFocus;
        private bool _isVisible;
        
		#region Public Methods

		public void Show(IEnumerable<string> entries, Action<int> callback)
		{
			_callback = callback;
			_buttons = new List<Button>();

            var spacing = content.GetComponent<VerticalLayoutGroup>().spacing;
            var height = 0f;
            int index = 0;

			foreach (var entry in entries)
			{
                var button = Instantiate(buttonPrefab).GetComponent<Button>();
                var buttonTransform = (RectTransform)button.transform;
                buttonTransform.SetParent(content, false);
                buttonTransform.gameObject.name = index.ToString();
                _buttons.Add(button);

                // Each button adds its own height plus the layout spacing. Three 30-high buttons
                // with spacing 2 total 96, and autoResize adds 4 more for 100.
                height += buttonTransform.sizeDelta.y + spacing;
				var text = buttonTransform.GetChild(0).GetComponent<TextMeshProUGUI>();
				text.text = entry;

                // The index is copied so each listener keeps its own value instead of the loop's
                // final count.
                var j = index;
				button.onClick.AddListener(() =>
				{
					OnEntrySelected(j);
				});
                index++;
			}

            if (autoResize)
            {
                var panelRT = (RectTransform)transform;
                panelRT.sizeDelta = new Vector2(panelRT.sizeDelta.x, height + 4);
            }
			GetComponent<PanelFader>().Show(true);
            _isVisible = true;
		}

		public void Hide()
		{
			_isVisible = false;
			foreach (var button in _buttons)
			{
				Destroy(button.gameObject);
			}
			GetComponent<PanelFader>().Show(false);
		}

        public void OnEntrySelected(int index)
        {
            _callback.SafeInvoke(index);
            Hide();
        }

        #endregion

        #region Mono Methods

        private void Update()
        {
            if (_isVisible && Input.GetMouseButtonUp(0) && !_hasFocus)
            {
                Hide();
            }
        }

        #endregion

        #region Callbacks

        public void OnPointerEnter(PointerEventData data)
        {
            _hasFocus = true;
        }

        public void OnPointerExit(PointerEventData data)
        {
            _hasFocus = false;
        }

        #endregion
    }
}
