using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Spell;

/// <summary>
/// A word to spell from a tray of letters, in order or in any order, with a limited
/// number of misses per word.
/// </summary>
public sealed class SpellGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>
    /// A word counts as one step for the level finder: right when spelled, wrong on running out of
    /// lives or time.
    /// </summary>
    public enum Step { Waiting, Spelling, Right, Wrong, Done }

    public const double RightPause = 1.1;
    public const double WrongPause = 2.6;
    private const double TopClock = 30;

    private readonly SpellMaker _maker;
    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    /// <summary>The letter wrongly clicked last, so it can be marked; -1 when there is none.</summary>
    public int LastMiss { get; private set; } = -1;

    public SpellGame(string kind, SpellMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    public Step Current { get; private set; }

    public SpellRound Round { get; private set; } = null!;

    /// <summary>How many letters are placed, in order.</summary>
    public int Placed { get; private set; }

    /// <summary>Which tray items have been tried.</summary>
    public bool[] Tried { get; private set; } = null!;

    public int Misses { get; private set; }
    /// <summary>
    /// Held at zero, never negative.
    /// </summary>
    public int LivesLeft => Math.Max(0, Round.Lives - Misses);

    /// <summary>The keyboard's place in the tray.</summary>
    public int Cursor { get; private set; }

    /// <summary>
    /// Whether a place in the answer is shown: signs always, letters once they are placed,
    /// and every place once the word is over.
    /// </summary>
    public bool Shown(int place)
    {
        // place indexes the answer with its signs, not Letters.
        var letter = Round.Answer[place];

        // Signs are always shown; once the word is over every place is revealed.
        if (!char.IsLetter(letter) || Current == Step.Right || Current == Step.Wrong)
            return true;

        if (Round.Ordered)
        {
            var letters = 0;

            for (var i = 0; i < place; i++)
                if (char.IsLetter(Round.Answer[i]))
                    letters++;

            // In order, a letter shows when fewer letters come before it than have been placed.
            return letters < Placed;
        }

        // Without order a letter shows once any tray item holding it has been tried, so a repeated
        // letter shows at every place at once.
        for (var i = 0; i < Round.Tray.Length; i++)
            if (Tried[i] && Round.Tray[i] == letter)
                return true;

        return false;
    }

    /// <summary>Whether a tray letter is right: the next letter in order, or any letter of the answer.</summary>
    public bool Fits(int tray)
    {
        if (!Round.Ordered)
            return Round.Answer.IndexOf(Round.Tray[tray]) >= 0;

        // Guarded so no letter fits once every letter is placed.
        return Placed < Round.Letters.Length && Round.Letters[Placed] == Round.Tray[tray];
    }

    /// <summary>True while the answer is shown to the pupil who just gave a wrong one.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        if (ShowingAnswer)
            _timer = 0;
    }

    /// <summary>The round's explanation after a wrong answer.</summary>
    public string? WhyKey => Current == Step.Wrong && !string.IsNullOrWhiteSpace(Round.Why) ? Round.Why : null;
    public string[] WhyArgs => Array.Empty<string>();

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;

    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The ceiling is a setting, at most the maker's last level.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null)
            throw new InvalidOperationException("Initialize the game first.");

        var steps = _setup.GetInt("steps", 10, 1, 100);
        // Pass mark can never exceed the number of steps.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));

        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first word is made at once so Round and Tried are set before StartGame.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
            return;

        State = MiniGameState.Playing;
        Begin();
    }

    public void PauseGame()
    {
        if (State == MiniGameState.Playing)
            State = MiniGameState.Paused;
    }

    public void ResumeGame()
    {
        if (State == MiniGameState.Paused)
            State = MiniGameState.Playing;
    }

    public void Abandon()
    {
        if (State != MiniGameState.Finished)
            Finish(false);
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing)
            return;

        switch (Current)
        {
            // With no time limit the spelling step has no clock.
            case Step.Spelling when TimeLimit > 0:
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0)
                    Record(false);
                break;

            case Step.Right or Step.Wrong:
                _timer -= seconds;
                if (_timer <= 0)
                {
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Begin(); }
                }
                break;
        }
    }

    /// <summary>Moves the keyboard cursor along the tray, staying inside it.</summary>
    public void Move(int by)
    {
        if (State != MiniGameState.Playing || Current != Step.Spelling)
            return;

        Cursor = Math.Max(0, Math.Min(Round.Tray.Length - 1, Cursor + by));
    }

    public bool? PickAtCursor() => Pick(Cursor);

    /// <summary>
    /// Clicking the tray. In order, a letter must be the next one; without order it must
    /// be one the answer has. A tried letter cannot be picked again; without order a missed
    /// letter counts as tried too.
    /// </summary>
    public bool? Pick(int tray)
    {
        // Tried items are ignored outright, so they cost no life.
        if (State != MiniGameState.Playing || Current != Step.Spelling || tray < 0 || tray >= Round.Tray.Length || Tried[tray])
            return null;

        Cursor = tray;

        if (!Fits(tray))
        {
            // In order a missed letter stays clickable, since it may be needed later.
            if (!Round.Ordered)
                Tried[tray] = true;

            LastMiss = tray;
            Misses++;
            // Lives of 3 end the word on the third miss.
            if (Misses >= Round.Lives)
            {
                Record(false);
                return false;
            }

            return null;
        }

        Tried[tray] = true;

        if (Round.Ordered)
        {
            Placed++;
            if (Placed < Round.Letters.Length)
                return null;
        }
        else
        {
            // Without order the word is done once every place shows.
            for (var i = 0; i < Round.Answer.Length; i++)
                if (!Shown(i))
                    return null;
        }

        Record(true);
        return true;
    }

    public MiniGameScore GetScore()
    {
        var answered = _finder.Step;
        return new MiniGameScore(
            answered == 0 ? 0 : (double)_finder.Correct / answered,
            answered - _finder.Correct,
            0,
            0,
            null,
            answered > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
    }

    private void NewRound()
    {
        Round = _maker.Make(_finder.Level, _random);
        // Tried has one flag per tray item and is renewed with every word.
        Tried = new bool[Round.Tray.Length];
        Misses = 0;
        Placed = 0;
        LastMiss = -1;
        Cursor = 0;
    }

    private void Begin()
    {
        Current = Step.Spelling;
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
