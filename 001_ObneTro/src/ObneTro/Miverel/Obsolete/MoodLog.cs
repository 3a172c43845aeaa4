/*
 * Serializable wrapper holding a list of mood log entries, starting empty.
 */
using System;
using System.Collections.Generic;
using ObneTro.Miverel.Application.Utility;

namespace ObneTro.Miverel.Obsolete
{
    [Serializable]
    public class MoodLog
    {
        public List<MoodLogEntry> moods = new List<MoodLogEntry>();
    }
}
