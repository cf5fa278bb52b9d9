namespace DralaRia.MiniGames.Runtime
{
    /// <summary>A game with a clock on each step.</summary>
    public interface IStepClock
    {
        /// <summary>
        /// A value of zero or less means the step is untimed.
        /// </summary>
        double StepClock { get; }
        double StepClockLeft { get; }
    }
}
