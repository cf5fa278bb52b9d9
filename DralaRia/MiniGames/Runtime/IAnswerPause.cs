namespace DralaRia.MiniGames.Runtime
{
    /// <summary>A game that pauses to show the right answer.</summary>
    public interface IAnswerPause
    {
        /// <summary>
        /// True only while the right answer is on display.
        /// </summary>
        bool ShowingAnswer { get; }
        void EndAnswerPause();
    }
}
