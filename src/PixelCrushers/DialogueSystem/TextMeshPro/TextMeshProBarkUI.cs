/*
 * Declares a callback that receives the TextMeshProBarkUI it concerns.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.DialogueSystem.TextMeshPro
{
    public delegate void BarkUIDelegate(TextMeshProBarkUI barkUI);
}
