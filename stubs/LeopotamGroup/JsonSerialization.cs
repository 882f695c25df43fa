// Stand-in for LeopotamGroup's JsonSerialization (LeopotamGroup.Serialization), written for this project on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LeopotamGroup.Serialization {
    /// <summary>Gives the JSON name of a field.</summary>
    [AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonNameAttribute : Attribute {
        /// <summary>JSON name.</summary>
        public readonly string Name;

        /// <summary>Names the field.</summary>
        public JsonNameAttribute (string name) {
            Name = name;
        }
    }

    /// <summary>Leaves a member out of the JSON.</summary>
    [AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute { }

    /// <summary>JSON of public instance fields, named by [JsonName], [JsonIgnore] skipped.</summary>
    public static class JsonSerialization {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
            ContractResolver = new FieldResolver (),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>Object to JSON.</summary>
        public static string Serialize (object obj) {
            return JsonConvert.SerializeObject (obj, Settings);
        }

        /// <summary>JSON to T; null JSON throws.</summary>
        public static T Deserialize<T> (this string json) {
            return JsonConvert.DeserializeObject<T> (json, Settings);
        }

        sealed class FieldResolver : DefaultContractResolver {
            protected override List<MemberInfo> GetSerializableMembers (Type objectType) {
                var members = new List<MemberInfo> ();
                foreach (var field in objectType.GetFields (BindingFlags.Public | BindingFlags.Instance)) {
                    if (!field.IsDefined (typeof (JsonIgnoreAttribute), true)) {
                        members.Add (field);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty (MemberInfo member, MemberSerialization memberSerialization) {
                var property = base.CreateProperty (member, memberSerialization);
                var name = member.GetCustomAttribute<JsonNameAttribute> ();
                if (name != null) {
                    property.PropertyName = name.Name;
                }
                return property;
            }
        }
    }
}
