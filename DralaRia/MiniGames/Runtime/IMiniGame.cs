/*
 * A mini game is initialized once, then started, ticked with elapsed seconds, paused or resumed,
 * finished or abandoned, scored, and reset to replay.
 */
namespace DralaRia.MiniGames.Runtime
{
    public interface IMiniGame
    {
        MiniGameState State { get; }
        bool Passed { get; }
        void Initialize(MiniGameSetup setup);
        void StartGame();
        void PauseGame();
        void ResumeGame();
        void Tick(double seconds);
        void Abandon();
        MiniGameScore GetScore();
        void ResetGame();
    }
}
