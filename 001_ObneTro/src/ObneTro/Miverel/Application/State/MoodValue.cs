/*
 * Six mood levels ordered from SuperGood (0) to SuperBad (5).
 */
namespace ObneTro.Miverel.Application.State
{
    public enum MoodValue
    {
        SuperGood, Good, NeutralGood, NeutralBad, Bad, SuperBad
    }
}
