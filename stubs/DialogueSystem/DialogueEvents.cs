// Stand-in for the Dialogue System's serializable UnityEvent types used by DialogueSystemEvents.
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    [System.Serializable]
    public class StringEvent : UnityEvent<string>
    {
    }

    [System.Serializable]
    public class StringIntEvent : UnityEvent<string, int>
    {
    }

    [System.Serializable]
    public class TransformEvent : UnityEvent<Transform>
    {
    }
}
