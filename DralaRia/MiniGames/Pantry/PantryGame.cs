using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Pantry;

// The pantry: jars of an ingredient come in one at a time and are
// dropped onto four shelves of five jars each, bottom to top.  A jar
// dropped onto an equal jar joins it into one of double the amount, and
// keeps joining as long as the jar below it matches.  A step is right
// once the jar on top holds the level's target amount of the asked sort.
//
// Dropping a jar where it does not join, while another shelf's top jar
// would have taken it, is a miss.  Too many misses, shelves that are
// full with nowhere to join, or a clock that runs out lose the step.
public sealed class PantryGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const string Kind_ = "pantry.double";

    // Four shelves, five jars each.
    public const int Columns = 4;
    public const int Rows = 5;

    // The smallest bulk jar there is.
    public const int Smallest = 250;

    // Levels 1 and 2 use one sort only.  Mixed levels label jars only
    // from 4000 up or by chance; liquid levels ask for the liquid sort,
    // and the last two levels also bring in jars of the other sort.
    static readonly PantryLevel[] Plan = new[]
    {
        new PantryLevel { Target = 1000 }, // 1000 in 250 jars
        new PantryLevel { Target = 2000 }, // 2000 in 250 jars
        new PantryLevel { Target = 2000, Mixed = true },
        new PantryLevel { Target = 2000, Mixed = true, Liquid = true },
        new PantryLevel { Target = 4000, Mixed = true },
        new PantryLevel { Target = 4000, Mixed = true, Liquid = true },
        new PantryLevel { Target = 2000, Mixed = true, Both = true },
        new PantryLevel { Target = 4000, Mixed = true, Liquid = true, Both = true },
    };

    /// <summary>
    /// Must equal the number of entries in Plan; LevelPlan clamps to this value and would index
    /// past the array if it were larger.
    /// </summary>
    public const int Levels = 8;

    // How long a right answer stands before the next step.
    public const double RightPause = 1.2;
    /// <summary>
    /// In seconds. A clocked step starts with the squeezed top clock but never less than the least
    /// clock.
    /// </summary>
    const double TopClock = 60, LeastClock = 30;

    // Misses that lose a step.
    public const int MostMisses = 3;

    /// <summary>
    /// Row-major from the bottom: the jar at shelf c and height h sits at c + h * Columns, so index
    /// 7 is shelf 3 at height 1.
    /// </summary>
    readonly PantryJar[] _shelf = new PantryJar[Columns * Rows];
    MiniGameSetup _setup;
    System.Random _random;
    LimitFinder _finder;
    int _passCorrect, _maxLevel;
    double _timer;

    public enum Step { Waiting, Dropping, Right, Wrong, Done }

    public PantryGame(string kind = Kind_) => Kind = kind ?? throw new ArgumentNullException(nameof(kind));

    public string Kind { get; }

    public MiniGameState State { get; private set; }

    public bool Passed { get; private set; }

    public Step Current { get; private set; } = Step.Waiting;

    /// <summary>
    /// The plan for a level, with the level kept within 1 and <see cref="Levels"/>.
    /// </summary>
    public static PantryLevel LevelPlan(int level) =>
        Plan[Math.Max(1, Math.Min(Levels, level)) - 1];

    /// <summary>
    /// What this step asks for.
    /// </summary>
    public PantryLevel Asked { get; private set; }

    /// <summary>
    /// The jar this step ends in: of <c>Asked.Target</c> and <c>Asked.Liquid</c>.
    /// </summary>
    public PantryJar Goal => new PantryJar { Amount = Asked.Target, Liquid = Asked.Liquid, Big = true };

    /// <summary>
    /// The jar on a shelf at a height counted from the bottom; empty when
    /// none stands there.
    /// </summary>
    public PantryJar At(int column, int height) => _shelf[column + height * Columns];

    /// <summary>How many jars stand on shelf <c>column</c>; the height the next one lands at.</summary>
    public int Height(int column)
    {
        // Jars always stand in an unbroken run from the bottom, so the first empty slot gives the
        // height.
        int h = 0;
        while (h < Rows && !At(column, h).Empty) h++;
        return h;
    }

    /// <summary>The jar being brought in</summary>
    public PantryJar Held { get; private set; }

    /// <summary>The jar that comes after the held one.</summary>
    public PantryJar Next { get; private set; }

    /// <summary>The shelf under the jar at this point, to be dropped on.</summary>
    public int Column { get; private set; } = 1;

    /// <summary>
    /// How many joins this step has made.
    /// </summary>
    public int Joins { get; private set; }

    /// <summary>Where the last join happened; <c>-1</c> until one has.</summary>
    public int JoinedColumn { get; private set; } = -1;

    public int JoinedHeight { get; private set; } = -1;

    /// <summary>
    /// Seconds since the last join.
    /// </summary>
    public double SinceJoin { get; private set; } = 10;

    /// <summary>
    /// The shelf whose top jar the held one could have joined at the last
    /// miss, or -1 for none.
    /// </summary>
    public int MissedColumn { get; private set; } = -1;

    /// <summary>
    /// Starts at 10 so that nothing counts as a recent miss before the first one.
    /// </summary>
    public double SinceMiss { get; private set; } = 10;

    /// <summary>The clock ran out on this step.</summary>
    public bool TimedOut { get; private set; }

    /// <summary>
    /// Seconds allowed for this step, 0 for no clock.
    /// </summary>
    public double TimeLimit { get; private set; }

    /// <summary>Seconds left of <see cref="TimeLimit"/>.</summary>
    public double TimeLeft { get; private set; }

    /// <summary>
    /// The step being played, counted from 1.
    /// </summary>
    public int StepNumber => Math.Min(_finder.Step + ((Current == Step.Right || Current == Step.Wrong) ? 0 : 1), _finder.TotalSteps);

    /// <summary>
    /// How many misses this step has had.
    /// </summary>
    public int Misses { get; private set; }

    /// <summary>The step was lost to too many misses.</summary>
    public bool MissedOut { get; private set; }

    /// <summary>
    /// How many steps the run has in all.
    /// </summary>
    public int Steps => _finder.TotalSteps;

    /// <summary>
    /// Counts steps the finder has recorded, including lost ones.
    /// </summary>
    public int StepsAnswered => _finder.Step;

    public int CorrectSteps => _finder.Correct;

    public int PassCorrect => _passCorrect;

    public int Level => _finder.Level;

    public int Pressure => _finder.Pressure;

    /// <summary>
    /// Reads the setup and resets the run.
    /// </summary>
    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new System.Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
        ResetGame();
    }

    /// <summary>Starts again from level 1.</summary>
    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        int passCorrect = _setup.GetInt("steps", 10, 1, 100);
        // Passing can never need more right steps than the run has in all.
        _passCorrect = Math.Min(passCorrect, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            passCorrect,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        NewRound();
    }

    /// <summary>Starts the clock.</summary>
    public void StartGame()
    {
        // Only a freshly reset run can start; a paused or finished run is not restarted here.
        if (State != MiniGameState.Ready) return;

        State = MiniGameState.Playing;
        Current = Step.Dropping;
    }

    /// <summary>Pauses the run.</summary>
    public void PauseGame()
    {
        if (State == MiniGameState.Playing) State = MiniGameState.Paused;
    }

    /// <summary>Continues the run.</summary>
    public void ResumeGame()
    {
        if (State == MiniGameState.Paused) State = MiniGameState.Playing;
    }

    /// <summary>Ends the run as failed.</summary>
    public void Abandon()
    {
        if (State != MiniGameState.Finished) Finish(false);
    }

    /// <summary>Moves the held jar one shelf left or right.</summary>
    public void Move(int dx)
    {
        if (State != MiniGameState.Playing || Current != Step.Dropping) return;
        Column = Math.Max(0, Math.Min(Columns - 1, Column + Math.Sign(dx)));
    }

    /// <summary>Drop on the shelf under the jar.</summary>
    public bool? DropHere() => Drop(Column);

    /// <summary>
    /// Drops the held jar on <paramref name="column"/>: true when it made the
    /// goal, false when the misses ran out, otherwise whether it joined;
    /// null when it cannot be dropped there.
    /// </summary>
    public bool? Drop(int column)
    {
        if (State != MiniGameState.Playing || Current != Step.Dropping || column < 0 || column >= Columns) return null;

        Column = column;

        int height = Height(column);

        // A full shelf does not accept, meaning the jar goes nowhere
        if (height >= Rows && !Held.Same(At(column, Rows - 1))) return null;

        // The first shelf whose top jar the held one could join.
        int joinable = -1;
        // Only the lowest such shelf is kept; it becomes MissedColumn if this drop is a miss.
        for (int w = 0; w < Columns && joinable < 0; w++)
        { int t = Height(w); if (t > 0 && Held.Same(At(w, t - 1))) joinable = w; }
        // A miss: some shelf could have taken the jar, but this one does not.
        bool missed = joinable >= 0 && (height == 0 || !Held.Same(At(column, height - 1)));

        // The held jar joins every equal jar below it, doubling each time.
        bool joined = false;
        PantryJar jar = Held;
        // Example: dropping 250 onto a shelf of 1000, 500, 250 (bottom to top) gives 500, then
        // 1000, then 2000, leaving one jar of 2000 at height 0.
        while (height > 0 && jar.Same(At(column, height - 1)))
        {
            jar = new PantryJar
            {
                Amount = jar.Amount * 2,
                Liquid = jar.Liquid,
            };
            // The label is decided once per doubling, so on mixed levels each join draws from the
            // random stream again.
            jar.Big = Written(jar.Amount, jar.Amount >= Asked.Target && jar.Liquid == Asked.Liquid);
            height--;
            // The slot the jar joined is emptied, and the jar then moves down into it.
            _shelf[column + height * Columns] = default;
            joined = true;
            Joins++;
            JoinedColumn = column;
            JoinedHeight = height;
            SinceJoin = 0;
        }
        _shelf[column + height * Columns] = jar;

        // The step is right once the top jar holds enough of the asked sort.
        PantryJar top = At(column, height);
        // Goes over the target as well as at it, so a target reached by a jump still counts.
        if (top.Amount >= Asked.Target && top.Liquid == Asked.Liquid)
        {
            Record(true);

            return true;
        }

        // Held and Next move on before the miss is counted, so a step lost to misses or full
        // shelves already shows the next jars.
        Held = Next;
        Next = Make();
        if (missed)
        {
            Misses++;
            MissedColumn = joinable;
            SinceMiss = 0;
            // The step is lost right here; the full-shelf check is skipped.
            if (Misses >= MostMisses) { MissedOut = true; Record(false); return false; }
        }
        // Record switches Current away from Dropping, so later drops return null until the next
        // step.
        if (Full()) Record(false);

        return joined;
    }

    /// <summary>
    /// Whether a lost step's answer is on show.
    /// </summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        // A wrong answer stays on show until the timer is cleared here; Tick only moves on once it
        // is 0.
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>
    /// The explanation of a lost step, by the sort the level asked for.
    /// </summary>
    public string WhyKey =>
        Current == Step.Wrong
            ? !Asked.Both
                ? !Asked.Liquid
                    ? "q.why.pantry.weight"
                    : "q.why.pantry.liquid"
                : "q.why.pantry.both"
            : null;

    public string[] WhyArgs { get; } = Array.Empty<string>();

    /// <summary>Advances the clocks by <paramref name="seconds"/>.</summary>
    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        SinceJoin += seconds;
        SinceMiss += seconds;
        switch (Current)
        {
            // A step with no clock (TimeLimit 0) never times out.
            case Step.Dropping when TimeLimit > 0:
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft > 0) break;

                TimedOut = true;
                Record(false);
                break;
            case Step.Wrong:
                // Tick never counts down the wrong-answer timer, so a lost step waits here for
                // EndAnswerPause.
                if (_timer > 0) break;

                NextStep();
                break;
            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0) NextStep();
                break;
        }
    }

    /// <summary>Share of steps answered right.</summary>
    public MiniGameScore GetScore()
    {
        // Only answered steps count, so a run that is abandoned early scores on those alone; with
        // none it scores 0 and -1 for the share.
        int total = _finder.Step;

        return new MiniGameScore(
            total == 0 ? 0 : (double)_finder.Correct / total,
            total - _finder.Correct,
            0,
            0,
            null,
            total > 0 ? _finder.LimitShare : -1);
    }

    bool Full()
    {
        for (int c = 0; c < Columns; c++)
            if (Height(c) < Rows || Held.Same(At(c, Rows - 1))) return false;

        return true;
    }

    // Whether a jar carries a written label: the goal always, on plain
    // levels from 1000 up, on mixed levels from 4000 up or by chance.
    bool Written(int amount, bool goal)
    {
        if (goal) return true;
        if (!Asked.Mixed) return amount >= 1000;
        // Draws from the random stream only on mixed levels below 4000.
        return amount >= 4000 || _random.Next(2) == 0;

    }

    /// <summary>
    /// The next jar to bring in: usually a copy of a shelf's top jar that
    /// is small enough to be doubled towards the target or of the other
    /// sort, otherwise the smallest jar of the asked sort.  On levels with
    /// both sorts a jar of the other sort sometimes comes in.
    /// </summary>
    PantryJar Make()
    {
        var good = new System.Collections.Generic.List<PantryJar>();
        for (int c = 0; c < Columns; c++)
        {
            int h = Height(c);
            if (h == 0) continue;

            var j = At(c, h - 1);
            // Top jars that can still double without passing the target, or of the other sort, are
            // worth offering again.
            if (j.Amount * 2 <= Asked.Target || j.Liquid != Asked.Liquid) good.Add(j);
        }

        var jar = new PantryJar { Amount = Smallest, Liquid = Asked.Liquid };

        // When the shelves are nearly full, always offer a jar that can join.
        int filled = 0;
        foreach (var j in _shelf) if (!j.Empty) filled++;
        // 14 of the 20 slots are taken.
        var crowded = filled >= 14;

        // Otherwise a matching jar is offered 7 times in 10.
        if (good.Count > 0 && (crowded || _random.Next(10) < 7))
        { PantryJar g = good[_random.Next(good.Count)]; jar.Amount = g.Amount; jar.Liquid = g.Liquid; }
        // One time in 4, on levels with both sorts, the jar is swapped for one of the other sort:
        // a copy of one from a shelf, or a new smallest one, but a new one only when none of the
        // other sort is held or on the shelves.
        if (Asked.Both && !crowded && _random.Next(4) == 0)
        {
            var other = good.FindAll(j => j.Liquid != Asked.Liquid);
            if (other.Count > 0) jar = other[_random.Next(other.Count)];
            else if (!AnyOther())
                jar = new PantryJar { Amount = Smallest, Liquid = !Asked.Liquid };
        }
        jar.Big = Written(jar.Amount, false);

        return jar;
    }

    bool AnyOther()
    {
        if (!Held.Empty && Held.Liquid != Asked.Liquid) return true;
        foreach (var j in _shelf) if (!j.Empty && j.Liquid != Asked.Liquid) return true;
        return false;
    }

    void Record(bool correct)
    {
        _finder.Record(correct);
        Current = correct ? Step.Right : Step.Wrong;
        // A right answer shows for RightPause seconds, which Tick counts down; a lost step sets 1,
        // which is only read as "not yet ended".
        _timer = correct ? RightPause : 1;
    }

    void NextStep()
    {
        // After the finder's last step the run finishes, and it is passed by reaching the setup's
        // count of right steps.
        if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }

        NewRound();
        Current = Step.Dropping;
    }

    // Each step starts on empty shelves with the plan of the current level.
    void NewRound()
    {
        Asked = LevelPlan(_finder.Level);

        Array.Clear(_shelf, 0, _shelf.Length);

        Column = 1;
        Joins = 0;
        JoinedColumn = JoinedHeight = -1;
        SinceJoin = 10;
        TimedOut = false;
        Misses = 0;
        MissedColumn = -1;
        SinceMiss = 10;
        MissedOut = false;

        // The held jar is cleared first so the last step's jar does not
        // count when the new ones are made.
        Held = default;
        // Make reads the shelves and Held, both cleared just above.
        Held = Make();
        Next = Make();

        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Math.Max(LeastClock, Squeeze.Answer(TopClock, _finder.Pressure))
            : 0;
        TimeLeft = TimeLimit;
    }

    void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
