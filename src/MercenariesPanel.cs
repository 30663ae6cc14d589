/*
 * Lists the mercenaries still open for hire, runs the hire, and plays the splash that confirms it.
 * Initialize keeps each template whose Dialogue System variable "MercenaryHired_<unitName>" is
 * false, then subscribes to the list and details panels, so it must run before UpdateContents or
 * any click. A list selection is forwarded here as an index into _mercenaries, and this panel
 * passes the matching template to the details panel. A hire checks credits and crew size, builds
 * and adds the character, sets the variable, and removes the template. A coroutine then holds the
 * splash on screen and refreshes the list before the button is re-enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace Derelicts
{
  public class MercenariesPanel : MonoBehaviour 
  {
    public MercenaryListPanel listPanel;
    public MercenaryDetailsPanel detailsPanel;
    public GameObject hiredSplashPrefab;
    public float hireAnimationDuration;
    public float waitAfterHireAnimation;

    public UnitTemplate[] mercenaries;

    /// <summary>
    /// Unhired templates, kept in the same order as the list panel's slots, so a slot index maps
    /// directly to an entry here.
    /// </summary>
    List<UnitTemplate> _mercenaries;
    /// <summary>
    /// Index into _mercenaries of the template shown in the details panel; it stays at 0 until the
    /// first selection arrives.
    /// </summary>
    int _selectedMercenary;

    /// <summary>
    /// Non-null while a hire splash is on screen, and OnMercenaryHireButton returns early while it
    /// is set.
    /// </summary>
    Transform _hiredSplash;
    Coroutine _splashRoutine;

    public void Initialize()
    {
      _mercenaries = new List<UnitTemplate>();
      foreach (var merc in mercenaries)
      {
        // The same variable name is written on hire, so a hired mercenary is left out on later
        // Initialize calls.
        var dialogueVar = string.Format ("MercenaryHired_{0}", merc.unitName);
        Debug.Log("merc " + merc.unitName + " " + dialogueVar + " " + DialogueLua.GetVariable(dialogueVar).AsBool);
        if (!DialogueLua.GetVariable (dialogueVar).AsBool) _mercenaries.Add(merc);
      }
      listPanel.OnMercenarySelected += OnMercenarySelectButton;
      detailsPanel.Initialize();
      detailsPanel.OnHireMercenaryButton += OnMercenaryHireButton;
    } 


    void OnDisable()
    {
      // If the panel is disabled mid-animation, the splash is destroyed here. Otherwise a leftover
      // _hiredSplash would block every later hire.
      if (_splashRoutine != null)
      {
        StopCoroutine(_splashRoutine);
        Destroy(_hiredSplash.gameObject);
        _hiredSplash = null;
        _splashRoutine = null;
      }
    }

    public void UpdateContents()
    {
      listPanel.SetMercenaries(_mercenaries);
    }

    void OnMercenarySelectButton(int index)
    {
      // The list panel sends -1 when nothing is selectable, which clears the details panel.
      if (index < 0 || index >= _mercenaries.Count)
      {
        detailsPanel.SetDetails(null);
        return;
      }
      detailsPanel.SetDetails(_mercenaries[index]);
      _selectedMercenary = index;
    }

    void OnMercenaryHireButton()
    {
      if (_hiredSplash != null || _selectedMercenary < 0 || _selectedMercenary >= _mercenaries.Count) return;
      detailsPanel.EnableHireButton(false);
      // Credits are checked first, so when both checks fail the player sees NOT ENOUGH CREDITS;
      // the crew cap is 3 characters.
      if (GameManager.State.Credits < _mercenaries[_selectedMercenary].hireCost) detailsPanel.SetHireFail ("NOT ENOUGH CREDITS");
      else if (GameManager.State.Characters.Count >= 3) detailsPanel.SetHireFail ("CREW FULL");
      else
      {
        GameManager.State.UseCredits(_mercenaries[_selectedMercenary].hireCost, true);
        var newCharacter = _mercenaries[_selectedMercenary].GetCharacter(null);
        newCharacter.Inventory.Initialize();
        if (newCharacter.Class != null)
        {
          // Use the default look of the unit class
          var defaultUnit = GameManager.Config.GetDefaultCharacterForClass(newCharacter.Class.DatabaseID.ToString());
          newCharacter.UnitView = defaultUnit.unitView;
          newCharacter.CharacterMap = defaultUnit.characterMap;

          // Unlock the first ability
          var abilities = Database.Instance.GetEntries<CharacterAbility>().Where(a => a.Tree.Equals(newCharacter.Class.AbilityTree));
          var firstAbility = abilities.FirstOrDefault(a => a.Level == 1);
          if (firstAbility != null) newCharacter.SetAbilityRank(firstAbility, 1);
        }

        GameManager.State.Characters.Add(newCharacter);
        var dialogueVar = string.Format ("MercenaryHired_{0}", _mercenaries[_selectedMercenary].unitName);
        DialogueLua.SetVariable (dialogueVar, true);
        // Later entries shift down by one, so the selected index now names the next template. The
        // list refresh after the splash clamps the selection and re-sends it.
        _mercenaries.RemoveAt(_selectedMercenary);
        _hiredSplash = Instantiate(hiredSplashPrefab).transform;
        _hiredSplash.SetParent(transform, false);
        _hiredSplash.position = detailsPanel.transform.position;
        // The splash starts at 2.5x scale and transparent, then shrinks to 1x while fading in over
        // hireAnimationDuration.
        _hiredSplash.localScale = new Vector3(2.5f, 2.5f, 1f);
        _hiredSplash.DOScale(new Vector3(1f, 1f, 1f), hireAnimationDuration)
          .SetEase(Ease.InQuad);
        var group = _hiredSplash.GetComponent<CanvasGroup>();
        group.alpha = 0f;
        group.DOFade(1f, hireAnimationDuration)
          .SetEase(Ease.InQuad);
        _splashRoutine = StartCoroutine(WaitForSplash());
      }
    }

    /// <summary>
    /// Total time is hireAnimationDuration plus waitAfterHireAnimation; with 0.5 and 1.0, the list
    /// refreshes and the button comes back after 1.5 s.
    /// </summary>
    IEnumerator WaitForSplash()
    {
      yield return new WaitForSeconds(hireAnimationDuration);
      detailsPanel.transform.DOPunchPosition(new Vector3(10f, 10f, 0f), 0.5f, 10, 1f, false);
      yield return new WaitForSeconds(waitAfterHireAnimation);
      Destroy(_hiredSplash.gameObject);
      _hiredSplash = null;
      // The list is refreshed only now, so the hired portrait stays in its slot until the splash
      // is gone.
      UpdateContents();
      _splashRoutine = null;
      detailsPanel.EnableHireButton(true);
    }
  }
}
