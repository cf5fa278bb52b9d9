namespace DralaRia.MiniGames.Runtime
{
    /// <summary>A game played as a run of steps.</summary>
    public interface IStepRun
    {
        /// <summary>
        /// StepNumber runs from 1 and never exceeds Steps.
        /// </summary>
        int Steps { get; }
        int StepsAnswered { get; }
        int StepNumber { get; }
        int CorrectSteps { get; }
        int PassCorrect { get; }
        int Level { get; }
        int Pressure { get; }
    }
}
