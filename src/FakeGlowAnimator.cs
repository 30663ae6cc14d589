/*
 * Pulses an Image's alpha with Perlin noise over time, keeping the image's starting RGB;
 * timeMultiplier sets how fast it changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
    public class FakeGlowAnimator : MonoBehaviour
    {
        public float timeMultiplier;

        Image _image;
        Color _color;

        void Awake()
        {
            _image = GetComponent<Image>();
            _color = _image.color;
        }

        void Update()
        {
            _image.color = new Color(_color.r, _color.g, _color.b, Mathf.PerlinNoise(Time.time * timeMultiplier, 0));
        }
    }
}
