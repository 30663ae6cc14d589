// Stand-in for SharpSerializer (Polenter.Serialization): the Newtonsoft.Json settings behind it.
// - Members: public instance properties with a public getter and a public setter, not indexers, not marked
//   [ExcludeFromSerialization]; a struct with no such property is written by its public instance fields.
// - Values always replace what a constructor put in a property (the setter is always called).
// - "$type" (a plain type name such as "Derelicts.Map"; generic arguments as [[Name, Assembly]]) is written
//   wherever the value's type differs from the declared one; "$id"/"$ref" keep shared objects shared.
// - Dictionaries whose keys are not strings are written as arrays of {"Key": ..., "Value": ...}.
// - Engine objects (UnityEngine.Object: sprites, game objects, assets) are not data: written as null.
// - Enums by name; byte arrays as base64; DateTime round-trips with its kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Polenter.Serialization
{
    /// <summary>
    /// CreateSerializer builds a new JsonSerializer on each call, but all of them share one
    /// contract resolver and one binder, so the contracts Newtonsoft caches in the resolver are
    /// built only once per type. The resolver picks members by walking from the type up to object,
    /// collecting each level's properties in metadata order and then putting base levels first. It
    /// also sends dictionaries with non-string keys to KeyValueListConverter. The binder writes
    /// type names without versions, and on reading it searches the loaded assemblies by simple name
    /// before it tries to load one. Engine objects go through EngineObjectConverter instead of a
    /// contract.
    /// </summary>
    internal static class SharpSerializerJson
    {
        private static readonly PropertiesOnlyContractResolver Resolver = new PropertiesOnlyContractResolver();
        private static readonly PlainTypeNameBinder Binder = new PlainTypeNameBinder();

        internal static JsonSerializer CreateSerializer()
        {
            // SharpSerializer itself writes XML when made with its default constructor, while
            // these settings write JSON, so a file written by one is not read by the other.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = Resolver,
                SerializationBinder = Binder,
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                DateParseHandling = DateParseHandling.None,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
                MaxDepth = 512,
                Formatting = Formatting.Indented,
            };
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new EngineObjectConverter());
            return JsonSerializer.Create(settings);
        }
    }

    internal sealed class PropertiesOnlyContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            if (objectType.IsValueType)
            {
                contract.IsReference = false;      // a struct is a value: no "$id"
            }
            var dictionary = contract as JsonDictionaryContract;
            if (dictionary != null && KeyValueListConverter.GetKeyValueTypes(objectType) != null
                && dictionary.DictionaryKeyType != null && dictionary.DictionaryKeyType != typeof(string))
            {
                contract.Converter = KeyValueListConverter.Instance;
            }
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var result = new List<JsonProperty>();
            foreach (var member in SelectMembers(type))
            {
                var property = CreateProperty(member, MemberSerialization.OptOut);
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                result.Add(property);
            }
            return result;
        }

        /// <summary>The serialized members, base class first, each class in declaration order.</summary>
        private static IEnumerable<MemberInfo> SelectMembers(Type type)
        {
            var seen = new HashSet<string>();
            var levels = new List<List<MemberInfo>>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var level = new List<MemberInfo>();
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(p => p.MetadataToken))
                {
                    if (p.GetIndexParameters().Length > 0) continue;
                    if (p.GetGetMethod() == null || p.GetSetMethod() == null) continue;
                    if (!seen.Add(p.Name)) continue;      // hidden by a property of a derived class
                    if (p.IsDefined(typeof(ExcludeFromSerializationAttribute), true)) continue;
                    level.Add(p);
                }
                levels.Insert(0, level);
            }
            var members = levels.SelectMany(l => l).ToList();
            if (type.IsValueType && members.Count == 0)
            {
                members = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly).Cast<MemberInfo>().ToList();
            }
            return members;
        }
    }

    /// <summary>Writes engine objects (sprites, game objects, assets) as null: they are not saved data.</summary>
    internal sealed class EngineObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return null;
        }
    }

    /// <summary>A dictionary as an array of Key/Value pairs, so that any key type comes back.</summary>
    internal sealed class KeyValueListConverter : JsonConverter
    {
        internal static readonly KeyValueListConverter Instance = new KeyValueListConverter();

        internal static Type[] GetKeyValueTypes(Type type)
        {
            foreach (var candidate in new[] { type }.Concat(type.GetInterfaces()))
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return candidate.GetGenericArguments();
                }
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return GetKeyValueTypes(objectType) != null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var types = GetKeyValueTypes(value.GetType());
            writer.WriteStartArray();
            foreach (var pair in (IEnumerable)value)
            {
                var pairType = pair.GetType();
                writer.WriteStartObject();
                writer.WritePropertyName("Key");
                serializer.Serialize(writer, pairType.GetProperty("Key").GetValue(pair), types[0]);
                writer.WritePropertyName("Value");
                serializer.Serialize(writer, pairType.GetProperty("Value").GetValue(pair), types[1]);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var types = GetKeyValueTypes(objectType);
            var concrete = objectType.IsInterface || objectType.IsAbstract
                ? typeof(Dictionary<,>).MakeGenericType(types)
                : objectType;
            var dictionary = Activator.CreateInstance(concrete, true);
            var add = typeof(IDictionary<,>).MakeGenericType(types).GetMethod("Add");

            if (reader.TokenType != JsonToken.StartArray)
                throw new JsonSerializationException("Expected an array of Key/Value pairs for " + objectType);
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType != JsonToken.StartObject)
                    throw new JsonSerializationException("Expected a Key/Value pair for " + objectType);
                object key = null, value = null;
                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                {
                    var name = (string)reader.Value;
                    reader.Read();
                    if (name == "Key") key = serializer.Deserialize(reader, types[0]);
                    else if (name == "Value") value = serializer.Deserialize(reader, types[1]);
                    else reader.Skip();
                }
                add.Invoke(dictionary, new[] { key, value });
            }
            return dictionary;
        }
    }

    /// <summary>Type names without assembly versions: "Derelicts.Map", "System.Collections.Generic.List`1[[Derelicts.Item, Game]]".</summary>
    internal sealed class PlainTypeNameBinder : ISerializationBinder
    {
        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = Name(serializedType);
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            var fullName = assemblyName == null ? typeName : typeName + ", " + assemblyName;
            var type = Type.GetType(fullName, FindAssembly, FindType, false);
            if (type == null)
                throw new JsonSerializationException("Unknown type in serialized data: " + fullName);
            return type;
        }

        private static string Name(Type type)
        {
            if (type.IsArray)
            {
                return Name(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                var args = type.GetGenericArguments().Select(a => "[" + Name(a) + ", " + a.Assembly.GetName().Name + "]");
                return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", args) + "]";
            }
            return type.FullName;
        }

        private static Assembly FindAssembly(AssemblyName name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
                    return assembly;
            }
            try
            {
                return Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Type FindType(Assembly assembly, string name, bool ignoreCase)
        {
            if (assembly != null)
                return assembly.GetType(name, false, ignoreCase);
            var type = Type.GetType(name, false, ignoreCase);
            if (type != null) return type;
            foreach (var candidate in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = candidate.GetType(name, false, ignoreCase);
                if (type != null) return type;
            }
            return null;
        }
    }
}
