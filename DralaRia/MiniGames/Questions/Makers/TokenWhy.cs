namespace DralaRia.MiniGames.Questions.Makers;

/// How a character is described, for in a why-line.
internal static class TokenWhy
{
    /// <summary>
    /// Keys come out as "q.why.a_shape." plus the shape number.
    /// </summary>
    public static string Shape(int token) => Ask.Key("q.why.a_shape." + Token.ShapeOf(token));
    public static string Color(int token) => Ask.Key(Token.ColorKey(Token.ColorOf(token)));
}
