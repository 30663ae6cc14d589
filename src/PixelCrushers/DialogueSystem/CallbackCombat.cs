/*
 * Declares callbacks taking the Usable that was selected or deselected.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate void SelectedUsableObjectDelegate(Usable usable);
    public delegate void DeselectedUsableObjectDelegate(Usable usable);
}
