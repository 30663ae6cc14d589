// Stand-in for DOTween (DG.Tweening): the shortcut tweens on engine components that the game calls.
// Each tween's target is the component, so it is killed when the component is destroyed and
// DOTween.KillAll can spare it.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the running tweens whose target is this component.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create(() => target.position, v => target.position = v, endValue, duration, Interpolation.Vector3, target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Create(() => target.position.y, y =>
            {
                var p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }, endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create(() => target.localScale, v => target.localScale = v, endValue, duration, Interpolation.Vector3, target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns to the given euler angles the short way round.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return target.DORotateQuaternion(Quaternion.Euler(endValue), duration);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.Create(() => target.rotation, q => target.rotation = q, endValue, duration, Interpolation.Quaternion, target);
        }

        /// <summary>Shakes the local position towards the punch and back, ending where it started.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            // A continuous decaying sine is used here, whereas DOTween builds a path of straight
            // moves between computed punch points, so the motion's shape differs, though both end
            // back at the start.
            return DOTween.Create(() => target.localPosition, v => target.localPosition = Snap(v, snapping), target.localPosition, duration,
                (start, unused, t) => Punch(start, punch, t, vibrato, elasticity), target);
        }

        /// <summary>Punches the local scale towards start + punch and back.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // Scale punches use the same sine curve as position punches, unlike DOTween's
            // point-by-point path.
            return DOTween.Create(() => target.localScale, v => target.localScale = v, target.localScale, duration,
                (start, unused, t) => Punch(start, punch, t, vibrato, elasticity), target);
        }

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Interpolation.Vector2, target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Create(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y),
                endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Create(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y),
                endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Interpolation.Vector2, target);
        }

        // Fades and colours

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Create(() => target.alpha, a => target.alpha = a, endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Create(() => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Create(() => target.color, c => target.color = c, endValue, duration, Interpolation.Color, target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Create(() => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return DOTween.Create(() => target.fillAmount, f => target.fillAmount = f, endValue, duration, Interpolation.Float, target);
        }

        // Camera and scroll views

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Create(() => target.orthographicSize, s => target.orthographicSize = s, endValue, duration, Interpolation.Float, target);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return DOTween.Create(() => target.verticalNormalizedPosition, p => target.verticalNormalizedPosition = p, endValue, duration, Interpolation.Float, target);
        }

        private static Color WithAlpha(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            if (!snapping) return v;
            return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
        }

        /// <summary>
        /// A decaying oscillation: vibrato half-swings over the tween, towards the punch and (scaled by
        /// elasticity) back past the start, fading out to the start value at the end.
        /// </summary>
        private static Vector3 Punch(Vector3 start, Vector3 punch, float t, int vibrato, float elasticity)
        {
            if (t >= 1f) return start;
            int swings = Math.Max(1, vibrato);
            float wave = (float)Math.Sin(t * swings * Math.PI);
            if (wave < 0f) wave *= Math.Max(0f, Math.Min(1f, elasticity));
            float strength = wave * (1f - t);
            return new Vector3(start.x + punch.x * strength, start.y + punch.y * strength, start.z + punch.z * strength);
        }
    }
}
