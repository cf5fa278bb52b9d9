/*
 * Runs a street game with two round types. In a crossing round at a lamp or zebra, the player
 * calls Cross and the answer is judged by the lamp and the cars at that moment. In a braking
 * round, Cross acts as the brake and is judged by the reaction time after a pedestrian appears.
 * Tick advances Elapsed, applies timeouts, and after the answer pause starts the next round or
 * finishes. LimitFinder sets the level and counts steps, and CrossMaker builds each round.
 */
using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Cross;

/// <summary>Deciding when it is safe to cross a street, or braking in time for a pedestrian.</summary>
public sealed class CrossGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const double WalkSeconds = 1.2;
    public const double Sight = 0.05;
    public const double CarReach = 0.14;
    private const double TopClock = 25;
    /// <summary>After this many right crossings comes a braking round.</summary>
    public const int BrakeEvery = 3;
    public const double BrakeWait = 2;

    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder? _finder;
    private readonly CrossMaker _maker = new();
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;
    public enum Step { Waiting, Looking, Right, Wrong, Done }

    /// <summary>
    /// Counts right crossing rounds since the last braking round; braking rounds never add to it.
    /// </summary>
    private int _crossedSinceBrake;

    public CrossGame(string kind) => Kind = kind ?? throw new ArgumentNullException(nameof(kind));

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;

    /// <summary>The key of the explanation for the last mistake; null when the answer was right.</summary>
    public string? WhyKey { get; private set; }
    public string[] WhyArgs { get; private set; } = Array.Empty<string>();

    public CrossRound Round { get; private set; } = null!;

    /// <summary>Seconds since the round began.</summary>
    public double Elapsed { get; private set; }

    /// <summary>How long the child took to brake after the pedestrian appeared, in milliseconds;
    /// -1 when nothing was measured.</summary>
    public int ReactionMs { get; private set; } = -1;

    /// <summary>The distance covered in that time at the round's speed.</summary>
    public int ReactionMetres => ReactionMs < 0 || Round == null
        ? 0 : (int) Math.Round(Round.Kmh / 3.6 * ReactionMs / 1000);

    /// <summary>How long an answer is shown before the next round.</summary>
    public const double RightPause = 1.6;
    public const double WrongPause = 2.6;

    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause()
    {
        // Only the pause after a mistake can be cut short.
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>
    /// Seconds spent so far in the answer pause. For example, a mistake with 1.6 s left gives 2.6 −
    /// 1.6 = 1.0.
    /// </summary>
    public double SinceAnswer => Current == Step.Wrong ? WrongPause - _timer
        : Current == Step.Right ? RightPause - _timer : 0;

    /// <summary>The time allowed for the current round; zero means no clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    public int StepNumber => Math.Min(_finder!.Step + 1, _finder.TotalSteps);
    public int Steps => _finder!.TotalSteps;
    public int StepsAnswered => _finder!.Step;
    public int CorrectSteps => _finder!.Correct;
    public int PassCorrect => _passCorrect;

    public int Level => _finder!.Level;
    public int Pressure => _finder!.Pressure;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The level limit is kept within the maker's level count.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        int total = _setup.GetInt("steps", 10, 1, 100);
        _passCorrect = Math.Min(total, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            total, _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        _crossedSinceBrake = 0;
        // The counter was just cleared, so the first round is always a crossing.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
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
            case Step.Looking:
                Elapsed += seconds;
                // A braking round with no brake within 2 s of the pedestrian is wrong; this is
                // also where the round's Period ends.
                if (Round.Brake && Elapsed > Round.PedestrianAt + 2) { WhyKey = "q.why.brake.none"; Record(false); return; }
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0) { WhyKey = "q.why.cross.late"; Record(false); return; }
                break;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) return;
                if (_finder!.IsDone) Finish(_finder.Correct >= _passCorrect);
                else { NewRound(); Begin(); }
                break;
        }
    }

    /// <summary>Crosses now; null when no round is waiting for an answer.</summary>
    public bool? Cross()
    {
        if (State != MiniGameState.Playing || Current != Step.Looking) return null;
        // In a braking round, Cross is the brake.
        if (Round.Brake) return BrakeNow();
        // Red is checked first, then blinking, then cars, so a lamp mistake is reported before a
        // car mistake.
        CrossRound.Lamp lamp = Round.LampAt(Elapsed);
        if (lamp == CrossRound.Lamp.Red) WhyKey = "q.why.cross.red";
        else if (lamp == CrossRound.Lamp.Blink) WhyKey = "q.why.cross.blink";
        else if (Round.CarComes(Elapsed, out CrossCar car)) WhyKey = car.Runner ? "q.why.cross.runner" : "q.why.cross.car";
        else WhyKey = null;
        // Right only when no explanation key was set.
        Record(WhyKey == null);
        return WhyKey == null;
    }

    /// <summary>Braking before the pedestrian appears is a mistake; after that the reaction time has
    /// to stay within the round's limit.</summary>
    private bool BrakeNow()
    {
        if (Elapsed < Round.PedestrianAt) { WhyKey = "q.why.brake.early"; Record(false); return false; }
        // A pedestrian at 3.2 s and a brake at 4.05 s give 850 ms.
        ReactionMs = (int) Math.Round((Elapsed - Round.PedestrianAt) * 1000);
        // The small tolerance lets a reaction exactly at the limit count as safe despite
        // floating-point error.
        bool safe = Elapsed - Round.PedestrianAt <= Round.Limit + 1e-9;
        if (!safe)
        {
            WhyKey = "q.why.brake.slow";
            // The arguments are milliseconds, metres and km/h. For example, 1000 ms at 30 km/h
            // gives 30 / 3.6 ≈ 8.33 m, rounded to 8.
            WhyArgs = [ReactionMs.ToString(), ReactionMetres.ToString(), Round.Kmh.ToString()];
        }
        Record(safe);
        return safe;
    }

    public MiniGameScore GetScore()
    {
        int steps = _finder!.Step;
        return new MiniGameScore(steps == 0 ? 0 : (double) _finder.Correct / steps,
            steps - _finder.Correct, 0, 0, null, steps > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        // Only right crossings, not brakes, move toward the next braking round.
        if (right && !Round.Brake) _crossedSinceBrake++;
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
    }

    private void NewRound()
    {
        // After three right crossings comes a braking round.
        bool brake = _crossedSinceBrake >= 3;
        if (brake) _crossedSinceBrake = 0;
        Round = brake ? _maker.MakeBrake(_finder!.Level, _random) : _maker.Make(_finder!.Level, _random);
        Elapsed = 0;
        WhyKey = null;
        WhyArgs = Array.Empty<string>();
        ReactionMs = -1;
    }
    private void Begin()
    {
        Current = Step.Looking;
        // Braking rounds never get the clock; they end by a brake or by the timeout in Tick.
        TimeLimit = !Round.Brake && Squeeze.Clocked(_finder!.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
