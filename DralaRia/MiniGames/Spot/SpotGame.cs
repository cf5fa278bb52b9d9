using System;
using System.Linq;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Spot;

/// <summary>
/// A board of cells where the pupil clicks the asked targets one after another; a board counts as
/// one step for the level finder, right only if every target is hit without a wrong click.
/// </summary>
public sealed class SpotGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public enum Step { Waiting, Looking, Right, Wrong, Done }
    public const double RightPause = 0.9;
    public const double WrongPause = 2.6;
    private const double TopClock = 20;

    private readonly SpotMaker _maker;
    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder _finder = null!;

    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    /// <summary>The cell wrongly clicked last, for the mistake to be marked on it; -1 when there is none.</summary>
    public int Mistake { get; private set; } = -1;

    public SpotGame(string kind, SpotMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    public Step Current { get; private set; }

    public SpotRound Round { get; private set; } = null!;

    /// <summary>How many of the targets this board has been done with - all of them means the board is cleared.</summary>
    public int Found { get; private set; }

    /// <summary>The mark being asked for now.</summary>
    public SpotTarget Asked => Round.Targets[Math.Min(Found, Round.Targets.Count - 1)];

    /// <summary>
    /// Where the pupil is on a walk: the start before anything is found, then the last
    /// target found; -1 on boards without a start.
    /// </summary>
    public int Walker => Round.Start < 0 ? -1 : Found == 0 ? Round.Start : Round.Targets[Math.Min(Found, Round.Targets.Count) - 1].Cell;

    /// <summary>Where the keyboard cursor is.</summary>
    public int Cursor { get; private set; }

    /// <summary>True while the answer is shown to the pupil who just gave a wrong one.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        if (ShowingAnswer)
            _timer = 0;
    }

    public string? WhyKey => Current == Step.Wrong ? Asked.WhyKey : null;
    public string[] WhyArgs => Current == Step.Wrong ? Asked.WhyArgs : Array.Empty<string>();

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    /// <summary>
    /// One-based step for display, held at the total once every step has been answered.
    /// </summary>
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
        // Must follow _maxLevel, since the level finder and the first board are built from it.
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null)
            throw new InvalidOperationException("Initialize the game first.");

        var steps = _setup.GetInt("steps", 10, 1, 100);
        // Pass mark can never exceed the number of steps, or the game could never be passed.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));

        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first board is made at once so Round is never null before StartGame; the clock
        // starts only in Begin.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
            return;
        State = MiniGameState.Playing;
        Begin();
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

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
            // With no time limit the Looking step has no clock at all.
            case Step.Looking when TimeLimit > 0:
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0)
                    Record(false);
                break;

            case Step.Right or Step.Wrong:
                _timer -= seconds;
                // Once the pause runs out the game either ends or moves straight to the next
                // board.
                if (_timer <= 0)
                {
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Begin(); }
                }
                break;
        }
    }

    /// <summary>A step the pupil made with the keyboard - the cursor never leaves the board.</summary>
    public void Move(int dx, int dy)
    {
        if (State != MiniGameState.Playing || Current != Step.Looking)
            return;

        var x = Cursor % Round.Columns;
        var y = Cursor / Round.Columns;
        // Only the sign of dx and dy is used, so any move is at most one cell each way.
        x = Math.Max(0, Math.Min(Round.Columns - 1, x + Math.Sign(dx)));
        y = Math.Max(0, Math.Min(Round.Rows - 1, y + Math.Sign(dy)));
        Cursor = y * Round.Columns + x;
    }

    public bool? PickAtCursor() => Pick(Cursor);

    /// <summary>
    /// Clicking the start or a target already found does nothing; any other cell but the
    /// one asked for is a mistake. The asked one counts, and the last one clears the board.
    /// </summary>
    public bool? Pick(int cell)
    {
        if (State != MiniGameState.Playing || Current != Step.Looking || cell < 0 || cell >= Round.Cells)
            return null;

        // The cursor follows the click even when the click is then ignored.
        Cursor = cell;

        // The start and cells already found are ignored rather than counted as mistakes.
        if (cell == Round.Start)
            return null;

        for (var i = 0; i < Found; i++)
            if (Round.Targets[i].Cell == cell)
                return null;

        // One wrong click ends the whole board as a wrong step.
        if (cell != Asked.Cell)
        {
            Mistake = cell;
            Record(false);
            return false;
        }

        // Only the last target records a step; earlier ones just advance Found and return null.
        if (Found + 1 >= Round.Targets.Count)
        {
            // Found reaches Targets.Count here, which is why Asked and Walker clamp their indexes.
            Found = Round.Targets.Count;
            Record(true);
            return true;
        }

        Found++;
        return null;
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

        // A board with no targets would make Asked index out of range.
        if (Round.Targets.Count == 0 || Round.Targets.Any(t => t.Cell < 0 || t.Cell >= Round.Cells))
            // A maker bug, not a pupil one: a target off the board could never be clicked.
            throw new InvalidOperationException("A board asks for places that are on it.");

        Found = 0;
        Mistake = -1;
        // Line boards start the cursor at the left end, walks at the start cell, other boards in
        // the middle.
        Cursor = Round.Line ? 0 : Round.Start >= 0 ? Round.Start : Round.Cells / 2;
    }

    private void Begin()
    {
        Current = Step.Looking;
        // Clocked levels get a limit derived from 20 seconds and the finder's pressure; others
        // none.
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
