using System.Globalization;

namespace DralaRia.MiniGames.Pantry;

/// <summary>
/// One jar on the pantry shelves: how much it holds, in grams or millilitres, and of which sort.
/// The default jar is an empty slot.
/// </summary>
public struct PantryJar
{
    public int Amount;

    /// <summary>A bottle of liquid rather than a jar by weight.</summary>
    public bool Liquid;

    /// <summary>The label is written in the big unit, kilograms or litres.</summary>
    public bool Big;

    public bool Empty => Amount == 0;

    /// <summary>
    /// Two jars join when they hold the same amount of the same sort; how the label is written does
    /// not matter.
    /// </summary>
    public bool Same(PantryJar other) => !Empty && Amount == other.Amount && Liquid == other.Liquid;

    /// <summary>The amount as the label writes it: 250, or 0.25 in the big unit.</summary>
    public string Number => (Big ? Amount / 1000.0 : Amount).ToString(CultureInfo.InvariantCulture);

    /// <summary>The label's unit: g, kg, ml or l.</summary>
    public string Unit => Liquid ? Big ? "l" : "ml" : Big ? "kg" : "g";
}

/// <summary>What a level asks for, by <see cref="PantryGame.LevelPlan"/>.</summary>
public sealed class PantryLevel
{
    /// <summary>The amount the top jar must reach.</summary>
    public int Target;

    /// <summary>Labels mix the small and the big unit.</summary>
    public bool Mixed;

    /// <summary>The asked sort is liquid.</summary>
    public bool Liquid;

    /// <summary>Jars of the other sort come in as well.</summary>
    public bool Both;
}
