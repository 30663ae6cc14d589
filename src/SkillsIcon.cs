/*
 * Shows one stat's number and reports pointer enter and exit to its subscriber, passing itself
 * plus true on enter and false on exit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Derelicts
{
	public class SkillsIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// The panel uses this key to read both the shown value and the hover details.
		/// </summary>
		public StatType skill;
		public TextMeshProUGUI text;

		public Action<SkillsIcon, bool> OnPointer;

		public void SetValue(int value)
		{
			text.text = value.ToString();
		}

		#region PointerEvents

		public void OnPointerEnter(PointerEventData data)
		{
			OnPointer.SafeInvoke(this, true);
		}

		public void OnPointerExit(PointerEventData data)
		{
			OnPointer.SafeInvoke(this, false);
		}

		#endregion
	}
}
