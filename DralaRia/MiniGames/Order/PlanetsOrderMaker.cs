using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DralaRia.MiniGames.Order;

/// <summary>
/// Planets in order: by distance from the Sun on the lower levels, then from smallest to largest.
/// </summary>
public sealed class PlanetsOrderMaker : OrderMaker
{
    /// <summary>In order of distance from the Sun: catalogue key, distance in millions of km and diameter in km.</summary>
    public static readonly (string Key, int Million, int Km)[] Planets =
    {
        ("order.planet.mercury", 58, 4879),
        ("order.planet.venus", 108, 12104),
        ("order.planet.earth", 150, 12756),
        ("order.planet.mars", 228, 6792),
        ("order.planet.jupiter", 779, 142984),
        ("order.planet.saturn", 1432, 120536),
        ("order.planet.uranus", 2867, 51118),
        ("order.planet.neptune", 4515, 49528)
    };

    public override int Levels => 7;

    public override OrderPuzzle Make(int level, Random random)
    {
        bool size = level >= 5;
        int count = level switch { 1 => 3, 2 => 4, 3 => 5, 4 => 8, 5 => 4, 6 => 6, _ => 8 };
        OrderPuzzle puzzle = new OrderPuzzle { PromptKey = size ? "order.planets.size" : "order.planets.sun", TimeLimit = (level == 4 || level == 7) ? 30 : 0, Values = new List<string>(), ValueKey = size ? "order.value.km" : "order.value.million_km" };
        List<int> picked = new List<int>();

        // By distance, a run of neighbours is picked; planet 0 to 5 starts a run of three.
        if (!size && count < Planets.Length)
        {
            int start = random.Next(Planets.Length - count + 1);   // consecutive ones, near each other
            for (int i = 0; i < count; i++) picked.Add(start + i);
        }
        else
        {
            for (int i = 0; i < Planets.Length; i++) picked.Add(i);
            while (picked.Count > count) picked.RemoveAt(random.Next(picked.Count));
        }

        // By size, the picked planets are re-sorted by diameter, which is the answer order.
        if (size) picked.Sort((a, b) => Planets[a].Km.CompareTo(Planets[b].Km));

        foreach (int index in picked)
        {
            puzzle.Items.Add(Planets[index].Key);
            puzzle.Values.Add(Grouped(size ? Planets[index].Km : Planets[index].Million));
        }

        // The reason key ends in the number of planets, such as q.why.order.planets.size4.
        puzzle.WhyKey = (size ? "q.why.order.planets.size" : "q.why.order.planets.sun") + puzzle.Items.Count;
        List<string> args = new List<string>();

        foreach (string key in puzzle.Items)
        {
            // The "@" marks each argument as a catalogue key rather than plain text.
            args.Add("@" + key);
        }

        args.Add(string.Join(" < ", puzzle.Values));
        puzzle.WhyArgs = args.ToArray();

        return puzzle;
    }

    /// <summary>Thousands separated, so a size's own figures read at once rather than as one long row of digits.</summary>
    public static string Grouped(int value)
    {
        string digits = value.ToString(CultureInfo.InvariantCulture);

        // Values below 10000 stay as they are: 4879 stays 4879, 142984 becomes 142.984.
        if (value < 10000) return digits;

        StringBuilder grouped = new StringBuilder();
        for (int i = 0; i < digits.Length; i++)
        {
            if (i > 0 && (digits.Length - i) % 3 == 0) grouped.Append('.');
            grouped.Append(digits[i]);
        }

        return grouped.ToString();
    }
}
