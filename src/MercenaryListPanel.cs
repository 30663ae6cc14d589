/*
 * Shows the available mercenaries as a grid of portrait buttons sized to the layout, and hides
 * slots past the end of the list. Buttons are rebuilt only when the grid's slot count changes.
 * Selection is tracked by slot index and raised through OnMercenarySelected, with -1 when no slot
 * can be selected; MercenariesPanel reads that index as a position in its own list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
  public class MercenaryListPanel : MonoBehaviour 
  {
    public GameObject portraitButtonPrefab;
    public RectTransform layout;

    int _slotsPerPage;

    List<MercenaryButton> _portraitButtons;
    int _selectedButtonIndex;

    public event Action<int> OnMercenarySelected;

    public void SetMercenaries(List<UnitTemplate> mercs)
    {
      UpdateLayout();
      // Only the first _slotsPerPage mercenaries get a slot.
      for (int i = 0; i < _slotsPerPage; i++)
      {
        if (i >= mercs.Count)
        {
          _portraitButtons[i].SetVisible(false);
        }
        else
        {
          _portraitButtons[i].SetVisible(true);
          _portraitButtons[i].SetPortrait(mercs[i].portrait);
          _portraitButtons[i].IsSelected = false;
        }
      }
      // The selection is clamped after the list shrinks: with 3 entries, slot 2 selected and one
      // hired, it moves to slot 1. An empty list gives -1, which SelectMercenary forwards as
      // "nothing selected".
      int selectableCount = Math.Min(mercs.Count, _slotsPerPage);
      if (_selectedButtonIndex >= selectableCount) _selectedButtonIndex = selectableCount - 1;
      SelectMercenary(_selectedButtonIndex);
    }

    void UpdateLayout()
    {
      var gridLayoutGroup = layout.GetComponent<GridLayoutGroup>();
      int columns, rows;
      UIHelpers.CalculateGridLayoutDimensions(gridLayoutGroup, out columns, out rows, true);
      // Slot count is columns times rows of the grid as it currently fits, e.g. 4 × 2 gives 8
      // slots.
      _slotsPerPage = columns * rows;
      if (_portraitButtons == null || _portraitButtons.Count != _slotsPerPage)
      {
        _portraitButtons = new List<MercenaryButton>();
        // Old slots are destroyed before the new set is built, so the layout holds only current
        // buttons.
        foreach (Transform child in layout) Destroy(child.gameObject);
        for (int i = 0; i < _slotsPerPage; i++)
        {
          var slot = Instantiate(portraitButtonPrefab).transform;
          slot.SetParent(layout, false);
          _portraitButtons.Add(slot.GetComponent<MercenaryButton>());
          // Each lambda captures a copy of the loop index, so every slot reports its own number.
          var capturedIndex = i;
          slot.GetComponent<Button>().onClick.AddListener(() => SelectMercenary(capturedIndex));
        }
      }
    }

    void SelectMercenary(int index)
    {
      // The previous slot is deselected first, so at most one frame shows the selected colour.
      if (_selectedButtonIndex > -1) _portraitButtons[_selectedButtonIndex].IsSelected = false;
      if (index >= 0 && index < _portraitButtons.Count)
      {
        _portraitButtons[index].IsSelected = true;
        _selectedButtonIndex = index;
        OnMercenarySelected.SafeInvoke(index);
      }
      else
      {
        OnMercenarySelected.SafeInvoke(-1);
      }
    }
  }
}
