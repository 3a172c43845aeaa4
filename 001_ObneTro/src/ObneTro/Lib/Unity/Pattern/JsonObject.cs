using ObneTro.Lib.Unity.Json;

namespace ObneTro.Lib.Unity.Pattern {
    /// <summary>
    /// It is representation a simple object with JSON renderer
    /// </summary>
    public class JsonObject {
        /// <summary>
        /// Create model from Json
        /// </summary>
        /// <typeparam name="T">Type of the model</typeparam>
        /// <param name="data">JSON string</param>
        /// <returns>Filled model</returns>
        public static T FromJson<T>(string data) {
            // Parsing depends on Json.usedLibrary; with the default Unity JsonUtility, T must be a
            // serializable class or struct.
            return Json.Json.FromJson<T>(data);
        }

        /// <summary>
        /// Convert model to JSON string
        /// </summary>
        /// <returns>JSON string</returns>
        public string ToJson() {
            // Passes the runtime object, so fields declared in subclasses are included.
            return Json.Json.ToJson(this);
        }
    }
}
