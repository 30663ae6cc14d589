// Stand-in for DOTween (DG.Tweening): the settings and control methods on tweens and sequences.
// Kill and IsActive accept a null tween, as DOTween's extension methods do.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.EaseKind = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.Started) t.Delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && !t.Started) t.Loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.Started)
            {
                t.Loops = loops == 0 ? 1 : loops;
                t.LoopKind = loopType;
            }
            return t;
        }

        /// <summary>Runs the tween from the given value to the current one; the target jumps to the given value now.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            if (t != null) t.SetFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.OnCompleteCallback = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && !s.Started) s.Insert(s.Duration, t);
            return s;
        }

        /// <summary>Inserts the tween at the position of the last appended or joined tween.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && !s.Started) s.Insert(s.LastInsertTime, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && !s.Started) s.AddInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween; with complete, it is first sent to its end (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            TweenManager.Kill(t, complete);
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.Active;
        }

        /// <summary>A yield instruction that waits until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenCompletionWait(t);
        }

        private sealed class TweenCompletionWait : CustomYieldInstruction
        {
            private readonly Tween _tween;

            public TweenCompletionWait(Tween tween)
            {
                _tween = tween;
            }

            public override bool keepWaiting
            {
                get { return _tween != null && _tween.Active && !_tween.Completed; }
            }
        }
    }
}
