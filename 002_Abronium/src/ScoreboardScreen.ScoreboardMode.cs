public sealed partial class ScoreboardScreen
{
    /// <summary>
    /// Public nested enum; Podium is 0 and Awards is 7.
    /// </summary>
    public enum ScoreboardMode
    {
        Podium,
        Summary,
        Ranking,
        Standings,
        Standard,
        Round,
        Final,
        Awards
    }
}
