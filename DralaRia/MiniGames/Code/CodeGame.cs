using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Code;

/// <summary>One judged guess: its digits, the counts and a mark per digit.</summary>
public sealed class CodeTry
{
    public int[] Digits { get; init; } = Array.Empty<int>();
    public int InPlace { get; init; }
    public int Elsewhere { get; init; }
    public int[] Marks { get; init; } = Array.Empty<int>();
}

/// <summary>
/// A code-breaking game: the player guesses a hidden combination, and each guess
/// is marked for digits in the right place and digits that sit elsewhere.
/// The level sets the length, the digits drawn from, repeats and the number of guesses.
/// </summary>
public sealed class CodeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const string Kind = "code.lock";

    /// <summary>The number of levels.</summary>
    public const int Levels = 6;

    public const double RightPause = 1.4;
    public const double WrongPause = 3.0;

    /// <summary>The combination length per level.</summary>
    private static readonly int[] Lengths = { 3, 3, 4, 4, 4, 4 };

    /// <summary>The digits a combination is drawn from, rising to 6 over the levels.</summary>
    private static readonly int[] DigitCounts = { 4, 5, 5, 6, 6, 6 };

    /// <summary>From level 5 a digit may sit in the combination more than once.</summary>
    private static readonly bool[] MayRepeat = { false, false, false, false, true, true };

    /// <summary>Whether the marks are shown per place, per level.</summary>
    private static readonly bool[] ByPlace = { true, true, false, false, false, false };

    /// <summary>How many guesses a combination allows, per level.</summary>
    private static readonly int[] TryCounts = { 8, 8, 8, 8, 10, 10 };

    /// <summary>The base time for a combination on clocked levels, in seconds.</summary>
    private const double TopClock = 150;

    public enum Step
    {
        Waiting,
        Guessing,
        Right,
        Wrong,
        Done
    }

    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>The hidden combination the player is after.</summary>
    public int[] Secret { get; private set; } = Array.Empty<int>();

    /// <summary>How many digits a combination at this level has.</summary>
    public int Length { get; private set; }

    /// <summary>The digits this level draws from: 1 up to this.</summary>
    public int Digits { get; private set; }

    /// <summary>Whether this level's combination may use a digit more than once.</summary>
    public bool Repeats { get; private set; }

    /// <summary>Whether this level shows the marks per place.</summary>
    public bool PlaceClues { get; private set; }

    /// <summary>How many guesses a combination allows at this level.</summary>
    public int MostTries { get; private set; }

    /// <summary>What has been judged so far, from the first guess on.</summary>
    public List<CodeTry> Tries { get; } = new();

    /// <summary>The guess being tapped in, up to the length asked for.</summary>
    public List<int> Draft { get; } = new();

    /// <summary>Guesses still left on this combination.</summary>
    public int TriesLeft => MostTries - Tries.Count;
    public bool TimedOut { get; private set; }

    /// <summary>True while the answer shows after a missed combination.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Cuts the answer pause short.</summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer)
        {
            // The next Tick then ends the pause and moves on.
            _timer = 0;
        }
    }

    /// <summary>
    /// The explanation key while a missed combination shows
    /// (<c>q.why.code</c>, with the combination as its argument).
    /// </summary>
    public string? WhyKey => Current == Step.Wrong ? "q.why.code" : null;

    /// <summary>
    /// The combination's digits, separated by spaces.
    /// </summary>
    public string[] WhyArgs => new[] { string.Join(" ", Secret) };

    /// <summary>0 on levels without the clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>
    /// Clamps any level into 1..Levels and turns it into a table index: level 0 reads index 0,
    /// level 9 reads index 5.
    /// </summary>
    private static int At(int level) => Math.Max(1, Math.Min(Levels, level)) - 1;

    public static int LengthOf(int level) => Lengths[At(level)];
    public static int DigitsOf(int level) => DigitCounts[At(level)];
    public static bool RepeatsAt(int level) => MayRepeat[At(level)];
    public static bool PlaceCluesAt(int level) => ByPlace[At(level)];
    public static int TriesOf(int level) => TryCounts[At(level)];

    /// <summary>Marks each digit of a guess: 2 in place, 1 elsewhere in the combination, 0 not in it.</summary>
    public static CodeTry Judge(int[] secret, int[] digits)
    {
        // Example: combination 1 2 3 4 and guess 1 3 2 2 give marks 2 1 1 0, so one in place and
        // two elsewhere.
        var marks = new int[digits.Length];
        // Holds the combination digits not hit in place; each match removes one, so a digit
        // repeated in the guess earns no more marks than the combination holds.
        var spare = new List<int>();
        var inPlace = 0;

        // Digits and secret must be the same length; a longer guess would index past the
        // combination.
        for (var i = 0; i < digits.Length; i++)
        {
            if (digits[i] == secret[i])
            {
                marks[i] = 2;
                inPlace++;
            }
            else
            {
                spare.Add(secret[i]);
            }
        }

        var elsewhere = 0;

        // Each leftover digit of the combination can match only one guessed digit.
        for (var i = 0; i < digits.Length; i++)
        {
            // In-place digits are skipped so they are not counted twice as elsewhere.
            if (marks[i] != 2 && spare.Remove(digits[i]))
            {
                marks[i] = 1;
                elsewhere++;
            }
        }

        // The digits are cloned so later changes to the caller's array do not alter the recorded
        // try.
        return new CodeTry
        {
            Digits = (int[])digits.Clone(),
            InPlace = inPlace,
            Elsewhere = elsewhere,
            Marks = marks
        };
    }

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The top level is held within 1..Levels, so every table lookup stays in range.
        _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null)
        {
            throw new InvalidOperationException("Initialize the game first.");
        }

        var steps = _setup.GetInt("steps", 4, 1, 100);
        // Capped at the step count so a pass is always reachable, e.g. 3 steps with passCorrect 5
        // becomes 3.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 2, 1, 100));
        _finder = LimitFinder.FromSetup(
            _setup,
            1,
            _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 2, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first combination is drawn here so the board is ready while Ready; the clock starts
        // only in Begin.
        NewCode();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
        {
            return;
        }

        State = MiniGameState.Playing;
        Begin();
    }

    public void PauseGame()
    {
        if (State == MiniGameState.Playing)
        {
            State = MiniGameState.Paused;
        }
    }

    public void ResumeGame()
    {
        if (State == MiniGameState.Paused)
        {
            State = MiniGameState.Playing;
        }
    }

    public void Abandon()
    {
        if (State != MiniGameState.Finished)
        {
            Finish(passed: false);
        }
    }

    /// <summary>A digit may be added while guessing, within range, while the guess is short, and only once unless repeats are allowed.</summary>
    public bool CanAdd(int digit) =>
        State == MiniGameState.Playing && Current == Step.Guessing
        && digit >= 1 && digit <= Digits && Draft.Count < Length && (Repeats || !Draft.Contains(digit));

    public bool Add(int digit)
    {
        if (!CanAdd(digit))
        {
            return false;
        }

        Draft.Add(digit);
        return true;
    }

    public bool Back()
    {
        if (State != MiniGameState.Playing || Current != Step.Guessing || Draft.Count == 0)
        {
            return false;
        }

        Draft.RemoveAt(Draft.Count - 1);
        return true;
    }

    /// <summary>
    /// The index of an earlier try with the same digits in the same places
    /// as the full draft, or -1.
    /// </summary>
    public int RepeatOf
    {
        get
        {
            // A partial draft can never repeat a full try.
            if (Draft.Count < Length)
            {
                return -1;
            }

            for (var t = 0; t < Tries.Count; t++)
            {
                var same = true;
                for (var i = 0; i < Length && same; i++)
                {
                    same = Tries[t].Digits[i] == Draft[i];
                }

                if (same)
                {
                    return t;
                }
            }

            return -1;
        }
    }

    public bool Submit()
    {
        // A repeated guess is refused without spending a try.
        if (State != MiniGameState.Playing || Current != Step.Guessing || Draft.Count < Length || RepeatOf >= 0)
        {
            return false;
        }

        // The draft is copied before it is cleared, so the try keeps its own digits.
        var judgement = Judge(Secret, Draft.ToArray());
        Tries.Add(judgement);
        Draft.Clear();

        // A hit is checked first, so a right guess on the last try still counts as right.
        if (judgement.InPlace == Length)
        {
            Record(true);
        }
        else if (Tries.Count >= MostTries)
        {
            Record(false);
        }

        return true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing)
        {
            return;
        }

        switch (Current)
        {
            case Step.Guessing:
                // Untimed levels have a zero limit and never time out.
                if (TimeLimit <= 0)
                {
                    return;
                }

                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0)
                {
                    // Marks a loss by the clock rather than by running out of guesses.
                    TimedOut = true;
                    Record(false);
                }

                break;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0)
                {
                    return;
                }

                // After the pause the run either ends or moves on to a fresh combination at the
                // level the finder now holds.
                if (_finder.IsDone)
                {
                    Finish(_finder.Correct >= _passCorrect);
                }
                else
                {
                    NewCode();
                    Begin();
                }

                break;
        }
    }

    public MiniGameScore GetScore()
    {
        var asked = _finder.Step;
        // With no steps answered, accuracy is 0 and the limit share is -1.
        return new MiniGameScore(
            asked == 0 ? 0 : (double)_finder.Correct / asked,
            asked - _finder.Correct,
            0,
            0,
            null,
            asked > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        // The finder is told first, so the next NewCode reads the updated level.
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
    }

    private void NewCode()
    {
        var level = _finder.Level;
        Length = LengthOf(level);
        Digits = DigitsOf(level);
        Repeats = RepeatsAt(level);
        PlaceClues = PlaceCluesAt(level);
        MostTries = TriesOf(level);
        Tries.Clear();
        Draft.Clear();
        TimedOut = false;

        var picked = new List<int>();
        // Without repeats this ends only while Digits is at least Length; the tables keep that, 4
        // over 3 up to 6 over 4.
        while (picked.Count < Length)
        {
            // Next's upper bound is exclusive, so digits run from 1 to Digits.
            var digit = _random.Next(1, Digits + 1);
            if (Repeats || !picked.Contains(digit))
            {
                picked.Add(digit);
            }
        }

        Secret = picked.ToArray();
    }

    private void Begin()
    {
        Current = Step.Guessing;
        // The guess clock is set only when a guessing step begins, from the level and pressure at
        // that moment.
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Squeeze.Answer(TopClock, _finder.Pressure)
            : 0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}

/// <summary>Registers the code game with a factory.</summary>
public static class CodeGames
{
    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        factory?.Register(CodeGame.Kind, () => new CodeGame());
        // A null factory is passed straight back.
        return factory!;
    }
}
