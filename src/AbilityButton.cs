/*
 * Drives one button in the ability grid, showing an ability's name, a row of rank dots and a pair
 * of add/remove card buttons. Initialize must run first, because it caches the card buttons that
 * ShowCardButtons uses and sends clicks to CrewUI's AbilityPanel. SetAbility redraws the button
 * from an ability and a rank, and ranks -1 and -2 are kept for specialization prompts. Pointer
 * enter and exit set a focus flag that SetAbility also reads, so the card buttons stay visible
 * after an upgrade while the pointer is still over the button.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derelicts
{
    public class AbilityButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color filledDotColor;
        public Color emptyDotColor;
        public Transform dotLayout;

        private CharacterAbility _ability;
        /// <summary>
        /// Rank -1 shows the choose-specialization prompt, -2 the locked prompt, and 0 hides the
        /// dots.
        /// </summary>
        private int _rank;
        private bool _isFocused;
        private Button _addCardButton;
        private Button _removeCardButton;

        public void Initialize()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                CrewUI.Instance.AbilityPanel.OnAbilityButton(this);
            });

            _addCardButton = transform.Find("CardButton+").GetComponent<Button>();
            _removeCardButton = transform.Find("CardButton-").GetComponent<Button>();
            ShowCardButtons(false);

            SetAbility(null, 0);
        }

        public void SetAbility(CharacterAbility ability, int rank, bool upgrade = false)
        {
            _ability = ability;
            _rank = rank;

            var name = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            // Both negative ranks return before the dots and card buttons are touched, so those
            // keep the state they had before.
            if (_rank == -1)
            {
                name.text = "CHOOSE SPECIALIZATION";
                return;
            }
            else if (_rank == -2)
            {
                name.text = "SPECIALIZATIONS\nUNLOCKED AT LEVEL 4";
                return;
            }

            // A null ability gives blank text, and ShortName is preferred over Name when it is
            // set.
            name.text = (ability == null) ? string.Empty :
                (!string.IsNullOrEmpty(ability.ShortName)) ? ability.ShortName : ability.Name;

            var namePos = (RectTransform)name.transform;
            // An unowned or empty slot hides the dots and card buttons and moves the name back to
            // the centre.
            if (ability == null || rank == 0)
            {
                dotLayout.gameObject.SetActive(false);
                ShowCardButtons(false);
                namePos.anchoredPosition = Vector2.zero;
            }
            else
            {
                // The name moves up 8 units to leave room for the dot row underneath.
                namePos.anchoredPosition = new Vector2(0f, 8f);
                // Dots past NumberOfRanks are hidden and the first rank dots are filled. For
                // example, with 5 child dots, NumberOfRanks 3 and rank 2, dots 0 and 1 are filled,
                // dot 2 is empty and dots 3 and 4 are hidden.
                for (int i = 0; i < dotLayout.childCount; i++)
                {
                    Transform dot = dotLayout.GetChild(i);
                    if (i >= ability.NumberOfRanks)
                    {
                        dot.gameObject.SetActive(false);
                    }
                    else
                    {
                        dot.gameObject.SetActive(true);
                        var img = dot.GetComponent<Image>();
                        img.color = (i < rank) ? filledDotColor : emptyDotColor;
                        // On an upgrade, only the newly filled dot (index rank-1, so index 1 when
                        // rank becomes 2) fades in from white and gives a scale punch.
                        if (upgrade && (i == rank-1))
                        {
                            img.DOColor(Color.white, 0.4f).From().SetEase(Ease.OutSine);
                            dot.DOPunchScale(new Vector3(1.2f, 1.2f, 1f), 0.4f).SetEase(Ease.OutQuart);
                        }
                    }
                }
                dotLayout.gameObject.SetActive(true);

                // The card buttons appear only while the pointer is over the button and the
                // ability has a card id.
                if (_isFocused && !string.IsNullOrEmpty(_ability.CardId) && (rank > 0))
                {
                    ShowCardButtons(true);
                }
                else
                {
                    ShowCardButtons(false);
                }
            }
        }

        public CharacterAbility GetAbility()
        {
            return _ability;
        }

        public int GetRank()
        {
            return _rank;
        }

        public void OnPointerEnter(PointerEventData data)
        {
            // Mouse hover is ignored while a controller is active, so the focus flag and the
            // details panel stay as they were.
            if (InputManager.HasInstance && InputManager.Instance.IsControllerActive)
            {
                return;
            }

            _isFocused = true;
            if (_ability != null)
            {
                CrewUI.Instance.ShowAbilityDetails(_ability, transform as RectTransform);

                if (!string.IsNullOrEmpty(_ability.CardId) && (_rank > 0))
                {
                    ShowCardButtons(true);
                }
                else
                {
                    ShowCardButtons(false);
                }
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (InputManager.HasInstance && InputManager.Instance.IsControllerActive)
            {
                return;
            }

            // Leaving the button always hides the details and the card buttons, even when no
            // ability is set.
            _isFocused = false;
            CrewUI.Instance.HideDetails();
            ShowCardButtons(false);
        }

        private void ShowCardButtons(bool show)
        {
            // Needs the buttons cached by Initialize; called earlier, these fields are still null.
            _addCardButton.gameObject.SetActive(show);
            _removeCardButton.gameObject.SetActive(show);
        }

        public void OnAddCardButton()
        {
            AudioManager.PlayUISound("Ability Button");
            // The card limit and the bounds are enforced by AbilityPanel.OnAddCard, not here.
            CrewUI.Instance.AbilityPanel.OnAddCard(this);
        }

        public void OnRemoveCardButton()
        {
            AudioManager.PlayUISound("Ability Button");
            CrewUI.Instance.AbilityPanel.OnRemoveCard(this);
        }

        public void SetInteractable(bool isInteractable)
        {
            // Looks up the Button on every call instead of caching it.
            var button = transform.GetComponent<Button>();
            button.interactable = isInteractable;
        }
    }
}
