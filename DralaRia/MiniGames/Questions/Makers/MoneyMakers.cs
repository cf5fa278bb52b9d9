namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using DralaRia.MiniGames.Definitions;

    /// <summary>
    /// The money-game way of writing an amount, given in cents.
    /// </summary>
    public static class Money
    {
        /// <summary>
        /// 250 is "2,50" — always with two decimals once there are any, and no decimals at all on whole euros.
        /// </summary>
        public static string Text(int cents)
        {
            // Whole euros, including zero and negative amounts, come out with no comma at all.
            if (cents % 100 == 0)
            {
                return (cents / 100).ToString(CultureInfo.InvariantCulture);
            }
            // The sign is kept apart because -50 / 100 is 0, which would drop the minus. Done this
            // way, -50 becomes "-0,50".
            string sign = cents < 0 ? "-" : string.Empty;
            int magnitude = Math.Abs(cents);
            return sign + (magnitude / 100).ToString(CultureInfo.InvariantCulture) + "," + (magnitude % 100).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A count of the same amount — the count first and the amount then; a single one is just the amount.
        /// </summary>
        public static string Times(int count, int cents) => count == 1 ? Text(cents) : count.ToString(CultureInfo.InvariantCulture) + " × " + Text(cents);

        /// <summary>
        /// The amounts added up, joined with a plus.
        /// </summary>
        public static string Plus(IEnumerable<string> terms) => string.Join(" + ", terms);

        /// <summary>
        /// The same amount written the other way it can be — "2" and "2,00" are the one amount, so either is the answer.
        /// </summary>
        public static IEnumerable<string> OtherWays(int cents)
        {
            // 200 also gives "2,00" and 250 also gives "2,5". An amount with nonzero last cents
            // gives nothing.
            if (cents % 100 == 0)
            {
                yield return Text(cents) + ",00";
            }
            else if (cents % 10 == 0)
            {
                yield return (cents / 100).ToString(CultureInfo.InvariantCulture) + "," + (cents % 100 / 10).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A multiple-choice question whose options are amounts. The tempting ones come first; whatever is left over is
        /// another nearby amount — never a repeat, because two equal texts would leave no way of telling which button to press.
        /// </summary>
        public static Question WithMoney(this Question question, int right, IEnumerable<int> tempting, int count, Random random)
        {
            var amounts = new List<int>();
            foreach (int amount in tempting)
            {
                // Amounts that are not positive, that equal the right one, or that repeat are
                // dropped, so no two options share a text.
                if (amount > 0 && amount != right && !amounts.Contains(amount))
                {
                    amounts.Add(amount);
                }
            }
            Ask.Shuffle(amounts, random);

            // Spaced by the finest unit the right amount uses, so the fillers look like real prices.
            int spacing = right % 100 == 0 ? 100 : right % 10 == 0 ? 10 : 5;
            // Fillers go both ways until there are two more amounts than count, for at most 199
            // steps. Amounts at or below zero are skipped, so small right amounts fill upwards.
            for (int step = 1; amounts.Count < count + 2 && step < 200; step++)
            {
                foreach (int amount in new[] { right + step * spacing, right - step * spacing })
                {
                    if (amount > 0 && !amounts.Contains(amount))
                    {
                        amounts.Add(amount);
                    }
                }
            }
            var texts = new List<string>();
            foreach (int cents in amounts)
            {
                texts.Add(Text(cents));
            }
            Ask.WithTexts(question, Text(right), texts, count, random);
            // This is added after WithTexts, so the other spelling is accepted without being shown
            // as an option.
            question.Accept.AddRange(OtherWays(right));   // "2" and "2,00" are the one amount — either spelling is right
            return question;
        }

        /// <summary>
        /// What a thing costs this time: a whole number of <paramref name="step"/>-cent steps inside its range. -1 when the
        /// range holds no whole step at all — <see cref="Priceable"/> leaves those out.
        /// </summary>
        public static int PriceOf(PricedThing thing, int step, Random random)
        {
            // With Min 130, Max 480 and step 50, lowest is 3 and highest is 9, so prices are
            // multiples of 50 between 150 and 450.
            int lowest = (thing.Min + step - 1) / step;      // the smallest multiple of step not below Min
            int highest = thing.Max / step;                  // the largest not above it
            return highest >= lowest ? Ask.Between(random, lowest, highest) * step : -1;
        }

        /// <summary>
        /// The things a question on <paramref name="step"/>-cent steps can be about at all.
        /// </summary>
        public static List<PricedThing> Priceable(IReadOnlyList<PricedThing> things, int step)
        {
            var list = new List<PricedThing>();
            foreach (var thing in things)
            {
                // This is the same test PriceOf makes, so PriceOf never returns -1 for a thing
                // this list holds.
                if (thing.Max / step >= (thing.Min + step - 1) / step)
                {
                    list.Add(thing);
                }
            }
            return list;
        }

        /// <summary>
        /// <paramref name="count"/> of the things, in an order that differs between games.
        /// </summary>
        public static List<PricedThing> Some(IReadOnlyList<PricedThing> things, int count, Random random)
        {
            var list = new List<PricedThing>();
            foreach (int index in Ask.Distinct(random, things.Count, count))
            {
                list.Add(things[index]);
            }
            return list;
        }

        /// <summary>
        /// The smallest banknote that is more than these cents; past the largest, the next whole hundred euros.
        /// </summary>
        public static int NoteAbove(int cents)
        {
            // Strictly more, so 500 cents gives 1000, not 500.
            foreach (int note in new[] { 500, 1000, 2000, 5000, 10000 })
            {
                if (note > cents)
                {
                    return note;
                }
            }
            // Past 10000 the next whole 10000 is used, so 12000 gives 20000 and 10000 exactly also
            // gives 20000.
            return (cents / 10000 + 1) * 10000;
        }
    }

    /// <summary>
    /// Helpers for the games that are heard: the base note, the speaker picture, the words for steps and a tune as a grid.
    /// </summary>
    public static class Ear
    {
        public const int Do = 60;

        /// <summary>
        /// The speaker, as a picture.
        /// </summary>
        public static Picture Speaker() => Picture.Of(PictureKind.Speaker);

        public static string NoteKey(int index) => "q.note." + index;

        public static string Gap(int semitones) => Ask.Key("q.why.music.gap." + Math.Abs(semitones));

        public static string Way(bool up) => Ask.Key(up ? "q.why.music.up" : "q.why.music.down");

        /// <summary>
        /// A tune as a grid: one column per note, one row per distinct pitch, the note's square in the given colour.
        /// </summary>
        public static Picture Roll(IReadOnlyList<int> melody, int color)
        {
            // Ordered by pitch, so the higher of two notes is the higher square on the grid.
            var ordered = new List<int>();
            foreach (int pitch in melody)
            {
                if (!ordered.Contains(pitch))
                {
                    ordered.Add(pitch);
                }
            }
            ordered.Sort();
            int rows = ordered.Count;
            var cells = new int[rows * melody.Count];
            for (int i = 0; i < melody.Count; i++)
            {
                // Row 0 is the top, so the highest pitch goes there. For the melody 60, 64, 60
                // there are two rows, and 64 sits in the top row of column 1. Every other cell
                // stays 0.
                cells[(rows - 1 - ordered.IndexOf(melody[i])) * melody.Count + i] = color;
            }
            return Picture.GridOf(melody.Count, cells, GridMode.Colors);
        }

        public static readonly int[] Major = { 0, 2, 4, 5, 7, 9, 11 };
        /// <summary>
        /// Eight steps that go past the octave, which lets tunes climb above 12.
        /// </summary>
        public static readonly int[] Pentatonic = { 0, 2, 4, 7, 9, 12, 14, 16 };
    }

    /// <summary>
    /// Two notes — which is higher. One game, every kind of gap between them, sized to how fine a gap is.
    /// </summary>
    public sealed class PitchHighLowMaker : QuestionMaker
    {
        public override bool Heard => true;

        public override int Levels => 8;

        public override Question Make(int level, Random random)
        {
            // Indexed by level - 1, so only levels 1–8 are valid. From level 5 on the gap is a
            // single semitone.
            int gap = new[] { 12, 7, 4, 2, 1, 1, 1, 1 }[level - 1];
            // Up to level 6 the first note is mid range. Level 7 uses a high range, and level 8
            // picks at random between a very low and a very high range.
            int first = level <= 6 ? Ask.Between(random, 55, 72) : level == 7 ? Ask.Between(random, 84, 96) : Ask.Pick(new[] { Ask.Between(random, 33, 40), Ask.Between(random, 88, 100) }, random);
            // From level 6, one question in three plays the same note twice.
            bool same = level >= 6 && random.Next(3) == 0;
            bool up = random.Next(2) == 0;
            int second = same ? first : first + (up ? gap : -gap);
            var question = new Question
            {
                PromptKey = "q.pitch.ask",
                Picture = Ear.Speaker(),
                Notes = new[] { first, second },
                NoteGap = level <= 6 ? 0.8 : level == 7 ? 0.4 : 0.2,
                TimeLimit = level <= 6 ? 0 : level == 7 ? 3 : 1.5,
            };
            if (same)
            {
                question.Because("q.why.pitch.same");
            }
            else
            {
                question.Because(up ? "q.why.pitch.up" : "q.why.pitch.down", Ear.Gap(gap));
            }
            // Below level 6 there are two buttons. After that "q.same" is added at index 2, and
            // the answer index follows the button order.
            return level < 6 ? Ask.WithFixedTexts(question, up ? 0 : 1, "q.higher", "q.lower")
                             : Ask.WithFixedTexts(question, same ? 2 : up ? 0 : 1, "q.higher", "q.lower", "q.same");
        }
    }

    /// <summary>
    /// Two tunes — the same, or with one note moved.
    /// </summary>
    public sealed class SameMelodyMaker : QuestionMaker
    {
        public override bool Heard => true;

        public override int Levels => 12;

        public override Question Make(int level, Random random)
        {
            int length = level <= 6 ? 2 + (level + 1) / 2 : level - 1;   // 3,3,4,4,5,5 then one more each level
            var first = new List<int>();
            for (int i = 0; i < length; i++)
            {
                first.Add(Ear.Do + Ask.Pick(Ear.Pentatonic, random));
            }

            var second = new List<int>(first);
            bool same = random.Next(2) == 0;
            int changedAt = -1;
            if (!same)
            {
                int index = random.Next(length);
                // Every note was drawn from Pentatonic, so IndexOf always finds it.
                int at = Array.IndexOf(Ear.Pentatonic, first[index] - Ear.Do);
                int step = level <= 2 ? 3 : 1;                 // a bigger step at the start, so the change is easy to hear
                // The note moves up unless that would pass the end. When it passes, at is at least
                // 5, so at - 3 stays in range and the moved note always differs.
                int moved = at + (at + step < Ear.Pentatonic.Length ? step : -step);
                second[index] = Ear.Do + Ear.Pentatonic[moved];
                changedAt = index;
            }

            // The first tune, then the gap, then the tune to compare.
            var melody = new List<int>(first) { 0, 0 };
            melody.AddRange(second);
            var question = new Question
            {
                PromptKey = "q.same_melody.ask",
                Picture = Ear.Speaker(),
                Notes = melody.ToArray(),
                NoteGap = level <= 6 ? (level >= 5 ? 0.35 : 0.45) : Math.Max(0.15, 0.35 - 0.035 * (level - 6)),
            };
            if (same)
            {
                question.Because("q.why.same_melody.same", length);
            }
            else
            {
                // The changed note's position is given one-based, alongside the length.
                question.Because(second[changedAt] > first[changedAt] ? "q.why.same_melody.higher" : "q.why.same_melody.lower", changedAt + 1, length);
            }
            return Ask.WithFixedTexts(question, same ? 0 : 1, "q.yes", "q.no");
        }
    }

    /// <summary>
    /// A little tune, and how many notes it had. From level 4 it is the same note over and over, which makes the count
    /// harder.
    /// </summary>
    public sealed class CountNotesMaker : QuestionMaker
    {
        public override bool Heard => true;

        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            // Up to level 5 the count runs from 2 to level + 3; after that from level - 1 to level
            // + 3. Level 8, for example, gives 7 to 11.
            int notes = Ask.Between(random, level <= 5 ? 2 : level - 1, 3 + level);
            var melody = new int[notes];
            bool repeated = level >= 4;          // a tune of the same note over and over, to count
            int beat = Ear.Do + Ask.Pick(Ear.Pentatonic, random);
            for (int i = 0; i < notes; i++)
            {
                melody[i] = repeated ? beat : Ear.Do + Ask.Pick(Ear.Pentatonic, random);
            }

            return Ask.WithNumbers(new Question
            {
                PromptKey = "q.count_notes.ask",
                Picture = Ear.Speaker(),
                Notes = melody,
                NoteGap = level <= 5 ? Math.Max(0.28, 0.6 - 0.07 * level) : Math.Max(0.08, 0.28 - 0.04 * (level - 5)),
            }.Because(!repeated ? "q.why.count_notes.tune" : level <= 5 ? "q.why.count_notes.same" : "q.why.count_notes.fast", notes),
                                   notes, new[] { notes + 1, notes - 1 }, 4, random);
        }
    }

    /// <summary>
    /// A tune that goes up, down, or from level 3 one way and then back, with a picture of arrows for each way to choose.
    /// </summary>
    public sealed class MelodyDirectionMaker : QuestionMaker
    {
        private const int Up = 2, Down = 3;

        public override bool Heard => true;

        public override int Levels => 9;

        public override Question Make(int level, Random random)
        {
            // Turning tunes too, from level 3.
            List<int[]> moves = new List<int[]> { new[] { Up }, new[] { Down } };
            if (level >= 3)
            {
                moves.Add(new[] { Up, Down });
                moves.Add(new[] { Down, Up });
            }
            // The answer indexes moves, and the pictures are built in the same order, so it
            // matches the picture's place.
            int answer = random.Next(moves.Count);

            int length = 3 + level / 2;
            int steps = level >= 5 ? 1 : 2;
            var melody = new List<int>();
            // Falling tunes start 12 higher, so they come down from above the base note.
            int note = Ear.Do + (moves[answer][0] == Down ? 12 : 0);
            // With length 4, turn is 3, so two moves go the first way and the rest go back.
            int turn = moves[answer].Length == 1 ? length : length / 2 + 1;   // a turning melody goes away for the first half
            for (int i = 0; i < length; i++)
            {
                melody.Add(note);
                int direction = i + 1 < turn ? moves[answer][0] : moves[answer][moves[answer].Length - 1];
                // The step is 2, and doubled to 4 at level 1. From level 5 it is 1.
                note += (direction == Up ? 1 : -1) * steps * (level <= 1 ? 2 : 1);   // a step is two notes at first
            }

            var pictures = new List<Picture>();
            foreach (int[] move in moves)
            {
                pictures.Add(Picture.Of(PictureKind.Arrows, move));
            }
            return new Question
            {
                PromptKey = "q.melody_direction.ask",
                Picture = Ear.Speaker(),
                Notes = melody.ToArray(),
                NoteGap = level <= 5 ? 0.45 : Math.Max(0.12, 0.45 - 0.08 * (level - 5)),
                OptionPictures = pictures,
                Answer = answer,
            }.Because(moves[answer].Length == 1 ? moves[answer][0] == Up ? "q.why.melody_direction.up" : "q.why.melody_direction.down"
                                                : moves[answer][0] == Up ? "q.why.melody_direction.up_down" : "q.why.melody_direction.down_up",
                      length, turn);
        }
    }

    /// <summary>
    /// A little tune, and its picture on a grid of pitches to pick out. The wrong pictures are the tune backwards and the
    /// tune with one note moved.
    /// </summary>
    public sealed class EchoMaker : QuestionMaker
    {
        public override bool Heard => true;

        public override int Levels => 12;

        public override Question Make(int level, Random random)
        {
            int length = level <= 6 ? 2 + (level + 1) / 2 : level - 1;
            // Only the first colors steps of Pentatonic are used: 4 at level 1, and all 8 from
            // level 5.
            int colors = Math.Min(Ear.Pentatonic.Length, 3 + level);
            var melody = new List<int>();
            for (int i = 0; i < length; i++)
            {
                // No note the same as the one before it.
                int pitch = Ear.Do + Ear.Pentatonic[random.Next(colors)];
                // Needs at least two usable steps, which colors always gives.
                while (i > 0 && pitch == melody[i - 1])
                {
                    pitch = Ear.Do + Ear.Pentatonic[random.Next(colors)];
                }
                melody.Add(pitch);
            }
            // This is the square colour for every grid, not the number of pitches.
            int colorCount = 5;

            var wrong = new List<Picture>();
            var backwards = new List<int>(melody);
            backwards.Reverse();
            wrong.Add(Ear.Roll(backwards, colorCount));
            for (int variant = 0; variant < 8; variant++)
            {
                var changed = new List<int>(melody);
                int index = random.Next(length);
                // The note's step index moves forward by 1 to colors - 1 and wraps within colors,
                // so the new note always differs from the old one.
                changed[index] = Ear.Do + Ear.Pentatonic[(Array.IndexOf(Ear.Pentatonic, changed[index] - Ear.Do) + 1 + random.Next(colors - 1)) % colors];
                wrong.Add(Ear.Roll(changed, colorCount));
            }
            return Ask.WithPictures(new Question
            {
                PromptKey = "q.echo.ask",
                Picture = Ear.Speaker(),
                Notes = melody.ToArray(),
                NoteGap = level <= 6 ? 0.5 : Math.Max(0.15, 0.5 - 0.06 * (level - 6)),
            }.Because("q.why.echo", length, Ear.Way(melody[1] > melody[0]), Ear.Way(melody[length - 1] > melody[length - 2])),
                                 Ear.Roll(melody, colorCount), wrong, level == 1 ? 3 : 4, random);
        }
    }
}
