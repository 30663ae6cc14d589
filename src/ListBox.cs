/*
 * Pop-up list of string choices whose callback receives the chosen entry's 1-based position. A
 * release of the left mouse button outside the box, after a press that started outside it, closes
 * it and reports 0. Show builds one button per entry from the prefab and fades in. Hide fades out
 * and destroys those buttons once the fade completes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
	public class ListBox : MonoBehaviour
	{
		public GameObject buttonPrefab;
		public TextMeshProUGUI title;
		public Transform content;

		public void Show(string titleText, IEnumerable<string> entries, Action<int> callback)
		{
			_callback = callback;
			_buttons = new List<Button>();

			// An empty or null title hides the title's parent object entirely.
			if (!string.IsNullOrEmpty(titleText))
			{
				title.transform.parent.gameObject.SetActive(true);
				title.text = titleText;
			}
			else
			{
				title.transform.parent.gameObject.SetActive(false);
			}
			
			int index = 1;
			foreach (string entry in entries)
			{
				GameObject buttonObj = Instantiate(buttonPrefab);
				Button button = buttonObj.GetComponent<Button>();
				button.transform.SetParent(content, false);
				_buttons.Add(button);

				TextMeshProUGUI label = button.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
				label.text = entry;

				// Copies the counter per iteration so each listener captures its own value. The
				// first entry reports 1, the second 2, and 0 stays free to mean dismissed.
				int ind = index;
				button.onClick.AddListener(() => OnEntrySelected(ind));

				index++;
			}

			GetComponent<PanelFader>().Show(true);
			_isVisible = true;
			_mouseClicked = false;
		}

		public void Hide()
		{
			_isVisible = false;
			GetComponent<PanelFader>().Show(false, () =>
			{
				foreach (Button button in _buttons)
				{
					Destroy(button.gameObject);
				}
			});
		}

		public void OnEntrySelected(int index)
		{
			_callback.SafeInvoke(index);
			Hide();
		}

		/// <summary>
		/// Dismissal needs both press and release outside the box: pressing inside and releasing
		/// outside sets no flag and keeps it open.
		/// </summary>
		private void Update()
		{
			if (_isVisible && Input.GetMouseButtonDown(0))
			{
				if (!_hasFocus)
				{
					_mouseClicked = true;
				}
			}
			if (_isVisible && Input.GetMouseButtonUp(0))
			{
				if (!_hasFocus && _mouseClicked)
				{
					_callback.SafeInvoke(0);
					Hide();
				}
			}
		}

		public void OnPointerEnter(PointerEventData data)
		{
			_hasFocus = true;
		}

		public void OnPointerExit(PointerEventData data)
		{
			_hasFocus = false;
		}

		private List<Button> _buttons;
		private Action<int> _callback;
		private bool _hasFocus;
		private bool _isVisible;
		private bool _mouseClicked;
	}
}
