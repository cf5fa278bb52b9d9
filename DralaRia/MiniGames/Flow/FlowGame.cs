using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Flow;

/// <summary>Flow: join like-colored dots with paths that do not cross.</summary>
public sealed class FlowGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const string Kind = "flow.pairs";
    public const int Levels = 8;
    public const double RightPause = 1.6;
    public const double WrongPause = 3.5;

    /// <summary>
    /// Sizes, PairCounts and RubLimits are indexed by level minus one, so each must hold exactly
    /// Levels entries; every level's size squared must be at least three times its pair count for
    /// Make to fill the board.
    /// </summary>
    private static readonly int[] Sizes = [4, 4, 5, 5, 6, 6, 7, 7];
    private static readonly int[] PairCounts = [3, 4, 4, 5, 5, 6, 6, 7];
    private static readonly int[] RubLimits = [4, 4, 4, 3, 3, 3, 3, 2];
    /// <summary>
    /// Seconds allowed at no pressure; Squeeze.Answer scales it down as pressure rises, and levels
    /// that Squeeze.Clocked rejects get no clock at all.
    /// </summary>
    private const double TopClock = 150.0;

    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder = null!;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;

    /// <summary>Grid side.</summary>
    public int Size { get; private set; }

    /// <summary>How many colours there are to connect.</summary>
    public int Pairs { get; private set; }

    /// <summary>Paths that may still be taken back (erased); erasing with none left counts as wrong.</summary>
    public int RubsLeft { get; private set; }

    /// <summary>The square under the keyboard cursor.</summary>
    public int Cursor { get; private set; }

    public bool TimedOut { get; private set; }
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    /// <summary>
    /// Zeroing the pause timer lets the next Tick move on at once instead of waiting out
    /// WrongPause.
    /// </summary>
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    /// <summary>
    /// A timeout is a wrong step with nothing to explain, so no reason key is offered then.
    /// </summary>
    public string? WhyKey => Current == Step.Wrong && !TimedOut ? "q.why.flow" : null;
    public string[] WhyArgs => Array.Empty<string>();
    /// <summary>The two dot squares of each colour for this level.</summary>
    public int[][] Dots { get; private set; } = [];

    /// <summary>The path drawn so far for each colour, possibly empty.</summary>
    public List<int>[] Paths { get; private set; } = [];

    /// <summary>The full tiling the dots were taken from.</summary>
    public List<int>[] Solution { get; private set; } = [];

    /// <summary>The colour being drawn, or -1.</summary>
    public int Selected { get; private set; } = -1;

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    /// <summary>
    /// Capped so the display never reads one past the last step once all steps are answered.
    /// </summary>
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>The grid size for a level.</summary>
    public static int SizeOf(int level) => Sizes[Math.Max(1, Math.Min(Levels, level)) - 1];

    /// <summary>The number of colours for a level.</summary>
    public static int PairsOf(int level) => PairCounts[Math.Max(1, Math.Min(Levels, level)) - 1];

    /// <summary>How many erasures a level allows.</summary>
    public static int RubsOf(int level) => RubLimits[Math.Max(1, Math.Min(Levels, level)) - 1];

    /// <summary>True when two squares are side by side.</summary>
    public static bool Touching(int size, int a, int b)
    {
        // Squares are numbered row by row, so x is the remainder and y the quotient; on a side of
        // 4, square 6 is (2, 1).
        var (ax, ay) = (a % size, a / size);
        var (bx, by) = (b % size, b / size);
        // Manhattan distance one rules out diagonals and, unlike a plain index difference of one,
        // a wrap from one row's end to the next row's start.
        return Math.Abs(ax - bx) + Math.Abs(ay - by) == 1;
    }

    /// <summary>The colour whose dot is on a square, or -1.</summary>
    public int DotAt(int square)
    {
        for (var c = 0; c < Dots.Length; c++)
            if (Dots[c][0] == square || Dots[c][1] == square)
                return c;

        return -1;
    }

    /// <summary>The path holding a square, or -1.</summary>
    public int PathAt(int square)
    {
        for (var c = 0; c < Paths.Length; c++)
            if (Paths[c].Contains(square))
                return c;

        return -1;
    }

    /// <summary>True once a colour's path runs between its own two dots.</summary>
    public bool Joined(int colour)
    {
        var path = Paths[colour];
        // A lone dot or an empty path is never joined, even though its one square is a dot.
        if (path.Count < 2)
            return false;

        var start = path[0];
        var end = path[^1];
        // The ends must differ, so a path that leaves a dot and comes back to the same dot does
        // not count.
        return start != end
            && (start == Dots[colour][0] || start == Dots[colour][1])
            && (end == Dots[colour][0] || end == Dots[colour][1]);
    }

    public int JoinedCount
    {
        get
        {
            var n = 0;
            for (var c = 0; c < Paths.Length; c++)
                if (Joined(c))
                    n++;

            return n;
        }
    }

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // maxLevel is read once here, so ResetGame keeps it while re-reading the other settings.
        _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null)
            throw new InvalidOperationException("Initialize the game first.");

        var steps = _setup.GetInt("steps", 5, 1, 100);
        // The pass mark is clamped to the step count so passing stays reachable; with steps 2 and
        // passCorrect 3 it becomes 2.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 2, 0, 100), _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first board is built while Ready, so it can be shown before StartGame; the clock
        // only starts in Begin.
        NewBoard();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready)
            return;

        State = MiniGameState.Playing;
        Begin();
    }

    public void PauseGame()
    {
        if (State == MiniGameState.Playing)
            State = MiniGameState.Paused;
    }

    public void ResumeGame()
    {
        if (State == MiniGameState.Paused)
            State = MiniGameState.Playing;
    }

    public void Abandon()
    {
        if (State != MiniGameState.Finished)
            Finish(false);
    }

    /// <summary>Let go of the colour being drawn; its path stays.</summary>
    public void Release()
    {
        if (State == MiniGameState.Playing && Current == Step.Solving)
            Selected = -1;
    }

    /// <summary>Step the cursor one square, extending the selected path when the cursor is on its end.</summary>
    public bool MoveCursor(int dx, int dy)
    {
        if (State != MiniGameState.Playing || Current != Step.Solving)
            return false;

        // Only the sign of each offset is used, so any request moves at most one square per axis.
        var x = Cursor % Size + Math.Sign(dx);
        var y = Cursor / Size + Math.Sign(dy);
        if (dx != 0 && dy != 0)
            y = Cursor / Size;  // no diagonal moves
        if (x < 0 || y < 0 || x >= Size || y >= Size)
            return false;

        var square = y * Size + x;
        if (square == Cursor)
            return false;

        // The path extends only when the cursor sits on the selected path's live end; elsewhere
        // the cursor moves freely over the board.
        if (Selected >= 0 && !Joined(Selected) && Paths[Selected].Count > 0 && Paths[Selected][^1] == Cursor)
        {
            // Drawing: the move extends the path or does not happen.
            if (Paths[Selected].Contains(square) || !Extend(square))
                return false;

            Cursor = square;
            return true;
        }

        Cursor = square;
        return true;
    }

    /// <summary>Act on the current square.</summary>
    public bool Use()
    {
        if (State != MiniGameState.Playing || Current != Step.Solving)
            return false;

        // Using the end of the selected path lets go of it, like Release.
        if (Selected >= 0 && Paths[Selected].Count > 0 && Paths[Selected][^1] == Cursor)
        {
            Selected = -1;
            return true;
        }

        return Tap(Cursor);
    }

    /// <summary>Tap a square of the board.
    ///
    /// With an unjoined colour selected, a square in line with its end extends
    /// that path.  A dot selects its colour when it is a lone start or the
    /// path's unjoined end; otherwise the path restarts from that dot, costing
    /// an erasure if one was drawn.  A square of a path selects that colour,
    /// cutting it back to the square at the cost of an erasure.  Empty squares
    /// are ignored.</summary>
    public bool Tap(int square)
    {
        if (State != MiniGameState.Playing || Current != Step.Solving)
            return false;

        if (square < 0 || square >= Size * Size)
            return false;

        var selected = Selected;
        // Extending is tried before dot and path handling, so a tap in line with the end draws a
        // straight run even across to the other dot.
        if (selected >= 0 && !Joined(selected) && Paths[selected].Count > 0
        && !Paths[selected].Contains(square) && Extend(square))
        {
            Cursor = Paths[selected][^1];
            return true;
        }

        var dot = DotAt(square);
        if (dot >= 0)
        {
            var path = Paths[dot];
            // && binds tighter than ||: either a lone start on this dot, or an unjoined path whose
            // last square is this dot.
            if (path.Count == 1 && path[0] == square || path.Count > 1 && path[^1] == square && !Joined(dot))
            {
                Selected = dot;  // still a single end, or a path that has not joined yet
                Cursor = square;
                return true;
            }

            // A path of more than one square can only restart if an erasure is left; otherwise the
            // tap is spent as a wrong step and the path stays.
            if (path.Count > 1 && !Rub())
                return true;

            path.Clear();
            path.Add(square);
            Selected = dot;
            Cursor = square;
            return true;
        }

        var branch = PathAt(square);
        if (branch < 0)
            return false;

        var cut = Paths[branch].IndexOf(square);
        // Tapping a path's last square selects it without cost; any earlier square drops
        // everything after it.
        if (cut < Paths[branch].Count - 1)
        {
            // Cutting a path back costs an erasure.
            if (!Rub())
                return true;

            Paths[branch].RemoveRange(cut + 1, Paths[branch].Count - cut - 1);
        }

        Selected = branch;
        Cursor = square;
        return true;
    }

    /// <summary>
    /// Spends one erasure; with none left it records a wrong step, which also ends the solving
    /// step.
    /// </summary>
    private bool Rub()
    {
        if (RubsLeft <= 0)
        {
            Record(false);
            return false;
        }

        RubsLeft--;
        return true;
    }

    private bool Extend(int square)
    {
        var path = Paths[Selected];
        var end = path[^1];
        var (ex, ey) = (end % Size, end / Size);
        var (x, y) = (square % Size, square / Size);
        // Only straight runs along one row or column are allowed; a tap off both lines, or on the
        // end itself, does nothing.
        if (ex != x && ey != y || end == square)
            return false;

        var dx = Math.Sign(x - ex);
        var dy = Math.Sign(y - ey);
        // The goal is whichever dot the path did not start from.
        var target = Dots[Selected][0] == path[0] ? Dots[Selected][1] : Dots[Selected][0];
        var run = new List<int>();
        // No bounds check is needed: the run walks toward a square on the board and stops there,
        // at the goal dot, or at the first occupied square.
        for (int cx = ex + dx, cy = ey + dy; ; cx += dx, cy += dy)
        {
            var next = cy * Size + cx;
            if (next == target)
            {
                run.Add(next);  // reaching the other dot ends the run
                break;
            }

            if (DotAt(next) >= 0 || PathAt(next) >= 0)
                return false;  // blocked by a dot or any coloured path

            run.Add(next);
            if (next == square)
                break;  // stop on the square that was tapped
        }

        // The run is added only after the whole line is checked clear, so a blocked run leaves the
        // path unchanged.
        path.AddRange(run);
        if (Joined(Selected))
        {
            Selected = -1;  // a finished colour keeps its line, but it is no longer the drawn one
            // The board counts as solved only when every colour is joined, whatever the solution's
            // own layout.
            if (JoinedCount == Pairs)
                Record(true);
        }

        return true;
    }

    /// <summary>Build a full tiling of the board into paths of at least three squares each.</summary>
    public static List<int>[] Make(int size, int pairs, Random random)
    {
        // A boustrophedon: row 0 left to right, 1 right to left and so on.
        var snake = new List<int>();
        // Consecutive squares of the snake always touch, so any slice of it is a valid path.
        for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
                snake.Add(y * size + (y % 2 == 0 ? x : size - 1 - x));

        if (random.Next(2) == 0)
            for (var i = 0; i < snake.Count; i++)  // mirror on the main diagonal; the snake stays connected
                snake[i] = snake[i] % size * size + snake[i] / size;

        // Each path starts with three squares and the rest are spread at random; on a side of 4
        // with 3 pairs, 7 extra squares are shared out.
        var lengths = new int[pairs];
        for (var c = 0; c < pairs; c++)
            lengths[c] = 3;

        for (var extra = size * size - 3 * pairs; extra > 0; extra--)
            lengths[random.Next(pairs)]++;

        var paths = new List<int>[pairs];
        var offset = 0;
        for (var c = 0; c < pairs; c++)
        {
            paths[c] = snake.GetRange(offset, lengths[c]);
            offset += lengths[c];
        }

        var owner = new int[size * size];
        for (var c = 0; c < pairs; c++)
            foreach (var square in paths[c])
                owner[square] = c;

        // Twelve tries per square reshape the straight slices: a path's end grabs an end square of
        // a touching path.
        for (var step = 0; step < size * size * 12; step++)
        {
            var c = random.Next(pairs);
            var fromEnd = random.Next(2) == 0;
            var end = fromEnd ? paths[c][^1] : paths[c][0];
            var x = end % size;
            // Up and down may fall off the board and are caught by the range check; left and right
            // are marked -1 at row edges so they never wrap.
            int[] cells =
            [
                end - size, end + size,
                x > 0 ? end - 1 : -1,
                x < size - 1 ? end + 1 : -1,
            ];
            var grab = cells[random.Next(4)];
            if (grab < 0 || grab >= size * size)
                continue;

            var other = owner[grab];
            if (other == c || paths[other].Count <= 3)
                continue;  // every path keeps at least three squares

            // Taking only an end keeps the other path in one piece.
            if (paths[other][0] == grab)
                paths[other].RemoveAt(0);
            else if (paths[other][^1] == grab)
                paths[other].RemoveAt(paths[other].Count - 1);
            else
                continue;  // only a path's end can be taken

            // The grabbed square touches the end it is added to, so the path stays connected.
            if (fromEnd)
                paths[c].Add(grab);
            else
                paths[c].Insert(0, grab);

            owner[grab] = c;
        }

        return paths;
    }

    private void NewBoard()
    {
        Size = SizeOf(_finder.Level);
        Pairs = PairsOf(_finder.Level);
        RubsLeft = RubsOf(_finder.Level);
        TimedOut = false;
        Selected = -1;
        Solution = Make(Size, Pairs, _random!);
        Dots = new int[Pairs][];
        Paths = new List<int>[Pairs];
        for (var c = 0; c < Pairs; c++)
        {
            // The dots are the ends of each solution path, so every board has at least one answer.
            Dots[c] = [Solution[c][0], Solution[c][^1]];
            Paths[c] = new List<int>();  // empty until one of this colour's dots is tapped
        }

        // The cursor starts on the first colour's first dot.
        Cursor = Dots[0][0];
    }

    private void Begin()
    {
        Current = Step.Solving;
        // A limit of 0 means no clock, which Tick checks for.
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
        TimeLeft = TimeLimit;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing)
            return;

        if (Current == Step.Solving)
        {
            if (TimeLimit <= 0)
                return;

            TimeLeft = Math.Max(0, TimeLeft - seconds);
            if (TimeLeft <= 0)
            {
                TimedOut = true;
                Record(false);
            }

            return;
        }

        if (Current is not (Step.Right or Step.Wrong))
            return;

        _timer -= seconds;
        if (_timer > 0)
            return;

        // The next board is built after the pause, so the last board stays visible while the right
        // or wrong result shows.
        if (_finder.IsDone)
            Finish(_finder.Correct >= _passCorrect);
        else
        {
            NewBoard();
            Begin();
        }
    }

    public MiniGameScore GetScore()
    {
        var total = _finder.Step;
        // The rate is 0 before any step is answered, and the limit share is -1 to mark it as
        // unknown.
        return new MiniGameScore(total == 0 ? 0 : (double)_finder.Correct / total, total - _finder.Correct, 0, 0, null,
            total > 0 ? _finder.LimitShare : -1.0);
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;
        // Any selection is dropped so input after the result cannot touch the old board.
        Selected = -1;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    public enum Step
    {
        Waiting,
        Solving,
        Right,
        Wrong,
        Done,
    }
}
