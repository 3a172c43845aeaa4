/*
 * Timeline span choices, Hour through Year, plus an All member.
 */
namespace ObneTro.Miverel
{
    public enum MoodTimelineType
    {
        Hour,
        Day,
        Week,
        Month,
        Year,
        All
    }
}
