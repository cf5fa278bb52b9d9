/*
 * Runs a quiz as a side-scrolling flap game. NewRound asks the CatchMaker for a round, pairs its
 * right and wrong answers into walls placed past the right edge, and resets the bird. Tick applies
 * gravity once the first Flap sets the bird moving, slides each unjudged wall left, and judges a
 * wall by which half of the field the bird is in when the wall reaches it. A wrong wall, or
 * passing every wall, records a step in the LimitFinder, changes Pace and starts a pause. When the
 * pause runs out, the game either finishes or builds the next round. Initialize must come first,
 * because ResetGame reads the stored setup.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Flap;

/// <summary>One wall: a pair of answers, which to take.</summary>
public sealed class FlapWall
{
    public string Top { get; set; } = "";
    public string Bottom { get; set; } = "";
    public bool TopGood { get; set; }
    public double X { get; set; }
    /// <summary>
    /// 0 while the wall is still coming, 1 once taken through the top and 2 through the bottom;
    /// Tick skips any wall that is not 0.
    /// </summary>
    public int Through { get; set; }
}

/// <summary>Flap, flap — walls fly in from the right; each wall is a pair of
/// answers, and the bird takes the gap of the one that fits the question.</summary>
public sealed class FlapGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int MostWalls = 4;
    public const double BirdX = 0.2;
    public const double Gravity = 1.15;
    /// <summary>
    /// Flap sets the speed to minus this, which is upward since Y grows downward; with Gravity
    /// adding 1.15 a second, a flap rises for about 0.4 seconds (0.46 / 1.15).
    /// </summary>
    public const double FlapSpeed = 0.46;
    /// <summary>
    /// Gap between the walls' starting X; at level 1 and FirstPace the walls move 0.15 / 1.4 ≈
    /// 0.107 units a second, so one wall follows another about 6.5 seconds later.
    /// </summary>
    public const double Spacing = 0.7;
    public const double RightPause = 1d;
    public const double WrongPause = 2.8;

    /// <summary>The starting pace; a higher pace is slower.</summary>
    public const double FirstPace = 1.4;

    public const double QuickestPace = 0.8;
    public const double SlowestPace = 2d;
    private readonly CatchMaker _maker;

    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    /// <summary>
    /// Counts down the Right or Wrong pause; EndAnswerPause zeroes it to skip the rest of a
    /// wrong-answer pause.
    /// </summary>
    private double _timer;
    private double _speed;

    public FlapGame(string kind, CatchMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;
    public CatchRound? Round { get; private set; }
    public List<FlapWall> Walls { get; } = new();

    /// <summary>The bird's height, measured down from the top of the field.</summary>
    public double Y { get; private set; } = 0.5;

    /// <summary>Divides the wall speed: it grows after a mistake and shrinks after a right answer.</summary>
    public double Pace { get; private set; } = FirstPace;

    public double Speed => _speed;
    public bool Moving { get; private set; }

    /// <summary>How many walls of this round the bird has passed.</summary>
    public int Through { get; private set; }

    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    public string? WhyKey => Current == Step.Wrong ? Round?.WhyKey : null;
    public string[] WhyArgs => Round?.WhyArgs ?? Array.Empty<string>();
    /// <summary>
    /// Shown one-based, but capped at the total so it does not read one past the end after the last
    /// step.
    /// </summary>
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>World units a second; a higher pace is slower.</summary>
    public static double WallSpeed(int level, double pace) => (0.15 + 0.012 * (Math.Max(1, level) - 1)) / pace;
    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null)
            throw new InvalidOperationException("Initialize the game first.");

        var steps = _setup.GetInt("steps", 6, 1, 100);
        // Kept no higher than the step count, so the pass mark can be reached in the steps
        // available.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 3, 0, 100), _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        Pace = FirstPace;
        // The first round is built while still Ready, so the walls exist before StartGame.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
            return;

        State = MiniGameState.Playing;
        Current = Step.Flying;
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

    /// <summary>Flaps upward; the first flap sets the round moving.</summary>
    public bool Flap()
    {
        if (State != MiniGameState.Playing || Current != Step.Flying)
            return false;

        Moving = true;
        // Flap only sets the velocity; Tick moves Y. Flaps during a pause or before the start are
        // refused.
        _speed = -FlapSpeed;
        return true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing)
            return;

        if (Current == Step.Flying)
        {
            if (!Moving)
                return;  // wait for the first flap

            // Speed is updated before position, so this tick's gravity already affects this tick's
            // move.
            _speed += Gravity * seconds;
            Y += _speed * seconds;
            // The bird is held 0.04 inside either edge, and any speed pushing into that edge is
            // dropped so it rests there instead of drifting out.
            if (Y < 0.04)
            {
                Y = 0.04;
                _speed = Math.Max(0, _speed);
            }
            else if (Y > 1 - 0.04)
            {
                Y = 1 - 0.04;
                _speed = Math.Min(0, _speed);
            }

            var moves = WallSpeed(_finder.Level, Pace) * seconds;
            foreach (var wall in Walls)
            {
                if (wall.Through != 0)
                    continue;

                wall.X -= moves;
                // Walls still right of the bird keep coming; a wall that reaches or passes BirdX
                // this tick is parked there and judged.
                if (wall.X > BirdX)
                    continue;

                // The bird is at the wall now: above centre takes the top answer.
                wall.X = BirdX;
                // Y grows downward, so a smaller Y is the top half; exactly 0.5 counts as the
                // bottom.
                var top = Y < 0.5;
                wall.Through = top ? 1 : 2;
                if (top != wall.TopGood)
                {
                    Record(false);
                    // Leaving here stops the other walls for this tick; Record has already
                    // switched Current to the pause.
                    return;
                }

                Through++;
                // The round is right only after every wall has been taken correctly.
                if (Through >= Walls.Count)
                {
                    Record(true);
                    return;
                }
            }

            return;
        }

        // Waiting and Done ignore time.
        if (Current is not (Step.Right or Step.Wrong))
            return;

        _timer -= seconds;
        if (_timer > 0)
            return;

        if (_finder.IsDone)
            Finish(_finder.Correct >= _passCorrect);
        else
        {
            NewRound();
            Current = Step.Flying;
        }
    }

    public MiniGameScore GetScore()
    {
        var total = _finder.Step;
        // Gives the share of steps answered right and the number of mistakes; the last value is -1
        // until something has been answered.
        return new MiniGameScore(total == 0 ? 0 : (double)_finder.Correct / total, total - _finder.Correct, 0, 0, null,
            total > 0 ? _finder.LimitShare : -1.0);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // After a right answer 1.4 becomes 1.232 (never below 0.8); after a wrong one 1.4 becomes
        // 1.68 (never above 2).
        Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
    }

    private void NewRound()
    {
        // Right and wrong answers, so every wall pairs one of each.
        List<CatchFish>? good = null, bad = null;
        // Up to 30 tries to get at least two right and two wrong answers; if none succeeds, the
        // last round made is kept.
        for (var attempt = 0; attempt < 30; attempt++)
        {
            Round = _maker.Make(_finder.Level, _random!);
            good = Round.Fish.FindAll(f => f.Good);
            bad = Round.Fish.FindAll(f => !f.Good);
            if (good.Count >= 2 && bad.Count >= 2)
                break;
        }

        // One wall for each right–wrong pair, at most MostWalls; for example, 3 right and 5 wrong
        // answers give 3 walls.
        var count = Math.Max(1, Math.Min(MostWalls, Math.Min(good!.Count, bad!.Count)));
        Walls.Clear();
        var first = _random!.Next(2) == 0;
        for (var i = 0; i < count; i++)
        {
            var goodTop = _random.Next(2) == 0;

            // No three walls in a row put the right answer on the same side.
            if (i >= 2 && Walls[i - 1].TopGood == Walls[i - 2].TopGood)
                goodTop = !Walls[i - 1].TopGood;
            else if (i == 0)
                goodTop = first;

            Walls.Add(new FlapWall
            {
                Top = goodTop ? good[i].Label : bad[i].Label,
                Bottom = goodTop ? bad![i].Label : good![i].Label,
                TopGood = goodTop,
                X = 1.05 + i * Spacing,
            });
        }

        // The bird restarts centred and still, and waits for a flap before anything moves.
        Y = 0.5;
        _speed = 0;
        Moving = false;
        Through = 0;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    public enum Step
    {
        Waiting,
        Flying,
        Right,
        Wrong,
        Done,
    }
}
