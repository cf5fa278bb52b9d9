/*
 * Builds space arithmetic questions, choosing a question form from the level. Each form derives a
 * right value from the constant tables and random picks, and fills the picture lines with
 * Facts.Line. It attaches the worked explanation through Because, then hands the value and a list
 * of tempting wrong values to Answer. Answer keeps only distractors exact to one decimal, lets
 * Ask.WithNumbers build the options in tenths, then regroups whole options with Big and records
 * the typed forms it accepts. Planet distances are held as integer tenths so the arithmetic stays
 * exact.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Questions on distances in space, travel times and scaled models.
/// Planet distances are in tenths of an astronomical unit, so Neptune is 30.0 AU.</summary>
public sealed class SpaceMaker : QuestionMaker
{
    /// <summary>
    /// Names are distinct, which Pair relies on when it filters by name, and the tenths are
    /// distinct too, so Pair's ordering always yields a strictly larger far distance.
    /// </summary>
    public static readonly (string planet, int tenths)[] Planets =
        [("q.space.planet.mars", 15), ("q.space.planet.jupiter", 50),
         ("q.space.planet.saturn", 100), ("q.space.planet.uranus", 200),
         ("q.space.planet.neptune", 300)];

    /// <summary>
    /// The same key appears with several speeds, so the name and the speed are picked together as
    /// one pair. Round divides evenly by every speed, for example 40000 / 800 = 50 and 40000 / 80 =
    /// 500.
    /// </summary>
    public static readonly (string vehicle, int kmh)[] Vehicles =
        [("q.space.vehicle.plane", 400), ("q.space.vehicle.plane", 500), ("q.space.vehicle.plane", 800),
         ("q.space.vehicle.plane", 1000), ("q.space.vehicle.balloon", 50), ("q.space.vehicle.balloon", 80),
         ("q.space.vehicle.balloon", 100)];

    /// <summary>
    /// Each speed divides Moon evenly: 380000 / 19000 = 20 and 380000 / 4000 = 95.
    /// </summary>
    public static readonly int[] Ships = [4_000, 5_000, 10_000, 19_000, 20_000, 38_000];
    /// <summary>
    /// Moon divided by each scale, then by 100, is exact to one decimal: 380000 / 400 = 950, giving
    /// 9.5.
    /// </summary>
    public static readonly int[] Scales = [100, 200, 400, 500, 1_000, 2_000];
    public const int Moon = 380_000;
    public const int Round = 40_000;
    public const int AuMillions = 150;
    /// <summary>
    /// Multiplied by a planet's AU value in forms 4 to 7. Because the tenths are all multiples of
    /// 5, 8 × tenths / 10 is always whole: Mars 15 gives 12 and Neptune 300 gives 240.
    /// </summary>
    public const int LightMinutes = 8;

    /// <summary>
    /// Make accepts levels 0 through 8 and throws on any other level.
    /// </summary>
    public override int Levels => 8;

    static string Au(int tenths) => Ask.Number(tenths, 10);
    /// <summary>
    /// Rounds to tenths first. Whole results go through Big for grouping and others go to
    /// Ask.Number: 76.0 becomes Big(76), while 2.5 becomes Ask.Number(25, 10).
    /// </summary>
    static string Show(double value)
    {
        int tenths = (int)Math.Round(value * 10);
        return tenths % 10 == 0 ? Big(tenths / 10) : Ask.Number(tenths, 10);
    }

    /// <summary>Large numbers grouped in thousands with dots, in the Spanish way: 57.600.000;
    /// numbers below 10 000 stay plain, so 4000 stays as it is.</summary>
    public static string Big(int value)
    {
        // Negative values also fall below the threshold and stay plain.
        if (value < 10_000) return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The invariant culture groups with commas, which are then swapped for dots: 57600000
        // becomes 57,600,000 and then 57.600.000.
        return value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
    }

    public override Question Make(int level, Random random)
    {
        // Levels 0 and 8 map to forms 0 and 8, which have no case label, so both reach the default
        // branch. Only levels 7 and 8 carry a 45 deadline, and only forms 7 and the default branch
        // put it into TimeLimit.
        var (form, deadline) = level switch
        {
            0 => (0, 0), 1 => (1, 0), 2 => (4, 0), 3 => (2, 0),
            4 => (3, 0), 5 => (5, 0), 6 => (6, 0), 7 => (7, 45), 8 => (8, 45),
            _ => throw new ArgumentOutOfRangeException(nameof(level)),
        };
        // The planet and asksLight are drawn before the switch even for forms that ignore them.
        // Moving or removing these draws changes every later number from a seeded Random.
        var (planet, tenths) = Ask.Pick(Planets, random);
        string name = Ask.Key(planet);
        double au = tenths / 10.0;
        bool asksLight = random.Next(2) == 0;
        // Used only by forms 4 and 7.
        var base_ = Facts.Line("q.space.line.planet", name, Au(tenths))!;

        switch (form)
        {
            case 1:                                                  // hours for a trip around
            {
                var (vehicle, speed) = Ask.Pick(Vehicles, random);
                var picture = new List<Picture?>
                {
                    Facts.Line("q.space.line.round"),
                    Facts.Line("q.space.line.vehicle", Ask.Key(vehicle), Big(speed))!,
                };
                double hours = (double)Round / speed;
                return Answer(new Question { PromptKey = "q.space.ask.hours", Picture = Facts.Of(picture) }
                    .Because("q.why.space.hours", Big(Round), Big(speed), Show(hours)), hours,
                    random, hours * 10, hours / 10, hours / 2, hours * 2);
            }
            case 2:                                                  // the moon, once and back
            {
                int ship = Ask.Pick(Ships, random);
                // Example: ship 19000 gives once = 20, and the answer is 2 × once = 40.
                double once = (double)Moon / ship;
                var picture = new List<Picture?> { Facts.Line("q.space.line.moon"), Facts.Line("q.space.line.ship", Big(ship))! };
                return Answer(new Question { PromptKey = "q.space.ask.moon_back", Picture = Facts.Of(picture) }
                    .Because("q.why.space.moon_back", Big(Moon), Big(ship), Show(once), Show(2 * once)), 2 * once,
                    random, once, once, 20 * once, 4 * once);
            }
            case 3:                                                  // models, in metres
            {
                int scale = Ask.Pick(Scales, random);
                // Example: scale 400 gives size 950 and the answer 9.5, with distractors 950, 95,
                // 0.95 and 19.
                double size = (double)Moon / scale;
                var picture = new List<Picture?> { Facts.Line("q.space.line.moon"), Facts.Line("q.space.line.model", Big(scale)), Facts.Line("q.space.line.metre") };
                return Answer(new Question { PromptKey = "q.space.ask.model_moon_m", Picture = Facts.Of(picture) }
                    .Because("q.why.space.model_moon", Big(Moon), Big(scale), Show(size), Show(size / 100)), size / 100,
                    random, size, size / 10, size / 1_000, size / 50);
            }
            case 4:                                                  // the sun's light
            {
                // Example: Jupiter at 5.0 gives 40. The light branch asks for AU from this value;
                // the other branch asks for this value from AU.
                double hours = LightMinutes * au;
                var picture = new List<Picture?> { Facts.Line("q.space.line.light_sun"), Facts.Line("q.space.line.au") };
                if (asksLight)
                {
                    // The cast to int loses nothing, since LightMinutes × au is always whole here.
                    picture.Add(Facts.Line("q.space.line.light_to", name, Big((int)hours)));
                    var question = new Question { PromptKey = "q.space.ask.au", PromptArgs = [name], Picture = Facts.Of(picture) };
                    return Answer(question.Because("q.why.space.au", name, Show(hours), LightMinutes, Show(au)), au, random,
                        hours * LightMinutes, hours - LightMinutes, au * 10, hours / 10, hours / 2);
                }
                picture.Add(base_);
                var about = new Question { PromptKey = "q.space.ask.light", PromptArgs = [name], Picture = Facts.Of(picture) };
                return Answer(about.Because("q.why.space.light", name, Au(tenths), LightMinutes, Show(hours)), hours,
                    random, LightMinutes + au, hours + LightMinutes, hours * 10, hours / 2, hours * 2);
            }
            case 5:                                                  // in millions of km
            {
                // Both products are whole for every planet: Mars gives 225 and 12.
                double millions = AuMillions * au, hours = LightMinutes * au;
                var picture = new List<Picture?> { Facts.Line("q.space.line.light_sun"), Facts.Line("q.space.line.au") };
                if (asksLight)
                {
                    picture.Add(Facts.Line("q.space.line.millions", name, Big((int)millions)));
                    var totals = new Question { PromptKey = "q.space.ask.light", PromptArgs = [name], Picture = Facts.Of(picture) };
                    return Answer(totals.Because("q.why.space.millions_light", name, Show(millions), AuMillions, Show(au),
                        LightMinutes, Show(hours)), hours, random,
                        au, hours * 10, millions / 8, hours + LightMinutes, hours * 2);
                }
                picture.Add(Facts.Line("q.space.line.light_to", name, Big((int)hours)));
                var distance = new Question { PromptKey = "q.space.ask.millions", PromptArgs = [name], Picture = Facts.Of(picture) };
                return Answer(distance.Because("q.why.space.light_millions", name, Show(hours), LightMinutes, Show(au),
                    AuMillions, Show(millions)), millions, random,
                    hours * AuMillions, millions * 10, millions + AuMillions, millions / 10, au);
            }
            case 6:                                                  // between two planets
            {
                // Near always has the smaller tenths, so gap is positive. Jupiter and Saturn give
                // 5.0, which is 40 by light or 750 in millions.
                var ((near, nearT), (far, farT)) = Pair(random);
                var picture = new List<Picture?> { Facts.Line("q.space.line.au"),
                    Facts.Line("q.space.line.planet", Ask.Key(near), Au(nearT)),
                    Facts.Line("q.space.line.planet", Ask.Key(far), Au(farT)) };
                double gap = (farT - nearT) / 10.0;
                if (asksLight)
                {
                    picture.Insert(0, Facts.Line("q.space.line.light_sun"));
                    var question = new Question
                    {
                        PromptKey = "q.space.ask.between_light", PromptArgs = [Ask.Key(near), Ask.Key(far)],
                        Picture = Facts.Of(picture),
                    };
                    return Answer(question.Because("q.why.space.between_light", Au(farT), Au(nearT), Show(gap),
                        LightMinutes, Show(LightMinutes * gap)), LightMinutes * gap, random,
                        LightMinutes * (farT + nearT) / 10.0, LightMinutes * farT / 10.0, gap, LightMinutes * gap * 10,
                        LightMinutes * (gap - 1));
                }
                var question2 = new Question { PromptKey = "q.space.ask.between", PromptArgs = [Ask.Key(near), Ask.Key(far)], Picture = Facts.Of(picture) };
                return Answer(question2.Because("q.why.space.between", Au(farT), Au(nearT), Show(gap),
                    AuMillions, Show(AuMillions * gap)), AuMillions * gap, random,
                    AuMillions * (farT + nearT) / 10.0, AuMillions * farT / 10.0, gap, AuMillions * gap * 10);
            }
            case 7:                                                  // how long for a signal back
            {
                var picture = new List<Picture?> { Facts.Line("q.space.line.light_sun"), Facts.Line("q.space.line.au"), base_,
                    Facts.Line("q.space.line.radio"), Facts.Line("q.space.line.aligned", name) };
                // Subtracts 1 AU from the planet's distance. Mars gives 8 × 0.5 = 4, so the answer
                // is 8; Jupiter gives 32, so the answer is 64.
                double back = LightMinutes * (au - 1);
                var question = new Question { PromptKey = "q.space.ask.radio_back", PromptArgs = [name], Picture = Facts.Of(picture), TimeLimit = deadline };
                return Answer(question.Because("q.why.space.radio", name, Au(tenths), Show(au - 1), LightMinutes,
                    Show(back), Show(2 * back)), 2 * back, random,
                    back, LightMinutes * au, 16 * au, 16 * (au + 1));
            }
            default:                                                 // the gap between two planets on a scaled model
            {
                (string planet, int tenths) nearP, farP;
                int scale;
                // Redraws until scale × difference is a multiple of 100, which makes the answer
                // scale × difference / 1000 exact to one decimal. Scale 20 with Mars and Jupiter
                // gives 20 × 35 = 700, so the answer is 0.7; scale 10 gives 350 and is redrawn.
                // Every tenths difference is a multiple of 5, so drawing 20 always ends the loop.
                do
                {
                    (nearP, farP) = Pair(random);
                    scale = Ask.Pick([10, 20, 25, 50], random);
                }
                while (scale * (farP.tenths - nearP.tenths) % 100 != 0);
                var picture = new List<Picture?> { Facts.Line("q.space.line.au"),
                    Facts.Line("q.space.line.planet", Ask.Key(nearP.planet), Au(nearP.tenths)),
                    Facts.Line("q.space.line.planet", Ask.Key(farP.planet), Au(farP.tenths)),
                    Facts.Line("q.space.line.model_au", scale.ToString()), Facts.Line("q.space.line.metre") };
                // Still in tenths of the model unit times ten: 20 × 35 / 10 = 70, and dividing by
                // 100 gives the answer 0.7.
                double gap = scale * (farP.tenths - nearP.tenths) / 10.0;
                var question = new Question
                {
                    PromptKey = "q.space.ask.model_gap", PromptArgs = [Ask.Key(nearP.planet), Ask.Key(farP.planet)],
                    Picture = Facts.Of(picture), TimeLimit = deadline,
                };
                return Answer(question.Because("q.why.space.model_gap", Au(farP.tenths), Au(nearP.tenths),
                    Au(farP.tenths - nearP.tenths), scale, Show(gap), Show(gap / 100)), gap / 100, random,
                    scale * farP.tenths / 1_000.0, scale * (farP.tenths + nearP.tenths) / 1_000.0,
                    gap, gap / 10, gap / 1_000);
            }
        }
    }

    /// <summary>
    /// Filters the first planet out by name so the two planets differ, then orders them by
    /// distance.
    /// </summary>
    static ((string planet, int tenths) near, (string planet, int tenths) far) Pair(Random random)
    {
        var one = Ask.Pick(Planets, random);
        var other = Ask.Pick(Array.FindAll(Planets, p => p.planet != one.planet), random);
        return one.tenths < other.tenths ? (one, other) : (other, one);
    }

    static Question Answer(Question question, double right, Random random, params double[] tempting)
    {
        int Tenths(double value) => (int)Math.Round(value * 10);
        // Drops zero, negative and non-tenths distractors, so subtractions that go below zero
        // never reach the options. With right = 50, hours / 10 = 5 is kept.
        bool Exact(double value) => value > 0 && Math.Abs(value * 10 - Math.Round(value * 10)) < 0.000001;
        var distractors = new List<int>();
        foreach (double value in tempting) if (Exact(value)) distractors.Add(Tenths(value));
        Ask.WithNumbers(question, Tenths(right), distractors, 4, random, false, 10);
        // Options holding a comma are left as Ask.WithNumbers wrote them. Whole ones are
        // regrouped: 57600 becomes 57.600.
        for (int i = 0; i < question.Options.Count; i++)
            if (!question.Options[i].Contains(",") && int.TryParse(question.Options[i], out int whole))
                question.Options[i] = Big(whole);
        // The two accepted forms strip the grouping dots. The first also turns a decimal comma
        // into a point, so 9,5 accepts 9.5 and 9,5, and 57.600 accepts 57600.
        string shown = question.Options[question.Answer];
        question.Accept.Add(shown.Replace(".", "").Replace(',', '.'));
        question.Accept.Add(shown.Replace(".", ""));
        return question;
    }
}
