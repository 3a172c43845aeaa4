namespace ObneTro.Miverel
{
    /// <summary>
    /// The emoji's moods in sprite order, best first, as MoodValue.
    /// </summary>
    public enum MoodEntry
    {
        SupperHappy,
        Happy,
        Neutral,
        Curious,
        Unhappy,
        VeryUnhappy
    }
}
