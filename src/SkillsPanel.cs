/*
 * Fills a set of skill icons from a character's stats and shows a shared details panel beside
 * whichever icon is hovered. The icons are gathered once from the layout's children in Awake. They
 * are subscribed only while this panel is enabled, so hovers stop when it is disabled.
 * SetCharacter must run before UpdatePanel or any hover, because both read the stored character.
 */
using UnityEngine;

namespace Derelicts
{
	public class SkillsPanel : MonoBehaviour
	{
		public Transform layout;
		
		private SkillsIcon[] _icons;
		private Character _character;

		private void Awake()
		{
			_icons = layout.GetComponentsInChildren<SkillsIcon>();
		}

		private void OnEnable()
		{
			foreach (var icon in _icons)
			{
				icon.OnPointer += OnIconHover;
			}
		}

		private void OnDisable()
		{
			foreach (var icon in _icons)
			{
				icon.OnPointer -= OnIconHover;
			}
		}

		#region Public Methods

		public void SetCharacter(Character character)
		{
			_character = character;
			UpdatePanel();
		}

		public void UpdatePanel()
		{
			var stats = _character.Stats;

			foreach (var icon in _icons)
			{
				icon.SetValue((int)stats[icon.skill]);
			}
		}

		#endregion

		#region Events Methods

		private void OnIconHover(SkillsIcon icon, bool hover)
		{
			var ui = CrewUI.Instance;
			var details = ui.DetailsPanel;

			if (hover)
			{
				details.SetDetails(string.Empty, Skills.GetDetailsText(icon.skill, _character.Stats[icon.skill]));
				details.SetRightSide(true);
				details.ShowConnector(false);

				var iconCorners = new Vector3[4];
				
				var iconRT = (RectTransform)icon.transform;
				iconRT.GetWorldCorners(iconCorners);

				// World corners come in the order bottom-left, top-left, top-right, bottom-right.
				// Averaging corners 2 and 3 gives the midpoint of the icon's right edge.
				var position = (iconCorners[2] + iconCorners[3]) / 2;
				ui.MoveDetails(position);

				details.Show();
			}
			else
			{
				details.Hide();
			}
		}

		#endregion
	}
}
