// Part of the engine stand-in: the registry of live objects and Unity's message lifecycle (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy), with the messages found by reflection (private and
// inherited ones too) and exceptions logged as Unity logs them, never thrown into the caller.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps three registries (scene root transforms, behaviours on scene objects, and assets) and
    /// drives MonoBehaviour messages from them. Refresh sends Awake once the object is active in
    /// the hierarchy, whether or not the behaviour is enabled, then OnEnable or OnDisable as
    /// active-and-enabled changes. RunStart sends Start to enabled behaviours not yet started, and
    /// RunMessage sends each later per-frame message only to started ones. Scene lookups walk the
    /// roots depth first and skip objects inactive in the hierarchy. Destruction here happens
    /// inside the call, like DestroyImmediate, whereas Unity's Destroy waits until the end of the
    /// frame.
    /// </summary>
    internal static class Lifecycle
    {
        private static readonly List<Transform> s_roots = new List<Transform>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_assets = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messageCache = new Dictionary<(Type, string), MethodInfo>();

        private const BindingFlags InstanceAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---- registry -------------------------------------------------------------------------

        // Unity's Equals makes all destroyed objects equal; the registry's lists go by reference.
        internal static bool RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i < 0)
            {
                return false;
            }
            list.RemoveAt(i);
            return true;
        }

        internal static int IndexOfRef<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        internal static void RegisterGameObject(GameObject go)
        {
            if (go._isAsset)
            {
                s_assets.Add(go);
            }
            else
            {
                s_roots.Add(go._transform);
            }
        }

        internal static void RegisterComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !c._gameObject._isAsset)
            {
                s_behaviours.Add(mb);
            }
        }

        internal static void RegisterAsset(Object o)
        {
            s_assets.Add(o);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go._isAsset && !go._destroyed && IndexOfRef(s_roots, go._transform) < 0)
            {
                s_roots.Add(go._transform);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            RemoveRef(s_roots, go._transform);
        }

        internal static List<Transform> RootTransforms()
        {
            return s_roots;
        }

        internal static List<GameObject> SceneObjectsInOrder()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (Transform root in s_roots.ToArray())
            {
                CollectTree(root._gameObject, result);
            }
            return result;
        }

        internal static void CollectTree(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go._transform._children.ToArray())
            {
                CollectTree(child._gameObject, result);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in SceneObjectsInOrder())
                {
                    if (go.activeInHierarchy)
                    {
                        yield return go;
                    }
                }
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (GameObject go in SceneObjectsInOrder())
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go._components.ToArray())
                    {
                        if (type.IsInstanceOfType(c) && !c._destroyed)
                        {
                            yield return c;
                        }
                    }
                }
            }
            foreach (Object o in s_assets.ToArray())
            {
                if (!(o is GameObject) && type.IsInstanceOfType(o) && !o._destroyed)
                {
                    yield return o;
                }
            }
        }

        // ---- messages -------------------------------------------------------------------------

        private static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
        }

        // A parameterless method of that name, private and inherited ones included (cached).
        internal static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo found;
            if (!s_messageCache.TryGetValue((type, name), out found))
            {
                for (Type t = type; !IsEngineBase(t) && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(name, InstanceAny, null, Type.EmptyTypes, null);
                }
                s_messageCache[(type, name)] = found;
            }
            return found;
        }

        // For SendMessage: a method of that name taking the argument, else a parameterless one.
        internal static MethodInfo FindMessage(Type type, string name, object arg)
        {
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(InstanceAny))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                    {
                        return m;
                    }
                }
            }
            return FindMessage(type, name);
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, args);
                // A message written as a coroutine (IEnumerator Start()) runs as one, as in Unity.
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogExceptionInternal(e.InnerException ?? e);
            }
        }

        private static void Send(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m != null)
            {
                Invoke(target, m, null);
            }
        }

        internal static void SendScriptableObjectMessage(ScriptableObject so, string message)
        {
            Send(so, message);
        }

        // ---- enable state ---------------------------------------------------------------------

        internal static void RefreshTree(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        internal static void Refresh(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb._destroyed)
            {
                return;
            }
            GameObject go = mb._gameObject;
            if (go == null || go._isAsset || go._destroyed)
            {
                return;
            }
            if (!mb._awoken && go.activeInHierarchy)
            {
                mb._awoken = true;
                Send(mb, "Awake");
                if (mb._destroyed)
                {
                    return;
                }
            }
            bool active = go.activeInHierarchy;
            bool want = active && mb._enabled && mb._awoken;
            if (want && !mb._onEnableCalled)
            {
                mb._onEnableCalled = true;
                Send(mb, "OnEnable");
            }
            else if (!want && mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Send(mb, "OnDisable");
            }
            if (!active)
            {
                Coroutines.StopAll(mb);
            }
        }

        // ---- frame phases ---------------------------------------------------------------------

        internal static void RunStart()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb._destroyed && mb._onEnableCalled && !mb._started)
                {
                    mb._started = true;
                    Send(mb, "Start");
                }
            }
        }

        internal static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb._destroyed && mb._onEnableCalled && mb._started)
                {
                    Send(mb, message);
                }
            }
        }

        // ---- destruction ----------------------------------------------------------------------

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    if (mb._onEnableCalled)
                    {
                        mb._onEnableCalled = false;
                        Send(mb, "OnDisable");
                    }
                    if (mb._awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                    Forget(mb);
                }
                c._destroyed = true;
                if (c._gameObject != null)
                {
                    RemoveRef(c._gameObject._components, c);
                }
                return;
            }
            if (obj is ScriptableObject so)
            {
                Send(so, "OnDisable");
                Send(so, "OnDestroy");
            }
            obj._destroyed = true;
            RemoveRef(s_assets, obj);
        }

        private static void Forget(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Coroutines.CancelInvokes(mb);
            RemoveRef(s_behaviours, mb);
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb._destroyed && mb._onEnableCalled)
                    {
                        mb._onEnableCalled = false;
                        Send(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb._destroyed && mb._awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Forget(mb);
                    }
                    c._destroyed = true;
                }
                g._destroyed = true;
                if (g._isAsset)
                {
                    RemoveRef(s_assets, (Object)g);
                }
            }
            go._transform.DetachFromParent();
            RemoveRef(s_assets, go);
        }

        // Scene change: every scene object not marked DontDestroyOnLoad goes.
        internal static void DestroySceneObjects()
        {
            foreach (Transform root in s_roots.ToArray())
            {
                if (!root._gameObject._dontDestroyOnLoad)
                {
                    DestroyNow(root._gameObject);
                }
            }
        }

        internal static void Reset()
        {
            foreach (Transform root in s_roots.ToArray())
            {
                DestroyNow(root._gameObject);
            }
            foreach (Object o in s_assets.ToArray())
            {
                DestroyNow(o);
            }
            s_roots.Clear();
            s_behaviours.Clear();
            s_assets.Clear();
        }
    }
}
