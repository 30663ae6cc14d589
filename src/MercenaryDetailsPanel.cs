/*
 * Shows one mercenary template's portrait, name, class, stats, per-mission payment and signup fee,
 * and raises OnHireMercenaryButton when hire is pressed. SetHireFail shows the failure message on
 * the signup-fee line and flashes the button frame red. SetDetails restores the frame colour
 * captured in Initialize, so Initialize must run first, and enables the Hire button again.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Derelicts
{
  public class MercenaryDetailsPanel : MonoBehaviour
  {
    public Image portrait;
    public TextMeshProUGUI characterName;
    public TextMeshProUGUI nickname;
    public TextMeshProUGUI characterClass;
    public TextMeshProUGUI level;
    public EquipmentStatsPanel statsPanel;
    public TextMeshProUGUI payment;
    public TextMeshProUGUI signupFee;
    public Image hireButtonFrame;

    Color _frameColor;

    public event Action OnHireMercenaryButton;

    public void Initialize()
    {
      _frameColor = hireButtonFrame.color;
    }

    public void EnableHireButton(bool enable)
    {
      // The Button is looked up among the frame's children on every call.
      var button = hireButtonFrame.GetComponentInChildren<Button>();
      button.interactable = enable;
    }

    public void SetDetails(UnitTemplate unit)
    {
      if (unit == null)
      {
        portrait.sprite = null;
        nickname.text = null;
        level.text = null;
        statsPanel.SetCharacter(null);
        payment.text = null;
        signupFee.text = null;
        EnableHireButton(false);
        return;
      }
      // A character is built from the template only to read its display values; it is not kept.
      var character = unit.GetCharacter(null);
      character.Inventory.Initialize();
      portrait.sprite = character.Portrait;
      characterName.text = string.Empty;
      nickname.text = character.Name;
      characterClass.text = character.Class.Name;
      level.text = "LEVEL 1";
      statsPanel.SetCharacter(character);
      payment.text = string.Format("PAYMENT PER MISSION: {0}cc", character.MissionCost);
      signupFee.text = string.Format("SIGNUP FEE: {0}cc", unit.hireCost);

      hireButtonFrame.color = _frameColor;
      EnableHireButton(true);
    }

    public void OnHireButton()
    {
      // MercenariesPanel subscribes to this event to run the hire.
      OnHireMercenaryButton.SafeInvoke();
    }

    public void SetHireFail(string text)
    { 
      hireButtonFrame.color = new Color(0.62f, 0f, 0f);
      // The frame tweens from dark red to red in 4 yoyo loops of 0.15 s. With an even loop count
      // it ends back at dark red after 0.6 s.
      hireButtonFrame.DOColor(Color.red, 0.15f)
        .SetLoops(4, LoopType.Yoyo);
      signupFee.text = text;
    }
  }
}
