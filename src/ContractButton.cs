/*
 * A contract list entry: Initialize places it in a list with its title, and SetExtended shows or
 * hides a border strip of a given width.
 */
using UnityEngine;
using TMPro;

namespace Derelicts
{
	public class ContractButton : MonoBehaviour 
	{

		public TextMeshProUGUI titleText;
        public RectTransform borderExtension;

        public void Initialize(RectTransform parent, string title)
        {
            transform.SetParent(parent, false);
            // Places the new button just before the last existing child: with 4 children after
            // parenting, it moves from index 3 to 2.
            transform.SetSiblingIndex(parent.childCount - 2);
            titleText.text = title;
        }

        public void SetExtended(float width)
        {
            if (width == 0f)
            {
                borderExtension.gameObject.SetActive(false);
            }
            else
            {
                borderExtension.gameObject.SetActive(true);
                borderExtension.sizeDelta = new Vector2(width, borderExtension.sizeDelta.y);
            }
        }

	}
}
