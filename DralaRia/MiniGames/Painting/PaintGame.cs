using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Painting;

/// <summary>
/// Building up one image, colour by colour. <para/>
///
/// Per Round the player picks Pots from the palette, one per Part, in the
/// order the Round asks for. A right pick is brushed on; a wrong one ends
/// the Round. When every Part is painted the Round counts as right and the
/// next Round is shown.
/// </summary>
public sealed class PaintGame : IMiniGame, IStepRun, IAnswerPause
{
    /// <summary>How long one Colour takes to be brushed on.</summary>
    public const double BrushSeconds = 0.45;
    /// <summary>How long a right Round stays up before the next is asked.</summary>
    public const double RightPause = 2.0;
    /// <summary>How long a wrong Round stays up before the next is asked.</summary>
    public const double WrongPause = 3.5;

    /// <summary>The clock a timed Level starts from, in seconds.</summary>
    private const double TopClock = 12;

    private readonly PaintMaker _maker;
    private MiniGameSetup _setup;
    private Random _random;
    private LimitFinder _finder;

    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public PaintGame(string kind, PaintMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    /// <summary>Which step a view turns on.</summary>
    public enum Step
    {
        Waiting, Choosing, Brushing, Right, Wrong, Done,
    }
    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }

    /// <summary>The Pots picked so far in this Round, in the order they
    /// were picked.</summary>
    public List<int> Painted { get; } = new List<int>();

    /// <summary>The Pot picked wrongly in this Round; -1 when there was
    /// none.</summary>
    public int Mistake { get; private set; } = -1;

    /// <summary>What to view.</summary>
    public Step Current { get; private set; }

    /// <summary>The Round on screen.</summary>
    public PaintRound Round { get; private set; }

    /// <summary>The Pot the keyboard is over, while one is being chosen.
    /// From 0 to Round.Palette.Length - 1.</summary>
    public int Cursor { get; private set; }

    /// <summary>The Order being worked on (null when there is no Round or
    /// it has no Parts).</summary>
    public PaintOrder Order
    {
        get
        {
            // With no Parts there is no Order to index, so null is returned rather than reading
            // Orders[0].
            if (Round == null || Round.Parts == 0) return null;
            // While Brushing, the Pot just added is the last in Painted, so the Order shown is the
            // one it answered; the Min keeps the index below Parts once every Part is painted.
            int number = Math.Min(
                Current == Step.Brushing ? Painted.Count - 1 : Painted.Count,
                Round.Parts - 1);
            return Round.Orders[number];
        }
    }

    /// <summary>0–1, how far through the Colour being brushed on.</summary>
    public double BrushProgress => Current != Step.Brushing
        ? 1
        : Math.Min(1, 1 - _timer / BrushSeconds);

    /// <summary>True while a wrong Round's answer is shown; see
    /// IAnswerPause.</summary>
    public bool ShowingAnswer =>
        State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        // Setting the timer to zero lets the next Tick move straight on to the next Round or the
        // finish.
        if (ShowingAnswer) _timer = 0;
    }

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    /// <summary>
    /// Capped so the number never passes the total once the last step is answered.
    /// </summary>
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

        // The level cap defaults to, and may not exceed, the maker's own number of levels.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

        int steps = _setup.GetInt("steps", 10, 1, 100);
        // A pass can never ask for more right steps than there are steps.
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
        // A Round is made before StartGame, so Round is never null while a view is waiting.
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Ask();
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

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        switch (Current)
        {
            case Step.Choosing:
                // A zero TimeLimit means this Level is not clocked, so the clock is left alone.
                if (TimeLimit <= 0) return;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                // Running out of time counts as a wrong Round, with Mistake left at -1.
                if (TimeLeft <= 0) Record(false);
                break;

            case Step.Brushing:
                _timer -= seconds;
                if (_timer > 0) return;
                // Only after the last Part's brushing ends does the Round count as right; before
                // that the next Part is asked.
                if (Painted.Count >= Round.Parts) Record(true);
                else Ask();
                break;

            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0) return;
                // Passing needs at least PassCorrect right Rounds over the whole game.
                if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                else { NewRound(); Ask(); }
                break;
        }
    }

    /// <summary>Move the Cursor by one place, the ends held. A no-op outside
    /// Choosing.</summary>
    public void Move(int dx)
    {
        if (State != MiniGameState.Playing || Current != Step.Choosing || dx == 0)
            return;

        // Only the sign of dx is used, so a move is always one place, held to the palette's ends.
        Cursor = Math.Max(0, Math.Min(Round.Palette.Length - 1, Cursor + Math.Sign(dx)));
    }

    /// <summary>Pick the Pot the Cursor is over. True when a choice was
    /// made.</summary>
    public bool PickAtCursor() => Pick(Cursor);

    /// <summary>True when a choice was made; a wrong one ends the Round.</summary>
    public bool Pick(int pot)
    {
        if (State != MiniGameState.Playing || Current != Step.Choosing ||
            pot < 0 || pot >= Round.Palette.Length)
            return false;

        // The Cursor follows a direct pick, so keyboard moves go on from the Pot last picked.
        Cursor = pot;

        // Painted.Count is the index of the Part being asked, because each right pick adds exactly
        // one Pot.
        if (!Round.Orders[Painted.Count].Right.Contains(pot))
        {
            Mistake = pot;
            Record(false);
            return true;
        }

        Painted.Add(pot);
        Current = Step.Brushing;
        _timer = BrushSeconds;
        return true;
    }

    public MiniGameScore GetScore()
    {
        // Exams counts answered Rounds; with none, the share is 0 and limitShare is -1.
        int exams = _finder.Step;
        return new MiniGameScore(
            exams == 0 ? 0.0 : (double)_finder.Correct / exams,
            exams - _finder.Correct,
            hintsUsed: 0,
            repetitions: 0,
            errorTypes: null,
            limitShare: exams > 0 ? _finder.LimitShare : -1.0);
    }

    /// <summary>One Round recorded, right or wrong, to the finder; the next
    /// waits out the pause after.</summary>
    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // A wrong Round stays up longer than a right one so its answer can be seen.
        _timer = right ? RightPause : WrongPause;
    }

    private void NewRound()
    {
        Round = _maker.Make(_finder.Level, _random);
        Painted.Clear();
        // Each Round starts with the Cursor on the middle Pot, for example Pot 2 of five.
        Cursor = Round.Palette.Length / 2;
        Mistake = -1;
    }

    private void Ask()
    {
        Current = Step.Choosing;

        // Clocked Levels start from TopClock and shrink it by the finder's Pressure; others have
        // no limit.
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }
    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
