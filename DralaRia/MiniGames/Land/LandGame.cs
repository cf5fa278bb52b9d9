/*
 * Runs a fence-drawing mini game on a 12×12 grid whose outer ring is a safe path around a 10×10
 * field. Each round poses a simple-interest sum from Make. The player walks a figure off the path,
 * leaving a fence, and returning to safe ground claims every field cell the bouncing guard cannot
 * reach. Claiming exactly Ask.Coins cells records a right answer; overshooting, or losing the
 * fence three times, records a wrong one. A LimitFinder tracks steps and level and says when the
 * run ends. Initialize must come before ResetGame, and StartGame before moves or Tick do anything.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Land;

public sealed class LandGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public enum Step { Waiting, Walking, Right, Wrong, Done }

    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder? _finder;
    /// <summary>
    /// Right answers needed to pass; ResetGame caps it at the step count.
    /// </summary>
    private int _passCorrect;
    private int _maxLevel;
    /// <summary>
    /// Countdown for the Right and Wrong pauses, set by Record.
    /// </summary>
    private double _timer;
    /// <summary>
    /// Seconds left before the guard's next step; it may dip below zero inside Tick and is topped
    /// up once per step.
    /// </summary>
    private double _guardWait;

    // Seconds per step when walking to a clicked spot.
    public const double WalkSeconds = 0.14;
    private double _walkWait;
    /// <summary>
    /// Claimed cells, indexed x + y * Whole over the whole 12×12 grid; only field cells (1..Last-1
    /// on both axes) are ever set.
    /// </summary>
    private readonly bool[] _won = new bool[Whole * Whole];
    /// <summary>
    /// Guard's diagonal direction, each component ±1; GuardStep flips them when it bounces.
    /// </summary>
    private int _guardDx = 1;
    private int _guardDy = 1;
    /// <summary>
    /// Target of a click walk; -1 means no walk is in progress.
    /// </summary>
    private int _goalX = -1;
    private int _goalY = -1;

    // ------------------------------------------------------------------ rules

    public const int Side = 10;
    public const int Cells = Side * Side;
    /// <summary>
    /// The path ring adds one cell on each side, so coordinates run 0..Last, that is 0..11.
    /// </summary>
    public const int Whole = Side + 2;
    public const int Last = Whole - 1;
    public const int Levels = 8;
    /// <summary>
    /// Losing the fence this many times in one round counts as a wrong answer.
    /// </summary>
    public const int MostLost = 3;
    public const double RightPause = 1.6;

    public const string Kind_ = "land.interest";

    /// <summary>
    /// Kind defaults to Kind_; null is rejected.
    /// </summary>
    public LandGame(string kind = Kind_) => Kind = kind ?? throw new ArgumentNullException(nameof(kind));
    public string Kind { get; }

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    public Step Current { get; private set; }
    /// <summary>
    /// Set by NewRound, which ResetGame calls, so it is only unset before Initialize.
    /// </summary>
    public LandAsk Ask { get; private set; } = null!;

    public int X { get; private set; }
    public int Y { get; private set; }
    public int GuardX { get; private set; }
    public int GuardY { get; private set; }

    public int Won { get; private set; }
    public int Lost { get; private set; }
    public bool Caught { get; private set; }

    /// <summary>Seconds since the figure last lost its fence; large = no bar shown.</summary>
    public double SinceLost { get; private set; } = 10;

    /// <summary>Seconds since the last bite of land was won; large = no bar shown.</summary>
    public double SinceWon { get; private set; } = 10;

    /// <summary>The figure's open fence, first step to last.</summary>
    public List<(int X, int Y)> Fence { get; } = new();

    /// <summary>
    /// Border ring of the grid; the figure walks it freely without laying fence.
    /// </summary>
    public static bool OnPath(int x, int y) =>
        x == 0 || y == 0 || x == Last || y == Last;

    public static bool Inside(int x, int y) =>
        x >= 0 && y >= 0 && x <= Last && y <= Last;

    /// <summary>
    /// Inside guards the array index, so off-grid coordinates read as not won.
    /// </summary>
    public bool IsWon(int x, int y) =>
        Inside(x, y) && _won[x + y * Whole];

    public bool InFence(int x, int y) =>
        Fence.Contains((x, y));

    /// <summary>
    /// Safe cells end a fence; any other field cell extends it.
    /// </summary>
    public bool Safe(int x, int y) =>
        OnPath(x, y) || IsWon(x, y);

    /// <summary>How long one guard step takes; shorter each level, never under 0.24 s.</summary>
    public static double GuardSeconds(int level) =>
        Math.Max(0.24, 0.56 - 0.045 * (Math.Max(1, level) - 1));

    /// <summary>True while a wrong answer is shown.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>
    /// Zeroing the timer lets the next Tick in the Wrong step move on; outside that step nothing
    /// changes.
    /// </summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer)
        {
            _timer = 0;
        }
    }

    /// <summary>Why section when taken out for the wrong number of blocks (null otherwise).</summary>
    public string? WhyKey => Current == Step.Wrong ? (Caught ? "q.why.land.guard" : Ask.Years <= 1 ? Ask.Coin <= 1 ? "q.why.land.rate" : "q.why.land.coin" : "q.why.land.years") : null;
    /// <summary>
    /// Order is rate, capital, interest per year, years, interest, coin, coins; e.g. 200 at 4% for
    /// 3 years gives 4, 200, 8, 3, 24, 2, 12. Empty when caught.
    /// </summary>
    public string[] WhyArgs => Current == Step.Wrong && !Caught ? [Ask.Rate.ToString(), Ask.Capital.ToString(), (Ask.Interest / Ask.Years).ToString(), Ask.Years.ToString(), Ask.Interest.ToString(), Ask.Coin.ToString(), Ask.Coins.ToString()] : [];

    // ------------------------------------------------------------- limit finder

    // Progress comes from the shared Limit Finder.

    public int StepNumber => Math.Min(_finder!.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder!.TotalSteps);
    /// <summary>
    /// These read _finder, so they fail before Initialize.
    /// </summary>
    public int Steps => _finder!.TotalSteps;
    public int StepsAnswered => _finder!.Step;
    public int CorrectSteps => _finder!.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder!.Level;
    public int Pressure => _finder!.Pressure;

    // -------------------------------------------------------------- lifecycle

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        // A given seed repeats the same sums and guard starts.
        _random = new Random(setup.Seed);
        // Highest level a run may reach.
        _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null)
        {
            throw new InvalidOperationException("Initialize the game first.");
        }

        // Rounds per run, default 10.
        var steps = _setup.GetInt("steps", Side, 1, Cells);
        // E.g. steps 3 with passCorrect 5 gives 3, so a pass never needs more right answers than
        // there are rounds.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, Cells));
        _finder = LimitFinder.FromSetup(
            _setup,
            1,
            _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            searchSteps: _setup.GetInt("searchSteps", Side - 5, 0, Cells),
            pushEvery: _setup.GetInt("pushEvery", 3, 2, Cells),
            searchStep: _setup.GetInt("searchStep", 1, 1, Side));
        State = MiniGameState.Ready;
        Passed = false;
        // Waiting until StartGame switches to Walking; the state is Ready, so Tick and moves do
        // nothing yet.
        Current = Step.Waiting;

        // Makes the first sum now so Ask and the guard are set before StartGame.
        NewRound();
    }

    public void StartGame()
    {
        // Only a Ready game starts; calling it while Playing, Paused or Finished does nothing.
        if (State != MiniGameState.Ready)
        {
            return;
        }

        State = MiniGameState.Playing;
        Current = Step.Walking;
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
        // Ends the run as failed from any unfinished state, including Ready and Paused.
        if (State != MiniGameState.Finished)
        {
            Finish(passed: false);
        }
    }

    /// <summary>Whether the figure is walking to a clicked spot.</summary>
    public bool Walking => _goalX >= 0;

    /// <summary>Walk to a spot: the figure steps toward it one cell at a time.</summary>
    public void WalkTo(int x, int y)
    {
        // Clicks are ignored unless the figure is free to move; a new click replaces any current
        // goal.
        if (State != MiniGameState.Playing || Current != Step.Walking || !Inside(x, y))
        {
            return;
        }

        _goalX = x;
        _goalY = y;
        // A zero wait makes the first step happen on the next Tick.
        _walkWait = 0;
    }

    private void StopWalk() => _goalX = _goalY = -1;

    private void WalkStep()
    {
        // Steps along the axis with the larger gap first, falling back to the other axis when that
        // fails; e.g. from (0,0) to (3,1) it steps to (1,0).
        var dx = _goalX - X;
        var dy = _goalY - Y;
        var lost = Lost;
        // The walk goes on only if a step was taken, no fence was lost, the goal is not reached
        // yet, and the round is still Walking (closing a fence may have recorded an answer).
        if ((dx != 0 || dy != 0) &&
            (Math.Abs(dx) >= Math.Abs(dy)
                ? TakeStep(Math.Sign(dx), 0) || dy != 0 && TakeStep(0, Math.Sign(dy))
                : TakeStep(0, Math.Sign(dy)) || dx != 0 && TakeStep(Math.Sign(dx), 0)) &&
            Lost == lost && (X != _goalX || Y != _goalY) && Current == Step.Walking)
        {
            return;
        }

        StopWalk(); // Reached it, blocked, or lost the fence: stop where it is.
    }

    public bool Move(int dx, int dy)
    {
        StopWalk(); // A key takes over from a walk.
        return TakeStep(dx, dy);
    }

    private bool TakeStep(int dx, int dy)
    {
        if (State != MiniGameState.Playing || Current != Step.Walking)
        {
            return false;
        }

        // Diagonal input keeps only its horizontal part.
        if (dx != 0 && dy != 0)
        {
            dy = 0;
        }

        var x = X + Math.Sign(dx);
        var y = Y + Math.Sign(dy);
        // Off-grid or zero moves fail.
        if (!Inside(x, y) || (x == X && y == Y))
        {
            return false;
        }

        // Backing up over your own tail retreats a step instead of blocking
        // the move.
        if (Fence.Count >= 2)
        {
            // This is the cell before the fence's tip; stepping onto it undoes the last fence cell
            // rather than closing anything.
            var back = Fence[^2];
            if (back.X == x && back.Y == y)
            {
                Fence.RemoveAt(Fence.Count - 1);
                X = x;
                Y = y;
                return true;
            }
        }

        // Crossing any other part of the fence is blocked.
        if (InFence(x, y))
        {
            return false;
        }

        X = x;
        Y = y;
        // Reaching the path or claimed land closes an open fence; moving over safe cells with no
        // fence does nothing more.
        if (Safe(x, y))
        {
            if (Fence.Count > 0)
            {
                Close();
            }
        }
        else
        {
            Fence.Add((x, y));
            // Stepping onto the guard's cell loses the fence at once.
            if (x == GuardX && y == GuardY)
            {
                LoseFence();
            }
        }

        return true;
    }

    public void Tick(double seconds)
    {
        // Paused, Ready and Finished games freeze all timers.
        if (State != MiniGameState.Playing)
        {
            return;
        }

        SinceLost += seconds;
        SinceWon += seconds;
        switch (Current)
        {
            case Step.Walking:
                if (Walking)
                {
                    _walkWait -= seconds;
                    // The loop catches up when one tick spans several steps; e.g. a 0.3 s tick
                    // from a wait of 0 goes -0.3, -0.16, -0.02, 0.12, taking three steps.
                    while (_walkWait <= 0 && Walking)
                    {
                        _walkWait += WalkSeconds;
                        WalkStep();
                    }
                }

                // The guard moves on its own even while the figure stands.
                if (Current == Step.Walking)
                {
                    // Checked again because a walk step can end the Walking step.
                    _guardWait -= seconds;
                    // Rechecked each pass since a guard step can cost the last life and record a
                    // wrong answer.
                    while (_guardWait <= 0 && Current == Step.Walking)
                    {
                        // Step time shrinks by 0.045 s per level: 0.56 s at level 1, 0.245 s at
                        // level 8.
                        _guardWait += GuardSeconds(_finder!.Level);
                        GuardStep();
                    }
                }

                break;
            // After a right answer the pause counts down RightPause, then Next moves on.
            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0)
                {
                    Next();
                }

                break;
            // The wrong pause does not count down here; it ends only once EndAnswerPause sets the
            // timer to zero.
            case Step.Wrong:
                if (_timer <= 0)
                {
                    Next();
                }

                break;
        }
    }

    public MiniGameScore GetScore()
    {
        // E.g. 7 right of 10 answered gives a share of 0.7 and 3 mistakes; the last value is -1
        // until something has been answered.
        var asked = _finder!.Step;
        return new MiniGameScore(
            asked == 0 ? 0 : (double)_finder.Correct / asked,
            asked - _finder.Correct,
            0,
            0,
            null,
            asked > 0 ? _finder.LimitShare : -1);
    }

    // ----------------------------------------------------------------- rules --

    private bool Open(int x, int y) =>
        Inside(x, y) && !Safe(x, y);

    /// <summary>
    /// Each axis reverses when its next cell is path, claimed or off-grid; e.g. at (1,5) heading dx
    /// -1, (0,5) is path, so dx becomes +1.
    /// </summary>
    private void GuardStep()
    {
        if (!Open(GuardX + _guardDx, GuardY))
        {
            _guardDx = -_guardDx;
        }

        if (!Open(GuardX, GuardY + _guardDy))
        {
            _guardDy = -_guardDy;
        }

        // A blocked diagonal after both axis checks, as in a corner, reverses both.
        if (!Open(GuardX + _guardDx, GuardY + _guardDy))
        {
            _guardDx = -_guardDx;
            _guardDy = -_guardDy;
        }

        // If even the new diagonal is blocked, the guard stays put this step.
        if (Open(GuardX + _guardDx, GuardY + _guardDy))
        {
            GuardX += _guardDx;
            GuardY += _guardDy;
        }

        // The guard touching any fence cell, not just the tip, costs the fence.
        if (InFence(GuardX, GuardY))
        {
            LoseFence();
        }
    }

    private void LoseFence()
    {
        // The figure goes back to corner (0,0) on the path; land already claimed stays.
        Fence.Clear();
        StopWalk();
        Lost++;
        SinceLost = 0;
        X = 0;
        Y = 0;

        // The third loss ends the round as wrong, and Caught selects the guard explanation in
        // WhyKey.
        if (Lost >= MostLost)
        {
            Caught = true;
            Record(false);
        }
    }

    private void Close()
    {
        // Flood fill from the guard over open, non-fence cells marks what stays outside; the
        // guard's cell seeds it, so the guard's region is never claimed.
        var outside = new bool[Whole * Whole];
        var stack = new Stack<(int X, int Y)>();
        stack.Push((GuardX, GuardY));
        outside[GuardX + GuardY * Whole] = true;

        while (stack.Count > 0)
        {
            var (x, y) = stack.Pop();
            foreach (var (nx, ny) in new[] { (x - 1, y), (x + 1, y), (x, y - 1), (x, y + 1) })
            {
                if (Open(nx, ny) && !InFence(nx, ny) && !outside[nx + ny * Whole])
                {
                    outside[nx + ny * Whole] = true;
                    stack.Push((nx, ny));
                }
            }
        }

        // Every field cell neither reached nor won is claimed: the fence itself plus any pocket it
        // cut off; e.g. stepping from (1,0) to (1,1) and back claims just (1,1).
        for (var y = 1; y < Last; y++)
        {
            for (var x = 1; x < Last; x++)
            {
                if (!_won[x + y * Whole] && !outside[x + y * Whole])
                {
                    _won[x + y * Whole] = true;
                    Won++;
                }
            }
        }

        Fence.Clear();
        SinceWon = 0;

        // The answer is right the moment the claimed count equals Coins; below it the round goes
        // on.
        if (Won == Ask.Coins)
        {
            Record(true);
        }
        else if (Won > Ask.Coins)
        {
            // More land than the sum asks for: the answer can no longer be right.
            Record(false);
        }
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : 1.0;
    }

    private void Next()
    {
        // The finder decides when the run is over; passing needs at least _passCorrect right
        // answers overall.
        if (_finder!.IsDone)
        {
            Finish(_finder.Correct >= _passCorrect);
            return;
        }

        NewRound();
        Current = Step.Walking;
    }

    private void NewRound()
    {
        Ask = Make(_finder!.Level, _random!);
        // Claimed land, fence and losses reset each round, so Lost counts per round, not per run.
        for (var i = 0; i < _won.Length; i++) _won[i] = false;
        Fence.Clear();
        Won = 0;
        Lost = 0;
        Caught = false;
        SinceLost = 10;
        SinceWon = 10;
        X = 0;
        Y = 0;
        StopWalk();
        // The guard starts at 5..7 on each axis, inside fresh open field, heading in a random
        // diagonal.
        GuardX = 5 + _random!.Next(3);
        GuardY = 5 + _random.Next(3);
        _guardDx = _random.Next(2) == 0 ? -1 : 1;
        _guardDy = _random.Next(2) == 0 ? -1 : 1;
        // Adds a 0.6 s head start before the guard's first step.
        _guardWait = GuardSeconds(_finder!.Level) + 0.6;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    /// <summary>
    /// The sum for a level: simple interest on 100, 200 or 500 sweets at a
    /// whole rate, over one year or, on some levels, two or three.
    /// </summary>
    public static LandAsk Make(int level, Random random)
    {
        int Pick(params int[] from) => from[random.Next(from.Length)];

        // Out-of-range levels clamp to 1..8; level 8 uses the last arm.
        level = Math.Max(1, Math.Min(Levels, level));
        return level switch
        {
            1 => new() { Capital = 100, Rate = Pick(5, 8, 10), Told = true },
            2 => new() { Capital = 100, Rate = Pick(6, 9, 12, 15) },
            3 => new() { Capital = 100, Rate = Pick(14, 16, 18, 20, 24) },
            4 => new() { Capital = 200, Rate = Pick(4, 5, 6, 8, 10) },
            5 => new() { Capital = 100, Rate = Pick(4, 5, 6, 7), Years = Pick(2, 3) },
            6 => new() { Capital = 500, Rate = Pick(4, 6, 8, 12) },
            7 => new() { Capital = 200, Rate = Pick(3, 4, 5, 6), Years = Pick(2, 3) },
            _ => new() { Capital = 500, Rate = Pick(2, 3, 4), Years = Pick(2, 3) },
        };
    }
}

/// <summary>
/// One interest sum; e.g. 200 at 5% for 1 year gives Interest 10, Coin 2, and Coins 5, the number
/// of cells to claim.
/// </summary>
public sealed class LandAsk
{
    public int Capital;
    public int Rate;
    public int Years = 1;
    public bool Told;
    public int Coin => Capital / 100;
    /// <summary>
    /// Integer division; for every value Make picks, each division here comes out whole.
    /// </summary>
    public int Interest => Capital * Rate * Years / 100;
    public int Coins => Interest / Coin;
}
