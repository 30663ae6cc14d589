/*
 * Registers the click listener only while the component is enabled and plays the chosen clip on
 * the UI mixer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    // Plays the UI sound of the configured type, or a custom sound, when the button is clicked
    [RequireComponent(typeof(Button))]
    public class ButtonSound : MonoBehaviour
    {
        public string soundType;
        public AudioClip customSound;

        private int _typeHash;

        private void Start()
        {
            // Hashed once here, so every click passes an int key rather than the string; changing
            // soundType after Start does not change which sound is looked up.
            _typeHash = soundType.GetHashCode();
        }
        
        private void OnEnable()
        {
            GetComponent<Button>().onClick.AddListener(PlaySound);
        }

        private void OnDisable()
        {
            GetComponent<Button>().onClick.RemoveListener(PlaySound);
        }

        private void PlaySound()
        {
            // A custom clip takes precedence, and the hash lookup runs only when none is set.
            var clip = customSound != null ? customSound : AudioManager.GetUISound(_typeHash);
            
            if (clip == null)
            {
                Debug.LogWarning("Missing button sound for " + gameObject.name);
                return;
            }

            AudioManager.Instance.Play(clip, AudioMixerType.UI, null, false, 1f);
        }
    }
}
