using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games;

/// <summary>
/// Coins — pick the right amount of money (kind <c>coins</c>).
/// </summary>
public sealed class CoinsGame : IMiniGame, IStepRun, IStepClock, IAnswerPause, IExplainsMistake
{
    public const string Kind = "coins";
    public const int MaxLevel = 20;
    public const int ClockFromLevel = 12;
    const double PressureStart = 20;
    public const int ChangeFromLevel = 5;
    const double RightPause = 0.7;
    const double WrongPause = 2.2;
    /// <summary>
    /// Row per level, level 1 first: the fewest and most coins a sum question shows. CoinCountFor
    /// clamps the level, so levels outside 1..20 read the first or last row.
    /// </summary>
    static readonly int[,] CoinCounts = new int[,]
    {
        {2, 3}, {3, 3}, {3, 4}, {4, 4}, {4, 5}, {5, 5}, {5, 6}, {6, 6},
        {6, 7}, {7, 8}, {8, 9}, {9, 10}, {10, 11}, {11, 12}, {12, 13},
        {13, 14}, {14, 15}, {15, 16}, {16, 18}, {18, 20},
    };

    /// <summary>
    /// Coin values in cents, ascending; ValuesFor keeps this order, so its last entry is the
    /// largest coin a level allows.
    /// </summary>
    public static readonly IReadOnlyList<int> CoinValues =
        new[] { 1, 2, 5, 10, 20, 50, 100, 200 };

    public enum Step { Waiting, Asking, Right, Wrong, Done }
    /// <summary>Which question is shown on a step.</summary>
    public enum Question { Sum, Change }

    MiniGameSetup? _setup;
    Random? _random;
    LimitFinder _finder = null!;
    int _passCorrect;
    int _maxLevel;
    double _timer;

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    public Step Current { get; private set; } = Step.Waiting;

    /// <summary>Whether the wrong answer is being shown.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Cut the answer-time pause.</summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>Time allowed for the current question, seconds; zero when
    /// this level has no clock.  With <see cref="StepClockLeft"/>, this is
    /// the <see cref="IStepClock"/> convention the host's bar reads.</summary>
    public double StepClock { get; private set; }
    public double StepClockLeft { get; private set; }

    /// <summary>The settled lesson line's key — the coin list on a sum,
    /// the price split on a change.</summary>
    string? _whyKey;
    public string? WhyKey => Current == Step.Wrong ? _whyKey : null;

    /// <summary>
    /// Builds the lesson line's arguments as a side effect; called once per question from
    /// NewQuestion, after Asked, the coins and Price are settled.
    /// </summary>
    string Why()
    {
        if (Asked == Question.Change)
        {
            WhyArgs = [Euros(CoinsTotal), Euros(Price), Euros(CoinsTotal - Price)];
            return "q.why.coins.change";
        }
        // Groups in decreasing order; past six coins, "n × coin" when a value repeats.
        var sorted = new List<int>(_coins);
        // Descending, so equal values sit together and the grouping loop below can count runs.
        sorted.Sort((a, b) => b.CompareTo(a));
        var groups = new List<string>();
        if (sorted.Count <= 6)
            foreach (int value in sorted) groups.Add(Euros(value));
        else
            for (int i = 0; i < sorted.Count;)
            {
                // j scans to the end of the run of equal values starting at i; j - i is the run
                // length, e.g. 50,50,50,20 gives "3 × 50 €" then "20 €".
                int j = i;
                while (j < sorted.Count && sorted[j] == sorted[i]) j++;
                groups.Add(j - i == 1
                    ? Euros(sorted[i])
                    : (j - i) + " × " + Euros(sorted[i]));
                i = j;
            }
        WhyArgs = [string.Join(" + ", groups), Euros(CoinsTotal)];
        return "q.why.coins.sum";
    }

    /// <summary>Euros for a cents amount — the same rule the labels use.</summary>
    public static string Euros(int cents)
    {
        var c = CultureInfo.InvariantCulture;
        // The sign is split off first because % on a negative int gives a negative remainder,
        // which would print as "-5" cents.
        string sign = cents < 0 ? "-" : string.Empty;
        cents = Math.Abs(cents);
        string euros = (cents / 100).ToString(c);
        // Whole euros print without cents: 200 gives "2 €", 205 gives "2,05 €", -5 gives "-0,05
        // €".
        return sign + (cents % 100 == 0 ? euros : euros + "," + (cents % 100).ToString("00", c)) + " €";
    }

    // Machine state; nothing shown until the first question.
    readonly List<int> _coins = new();
    readonly List<int> _options = new();

    // --- State a host renders -------------------------------------------

    public Question Asked { get; private set; }
    public IReadOnlyList<int> Coins => _coins;
    /// <summary>The shown amount (change questions), cents; zero on a sum.</summary>
    public int Price { get; private set; }
    public int CoinsTotal { get; private set; }

    /// <summary>The candidate values, cents — the right answer and its
    /// wrong neighbours, shuffled.</summary>
    public IReadOnlyList<int> Options => _options;

    /// <summary>Index into <see cref="Options"/> of the right answer.</summary>
    public int Answer { get; private set; }

    /// <summary>The right answer, cents.</summary>
    public int AnswerCents => _options[Answer];

    /// <summary>Index into <see cref="Options"/> of the current selection.</summary>
    public int Selected { get; private set; }

    public string[] WhyArgs { get; private set; } = [];

    public int Chosen { get; private set; } = -1;

    // --- Progress and the finder, for the result panel ------------------

    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    // --- Rules -----------------------------------------------------------

    /// <inheritdoc />
    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
        ResetGame();
    }

    /// <inheritdoc />
    public void ResetGame()
    {
        if (_setup is null)
            throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark can never exceed the number of steps, so a pass always stays reachable.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            _setup.GetInt("startLevel", 1, 1, _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        NewQuestion();
    }

    /// <summary>How many options a level offers.</summary>
    public static int OptionsFor(int level) =>
        level < ClockFromLevel ? (level < 3 ? 3 : 4) : 5;

    /// <summary>The time a level allows a step — none before
    /// <see cref="ClockFromLevel"/> unless there is pressure, then a ramp
    /// squeezed by pressure.</summary>
    public static double ClockFor(int level, int pressure)
    {
        if (level >= ClockFromLevel)
            return Squeeze.Answer(Squeeze.Ramp(level, ClockFromLevel, MaxLevel), pressure);
        // Below the clock level, only pressure brings a clock, starting from PressureStart seconds
        // before squeezing.
        return pressure <= 0 ? 0 : Squeeze.Answer(PressureStart, pressure);
    }

    /// <summary>Coin values a level uses.</summary>
    public static IReadOnlyList<int> ValuesFor(int level)
    {
        // Level 1 uses coins up to 10 cents, level 2 up to 20, levels 3–4 up to 50, level 5 up to
        // 100, higher levels all coins.
        int max = level <= 1 ? 10 : level == 2 ? 20 : level <= 4 ? 50 : level == 5 ? 100 : 200;
        var list = new List<int>();
        foreach (int value in CoinValues) if (value <= max) list.Add(value);
        return list;
    }

    /// <summary>How many coins a level's questions show, min..max.</summary>
    public static (int min, int max) CoinCountFor(int level)
    {
        level = Math.Max(1, Math.Min(MaxLevel, level));
        return (CoinCounts[level - 1, 0], CoinCounts[level - 1, 1]);
    }

    /// <inheritdoc />
    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Current = Step.Asking;
    }

    /// <inheritdoc />
    public void PauseGame()
    {
        if (State == MiniGameState.Playing) State = MiniGameState.Paused;
    }

    /// <inheritdoc />
    public void ResumeGame()
    {
        if (State == MiniGameState.Paused) State = MiniGameState.Playing;
    }

    /// <inheritdoc />
    public void Abandon()
    {
        if (State == MiniGameState.Finished) return;
        Finish(false);
    }

    /// <inheritdoc />
    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        if (Current == Step.Asking)
        {
            // The timeout is a wrong answer; levels without a clock never count down.
            if (StepClock <= 0) return;
            StepClockLeft = Math.Max(0, StepClockLeft - seconds);
            // Running out of time is recorded as choice -1, which never equals Answer, so it
            // counts as wrong.
            if (StepClockLeft <= 0) Record(-1);
            return;
        }

        if (Current != Step.Right && Current != Step.Wrong) return;
        _timer -= seconds;
        if (_timer > 0) return;
        // The next question is drawn only after the feedback pause, so the shown answer stays on
        // screen for the whole pause.
        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
        else { NewQuestion(); Current = Step.Asking; }
    }

    /// <summary>Move the selection across the options, wrapping.</summary>
    public void MoveSelection(int step)
    {
        if (State != MiniGameState.Playing || Current != Step.Asking || step == 0) return;
        int n = _options.Count;
        // Double modulo keeps the index in 0..n-1 for negative steps too: Selected 0, step -1, n 4
        // gives 3.
        Selected = ((Selected + step) % n + n) % n;
    }

    /// <summary>Pick the selected option; <c>null</c> when no step is open.</summary>
    public bool? ChooseSelected() => Choose(Selected);

    /// <summary>Pick option <paramref name="index"/> directly — a tap.</summary>
    public bool? Choose(int index)
    {
        if (State != MiniGameState.Playing || Current != Step.Asking ||
            index < 0 || index >= _options.Count)
            return null;
        Selected = index;
        return Record(index);
    }

    /// <summary>Records the pick and starts the feedback pause.</summary>
    bool Record(int index)
    {
        Chosen = index;
        bool correct = index == Answer;
        _finder.Record(correct);
        Current = correct ? Step.Right : Step.Wrong;
        _timer = correct ? RightPause : WrongPause;
        return correct;
    }

    /// <inheritdoc />
    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        return new MiniGameScore(
            accuracy: steps == 0 ? 0 : (double)_finder.Correct / steps,
            errors: steps - _finder.Correct,
            hintsUsed: 0,
            repetitions: 0,
            errorTypes: null,
            limitShare: steps > 0 ? _finder.LimitShare : -1);
    }

    // --- Questions ------------------------------------------------------

    void NewQuestion()
    {
        int level = _finder.Level;
        // From ChangeFromLevel on, questions alternate by step: even steps ask a sum, odd steps
        // ask change.
        Asked = level >= ChangeFromLevel && _finder.Step % 2 == 1
            ? Question.Change
            : Question.Sum;

        _coins.Clear();
        int answerCents;
        if (Asked == Question.Sum)
        {
            var values = ValuesFor(level);
            var (lo, hi) = CoinCountFor(level);
            int count = _random!.Next(lo, hi + 1);
            for (int i = 0; i < count; i++) _coins.Add(values[_random.Next(values.Count)]);
            // Half the time past level 1, one coin is forced to the level's largest value so the
            // top coin is practised.
            if (level > 1 && _random.Next(2) == 0)
                _coins[_random.Next(_coins.Count)] = values[^1];
            Price = 0;
            CoinsTotal = Total(_coins);
            answerCents = CoinsTotal;
        }
        else
        {
            // Change questions show only the bigger coins; the change is a
            // multiple of the step and the price is what remains.
            var bigValues = new List<int>();
            foreach (int value in ValuesFor(level)) if (value >= 50) bigValues.Add(value);
            // The coin count rises with level: one coin up to level 6, up to two to level 8, two
            // or three to the clock level, then three to five.
            int count = level <= 6 ? 1 : level <= 8 ? _random!.Next(1, 3)
                : level <= ClockFromLevel ? _random!.Next(2, 4) : _random!.Next(3, 6);
            for (int i = 0; i < count; i++) _coins.Add(bigValues[_random!.Next(bigValues.Count)]);
            CoinsTotal = Total(_coins);
            int step = level <= 6 ? 5 : 1;
            // Change is at least one step and below the total, so the price stays positive; at
            // levels up to 6 it is a multiple of 5 cents, e.g. total 100 gives change 5..95.
            int change = step * _random!.Next(1, CoinsTotal / step);
            Price = CoinsTotal - change;
            answerCents = change;
        }

        // Early levels show coins largest first, which makes adding them up easier.
        if (level < 4)
            _coins.Sort((a, b) => b.CompareTo(a));

        // The options: the answer and its neighbours in closeness
        // order — every invented number not more than 10 off, then the
        // rest to 50 off, then the rest, then further offsets so the
        // level fields its options.
        _options.Clear();
        _options.Add(answerCents);
        var wrongs = WrongOptions(answerCents, level);
        Shuffle(wrongs);
        // Wrong options are taken in closeness bands, 0 first, so the choices stay as close to the
        // answer as the candidates allow; shuffling first varies which ones win within a band.
        for (int band = 0; band <= 2; band++)
            foreach (int value in wrongs)
                if (_options.Count < OptionsFor(level) &&
                    Closeness(value, answerCents) == band && !_options.Contains(value))
                    _options.Add(value);
        // Fallback when the candidates run short: answer+1, +2, ... until the level's option count
        // is met, skipping values already present.
        for (int extra = 1; _options.Count < OptionsFor(level); extra++)
            if (!_options.Contains(answerCents + extra)) _options.Add(answerCents + extra);
        Shuffle(_options);
        // Found after the final shuffle; the answer value is unique in the list because every
        // addition is checked against Contains.
        Answer = _options.IndexOf(answerCents);
        Selected = 0;
        Chosen = -1;
        StepClock = ClockFor(level, _finder.Pressure);
        StepClockLeft = StepClock;
        _whyKey = Why();
    }

    /// <summary>The candidate wrong values for a question — every value
    /// this claims could appear is a candidate before duplicates go.</summary>
    List<int> WrongOptions(int answer, int level)
    {
        var candidates = new List<int>();
        void Add(int value)
        {
            // Only positive, non-answer, not yet listed values become candidates, so no option is
            // zero, negative or a copy of the answer.
            if (value > 0 && value != answer && !candidates.Contains(value)) candidates.Add(value);
        }
        if (Asked == Question.Sum)
        {
            foreach (int value in _coins)
            {
                // Removing a coin is offered only with more than one coin, since removing the only
                // coin would give zero.
                if (_coins.Count > 1) Add(answer - value);   // taken out
                Add(answer + value);                         // added
            }
        }
        else
        {
            Add(Price);
            Add(CoinsTotal);
        }
        Add(answer + 1);   // a near miss
        Add(answer - 1);
        if (answer >= 10 || level >= 3)
        {
            Add(answer + 5); Add(answer - 5);
            Add(answer + 10); Add(answer - 10);
        }
        if (level >= 5)
        {
            Add(answer + 100); Add(answer - 100);
        }
        return candidates;
    }

    static int Closeness(int value, int answer)
    {
        int diff = Math.Abs(value - answer);
        // Band 0 is within 10 cents, band 1 within 50, band 2 anything further.
        return diff <= 10 ? 0 : diff <= 50 ? 1 : 2;
    }

    static int Total(List<int> coins)
    {
        int total = 0;
        foreach (int value in coins) total += value;
        return total;
    }

    /// <summary>
    /// Fisher–Yates shuffle on the seeded Random, so a given seed replays the same questions.
    /// </summary>
    void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = _random!.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
