// Stand-in for DOTween (DG.Tweening): the scheduler. It hooks the engine stand-in's frame loop
// (UnityEngine.EngineLoop.FrameTick, raised once a frame after Update) the first time a tween is made, and
// advances every running top-level tween by that frame's Time.deltaTime. A tween made during a frame is
// not advanced by that frame's tick (the frame's time had passed before it was made), so a tween counts
// from Time.time at its creation: a 0.5 s DelayedCall fires on the first frame where Time.time has moved
// on 0.5 s.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        internal static void Add(Tween tween)
        {
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.FrameTick += Update;
            }
            tween.CreatedFrame = Time.frameCount;
            _tweens.Add(tween);
        }

        internal static List<Tween> ActiveTopLevel()
        {
            var result = new List<Tween>();
            foreach (var tween in _tweens)
            {
                if (tween.Active && tween.Parent == null)
                {
                    result.Add(tween);
                }
            }
            return result;
        }

        internal static void Kill(Tween tween, bool complete)
        {
            if (tween == null || !tween.Active || tween.Parent != null) return;
            if (complete)
            {
                tween.CompleteNow();
            }
            Deactivate(tween);
        }

        /// <summary>Drops every tween without completing it (the engine's Reset clears the world).</summary>
        internal static void Clear()
        {
            foreach (var tween in _tweens)
            {
                Deactivate(tween);
            }
            _tweens.Clear();
        }

        /// <summary>Runs a tween callback; an error in it is logged and does not stop the other tweens.</summary>
        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Debug.LogError("DOTween: error in a tween callback: " + ex);
            }
        }

        private static void Deactivate(Tween tween)
        {
            tween.Active = false;
            var sequence = tween as Sequence;
            if (sequence != null)
            {
                foreach (var child in sequence.Children)
                {
                    Deactivate(child);
                }
            }
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            var running = _tweens.ToArray();
            foreach (var tween in running)
            {
                if (!tween.Active || tween.Parent != null || tween.CreatedFrame == Time.frameCount) continue;
                if (tween.IsTargetDestroyed())
                {
                    Deactivate(tween);
                    continue;
                }
                try
                {
                    tween.Advance(deltaTime);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("DOTween: a tween failed and was killed: " + ex);
                    Deactivate(tween);
                }
                if (tween.Completed && tween.Parent == null)
                {
                    Deactivate(tween);
                }
            }
            _tweens.RemoveAll(t => !t.Active || t.Parent != null);
        }
    }
}
