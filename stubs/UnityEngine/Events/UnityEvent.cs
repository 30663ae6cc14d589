// Stand-ins for UnityEngine.Events: UnityAction delegates and UnityEvents. An event holds its persistent calls
// (the inspector's wiring, serialized: a target object and a method name, read from a prefab by AssetFiles and
// copied by Instantiate with the target remapped) and its runtime listeners (AddListener; never copied).
// Invoke calls the persistent calls first, then the listeners present when it starts, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // One persistent call: the method named methodName on target, taking no parameters or the event's arguments.
    [Serializable]
    internal class PersistentCall
    {
        /// <summary>
        /// Unlike Unity's persistent calls, a call here has no call state such as Off or runtime
        /// only, and no fixed argument set in the inspector, so every call whose target is still
        /// alive runs.
        /// </summary>
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.DeclaredOnly | BindingFlags.DoNotWrapExceptions;

        private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        [NonSerialized]
        private readonly List<Delegate> _listeners = new List<Delegate>();

        internal void AddPersistentCall(Object target, string methodName)
        {
            if (_persistentCalls == null)
            {
                _persistentCalls = new List<PersistentCall>();
            }
            _persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        // The method a persistent call on target names: one taking the event's arguments, else one taking none.
        internal static MethodInfo FindMethod(Type targetType, string name, Type[] args)
        {
            MethodInfo none = null;
            for (Type t = targetType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Methods))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (args.Length > 0 && ps.Length == args.Length && MatchesArgs(ps, args))
                    {
                        return m;
                    }
                    if (ps.Length == 0 && none == null)
                    {
                        none = m;
                    }
                }
            }
            return none;
        }

        private static bool MatchesArgs(ParameterInfo[] ps, Type[] args)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                if (!ps[i].ParameterType.IsAssignableFrom(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // The event's argument types (empty for UnityEvent).
        internal Type[] ArgumentTypes()
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.Namespace == typeof(UnityEventBase).Namespace)
                {
                    return t.GetGenericArguments();
                }
            }
            return Type.EmptyTypes;
        }

        protected void InvokePersistent(object[] args)
        {
            if (_persistentCalls == null || _persistentCalls.Count == 0)
            {
                return;
            }
            Type[] types = ArgumentTypes();
            foreach (PersistentCall call in _persistentCalls.ToArray())
            {
                // A destroyed or missing target is skipped, as Unity does.
                if (call.target == null || string.IsNullOrEmpty(call.methodName))
                {
                    continue;
                }
                MethodInfo m = FindMethod(call.target.GetType(), call.methodName, types);
                if (m == null)
                {
                    Debug.LogWarning("UnityEvent: " + call.target.GetType().Name + " has no method " + call.methodName);
                    continue;
                }
                m.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
            }
        }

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
            InvokePersistent(null);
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
            InvokePersistent(new object[] { arg0 });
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
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
