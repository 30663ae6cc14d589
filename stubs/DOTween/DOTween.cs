// Stand-in for DOTween (DG.Tweening): the static entry points DOTween and DOVirtual.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        // DOTween's default ease for tweens (sequences default to Linear).
        internal const Ease DefaultEase = Ease.OutQuad;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Create(getter, setter, endValue, duration, Interpolation.Float, null);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Create(getter, setter, endValue, duration, Interpolation.Int, null);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Create(getter, setter, endValue, duration, Interpolation.Color, null);
        }

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        /// <summary>Kills every running tween except those whose target is one of the given objects.</summary>
        public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
        {
            var exclude = new HashSet<object>(idsOrTargetsToExclude ?? new object[0]);
            exclude.Remove(null);
            int killed = 0;
            foreach (var tween in TweenManager.ActiveTopLevel())
            {
                // Only a tween's target is checked for exclusion, so an id passed here spares
                // nothing; DOTween itself matches each excluded value against the tween's id as
                // well as its target.
                if (tween.Target != null && exclude.Contains(tween.Target)) continue;
                if (!tween.Active) continue;
                TweenManager.Kill(tween, complete);
                killed++;
            }
            return killed;
        }

        /// <summary>Kills every running tween whose target is the given object.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (var tween in TweenManager.ActiveTopLevel())
            {
                // Tweens match by target alone here, whereas DOTween's Kill also kills tweens
                // whose id equals the given value.
                if (tween.Target == null || !tween.Target.Equals(targetOrId) || !tween.Active) continue;
                TweenManager.Kill(tween, complete);
                killed++;
            }
            return killed;
        }

        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate, object target)
        {
            var tweener = new ValueTweener<T>(getter, setter, endValue, duration, interpolate);
            tweener.Target = target;
            TweenManager.Add(tweener);
            return tweener;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls the callback once the delay has passed on the frame loop.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            // DOTween's DelayedCall takes an ignoreTimeScale flag that defaults to true; this one
            // has no such flag and runs on the scaled frame time like every other tween here.
            var sequence = DOTween.Sequence();
            sequence.AddInterval(delay);
            sequence.OnCompleteCallback = callback;
            return sequence;
        }

        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
        {
            return from + (to - from) * EaseManager.Evaluate(easeType, lifetimePercentage);
        }
    }

    /// <summary>Unclamped interpolation of the value types the tweens move.</summary>
    internal static class Interpolation
    {
        internal static float Float(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static int Int(int a, int b, float t)
        {
            return (int)Math.Round(a + (b - a) * (double)t);
        }

        internal static Color Color(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        internal static Vector2 Vector2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        internal static Vector3 Vector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        /// <summary>Spherical interpolation, unclamped so overshooting eases keep turning.</summary>
        internal static Quaternion Quaternion(Quaternion a, Quaternion b, float t)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = 1f;
            if (dot < 0)
            {
                dot = -dot;
                sign = -1f;
            }
            double wa, wb;
            if (dot > 0.9995)
            {
                wa = 1 - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(Math.Min(1.0, dot));
                double sin = Math.Sin(theta);
                wa = Math.Sin((1 - t) * theta) / sin;
                wb = Math.Sin(t * theta) / sin;
            }
            wb *= sign;
            double x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            if (length < 1e-9) return a;
            return new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
        }
    }
}
