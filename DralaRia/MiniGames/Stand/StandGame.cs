using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Stand;

/// <summary>Runs the days of the stand: the child sells cups one at a time, each sale adding the cup's price, and buys an offer he can afford whenever he wants, paying its cost and raising the price of every later cup. The day is right the moment the money reaches the goal, and a miss when the cups run out or the clock runs out first.</summary>
public sealed class StandGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public enum Step { Waiting, Selling, Right, Wrong, Done }
    /// <summary>What a right day is looked at for before the next one opens.</summary>
    public const double RightPause = 1.2;
    /// <summary>What a miss is seen for, long enough for the answer it missed to be heard.</summary>
    public const double WrongPause = 3.0;
    /// <summary>The day's clock before pressure shortens it, in seconds.</summary>
    public const double TopClock = 90;

    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public StandGame(string kind) => Kind = kind ?? throw new ArgumentNullException(nameof(kind));

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }
    /// <summary>The day being played now.</summary>
    public StandDay Day { get; private set; } = null!;
    /// <summary>The money in hand: the takings so far less what has been spent on offers.</summary>
    public int Money { get; private set; }
    /// <summary>What one cup sells for now, raised by every offer bought.</summary>
    public int PerSale { get; private set; }
    /// <summary>What is left of the day's clock, in seconds.</summary>
    public double TimeLeft { get; private set; }
    /// <summary>How many seconds the day's clock started at, zero when there is none.</summary>
    public double TimeLimit { get; private set; }
    /// <summary>The cups still to be sold before the day ends.</summary>
    public int SalesLeft { get; private set; }
    /// <summary>True once the day has ended because the clock ran out.</summary>
    public bool TimedOut { get; private set; }

    /// <summary>True while the pause after a miss is still going, with the answer on show.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Cuts the pause now, for a child who has heard it.</summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>
    /// The reason is given only for a missed day whose best plan buys something.
    /// </summary>
    public string? WhyKey =>
        Current == Step.Wrong && Day is not null && Day.BestPlan.Length > 0
        ? "q.why.stand" : null;
    public string[] WhyArgs
    {
        get
        {
            if (Day is null || Day.BestPlan.Length == 0) return Array.Empty<string>();
            var first = Day.Offers[Day.BestPlan[0]];
            // The arguments are the day's best, the text key of the first offer to buy, its cost
            // and its gain.
            return new[] { Day.Best.ToString(), "stand.offer." + first.Kind, first.Cost.ToString(), first.Gain.ToString() };
        }
    }

    /// <summary>The day's number among the steps, for the readout.</summary>
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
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
        _maxLevel = setup.GetInt("maxLevel", StandMaker.Levels, 1, StandMaker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 6, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 3, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        NewDay();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        // Selling starts straight away, and the day's clock was already set up when the day was
        // drawn.
        Current = Step.Selling;
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    private bool Selling => State == MiniGameState.Playing && Current == Step.Selling;

    /// <summary>Sells one cup at today's price, and ends the day the moment the money reaches the goal, or as a miss the moment the cups have all been sold without getting there.</summary>
    public bool Sell()
    {
        if (!Selling || SalesLeft <= 0) return false;
        Money += PerSale;
        SalesLeft--;
        // Reaching the goal is checked before running out, so the last cup that gets there counts
        // as right.
        if (Money >= Day.Goal) Record(true);
        else if (SalesLeft == 0) Record(false);
        return true;
    }

    /// <summary>What the cursor is on: an offer's index, or minus one for selling a cup.</summary>
    public int Cursor { get; private set; } = -1;

    /// <summary>Whether the offer can be bought now: it is not bought yet and the money covers its cost.</summary>
    public bool CanBuy(int offer)
        => Selling && offer >= 0 && offer < Day.Offers.Count
           && !Day.Offers[offer].Bought && Money >= Day.Offers[offer].Cost;

    /// <summary>Buys the offer, paying its cost out of the money and raising the price of every later cup by its gain.</summary>
    public bool Buy(int offer)
    {
        if (!CanBuy(offer)) return false;
        var o = Day.Offers[offer];
        o.Bought = true;
        Money -= o.Cost;
        PerSale += o.Gain;
        return true;
    }

    /// <summary>Moves the cursor up or down the rows, from the selling row at minus one to the last offer, wrapping at neither end. Returns whether it moved.</summary>
    public bool MoveCursor(int step)
    {
        if (!Selling || step == 0) return false;
        // The cursor stops at the selling row (minus one) at the top and at the last offer at the
        // bottom.
        int next = Math.Max(-1, Math.Min(Day.Offers.Count - 1, Cursor + step));
        if (next == Cursor) return false;
        Cursor = next;
        return true;
    }

    /// <summary>Whatever the cursor is on is done: the offer bought, or a cup sold.</summary>
    public bool PressCursor() => Cursor >= 0 ? Buy(Cursor) : Sell();

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Selling:
                if (TimeLimit <= 0) return;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                // TimedOut marks the miss as the clock's, not the cups'.
                if (TimeLeft <= 0) { TimedOut = true; Record(false); }
                return;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) return;
                if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                NewDay();
                // The new day's clock was set in NewDay, since there is no separate begin step.
                Current = Step.Selling;
                return;
        }
    }

    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps,
            steps - _finder.Correct, 0, 0, null, steps > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // The pause after a miss is longer than after a right day, so the answer it costs is heard.
        _timer = right ? RightPause : WrongPause;
    }

    private void NewDay()
    {
        Day = StandMaker.Make(_finder.Level, _random!);
        Money = 0;
        PerSale = Day.PerSale;
        SalesLeft = Day.Sales;
        Cursor = -1;
        TimedOut = false;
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

/// <summary>Registers the game offered by this pack.</summary>
public static class StandGames
{
    public const string Lemonade = "stand.lemonade";

    /// <summary>Registers the game with the factory.</summary>
    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        // A null factory is passed back unregistered rather than thrown.
        if (factory is null) return null!;
        factory.Register(Lemonade, () => new StandGame(Lemonade));
        return factory;
    }
}
