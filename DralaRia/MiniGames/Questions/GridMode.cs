/*
 * Six named grid modes, from colours and numbers to a board.
 */
namespace DralaRia.MiniGames.Questions
{
    public enum GridMode { Colors, Numbers, Tokens, Lines, Letters, Board }
}
