using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Bricks;

/// <summary>A ball bounces through a wall of answer bricks and knocks them loose. The bricks
/// fall, and the tray has to catch enough right ones without catching a wrong one. Once the
/// wall is broken, a fresh one is built from the round's queue.</summary>
public sealed class BricksGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>
    /// Catches is how many right drops end a step as right; one wrong catch ends it at once,
    /// whatever has been caught.
    /// </summary>
    public const int Columns = 6, BrickRows = 2, Catches = 4;
    public const double TrayY = 0.90, TrayHalf = 0.11, BrickHalfX = 0.075, BrickHalfY = 0.040;
    public const double BallSpeed = 0.55, RightPause = 1, WrongPause = 2.8;
    public const double FirstPace = 1.4, QuickestPace = 0.8, SlowestPace = 2;
    const double TopClock = 60;

    readonly CatchMaker _maker;
    MiniGameSetup _setup = null!;
    System.Random _random = null!;
    LimitFinder _finder = null!;
    int _passCorrect, _maxLevel;
    double _timer;
    double _vx, _vy;

    public BricksGame(string kind, CatchMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>The round the bricks are drawn from.</summary>
    public CatchRound? Round { get; private set; }

    /// <summary>The twelve bricks, row by row: true where they are still standing.</summary>
    public bool[] Bricks { get; } = new bool[BrickRows * Columns];

    /// <summary>The label each brick holds.</summary>
    public string?[] BrickLabels { get; } = new string?[BrickRows * Columns];
    readonly bool[] _brickGood = new bool[BrickRows * Columns];

    /// <summary>The queue behind the wall: every new wall writes its bricks from this list in turn.</summary>
    readonly List<CatchFish> _queue = new();
    int _next;

    /// <summary>The drops falling, oldest first.</summary>
    public List<BrickDrop> Drops { get; } = new();

    /// <summary>Where your tray is, 0–1.</summary>
    public double TrayX { get; private set; } = 0.5;
    /// <summary>Where it is slipping towards.</summary>
    double _target = 0.5;
    public bool Moving { get; private set; }

    /// <summary>The ball's own position: it bounces off the bricks and knocks them loose.</summary>
    public double BallX { get; private set; } = 0.5;
    public double BallY { get; private set; } = 0.6;

    /// <summary>Drops caught so far this step.</summary>
    public int Caught { get; private set; }
    public string? Mistake { get; private set; }
    public double Pace { get; private set; } = FirstPace;

    // After a wrong catch the wall pauses while the mistake is shown.
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    public string? WhyKey => Current == Step.Wrong && Mistake is not null ? Round?.WhyKey : null;
    public string[] WhyArgs => Round?.WhyArgs ?? Array.Empty<string>();
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>Where a column of bricks sits across the wall.</summary>
    public static double BrickX(int column) => (column + 0.5) / Columns;

    /// <summary>How far down a row of bricks sits.</summary>
    public static double BrickY(int row) => 0.08 + row * 0.1;

    /// <summary>How many drops may fall at once.</summary>
    public static int MostDrops(int level) => level > 2 ? 3 : 2;

    /// <summary>How fast the drops fall, per second; the pace divides it.</summary>
    public static double DropSpeed(int level, double pace) =>
        (0.16 + 0.012 * (Math.Max(1, level) - 1)) / pace;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new System.Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null) throw new InvalidOperationException("Initialize the game first.");
        var steps = _setup.GetInt("steps", 6, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps, _setup.GetInt("searchSteps", 3, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready; Passed = false;
        Current = Step.Waiting; Pace = FirstPace;
        NewRound();
    }

    public void StartGame() { if (State != MiniGameState.Ready) return; State = MiniGameState.Playing; Begin(); }
    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    /// <summary>Slide the tray to a point on the wall.</summary>
    public void MoveTo(double x)
    {
        if (State != MiniGameState.Playing || Current != Step.Playing) return;
        Moving = true;
        _target = Math.Max(TrayHalf, Math.Min(1 - TrayHalf, x));
    }

    public void Nudge(double dx) => MoveTo(_target + dx);

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Playing:
                if (!Moving) break;   // the wall waits for your first move
                // Capping the step at 0.05 s keeps a long frame from carrying a drop past the tray
                // line, or the ball through a brick, in one jump.
                seconds = Math.Min(seconds, 0.05);
                // The tray eases a share of the gap each tick: at 0.05 s that is 0.6 of the way,
                // so it never overshoots the target.
                TrayX += (_target - TrayX) * Math.Min(1, seconds * 12);
                MoveBall(seconds);
                var drop = DropSpeed(_finder.Level, Pace) * seconds;
                // Walking backwards lets RemoveAt drop items without skipping the next one.
                for (var i = Drops.Count - 1; i >= 0; i--)
                {
                    var d = Drops[i];
                    var before = d.Y;
                    d.Y += drop;
                    // A catch needs the drop to cross the tray line during this tick, so a drop
                    // already below it can never be caught later by sliding under it.
                    if (before < TrayY && d.Y >= TrayY && Math.Abs(d.X - TrayX) <= TrayHalf)
                    {
                        Drops.RemoveAt(i);
                        // Returning here stops the loop, so no further drop is counted once the
                        // step has been recorded.
                        if (!d.Good) { Mistake = d.Label; Record(false); return; }
                        Caught++;
                        if (Caught >= Catches) { Record(true); return; }
                    }
                    else if (d.Y > 1.08) Drops.RemoveAt(i);   // past your reach — a miss
                }
                // A TimeLimit of zero means the step is unclocked, and TimeLeft is left as it
                // stands.
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0) Record(false);
                break;
            case Step.Right: case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) break;
                // The pause after an answer runs out before the next round is drawn, so the
                // mistake stays on screen for WrongPause seconds.
                if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                else { NewRound(); Begin(); }
                break;
        }
    }

    public MiniGameScore GetScore()
    {
        var r = _finder.Step;
        return new MiniGameScore(r == 0 ? 0 : (double)_finder.Correct / r, r - _finder.Correct, 0, 0,
            null, r > 0 ? _finder.LimitShare : -1);
    }

    void MoveBall(double seconds)
    {
        // Dividing by the square root of the pace slows the ball less than the drops: at pace 2
        // drops fall at half speed, the ball at about 0.71.
        var d = BallSpeed / Math.Sqrt(Pace);
        BallX += _vx * d * seconds;
        BallY += _vy * d * seconds;
        if (BallX < 0.02) { BallX = 0.02; _vx = Math.Abs(_vx); }
        if (BallX > 0.98) { BallX = 0.98; _vx = -Math.Abs(_vx); }
        if (BallY < 0.02) { BallY = 0.02; _vy = Math.Abs(_vy); }
        if (BallY > 0.8) { BallY = 0.8; _vy = -Math.Abs(_vy); }

        // The ball is skipped below the lowest row plus a margin; with two rows that is 0.08 + 0.1
        // + 0.04 + 0.02 = 0.24.
        if (BallY > BrickY(BrickRows - 1) + BrickHalfY + 0.02) return;   // below the wall
        for (var i = 0; i < Bricks.Length; i++)
        {
            if (!Bricks[i]) continue;
            var bx = BrickX(i % Columns);
            var by = BrickY(i / Columns);
            // The hit box is slightly wider than the brick, so a ball grazing an edge still knocks
            // it loose.
            if (Math.Abs(BallX - bx) > BrickHalfX + 0.010 || Math.Abs(BallY - by) > BrickHalfY + 0.015) continue;
            Bricks[i] = false;
            _vy = BallY > by ? Math.Abs(_vy) : -Math.Abs(_vy);   // bounce back off the brick
            Drop(bx, by, i);
            // Only one brick is broken per tick; the return keeps the loop from breaking a second
            // one in the same frame.
            if (Array.TrueForAll(Bricks, b => !b)) Wall();
            return;
        }
    }

    void Drop(double x, double y, int brick)
    {
        // A brick broken while the drop cap is full, or one with no label, falls as nothing; the
        // brick is still gone.
        if (Drops.Count >= MostDrops(_finder.Level) || BrickLabels[brick] is null) return;
        Drops.Add(new BrickDrop { Label = BrickLabels[brick]!, Good = _brickGood[brick],
            X = Math.Max(0.09, Math.Min(0.91, x)), Y = y });
    }

    /// <summary>A full wall of fresh bricks, labelled from the queue.</summary>
    void Wall()
    {
        for (var i = 0; i < Bricks.Length; i++)
        {
            Bricks[i] = true;
            // With an empty queue the bricks stand again but keep their old labels and good flags.
            if (_queue.Count == 0) continue;
            // The modulo lets the queue wrap, so a wall of twelve can be filled from fewer fish by
            // repeating them.
            var f = _queue[_next % _queue.Count];
            _next++;
            BrickLabels[i] = f.Label;
            _brickGood[i] = f.Good;
        }
    }

    void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // A right answer speeds the pace by 12% down to 0.8; a wrong one slows it by 20% up to 2.
        // From 1.4: right gives 1.232, wrong gives 1.68.
        Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
    }

    /// <summary>Draws until the round holds rights to catch and wrongs to avoid, then builds
    /// the wall from them in turn.</summary>
    void NewRound()
    {
        List<CatchFish> good = null!, bad = null!;
        // Thirty draws are tried for a round with at least one right and one wrong; if none comes,
        // the last draw is used as it is.
        for (var attempt = 0; attempt < 30; attempt++)
        {
            Round = _maker.Make(_finder.Level, _random);
            good = Round.Fish.FindAll(f => f.Good);
            bad = Round.Fish.FindAll(f => !f.Good);
            if (good.Count >= 1 && bad.Count >= 1) break;
        }

        _queue.Clear();
        // Rights and wrongs alternate in the queue, the shorter list repeating, so a wall is never
        // all one kind while both exist.
        for (var n = 0; n < Math.Max(good.Count, bad.Count); n++)
        {
            if (good.Count > 0) _queue.Add(good[n % good.Count]);
            if (bad.Count > 0) _queue.Add(bad[n % bad.Count]);
        }
        // Starting at 0 or 1 decides whether the first brick takes a right or a wrong one.
        _next = _random.Next(2);
        Wall();

        Drops.Clear();
        Caught = 0;
        Mistake = null;
        Moving = false;
        TrayX = _target = 0.5;
        BallX = 0.5; BallY = 0.6;
        _vx = (_random.Next(2) == 0 ? 1 : -1) * BallSpeed;
        // The ball always starts upward, towards the wall, with only its sideways direction drawn.
        _vy = -0.835;
    }

    void Begin()
    {
        Current = Step.Playing;
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }

    void Finish(bool passed) { Passed = passed; State = MiniGameState.Finished; Current = Step.Done; }

    public enum Step { Waiting, Playing, Right, Wrong, Done }
}

/// <summary>
/// Registers the built games as kinds: <c>"bricks."</c> plus the maker's name.
/// </summary>
public static class BricksGames
{
    /// <summary>Every kind the games come in.</summary>
    public static IReadOnlyDictionary<string, Func<CatchMaker>> All { get; } =
        new Dictionary<string, Func<CatchMaker>>(StringComparer.Ordinal)
        {
            ["sums"] = () => new SumsCatchMaker(),
        };

    public const string Prefix = "bricks.";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory gives null back rather than throwing.
        if (factory is null) return null!;
        foreach (var item in All)
        {
            // Each kind and maker is copied into locals so every registered closure keeps its own
            // pair.
            var kind = Prefix + item.Key; var make = item.Value;
            factory.Register(kind, () => new BricksGame(kind, make()));
        }
        return factory;
    }
}
