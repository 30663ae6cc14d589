/*
 * Plays the game's sounds: UI sounds looked up by type name in the UISoundLibrary, one-shot clips
 * on a ring of effect sources, database AudioAssets from the comic panel sound folder (with their
 * volume, pitch, pan and repeats) and music cross-faded between two sources. UI sound types are
 * keyed by the hash of their name, the key ButtonSound computes once in Start. When the scene has
 * no AudioManager one is created on first use, and it takes its library from Resources.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Derelicts
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Resources path of the library used when none is set in the inspector.
        /// </summary>
        public const string UISoundLibraryPath = "Audio/UISoundLibrary";

        public UISoundLibrary uiSoundLibrary;
        public int effectSourceCount = 16;
        public float effectsVolume = 1f;
        public float uiVolume = 1f;
        public float musicVolume = 1f;

        private static AudioManager _instance;
        private static HashSet<string> _missingUISounds = new HashSet<string>();

        private Dictionary<int, AudioClip> _uiSounds;
        private Dictionary<string, AudioClip> _assetClips = new Dictionary<string, AudioClip>();
        private List<AudioSource> _effectSources = new List<AudioSource>();
        private int _nextEffectSource;
        private AudioSource[] _musicSources = new AudioSource[2];
        private Tweener[] _musicTweens = new Tweener[2];
        private int _currentMusicSource;

        public static AudioManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AudioManager>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                    }
                }
                return _instance;
            }
        }

        public static void PlayUISound(string name)
        {
            AudioClip clip = GetUISound(name.GetHashCode());
            if (clip == null)
            {
                // Each missing type is reported once, not on every click.
                if (_missingUISounds.Add(name))
                {
                    Debug.LogWarning("Missing UI sound " + name);
                }
                return;
            }
            Instance.Play(clip, AudioMixerType.UI, null, false, 1f);
        }

        public static AudioClip GetUISound(int typeHash)
        {
            Dictionary<int, AudioClip> sounds = Instance.GetUISounds();
            AudioClip clip;
            return sounds.TryGetValue(typeHash, out clip) ? clip : null;
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
            for (int i = 0; i < _musicTweens.Length; i++)
            {
                if (_musicTweens[i] != null && _musicTweens[i].IsActive())
                {
                    _musicTweens[i].Kill();
                }
            }
        }

        public AudioSource Play(AudioClip clip, AudioMixerType mixer, Vector3? position, bool loop, float volume)
        {
            if (clip == null)
            {
                return null;
            }

            AudioSource source = NextEffectSource();
            SetupSource(source, clip, mixer, volume);
            source.loop = loop;
            if (position.HasValue)
            {
                source.transform.position = position.Value;
            }
            source.Play();
            return source;
        }

        public AudioSource PlayDelayed(AudioClip clip, AudioMixerType mixer, float delay, Vector3 position)
        {
            if (clip == null)
            {
                return null;
            }

            AudioSource source = NextEffectSource();
            SetupSource(source, clip, mixer, 1f);
            source.loop = false;
            source.transform.position = position;
            source.PlayDelayed(delay);
            return source;
        }

        /// <summary>
        /// Plays a database sound; an asset set to repeat plays RepeatCount times, RepeatInterval
        /// seconds apart. A volume or pitch of 0 in the data means the default of 1.
        /// </summary>
        public void PlayAsset(AudioAsset asset, Vector3 position, float delay, float pan)
        {
            if (asset == null)
            {
                return;
            }

            AudioClip clip = LoadAssetClip(asset);
            if (clip == null)
            {
                return;
            }

            int count = asset.AutoRepeat ? Mathf.Max(asset.RepeatCount, 1) : 1;
            for (int i = 0; i < count; i++)
            {
                AudioSource source = PlayDelayed(clip, asset.Mixer, delay + i * asset.RepeatInterval, position);
                source.volume = (asset.Volume > 0f ? asset.Volume : 1f) * MixerVolume(asset.Mixer);
                source.pitch = asset.Pitch > 0f ? asset.Pitch : 1f;
                source.panStereo = Mathf.Clamp(asset.Pan + pan, -1f, 1f);
            }
        }

        /// <summary>
        /// Cross-fades to a random clip of the list over fade seconds. A different clip than the
        /// one playing is chosen when the list has more than one; an empty list fades the music
        /// out.
        /// </summary>
        public void PlayRandomMusic(AudioClip[] clips, float fade)
        {
            AudioSource current = _musicSources[_currentMusicSource];

            List<AudioClip> candidates = new List<AudioClip>();
            if (clips != null)
            {
                foreach (AudioClip c in clips)
                {
                    if (c != null)
                    {
                        candidates.Add(c);
                    }
                }
            }
            if (candidates.Count > 1 && current != null && current.clip != null)
            {
                candidates.Remove(current.clip);
            }

            if (current != null)
            {
                FadeMusic(_currentMusicSource, 0f, fade, true);
            }

            if (candidates.Count == 0)
            {
                return;
            }

            _currentMusicSource = 1 - _currentMusicSource;
            AudioSource next = GetMusicSource(_currentMusicSource);
            next.clip = candidates[Random.Range(0, candidates.Count)];
            next.loop = true;
            next.pitch = 1f;
            next.panStereo = 0f;
            next.volume = 0f;
            next.Play();
            FadeMusic(_currentMusicSource, musicVolume, fade, false);
        }

        private void FadeMusic(int index, float target, float duration, bool stopAtEnd)
        {
            AudioSource source = _musicSources[index];
            if (_musicTweens[index] != null && _musicTweens[index].IsActive())
            {
                _musicTweens[index].Kill();
            }
            _musicTweens[index] = DOTween.To(() => source.volume, v => source.volume = v, target, duration).OnComplete(() => {
                _musicTweens[index] = null;
                if (stopAtEnd)
                {
                    source.Stop();
                }
            });
        }

        private AudioSource GetMusicSource(int index)
        {
            if (_musicSources[index] == null)
            {
                GameObject sourceObject = new GameObject("Music" + index);
                sourceObject.transform.SetParent(transform, false);
                _musicSources[index] = sourceObject.AddComponent<AudioSource>();
            }
            return _musicSources[index];
        }

        private AudioSource NextEffectSource()
        {
            // Sources are reused in turn; the oldest sound is cut off when all of them are busy.
            if (_effectSources.Count < Mathf.Max(effectSourceCount, 1))
            {
                GameObject sourceObject = new GameObject("Effect" + _effectSources.Count);
                sourceObject.transform.SetParent(transform, false);
                AudioSource created = sourceObject.AddComponent<AudioSource>();
                _effectSources.Add(created);
                return created;
            }

            AudioSource source = _effectSources[_nextEffectSource];
            _nextEffectSource = (_nextEffectSource + 1) % _effectSources.Count;
            source.Stop();
            return source;
        }

        private void SetupSource(AudioSource source, AudioClip clip, AudioMixerType mixer, float volume)
        {
            source.clip = clip;
            source.volume = volume * MixerVolume(mixer);
            source.pitch = 1f;
            source.panStereo = 0f;
        }

        private float MixerVolume(AudioMixerType mixer)
        {
            switch (mixer)
            {
                case AudioMixerType.UI:
                    return uiVolume;
                case AudioMixerType.Effects:
                    return effectsVolume;
                default:
                    return 1f;
            }
        }

        private AudioClip LoadAssetClip(AudioAsset asset)
        {
            string path = asset.GetResourcePath();
            AudioClip clip;
            if (!_assetClips.TryGetValue(path, out clip))
            {
                clip = Resources.Load<AudioClip>(path);
                if (clip == null)
                {
                    Debug.LogWarning("Sound not found: " + path);
                }
                // A missing clip is remembered too, so it is reported only once.
                _assetClips[path] = clip;
            }
            return clip;
        }

        private Dictionary<int, AudioClip> GetUISounds()
        {
            if (_uiSounds == null)
            {
                _uiSounds = new Dictionary<int, AudioClip>();
                if (uiSoundLibrary == null)
                {
                    uiSoundLibrary = Resources.Load<UISoundLibrary>(UISoundLibraryPath);
                }
                if (uiSoundLibrary != null)
                {
                    foreach (UISoundLibrary.UISound sound in uiSoundLibrary.buttonSounds)
                    {
                        if (!string.IsNullOrEmpty(sound.soundType))
                        {
                            _uiSounds[sound.soundType.GetHashCode()] = sound.sound;
                        }
                    }
                }
            }
            return _uiSounds;
        }
    }
}
