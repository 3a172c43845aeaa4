/*
 * Serializable shapes for theme news: ThemeNews wraps a SearchResult holding a found count and a
 * message.
 */
using System;
using ObneTro.Lib.Unity.Pattern;

namespace ObneTro.Miverel.Backend.Types
{
    [Serializable]
    public class ThemeNews : JsonObject
    {
        public SearchResult searchresult;
    }

    [Serializable]
    public class SearchResult
    {
        public int numFound;
        public string message;
    }
}
