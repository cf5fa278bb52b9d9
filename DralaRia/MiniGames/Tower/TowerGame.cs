using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Order;

namespace DralaRia.MiniGames.Tower;

/// <summary>
/// Tower - an order puzzle stacked by dropping blocks from a crane. The crane swings over
/// the tower and a block falls where it is when the learner lets go; the overhang trims the
/// width and steers the next drop, a block dropped out of order is wrong, and three that
/// slide off lose the round. It scores a step at a time to the measured limit
/// (<see cref="LimitFinder"/>).
/// </summary>
public sealed class TowerGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const string Prefix = "tower.";
    /// <summary>The why key for a round lost to blocks sliding off.</summary>
    public const string FallenWhy = "q.why.tower.fallen";

    public const double FullWidth = 0.36;
    public const double LeastWidth = 0.2;
    /// <summary>An overhang this small counts as a perfect drop.</summary>
    public const double Perfect = 0.02;
    /// <summary>The width a perfect drop wins back, up to the full width.</summary>
    public const double WonBack = 0.03;
    /// <summary>Less overlap than this and the block slides off.</summary>
    public const double LeastHold = 0.06;
    public const int MostFallen = 3;
    public const double FallSeconds = 0.3;
    public const double RightPause = 1.8;

    private readonly OrderMaker _maker;
    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;
    private double _phase;
    private double _fall;

    public enum Step { Waiting, Placing, Falling, Right, Wrong, Done }

    public TowerGame(string kind, OrderMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;

    public OrderPuzzle? Puzzle { get; private set; }
    public List<int> Tray { get; } = new();
    public List<TowerBlock> Blocks { get; } = new();
    public int Selected { get; private set; } = -1;
    /// <summary>The block that was dropped in the wrong place, when one was.</summary>
    public int Mistake { get; private set; } = -1;
    /// <summary>Seconds since a block last slid off.</summary>
    public double SinceFell { get; private set; } = 10d;
    /// <summary>Seconds since the last perfect drop.</summary>
    public double SincePerfect { get; private set; } = 10d;
    public int Fallen { get; private set; }
    /// <summary>Where the last block that slid off came down.</summary>
    public double FellAt { get; private set; }
    /// <summary>Whether enough blocks slid off to lose the round.</summary>
    public bool FellOut { get; private set; }
    /// <summary>Where the crane is now, 0..1 across the screen.</summary>
    public double CraneX => 0.5 + (0.5 - Width / 2d) * Math.Sin(_phase);
    /// <summary>The width the next block starts at - what is left of the last one.</summary>
    public double Width => Blocks.Count == 0 ? FullWidth : Blocks[^1].Width;
    /// <summary>Where the block to land on is; the middle before there is one.</summary>
    public double TopCentre => Blocks.Count == 0 ? 0.5 : Blocks[^1].Centre;
    /// <summary>Where the falling block is, for its fall and for checking where it came to rest.</summary>
    public double FallingX { get; private set; }
    public double FallShare => Current != Step.Falling ? 0d : Math.Min(1d, _fall / FallSeconds);

    /// <summary>How long one full swing of the crane takes at a level; it shortens as the level rises.</summary>
    public static double Period(int level) => Math.Max(RightPause, 3.6 - LeastWidth * (Math.Max(1, level) - 1));
    public bool IsStacked(int item)
    {
        foreach (var block in Blocks) if (block.Item == item) return true;
        return false;
    }
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    /// <summary>Why ours is right, on a slip; the fallen key when the round was lost to blocks sliding off.</summary>
    public string? WhyKey => Current != Step.Wrong ? null : FellOut ? FallenWhy : Puzzle?.WhyKey;
    public string[] WhyArgs => Current != Step.Wrong || FellOut ? Array.Empty<string>() : Puzzle?.WhyArgs ?? Array.Empty<string>();
    /// <inheritdoc cref="IStepRun.EndAnswerPause"/>
    public void EndAnswerPause()
    {
        if (ShowingAnswer) _timer = 0d;
    }
    public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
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
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        var steps = _setup.GetInt("steps", 10, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        // Scored by limit - see LimitFinder. The count above is how many there are to get through.
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));

        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Current = Step.Placing;
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    /// <summary>Picks a block from the tray for the crane to hold.</summary>
    public bool Pick(int item)
    {
        if (State != MiniGameState.Playing || Current != Step.Placing || Puzzle == null) return false;
        if (item < 0 || item >= Puzzle.Items.Count || IsStacked(item)) return false;

        Selected = item;
        return true;
    }

    /// <summary>The keyboard way: cycles to the next one still in the tray.</summary>
    public void Cycle(int dx)
    {
        if (State != MiniGameState.Playing || Current != Step.Placing || Tray.Count == 0) return;

        // With nothing selected, the first step lands on the first entry going forward and on the
        // last going back.
        var at = Selected < 0 ? (dx > 0 ? -1 : 0) : Tray.IndexOf(Selected);
        for (var tried = 0; tried < Tray.Count; tried++)
        {
            // Always a step of one either way, wrapped around the tray; stacked items are skipped
            // and the loop gives up after one lap.
            at = (at + Math.Sign(dx) % Tray.Count + Tray.Count) % Tray.Count;
            if (IsStacked(Tray[at])) continue;

            Selected = Tray[at];
            return;
        }
    }

    /// <summary>The crane lets the selected block go.</summary>
    public bool Drop()
    {
        if (State != MiniGameState.Playing || Current != Step.Placing || Selected < 0) return false;

        FallingX = CraneX;
        _fall = 0d;
        Current = Step.Falling;
        return true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        SinceFell += seconds;
        SincePerfect += seconds;

        switch (Current)
        {
            case Step.Placing:
                _phase += seconds * 2d * Math.PI / Period(_finder.Level);
                break;
            case Step.Falling:
                _fall += seconds;
                if (_fall >= FallSeconds) Land();
                break;
            case Step.Wrong:
                if (_timer <= 0d) Next();
                break;
            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0d) Next();
                break;
        }
    }

    public MiniGameScore GetScore()
    {
        var answered = _finder.Step;
        return new MiniGameScore(
            answered == 0 ? 0d : (double)_finder.Correct / answered,
            answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1d);
    }

    /// <summary>Settles the falling block once it comes down.</summary>
    private void Land()
    {
        var item = Selected;
        // Blocks must go up in item order, so the right item is the one whose index equals the
        // number already stacked.
        if (item != Blocks.Count)
        {
            Mistake = item;
            Record(false);
            return;
        }

        var width = Width;
        var landed = FallingX - TopCentre;
        // The overlap with the block below: width less the offset. A 0.3 wide block landing 0.1
        // off keeps 0.2.
        var held = width - Math.Abs(landed);
        if (held < LeastHold)
        {
            // The block slides off; the same one can be dropped again.
            Fallen++;
            SinceFell = 0d;
            FellAt = FallingX;
            Current = Step.Placing;
            // Blocks that slide off are counted over the round, and the third loses it as one
            // wrong step.
            if (Fallen >= MostFallen) { FellOut = true; Record(false); }
            return;
        }

        var block = new TowerBlock { Item = item };
        if (Math.Abs(landed) <= Perfect)
        {
            block.Centre = TopCentre;
            // A perfect drop sits exactly on the block below and grows by WonBack, up to
            // FullWidth.
            block.Width = Math.Min(FullWidth, width + WonBack);
            SincePerfect = 0d;
        }
        else
        {
            // The overlap becomes the new width, never below LeastWidth; the new centre is midway
            // between the two and kept inside the screen.
            block.Width = Math.Max(LeastWidth, held);
            var centre = TopCentre + landed / 2d;
            block.Centre = Math.Max(block.Width / 2d, Math.Min(1d - block.Width / 2d, centre));
        }

        Blocks.Add(block);
        Selected = -1;
        if (Blocks.Count >= Puzzle!.Items.Count) Record(true);
        else Current = Step.Placing;
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : 1d;
    }

    private void Next()
    {
        if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
        NewRound();
        Current = Step.Placing;
    }

    private void NewRound()
    {
        Puzzle = _maker.Make(_finder.Level, _random!);
        Blocks.Clear();
        Tray.Clear();

        var count = Puzzle.Items.Count;
        do
        {
            Tray.Clear();
            // Each slot goes into a random position, making a shuffle of 0..count-1.
            for (var slot = 0; slot < count; slot++) Tray.Insert(_random!.Next(Tray.Count + 1), slot);
        } while (count > 1 && InOrder()); // Already in place, which is no puzzle at all.

        Selected = -1;
        Mistake = -1;
        Fallen = 0;
        SinceFell = 10d;
        SincePerfect = 10d;
        FellOut = false;
        // Starting at -π/2 puts the crane at its far left, since sin(-π/2) is -1.
        _phase = -Math.PI / 2d;
        _fall = 0d;
    }

    private bool InOrder()
    {
        for (var slot = 0; slot < Tray.Count; slot++) if (Tray[slot] != slot) return false;
        return true;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
