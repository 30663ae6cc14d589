/*
 * One crew member's row on the healing screen, with portrait, health text and a heal or revive
 * button. A character at 0 health or below shows as unconscious with a dimmed portrait and costs
 * the flat revive fee. A wounded one costs healCostPerHP per missing point, and a full-health one
 * has no button. UpdateHealButtonStatus can be called again when credits change to re-check
 * affordability. AnimateHeal only animates the display and does not change the character's health.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Derelicts
{
  public class PatientRow : MonoBehaviour
  {
    public Image portrait;
    public TextMeshProUGUI healthText;
    public Button healButton;        
    public TextMeshProUGUI healButtonText;
    public Color greenTextColor;
    public Color redTextColor;
    public Color dimmedPortraitColor;

    Character _character;

    public void SetCharacter(Character character)
    {
      if (character == null)
      {
        portrait.color = Color.clear;
        healButton.gameObject.SetActive(false);
        healthText.color = Color.clear;
        _character = null;
        return;
      }
      _character = character;
      portrait.sprite = character.Portrait;
      if (character.Health <= 0)
      { 
        healthText.text = "Unconscious";
        portrait.color = dimmedPortraitColor;
      }
      else
      {
        healthText.text = string.Format("HEALTH: {0} / {1}", character.Health, character.MaxHealth);
        portrait.color = Color.white;
      }
      UpdateHealButtonStatus();
    }

    public void UpdateHealButtonStatus()
    {
      if (_character == null)
      {
        healButton.gameObject.SetActive(false);
        healthText.color = Color.clear;
      }
      else if (_character.Health == _character.MaxHealth)
      { 
        healthText.color = greenTextColor;
        healButton.gameObject.SetActive(false);
      }
      else 
      {
        healthText.color = redTextColor;
        // Cost is computed per label and again for the credit check; each call reads the
        // character's current health.
        if (_character.Health <= 0) healButtonText.text = string.Format("Revive: {0} cc", GetHealCost());
        else healButtonText.text = string.Format("Heal: {0} cc", GetHealCost());
        // With 40 credits and a cost of 50, the button stays visible but is dimmed to half alpha
        // and cannot be clicked.
        if (GetHealCost() > GameManager.State.Credits)
        {
          healButton.interactable = false;
          // The heal button needs a CanvasGroup for this alpha and for the fade in AnimateHeal.
          healButton.GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else
        {
          healButton.interactable = true;
          healButton.GetComponent<CanvasGroup>().alpha = 1f;
        }
        healButton.gameObject.SetActive(true);
      }
    }

    public void AnimateHeal()
    {
      healButton.interactable = false;
      healButton.GetComponent<CanvasGroup>().DOFade(0f, 0.3f);
      // A revived character's portrait alpha is brought to 1.
      if (_character.Health <= 0) portrait.DOFade(1f, 0.1f);
      // A local counter is tweened as an int up to MaxHealth: at 30/100 the text counts 30 to 100
      // over 1 s, then turns green.
      var currentHealth = _character.Health;
      DOTween.To(() => currentHealth, (int h) => {
          currentHealth = h;
          healthText.text = string.Format("HEALTH: {0} / {1}", currentHealth, _character.MaxHealth);
        }, _character.MaxHealth, 1f)
        .OnComplete(() => healthText.color = greenTextColor);
    }

    public int GetHealCost()
    {
      if (_character == null) return 0;
      int healCost = 0;
      // Revive is flat whatever the missing health. Otherwise, at 2 cc per point and 70 of 100
      // health, the cost is 60 cc.
      if (_character.Health <= 0) healCost = GameManager.Config.reviveCost;
      else healCost = GameManager.Config.healCostPerHP * (_character.MaxHealth - _character.Health);
      return healCost;
    }
  }
}
