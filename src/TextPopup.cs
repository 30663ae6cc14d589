/*
 * Floating text taken from a pool: Popup places, colours and sets the text, and an animated popup
 * rises by floatHeight over floatDuration, fades out over the second half and goes back to
 * ObjectPool once the rise ends.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace Derelicts
{
    public class TextPopup : MonoBehaviour
    {
        public float floatHeight;
        public float floatDuration;

        RectTransform _transform;
        TextMeshProUGUI _text;


        public string Text
        {
            set { _text.text = value; }
        }


        void Awake()
        {
            _transform = transform as RectTransform;
            _text = GetComponent<TextMeshProUGUI>();
        }



        public void Popup(string text, Color color, Vector2 position, bool animated = true)
        {
            _transform.anchoredPosition = position;
            _text.text = text;
            _text.color = color;

            // A non-animated popup stays where it was placed and is not freed here.
            if (animated)
            {
                _transform.DOAnchorPosY(position.y + floatHeight, floatDuration).SetEase(Ease.OutQuad).OnComplete(() => ObjectPool.FreeObject(gameObject));
                _text.DOFade(0f, floatDuration * 0.5f).SetDelay(floatDuration * 0.5f);
            }
        }
    }
}
