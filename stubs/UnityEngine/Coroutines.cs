// Part of the engine stand-in: runs coroutines and Invoke calls on the frames of EngineLoop, with Unity's
// timing (a coroutine runs at once up to its first yield; `yield return null` resumes after the next
// frame's Update; WaitForSeconds on scaled time; WaitForEndOfFrame at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Coroutines
    {
        private enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Custom,
            Coroutine,
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public int Frame;
        }

        private static readonly List<Coroutine> s_running = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static readonly Dictionary<Coroutine, WaitKind> s_kinds = new Dictionary<Coroutine, WaitKind>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c._owner = owner;
            c._routine = routine;
            c._stack.Push(routine);
            s_running.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            while (!c._done)
            {
                if (c._stack.Count == 0)
                {
                    Finish(c);
                    ResumeWaiters(c);
                    return;
                }
                IEnumerator top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogExceptionInternal(e);
                    Finish(c);
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!moved)
                {
                    c._stack.Pop();
                    continue;
                }
                if (SetWait(c, top.Current))
                {
                    return;
                }
            }
        }

        // Returns true when the coroutine must wait, false when it goes on at once.
        private static bool SetWait(Coroutine c, object current)
        {
            c._waitFrame = Time.frameCount;
            c._waitingOn = current;
            if (current == null)
            {
                s_kinds[c] = WaitKind.NextFrame;
                return true;
            }
            if (current is WaitForSeconds w)
            {
                c._resumeTime = Time.time + w._seconds;
                s_kinds[c] = WaitKind.Seconds;
                return true;
            }
            if (current is WaitForEndOfFrame)
            {
                s_kinds[c] = WaitKind.EndOfFrame;
                return true;
            }
            if (current is CustomYieldInstruction custom)
            {
                if (!KeepWaiting(c, custom))
                {
                    return false;
                }
                s_kinds[c] = WaitKind.Custom;
                return true;
            }
            if (current is Coroutine other)
            {
                if (other._done)
                {
                    return false;
                }
                s_kinds[c] = WaitKind.Coroutine;
                return true;
            }
            if (current is IEnumerator nested)
            {
                c._stack.Push(nested);
                return false;
            }
            // Any other yielded value resumes after the next frame's Update, as null does; Unity
            // waits on some of these instead, such as an AsyncOperation until it completes or
            // WaitForFixedUpdate until the next FixedUpdate.
            s_kinds[c] = WaitKind.NextFrame;
            return true;
        }

        private static bool KeepWaiting(Coroutine c, CustomYieldInstruction custom)
        {
            try
            {
                return custom.keepWaiting;
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
                Finish(c);
                return true;
            }
        }

        private static bool OwnerAlive(Coroutine c)
        {
            MonoBehaviour o = c._owner;
            return !o._destroyed && o._gameObject != null && !o._gameObject._destroyed && o._gameObject.activeInHierarchy;
        }

        // After Update: Invoke calls, then coroutines waiting on a frame, on time, or on a condition.
        internal static void RunFramePhase()
        {
            RunInvokes();
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c._done)
                {
                    continue;
                }
                if (!OwnerAlive(c))
                {
                    Finish(c);
                    continue;
                }
                WaitKind kind;
                if (!s_kinds.TryGetValue(c, out kind) || kind == WaitKind.EndOfFrame || Time.frameCount <= c._waitFrame)
                {
                    continue;
                }
                bool ready;
                switch (kind)
                {
                    case WaitKind.Seconds:
                        ready = Time.time >= c._resumeTime;
                        break;
                    case WaitKind.Custom:
                        ready = !KeepWaiting(c, (CustomYieldInstruction)c._waitingOn);
                        break;
                    case WaitKind.Coroutine:
                        ready = ((Coroutine)c._waitingOn)._done;
                        break;
                    default:
                        ready = true;
                        break;
                }
                if (ready && !c._done)
                {
                    Step(c);
                }
            }
            s_running.RemoveAll(x => x._done);
        }

        internal static void RunEndOfFramePhase()
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                WaitKind kind;
                if (c._done || !s_kinds.TryGetValue(c, out kind) || kind != WaitKind.EndOfFrame)
                {
                    continue;
                }
                if (!OwnerAlive(c))
                {
                    Finish(c);
                    continue;
                }
                Step(c);
            }
            s_running.RemoveAll(x => x._done);
        }

        // A coroutine that waits on another one goes on as soon as that one has run to its end.
        private static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine w in s_running.ToArray())
            {
                WaitKind kind;
                if (!w._done && ReferenceEquals(w._waitingOn, finished) && s_kinds.TryGetValue(w, out kind)
                    && kind == WaitKind.Coroutine && OwnerAlive(w))
                {
                    Step(w);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c._done = true;
            c._stack.Clear();
            c._waitingOn = null;
            s_kinds.Remove(c);
        }

        internal static void Stop(Coroutine c)
        {
            Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (!c._done && c._owner == owner && ReferenceEquals(c._routine, routine))
                {
                    Finish(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (ReferenceEquals(c._owner, owner))
                {
                    Finish(c);
                }
            }
        }

        // ---- Invoke ---------------------------------------------------------------------------

        internal static void ScheduleInvoke(MonoBehaviour owner, string methodName, float time)
        {
            s_invokes.Add(new InvokeEntry { Owner = owner, Method = methodName, Time = Time.time + time, Frame = Time.frameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            s_invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (Time.time < e.Time || Time.frameCount <= e.Frame)
                {
                    continue;
                }
                s_invokes.Remove(e);
                if (e.Owner._destroyed)
                {
                    continue;
                }
                MethodInfo m = Lifecycle.FindMessage(e.Owner.GetType(), e.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Lifecycle.Invoke(e.Owner, m, null);
            }
        }

        internal static void Reset()
        {
            foreach (Coroutine c in s_running)
            {
                c._done = true;
            }
            s_running.Clear();
            s_kinds.Clear();
            s_invokes.Clear();
        }
    }
}
