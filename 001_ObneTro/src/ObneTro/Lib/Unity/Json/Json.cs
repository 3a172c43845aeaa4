using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ObneTro.Lib.Unity.Json {
    /// <summary>
    /// Unify JSON renderers
    /// </summary>
    public static class Json {
        /// <summary>
        /// Used library, default UNITY_JSON
        /// </summary>
        public static JsonLibrary usedLibrary = JsonLibrary.UNITY_JSON;
        /// <summary>
        /// Settings object to define NewtonSoft.Json behaivors
        /// </summary>
        static JsonSerializerSettings settings = new JsonSerializerSettings {
            ContractResolver = new MyContractResolver()
        };

        /// <summary>
        /// Convert object to JSON string object
        /// </summary>
        /// <param name="obj">Object to convert to JSON string</param>
        /// <returns>JSON string</returns>
        public static string ToJson(object obj) {
            // If usedLibrary matches neither case, the result stays null.
            string data = null;
            switch (usedLibrary) {
                //Convert by Unity JSON
                case JsonLibrary.UNITY_JSON:
                    // JsonUtility writes public and [SerializeField] fields only and ignores
                    // properties.
                    data = UnityEngine.JsonUtility.ToJson(obj);
                    break;
                //Convert by NewtonSoft.Json converter 
                case JsonLibrary.NEWTONSOFT_JSON:
                    // The settings use MyContractResolver, so non-public fields and properties are
                    // written as well.
                    data = JsonConvert.SerializeObject(obj, settings);
                    break;
            }

            return data;
        }

        /// <summary>
        /// Create object from JSON string
        /// </summary>
        /// <typeparam name="T">Type of created object</typeparam>
        /// <param name="json">JSON string</param>
        /// <returns>Object value</returns>
        public static T FromJson<T>(string json) {
            // If usedLibrary matches neither case, the result is default(T).
            T obj = default(T);
            switch (usedLibrary) {
                //Convert by Unity JSON
                case JsonLibrary.UNITY_JSON:
                    // JsonUtility cannot create top-level arrays or primitives, so T must be a
                    // serializable class or struct.
                    obj = UnityEngine.JsonUtility.FromJson<T>(json);
                    break;
                //Convert by NewtonSoft.Json converter 
                case JsonLibrary.NEWTONSOFT_JSON:
                    obj = JsonConvert.DeserializeObject<T>(json, settings);
                    break;
            }

            return obj;
        }
    }

    /// <summary>
    /// Create NewtonSoft.Json contract for read and write private field/properties
    /// </summary>
    public class MyContractResolver : DefaultContractResolver {
        protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization) {
            // Collects every instance property and field, public or not, in place of Newtonsoft's
            // default member selection.
            var props = type
                   .GetProperties(System.Reflection.BindingFlags.Instance 
                                | System.Reflection.BindingFlags.Public 
                                | System.Reflection.BindingFlags.NonPublic)
                   .Select(p => base.CreateProperty(p, memberSerialization))
                 .Union(type
                   .GetFields(System.Reflection.BindingFlags.Instance
                                | System.Reflection.BindingFlags.Public
                                | System.Reflection.BindingFlags.NonPublic)
                   .Select(f => base.CreateProperty(f, memberSerialization)))
                 .ToList();
            // Marks every member as readable and writable regardless of its access modifier.
            props.ForEach(p => { p.Writable = true; p.Readable = true; });
            return props;
        }
    }
}
