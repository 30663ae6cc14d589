/*
 * Runs the new-character screen: CreateCharacter loads class entries and portrait sprites, shows
 * the first of each and fades the panel in. The arrow handlers cycle both lists with wraparound,
 * and name edits turn the OK button on or off. OnOkButton builds the character from the selected
 * class's default template and puts it in party slot 0. It then sets the name, portrait, a
 * starting ability and full health, and fades out before running the stored callback.
 * CreateCharacter must run before the arrow and OK handlers, which read the arrays it fills.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using PixelCrushers.DialogueSystem;
using System.Globalization;
using System.Linq;
using UnityEngine.AI;

namespace Derelicts
{
	public class CharacterEntryPanel : MonoBehaviour 
	{

		public Image characterPortrait;
        public TMP_InputField nameField;
        public TextMeshProUGUI classText;
        public Button okButton;

        private CharacterClass[] _classes;
        private Sprite[] _portraits;
        private int _portraitIndex = 0;
        private int _classIndex = 0;
        private System.Action _callback;

        public void CreateCharacter(System.Action callback)
        {
            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }
            _classes = Database.Instance.GetEntries<CharacterClass>();
            _portraits = Resources.LoadAll<Sprite>("CharacterPortraits/PlayerPortraits");


            // Index 0 of each array is shown, so at least one class and one portrait must exist or
            // this throws.
            characterPortrait.sprite = _portraits[0];
            classText.text = _classes[0].Name;

            _callback = callback;

            var cg = GetComponent<CanvasGroup>();
            cg.DOFade(1.0f, 0.3f);

            // OK stays disabled until OnNameChanged receives a non-empty name.
            okButton.interactable = false;
        }


        public void OnPreviousPortrait()
        {
            _portraitIndex--;
            // Wraps to the last portrait: with 4 portraits, stepping back from 0 gives 3, and
            // OnNextPortrait wraps 3 back to 0.
            if (_portraitIndex < 0)
            {
                _portraitIndex = _portraits.Length - 1;
            }
            characterPortrait.sprite = _portraits[_portraitIndex];
        }

        public void OnNextPortrait()
        {
            _portraitIndex++;
            if (_portraitIndex > _portraits.Length - 1)
            {
                _portraitIndex = 0;
            }
            characterPortrait.sprite = _portraits[_portraitIndex];
        }

        public void OnPreviousClass()
        {
            _classIndex--;
            if (_classIndex < 0)
            {
                _classIndex = _classes.Length - 1;
            }
            classText.text = _classes[_classIndex].Name;
        }

        public void OnNextClass()
        {
            _classIndex++;
            if (_classIndex > _classes.Length - 1)
            {
                _classIndex = 0;
            }
            classText.text = _classes[_classIndex].Name;
        }

        public void OnNameChanged(string name)
        {
            okButton.interactable = !string.IsNullOrEmpty(name);
        }

        public void OnOkButton()
        {
            var unitTemplate = GameManager.Config.GetDefaultCharacterForClass(_classes[_classIndex].DatabaseID.ToString());
            var character = unitTemplate.GetCharacter(null);

            GameManager.State.Characters[0] = character;
            character.Inventory.Initialize();

            // Lowercasing first matters because ToTitleCase leaves all-caps words unchanged: "jOHN
            // DOE" becomes "john doe", then "John Doe".
            character.Name = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(nameField.text.ToLower());
            character.Portrait = _portraits[_portraitIndex];

            // Grants rank 1 of the first level-1 ability in the class's ability tree, if there is
            // one.
            var firstAbility = Database.Instance.GetEntries<CharacterAbility>().Where(a => a.Tree.Equals(character.Class.AbilityTree)).FirstOrDefault(a => a.Level == 1);
            if (firstAbility != null)
            {
                character.SetAbilityRank(firstAbility, 1);
            }

            // Max values are recomputed before Health is filled, so Health is set to the current
            // maximum.
            character.UpdateMaxShieldsAndHealth();
            character.Health = character.MaxHealth;

            var cg = GetComponent<CanvasGroup>();
            // The callback runs only after the 0.3 s fade finishes, and the panel is deactivated
            // after it.
            cg.DOFade(0.0f, 0.3f).OnComplete(() =>
            {
                _callback.SafeInvoke();
                gameObject.SetActive(false);
            });
        }

	}
}
