// Stand-ins for UnityEngine.Events: UnityAction delegates and UnityEvents holding runtime listeners
// (Invoke calls the listeners present when it starts; a copy made by Instantiate starts without listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                _listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            _listeners.RemoveAll(x => x.Equals(d));
        }

        protected Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }

    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
