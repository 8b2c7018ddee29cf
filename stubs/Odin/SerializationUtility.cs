// Stand-in for Odin Serializer (Sirenix.Serialization): object graphs to bytes and back, kept through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Sirenix.Serialization
{
    public enum DataFormat
    {
        Binary = 0,
        JSON = 1,
        Nodes = 2
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }

    // Stores what Odin stores: public fields, fields marked [SerializeField] or [OdinSerialize], properties marked
    // [OdinSerialize]; never [NonSerialized] ones, delegates nor engine objects. Types and shared references are kept.
    public static class SerializationUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            ContractResolver = new OdinLikeResolver(),
            Converters = { new PairListDictionaryConverter() }
        };

        public static byte[] SerializeValue<T>(T value, DataFormat format)
            => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Box<T> { value = value }, settings));

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format)
        {
            if (bytes == null || bytes.Length == 0) return default;
            var box = JsonConvert.DeserializeObject<Box<T>>(Encoding.UTF8.GetString(bytes), settings);
            return box == null ? default : box.value;
        }

        // The root goes in a box so that its own type name is written like any member's.
        sealed class Box<T>
        {
            public T value;
        }

        sealed class OdinLikeResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(OdinSerializeAttribute))) members.Add(f);
                    }
                    foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (p.IsDefined(typeof(OdinSerializeAttribute)) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) members.Add(p);
                    }
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // The backing field of an auto-property marked [field: SerializeField] or [OdinSerialize].
                        if (f.IsDefined(typeof(CompilerGeneratedAttribute)) && (f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(OdinSerializeAttribute))))
                            members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.DeclaringType.Name + "." + member.Name;
                property.Readable = true;
                property.Writable = true;
                if (typeof(UnityEngine.Object).IsAssignableFrom(property.PropertyType) || typeof(Delegate).IsAssignableFrom(property.PropertyType))
                    property.Ignored = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface &&
                    objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }

        // Dictionaries whose keys are not strings, numbers or enums are written as lists of key/value pairs.
        sealed class PairListDictionaryConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                var args = DictionaryArgs(objectType);
                if (args == null) return false;
                var key = args[0];
                return !(key == typeof(string) || key.IsPrimitive || key.IsEnum || key == typeof(decimal));
            }

            static Type[] DictionaryArgs(Type type)
            {
                var i = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                    ? type
                    : type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                return i?.GetGenericArguments();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var args = DictionaryArgs(value.GetType());
                writer.WriteStartArray();
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    writer.WriteStartArray();
                    serializer.Serialize(writer, e.Key, args[0]);
                    serializer.Serialize(writer, e.Value, args[1]);
                    writer.WriteEndArray();
                }
                writer.WriteEndArray();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var args = DictionaryArgs(objectType);
                var concrete = objectType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : objectType;
                var dict = (IDictionary)Activator.CreateInstance(concrete, true);
                reader.Read();
                while (reader.TokenType == JsonToken.StartArray)
                {
                    reader.Read();
                    var key = serializer.Deserialize(reader, args[0]);
                    reader.Read();
                    var val = serializer.Deserialize(reader, args[1]);
                    reader.Read(); // end of pair
                    reader.Read(); // next pair or end
                    dict[key] = val;
                }
                return dict;
            }
        }
    }
}
