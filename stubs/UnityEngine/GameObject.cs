// Stand-in for UnityEngine.GameObject: a named node holding components (its Transform first), an active
// flag, a layer; AddComponent runs Awake/OnEnable at once when the object is active in the scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _dontDestroyOnLoad;
        private string _goName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            if (components != null)
            {
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool isAsset)
        {
            _goName = name;
            _isAsset = isAsset;
            Transform t = new Transform();
            t._gameObject = this;
            _transform = t;
            _components.Add(t);
            Lifecycle.RegisterGameObject(this);
        }

        internal override string GetNameInternal()
        {
            return _goName ?? string.Empty;
        }

        internal override void SetNameInternal(string value)
        {
            _goName = value;
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform t = _transform;
                while (t != null)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                    t = t._parent;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Lifecycle.RefreshTree(this);
        }

        // ---- components -----------------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType);
                return null;
            }
            Component c = AddComponentNoLifecycle(componentType);
            if (c is Transform)
            {
                return c;
            }
            Lifecycle.RefreshTree(this);
            return c;
        }

        internal Component AddComponentNoLifecycle(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(_transform))
                {
                    return _transform;
                }
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && needed != componentType && GetComponent(needed) == null)
                    {
                        AddComponentNoLifecycle(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            Lifecycle.RegisterComponent(c);
            return c;
        }

        private Transform ReplaceTransform(Type transformType)
        {
            Transform old = _transform;
            Transform t = (Transform)Activator.CreateInstance(transformType, true);
            t._gameObject = this;
            t._parent = old._parent;
            t._children.AddRange(old._children);
            foreach (Transform child in t._children)
            {
                child._parent = t;
            }
            t.SetLocalPosition(old.GetLocalPosition());
            t._localRotation = old._localRotation;
            t._localScale = old._localScale;
            if (old._parent != null)
            {
                int i = Lifecycle.IndexOfRef(old._parent._children, old);
                old._parent._children[i] = t;
            }
            else
            {
                List<Transform> roots = Lifecycle.RootTransforms();
                int i = Lifecycle.IndexOfRef(roots, old);
                if (i >= 0)
                {
                    roots[i] = t;
                }
            }
            _components[Lifecycle.IndexOfRef(_components, (Component)old)] = t;
            _transform = t;
            old._destroyed = true;
            return t;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default(T);
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in _transform._children)
            {
                T found = child._gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> result = new List<T>();
            CollectInChildren(result);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (Transform child in _transform._children)
            {
                child._gameObject.CollectInChildren(result);
            }
        }

        // ---- messages -------------------------------------------------------------------------

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                if (!(c is MonoBehaviour) || c._destroyed)
                {
                    continue;
                }
                MethodInfo m = Lifecycle.FindMessage(c.GetType(), methodName, value);
                if (m == null)
                {
                    continue;
                }
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                Lifecycle.Invoke(c, m, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- lookup ---------------------------------------------------------------------------

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                string rest = path.Length > first.Length ? path.Substring(first.Length + 1) : null;
                foreach (GameObject go in Lifecycle.SceneObjectsInOrder())
                {
                    if (fromRoot && go._transform._parent != null)
                    {
                        continue;
                    }
                    if (go.name != first || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    Transform t = rest == null ? go._transform : go._transform.Find(rest);
                    if (t != null && t._gameObject.activeInHierarchy)
                    {
                        return t._gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in Lifecycle.SceneObjectsInOrder())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
