// Stand-in for the Dialogue System's bark UI base: BarkStarter hands it the line to bark.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public abstract class AbstractBarkUI : MonoBehaviour
    {
        /// <summary>Shows a bark line; this base only logs it.</summary>
        public virtual void Bark(Subtitle subtitle)
        {
            Debug.Log("Dialogue System: bark: " + (subtitle != null && subtitle.formattedText != null ? subtitle.formattedText.text : string.Empty));
        }
    }
}
