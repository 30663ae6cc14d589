/*
 * A pop-up box of details: an optional title, a rich-text body and a hand panel that callers fill
 * with cards (the crew screen's ability details). SetRightSide puts the box to the right or the
 * left of its anchor point and picks the matching connector; FixedWidth overrides the prefab's
 * width, 0 restores it. Show keeps the box inside the screen unless KeepOnScreen is off. Positions
 * are canvas positions from the bottom-left corner, as the callers compute them.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Derelicts
{
    public class DetailsPanel : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI details;
        public HandPanel handPanel;
        public GameObject leftConnector;
        public GameObject rightConnector;
        public float fadeDuration = 0.15f;

        private RectTransform _rt;
        private float _defaultWidth;
        /// <summary>
        /// Zero or less means the prefab's width, which was recorded as _defaultWidth, is used.
        /// </summary>
        private float _fixedWidth;
        private bool _rightSide = true;
        private bool _showConnector = true;

        public HandPanel HandPanel
        {
            get { return handPanel; }
        }

        public bool KeepOnScreen { get; set; } = true;

        public float FixedWidth
        {
            get { return _fixedWidth; }
            set
            {
                _fixedWidth = value;
                RectTransform rt = RT;
                // Only the width changes; the current height in sizeDelta is kept.
                rt.sizeDelta = new Vector2(value > 0f ? value : _defaultWidth, rt.sizeDelta.y);
            }
        }

        /// <summary>
        /// Caches the RectTransform and records the default width on first use. This lets
        /// FixedWidth and SetRightSide run before Awake has run, for example while the object is
        /// still inactive.
        /// </summary>
        private RectTransform RT
        {
            get
            {
                if (_rt == null)
                {
                    _rt = transform as RectTransform;
                    _defaultWidth = _rt.sizeDelta.x;
                }
                return _rt;
            }
        }

        private void Awake()
        {
            _rt = transform as RectTransform;
            _defaultWidth = _rt.sizeDelta.x;
        }

        public void SetDetails(string titleText, string detailsText)
        {
            if (title != null)
            {
                title.text = titleText ?? string.Empty;
                // A null or empty title hides the title object instead of showing a blank line.
                title.gameObject.SetActive(!string.IsNullOrEmpty(titleText));
            }
            details.text = detailsText ?? string.Empty;
        }

        public void SetItem(InventoryItem item)
        {
            if (item == null)
            {
                // A null item clears both texts, which also hides the title.
                SetDetails(null, null);
                return;
            }
            SetDetails(item.Name.ToUpper(), UIHelpers.GetItemDetailsText(item));
        }

        public void SetRightSide(bool rightSide)
        {
            _rightSide = rightSide;
            RectTransform rt = RT;
            // With pivot x at 0, anchoredPosition is the box's left edge, so the box grows to the
            // right of the anchor point. At 1 it grows to the left.
            rt.pivot = new Vector2(rightSide ? 0f : 1f, rt.pivot.y);
            UpdateConnectors();
        }

        public void ShowConnector(bool show)
        {
            _showConnector = show;
            UpdateConnectors();
        }

        public void Show()
        {
            gameObject.SetActive(true);
            // Clamping runs after activation and uses the position the caller has already set.
            if (KeepOnScreen)
            {
                ClampToScreen();
            }

            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                // The fade restarts from transparent on every Show, even if the box was already
                // visible.
                group.alpha = 0f;
                group.DOFade(1f, fadeDuration);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void UpdateConnectors()
        {
            if (leftConnector != null)
            {
                // The left connector sits on the box's left edge, which faces the anchor when the
                // box is on the right side. At most one connector is ever active.
                leftConnector.SetActive(_showConnector && _rightSide);
            }
            if (rightConnector != null)
            {
                rightConnector.SetActive(_showConnector && !_rightSide);
            }
        }

        private void ClampToScreen()
        {
            // Without a main camera the box is shown where it was placed, unclamped.
            if (Camera.main == null)
            {
                return;
            }

            RectTransform rt = RT;
            Vector2 screen = UIHelpers.ScaledResolution();
            Vector2 size = rt.sizeDelta;
            Vector2 pos = rt.anchoredPosition;

            // The edges are derived from the pivot. For example, with pivot x 0, pos.x 1800, width
            // 300 and a screen width of 1920, left is 1800 and the right edge is 2100. The box
            // then shifts by 180, giving pos.x 1620.
            float left = pos.x - rt.pivot.x * size.x;
            float bottom = pos.y - rt.pivot.y * size.y;
            // Only one edge per axis is corrected, so a box wider than the screen ends with its
            // left edge past 0.
            if (left < 0f)
            {
                pos.x -= left;
            }
            else if (left + size.x > screen.x)
            {
                pos.x -= left + size.x - screen.x;
            }
            if (bottom < 0f)
            {
                pos.y -= bottom;
            }
            else if (bottom + size.y > screen.y)
            {
                pos.y -= bottom + size.y - screen.y;
            }
            rt.anchoredPosition = pos;
        }
    }
}
