/*
 * Serializable mood record, plus a state holding mood log entries and moods still waiting to be
 * sent.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.Utility;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class Mood : JsonObject
    {
        public string clusterCode;
        public bool dorsBefore;
        public int dorsId;
        /// <summary>
        /// Latitude and longitude are nullable, so a mood can be stored without a position.
        /// </summary>
        public float? latitude;
        public float? longitude;
        public MoodValue mood;
        public long timestamp;
        public int userId;
    }

    [Serializable]
    public class MoodsState
    {
        public List<MoodLogEntry> themes = new List<MoodLogEntry>();
        public List<Mood> sendPendingMoods = new List<Mood>();
    }
}
