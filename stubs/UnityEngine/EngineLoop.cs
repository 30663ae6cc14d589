// Part of the engine stand-in: the host-facing frame loop (only the start and the tests call it).
// One frame: pending scene load, time step, Start, Update, Invoke/coroutines, FrameTick (plug-in schedulers:
// DOTween, Panda), LateUpdate, end-of-frame destruction, WaitForEndOfFrame coroutines, release of the frame's
// key and mouse presses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<PendingDestroy> s_pendingDestroys = new List<PendingDestroy>();
        private static bool s_inFrame;

        // Raised once each frame after Update and the coroutines, before LateUpdate.
        public static event Action FrameTick;

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            if (s_inFrame)
            {
                throw new InvalidOperationException("EngineLoop.RunFrame was called from inside a frame.");
            }
            s_inFrame = true;
            try
            {
                SceneManagement.SceneManager.ProcessPendingLoad();
                Time.Advance(deltaTime);
                Lifecycle.RunStart();
                Lifecycle.RunMessage("Update");
                Coroutines.RunFramePhase();
                RaiseFrameTick();
                Lifecycle.RunMessage("LateUpdate");
                ProcessDestroys();
                Coroutines.RunEndOfFramePhase();
                ProcessDestroys();
                Input.EndFrame();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        // Runs frames until the condition holds (checked before each frame) or maxFrames ran; returns the
        // number of frames run.
        public static int RunUntil(Func<bool> condition, int maxFrames, float deltaTime = 1f / 60f)
        {
            int frames = 0;
            while (frames < maxFrames && !condition())
            {
                RunFrame(deltaTime);
                frames++;
            }
            return frames;
        }

        // Destroys every object, forgets the scene registrations, pending work, the clock and the input (for tests).
        public static void Reset()
        {
            Coroutines.Reset();
            DG.Tweening.TweenManager.Clear();
            PixelCrushers.DialogueSystem.DialogueDatabase.Unload();
            s_pendingDestroys.Clear();
            Lifecycle.Reset();
            SceneManagement.SceneManager.ResetRegistrations();
            AssetFiles.ClearCache();
            Time.ResetClock();
            Input.Reset();
        }

        private static void RaiseFrameTick()
        {
            Action handlers = FrameTick;
            if (handlers == null)
            {
                return;
            }
            foreach (Action a in handlers.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogExceptionInternal(e);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroys.Add(new PendingDestroy { Target = obj, Time = Time.time + Math.Max(0f, delay) });
        }

        private static void ProcessDestroys()
        {
            foreach (PendingDestroy p in s_pendingDestroys.ToArray())
            {
                if (p.Time <= Time.time)
                {
                    s_pendingDestroys.Remove(p);
                    Lifecycle.DestroyNow(p.Target);
                }
            }
        }
    }
}
