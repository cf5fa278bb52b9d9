/*
 * Race results, from still racing to a rival leaving.
 */
namespace DralaRia.MiniGames.Runtime
{
    public enum RaceOutcome { Racing, Waiting, Won, Lost, Tie, RivalLeft }
}
