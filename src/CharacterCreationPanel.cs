/*
 * Drives one crew member's creation card, letting the player cycle or randomize a class and a
 * portrait and edit a name. Initialize must run first, because it copies the class, portrait and
 * preview arrays from the owning CrewCreationPanel, and every other member indexes into them.
 * Class changes go through UpdateClass, which refreshes the class name, the preview sprite and
 * five level-1 skill values. Name edits are forwarded through onNameChanged so the owner can
 * re-check whether the crew can start.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class CharacterCreationPanel : MonoBehaviour
	{
		public TMP_InputField nameField;
		public TextMeshProUGUI classText;
		public Image portrait;
		public Image classPreview;
		public TextMeshProUGUI[] skillLabels;

		public String Name
		{
			get { return nameField.text; }
			set { nameField.text = value; }
		}

		/// <summary>
		/// Raised by OnNameChanged with this panel and the new text; CrewCreationPanel assigns it
		/// in its Awake.
		/// </summary>
		public Action<CharacterCreationPanel, string> onNameChanged;

		public void Initialize(CrewCreationPanel panel)
		{
			_classes = panel.Classes;
			_portraits = panel.Portraits;
			_previews = panel.characterPreviews;

			UpdateClass();
		}

		public CharacterClass GetClass()
		{
			return _classes[_classIndex];
		}

		public Sprite GetPortrait()
		{
			return _portraits[_portraitIndex];
		}

		/// <summary>
		/// Random.Range with int arguments excludes the upper bound, so both indices land in
		/// 0..Length-1. Both arrays must be non-empty.
		/// </summary>
		public void Randomize()
		{
			_classIndex = UnityEngine.Random.Range(0, _classes.Length);
			UpdateClass();

			_portraitIndex = UnityEngine.Random.Range(0, _portraits.Length);
			portrait.sprite = _portraits[_portraitIndex];
		}

		/// <summary>
		/// Steps back through the portraits and wraps from the first to the last: with 4 portraits,
		/// index 0 becomes 3.
		/// </summary>
		public void OnPreviousPortrait()
		{
			_portraitIndex--;
			if (_portraitIndex < 0)
			{
				_portraitIndex = _portraits.Length - 1;
			}
			portrait.sprite = _portraits[_portraitIndex];
		}

		public void OnNextPortrait()
		{
			_portraitIndex++;
			if (_portraitIndex > _portraits.Length - 1)
			{
				_portraitIndex = 0;
			}
			portrait.sprite = _portraits[_portraitIndex];
		}

		public void OnPreviousClass()
		{
			_classIndex--;
			if (_classIndex < 0)
			{
				_classIndex = _classes.Length - 1;
			}
			UpdateClass();
		}

		public void OnNextClass()
		{
			_classIndex++;
			if (_classIndex > _classes.Length - 1)
			{
				_classIndex = 0;
			}
			UpdateClass();
		}

		public void OnNameChanged(string newName)
		{
			onNameChanged.SafeInvoke(this, newName);
		}

		/// <summary>
		/// Returns the value of the first stat of the requested type as text. If the class defines
		/// no stat of that type, it returns "0" so the label is never left blank.
		/// </summary>
		private String GetSkillValue(List<Stat> stats, StatType skill)
		{
			foreach (Stat stat in stats)
			{
				if(stat.StatType == skill)
				{
					return stat.Value.ToString();
				}
			}

			return "0";
		}

		/// <summary>
		/// Relies on _previews being ordered like _classes, because the same index selects both.
		/// skillLabels needs at least five entries, filled in the fixed order Weaponry, Tech,
		/// Medical, Scavenging, Speech.
		/// </summary>
		private void UpdateClass()
		{
			CharacterClass cl = _classes[_classIndex];

			classText.text = cl.Name;
			classPreview.sprite = _previews[_classIndex];

			List<Stat> stats = cl.AbilityTree.Entry.GetStatsForLevel(1);
			skillLabels[0].text = GetSkillValue(stats, StatType.Weaponry);
			skillLabels[1].text = GetSkillValue(stats, StatType.Tech);
			skillLabels[2].text = GetSkillValue(stats, StatType.Medical);
			skillLabels[3].text = GetSkillValue(stats, StatType.Scavenging);
			skillLabels[4].text = GetSkillValue(stats, StatType.Speech);
		}

		private CharacterClass[] _classes;
		private Sprite[] _portraits;
		private Sprite[] _previews;

		private int _portraitIndex;
		private int _classIndex;
	}
}
