/*
 * Shows one status-effect icon with an entry animation, position tweens and a duration marker
 * whose height reflects the turns left. Pointer enter and exit are reported through OnHover with
 * the icon and a flag. The Icon and DurationIcon properties store a sprite and apply it to the
 * matching Image at once.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

namespace Derelicts
{
    /// <summary>
    /// Represents an icon in the unit status effect list.
    /// </summary>
    public class StatusIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Image icon;
        public Image durationIcon;
        public float durationBaseY;
        public float durationStepY;

        private RectTransform _rt;

        private Sprite _icon;
        private Sprite _durationIcon;

        public event Action<StatusIcon, bool> OnHover;

        public Sprite Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                icon.sprite = _icon;
            }
        }

        public Sprite DurationIcon
        {
            get { return _durationIcon; }
            set
            {
                _durationIcon = value;
                durationIcon.sprite = _durationIcon;
            }
        }

        private void Awake()
        {
            _rt = (RectTransform)transform;
        }

        public void Show(Vector2 pos)
        {
            durationIcon.enabled = false;

            _rt.anchoredPosition = pos;

            icon.transform.localScale = new Vector3(1.5f,1.5f, 1f);
            // The duration marker is hidden while the icon scales from 1.5 to 1 and comes back
            // when the scale tween completes.
            icon.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.InQuad).OnComplete(() => { durationIcon.enabled = true; });
            // From() plays the fade from alpha 0 up to the current alpha.
            icon.DOFade(0f, 0.3f).SetEase(Ease.OutCubic).From();
        }

        public void Move(Vector2 pos)
        {
            _rt.DOAnchorPos(pos, 0.3f).SetEase(Ease.InOutQuad);
        }

        public void SetDuration(int turns)
        {
            // Zero or negative turns hide the marker.
            if (turns <= 0)
            {
                durationIcon.enabled = false;
                return;
            }

            durationIcon.enabled = true;
            RectTransform rt = durationIcon.transform as RectTransform;

            // Clamped at 3, so 5 turns put the marker at the same height as 3: durationBaseY + 3 *
            // durationStepY.
            int offset = Mathf.Min(turns, 3);
            rt.anchoredPosition = new Vector2(0, durationBaseY + (offset * durationStepY));
        }

        public void OnPointerEnter(PointerEventData data)
        {
            OnHover.SafeInvoke(this, true);
        }

        public void OnPointerExit(PointerEventData data)
        {
            OnHover.SafeInvoke(this, false);
        }
    }
}
