// Stand-ins for Unity's yield instructions: what a coroutine may yield (null = next frame, WaitForSeconds,
// WaitForEndOfFrame, a CustomYieldInstruction, another Coroutine, or a nested IEnumerator).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _waitingOn;
        internal float _resumeTime;
        internal int _waitFrame;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // In Unity a CustomYieldInstruction is only an IEnumerator; here it is also a YieldInstruction so that
    // stand-ins whose API returns a YieldInstruction (DOTween's WaitForCompletion) can hand one back.
    public abstract class CustomYieldInstruction : YieldInstruction, IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }
}
