using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Till;

/// <summary>Puts pieces of a drawer into a tray one at a time until the amount is reached exactly. Going over the amount, or filling the tray without reaching it, is a miss, and the fewest pieces that would have made it are shown.</summary>
public sealed class TillGame : IMiniGame, IStepRun, IAnswerPause
{
    public enum Step { Waiting, Paying, Right, Wrong, Done }
    /// <summary>How long a right round stays on show before the next one opens, in seconds.</summary>
    public const double RightPause = 0.9;
    /// <summary>The round's clock before pressure shortens it, in seconds.</summary>
    private const double TopClock = 20;
    /// <summary>How long a miss stays on show with its answer, in seconds.</summary>
    public const double WrongPause = 2.8;

    private readonly TillMaker _maker;
    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public TillGame(string kind, TillMaker maker)
    {
        // Kind is handed back as the game's kind and must not be null.
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }
    public TillRound Round { get; private set; } = null!;

    /// <summary>What is in the tray now, in the order the pieces were put in.</summary>
    public List<int> Tray { get; } = new();
    /// <summary>The fewest pieces that make the amount, shown after a miss; empty otherwise.</summary>
    public List<int> Solution { get; private set; } = new();
    /// <summary>Pieces put in so far.</summary>
    public int Sum => Tray.Sum();
    /// <summary>Where choosing is, over the drawer's pieces.</summary>
    public int Cursor { get; private set; }

    /// <summary>True while the pause after a miss is still going, with the answer on show.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Cuts the pause now, for a child who has heard it.</summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>What is left of the round's clock, in seconds, zero once it has run out, where that is a miss.</summary>
    public double TimeLeft { get; private set; }
    /// <summary>How many seconds the round's clock started at, zero when there is none.</summary>
    public double TimeLimit { get; private set; }

    /// <summary>The round's number among the steps taken, for the readout.</summary>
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
        // A fixed seed gives the same run of rounds each time for the same setup.
        _random = new Random(setup.Seed);
        // maxLevel is clamped between 1 and the maker's level count.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark cannot be more than the steps played, or passing would be impossible.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first round is drawn here so it can be shown before StartGame; its clock only starts
        // in Begin.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        // Begin starts the clock that Ready left stopped.
        Begin();
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Paying:
                // A limit of zero means the level has no clock, so the round waits for the child.
                if (TimeLimit <= 0) return;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                // A clock that runs out counts as a miss, and the answer is shown like any other.
                if (TimeLeft <= 0) Record(false);
                return;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) return;
                // Once the finder has taken its last step, the game ends after the pause rather
                // than drawing another round.
                if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                NewRound();
                Begin();
                return;
        }
    }

    /// <summary>Moves the cursor along the drawer, along it only, wrapping at neither end.</summary>
    public void Move(int dx)
    {
        if (State != MiniGameState.Playing || Current != Step.Paying || dx == 0) return;
        // Sign limits each move to one piece whatever size dx is; the cursor stops at both ends.
        Cursor = Math.Max(0, Math.Min(Round.Drawer.Count - 1, Cursor + Math.Sign(dx)));
    }

    public bool? PutAtCursor() => Put(Cursor);

    /// <summary>Puts the piece the child chose into the tray, which ends the round when the amount is reached and ends it as a miss when it is passed or when the tray is full. Null while there is still room and more of the amount to find.</summary>
    public bool? Put(int piece)
    {
        // A piece out of range is ignored rather than thrown, so a stray tap does nothing.
        if (State != MiniGameState.Playing || Current != Step.Paying || piece < 0 || piece >= Round.Drawer.Count)
            return null;
        Cursor = piece;
        Tray.Add(Round.Drawer[piece]);
        int sum = Sum;
        // The exact amount is checked first, so a tray filled by its final piece to the amount
        // counts as right.
        if (sum == Round.Target) { Record(true); return true; }
        // Going over cannot be undone by taking back; the round is over as soon as the sum passes
        // the target.
        if (sum > Round.Target || Tray.Count >= Round.Places) { Record(false); return false; }
        return null;
    }

    /// <summary>Takes a piece back out of the tray, the last put in when none is chosen. The other pieces stay where they are.</summary>
    public bool TakeBack(int place = -1)
    {
        if (State != MiniGameState.Playing || Current != Step.Paying || Tray.Count == 0) return false;
        if (place < 0) place = Tray.Count - 1;
        if (place >= Tray.Count) return false;
        Tray.RemoveAt(place);
        return true;
    }

    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        // Before any step has been answered the score is zero, and the limit share is -1, not a
        // share.
        return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps,
            steps - _finder.Correct, 0, 0, null, steps > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // The answer is worked out only for a miss; a right round clears it.
        Solution = right ? new List<int>() : TillMaker.Fewest(Round.Target, Round.Drawer);
    }

    private void NewRound()
    {
        Round = _maker.Make(_finder.Level, _random!);
        // Maker output is checked so that a round with no amount, drawer or tray fails loudly here
        // rather than looking finished.
        if (Round.Target <= 0 || Round.Drawer.Count == 0 || Round.Places <= 0)
            throw new InvalidOperationException("A customer needs an amount, a drawer and a tray.");
        Tray.Clear();
        Solution = new();
        // The cursor starts in the middle of the drawer.
        Cursor = Round.Drawer.Count / 2;
    }

    private void Begin()
    {
        Current = Step.Paying;
        // The clock comes from the level reached and the pressure at the moment the round opens.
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

/// <summary>The two game kinds of the till: paying a price, and giving the change that is left once the price has been taken off what the customer handed over.</summary>
public static class TillGames
{
    public const string Pay = "till.pay";
    public const string Change = "till.change";

    /// <summary>Registers both games with the factory.</summary>
    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is passed back unregistered rather than thrown.
        if (factory is null) return null!;
        factory.Register(Pay, () => new TillGame(Pay, new TillMaker(false)));
        factory.Register(Change, () => new TillGame(Change, new TillMaker(true)));
        return factory;
    }
}
