using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Frog;

/// <summary>
///     A listening game: the frog's pad and the fly's pad sound, and the child hops to the
///     fly's pad, with a few tries. At higher levels a clock runs, squeezed by pressure.
/// </summary>
public sealed class FrogGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>The moment the game is in.</summary>
    public enum Step
    {
        /// <summary>Before any round.</summary>
        Waiting,

        /// <summary>Listening to the pads; every pad a frog may hop on is a button.</summary>
        Hopping,

        /// <summary>The frog found the fly; its song is playing.</summary>
        Right,

        /// <summary>The frog settled on the wrong pad; its song is playing.</summary>
        Wrong,

        /// <summary>Game over.</summary>
        Done
    }

    /// <summary>Seconds between the frog's pad and the fly's, and between the two of them.</summary>
    public const double NoteGap = 0.7;

    /// <summary>The clock with no pressure on it, before it is squeezed.</summary>
    private const double TopClock = 30.0;

    /// <summary>The shortest the clock ever gets.</summary>
    private const double LeastClock = 15.0;

    /// <summary>Which pads are out there and which one is the fly's.</summary>
    private readonly FrogMaker _maker;

    /// <summary>
    /// Set by Initialize; every other entry point relies on it being non-null, and ResetGame throws
    /// while it is still unset.
    /// </summary>
    private MiniGameSetup _setup;
    private Random _random;
    private LimitFinder _finder;
    private int _passCorrect;
    private int _maxLevel;
    /// <summary>
    /// Right pause counts down from 1.2 seconds; in the wrong moment it only waits for
    /// EndAnswerPause to zero it.
    /// </summary>
    private double _timer;

    /// <summary>When each queued pad is due to sing.</summary>
    private readonly List<double> _dueAt = new List<double>();

    /// <summary>Which pads are due to sing.</summary>
    private readonly List<int> _dueNote = new List<int>();

    /// <summary>Seconds since the queued pads began counting.</summary>
    private double _clock;

    /// <summary>
    /// Both arguments are required; a null either way throws at once, so the game is never half
    /// built.
    /// </summary>
    public FrogGame(string kind, FrogMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    /// <summary>Which game this is.</summary>
    public string Kind { get; }

    public MiniGameState State { get; private set; }

    /// <summary>Whether the level reached the pass mark.</summary>
    public bool Passed { get; private set; }

    /// <summary>The moment the game is in.</summary>
    public Step Current { get; private set; }

    /// <summary>The round being played.</summary>
    public FrogRound Round { get; private set; }

    /// <summary>The pad the frog last hopped to; -1 before any hop.</summary>
    public int Hopped { get; private set; } = -1;

    /// <summary>The pad that sang last; -1 before any.</summary>
    public int Sang { get; private set; } = -1;

    /// <summary>
    /// One flag per pad of the current round, rebuilt by NewRound to match Round.Notes.Count.
    /// </summary>
    private readonly List<bool> _tried = new List<bool>();

    /// <summary>Which pads the frog has already tried this round.</summary>
    public IReadOnlyList<bool> Tried => _tried;

    /// <summary>Wrong hops left this round.</summary>
    public int TriesLeft { get; private set; }

    /// <summary>The pad the eyes rest on; a jump lands here.</summary>
    public int Cursor { get; private set; }

    /// <summary>Seconds since the frog hopped.</summary>
    public double SinceHop { get; private set; }

    /// <summary>Seconds since a pad sang.</summary>
    public double SinceSang { get; private set; }

    /// <summary>
    /// Cleared at the start of every Tick, so it holds only what sang during the latest step or a
    /// Hop made since.
    /// </summary>
    private readonly List<int> _sounds = new List<int>();

    /// <summary>The pads that sounded on the last step.</summary>
    public List<int> Sounds => _sounds;

    /// <summary>Whether the frog is still sounding.</summary>
    public bool Sounding => _dueAt.Count > 0;

    /// <summary>Whether the clock ran out this round.</summary>
    public bool TimedOut { get; private set; }

    /// <summary>
    ///     Whether the frog has settled on the wrong pad and its sound is done: nothing is
    ///     asked until the pause lets go.
    /// </summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong && !Sounding;

    /// <summary>Lets go of the wrong-pad pause.</summary>
    public void EndAnswerPause()
    {
        // Only zeroes the timer; Tick still waits for the replayed pads to finish before moving
        // on.
        if (State == MiniGameState.Playing && Current == Step.Wrong) _timer = 0.0;
    }

    /// <summary>How far apart the frog's pad and the fly's stand.</summary>
    public int Far => Round == null ? 0 : Math.Abs(Round.Target - Round.Start);

    /// <summary>The explanation of a missed round: a single step or a wider leap.</summary>
    public string WhyKey =>
        Current != Step.Wrong || Round == null ? null :
        Far == 1 ? "q.why.frog.step" : "q.why.frog.leap";

    /// <summary>How far the fly's pad was from the frog's.</summary>
    public string[] WhyArgs => WhyKey == null ? null : new[] { Far.ToString() };

    /// <summary>Seconds to hear all the pads and hop; 0 gives no clock.</summary>
    public double TimeLimit { get; private set; }

    /// <summary>Seconds left to hear the pads and hop.</summary>
    public double TimeLeft { get; private set; }

    /// <inheritdoc />
    public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1),
        _finder.TotalSteps);

    /// <inheritdoc />
    public int Steps => _finder.TotalSteps;

    /// <inheritdoc />
    public int StepsAnswered => _finder.Step;

    /// <inheritdoc />
    public int CorrectSteps => _finder.Correct;

    /// <inheritdoc />
    public int PassCorrect => _passCorrect;

    /// <inheritdoc />
    public int Level => _finder.Level;

    /// <summary>Difficulty from 0 to 100.</summary>
    public int Pressure => _finder.Pressure;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // Clamped to 1 through the maker's level count, so a setup can lower the ceiling but never
        // raise it.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

        int steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark can never exceed the step count: with 4 steps and passCorrect 5, it
        // becomes 4.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(
            _setup,
            1,
            _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first pond is built here but stays silent until StartGame calls Listen.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;

        State = MiniGameState.Playing;
        Listen();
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
        // Abandoning always counts as a fail, even mid-round with enough right answers.
        if (State != MiniGameState.Finished) Finish(false);
    }

    public void Tick(double seconds)
    {
        // Cleared before the state check, so a paused game reports no sounds rather than stale
        // ones.
        _sounds.Clear();
        if (State != MiniGameState.Playing) return;

        SinceHop += seconds;
        SinceSang += seconds;
        // Taken before the queue is drained, so the tick that plays the fly's note still does not
        // count against the clock.
        bool wasSounding = Sounding;
        _clock += seconds;
        // Each queued pad fires once its time has passed; a long tick can fire several in order.
        while (_dueAt.Count > 0 && _clock >= _dueAt[0])
        {
            Sing(_dueNote[0]);
            _dueAt.RemoveAt(0);
            _dueNote.RemoveAt(0);
        }

        switch (Current)
        {
            case Step.Hopping:
                // The clock waits while the pads are still sounding.
                if (TimeLimit <= 0.0 || wasSounding) return;

                TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                if (TimeLeft <= 0.0)
                {
                    TimedOut = true;
                    Record(false);
                }

                break;

            // _timer is never counted down here, so only EndAnswerPause can end this pause.
            case Step.Wrong:
                // The pick of the fly's pad holds the answer until the child lets go of it.
                if (!Sounding && _timer <= 0.0) Next();
                break;

            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0.0) Next();
                break;
        }
    }

    /// <summary>
    ///     Sends the frog to this pad if it's one it can still be: a pad that's out of
    ///     range, or one it's already tried, does nothing and gives null. True if it
    ///     reached the fly's pad.
    /// </summary>
    public bool? Hop(int pad)
    {
        if (State != MiniGameState.Playing || Current != Step.Hopping || Sounding || Round == null) return null;
        // The frog's own pad and pads already tried are refused, so a pad never costs two tries.
        if (pad < 0 || pad >= Round.Notes.Count || pad == Round.Start || _tried[pad]) return null;

        Cursor = pad;
        Hopped = pad;
        SinceHop = 0.0;
        Sing(Round.Notes[pad]);

        if (pad == Round.Target)
        {
            Record(true);
            return true;
        }

        // The fly's pad is never marked, since a right hop returns before this.
        _tried[pad] = true;
        TriesLeft--;
        // Record(false) here ends the round; Tries of 3 allows two wrong hops with their replay,
        // then the third closes it.
        if (TriesLeft <= 0)
        {
            Record(false);
        }
        else
        {
            // A wrong pad: the fly's note sounds again after it, so the two can be
            // told apart.
            _clock = 0.0;
            Due(NoteGap, Round.Notes[Round.Target]);
        }

        return false;
    }

    /// <summary>Moves the eyes along the pond; the frog stays where it hopped. False at the edge or after the round.</summary>
    public bool Move(int direction)
    {
        if (State != MiniGameState.Playing || Current != Step.Hopping || Round == null || direction == 0) return false;

        // Only the sign of direction counts, so the eyes move one pad at a time and stop at either
        // end.
        int pad = Math.Max(0, Math.Min(Round.Notes.Count - 1, Cursor + Math.Sign(direction)));
        if (pad == Cursor) return false;

        Cursor = pad;
        return true;
    }

    /// <summary>Hops to wherever the eyes are.</summary>
    public bool? HopCursor() => Hop(Cursor);

    /// <summary>Sounds the two pads again, the frog's first; the round's own clock carries on.</summary>
    public bool HearAgain()
    {
        // Refused while sounding, so the queue never holds two overlapping replays.
        if (State != MiniGameState.Playing || Current != Step.Hopping || Sounding || Round == null) return false;

        _clock = 0.0;
        Due(0.1, Round.Notes[Round.Start]);
        Due(0.1 + NoteGap, Round.Notes[Round.Target]);
        return true;
    }

    /// <summary>Accuracy over the steps answered, with the level reached as a share.</summary>
    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        double accuracy = steps == 0 ? 0.0 : (double)_finder.Correct / steps;
        // Misses are steps minus correct; -1 for the level share marks that nothing has been
        // answered yet.
        return new MiniGameScore(accuracy, steps - _finder.Correct, 0, 0, null,
            steps > 0 ? _finder.LimitShare : -1.0);
    }

    /// <summary>Queues a pad to sing the given seconds after the clock was last reset.</summary>
    private void Due(double at, int note)
    {
        _dueAt.Add(at);
        _dueNote.Add(note);
    }

    /// <summary>Sings a pad: marks it as the last to sing and puts it on the sound list.</summary>
    private void Sing(int note)
    {
        // If two pads share a note, IndexOf reports the first of them.
        Sang = Round.Notes.IndexOf(note);
        SinceSang = 0.0;
        _sounds.Add(note);
    }

    /// <summary>Judges the step once and moves on to the right or wrong moment.</summary>
    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // Any notes still queued are dropped so the replay below starts from a clean queue.
        _dueAt.Clear();
        _dueNote.Clear();
        _clock = 0.0;
        // Used only for the right moment; the wrong moment waits for the child instead.
        _timer = 1.2;

        // On a miss both pads sound again, the frog's first, so the answer can be heard.
        if (!right)
        {
            // The 0.9-second lead lets the wrong hop's own note finish before the replay.
            Due(0.9, Round.Notes[Round.Start]);
            Due(0.9 + NoteGap, Round.Notes[Round.Target]);
        }
    }

    /// <summary>Builds the next pond, or ends the game when the steps are done.</summary>
    private void Next()
    {
        if (_finder.IsDone)
        {
            // Checked before a new pond is built, so the last answer ends the game without an
            // unused round.
            Finish(_finder.Correct >= _passCorrect);
            return;
        }

        NewRound();
        Listen();
    }

    /// <summary>Builds the round's pond; it waits to be heard before the clock starts.</summary>
    private void NewRound()
    {
        Round = _maker.Make(_finder.Level, _random);
        // A pond needs two pads and a fly apart from the frog, or nothing could be hopped to.
        if (Round.Notes.Count < 2 || Round.Target == Round.Start)
        {
            throw new InvalidOperationException("A pond needs a frog and a fly on two pads.");
        }

        _tried.Clear();
        foreach (int ignored in Round.Notes) _tried.Add(false);
        // At least one try always, even if the maker gives zero or less.
        TriesLeft = Math.Max(1, Round.Tries);
        Cursor = Round.Start;
        Hopped = -1;
        Sang = -1;
        TimedOut = false;
        _dueAt.Clear();
        _dueNote.Clear();
    }

    /// <summary>Sounds the two pads, the frog's first, and sets the clock, which only counts once they have sounded.</summary>
    private void Listen()
    {
        Current = Step.Hopping;
        _clock = 0.0;
        Due(0.5, Round.Notes[Round.Start]);
        Due(0.5 + NoteGap, Round.Notes[Round.Target]);
        // Unclocked levels get 0, which Tick treats as no clock. A clocked one never drops below
        // 15 seconds, however high the pressure.
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Math.Max(LeastClock, Squeeze.Answer(TopClock, _finder.Pressure))
            : 0.0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
