/*
 * Editor-creatable asset holding a list of entries, each pairing a sound type name with the clip
 * to play for it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    [CreateAssetMenu(menuName = "Derelicts/UI Sound Library")]
    public class UISoundLibrary : ScriptableObject
    {
        [System.Serializable]
        public class UISound
        {
            public string soundType;
            public AudioClip sound;
        }

        public List<UISound> buttonSounds = new List<UISound>();
    }
}
