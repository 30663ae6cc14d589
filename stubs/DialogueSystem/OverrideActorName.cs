// Stand-in for the Dialogue System's OverrideActorName: the name a participant shows instead of its actor's.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class OverrideActorName : MonoBehaviour
    {
        public string overrideName;
    }
}
