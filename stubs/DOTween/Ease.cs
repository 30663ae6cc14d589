// Stand-in for DOTween (DG.Tweening): the ease types the game names, with the standard easing curves.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Holds only some of DOTween's ease types, numbered as in DOTween; any other number cast to
    /// Ease gets the OutQuad curve in Evaluate's default branch.
    /// </summary>
    public enum Ease
    {
        Unset = 0,          // a serialized Ease field left unset: the default ease
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        OutCubic = 9,
        InQuart = 11,
        OutQuart = 12,
        OutElastic = 24,
        InBack = 26,
        OutBack = 27,
        OutBounce = 30,
    }

    internal static class EaseManager
    {
        private const float BackOvershoot = 1.70158f;

        /// <summary>Eased progress for a time progress t in 0..1.</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                    {
                        float u = 1f - t;
                        return 1f - u * u * u * u;
                    }
                // A fixed curve: DOTween's elastic eases take amplitude and period from the
                // tween's ease settings, which this stub has no way to set.
                case Ease.OutElastic:
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.InBack:
                    return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
                case Ease.OutBack:
                    {
                        float u = t - 1f;
                        return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                    }
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.OutQuad:
                case Ease.Unset:
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
