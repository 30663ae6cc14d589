/*
 * Sets up a TextMeshPro speech bubble whose frame size comes from layout groups rather than manual
 * measurement. SetText hides the bubble and anchors the layout container to the left, centre or
 * right of the top edge. It then applies the text, alignment and colour. FinalizeLayout reads the
 * resulting frame size, shifts the container, places or hides the tail and returns the total size.
 * It must therefore run after SetText, once layout has updated. Show positions the bubble and
 * scales it in from zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Derelicts
{
    public class TMPSpeechBubble : MonoBehaviour
    {
        public bool flipVertical;
        public Vector2 Margins { get; set; }

        private RectTransform _layoutRT;
        private RectTransform _frameRT;
        private TextMeshProUGUI _text;
        private Image _bg;
        private Image _tail;
        /// <summary>
        /// SetText stores this so FinalizeLayout can choose the tail placement.
        /// </summary>
        private TextAnchor _alignment;

        #region Mono Methods

        private void Awake()
        {
            _layoutRT = (RectTransform)transform.GetChild(0);
            _frameRT = (RectTransform)_layoutRT.GetChild(0);
            _bg = _frameRT.GetComponent<Image>();
            _text = _frameRT.GetChild(0).GetComponent<TextMeshProUGUI>();
            _tail = transform.GetChild(1).GetComponent<Image>();
        }

        #endregion

        public void SetMaxWidth(float width)
        {
        }

        public void SetText(string text, TextAnchor alignment, Color bgColor)
        {
            GetComponent<CanvasGroup>().alpha = 0;
            _alignment = alignment;
            // The pivot y is 1 when the bubble is flipped and 0 otherwise.
            var flip = flipVertical ? 1f : 0f;
            switch (alignment)
            {
                case TextAnchor.MiddleLeft:
                    _layoutRT.anchorMin = new Vector2(0, 1);
                    _layoutRT.pivot = new Vector2(0, flip);
                    break;
                case TextAnchor.MiddleCenter:
                    _layoutRT.anchorMin = new Vector2(0.5f, 1);
                    _layoutRT.pivot = new Vector2(0.5f, flip);
                    break;
                case TextAnchor.MiddleRight:
                    _layoutRT.anchorMin = new Vector2(1, 1);
                    _layoutRT.pivot = new Vector2(1, flip);
                    break;
            }
            // Matching anchorMax makes a point anchor. Alignments other than the three middle ones
            // keep whatever anchors were set before.
            _layoutRT.anchorMax = _layoutRT.anchorMin;
            _text.text = text;
            _text.alignment = AlignmentToTMP(alignment);
            _bg.color = bgColor;
            _frameRT.GetComponent<VerticalLayoutGroup>().childAlignment = alignment;

            var vLayout = _layoutRT.GetComponent<VerticalLayoutGroup>();
            vLayout.childAlignment = alignment;
            Margins = new Vector2(vLayout.padding.left + vLayout.padding.right, vLayout.padding.top + vLayout.padding.bottom);
        }

        public Vector2 FinalizeLayout()
        {
            var size = _frameRT.sizeDelta;
            // Either way, the container's top lands on the anchor line when its height matches the
            // frame's. Flipped, a top pivot does this at 0. Unflipped, a bottom pivot is shifted
            // down by the frame height, so 80 becomes -80.
            _layoutRT.anchoredPosition = new Vector2(_layoutRT.anchoredPosition.x, flipVertical ? 0 : -size.y);

            if (_alignment == TextAnchor.MiddleCenter)
            {
                _tail.enabled = false;
                return size;
            }
            _tail.enabled = true;
            var tr = (RectTransform)_tail.transform;
            var s = tr.sizeDelta;
            var flip = tr.GetComponent<UIFlippable>();

            Vector2 tp;
            if (_alignment == TextAnchor.MiddleLeft)
            {
                // The tail sits a quarter of its width in from the container's left or right edge.
                // A 40-wide tail on a 300-wide container lands at 10 or 290.
                tp.x = s.x / 4;
                flip.Horizontal = true;
            }
            else
            {
                tp.x = _layoutRT.sizeDelta.x - s.x / 4;
                flip.Horizontal = false;
            }

            if (flipVertical)
            {
                // Flipped, the tail rises above the top by half its height less 11. Unflipped, it
                // drops that far below the frame's bottom. A 30-high tail gives 4 or -size.y - 4.
                tp.y = (s.y / 2) - 11;
                flip.Vertical = true;
            }
            else
            {
                tp.y = -size.y - ((s.y / 2) - 11);
                flip.Vertical = false;
            }
            tr.anchoredPosition = tp;
            // The returned height includes the tail's full height so callers leave room for it.
            // Centred bubbles return the frame size alone.
            size.y += tr.sizeDelta.y;
            return size;
        }

        public void Show(Vector2 position)
        {
            var rt = (RectTransform)transform;
            rt.anchoredPosition = position;
            GetComponent<CanvasGroup>().alpha = 1;
            rt.localScale = Vector3.zero;
            rt.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
        }

        #region Implementation

        private TextAlignmentOptions AlignmentToTMP(TextAnchor alignment)
        {
            // Alignments other than the three middle ones fall back to baseline flush.
            var tmpAnchor = TextAlignmentOptions.BaselineFlush;
            switch (alignment)
            {
                case TextAnchor.MiddleLeft: tmpAnchor = TextAlignmentOptions.MidlineLeft; break;
                case TextAnchor.MiddleCenter: tmpAnchor = TextAlignmentOptions.MidlineGeoAligned; break;
                case TextAnchor.MiddleRight: tmpAnchor = TextAlignmentOptions.MidlineRight; break;
            }
            return tmpAnchor;
        }

        #endregion
    }
}
