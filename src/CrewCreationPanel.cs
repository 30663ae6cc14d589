/*
 * Runs the new-crew screen. Show loads the database if needed, gathers the classes, portraits and
 * name lists, initializes every CharacterCreationPanel and gives each a distinct random name. The
 * start button is enabled only while every character name and the crew name are non-empty,
 * re-checked whenever a name changes. Starting builds level-1 Characters from the panels, stores
 * them in the game state and passes the title-cased crew name to the callback after fade-out.
 * Going back passes null instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	public class CrewCreationPanel : MonoBehaviour
	{
		public CharacterCreationPanel[] characterPanels;
		public TMP_InputField crewName;
		public Button backButton;
		public Button startButton;

		/// <summary>
		/// Class preview sprites indexed in the same order as Classes; CharacterCreationPanel reads
		/// it directly.
		/// </summary>
		public Sprite[] characterPreviews;

		private String[] _crewNames;

		public String[] CharacterNames { get; private set; }
		public CharacterClass[] Classes { get; private set; }
		public Sprite[] Portraits { get; private set; }

		private Action<string> _callback;

		/// <summary>
		/// Wires name-change notifications from every character panel and the crew name field into
		/// UpdateStartButtonStatus.
		/// </summary>
		private void Awake()
		{
			foreach (var characterPanel in characterPanels)
			{
				characterPanel.onNameChanged = OnNameChanged;
			}

			crewName.onValueChanged.AddListener((n) => UpdateStartButtonStatus());
		}

		public void Show(Action<String> callback)
		{
			_callback = callback;

			if (!Database.HasInstance())
			{
				DatabaseManager.Load();
			}

			Classes = Database.Instance.GetEntries<CharacterClass>();

			Portraits = Resources.LoadAll<Sprite>("CharacterPortraits/PlayerPortraits");

			// Splitting on both CR and LF with empty entries removed gives one entry per line for
			// either line-ending style.
			CharacterNames = GameManager.Config.characterNames.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			_crewNames = GameManager.Config.crewNames.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			// Names are drawn without replacement from a copy, so no two panels share a name. This
			// needs at least as many character names as there are panels.
			List<string> tmpNames = new List<string>();
			tmpNames.AddRange(CharacterNames);
			foreach (var characterPanel in characterPanels)
			{
				// Initialize runs before the name is set, so the panel already has its class
				// arrays when its name field changes.
				characterPanel.Initialize(this);

				int index = UnityEngine.Random.Range(0, tmpNames.Count);
				characterPanel.Name = tmpNames[index];
				tmpNames.RemoveAt(index);
			}

			crewName.text = _crewNames[UnityEngine.Random.Range(0, _crewNames.Length)];

			UpdateStartButtonStatus();

			GetComponent<PanelFader>().Show(true);
		}

		public void OnBackButton()
		{
			_callback.SafeInvoke(null);
			GetComponent<PanelFader>().Show(false);
		}

		public void OnStartButton()
		{
			List<Character> characters = new List<Character>();
			foreach (var characterPanel in characterPanels)
			{
				// The default unit template is looked up by the class's database ID as a string.
				UnitTemplate template = GameManager.Config.GetDefaultCharacterForClass(characterPanel.GetClass().DatabaseID.ToString());

				Character character = template.GetCharacter(null);
				character.Inventory.Initialize();
				character.Name = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(characterPanel.Name);
				character.Portrait = characterPanel.GetPortrait();
				// Finds the abilities of the character's class tree and gives rank 1 in the first
				// one of level 1, if there is one. Health is filled only after max shields and
				// health are recomputed, so it starts at the new maximum.
				IEnumerable<CharacterAbility> abilities = Database.Instance.GetEntries<CharacterAbility>().Where(a => a.Tree.Equals(character.Class.AbilityTree));
				CharacterAbility ability = abilities.FirstOrDefault(a => a.Level == 1);
				if (ability != null)
				{
					character.SetAbilityRank(ability, 1);
				}
				character.UpdateMaxShieldsAndHealth();
				character.Health = character.MaxHealth;

				characters.Add(character);
			}

			GameManager.State.Characters = characters;

			string saveName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(crewName.text);

			// The crew name is captured before the fade, and the callback runs only after the
			// panel has faded out.
			GetComponent<PanelFader>().Show(false, () =>
			{
				_callback.SafeInvoke(saveName);
			});
		}

		/// <summary>
		/// Rerolls the crew name, then each panel's class and portrait, and draws fresh unique
		/// character names as Show does.
		/// </summary>
		public void OnRandomizeButton()
		{
			crewName.text = _crewNames[UnityEngine.Random.Range(0, _crewNames.Length)];

			List<string> tmpNames = new List<string>();
			tmpNames.AddRange(CharacterNames);
			foreach (var characterPanel in characterPanels)
			{
				characterPanel.Randomize();

				int index = UnityEngine.Random.Range(0, tmpNames.Count);
				characterPanel.Name = tmpNames[index];
				tmpNames.RemoveAt(index);
			}
		}

		private void UpdateStartButtonStatus()
		{
			bool canStart = true;

			foreach (var characterPanel in characterPanels)
			{
				if (String.IsNullOrEmpty(characterPanel.Name))
				{
					canStart = false;
					break;
				}
			}

			if (String.IsNullOrEmpty(crewName.text))
			{
				canStart = false;
			}

			startButton.interactable = canStart;
		}

		private void OnNameChanged(CharacterCreationPanel panel, String newName)
		{
			UpdateStartButtonStatus();
		}
	}
}
