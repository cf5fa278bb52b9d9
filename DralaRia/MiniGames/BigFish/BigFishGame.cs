using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.BigFish;

/// <summary>A fish crossing the tank.</summary>
public sealed class SwimmingFish
{
    public int Tenths { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public int Direction { get; set; }
    public double Speed { get; set; }
}

/// <summary>A net swims through a tank while fish cross it. Eating one smaller than yours
/// adds its size to yours; touching one as big or bigger ends the step wrong. Reaching the
/// goal size makes the step right. Eight levels, on the shared step.</summary>
public sealed class BigFishGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int LevelCount = 8;
    public const double RightPause = 1, WrongPause = 2.6;
    public const double FirstPace = 1.4, QuickestPace = 0.8, SlowestPace = 2;
    /// <summary>How close the net's mouth has to be to a fish to eat it.</summary>
    public const double ReachX = 0.075, ReachY = 0.095;
    const double TopClock = 60;

    /// <summary>
    /// Sizes are in tenths; Me is the start and Goal the size to reach. Where Decimals is false
    /// every size is a multiple of ten.
    /// </summary>
    static readonly (int Me, int Goal, bool Decimals)[] Plans =
    {
        (30, 150, false),
        (50, 250, false),
        (80, 400, false),
        (15, 60, true),     // 1,5 → 6
        (120, 600, false),
        (25, 100, true),    // 2,5 → 10
        (250, 1200, false),
        (45, 200, true),    // 4,5 → 20
    };

    /// <summary>Where the net is, and where it is heading — it swims after your finger.</summary>
    public double X { get; private set; } = 0.5;
    public double Y { get; private set; } = 0.5;
    double _targetX, _targetY;

    /// <summary>The fish in the tank.</summary>
    public List<SwimmingFish> Fish { get; } = new();

    public double Pace { get; private set; } = FirstPace;

    MiniGameSetup _setup = null!;
    System.Random _random = null!;
    LimitFinder _finder = null!;
    int _passCorrect, _maxLevel;
    double _timer, _spawn;

    public BigFishGame(string kind)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>Your fish so far, in tenths.</summary>
    public int Me { get; private set; }
    /// <summary>The fish to reach.</summary>
    public int Goal { get; private set; }
    /// <summary>A fish just eaten that would have eaten you (tenths), shown until the next round.</summary>
    public int Mistake { get; private set; }
    /// <summary>Whether sizes show with a tenth after the comma (4,5) or as whole numbers.</summary>
    public bool Decimals { get; private set; }
    /// <summary>Fish eaten this round.</summary>
    public int Eaten { get; private set; }

    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    public string PromptKey => "bigfish.ask";
    public string[] PromptArgs => new[] { Show(Me), Show(Goal) };

    /// <summary>"Why" for the eaten fish — shown only on a wrong turn.</summary>
    public string? WhyKey => Current == Step.Wrong && Mistake > 0 ? "q.why.bigfish.bigger" : null;
    public string[] WhyArgs => new[] { Show(Mistake), Show(Me) };

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>A fish's size as the child reads it: "1,5", or "15" where every size is whole.</summary>
    public string Show(int tenths) => Decimals
        ? (tenths / 10).ToString(CultureInfo.InvariantCulture) + "," + (tenths % 10).ToString(CultureInfo.InvariantCulture)
        : (tenths / 10).ToString(CultureInfo.InvariantCulture);

    /// <summary>How many fish may be in the tank at a time.</summary>
    public static int MostFish(int level) => Math.Min(LevelCount, 4 + Math.Max(1, level) / 2);

    /// <summary>How fast the fish swim at a level; the pace divides it.</summary>
    public static double SwimSpeed(int level, double pace) =>
        (0.11 + 0.012 * (Math.Max(1, level) - 1)) / pace;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new System.Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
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
            _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready; Passed = false;
        Current = Step.Waiting; Pace = FirstPace;
        NewRound();
    }

    public void StartGame() { if (State != MiniGameState.Ready) return; State = MiniGameState.Playing; Begin(); }
    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    /// <summary>Point the net at a place; it swims there.</summary>
    public void SwimTo(double x, double y)
    {
        if (State != MiniGameState.Playing || Current != Step.Swimming) return;
        _targetX = Math.Max(0.05, Math.Min(0.95, x));
        _targetY = Math.Max(0.06, Math.Min(0.94, y));
    }

    public void Nudge(double dx, double dy) => SwimTo(_targetX + dx, _targetY + dy);

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Swimming:
                var ease = Math.Min(1, seconds * 5);
                X += (_targetX - X) * ease;
                Y += (_targetY - Y) * ease;
                var speed = SwimSpeed(_finder.Level, Pace);
                for (var i = Fish.Count - 1; i >= 0; i--)
                {
                    var f = Fish[i];
                    f.X += f.Direction * f.Speed * speed * seconds;
                    if (f.X > 1.25 || f.X < -0.25) { Fish.RemoveAt(i); continue; }
                    if (Math.Abs(f.X - X) > ReachX || Math.Abs(f.Y - Y) > ReachY) continue;
                    // A fish of equal size counts as bigger, so touching it ends the step wrong.
                    if (f.Tenths >= Me)
                    {
                        // That one would have eaten you — the net moved onto it; the round stops.
                        Mistake = f.Tenths; Record(false); return;
                    }
                    Me += f.Tenths; Eaten++;
                    Fish.RemoveAt(i);
                    if (Me >= Goal) { Record(true); return; }
                }
                _spawn -= seconds;
                if (_spawn <= 0)
                {
                    if (Fish.Count < MostFish(_finder.Level)) Spawn();
                    // Fish come every 0.8 × pace seconds; a full tank still resets the wait, so
                    // the next try comes after the same gap.
                    _spawn = QuickestPace * Pace;
                }
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0) Record(false);
                break;
            case Step.Right: case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) break;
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

    void Spawn()
    {
        // Sizes are drawn in whole steps of part: tenths when decimals show, whole tens otherwise.
        var part = Decimals ? 1 : 10;
        var mine = Me / part;
        int tenths;
        // Two times in five, once a smaller fish is already in the tank, a bigger one appears,
        // from one to at least three steps over your size.
        if (_random.Next(5) < 2 && Fish.Exists(f => f.Tenths < Me)) tenths = (mine + 1 + _random.Next(Math.Max(3, mine))) * part;
        else
        {
            // A smaller one — never more than what is left to the goal, so it stays a sum the child
            // can do on their own.
            if (mine <= 1) return;
            // The size is capped by both one step under yours and what is left to the goal. Me 30,
            // goal 150, whole numbers: mine is 3, so 1 or 2 tens.
            tenths = (1 + _random.Next(Math.Min(mine - 1, Math.Max(1, (Goal - Me) / part)))) * part;
        }
        double y; var tries = 0;
        // Up to twenty tries look for a row away from the net and from fish still near either
        // edge; after that the last try is used.
        do { y = 0.08 + _random.NextDouble() * 0.84; } while (tries++ < 20 &&
            (Math.Abs(y - Y) < 0.14250000000000002 || Fish.Exists(f => Math.Abs(f.Y - y) < 0.100 && (f.X < 0.100 || f.X > 0.900))));

        var direction = _random.Next(2) == 0 ? 1 : -1;
        Fish.Add(new SwimmingFish
        {
            Tenths = tenths, Direction = direction, X = direction > 0 ? -0.15 : 1.15, Y = y,
            Speed = QuickestPace + _random.NextDouble() * 0.6,
        });
    }

    void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
    }

    void NewRound()
    {
        (int Me, int Goal, bool Decimals) plan = Plans[Math.Max(1, Math.Min(LevelCount, _finder.Level)) - 1];
        Me = plan.Me; Goal = plan.Goal; Decimals = plan.Decimals;
        Mistake = 0; Eaten = 0; Fish.Clear();
        X = _targetX = Y = _targetY = 0.5;
    }

    void Begin()
    {
        Current = Step.Swimming;
        _spawn = 1.2;
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }

    void Finish(bool passed) { Passed = passed; State = MiniGameState.Finished; Current = Step.Done; }

    public enum Step { Waiting, Swimming, Right, Wrong, Done }
}

/// <summary>
/// Registers the game as a kind.
/// </summary>
public static class BigFishGames
{
    public const string Kind = "bigfish.sums";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        factory?.Register(Kind, () => new BigFishGame(Kind));
        return factory;
    }
}
