/*
 * Builds rounds for the street game and registers that game with a factory. Make produces crossing
 * rounds, either lamp-controlled or zebra, and redraws any layout that is safe right at the start
 * or has too little safe time. MakeBrake produces braking rounds whose car speed and reaction
 * limit depend on the level. Every round is drawn from the caller's Random, so a seeded Random
 * repeats the same rounds.
 */
using System;
using DralaRia.Learning;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Cross;

/// <summary>Lays out crossings: a lamp with its cycle and the cars held by it, or a zebra with cars
/// coming at their own pace.</summary>
public sealed class CrossMaker
{
    public int Levels => 8;

    public CrossRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        for (int tries = 0; tries < 300; tries++)
        {
            // Levels 1–7 use their own shape; level 8 mixes shapes 6 and 7 evenly.
            int shape = level == 8 ? (random.Next(2) == 0 ? 6 : 7) : level;
            // Shapes 1–3 and 7 have a lamp; shapes 4–6 are zebras.
            CrossRound round = shape <= 3 || shape == 7 ? WithLight(shape, random) : Zebra(shape, random);
            // A layout that is already safe at 0 or 0.4 s is redrawn, so pressing at once is never
            // right.
            if (round.Safe(0) || round.Safe(0.4)) continue;
            double safeTime = 0;
            // Samples the period every 0.1 s and needs at least 15 safe samples, about 1.5 s.
            for (double t = 0; t < round.Period; t += 0.1) if (round.Safe(t)) safeTime += 0.1;
            if (safeTime >= 1.5) return round;
        }
        // After 300 failed draws the level is reported as impossible.
        throw new InvalidOperationException("No street at level " + level);
    }

    /// <summary>A braking round: a pedestrian steps out at a random moment, and from level 3 on a
    /// stroller shows up early as well. The faster the car, the less time there is to react.</summary>
    public CrossRound MakeBrake(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        // Levels 1–2, 3–4, 5–6 and 7–8 give steps 0–3. That is 20, 30, 40 or 50 km/h, with limits
        // of 1, 0.85, 0.7 or 0.6 s.
        int step = (level - 1) / 2;
        CrossRound round = new()
        {
            Brake = true,
            Lanes = 1,
            Kmh = 20 + 10 * step,
            Limit = step == 2 ? 0.7 : step == 1 ? 0.85 : step == 0 ? 1 : 0.6
        };
        // The pedestrian appears between 2 and 5.5 s.
        round.PedestrianAt = 2 + random.NextDouble() * 3.5;
        // Ends two seconds after the pedestrian, the same span after which CrossGame counts a
        // missing brake as wrong.
        round.Period = round.PedestrianAt + 2;
        // The stroller comes at 0.4–1.2 s, always before the pedestrian.
        if (level >= 3) round.StrollerAt = 0.4 + random.NextDouble() * 0.8;
        return round;
    }

    private static CrossRound WithLight(int kind, Random random)
    {
        CrossRound round = new()
        {
            Light = true,
            Lanes = kind >= 3 ? 2 : 1,
            Red = 3 + random.NextDouble() * 2.5,
            Green = kind == 7 ? 4 : kind == 1 ? 5 : 4.5,
            Blink = kind == 2 || kind == 7 ? 2.5 : 0
        };
        // The lamp cycle is red, then green, then blinking; the blinking phase is zero except in
        // kinds 2 and 7.
        round.Period = round.Red + round.Green + round.Blink;
        // Kind 1 gets one held car; all other lamp kinds get two.
        int high = kind == 1 ? 1 : 2;
        for (int i = 0; i < high; i++)
        {
            double speed = 0.45 + random.NextDouble() * 0.2;
            double early = 0.55 / speed + 0.1;
            double latest = round.Red - 0.14 / speed - 0.15;
            // Arrival falls between early and latest, or at early when latest is smaller. At speed
            // 0.5 with 3 s of red, that is 1.2 to 2.57 s.
            double at = early + random.NextDouble() * Math.Max(0, latest - early);
            round.Cars.Add(new CrossCar
            {
                Lane = round.Lanes == 2 ? i % 2 : 0,
                Speed = speed,
                At = at
            });
        }
        // Kinds 3 and 7 add a car flagged Runner that arrives 0.5–1 s after red ends.
        if (kind == 3 || kind == 7)
        {
            double speed = 0.5 + random.NextDouble() * 0.15;
            round.Cars.Add(new CrossCar
            {
                Lane = random.Next(2),
                Speed = speed,
                At = round.Red + 0.5 + random.NextDouble() * 0.5,
                Runner = true
            });
        }
        return round;
    }

    private static CrossRound Zebra(int kind, Random random)
    {
        // Kind 4 has one lane, a 9 s period and 2 cars. Kind 5 has two lanes, 10 s and 3 cars.
        // Kind 6 has two lanes, 11 s and 4 faster cars.
        CrossRound round = new() { Lanes = kind == 4 ? 1 : 2, Period = kind == 5 ? 10 : kind == 4 ? 9 : 11 };
        int count = kind == 5 ? 3 : kind == 4 ? 2 : 4;
        double at = 0.3 + random.NextDouble() * 0.5;
        for (int i = 0; i < count; i++)
        {
            double speed = kind == 6 ? 0.45 + random.NextDouble() * 0.25 : 0.28 + random.NextDouble() * 0.15;
            round.Cars.Add(new CrossCar { Lane = round.Lanes == 2 ? random.Next(2) : 0, Speed = speed, At = at });
            // Cars follow 1.2–2.4 s apart; in kind 6 the gap after the second car is 1.6–2.2 s.
            at += kind == 6 && i == 1 ? 1.6 + random.NextDouble() * 0.6 : 1.2 + random.NextDouble() * 1.2;
        }
        return round;
    }
}

/// <summary>Registers the street crossing game.</summary>
public static class CrossGames
{
    public const string Kind = "cross.street";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // With a null factory nothing is registered and null is returned.
        factory?.Register(Kind, () => new CrossGame(Kind));
        return factory!;
    }
}
