// Part of the engine stand-in: Object.Instantiate. A GameObject is copied with its children and components;
// each component's fields are copied as Unity copies serialized fields (public fields and [SerializeField]
// private fields of serializable types; engine stand-in types copy all their fields of such types), with
// references to objects inside the copied hierarchy pointing at the copies and other references kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private const BindingFlags InstanceAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly Assembly CoreLibrary = typeof(object).Assembly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return CloneAsset(original);
            }
            GameObject source = go ?? component._gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            Transform t = root._transform;
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            else
            {
                t.position = source._transform.position;
                t.rotation = source._transform.rotation;
            }
            Lifecycle.RefreshTree(root);
            return go != null ? root : map[component];
        }

        private static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name, false);
            g._activeSelf = src._activeSelf;
            g.layer = src.layer;
            map[src] = g;

            RectTransform srcRect = src._transform as RectTransform;
            if (srcRect != null)
            {
                g.AddComponentNoLifecycle(typeof(RectTransform));
                ((RectTransform)g._transform).CopyLayoutFrom(srcRect);
            }
            Transform t = g._transform;
            t._localPosition = src._transform._localPosition;
            t._localRotation = src._transform._localRotation;
            t._localScale = src._transform._localScale;
            map[src._transform] = t;
            if (parent != null)
            {
                Lifecycle.RemoveRoot(g);
                t._parent = parent._transform;
                parent._transform._children.Add(t);
            }

            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = g;
                g._components.Add(copy);
                Lifecycle.RegisterComponent(copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy)._enabled = b._enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in src._transform._children)
            {
                CopyTree(child._gameObject, g, map);
            }
            return g;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            Lifecycle.RegisterAsset(copy);
            if (copy is ScriptableObject so)
            {
                Lifecycle.SendScriptableObjectMessage(so, "Awake");
                Lifecycle.SendScriptableObjectMessage(so, "OnEnable");
            }
            return copy;
        }

        private static bool IsCoreBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        // Copies the serialized fields of src onto dst (same type), for every level below the engine's bases.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); !IsCoreBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceAny))
                {
                    if (!IsSerializedField(f))
                    {
                        continue;
                    }
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsLiteral)
            {
                return false;
            }
            bool engine = f.DeclaringType.Assembly == EngineAssembly;
            if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t.IsAbstract)
            {
                return false;
            }
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (t.Assembly == CoreLibrary || t.IsGenericTypeDefinition)
            {
                return false;
            }
            if (t.IsValueType && t.Assembly == EngineAssembly)
            {
                return true;
            }
            return t.IsSerializable;
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy, even for a field of a plain serializable class;
            // Unity's serializer has no null for such classes, so Unity gives the copy a new
            // instance with default values there.
            if (value == null)
            {
                return null;
            }
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    copy.SetValue(CopyValue(src.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList src = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in src)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            if (depth >= MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            object result = NewInstance(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }
    }
}
