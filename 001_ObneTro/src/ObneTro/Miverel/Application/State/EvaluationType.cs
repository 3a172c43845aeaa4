/*
 * Serializable evaluation kinds; explicit numbers keep stored integer values stable if members are
 * reordered.
 */
using System;

namespace ObneTro.Miverel.Application.State
{
	[System.Serializable]
	public enum EvaluationType
	{
        unknown = 0,
        location = 1,
        all = 2,
        link = 3,

        /// <summary>
        /// Base kind, then its hour-to-year variants, numbered 4 to 9.
        /// </summary>
        personalHistory = 4,
        personalHistoryHour = 5,
        personalHistoryDay = 6,
        personalHistoryWeek = 7,
        personalHistoryMonth = 8,
        personalHistoryYear = 9,

        /// <summary>
        /// Same pattern as personal history, numbered 10 to 15.
        /// </summary>
        moodTimeline = 10,
        moodTimelineHour = 11,
        moodTimelineDay = 12,
        moodTimelineWeek = 13,
        moodTimelineMonth = 14,
        moodTimelineYear = 15
	}
}
