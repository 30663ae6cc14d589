// Part of the engine stand-in: reads assets from files under Application.dataPath (the Assets folder), for
// Resources, AssetBundle and the host. The stand-in's asset format:
//  - An asset is a file; its name is its file name without the last extension. `.meta` files are ignored.
//  - Text (any extension not listed below: .txt .json .xml .bytes .csv .lua ...) loads as a TextAsset.
//  - Art is never decoded: .png/.jpg/.psd/.tga... (Sprite, Texture2D), .wav/.ogg/.mp3 (AudioClip), .mat
//    (Material), .shader (Shader), .fbx/.obj/.mesh (Mesh) load as a blank object named after the file;
//    an empty file marks that the asset exists. An extensionless file serves as any art type.
//  - `.asset` = a ScriptableObject as JSON: {"$type": "Namespace.TypeName", "field": value, ...}
//    ("$type" may be left out when the caller asks for a concrete type).
//  - `.prefab` = a GameObject tree as JSON:
//      {"name": "Panel", "active": true, "layer": 5,
//       "rect": {"anchorMin": {"x":0,"y":0}, "anchorMax": ..., "pivot": ..., "anchoredPosition": ..., "sizeDelta": ...},
//       "localPosition": {"x":0,"y":0,"z":0}, "localEulerAngles": {...}, "localScale": {...},
//       "components": [{"$type": "Namespace.TypeName", "enabled": true, "field": value, ...}],
//       "children": [ ...nodes like this one... ]}
//    Every key but "name" may be left out; "rect" makes the node's Transform a RectTransform.
//  - Field values (ScriptableObject and component fields: public fields and [SerializeField] private ones,
//    also under a [FormerlySerializedAs] name): numbers, strings, booleans, enums by name, arrays/lists as
//    JSON arrays, vectors/colors/rects as objects ({"x":1,"y":2}, {"r":1,"g":0,"b":0,"a":1}),
//    AnimationCurve as {"keys": [{"time":0,"value":0,"inTangent":0,"outTangent":0}, ...]}, [Serializable]
//    classes as nested objects. A reference to another asset is its path under Assets/ (extension optional),
//    e.g. "Resources/UI/Icons/star"; a reference to an object inside the same prefab is its path in the tree
//    from the prefab's root: "." (the root), "./Body/Label"; for a component-typed field the component of
//    that type on the object is taken.
//  - A UnityEvent field (a Button's "onClick", a Toggle's "onValueChanged", ...) holds its persistent calls,
//    the inspector's wiring: {"calls": [{"target": ".", "method": "OnQuitButton"}, ...]}.
//    "target" is a reference as above; on an object, the call goes to the first component that has the
//    method (public or not) taking the event's argument or no parameter. Invoke calls them before the
//    listeners added in code; Instantiate copies them with the targets inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Lookups go from Load or AssetBundle through FindFile or FilesIn to LoadFile. LoadFile sorts
    /// a file into a Kind by its extension, checks that kind against the asked type with CanLoadAs,
    /// and then builds the object. Results are cached by full path, with the made type added for
    /// image and bare files, so one file can give both a Sprite and a Texture2D. A prefab or
    /// ScriptableObject is cached before its fields are filled, so a reference back to its own path
    /// resolves to the same object. Prefabs are built in two passes: BuildNode makes the whole tree
    /// and its components, then fields are filled against the finished root, so "./" paths can
    /// reach any node.
    /// </summary>
    public static class AssetFiles
    {
        private enum Kind
        {
            Text,
            Prefab,
            ScriptableAsset,
            Image,
            Audio,
            Material,
            Shader,
            Mesh,
            Bare,
        }

        private const BindingFlags InstanceAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>(StringComparer.Ordinal);

        // ---- host-facing ------------------------------------------------------------------------

        // Loads the asset at a path under Application.dataPath (extension optional), e.g. "Prefabs/Unit".
        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            string file = FindFile(Application.dataPath, path, type);
            return file == null ? null : LoadFile(file, type);
        }

        // A new prefab asset made in code: it lives outside the scene (no Awake, not found by Find) until
        // Instantiate copies it. Its children are made the same way and parented with SetParent.
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true);
        }

        // The inspector's wiring of an event in a prefab made in code: a persistent call to target's method.
        public static void AddPersistentCall(UnityEventBase unityEvent, Object target, string methodName)
        {
            unityEvent.AddPersistentCall(target, methodName);
        }

        // ---- file lookup ------------------------------------------------------------------------

        private static Kind KindOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    return Kind.Prefab;
                case ".asset":
                    return Kind.ScriptableAsset;
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".psd":
                case ".tga":
                case ".bmp":
                case ".gif":
                case ".tif":
                case ".tiff":
                case ".exr":
                case ".hdr":
                    return Kind.Image;
                case ".wav":
                case ".ogg":
                case ".mp3":
                case ".aif":
                case ".aiff":
                    return Kind.Audio;
                case ".mat":
                    return Kind.Material;
                case ".shader":
                    return Kind.Shader;
                case ".fbx":
                case ".obj":
                case ".mesh":
                case ".blend":
                    return Kind.Mesh;
                case "":
                    return Kind.Bare;
                default:
                    return Kind.Text;
            }
        }

        private static bool CanLoadAs(Kind kind, Type type)
        {
            if (type == typeof(Object))
            {
                return true;
            }
            if (type == typeof(TextAsset))
            {
                return kind == Kind.Text || kind == Kind.Bare;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return kind == Kind.Prefab;
            }
            if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type))
            {
                return kind == Kind.Image || kind == Kind.Bare;
            }
            if (type == typeof(AudioClip))
            {
                return kind == Kind.Audio || kind == Kind.Bare;
            }
            if (type == typeof(Material))
            {
                return kind == Kind.Material || kind == Kind.Bare;
            }
            if (type == typeof(Shader))
            {
                return kind == Kind.Shader || kind == Kind.Bare;
            }
            if (type == typeof(Mesh))
            {
                return kind == Kind.Mesh || kind == Kind.Bare;
            }
            return kind == Kind.ScriptableAsset;
        }

        // Resolves a directory path relative to root, ignoring case as Unity does.
        internal static string FindDirectory(string root, string relative)
        {
            string dir = root;
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string part in relative.Replace('\\', '/').Split('/'))
            {
                if (part.Length == 0 || part == ".")
                {
                    continue;
                }
                string exact = Path.Combine(dir, part);
                if (Directory.Exists(exact))
                {
                    dir = exact;
                    continue;
                }
                string match = Directory.EnumerateDirectories(dir)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    return null;
                }
                dir = match;
            }
            return dir;
        }

        // Finds the file for an asset path (relative to root, extension optional) that loads as type.
        internal static string FindFile(string root, string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string p = path.Replace('\\', '/').Trim('/');
            int slash = p.LastIndexOf('/');
            string dir = FindDirectory(root, slash < 0 ? string.Empty : p.Substring(0, slash));
            if (dir == null)
            {
                return null;
            }
            string name = slash < 0 ? p : p.Substring(slash + 1);
            return FilesIn(dir, false)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                .Where(f => CanLoadAs(KindOf(f), type))
                .OrderBy(f => Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name ? 0 : 1)
                .FirstOrDefault();
        }

        internal static IEnumerable<string> FilesIn(string dir, bool recursive)
        {
            return Directory.EnumerateFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        internal static bool FileLoadsAs(string file, Type type)
        {
            return CanLoadAs(KindOf(file), type);
        }

        // ---- loading ----------------------------------------------------------------------------

        internal static Object LoadFile(string file, Type type)
        {
            Kind kind = KindOf(file);
            if (!CanLoadAs(kind, type))
            {
                return null;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadFile(file, typeof(GameObject)) as GameObject;
                return prefab == null ? null : prefab.GetComponent(type);
            }
            Type made = MadeType(kind, type);
            string key = Path.GetFullPath(file) + "|" + (kind == Kind.Image || kind == Kind.Bare ? made.FullName : string.Empty);
            Object cached;
            if (s_cache.TryGetValue(key, out cached) && cached != null)
            {
                return type.IsInstanceOfType(cached) ? cached : null;
            }
            string assetName = Path.GetFileNameWithoutExtension(file);
            Object result;
            try
            {
                switch (kind)
                {
                    case Kind.Prefab:
                        result = LoadPrefab(file, assetName, key);
                        break;
                    case Kind.ScriptableAsset:
                        result = LoadScriptableObject(file, assetName, type, key);
                        break;
                    case Kind.Text:
                        result = new TextAsset(assetName, File.ReadAllBytes(file));
                        break;
                    default:
                        if (made == typeof(TextAsset))
                        {
                            result = new TextAsset(assetName, File.ReadAllBytes(file));
                            break;
                        }
                        result = (Object)Activator.CreateInstance(made, true);
                        result.name = assetName;
                        break;
                }
            }
            catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException || e is InvalidDataException)
            {
                Debug.LogError("Could not load asset " + file + ": " + e.Message);
                return null;
            }
            if (result == null)
            {
                return null;
            }
            s_cache[key] = result;
            if (!(result is GameObject) && !(result is ScriptableObject))
            {
                Lifecycle.RegisterAsset(result);
            }
            return type.IsInstanceOfType(result) ? result : null;
        }

        private static Type MadeType(Kind kind, Type asked)
        {
            bool any = asked == typeof(Object);
            switch (kind)
            {
                case Kind.Prefab:
                    return typeof(GameObject);
                case Kind.ScriptableAsset:
                    return typeof(ScriptableObject);
                case Kind.Text:
                    return typeof(TextAsset);
                case Kind.Image:
                    // Asked as Object, an image gives a Sprite here, whereas Unity's
                    // Resources.Load gives the texture's main asset, a Texture2D.
                    return any || asked == typeof(Texture) ? (any ? typeof(Sprite) : typeof(Texture2D)) : asked;
                case Kind.Audio:
                    return typeof(AudioClip);
                case Kind.Material:
                    return typeof(Material);
                case Kind.Shader:
                    return typeof(Shader);
                case Kind.Mesh:
                    return typeof(Mesh);
                default:
                    return any ? typeof(TextAsset) : asked;
            }
        }

        internal static void Forget(Object obj)
        {
            foreach (string key in s_cache.Where(p => ReferenceEquals(p.Value, obj)).Select(p => p.Key).ToList())
            {
                s_cache.Remove(key);
            }
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        internal static Type ResolveType(string name)
        {
            Type t;
            if (s_types.TryGetValue(name, out t))
            {
                return t;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                t = a.GetType(name, false);
                if (t != null)
                {
                    break;
                }
            }
            if (t == null)
            {
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(x => x != null).ToArray();
                    }
                    t = types.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                    if (t != null)
                    {
                        break;
                    }
                }
            }
            if (t != null)
            {
                s_types[name] = t;
            }
            return t;
        }

        // ---- ScriptableObject (.asset) ---------------------------------------------------------

        private static Object LoadScriptableObject(string file, string assetName, Type asked, string key)
        {
            JObject data = JObject.Parse(File.ReadAllText(file));
            Type type = asked;
            string typeName = (string)data["$type"];
            if (typeName != null)
            {
                type = ResolveType(typeName);
                if (type == null)
                {
                    Debug.LogError("Asset " + file + ": unknown type " + typeName);
                    return null;
                }
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Asset " + file + " names no ScriptableObject type");
                return null;
            }
            if (!asked.IsAssignableFrom(type))
            {
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = assetName;
            s_cache[key] = so;
            FillFields(so, data, new Context(file, null));
            Lifecycle.RegisterAsset(so);
            Lifecycle.SendScriptableObjectMessage(so, "Awake");
            Lifecycle.SendScriptableObjectMessage(so, "OnEnable");
            return so;
        }

        // ---- prefab (.prefab) ------------------------------------------------------------------

        private sealed class Context
        {
            public readonly string File;
            public readonly GameObject Root;

            public Context(string file, GameObject root)
            {
                File = file;
                Root = root;
            }
        }

        private static Object LoadPrefab(string file, string assetName, string key)
        {
            JObject data = JObject.Parse(File.ReadAllText(file));
            List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root = BuildNode(data, null, assetName, pending);
            s_cache[key] = root;
            Context ctx = new Context(file, root);
            foreach (KeyValuePair<Component, JObject> p in pending)
            {
                FillFields(p.Key, p.Value, ctx);
            }
            return root;
        }

        private static GameObject BuildNode(JObject node, GameObject parent, string defaultName, List<KeyValuePair<Component, JObject>> pending)
        {
            GameObject go = new GameObject((string)node["name"] ?? defaultName, true);
            go._activeSelf = (bool?)node["active"] ?? true;
            go.layer = (int?)node["layer"] ?? 0;
            if (parent != null)
            {
                go._transform._parent = parent._transform;
                parent._transform._children.Add(go._transform);
            }
            JObject rect = node["rect"] as JObject;
            if (rect != null)
            {
                go.AddComponentNoLifecycle(typeof(RectTransform));
                RectTransform rt = (RectTransform)go._transform;
                rt.anchorMin = ReadValue(rect["anchorMin"], rt.anchorMin);
                rt.anchorMax = ReadValue(rect["anchorMax"], rt.anchorMax);
                rt.pivot = ReadValue(rect["pivot"], rt.pivot);
                rt.sizeDelta = ReadValue(rect["sizeDelta"], rt.sizeDelta);
                rt.anchoredPosition = ReadValue(rect["anchoredPosition"], rt.anchoredPosition);
            }
            if (node["localPosition"] != null)
            {
                go._transform.localPosition = ReadValue(node["localPosition"], Vector3.zero);
            }
            if (node["localEulerAngles"] != null)
            {
                go._transform._localRotation = Quaternion.Euler(ReadValue(node["localEulerAngles"], Vector3.zero));
            }
            go._transform._localScale = ReadValue(node["localScale"], Vector3.one);

            HashSet<Component> claimed = new HashSet<Component>();
            JArray components = node["components"] as JArray;
            if (components != null)
            {
                foreach (JObject c in components.OfType<JObject>())
                {
                    string typeName = (string)c["$type"];
                    Type type = typeName == null ? null : ResolveType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError("Prefab node " + go.name + ": unknown component type " + typeName);
                        continue;
                    }
                    Component existing = go._components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x));
                    Component comp = existing ?? go.AddComponentNoLifecycle(type);
                    claimed.Add(comp);
                    Behaviour b = comp as Behaviour;
                    if (b != null)
                    {
                        b._enabled = (bool?)c["enabled"] ?? true;
                    }
                    pending.Add(new KeyValuePair<Component, JObject>(comp, c));
                }
            }
            JArray children = node["children"] as JArray;
            if (children != null)
            {
                foreach (JObject child in children.OfType<JObject>())
                {
                    BuildNode(child, go, "GameObject", pending);
                }
            }
            return go;
        }

        private static T ReadValue<T>(JToken token, T fallback)
        {
            return token == null || token.Type == JTokenType.Null ? fallback : token.ToObject<T>();
        }

        // ---- fields ------------------------------------------------------------------------------

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceAny))
                {
                    if (!Cloner.IsSerializedField(f))
                    {
                        continue;
                    }
                    if (f.Name == name)
                    {
                        return f;
                    }
                    foreach (Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                    {
                        if (old.oldName == name)
                        {
                            return f;
                        }
                    }
                }
            }
            return null;
        }

        private static void FillFields(object target, JObject data, Context ctx)
        {
            foreach (JProperty prop in data.Properties())
            {
                if (prop.Name.StartsWith("$", StringComparison.Ordinal) || (prop.Name == "enabled" && target is Behaviour))
                {
                    continue;
                }
                FieldInfo f = FindField(target.GetType(), prop.Name);
                if (f == null && target.GetType().Assembly == typeof(Object).Assembly)
                {
                    // Engine stand-in types keep their state behind properties.
                    PropertyInfo pi = target.GetType().GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null && pi.CanWrite)
                    {
                        pi.SetValue(target, Convert(prop.Value, pi.PropertyType, ctx));
                        continue;
                    }
                }
                if (f == null)
                {
                    Debug.LogWarning("Asset " + ctx.File + ": " + target.GetType().Name + " has no serialized field " + prop.Name);
                    continue;
                }
                f.SetValue(target, Convert(prop.Value, f.FieldType, ctx));
            }
        }

        private static object Convert(JToken token, Type type, Context ctx)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ResolveReference((string)token, type, ctx);
            }
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                JArray items = (JArray)token;
                Array array = Array.CreateInstance(e, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Convert(items[i], e, ctx), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in (JArray)token)
                {
                    list.Add(Convert(item, e, ctx));
                }
                return list;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return ReadEvent((JObject)token, type, ctx);
            }
            if (token is JObject obj && !type.IsPrimitive && type.Assembly != typeof(Object).Assembly && type.Assembly != typeof(object).Assembly)
            {
                object value = Cloner.NewInstance(type);
                FillFields(value, obj, ctx);
                return value;
            }
            return token.ToObject(type);
        }

        private static UnityEventBase ReadEvent(JObject data, Type type, Context ctx)
        {
            UnityEventBase unityEvent = (UnityEventBase)Activator.CreateInstance(type, true);
            Type[] args = unityEvent.ArgumentTypes();
            foreach (JObject call in (data["calls"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string method = (string)call["method"];
                Object target = ResolveReference((string)call["target"], typeof(Object), ctx);
                GameObject go = target as GameObject;
                if (go != null)
                {
                    Object component = go._components.FirstOrDefault(c => UnityEventBase.FindMethod(c.GetType(), method, args) != null);
                    if (component == null)
                    {
                        Debug.LogWarning("Asset " + ctx.File + ": no component of " + go.name + " has a method " + method);
                    }
                    target = component ?? target;
                }
                unityEvent.AddPersistentCall(target, method);
            }
            return unityEvent;
        }

        private static Object ResolveReference(string path, Type type, Context ctx)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Object found;
            if (path == "." || path.StartsWith("./", StringComparison.Ordinal))
            {
                Transform t = ctx.Root == null ? null : (path == "." ? ctx.Root._transform : ctx.Root._transform.Find(path.Substring(2)));
                found = t == null ? null : (type == typeof(GameObject) || type == typeof(Object) ? (Object)t._gameObject : t._gameObject.GetComponent(type));
            }
            else
            {
                found = Load(path, type == typeof(Object) ? typeof(Object) : type);
            }
            if (found == null)
            {
                Debug.LogWarning("Asset " + ctx.File + ": reference " + path + " (" + type.Name + ") not found");
            }
            return found;
        }
    }
}
