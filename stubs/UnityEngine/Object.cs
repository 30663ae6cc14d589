// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares equal to
// null (Unity's overloaded ==); Destroy is deferred to the end of the frame, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int _instanceId = --s_nextInstanceId;
        private string _name;
        internal bool _destroyed;

        public string name
        {
            get { return GetNameInternal(); }
            set { SetNameInternal(value); }
        }

        internal virtual string GetNameInternal()
        {
            return _name ?? string.Empty;
        }

        internal virtual void SetNameInternal(string value)
        {
            _name = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // ---- creation -------------------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        // ---- destruction ----------------------------------------------------------------------

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go == null)
            {
                return;
            }
            // Unity accepts only root GameObjects, or components on them, and just logs a warning
            // otherwise; this stub instead flags the root of whatever hierarchy the target sits
            // in.
            go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        // ---- lookup ---------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Lifecycle.FindObjects(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in Lifecycle.FindObjects(typeof(T)))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }
}
