/*
 * Spawns glowing streaks that drift along the edges of the panel this component sits on. Start
 * measures the panel and spawns one streak, and Update may spawn another each frame. Each streak
 * is reused from a pool or instantiated, placed on a random edge, and tweened along it for
 * effectDuration while its alpha fades in and out. A streak returns to the pool when its fade
 * completes or when the component is disabled.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{

    public class AnimatedPanelBorder : MonoBehaviour
    {
        public GameObject effectPrefab;
        /// <summary>
        /// Percent chance per frame: 2 means Random.value &lt; 0.02, roughly one spawn every 50
        /// frames.
        /// </summary>
        public float effectFrequency;
        public Vector2 effectSize;
        [Tooltip("Panel widths / second")]
        public float effectSpeed;
        public float effectDuration;

        private RectTransform _panel;
        private Vector2 _panelSize;
        private Vector2 _panelStartRange;

        private Color _effectColor;
        private Queue<RectTransform> _effectPool;
        private List<RectTransform> _activeEffects;

        //---------------------------------------------------------------------

        private void OnValidate()
        {
            // In the editor, zero values are replaced with 1 so travel distances and tween times
            // computed from them are not zero.
            if (effectSpeed == 0) effectSpeed = 1;
            if (effectDuration == 0) effectDuration = 1;
        }

        private void Awake()
        {
            _panel = transform as RectTransform;
            _effectPool = new Queue<RectTransform>();
            _activeEffects = new List<RectTransform>();
            // The prefab colour is read once; its alpha is the peak each streak fades up to.
            _effectColor = effectPrefab.GetComponent<Image>().color;
        }

        private void Start()
        {
            _panelSize = _panel.GetRectTransformSize();
            // Panel size minus the distance a streak travels in one duration. Width 400, speed
            // 0.5, duration 1 gives travel 200 and range 200, which later caps the travel
            // distance.
            _panelStartRange = new Vector2(
                _panelSize.x - effectSpeed * _panelSize.x * effectDuration, 
                _panelSize.y - effectSpeed * _panelSize.y * effectDuration);
            SpawnEffect();
        }

        private void OnDisable()
        {
            // Iterates backwards because FreeEffect removes entries from _activeEffects.
            for (int i = _activeEffects.Count - 1; i >= 0; i--)
            {
                // Kills without completing, so the fade's OnComplete does not call FreeEffect a
                // second time.
                DOTween.Kill(_activeEffects[i].GetComponent<Image>(), false);
                DOTween.Kill(_activeEffects[i], false);
                FreeEffect(_activeEffects[i]);
            }
        }

        private void Update()
        {
            if (Random.value < effectFrequency / 100.0f)
            {
                SpawnEffect();
            }
        }

        private void SpawnEffect()
        {
            RectTransform effect;
            if (_effectPool.Count == 0)
            {
                effect = Instantiate(effectPrefab).transform as RectTransform;
            }
            else
            {
                effect = _effectPool.Dequeue();
                effect.gameObject.SetActive(true);
            }
            _activeEffects.Add(effect);
            effect.SetParent(_panel, false);
            // As the first sibling, the streak draws behind the panel's other children.
            effect.SetAsFirstSibling();

            // Edges 0 and 2 give horizontal streaks at y 0 or at panel height minus streak height.
            // Edges 1 and 3 give rotated streaks at the right or left side.
            int edge = Random.Range(0, 4);
            float direction = Random.value < 0.5f ? -1 : 1;

            // Left / Right 
            if (edge == 0 || edge == 2)
            {
                effect.rotation = Quaternion.identity;
                float posRange = _panelSize.x - effectSize.x;
                effect.anchoredPosition = new Vector2(Random.Range(posRange, _panelSize.x - posRange), 
                    edge == 0 ? 0 : _panelSize.y - effectSize.y);
                effect.sizeDelta = effectSize;

                // If the end point would pass an edge, the direction flips. Width 400, streak
                // width 40, x 380, distance 200 rightward would reach 580, beyond 380, so the
                // streak moves left to 180.
                float distance = Mathf.Min(_panelSize.x * effectSpeed * effectDuration, _panelStartRange.x);
                if (effect.anchoredPosition.x + distance * direction < effectSize.x / 2 ||
                    effect.anchoredPosition.x + distance * direction > _panelSize.x - effectSize.x / 2)
                {
                    direction = -direction;
                }

                effect.DOAnchorPosX(effect.anchoredPosition.x + distance * direction, effectDuration).SetEase(Ease.InOutSine);
            }
            // Top / Bottom
            else
            {
                // The -90 degree rotation makes the streak's width run vertically along the side
                // edge.
                effect.rotation = Quaternion.Euler(0, 0, -90);
                effect.anchoredPosition = new Vector2(edge == 1 ? _panelSize.x - effectSize.y : 0,
                    Random.Range(effectSize.x, _panelSize.y));
                effect.sizeDelta = effectSize;

                float distance = Mathf.Min(_panelSize.y * effectSpeed * effectDuration, _panelStartRange.y);
                if (effect.anchoredPosition.y + distance * direction < effectSize.x ||
                    effect.anchoredPosition.y + distance * direction > _panelSize.y)
                {
                    direction = -direction;
                }

                effect.DOAnchorPosY(effect.anchoredPosition.y + distance * direction, effectDuration).SetEase(Ease.InOutSine);
            }

            Image image = effect.GetComponent<Image>();
            image.color = new Color(_effectColor.r, _effectColor.g, _effectColor.b, 0);
            // Two yoyo loops of half the duration each fade in to the prefab colour and back out
            // over effectDuration. The streak then returns to the pool.
            image.DOColor(_effectColor, effectDuration / 2).SetEase(Ease.InOutSine)
                .SetLoops(2, LoopType.Yoyo)
                .OnComplete(() => FreeEffect(effect));
        }

        /// <summary>
        /// Deactivates the streak, drops it from the active list and queues it so SpawnEffect
        /// reuses it.
        /// </summary>
        private void FreeEffect(RectTransform effect)
        {
            effect.gameObject.SetActive(false);
            _activeEffects.Remove(effect);
            _effectPool.Enqueue(effect);

        }
    }
}
