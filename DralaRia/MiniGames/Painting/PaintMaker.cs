using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions.Makers;
using static DralaRia.MiniGames.Questions.Makers.Paint;

namespace DralaRia.MiniGames.Painting;

// One painting round: a scene, a palette of colours, and an order for
// each part of the picture -- a warm or cool colour, the mix of two
// colours, or the opposite of a colour on the wheel.
//
// By level the picture has more parts, the palette more colours, and
// more of the orders are mixes and opposites.  Levels 1-4 use only the
// first colours of each kind; levels 5-6 use all of them.
public sealed class PaintMaker
{
    public int Levels => Shapes.Length;
    /// <summary>
    /// Fits has one entry per scene and six places each, which is the largest number of parts in
    /// Shapes.
    /// </summary>
    public const int Scenes = 4, MostParts = 6;

    // How many colours of each kind the lower levels use.
    const int Plain = 4;

    // The wheel's warm and cool colours.
    static readonly int[] Warm =
    {
        0xE5_39_35, 0xFB_8C_00, 0xFD_D8_35, 0xF4_8F_B1,
        0xF4_51_1E, 0xFF_B3_00, 0x8E_1B_1B,
    };
    static readonly int[] Cool =
    {
        0x1E_63_D6, 0x43_A0_47, 0x8E_24_AA, 0x90_CA_F9,
        0x00_89_7B, 0x5E_35_B1, 0x0D_2C_6B, 0xA5_D6_A7, 0x1B_5E_20,
    };

    // Pairs of opposite colours on the wheel.
    static readonly (int, int)[] Across =
    {
        (0xE5_39_35, 0x43_A0_47),
        (0x1E_63_D6, 0xFB_8C_00),
        (0xFD_D8_35, 0x8E_24_AA),
        (0xFF_B3_00, 0x5E_35_B1),
        (0xF4_51_1E, 0x00_89_7B),
    };

    // { parts, palette colours, mixes, opposites }.
    static readonly int[][] Shapes =
    {
        new[] { 3, 4, 0, 0 },
        new[] { 4, 6, 0, 0 },
        new[] { 4, 6, 1, 0 },
        new[] { 5, 7, 1, 1 },
        new[] { 5, 8, 2, 1 },
        new[] { 6, 8, 2, 2 },
    };

    // What each part of each scene needs: 'w' a warm colour, 'c' a cool
    // one, '*' either.
    static readonly string[] Fits =
    {
        "**w***", "*cw***", "*cc***", "*c****",
    };

    /// <summary>
    /// Whether a warm or cool colour fits a part of a scene.
    /// </summary>
    public static bool Fit(int scene, int part, bool warm)
    {
        char need = Fits[scene][part];
        // '==' binds tighter than '||', so this reads need == '*' || ((need == 'w') == warm): a
        // 'c' place takes a colour only when warm is false.
        return need == '*' || need == 'w' == warm;
    }

    public static bool IsWarm(int color) => Array.IndexOf(Warm, color) >= 0;

    public static bool IsCool(int color) => Array.IndexOf(Cool, color) >= 0;

    public PaintRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        var shape = Shapes[level - 1];
        int parts = shape[0], picture = shape[1];
        bool fine = level >= 5;

        // Whether the level uses a wheel colour: the first few of each
        // kind, or all of them from level 5.
        bool Dot(int color)
        {
            int w = Array.IndexOf(Warm, color), c = Array.IndexOf(Cool, color);
            // Below level 5, only the first Plain (4) entries of Warm and Cool count.
            return fine ? w >= 0 || c >= 0 : (w >= 0 && w < Plain) || (c >= 0 && c < Plain);
        }


        var round = new PaintRound { Scene = random.Next(Scenes) };

        // The mixes and opposites are picked first, and the colour that
        // answers each goes into the palette.
        var palette = new List<int>();
        var orders = new List<PaintOrder>();

        // Mixes whose result the level uses, only the simpler ones on
        // the lower levels.
        var mixes = new List<(int, int, int, int)>();
        foreach (var mix in ColorMixingMaker.Mixes)
            if (Dot(mix.Item3)
                && mix.Item4 <= (level <= 3 ? 1 : level == 4 ? 2 : 5))
                mixes.Add(mix);
        Shuffle(mixes, random);
        for (int i = 0; i < shape[2] && i < mixes.Count; i++)
        {
            var mix = mixes[i];
            // A mix whose result is already in the palette is skipped and still uses up one of the
            // shape's mixes, so a round can have fewer mixes than asked.
            if (palette.Contains(mix.Item3)) continue;
            palette.Add(mix.Item3);
            orders.Add(new PaintOrder
            {
                Kind = PaintOrder.Sort.Mix,
                A = mix.Item1, B = mix.Item2,
                WhyKey = ColorMixingMaker.Why(mix.Item1, mix.Item2, mix.Item3),
                WhyArgs = new[] { Name(mix.Item1), Name(mix.Item2), Name(mix.Item3) }
            });
        }

        // Opposite pairs the level uses, asked for either way round.  A
        // pair whose answer is already in the palette is skipped.
        var across = new List<(int, int)>();
        foreach (var pair in Across)
            if (Dot(pair.Item1) && Dot(pair.Item2)) across.Add(pair);
        Shuffle(across, random);
        for (int i = 0, done = 0; done < shape[3] && i < across.Count; i++)
        {
            bool reversed = random.Next(2) == 0;
            int ask = reversed ? across[i].Item2 : across[i].Item1;
            int other = reversed ? across[i].Item1 : across[i].Item2;
            // A skipped pair does not count towards the opposites asked for; the next shuffled
            // pair is tried.
            if (palette.Contains(other)) continue;
            palette.Add(other);
            done++;
            var o = new PaintOrder { Kind = PaintOrder.Sort.Opposite, A = ask };
            if (Primary(ask) || Primary(other))
            {
                // With a primary in the pair, the explanation also names
                // the two other primaries.
                int their = Primary(ask) ? ask : other;
                // These three are the primaries; the one in the pair is removed, which leaves the
                // other two.
                var theirs = new List<int> { 0xE5_39_35, 0xFD_D8_35, 0x1E_63_D6 }; theirs.Remove(their);
                o.WhyKey = Primary(ask) ? "q.why.complementary.primary" : "q.why.complementary.secondary";
                o.WhyArgs = new[] { Name(ask), Name(other), Name(theirs[0]), Name(theirs[1]) };
            }
            else
            {
                o.WhyKey = "q.why.complementary.between";
                o.WhyArgs = new[] { Name(ask), Name(other) };
            }
            orders.Add(o);
        }

        // The rest of the palette is filled with unused wheel colours,
        // at least two warm and two cool where the palette allows.
        var spare = new List<int>();
        foreach (int c in Warm) if (Dot(c) && !palette.Contains(c)) spare.Add(c);
        foreach (int c in Cool) if (Dot(c) && !palette.Contains(c)) spare.Add(c);
        Shuffle(spare, random);
        int Count(Func<int, bool> of)
        {
            int count = 0;
            foreach (int color in palette) if (of(color)) count++;
            return count;
        }
        void Take(Func<int, bool> of)
        {
            int i = spare.FindIndex(color => of(color));
            if (i < 0) return;
            palette.Add(spare[i]);
            spare.RemoveAt(i);
        }
        // A palette of 4 asks for 2 warm and 2 cool; a palette of fewer than 4 asks for one less
        // of each. When spare runs out, Take adds nothing and the loop would not end.
        while (Count(IsWarm) < Math.Min(2, picture / 2))
            Take(IsWarm);
        while (Count(IsCool) < Math.Min(2, picture / 2))
            Take(IsCool);
        while (palette.Count < picture && spare.Count > 0) Take(_ => true);

        // Whether an order is answered by a warm colour, and how an order
        // is turned into a plain warm or cool one.
        bool IsWarmOrder(PaintOrder order) =>
               order.Kind == PaintOrder.Sort.Warm
            || order.Kind == PaintOrder.Sort.Mix && IsWarm(Mixed(order.A, order.B))
            || order.Kind == PaintOrder.Sort.Opposite && IsWarm(Opposite(order.A));
        void Set(PaintOrder order, bool warm)
        {
            order.Kind = warm ? PaintOrder.Sort.Warm : PaintOrder.Sort.Cool;
            order.WhyKey = warm ? "q.why.catch.warm" : "q.why.catch.cool";
        }
        static bool IsPlain(PaintOrder o) =>
               o.Kind == PaintOrder.Sort.Warm
            || o.Kind == PaintOrder.Sort.Cool;
        // Shuffled after filling, so the answer colours do not always sit first.
        Shuffle(palette, random);

        round.Palette = palette.ToArray();

        // The remaining parts ask for a warm or a cool colour; the first
        // two take one of each, the rest are drawn at random.  The mixes
        // and opposites are then put in after the first part.
        for (int k = 0, cold = random.Next(2)
                ; k < parts - orders.Count; k++)
        {
            bool warm = k == 0 ? cold == 0
            : k == 1 ? cold != 0
            : random.Next(2) == 0;
            round.Orders.Add(new PaintOrder
            {
                Kind = warm ? PaintOrder.Sort.Warm : PaintOrder.Sort.Cool,
                WhyKey = warm ? "q.why.catch.warm" : "q.why.catch.cool"
            });
        }
        foreach (var o in orders)
            round.Orders.Insert(1 + random.Next(round.Orders.Count), o);

        // Each part must fit its place in the scene.  When one side ends
        // up with no plain order, the next scene is tried, at most once
        // for each scene.
        for (int tries = 0; tries < Scenes; tries++)
        {
            // An order that does not fit its place is turned into a plain
            // one of the kind the place needs; a mix or opposite first
            // swaps places with a plain order from a free place, and is
            // left where it is when there is none.
            for (int i = 0; i < round.Orders.Count; i++)
            {
                if (Fit(round.Scene, i, IsWarmOrder(round.Orders[i]))) continue;
                if (!IsPlain(round.Orders[i]))
                {
                    int donor = -1;
                    for (int j = 0; j < round.Orders.Count && donor < 0; j++)
                        if (j != i && IsPlain(round.Orders[j]) && Fits[round.Scene][j] == '*')
                            donor = j;
                    // With no free plain order to swap with, the mix or opposite stays in a place
                    // that does not fit it.
                    if (donor < 0) continue;
                    var borrowed = round.Orders[i];
                    round.Orders[i] = round.Orders[donor];
                    round.Orders[donor] = borrowed;
                }
                Set(round.Orders[i], Fits[round.Scene][i] == 'w');
            }

            foreach (bool warm in new[] { true, false })
            {
                if (round.Orders.Exists(o => IsPlain(o) && IsWarmOrder(o) == warm)) continue;
                var free = new List<int>();
                for (int i = 0; i < round.Orders.Count; i++)
                    if (IsPlain(round.Orders[i]) && Fits[round.Scene][i] == '*') free.Add(i);
                // A side is only given one more plain order when that leaves the other side with
                // at least one: two free places, or one free place whose kind another plain order
                // shares.
                if (free.Count < 2
                    && !(free.Count == 1 && round.Orders.Exists(o =>
                           o != round.Orders[free[0]] && IsPlain(o) && o.Kind == round.Orders[free[0]].Kind)))
                    continue;
                Set(round.Orders[free[random.Next(free.Count)]], warm);
            }

            if (round.Orders.Exists(o => o.Kind == PaintOrder.Sort.Warm)
                && round.Orders.Exists(o => o.Kind == PaintOrder.Sort.Cool))
                break;
            // Moves on to the next scene; after Scenes tries the last one is kept even if a side
            // is still missing.
            round.Scene = (round.Scene + 1) % Scenes;
        }

        // Once the orders are settled, mark which palette colours answer
        // each of them.
        foreach (var order in round.Orders)
        for (int i = 0; i < round.Palette.Length; i++)
        {
            int c = round.Palette[i];
            // Marked only now because the scene loop can change kinds.
            bool answers = order.Kind switch
            {
                PaintOrder.Sort.Warm => IsWarm(c),
                PaintOrder.Sort.Cool => IsCool(c),
                PaintOrder.Sort.Mix => c == Mixed(order.A, order.B),
                _ => c == Opposite(order.A),
            };
            if (answers) order.Right.Add(i);
        }

        return round;
    }

    public static int Mixed(int a, int b)
    {
        foreach (var mix in ColorMixingMaker.Mixes)
            if (mix.Item1 == a && mix.Item2 == b || mix.Item1 == b && mix.Item2 == a)
                return mix.Item3;
        // -1 when the two do not appear together in any mix.
        return -1;
    }

    /// <summary>
    /// The other colour of the pair of opposites <paramref name="color"/> is on the wheel, else <c>-1</c>.
    /// </summary>
    public static int Opposite(int color)
    {
        foreach (var pair in Across)
        {
            if (pair.Item1 == color) return pair.Item2;
            if (pair.Item2 == color) return pair.Item1;
        }
        return -1;
    }

    /// <summary>
    /// Fisher-Yates shuffle: each order is equally likely for a uniform Random.Next.
    /// </summary>
    static void Shuffle<T>(IList<T> list, Random random)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            var t = list[i]; list[i] = list[j]; list[j] = t;
        }
    }
}

public sealed class PaintOrder
{
    public enum Sort { Warm, Cool, Mix, Opposite }

    /// <summary>
    /// Indexes into the palette that would answer this.
    /// </summary>
    public readonly HashSet<int> Right = new HashSet<int>();

    public Sort Kind;
    public int A, B;
    public string WhyKey;
    public string[] WhyArgs;
}

public sealed class PaintRound
{
    public int Scene;
    public int[] Palette;
    public int Parts => Orders.Count;

    /// <summary>
    /// One per part, in the order they would be asked for now.
    /// </summary>
    public readonly List<PaintOrder> Orders = new List<PaintOrder>();
}
