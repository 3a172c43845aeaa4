namespace ObneTro.Lib.Unity.Pattern {
    /// <summary>
    /// Lets a JSON string be read into a model directly: json.FromJson&lt;T&gt;().
    /// </summary>
    public static class JsonExtensions {
        public static T FromJson<T>(this string json) {
            return Json.Json.FromJson<T>(json);
        }
    }
}
