using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Bells;

/// <summary>
/// Put the bells in order.
/// </summary>
public sealed class BellsGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>
    /// Sorting takes moves and checks; Right and Wrong ring the row out before the next round; Done
    /// only follows Finish.
    /// </summary>
    public enum Step { Waiting, Sorting, Right, Wrong, Done }

    /// <summary>What the round sounded like, note for note, kept until the next one
    /// so a round that ran out of time can say <b>its</b> order, not the sorted one.
    /// </summary>
    public List<int> Given { get; } = [];

    /// <summary>How long each bell rings - short enough that a row takes seconds and
    /// long enough to tell apart.</summary>
    public const double RingSeconds = 0.45;

    /// <summary>The clock a row starts from, and the least it is ever cut to.</summary>
    private const double TopClock = 90;
    /// <summary>
    /// A clock squeezed by pressure is never cut below this, so a long row can still be sorted in
    /// time.
    /// </summary>
    private const double LeastClock = 40;

    private readonly BellsMaker _maker;
    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder? _finder;
    /// <summary>
    /// Capped at the step count in ResetGame, so passing is always reachable.
    /// </summary>
    private int _passCorrect;
    private int _maxLevel;
    /// <summary>
    /// Set to one second when an answer is recorded; in the Wrong step the next round starts once
    /// it reaches zero, and only EndAnswerPause sets it to zero.
    /// </summary>
    private double _timer;
    /// <summary>
    /// Seconds since the answer was recorded; the row rings out as this passes each bell's slot.
    /// </summary>
    private double _clock;
    /// <summary>
    /// How many bells of the answered row have rung so far, always between zero and the row's
    /// length.
    /// </summary>
    private int _rung;

    public BellsGame(string kind, BellsMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>The row on screen, in the order it was started in - leftmost first.</summary>
    public BellsRound? Round { get; private set; }

    /// <summary>The row on screen, bell by bell.</summary>
    public IReadOnlyList<int> Order => _order;
    /// <summary>
    /// Holds notes, not places: swapping entries moves bells, and sorting it shows the right order.
    /// </summary>
    private readonly List<int> _order = [];

    /// <summary>The bell taken up, or -1 - that bell is the one the hand will move,
    /// and the one the game says it rings.</summary>
    public int Picked { get; private set; } = -1;
    public bool Carrying { get; private set; }

    /// <summary>The bell that rang last, or -1 - and how long ago, so the screen can
    /// show the bell ringing rather than only being told it has.</summary>
    public int Rang { get; private set; } = -1;
    public double SinceRang { get; private set; }

    /// <summary>The bells to voice this frame, in the order they rang - cleared at
    /// every tick.</summary>
    public List<int> Sounds { get; } = [];

    /// <summary>True once the clock has run out on the round.</summary>
    public bool TimedOut { get; private set; }

    /// <summary>How long a row of this many bells takes to ring.</summary>
    public double RowSeconds => 0.30 + _order.Count * RingSeconds;

    /// <summary>True once a wrong row has been rung out in order, while the answer
    /// stays on show.</summary>
    public bool ShowingAnswer =>
        State == MiniGameState.Playing && Current == Step.Wrong && _clock >= RowSeconds;

    public void EndAnswerPause()
    {
        // Lets the child skip the wait after a wrong answer; RingRow still runs, so any bells not
        // yet rung stay silent.
        if (State == MiniGameState.Playing && Current == Step.Wrong) _timer = 0;
    }

    /// <summary>
    /// Why the child was wrong, said on screen - the row can be rung out, so the why
    /// goes with it instead of with a still.
    /// </summary>
    public string? WhyKey => Current == Step.Wrong && Round != null
        ? "q.why.bells" : null;

    /// <summary>
    /// The why line takes no arguments, so the array is empty but not null whenever there is a why.
    /// </summary>
    public string[]? WhyArgs => WhyKey != null ? [] : null;

    /// <summary>How long the child has to put the row in order. Zero means there is
    /// no clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    /// <summary>The round being played or shown, counting from one and capped at the
    /// number of rounds.</summary>
    public int StepNumber => Math.Min(
        _finder!.Step + (Current is Step.Right or Step.Wrong ? 0 : 1), _finder.TotalSteps);
    public int Steps => _finder!.TotalSteps;
    public int StepsAnswered => _finder!.Step;
    public int CorrectSteps => _finder!.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder!.Level;

    /// <summary>How hard the game is pushing - feeds the clock.</summary>
    public int Pressure => _finder!.Pressure;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // Clamped to the maker's level count, so a setup can lower the top level but never raise
        // it.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 10, 1, 100);
        // With the defaults ten rounds and five to pass; asking for more passes than rounds is cut
        // to the round count.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps, _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first row is made before StartGame so the screen can show it while waiting.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        // Only here does the first round get its clock; later rounds get theirs through Next.
        Sort();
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
        if (State != MiniGameState.Finished) Finish(passed: false);
    }

    public void Tick(double seconds)
    {
        // Cleared before the state check, so a paused or finished game voices nothing left from an
        // earlier frame.
        Sounds.Clear();
        if (State != MiniGameState.Playing) return;
        SinceRang += seconds;
        switch (Current)
        {
            case Step.Sorting:
            {
                // Untimed rounds keep TimeLeft unchanged and can never time out.
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0)
                {
                    TimedOut = true;
                    // A timeout is scored like a wrong check; Record keeps the row as it stood in
                    // Given before sorting it.
                    Record(right: false);
                }
                break;
            }
            case Step.Wrong:
            {
                RingRow(seconds);
                // Unlike Right, a wrong row waits on the timer, which only EndAnswerPause zeroes,
                // not on the whole row having rung.
                if (_timer <= 0) Next();
                break;
            }
            case Step.Right:
            {
                RingRow(seconds);
                // A right row moves on 0.4 seconds after its last bell; with five bells that is
                // 0.30 + 5 x 0.45 + 0.4 = 2.95 seconds.
                if (_clock >= RowSeconds + 0.4) Next();
                break;
            }
        }
    }

    /// <summary>
    /// Hits a bell. The strike is the questioning: the bell rings, and that is the
    /// only way to tell one from another.
    /// </summary>
    public bool Ring(int place)
    {
        // Taps outside the row, or outside sorting, are ignored and rung nothing.
        if (State != MiniGameState.Playing || Current != Step.Sorting || place < 0 || place >= _order.Count) return false;
        Picked = place;
        Strike(place);
        return true;
    }

    /// <summary>
    /// Moves the bell the hand has one place along, swapping it with its neighbour.
    /// </summary>
    public bool Shift(int direction)
    {
        // Only the sign of direction counts, so a move is always a single place.
        if (State != MiniGameState.Playing || Current != Step.Sorting || Picked < 0 || direction == 0) return false;
        int place = Picked + Math.Sign(direction);
        // Moving past either end does nothing and keeps the hand where it was.
        if (place < 0 || place >= _order.Count) return false;
        (_order[Picked], _order[place]) = (_order[place], _order[Picked]);
        Picked = place;
        return true;
    }

    /// <summary>Lifts the bell their hand is on, or sets it down again -
    /// returns whether it is now carried.</summary>
    public bool Carry()
    {
        // Nothing can be carried until a bell has been picked by ringing it.
        if (State != MiniGameState.Playing || Current != Step.Sorting || Picked < 0) return false;
        Carrying = !Carrying;
        return true;
    }

    /// <summary>
    /// Turning the dial: a carried bell moves one place along; otherwise the hand moves
    /// to the next bell and rings it. Returns whether anything happened.
    /// </summary>
    public bool Walk(int direction)
    {
        if (direction == 0) return false;
        // With no bell picked the hand starts at the leftmost bell whatever the direction;
        // otherwise it is held inside the row.
        return Carrying ? Shift(direction)
            : Ring(Picked < 0 ? 0 : Math.Max(0, Math.Min(_order.Count - 1, Picked + Math.Sign(direction))));
    }

    /// <summary>Offers the row as it stands. Null when no row is open to be checked.</summary>
    public bool? Check()
    {
        if (State != MiniGameState.Playing || Current != Step.Sorting) return null;
        bool right = InOrder(_order);
        if (!right)
        {
            // The row is kept as given before sorting, so Record's own copy is skipped because
            // Given is no longer empty.
            Given.AddRange(_order);
            _order.Sort();
        }
        Record(right);
        return right;
    }

    public MiniGameScore GetScore()
    {
        int answered = _finder!.Step;
        return new MiniGameScore(
            answered == 0 ? 0 : (double)_finder.Correct / answered,
            answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1);
    }

    /// <summary>Every bell must be no lower than the one before it - equal is allowed.</summary>
    public static bool InOrder(IReadOnlyList<int> notes)
    {
        // Bells of the same note may stand either way round, so a row of equal notes is already in
        // order.
        for (int i = 1; i < notes.Count; i++) if (notes[i] < notes[i - 1]) return false;
        return true;
    }

    /// <summary>Rings a bell: marks it as the last rung and queues its sound.</summary>
    private void Strike(int place)
    {
        Rang = place;
        SinceRang = 0;
        Sounds.Add(_order[place]);
    }

    private void RingRow(double seconds)
    {
        _clock += seconds;
        // Bell n rings 0.30 + n x 0.45 seconds in; a long frame can ring several in one tick, in
        // order.
        while (_rung < _order.Count && _clock >= 0.30 + _rung * RingSeconds)
        {
            Strike(_rung);
            _rung++;
        }
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // Reached with an empty Given only by a timeout, since a wrong Check fills it first.
        if (!right && Given.Count == 0)
        {
            Given.AddRange(_order);
            _order.Sort();
        }
        Picked = -1;
        Carrying = false;
        Rang = -1;
        _clock = 0;
        _rung = 0;
        // Nothing counts this down; Tick's Wrong step waits for EndAnswerPause to zero it.
        _timer = 1.0;
    }

    private void Next()
    {
        if (_finder!.IsDone)
        {
            Finish(_finder.Correct >= _passCorrect);
            return;
        }
        NewRound();
        Sort();
    }

    private void NewRound()
    {
        Round = _maker!.Make(_finder!.Level, _random!);
        // A single bell would always be in order, so such a row is refused outright.
        if (Round.Notes.Count < 2) throw new InvalidOperationException("A row needs two bells.");
        _order.Clear();
        _order.AddRange(Round.Notes);
        // Cleared per round, so Given only ever holds the last wrong row.
        Given.Clear();
        Picked = -1;
        Carrying = false;
        Rang = -1;
        TimedOut = false;
    }

    private void Sort()
    {
        Current = Step.Sorting;
        TimeLimit = Squeeze.Clocked(_finder!.Level, _maxLevel)
            ? Math.Max(LeastClock, Squeeze.Answer(TopClock, _finder.Pressure)) : 0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
