namespace DralaRia.MiniGames.Runtime
{
    /// <summary>A game that can explain a wrong answer.</summary>
    public interface IExplainsMistake
    {
        /// <summary>
        /// Null when there is no note to show.
        /// </summary>
        string WhyKey { get; }
        string[] WhyArgs { get; }
    }
}
