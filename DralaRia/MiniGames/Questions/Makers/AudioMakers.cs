/*
 * Three ear-training question makers share one pattern: a level and a Random produce a Question
 * that holds note numbers to play, a gap between notes, a time limit and an explanation key, and a
 * WithTexts or WithFixedTexts call then attaches the answer choices. Notes are counted in
 * semitones, so adding 12 moves a note up an octave. A 0 inside a note list stands for a rest.
 * Higher levels make the sounds harder to tell apart, play them faster and add a time limit.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Music ear-training questions.</summary>

public sealed class IntervalsMaker : QuestionMaker
{
    public override bool Heard => true;
    public override int Levels => 7;

    public override Question Make(int level, Random random)
    {
        // This coin flip is the answer itself, and it also chooses which list the interval size
        // comes from.
        bool leap = random.Next(2) == 0;
        int[] steps = level <= 5 ? new[] { 1, 2 } : new[] { 2 };
        // Leaps shrink as the level rises, so the gap between a step and a leap narrows: level 1
        // sets 1–2 semitones against 9–12, and levels 6–7 set 2 against 3.
        int[] leaps = level switch
        {
            1 => new[] { 9, 12 },
            2 => new[] { 7, 9 },
            3 => new[] { 5, 7 },
            4 => new[] { 4, 5 },
            5 => new[] { 3, 4 },
            _ => new[] { 3 },
        };
        // The random sign lets the interval go up or down, so a leap of 5 at level 3 may come out
        // as -5.
        int magnitude = Ask.Pick(leap ? leaps : steps, random) * (random.Next(2) == 0 ? 1 : -1);
        int first = Ask.Between(random, 57, 70);
        // From level 5 the gap tightens (0.5, 0.3, then 0.15 on level 7) and a time limit of 4,
        // 2.5 or 1.5 is set; levels 1–4 play at a 0.7 gap with no limit.
        var question = new Question
        {
            PromptKey = "q.intervals.ask",
            Picture = Ear.Speaker(),
            Notes = new[] { first, first + magnitude },
            NoteGap = level > 4 ? level switch { 6 => 0.3, 5 => 0.5, _ => 0.15 } : 0.7,
            TimeLimit = level > 4 ? level switch { 6 => 2.5, 5 => 4, _ => 1.5 } : 0,
        }.Because(leap ? "q.why.intervals.leap" : "q.why.intervals.step", Ear.Way(magnitude > 0), Ear.Gap(magnitude));
        // Index 1 points at "q.leap", which matches the order of the fixed texts that follow.
        return Ask.WithFixedTexts(question, leap ? 1 : 0, "q.step", "q.leap");
    }
}

public sealed class MajorMinorMaker : QuestionMaker
{
    public override bool Heard => true;
    public override int Levels => 8;

    public override Question Make(int level, Random random)
    {
        bool major = random.Next(2) == 0;
        // The root stays at 60 on levels 1–2, then comes from a narrower range up to level 5 and a
        // wider one after that.
        int root = level <= 2 ? 60
            : level <= 5 ? Ask.Between(random, 55, 66) : Ask.Between(random, 45, 72);
        // Every voicing below builds on this third, so it is the only interval that separates the
        // major answer from the minor one.
        int third = major ? 4 : 3;
        int[] notes;
        double gap;
        string why;
        switch (level)
        {
            case 1:
                // The chord broken, played twice with a rest between.
                notes = new[] { root, root + third, root + 7, 0, root, root + third, root + 7 };
                gap = 0.4;
                why = "q.why.major_minor.do_";
                break;
            case 2:
                // The chord broken, played once.
                notes = new[] { root, root + third, root + 7 };
                gap = 0.35;
                why = "q.why.major_minor.do_";
                break;
            case 5:
            case 8:
            {
                // A short tune up to the fifth and back down through the third.
                int[] shape = major ? new[] { 0, 2, 4, 5, 7 } : new[] { 0, 2, 3, 5, 7 };
                notes = new[]
                {
                    root + shape[0], root + shape[1], root + shape[2], root + shape[3],
                    root + shape[4], root + shape[2], root + shape[0],
                };
                gap = level == 5 ? 0.3 : 0.1;
                why = "q.why.major_minor.tune_";
                break;
            }
            case 6:
            case 7:
            {
                // The chord turned over a random number of times, shuffled on level 7.
                var chosen = new List<int> { root, root + third, root + 7 };
                // Each turn moves the lowest note up an octave, zero to two times: 60,64,67
                // becomes 64,67,72 and then 67,72,76.
                for (int extra = random.Next(3); extra > 0; --extra)
                {
                    chosen.Add(chosen[0] + 12);
                    chosen.RemoveAt(0);
                }
                // The shuffle happens after the inversion, so level 7 keeps the chosen voicing but
                // plays its notes out of order.
                if (level == 7) Ask.Shuffle(chosen, random);
                notes = chosen.ToArray();
                gap = level == 6 ? 0 : 0.08;
                why = "q.why.major_minor.chord_";
                break;
            }
            default:
                // A block chord, on level 4 sometimes in first inversion.
                notes = level == 4 && random.Next(2) == 0
                    ? new[] { root + third, root + 7, root + 12 }
                    : new[] { root, root + third, root + 7 };
                gap = 0;
                why = "q.why.major_minor.chord_";
                break;
        }
        // Levels 6, 7 and 8 get 4, 3 and 2 as their limits; earlier levels have none.
        var question = new Question
        {
            PromptKey = "q.major_minor.ask",
            Picture = Ear.Speaker(),
            Notes = notes,
            NoteGap = gap,
            TimeLimit = level <= 5 ? 0 : 4 - (level - 6),
        }.Because(why + (major ? "major" : "minor"));
        return Ask.WithFixedTexts(question, major ? 0 : 1, "q.major", "q.minor");
    }
}

public sealed class NoteNameMaker : QuestionMaker
{
    public override bool Heard => true;
    public override int Levels => 8;

    public override Question Make(int level, Random random)
    {
        // These are indexes into Ear.Major, and each level adds more notes to choose between.
        int[] choices = level switch
        {
            1 => new[] { 0, 4 },
            2 => new[] { 0, 2, 4 },
            3 => new[] { 0, 2, 4, 5 },
            4 => new[] { 0, 1, 2, 3, 4, 5 },
            _ => new[] { 0, 1, 2, 3, 4, 5, 6 },
        };
        // Only level 6, which always moves by an octave, and level 8, which moves by an octave or
        // not at all, shift the heard note away from the reference octave.
        int shift = level switch
        {
            6 => Ask.Pick(new[] { -12, 12 }, random),
            8 => Ask.Pick(new[] { -12, 0, 12 }, random),
            _ => 0,
        };
        int heard = Ask.Pick(choices, random);
        var others = new List<string>();
        foreach (int index in choices)
            if (index != heard) others.Add(Ear.NoteKey(index));
        Ask.Shuffle(others, random);
        int midi = 60 + Ear.Major[heard] + shift;
        string why = level <= 5 ? "q.why.note_name." + heard
            : level == 6 ? (shift > 0 ? "q.why.note_name.octave_up" : "q.why.note_name.octave_down")
            : "q.why.note_name.alone";
        // Through level 6, note 60 plays first as a reference, then a rest, then the heard note;
        // levels 7–8 play the heard note alone.
        Question quiz = new Question
        {
            PromptKey = level <= 6 ? "q.note_name.ask" : "q.note_name.alone",
            Picture = Ear.Speaker(),
            Notes = level <= 6 ? new[] { 60, 0, midi } : new[] { midi },
            NoteGap = 0.6,
            TimeLimit = level switch { 7 => 4, 6 => 5, <= 5 => 0, _ => 3 },
        }.Because(why, Ask.Key(Ear.NoteKey(heard)));
        // Capping the count at the number of choices means level 1 offers two answers, level 2
        // three, and every later level four.
        return Ask.WithTexts(quiz, Ear.NoteKey(heard), others, Math.Min(4, choices.Length), random);
    }
}
