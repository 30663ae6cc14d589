// Stand-in for UnityEngine.AudioSource: holds its settings and plays silently. Clips have no length here, so a
// one-shot sound ends as soon as it starts; a looping source plays until stopped.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip _clip;
        [SerializeField]
        private float _volume = 1f;
        [SerializeField]
        private float _pitch = 1f;
        [SerializeField]
        private bool _loop;
        [SerializeField]
        private float _panStereo;
        private bool _playing;

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return _pitch; }
            set { _pitch = value; }
        }

        public bool loop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        /// <summary>
        /// Left/right pan from -1 to 1.
        /// </summary>
        public float panStereo
        {
            get { return _panStereo; }
            set { _panStereo = Mathf.Clamp(value, -1f, 1f); }
        }

        public void Play()
        {
            _playing = true;
        }

        public void PlayDelayed(float delay)
        {
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }
    }
}
