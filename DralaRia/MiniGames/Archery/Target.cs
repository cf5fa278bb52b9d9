namespace DralaRia.MiniGames.Archery;

/// <summary>
/// One target on the shooting range: the answer it shows and whether it is right.
/// </summary>
public sealed class Target
{
    public string Text { get; set; } = "";
    public bool Right { get; set; }
    public double Y { get; set; }
    public double Low { get; set; }
    public double High { get; set; }
    /// <summary>
    /// The move direction, stored as an int.
    /// </summary>
    public int Direction { get; set; }
}
