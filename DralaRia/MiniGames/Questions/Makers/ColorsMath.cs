/*
 * Builds the colour-mixing questions from a fixed table of paint colours. Paint keeps colours as
 * packed 24-bit RGB integers, turns hue, saturation and value into that same packing, and maps
 * each named colour to a reason key and to swatch pictures. ColorMixingMaker draws a mix from its
 * table by level and asks either what two paints make or which pair makes a colour, building the
 * choices through Ask. It attaches a reason key from Why together with the names of the two paints
 * and their result.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// The paint colours the colour games use, their names and their swatches.
    /// </summary>
    public static class Paint
    {
        /// <summary>
        /// Each colour is packed as red in bits 16 to 23, green in 8 to 15 and blue in 0 to 7, the
        /// same layout FromHsv returns, so the two can be compared directly.
        /// </summary>
        public const int Red = 0xE53935;
        public const int Yellow = 0xFDD835;
        public const int Blue = 0x1E63D6;
        public const int White = 0xFFFFFF;
        public const int Black = 0x222222;
        public const int Orange = 0xFB8C00;
        public const int Green = 0x43A047;
        public const int Purple = 0x8E24AA;
        public const int Pink = 0xF48FB1;
        public const int LightBlue = 0x90CAF9;
        public const int Grey = 0x9E9E9E;
        public const int Brown = 0x795548;
        public const int LightGreen = 0xA5D6A7;
        public const int YellowGreen = 0xC0CA33;
        public const int BlueGreen = 0x00897B;
        public const int RedOrange = 0xF4511E;
        public const int YellowOrange = 0xFFB300;
        public const int RedPurple = 0xC2185B;
        public const int BluePurple = 0x5E35B1;
        public const int DarkRed = 0x8E1B1B;
        public const int DarkBlue = 0x0D2C6B;
        public const int DarkGreen = 0x1B5E20;

        /// <summary>
        /// Converts by the usual hexcone method: the hue picks one of six 60-degree sectors, chroma
        /// goes to the sector's leading channel, the second value to the next one, and match is
        /// added to all three. Example: hue 0, saturation 0.85, value 0.92 gives chroma 0.782,
        /// second 0 and match 0.138, so red 234.6 rounds to 235 and green and blue to 35.
        /// </summary>
        public static int FromHsv(double hue, double saturation, double value)
        {
            // Wraps any hue into 0 to 360, negative ones included: -30 gives (-30 + 360) % 360 =
            // 330.
            hue = (hue % 360 + 360) % 360;
            var chroma = value * saturation;
            // Rises from 0 to chroma and back within each sector: at hue 30 it is chroma times
            // 0.5, and at hues 0 and 60 it is 0 and chroma.
            var second = chroma * (1 - Math.Abs((hue / 60) % 2 - 1));
            var match = value - chroma;
            double r, g, b;
            if (hue < 60) { r = chroma; g = second; b = 0; }
            else if (hue < 120) { r = second; g = chroma; b = 0; }
            else if (hue < 180) { r = 0; g = chroma; b = second; }
            else if (hue < 240) { r = 0; g = second; b = chroma; }
            else if (hue < 300) { r = second; g = 0; b = chroma; }
            else { r = chroma; g = 0; b = second; }
            // Each channel is shifted into its byte, so red 235, green 35 and blue 35 pack as 235
            // * 65536 + 35 * 256 + 35.
            return (Channel(r + match) << 16) | (Channel(g + match) << 8) | Channel(b + match);
        }

        /// <summary>
        /// Rounds with Math.Round's default midpoint-to-even rule, then clamps so that values just
        /// outside 0 to 1 still give a byte.
        /// </summary>
        private static int Channel(double v) => Math.Max(0, Math.Min(255, (int)Math.Round(v * 255)));

        /// <summary>
        /// Only the exact values of the constants above have names; any other colour, such as most
        /// colours built by FromHsv, throws ArgumentOutOfRangeException.
        /// </summary>
        public static string Name(int color)
        {
            var key = color switch
            {
                Red => "red",
                Yellow => "yellow",
                Blue => "blue",
                White => "white",
                Black => "black",
                Orange => "orange",
                Green => "green",
                Purple => "purple",
                Pink => "pink",
                LightBlue => "light_blue",
                Grey => "grey",
                Brown => "brown",
                LightGreen => "light_green",
                YellowGreen => "yellow_green",
                BlueGreen => "blue_green",
                RedOrange => "red_orange",
                YellowOrange => "yellow_orange",
                RedPurple => "red_purple",
                BluePurple => "blue_purple",
                DarkRed => "dark_red",
                DarkBlue => "dark_blue",
                DarkGreen => "dark_green",
                _ => throw new ArgumentOutOfRangeException(nameof(color))
            };
            // The name is a key under q.why.paint, passed through Ask.Key rather than returned as
            // a plain string.
            return Ask.Key("q.why.paint." + key);
        }

        /// <summary>Red, yellow and blue.</summary>
        public static bool Primary(int color) => color == Red || color == Yellow || color == Blue;

        /// <summary>One colour as a picture.</summary>
        public static Picture Swatch(int color) => Picture.Of(PictureKind.Swatches, color);

        /// <summary>Several colours side by side as one picture.</summary>
        public static Picture Swatches(params int[] colors) => Picture.Of(PictureKind.Swatches, colors);
    }

    /// <summary>
    /// Colour mixing: which colour two paints make, and which two paints make a colour.
    /// The levels above five ask the same questions against the clock.
    /// </summary>
    public sealed class ColorMixingMaker : QuestionMaker
    {
        /// <summary>
        /// Each mix: the two paints, the colour they make, and the level it first appears at.
        /// </summary>
        public static readonly (int A, int B, int Result, int Level)[] Mixes =
        {
            (Paint.Red, Paint.Yellow, Paint.Orange, 1),
            (Paint.Blue, Paint.Yellow, Paint.Green, 1),
            (Paint.Red, Paint.Blue, Paint.Purple, 1),
            (Paint.Red, Paint.White, Paint.Pink, 2),
            (Paint.Blue, Paint.White, Paint.LightBlue, 2),
            (Paint.Black, Paint.White, Paint.Grey, 2),
            (Paint.Green, Paint.White, Paint.LightGreen, 2),
            (Paint.Yellow, Paint.Green, Paint.YellowGreen, 4),
            (Paint.Blue, Paint.Green, Paint.BlueGreen, 4),
            (Paint.Red, Paint.Orange, Paint.RedOrange, 4),
            (Paint.Yellow, Paint.Orange, Paint.YellowOrange, 4),
            (Paint.Red, Paint.Purple, Paint.RedPurple, 4),
            (Paint.Blue, Paint.Purple, Paint.BluePurple, 4),
            (Paint.Red, Paint.Black, Paint.DarkRed, 5),
            (Paint.Blue, Paint.Black, Paint.DarkBlue, 5),
            (Paint.Green, Paint.Black, Paint.DarkGreen, 5),
            (Paint.Orange, Paint.Blue, Paint.Brown, 5),
            (Paint.Red, Paint.Green, Paint.Brown, 5)
        };

        /// <summary>
        /// Levels 1 to 5 draw from the table, and levels 6 to 8 reuse them with a time limit.
        /// </summary>
        public override int Levels => 8;

        public override Question Make(int level, Random random)
        {
            // No mix is listed at level 3, so level 3 has no pool of its own and uses levels 1 and
            // 2 instead.
            if (level <= 5)
            {
                /// Level 3 draws from the mixes of levels 1 and 2.
                var pool = new List<(int A, int B, int Result, int Level)>();
                foreach (var mix in Mixes)
                {
                    // Level 1 gives three mixes, level 2 four, level 3 seven, level 4 six and
                    // level 5 five.
                    if (mix.Level == (level == 3 ? 1 : level) ||
                        (level == 3 && mix.Level == 2))
                    {
                        pool.Add(mix);
                    }
                }
                var drawn = Ask.Pick(pool, random);
                var why = Why(drawn.A, drawn.B, drawn.Result);
                if (level == 3)
                {
                    /// Level 3 shows the mixed colour and asks which pair of paints makes it.
                    var choices = new List<Picture>();
                    // The table is scanned again in full rather than the pool, so level 3's wrong
                    // pairs come from all seven mixes of levels 1 and 2 except the one drawn, or
                    // any other that gives the same colour.
                    foreach (var mix in Mixes)
                    {
                        /// Pairs of the first two levels that make another colour.
                        if (mix.Result != drawn.Result && mix.Level <= 2)
                        {
                            choices.Add(Paint.Swatches(mix.A, mix.B));
                        }
                    }
                    Ask.Shuffle(choices, random);
                    return Ask.WithPictures(new Question
                    {
                        PromptKey = "q.color_mixing.which",
                        Picture = Paint.Swatch(drawn.Result)
                    }.Because(why, Paint.Name(drawn.A), Paint.Name(drawn.B), Paint.Name(drawn.Result)),
                        Paint.Swatches(drawn.A, drawn.B), choices, 3, random);
                }
                // The two paints go in first so that they can be dropped by position below.
                var options = new List<Picture> { Paint.Swatch(drawn.A), Paint.Swatch(drawn.B) };
                var colors = new List<int>();
                foreach (var mix in Mixes)
                {
                    // Wrong colours come from every mix in the table, not only those of this
                    // level; the Contains check keeps brown, which two mixes make, from appearing
                    // twice.
                    if (mix.Result != drawn.Result && !colors.Contains(mix.Result))
                    {
                        colors.Add(mix.Result);
                    }
                }
                Ask.Shuffle(colors, random);
                foreach (var color in colors)
                {
                    options.Add(Paint.Swatch(color));
                }
                /// Above level 1 the two paints mixed are not among the choices.
                if (level >= 2)
                {
                    options.RemoveRange(0, 2);
                }
                // At level 1 the choices are three; from level 2 on they are four.
                return Ask.WithPictures(new Question
                {
                    PromptKey = "q.color_mixing.ask",
                    Picture = Paint.Swatches(drawn.A, drawn.B)
                }.Because(why, Paint.Name(drawn.A), Paint.Name(drawn.B), Paint.Name(drawn.Result)),
                        Paint.Swatch(drawn.Result), options, level == 1 ? 3 : 4, random);
            }
            /// The levels above five ask a question of the first five against the clock.
            var timed = Make(1 + random.Next(5), random);
            // Level 6 allows 4, level 7 allows 2.5, and any higher level 1.5.
            timed.TimeLimit = level == 6 ? 4 : level == 7 ? 2.5 : 1.5;
            return timed;
        }

        /// <summary>The key of the reason shown for a mix.</summary>
        public static string Why(int a, int b, int mix)
        {
            // Grey and brown are tested first: black and white would otherwise get the white
            // reason, and neither brown mix has two primaries, so both would fall to the between
            // reason.
            if (mix == Paint.Grey)
            {
                return "q.why.color_mixing.grey";
            }
            if (mix == Paint.Brown)
            {
                return "q.why.color_mixing.brown";
            }
            // Only b is checked, so these reasons depend on the table always listing white and
            // black as the second paint.
            if (b == Paint.White)
            {
                return "q.why.color_mixing.white";
            }
            if (b == Paint.Black)
            {
                return "q.why.color_mixing.black";
            }
            // Reached by red with yellow, blue with yellow and red with blue; mixes of a paint
            // with a colour it helps make, such as yellow with green, fall through to the between
            // reason.
            if (Paint.Primary(a) && Paint.Primary(b))
            {
                return "q.why.color_mixing.primary";
            }
            return "q.why.color_mixing.between";
        }
    }
}
