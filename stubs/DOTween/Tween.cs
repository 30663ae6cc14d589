// Stand-in for DOTween (DG.Tweening): the tween types. A tween moves a value from a start to an end over
// its duration with an ease, after an optional delay, for one or more loops, and calls its OnComplete when
// it ends. Top-level tweens are advanced once a frame by TweenManager; tweens nested in a Sequence are
// driven by that sequence.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1,
    }

    public abstract class Tween
    {
        // Small tolerance so that a tween whose time has passed up to float rounding completes on that frame.
        internal const float TimeEpsilon = 1e-5f;

        internal object Target;
        internal float Delay;
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopKind = LoopType.Restart;
        internal Ease EaseKind;
        internal TweenCallback OnCompleteCallback;

        internal bool Active = true;
        internal bool Started;
        internal bool Completed;
        internal Sequence Parent;
        internal float Elapsed;          // time since the start of the tween, delay included
        internal float InsertTime;       // position inside the parent sequence
        internal int CreatedFrame;       // Time.frameCount when made: not advanced on that frame's tick

        internal Tween(Ease ease)
        {
            EaseKind = ease;
        }

        /// <summary>Delay plus every loop; infinite for infinite loops.</summary>
        internal float FullDuration
        {
            get { return Loops < 0 ? float.PositiveInfinity : Delay + Duration * Loops; }
        }

        /// <summary>Reads the start values when the tween first starts (after its delay).</summary>
        internal abstract void Startup();

        /// <summary>Applies the tween at a progress 0..1 of one loop (before easing).</summary>
        internal abstract void ApplyProgress(float progress);

        /// <summary>Puts the target back at the start values (used when a sequence restarts a loop).</summary>
        internal virtual void Rewind()
        {
            if (Started)
            {
                ApplyProgress(0f);
            }
            Elapsed = 0f;
            Completed = false;
        }

        /// <summary>Called when a loop ends and the next one begins.</summary>
        internal virtual void OnLoopWrapped(int nextLoop)
        {
        }

        internal virtual bool IsTargetDestroyed()
        {
            var unityObject = Target as UnityEngine.Object;
            return (object)unityObject != null && unityObject == null;
        }

        /// <summary>Advances a top-level tween by one frame.</summary>
        internal void Advance(float deltaTime)
        {
            GotoTime(Elapsed + deltaTime);
        }

        /// <summary>Moves the tween to a time (delay included), running loop ends and callbacks crossed on the way.</summary>
        internal void GotoTime(float time)
        {
            float full = FullDuration;
            if (time >= full - TimeEpsilon) time = full;
            if (time < 0f) time = 0f;

            if (time < Delay)
            {
                if (Started && time < Elapsed)
                {
                    ApplyProgress(0f);
                }
                Elapsed = time;
                Completed = false;
                return;
            }

            if (!Started)
            {
                Started = true;
                Startup();
            }

            float previous = Math.Max(0f, Elapsed - Delay);
            float current = time - Delay;
            if (Duration > 0f && current > previous)
            {
                int previousLoop = LoopIndex(previous);
                int currentLoop = LoopIndex(current);
                for (int loop = previousLoop; loop < currentLoop && Active; loop++)
                {
                    ApplyLoopPosition(loop, Duration);
                    OnLoopWrapped(loop + 1);
                }
            }
            if (!Active) return;

            int index = LoopIndex(current);
            float position = Duration > 0f ? current - index * Duration : 0f;
            if (Loops >= 0 && index == Loops - 1 && time >= full) position = Duration;
            ApplyLoopPosition(index, position);
            Elapsed = time;

            if (Loops >= 0 && time >= full)
            {
                if (!Completed)
                {
                    Completed = true;
                    TweenManager.Invoke(OnCompleteCallback);
                }
            }
            else
            {
                Completed = false;
            }
        }

        /// <summary>Sends the tween to its end, firing OnComplete; infinite loops have no end.</summary>
        internal void CompleteNow()
        {
            if (Loops < 0 || Completed) return;
            GotoTime(FullDuration);
        }

        private int LoopIndex(float timeInLoops)
        {
            if (Duration <= 0f) return 0;
            int index = (int)Math.Floor(timeInLoops / Duration);
            if (Loops >= 0 && index >= Loops) index = Loops - 1;
            return Math.Max(0, index);
        }

        private void ApplyLoopPosition(int loop, float position)
        {
            float progress = Duration > 0f ? position / Duration : 1f;
            if (progress > 1f) progress = 1f;
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1)
            {
                progress = 1f - progress;
            }
            ApplyProgress(progress);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
            : base(DOTween.DefaultEase)
        {
        }

        /// <summary>Makes the tween run from the given end value to the current value, and jumps there now.</summary>
        internal abstract void SetFrom();
    }

    /// <summary>A tween of one value of type T through a getter and a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _interpolate;
        private T _start;
        private T _end;
        private bool _startSet;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            Duration = duration;
            _interpolate = interpolate;
        }

        internal override void Startup()
        {
            if (!_startSet)
            {
                _start = _getter();
                _startSet = true;
            }
        }

        internal override void ApplyProgress(float progress)
        {
            if (IsTargetDestroyed()) return;
            float eased = EaseManager.Evaluate(EaseKind, progress);
            _setter(_interpolate(_start, _end, eased));
        }

        internal override void SetFrom()
        {
            if (Started) return;
            T current = _getter();
            _start = _end;
            _end = current;
            _startSet = true;
            if (!IsTargetDestroyed())
            {
                _setter(_start);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private float _lastInsertTime;

        internal Sequence()
            : base(Ease.Linear)
        {
        }

        internal void Insert(float atPosition, Tween tween)
        {
            if (tween == null || tween.Parent != null) return;
            tween.Parent = this;
            if (tween.Loops < 0) tween.Loops = 1;
            tween.InsertTime = atPosition;
            _lastInsertTime = atPosition;
            _children.Add(tween);
            Duration = Math.Max(Duration, atPosition + tween.FullDuration);
        }

        internal void AddInterval(float interval)
        {
            Duration += interval;
        }

        internal IEnumerable<Tween> Children
        {
            get { return _children; }
        }

        internal float LastInsertTime
        {
            get { return _lastInsertTime; }
        }

        internal override void Startup()
        {
        }

        internal override void ApplyProgress(float progress)
        {
            float eased = EaseManager.Evaluate(EaseKind, progress);
            float time = eased * Duration;
            foreach (var child in _children.OrderBy(c => c.InsertTime).ToList())
            {
                if (!Active) return;
                if (time < child.InsertTime)
                {
                    if (child.Started && child.Elapsed > 0f) child.GotoTime(0f);
                    continue;
                }
                child.GotoTime(time - child.InsertTime);
            }
        }

        internal override void OnLoopWrapped(int nextLoop)
        {
            if (LoopKind == LoopType.Restart)
            {
                RewindChildren();
            }
        }

        internal override void Rewind()
        {
            RewindChildren();
            Elapsed = 0f;
            Completed = false;
        }

        private void RewindChildren()
        {
            foreach (var child in _children.OrderBy(c => c.InsertTime).Reverse().ToList())
            {
                child.Rewind();
            }
        }

        internal override bool IsTargetDestroyed()
        {
            return false;
        }
    }
}
