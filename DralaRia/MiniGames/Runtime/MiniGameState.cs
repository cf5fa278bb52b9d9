/*
 * Ready before start, Playing or Paused in play, Finished at the end.
 */
namespace DralaRia.MiniGames.Runtime
{
    public enum MiniGameState { Ready, Playing, Paused, Finished }
}
