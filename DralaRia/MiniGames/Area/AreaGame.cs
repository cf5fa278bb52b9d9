using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Area;

/// <summary>
/// Draw a rectangle on squared paper that has the asked-for area or perimeter.
/// </summary>
public sealed class AreaGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public enum Step { Waiting, Painting, Right, Wrong, Done }

    /// <summary>
    /// Seconds the result stays up; a wrong answer gets longer so its why can be read.
    /// </summary>
    public const double RightPause = 1.2;
    public const double WrongPause = 3.5;

    /// <summary>The clock a task starts from before it is squeezed.</summary>
    public const double TopClock = 40;

    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder? _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public AreaGame(string kind)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }
    public AreaTask? Task { get; private set; }

    /// <summary>The square the cursor is on.</summary>
    public int CursorX { get; private set; }
    public int CursorY { get; private set; }

    /// <summary>Where the first corner was put down - -1 when the square is not started,
    /// so the one-corner state is expressible and painting never happens by accident.</summary>
    public int CornerX { get; private set; } = -1;
    public int CornerY { get; private set; } = -1;
    public bool HasCorner => CornerX >= 0;

    public int LeftSide => HasCorner ? Math.Min(CornerX, CursorX) : CursorX;
    public int TopSide => HasCorner ? Math.Min(CornerY, CursorY) : CursorY;
    /// <summary>
    /// Both corners count, so corners at columns 2 and 5 make a width of 4; with no corner the size
    /// is one square.
    /// </summary>
    public int PaintWidth => HasCorner ? Math.Abs(CornerX - CursorX) + 1 : 1;
    public int PaintHeight => HasCorner ? Math.Abs(CornerY - CursorY) + 1 : 1;

    /// <summary>Whether the square the two corners mark is entirely clear of paint - a
    /// stain is something to paint around, not through.</summary>
    public bool CanPaint => Painting && HasCorner
        && Task!.Free(LeftSide, TopSide, PaintWidth, PaintHeight);

    /// <summary>How long the child has to draw the rectangle. Zero means there is no
    /// clock.</summary>
    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }
    public bool TimedOut { get; private set; }

    /// <summary>True while the pause after a wrong answer is on.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing
        && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        // Skips only the wrong-answer pause; the shorter right pause always runs out.
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>
    /// Why the child was wrong, said on screen.
    /// Null when they were right.
    /// </summary>
    public string? WhyKey => Current != Step.Wrong || Task == null ? null
        : TimedOut ? "q.why.area.example"
        : Task.Area != 0 ? Task.Perimeter != 0 ? "q.why.area.both" : "q.why.area.squares"
        : "q.why.area.round";

    /// <summary>The drawn width and height, what they make, what was asked, then the
    /// rectangle's own width and height - or only those last two when time ran out.</summary>
    public string[] WhyArgs
    {
        get
        {
            if (Task == null) return [];
            int w = PaintWidth, h = PaintHeight;
            string width = Task.Width.ToString(), height = Task.Height.ToString();
            if (TimedOut) return [width, height];
            // Only the perimeter was asked, so the drawn perimeter is given: 3 by 2 makes 10.
            if (Task.Area == 0)
                return [w.ToString(), h.ToString(), (2 * (w + h)).ToString(),
                    Task.Perimeter.ToString(), width, height];
            if (Task.Perimeter == 0)
                return [w.ToString(), h.ToString(), (w * h).ToString(),
                    Task.Area.ToString(), width, height];
            return [w.ToString(), h.ToString(), (w * h).ToString(), (2 * (w + h)).ToString(),
                Task.Area.ToString(), Task.Perimeter.ToString(), width, height];
        }
    }

    /// <summary>
    /// Unlike bells, the answered round is not held back, so during the pause the next round's
    /// number shows.
    /// </summary>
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
        _maxLevel = setup.GetInt("maxLevel", AreaMaker.Levels, 1, AreaMaker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 8, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 4, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps, _setup.GetInt("searchSteps", 4, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // Cleared so NewTask has no earlier task to avoid repeating after a reset.
        Task = null;
        NewTask();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        // The clock was already set in NewTask during ResetGame, but only counts down once
        // playing.
        Current = Step.Painting;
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

    private bool Painting => State == MiniGameState.Playing && Current == Step.Painting;

    public bool MoveCursor(int dx, int dy)
    {
        if (!Painting) return false;
        int nx = Math.Max(0, Math.Min(Task!.Columns - 1, CursorX + dx));
        int ny = Math.Max(0, Math.Min(Task.Rows - 1, CursorY + dy));
        // A move pressed against the edge of the paper reports that nothing moved.
        if (nx == CursorX && ny == CursorY) return false;
        CursorX = nx;
        CursorY = ny;
        return true;
    }

    /// <summary>Where the child touched - moves to that square; if it is clear and the
    /// square is not begun, that square is the first corner, and otherwise it is the far
    /// corner of the square being drawn.</summary>
    public bool TapSquare(int x, int y)
    {
        if (!Painting || x < 0 || y < 0 || x >= Task!.Columns || y >= Task.Rows) return false;
        CursorX = x;
        CursorY = y;
        // With a corner down a tap only moves the far corner; it never paints.
        return HasCorner || MarkCorner();
    }

    /// <summary>Puts down the first corner - the child marks one square clear of the
    /// paint, and then moves the cursor to the far one.</summary>
    public bool MarkCorner()
    {
        // A first corner cannot go on a stained square.
        if (!Painting || HasCorner || Task!.Stained(CursorX, CursorY)) return false;
        CornerX = CursorX;
        CornerY = CursorY;
        return true;
    }

    /// <summary>One press: puts down the first corner, or paints what the two of them
    /// mark - the same key serves both.</summary>
    public bool Use() => HasCorner ? Paint() : MarkCorner();

    /// <summary>Lifts the pen - the first corner is dropped so the child can start the
    /// drawing again. False if no corner was down.</summary>
    public bool Release()
    {
        if (!Painting || !HasCorner) return false;
        CornerX = -1;
        CornerY = -1;
        return true;
    }

    /// <summary>
    /// Paints the rectangle the corner and the cursor mark, and scores whether it fits.
    /// </summary>
    public bool Paint()
    {
        if (!CanPaint) return false;
        // Paint is refused unless the whole rectangle is clear, so stains never count as a wrong
        // answer.
        Record(Task!.Fits(PaintWidth, PaintHeight));
        return true;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Painting:
            {
                if (TimeLimit <= 0) break;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                if (TimeLeft <= 0)
                {
                    TimedOut = true;
                    Record(right: false);
                }
                break;
            }
            case Step.Right:
            case Step.Wrong:
            {
                _timer -= seconds;
                if (_timer > 0) break;
                // The last answer's pause runs in full before the game finishes.
                if (_finder!.IsDone) Finish(_finder.Correct >= _passCorrect);
                else
                {
                    NewTask();
                    // Set after NewTask, which has already reset the corner and the clock.
                    Current = Step.Painting;
                }
                break;
            }
        }
    }

    public MiniGameScore GetScore()
    {
        int answered = _finder!.Step;
        return new MiniGameScore(
            answered == 0 ? 0 : (double)_finder.Correct / answered,
            answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1);
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
    }

    private void NewTask()
    {
        // The previous task is passed so the new one is not asked with the same measures.
        Task = AreaMaker.Make(_finder!.Level, _random!, Task);
        CursorX = Task.Columns / 2;
        CursorY = Task.Rows / 2;
        // When the middle square is stained, the first clear square row by row is taken instead;
        // if all were stained the cursor stays on the last square checked.
        for (int i = 0; i < Task.Columns * Task.Rows && Task.Stained(CursorX, CursorY); i++)
        {
            CursorX = i % Task.Columns;
            CursorY = i / Task.Columns;
        }
        CornerX = -1;
        CornerY = -1;
        TimedOut = false;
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
