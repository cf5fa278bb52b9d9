/*
 * Runs a catching game in which coins marked in cents fall from the top, a catcher follows the
 * player's pointer, and a round ends when the caught sum reaches or passes a target, or when the
 * clock runs out. Tick drives play. While catching, it eases the catcher toward the requested
 * position, moves and catches coins, spawns new ones and counts down. During the answer pause it
 * waits, then starts the next round or finishes. LimitFinder holds the level, step and correct
 * counts. NewRound draws the target and coin set from Plans, and Begin sets the clock. Initialize
 * must come before ResetGame and StartGame.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.CoinRain;

/// <summary>A coin falling, with its value on it.</summary>
public sealed class FallingCoin
{
    public int Cents { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Speed { get; set; }
}

/// <summary>Catching falling coins until they add up to an exact amount.</summary>
public sealed class CoinRainGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int LevelCount = 10;
    public const double RightPause = 1;
    public const double WrongPause = 2.6;
    private const double TopClock = 60;

    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder? _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;
    private double _spawn;
    private double _target;
    private int[] _coins = null!;

    public enum Step { Waiting, Catching, Right, Wrong, Done }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;
    public int Target { get; private set; }
    public int Sum { get; private set; }
    public int Caught { get; private set; }
    public double X { get; private set; } = 0.5;
    public List<FallingCoin> Coins { get; } = new();

    /// <summary>Gets quicker after a right answer and slower after a mistake, within these bounds.</summary>
    public const double FirstPace = 1.4;
    public const double QuickestPace = 0.8;
    public const double SlowestPace = 2;
    public double Pace { get; private set; } = FirstPace;

    /// <summary>
    /// A larger pace gives a slower fall. For example, level 1 at pace 1.4 gives 0.2 / 1.4 ≈ 0.143
    /// per second, and level 10 at the same pace gives 0.308 / 1.4 = 0.22. Levels below 1 count as
    /// 1.
    /// </summary>
    public static double FallSpeed(int level, double pace) => (0.2 + 0.012 * (Math.Max(1, level) - 1)) / pace;
    /// <summary>
    /// Level 1 at pace 1.4 gives 1.3 * 1.4 = 1.82 seconds. Level 10 at pace 0.8 gives 0.85 * 0.8 =
    /// 0.68 seconds, and the gap never drops below 0.6.
    /// </summary>
    public static double GapSeconds(int level, double pace) => Math.Max(0.6, (1.3 - 0.05 * (Math.Max(1, level) - 1)) * pace);
    /// <summary>
    /// A coin is caught only while its Y lies in the mouth band and it is within Reach of the
    /// catcher horizontally.
    /// </summary>
    public const double Reach = 0.09;
    public const double MouthTop = 0.8, MouthBottom = 0.93;

    public CoinRainGame(string kind) => Kind = kind ?? throw new ArgumentNullException(nameof(kind));

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The level limit is kept within 1..LevelCount, whatever the setup gives.
        _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
        ResetGame();
    }

    /// <summary>
    /// Capped so that after the last answer the number shows the total rather than total + 1.
    /// </summary>
    public int StepNumber => Math.Min(_finder!.Step + 1, _finder.TotalSteps);
    public int Steps => _finder!.TotalSteps;
    public int StepsAnswered => _finder!.Step;
    public int CorrectSteps => _finder!.Correct;
    public int PassCorrect => _passCorrect;

    /// <summary>
    /// Only an overshoot has an explanation; a timeout leaves Sum below Target and gives null.
    /// </summary>
    public string? WhyKey => Current == Step.Wrong && Sum > Target ? "q.why.coinrain.over" : null;
    public string[] WhyArgs => Array.Empty<string>();
    public int Level => _finder!.Level;
    public int Pressure => _finder!.Pressure;

    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    public void EndAnswerPause()
    {
        // Only the pause after a mistake can be cut short.
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>The time allowed for the current round; zero means no clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        int total = _setup.GetInt("steps", 8, 1, 100);
        // Capped at the step count so that passing stays reachable.
        _passCorrect = Math.Min(total, _setup.GetInt("passCorrect", 4, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            total, _setup.GetInt("searchSteps", 4, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, LevelCount));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        Pace = FirstPace;
        // Drawing the first round here gives Target and the coin set values before StartGame; the
        // clock is only set in Begin.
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

    public void MoveTo(double x)
    {
        if (State != MiniGameState.Playing || Current != Step.Catching) return;
        // Same horizontal band that Spawn uses for new coins.
        _target = Math.Max(0.08, Math.Min(0.92, x));
    }
    /// <summary>
    /// Relative to the requested position, not the current X, so repeated nudges add up even while
    /// the catcher lags behind.
    /// </summary>
    public void Nudge(double dx) => MoveTo(_target + dx);

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Catching:
                // Eases toward the target. At 1/60 s per tick it closes about 13% of the gap, and
                // a tick of 0.125 s or longer snaps straight to it.
                X += (_target - X) * Math.Min(1, seconds * 8);
                double speed = FallSpeed(_finder!.Level, Pace);
                // Walks backwards because coins are removed inside the loop.
                for (int i = Coins.Count - 1; i >= 0; i--)
                {
                    FallingCoin coin = Coins[i];
                    coin.Y += coin.Speed * speed * seconds;
                    // Coins that have passed the bottom are dropped without counting.
                    if (coin.Y > 1.1) { Coins.RemoveAt(i); continue; }
                    if (coin.Y < MouthTop || coin.Y > MouthBottom || Math.Abs(coin.X - X) > Reach) continue;
                    Coins.RemoveAt(i);
                    Sum += coin.Cents;
                    Caught++;
                    // Reaching the target exactly is right and passing it is wrong. The return
                    // skips spawning and the clock for this tick, and the leftover coins are
                    // cleared by NewRound.
                    if (Sum < Target) continue;
                    Record(Sum == Target);
                    return;
                }
                _spawn -= seconds;
                if (_spawn <= 0) { Spawn(); _spawn = GapSeconds(_finder.Level, Pace); }
                // With no clock, a round only ends through a catch.
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0) Record(false);
                break;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) break;
                // Once the last step is answered, the game passes if enough steps were right.
                if (_finder!.IsDone) Finish(_finder.Correct >= _passCorrect);
                else { NewRound(); Begin(); }
                break;
        }
    }

    public MiniGameScore GetScore()
    {
        int steps = _finder!.Step;
        // Ratio of right steps. With no steps answered, the ratio is 0 and the limit share is -1.
        return new MiniGameScore(steps == 0 ? 0 : (double) _finder.Correct / steps,
            steps - _finder.Correct, 0, 0, null, steps > 0 ? _finder.LimitShare : -1);
    }

    private void Spawn()
    {
        // Mostly coins that still fit into what is owed, and none too close to another one near the top.
        int rest = Target - Sum;
        // Coins no larger than what is still owed.
        int[] useful = Array.FindAll(_coins, (int c) => c <= rest);
        // With 7 chances in 10, and only when some coin still fits, the draw is from the fitting
        // coins; otherwise it is from all coins.
        int[] pool = useful.Length > 0 && _random.Next(LevelCount) < 7 ? useful : _coins;
        double x;
        int tries = 0;
        // Redraws up to 20 more times while a coin in the top quarter is within 0.16. After that
        // the last draw is kept.
        do x = 0.08 + _random.NextDouble() * 0.84;
        while (tries++ < 20 && Coins.Exists((FallingCoin c) => c.Y < 0.25 && Math.Abs(c.X - x) < 0.16));
        // Starts just above the top edge, with its own speed factor of 0.85..1.25.
        Coins.Add(new FallingCoin
        {
            Cents = pool[_random.Next(pool.Length)],
            X = x,
            Y = -0.08,
            Speed = 0.85 + _random.NextDouble() * 0.4
        });
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // From pace 1.4, a right answer gives 1.232 and a mistake gives 1.68, bounded by 0.8 and
        // 2.
        Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
    }

    private void NewRound()
    {
        (int low, int high, int step, int[] coins) = Plans[Math.Max(1, Math.Min(LevelCount, _finder!.Level)) - 1];
        _coins = coins;
        // Level 3 gives (200 − 60) / 5 + 1 = 29 equally likely targets: 60, 65, …, 200.
        Target = low + step * _random.Next((high - low) / step + 1);
        Sum = 0;
        Caught = 0;
        Coins.Clear();
        X = _target = 0.5;
    }
    private void Begin()
    {
        Current = Step.Catching;
        // The first coin appears after one second.
        _spawn = 1;
        // The clock applies only when Squeeze.Clocked allows it for this level; its length comes
        // from the 60-second top and the finder's pressure.
        TimeLimit = Squeeze.Clocked(_finder!.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }
    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    /// <summary>Lowest and highest target, the step between targets, and the coins that fall.</summary>
    private static readonly (int, int, int, int[])[] Plans =
    {
        (20, 60, 10, new[] { 10, 20 }),
        (50, 120, 10, new[] { 10, 20, 50 }),
        (60, 200, 5, new[] { 5, 10, 20, 50 }),
        (120, 350, 5, new[] { 5, 10, 20, 50, 100 }),
        (200, 600, 10, new[] { 10, 20, 50, 100, 200 }),
        (250, 800, 5, new[] { 5, 10, 20, 50, 100, 200 }),
        (500, 1200, 5, new[] { 5, 10, 20, 50, 100, 200 }),
        (800, 2000, 10, new[] { 10, 20, 50, 100, 200, 500 }),
        (1000, 3000, 5, new[] { 5, 10, 20, 50, 100, 200, 500 }),
        (1500, 5000, 5, new[] { 5, 10, 20, 50, 100, 200, 500, 1000 })
    };
}

/// <summary>A round of <see cref="CoinRainGame"/>.</summary>
public static class CoinRainGames
{
    public const string Kind = "coinrain.exact";

    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // With a null factory nothing is registered and null is returned.
        factory?.Register(Kind, () => new CoinRainGame(Kind));
        return factory!;
    }
}
