using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.ClockStop;

/// <summary>
/// A clock game: the hand runs, and the player stops it on the target time,
/// within a margin that narrows with the level. The pace quickens after a hit and slows after a miss.
/// </summary>
public sealed class ClockStopGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int LevelCount = 6;

    public const double RightPause = 1.2;
    public const double WrongPause = 2.8;

    /// <summary>The pace a run starts at; a hit quickens it, a miss slows it.</summary>
    public const double FirstPace = 1.4;
    public const double QuickestPace = 0.8;
    public const double SlowestPace = 2.0;

    /// <summary>How far past the target, in minutes, the hand runs before it starts over.</summary>
    public const double Overrun = 40;

    /// <summary>The base time for a round on clocked levels, in seconds.</summary>
    private const double TopClock = 30;

    /// <summary>
    /// Minutes in twelve hours, one full turn of the clock.
    /// </summary>
    private const int Day = 720;

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    public enum Step
    {
        Waiting,
        Running,
        Right,
        Wrong,
        Done
    }

    private MiniGameSetup? _setup;
    private Random _random = null!;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;
    private double _lead;
    private int _last = -1;

    public Step Current { get; private set; }
    public int Target { get; private set; }
    public double Now { get; private set; }
    public int Laps { get; private set; }

    /// <summary>Whether the player stopped the hand this round.</summary>
    public bool Stopped { get; private set; }
    /// <summary>
    /// Starts at FirstPace and is reset to it on every new run.
    /// </summary>
    public double Pace { get; private set; } = ClockStopGame.FirstPace;

    public ClockStopGame(string kind)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
    }

    /// <summary>True while the answer shows after a miss.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        if (ShowingAnswer) { _timer = 0; }
    }

    /// <summary>Only while the answer shows, after a stop that missed.</summary>
    public string? WhyKey => Current == Step.Wrong && Stopped ? "clockstop.why" : null;

    /// <summary>
    /// The stopped time is floored to whole minutes for display.
    /// </summary>
    public string[] WhyArgs => new[] { Text((int)Math.Floor(Now)), Text(Target) };

    /// <summary>0 on levels without the clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>
    /// The spacing of target times in minutes: every hour at level 1, every half hour at 2,
    /// every quarter at 3, every five minutes from 4.
    /// </summary>
    public static int MinuteStep(int level) => level switch
    {
        <= 1 => 60,
        2 => 30,
        3 => 15,
        _ => 5
    };

    /// <summary>How close, in minutes, counts as a hit: 8 at level 1, one less per level, down to 4.</summary>
    public static double Margin(int level) => Math.Max(4, 9 - Math.Max(1, level));

    /// <summary>Minutes per second the hand moves: 9 at level 1, 2.5 more per level, divided by the pace.</summary>
    public static double Speed(int level, double pace) => (9 + 2.5 * (Math.Max(1, level) - 1)) / pace;

    /// <summary>A time in minutes as a 12-hour clock reading.</summary>
    public static string Text(int minutes)
    {
        // Wraps any minute count, negative too, into 0..719: -30 becomes 690, shown as 11:30.
        minutes = (minutes % Day + Day) % Day;
        // Hour 0 is shown as 12, so 0 reads 12:00.
        return (minutes / 60 == 0 ? 12 : minutes / 60) + ":" + (minutes % 60).ToString("00");
    }

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The top level is held within 1..LevelCount.
        _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null)
        {
            throw new InvalidOperationException("Initialize the game first.");
        }

        var steps = _setup.GetInt("steps", 8, 1, 100);
        // Capped at the step count so a pass is always reachable.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 4, 1, 100));
        _finder = LimitFinder.FromSetup(
            _setup,
            1,
            _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 4, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        Pace = FirstPace;
        // Clears the last target so the first round may land on any time.
        _last = -1;
        NewTime();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
        {
            return;
        }

        State = MiniGameState.Playing;
        Begin();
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
        if (State != MiniGameState.Finished)
        {
            Finish(passed: false);
        }
    }

    /// <summary>Stops the hand and judges the stop. False when no round is running.</summary>
    public bool Stop()
    {
        if (State != MiniGameState.Playing || Current != Step.Running)
        {
            return false;
        }

        Stopped = true;
        // A hit when the stopped time lies within the margin on either side; at level 1, target
        // 3:00 accepts 2:52 to 3:08.
        Record(Math.Abs(Now - Target) <= Margin(_finder.Level));
        return true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing)
        {
            return;
        }

        switch (Current)
        {
            case Step.Running:
            // At level 1 and the first pace the hand moves 9 / 1.4, about 6.4 minutes a second.
            Now += Speed(_finder.Level, Pace) * seconds;
                // Once the hand is well past the target it jumps back to the same lead before it
                // and counts a lap, so the target keeps coming round.
                if (Now > Target + Overrun)
                {
                    Now = Target - _lead;
                    Laps++;
                }

                // The round clock runs only on timed levels; running out records a miss with
                // Stopped still false, so no explanation is offered.
                if (TimeLimit > 0 && (TimeLeft = Math.Max(0, TimeLeft - seconds)) <= 0)
                {
                    Record(false);
                }

                break;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0)
                {
                    return;
                }

                // After the pause the run either ends or a new target is set at the level the
                // finder now holds.
                if (_finder.IsDone)
                {
                    Finish(_finder.Correct >= _passCorrect);
                }
                else
                {
                    NewTime();
                    Begin();
                }

                break;
        }
    }

    public MiniGameScore GetScore()
    {
        var asked = _finder.Step;
        return new MiniGameScore(
            asked == 0 ? 0 : (double)_finder.Correct / asked,
            asked - _finder.Correct,
            0,
            0,
            null,
            asked > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // Pace is held between QuickestPace and SlowestPace.
        Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * RightPause);
    }

    private void NewTime()
    {
        // The target is always a whole multiple of the level's spacing, e.g. 12 choices from 0 to
        // 660 at level 1.
        var step = MinuteStep(_finder.Level);
        int target;
        // Caps the redraws at 21, so a target equal to the last one can still come up.
        var guard = 0;
        do
        {
            target = _random.Next(Day / step) * step;
        }
        while (target == _last && guard++ < 20);

        _last = target;
        Target = target;
        // The hand starts 35 to 60 minutes before the target.
        _lead = 35 + 5 * _random.Next(6);
        Now = Target - _lead;
        // Laps and the stop flag start fresh with every target.
        Laps = 0;
        Stopped = false;
    }

    private void Begin()
    {
        Current = Step.Running;
        // The round clock is set only when a round begins, from the level and pressure at that
        // moment.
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
