// Stand-in for the Unity engine: JsonUtility with Unity's rules. Only fields are written and
// read: public ones and those marked [SerializeField], not static, const, readonly or
// [NonSerialized]; of types Unity serializes (primitives, strings, enums, arrays and List<T>,
// the engine's structs and [Serializable] classes). Properties and dictionaries are left out.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// NullValueHandling.Include writes a null string or class field as null, where Unity
        /// writes an empty string or an object of default fields.
        /// </summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // Json.NET also reads a top-level array or bare value here, where Unity throws
            // ArgumentException because the JSON must represent an object.
            try { return JsonConvert.DeserializeObject<T>(json, Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Unity indents with four spaces.
            var text = new System.IO.StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(Settings).Serialize(writer, obj);
            return text.ToString();
        }

        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.Name.Contains("<")) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!Serializable(f.FieldType)) continue;
                        members.Add(f);
                    }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            static bool Serializable(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
                if (type.IsArray) return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && Serializable(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type element = type.GetGenericArguments()[0];
                    return !element.IsArray && !(element.IsGenericType && element.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(element);
                }
                if (type.IsGenericType || type.IsAbstract || type.IsInterface) return false;
                if (type.Namespace == "UnityEngine" && type.IsValueType) return true;
                return (type.Attributes & TypeAttributes.Serializable) != 0;
            }
        }
    }
}
