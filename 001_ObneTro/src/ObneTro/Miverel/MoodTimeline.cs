/*
 * Deserializes a mood timeline with Json.NET into a head string and entries, each with a
 * timestamp, a moods array and nullable mood and moodCount that stay null when absent.
 */
using System;
using Newtonsoft.Json;

namespace ObneTro.Miverel
{
    [System.Serializable]
    public class MoodTimeline
    {
        public MoodTimeLineEntry[] entries { get; set; }
        public string head { get; set; }

        public static MoodTimeline FromJson(string data)
        {
            return JsonConvert.DeserializeObject<MoodTimeline>(data);
        }
    }


    [System.Serializable]
    public class MoodTimeLineEntry
    {
        public float? mood { get; set; }
        public int? moodCount { get; set; } 
        public int[] moods { get; set; }

        public long timestamp { get; set; }
    }
}
