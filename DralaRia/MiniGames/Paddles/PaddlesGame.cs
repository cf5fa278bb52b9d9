using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Paddles;

/// <summary>
/// Catch, played back. <para/>
///
/// The same questions as Catch, with three goals along the top labelled
/// with one right answer and two wrong ones. The player moves a paddle
/// along the bottom; a ball hit by the paddle flies to the goal above the
/// part of the paddle it touched. Too many balls let past end the round as
/// wrong.
/// </summary>
public sealed class PaddlesGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int Goals = 3;
    /// <summary>How many balls can be let past before the round is over.</summary>
    public const int MostMisses = 3;
    /// <summary>Where the paddle is, along the bottom.</summary>
    public const double PaddleY = 0.9;
    /// <summary>Where a ball is served from, along the top.</summary>
    public const double ServeY = 0.24;
    /// <summary>Where a goal is, along the top.</summary>
    public const double GoalY = 0.07;
    public const double BallRadius = 0.022;

    /// <summary>How long a right answer stays up before the next round.</summary>
    public const double RightPause = 1.0;
    /// <summary>How long a ball let past waits back at the top before it
    /// falls again.</summary>
    public const double ServePause = 0.7;

    /// <summary>The pace a game starts at, as a multiple of a level's own
    /// fall time.</summary>
    public const double FirstPace = 1.3;
    /// <summary>The fastest and slowest pace a ball can be given.</summary>
    public const double QuickestPace = 0.8;
    public const double SlowestPace = 2.0;

    private readonly CatchMaker _maker;
    private MiniGameSetup _setup;
    private Random _random;
    private LimitFinder _finder;

    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    /// <summary>How long the ball still waits up top before it is served
    /// again.</summary>
    private double _wait;
    private double _vx, _vy;

    /// <summary>Where Follow was first asked for in this round — NaN until
    /// then.</summary>
    private double _seen = double.NaN;

    public PaddlesGame(string kind, CatchMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public enum Step { Waiting, Playing, Right, Wrong, Done }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>The round on screen.</summary>
    public CatchRound Round { get; private set; }

    /// <summary>The paddle's middle, along the bottom.</summary>
    public double PaddleX { get; private set; } = 0.5;
    /// <summary>Where the ball was last served from.</summary>
    public double ServerX { get; private set; } = 0.5;
    /// <summary>Where the ball is, right now.</summary>
    public double BallX { get; private set; } = 0.5;
    public double BallY { get; private set; } = ServeY;
    /// <summary>The goal the ball is aimed at, once it has been hit —
    /// -1 before that.</summary>
    public int Target { get; private set; } = -1;
    public int GoodGoal { get; private set; }

    /// <summary>The wrong goal the ball landed in this round; -1 otherwise.</summary>
    public int Mistake { get; private set; } = -1;

    /// <summary>The current pace, as a multiple of a level's fall time.</summary>
    public double Pace { get; private set; } = FirstPace;

    /// <summary>True once the paddle has been moved in this round; the
    /// ball does not fall before that.</summary>
    public bool Moving { get; private set; }

    /// <summary>Half the paddle's width at a level.</summary>
    public static double PaddleHalf(int level, int levels) =>
        0.2 - 0.06 * Share(level, levels);

    /// <summary>Seconds for a ball to fall from where it is served to the
    /// paddle, at the given pace.</summary>
    public static double FallSeconds(int level, int levels, double pace) =>
        (2.4 - 1.1 * Share(level, levels)) * pace;

    /// <summary>
    /// The level as a share of the way from level 1 to the top one, held to 0–1; with one level it
    /// is 0. For 5 levels, level 3 gives 0.5.
    /// </summary>
    private static double Share(int level, int levels) =>
        levels <= 1 ? 0 : Math.Max(0, Math.Min(1, (level - 1.0) / (levels - 1)));

    /// <summary>
    /// At share 0.5 the half width is 0.2 - 0.03 = 0.17.
    /// </summary>
    public double Half => PaddleHalf(_finder.Level, _maxLevel);

    /// <summary>Which third of the paddle a ball at x falls on — 0..2, or
    /// -1 outside it.</summary>
    public int PartAt(double x)
    {
        double half = Half;
        double left = PaddleX - half;
        // A ball touching the edge by up to its radius still counts as on the paddle.
        if (x < left - BallRadius || x > PaddleX + half + BallRadius) return -1;
        // Each third spans 2*half/3; the Min and Max put the edge overlap into the outer thirds.
        return Math.Max(0, Math.Min(Goals - 1,
            (int)Math.Floor((x - left) / (2 * half / Goals))));
    }

    /// <summary>Where goal g is, along the top.</summary>
    public static double GoalX(int goal) => (goal + 0.5) / Goals;

    /// <summary>True while a wrong round's answer is shown; see
    /// IAnswerPause.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    /// <summary>The explanation for a wrong round: the round's own when the
    /// ball landed in a wrong goal, q.why.paddles.missed when too many
    /// balls were let past.</summary>
    public string WhyKey =>
        Current != Step.Wrong ? null :
        Missed ? "q.why.paddles.missed" : Round?.WhyKey;

    /// <summary>What WhyKey takes as its arguments.</summary>
    public string[] WhyArgs =>
        Missed ? new[] { Labels[GoodGoal] } : Round?.WhyArgs ?? Array.Empty<string>();

    public double TimeLimit => 0;
    public double TimeLeft => 0;

    /// <summary>
    /// While a round's result is up, the step just answered is already counted, so 1 is not added.
    /// </summary>
    public int StepNumber => Math.Min(
        _finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1),
        _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>Shown under each goal — this round's answers.</summary>
    public string[] Labels { get; } = new string[Goals];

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
        int steps = _setup.GetInt("steps", 10, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(
            _setup,
            min: 1,
            max: _maxLevel,
            start: Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        Pace = FirstPace;
        PaddleX = 0.5;
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Current = Step.Playing;
    }

    public void PauseGame()
    {
        if (State == MiniGameState.Playing) State = MiniGameState.Paused;
    }
    public void ResumeGame()
    {
        if (State == MiniGameState.Paused) State = MiniGameState.Playing;
    }
    public void Abandon()
    {
        if (State != MiniGameState.Finished) Finish(false);
    }

    public MiniGameScore GetScore()
    {
        int exams = _finder.Step;
        return new MiniGameScore(
            exams == 0 ? 0.0 : (double)_finder.Correct / exams,
            exams - _finder.Correct,
            hintsUsed: 0,
            repetitions: 0,
            errorTypes: null,
            limitShare: exams > 0 ? _finder.LimitShare : -1.0);
    }

    /// <summary>Put the paddle at x. No effect outside a round being
    /// played.</summary>
    public void MoveTo(double x)
    {
        if (State != MiniGameState.Playing || Current != Step.Playing) return;
        PaddleX = Clamp(x);
        Moving = true;
    }

    /// <summary>Follow a pointer at x. The first call of a round only
    /// notes where it is; until the paddle has moved, small changes are
    /// ignored.</summary>
    public void Follow(double x)
    {
        if (State != MiniGameState.Playing || Current != Step.Playing)
            return;

        if (double.IsNaN(_seen))
        {
            _seen = x;
            return;
        }
        // Until the paddle has moved, a change of under 0.015 from where the pointer was first
        // seen is taken as jitter.
        if (!Moving && Math.Abs(x - _seen) < 0.015) return;

        Moving = true;
        MoveTo(x);
    }

    /// <summary>Keeps the paddle's middle within the playing field.</summary>
    private double Clamp(double x)
    {
        double extent = 2 * Half / Goals;
        // The middle may go past 0.1 and 0.9 by one third of the paddle, so each outer third can
        // still reach the field's edge.
        return Math.Max(0.1 - extent, Math.Min(0.9 + extent, x));
    }

    /// <summary>Move the paddle by dx.</summary>
    public void Nudge(double dx)
    {
        if (State != MiniGameState.Playing || Current != Step.Playing || dx == 0)
            return;

        PaddleX = Clamp(PaddleX + dx);
        Moving = true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        switch (Current)
        {
            case Step.Playing:
                // The ball hangs until the player first moves the paddle in this round.
                if (!Moving) return;
                if (_wait > 0)
                {
                    _wait -= seconds;
                    if (_wait <= 0) Serve();
                    return;
                }
                Fly(seconds);
                break;

            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0) Next();
                break;

            case Step.Wrong:
                // The timer is not counted down here, so a wrong round's answer stays up until
                // EndAnswerPause sets it to zero.
                if (_timer <= 0) Next();
                break;
        }
    }

    /// <summary>The ball moves in steps of at most 0.01 seconds. It is hit
    /// at the paddle, lands in a goal, or is let past below the bottom.</summary>
    private void Fly(double seconds)
    {
        // Steps of at most 0.01 seconds keep a fast ball from skipping across the narrow band over
        // the paddle in one frame.
        while (seconds > 0 && Current == Step.Playing && _wait <= 0)
        {
            double step = Math.Min(seconds, 0.01);
            seconds -= step;
            BallX += _vx * step;
            BallY += _vy * step;
            // Once hit, the ball only flies to its goal; the paddle and the bottom are no longer
            // checked.
            if (Target >= 0)
            {
                if (BallY <= GoalY)
                {
                    BallY = GoalY;
                    BallX = GoalX(Target);
                    if (Target != GoodGoal) Mistake = Target;
                    Record(Target == GoodGoal);
                    break;
                }
                continue;
            }
            // Over the paddle: hit, and the ball flies to the goal above
            // the part of the paddle it touched.
            if (_vy > 0 && BallY >= 0.878 && BallY <= 0.93)
            {
                int part = PartAt(BallX);
                if (part >= 0)
                {
                    Target = part;
                    // The flight to the goal takes the fall time scaled by ServePause, so it is
                    // quicker than the fall.
                    double fall = FallSeconds(_finder.Level, _maxLevel, Pace) * ServePause;
                    _vx = (GoalX(part) - BallX) / fall;
                    _vy = (GoalY - BallY) / fall;
                    continue;
                }
            }
            // Let past — back up to be served again; MostMisses of them end
            // the round as wrong.
            if (BallY >= 1.06)
            {
                Misses++;
                if (Misses >= MostMisses)
                {
                    Missed = true;
                    Record(false);
                    break;
                }
                BallX = ServerX;
                BallY = ServeY;
                _vx = _vy = 0;
                // The ball waits ServePause seconds before Serve gives it a new place and aim.
                _wait = ServePause;
            }
        }
    }

    /// <summary>A fresh ball from a random place along the top, aimed at a
    /// random place along the bottom.</summary>
    private void Serve()
    {
        ServerX = 0.2 + 0.6 * _random.NextDouble();

        BallX = ServerX;
        BallY = ServeY;
        Target = -1;
        // The aim is kept between 0.12 and 0.88 along the bottom.
        double aimX = 0.12 + 0.76 * _random.NextDouble();
        double fall = FallSeconds(_finder.Level, _maxLevel, Pace);
        _vx = (aimX - BallX) / fall;
        // The ball is timed to reach the top of the paddle band, 0.878, in exactly one fall time.
        _vy = (0.878 - BallY) / fall;
        _wait = 0;
    }

    /// <summary>One round's answer recorded; a right one makes the pace
    /// quicker, a wrong one slower.</summary>
    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // Both outcomes set RightPause; for a wrong one the timer is not counted down in Tick.
        _timer = RightPause;

        // The pace is a multiple of fall time, so a right answer (×0.9, not below 0.8) quickens
        // the ball and a wrong one (×1.2, not above 2.0) slows it.
        Pace = right ? Math.Max(QuickestPace, Pace * 0.9) : Math.Min(SlowestPace, Pace * 1.2);
    }

    /// <summary>A new round at the current level, or the end of the game.</summary>
    private void Next()
    {
        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
        else
        {
            NewRound();
            Current = Step.Playing;
        }
    }

    private void NewRound()
    {
        CatchFish good = null;
        List<CatchFish> wrong = new List<CatchFish>();
        // Up to 40 rounds are drawn to find one with a single right answer and two wrong ones
        // whose labels differ from it.
        for (int attempt = 0; attempt < 40; attempt++)
        {
            Round = _maker.Make(_finder.Level, _random);
            good = Round.Fish.Find(f => f.Good);
            wrong = Round.Fish.FindAll(f =>
                !f.Good && (good == null || f.Label != good.Label));
            // exactly one right answer, at least two wrong ones.
            if (good != null &&
                Round.Fish.FindAll(f => f.Good).Count == 1 && wrong.Count >= 2) break;
            good = null;
        }
        // If all 40 draws fail, the game cannot be played at this level.
        if (good == null) throw new InvalidOperationException(
            "A question for the paddles needs one right answer and two wrong ones.");

        GoodGoal = _random.Next(Goals);
        int next = 0;
        // The right label goes in a random goal; the first two wrong labels fill the others in
        // order.
        for (int goal = 0; goal < Goals; goal++)
            Labels[goal] = goal == GoodGoal ? good.Label : wrong[next++].Label;

        Moving = false;
        Target = -1;
        Mistake = -1;
        Misses = 0;
        Missed = false;
        // Resetting _seen makes the next Follow only note the pointer, so a still pointer cannot
        // start the round.
        _seen = double.NaN;
        _wait = 0;
        Serve();
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    /// <summary>Balls let past in this round.</summary>
    public int Misses { get; private set; }

    /// <summary>True when the round ended because too many balls were let
    /// past.</summary>
    public bool Missed { get; private set; }
}
