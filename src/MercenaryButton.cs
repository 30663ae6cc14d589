/*
 * A portrait slot in the mercenary list: the frame colour marks selection, and hiding the slot
 * clears both images and disables the Button on the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
  public class MercenaryButton : MonoBehaviour
  {
    public Image frame;
    public Image portrait;
    public Color unselectedFrameColor;
    public Color selectedFrameColor;

    Button _button;
    bool _isSelected;

    public bool IsSelected 
    {
      get { return _isSelected; }
      set 
      { 
        _isSelected = value;
        frame.color = _isSelected ? selectedFrameColor : unselectedFrameColor;
      }
    }

    void Awake()
    {
      // The Button sits on the frame object, not on this one, and SetVisible needs Awake to have
      // run.
      _button = frame.GetComponent<Button>(); 
    }

    public void SetVisible(bool visible)
    {
      if (visible)
      {
        _button.interactable = true;
        frame.color = unselectedFrameColor;
        portrait.color = Color.white;
      }
      else
      {
        // Hiding resets the flag directly instead of through IsSelected, so the frame stays clear
        // rather than taking the unselected colour.
        _isSelected = false;
        _button.interactable = false;
        frame.color = Color.clear;
        portrait.color = Color.clear;
      }
    }

    public void SetPortrait(Sprite portraitSprite)
    {
      portrait.sprite = portraitSprite;
    }
  }
}
