using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Trios;

/// <summary>
/// Trios - a 4x5 board on which the learner may swap any two neighbouring cards. Three
/// in a line of one family score them and the board caves in, every card above them
/// sliding down. It is scored by limit rather than by accuracy (see <see cref="LimitFinder"/>).
/// </summary>
public sealed class TriosGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    public const int Columns = 4;
    public const int Rows = 5;
    /// <summary>
    /// Cells are numbered row by row: cell = x + y * Columns, so 4 columns by 5 rows gives cells
    /// 0..19, and cell 6 is column 2 of row 1.
    /// </summary>
    public const int Cells = Columns * Rows;

    public const double RightPause = 1.2;
    private const double TopClock = 40d;
    private const double LeastClock = 20d;

    public enum Step { Waiting, Swapping, Right, Wrong, Done }

    /// <summary>The family on each cell; -1 in a cell that has just emptied and not yet fallen in.</summary>
    private readonly int[] _family = new int[Cells];
    private readonly string[] _label = new string[Cells];

    private readonly TriosMaker _maker;
    private MiniGameSetup? _setup;
    private Random? _random;
    private LimitFinder _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public int Picked { get; private set; } = -1;
    public List<int> Trio { get; } = new();
    public int SlipA { get; private set; } = -1;
    public int SlipB { get; private set; } = -1;
    /// <summary>A swap that would have made a line, for the answer-pause.</summary>
    public int HintA { get; private set; } = -1;
    public int HintB { get; private set; } = -1;

    public TriosGame(string kind, TriosMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;

    public IReadOnlyList<string> Labels => _label;
    public IReadOnlyList<int> Families => _family;
    public int Cursor { get; private set; }
    public string? TrioName { get; private set; }
    /// <summary>The name of each family on the board, so the learner is shown what to look for.</summary>
    public List<string> FamilyNames
    {
        get
        {
            var families = new List<string>();
            for (var family = 0; family < FamiliesOnBoard(); family++) families.Add(_maker.Name(family));
            return families;
        }
    }
    public bool TimedOut { get; private set; }
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    /// <summary>Why ours is right, on a slip; the label and family of each side of the swap.</summary>
    public string? WhyKey => Current != Step.Wrong || SlipA < 0 ? null : "q.why.trios";
    public string[]? WhyArgs => WhyKey == null
        ? null
        : new[] { _label[SlipA], _maker.Name(_family[SlipA]), _label[SlipB], _maker.Name(_family[SlipB]) };

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }
    /// <inheritdoc cref="IStepRun.EndAnswerPause"/>
    public void EndAnswerPause()
    {
        // Tick leaves the wrong pause only once the timer is at or below zero and never counts it
        // down there, so the pause lasts until this is called.
        if (ShowingAnswer) _timer = 0d;
    }
    /// <summary>
    /// Counts the step being played as the next one, except during the right or wrong pause where
    /// the answered step is already counted; capped at the total so the last pause never shows one
    /// past the end.
    /// </summary>
    public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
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
        // The setting is clamped to 1..the maker's level count, defaulting to the highest.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
        var steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark can never exceed the number of steps, or the round could not be passed.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));

        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // A board is drawn at once so there is something to show before the game starts.
        NewBoard();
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

    public static bool Neighbours(int a, int b)
    {
        if (a < 0 || b < 0 || a >= Cells || b >= Cells) return false;
        // Manhattan distance from column and row, so cells at the end of one row and the start of
        // the next (3 and 4) are not neighbours.
        var distance = Math.Abs(a % Columns - b % Columns) + Math.Abs(a / Columns - b / Columns);
        return distance == 1;
    }

    /// <summary>Touching a card picks it up; touching another neighbour swaps the two.</summary>
    public bool? Pick(int cell)
    {
        if (State != MiniGameState.Playing || Current != Step.Swapping) return null;
        if (cell < 0 || cell >= Cells) return null;

        Cursor = cell;
        // Touching the picked card again puts it down.
        if (Picked == cell) { Picked = -1; return null; }
        // A non-neighbour touch falls through and picks the new card instead.
        if (Picked >= 0 && Neighbours(Picked, cell)) return Swap(Picked, cell);

        Picked = cell;
        return null;
    }

    /// <summary>The keyboard way: moves the cursor, and swaps once one is picked up.</summary>
    public bool? Go(int dx, int dy)
    {
        if (State != MiniGameState.Playing || Current != Step.Swapping || dx == 0 && dy == 0) return null;

        var from = Picked >= 0 ? Picked : Cursor;
        var x = from % Columns + Math.Sign(dx);
        // Only one axis moves per call; a horizontal step wins when both are given, so diagonal
        // moves never happen.
        var y = from / Columns + (dx != 0 ? 0 : Math.Sign(dy));
        if (x < 0 || x >= Columns || y < 0 || y >= Rows) return null;

        var to = x + y * Columns;
        if (Picked >= 0) return Swap(Picked, to);

        Cursor = to;
        return null;
    }

    /// <summary>The learner's fingers: pick the card under the cursor up, or let it go.</summary>
    public void PickCursor() => Pick(Cursor);
    public void LetGo() { if (State == MiniGameState.Playing && Current == Step.Swapping) Picked = -1; }

    public bool? Swap(int a, int b)
    {
        if (State != MiniGameState.Playing || Current != Step.Swapping || !Neighbours(a, b)) return null;

        Exchange(a, b);
        var line = Line(a);
        // Either moved card may be the one that completed a line; a's line is kept when it has
        // three or more.
        if (line.Count < 3) line = Line(b);
        Picked = -1;

        if (line.Count >= 3)
        {
            Cursor = b;
            Trio.Clear();
            Trio.AddRange(line);
            TrioName = _maker.Name(_family[line[0]]);
            Record(true);
            return true;
        }

        // A swap that makes no line is undone, so the board after a slip is the board before it.
        Exchange(a, b);
        SlipA = a;
        SlipB = b;
        Record(false);
        return false;
    }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;
        switch (Current)
        {
            case Step.Swapping:
                // A zero limit means the level is not clocked and the step waits for ever.
                if (TimeLimit <= 0d) return;
                TimeLeft = Math.Max(0d, TimeLeft - seconds);
                if (TimeLeft <= 0d)
                {
                    TimedOut = true;
                    Picked = -1;
                    Record(false);
                }
                break;
            case Step.Wrong:
                if (_timer <= 0d) Next();
                break;
            case Step.Right:
                _timer -= seconds;
                if (_timer <= 0d) Next();
                break;
        }
    }

    public MiniGameScore GetScore()
    {
        var answered = _finder.Step;
        return new MiniGameScore(
            answered == 0 ? 0d : (double)_finder.Correct / answered,
            answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1d);
    }

    /// <summary>Any swap that would have made a line, for the answer-pause; the board is made with one.</summary>
    public bool FindSwap(out int a, out int b)
    {
        for (a = 0; a < Cells; a++)
            foreach (var step in new[] { 1, Columns })
            {
                b = a + step;
                if (!Neighbours(a, b)) continue;

                // The board is exchanged and put back, so it is unchanged on return.
                Exchange(a, b);
                var made = Line(a).Count >= 3 || Line(b).Count >= 3;
                Exchange(a, b);
                if (made) return true;
            }

        a = b = -1;
        return false;
    }

    /// <summary>Whether any line of 3 or more stands on the board right now.</summary>
    public bool HasTrio()
    {
        for (var cell = 0; cell < Cells; cell++)
            if (Line(cell).Count >= 3) return true;
        return false;
    }

    private void Exchange(int a, int b)
    {
        (_family[a], _family[b]) = (_family[b], _family[a]);
        (_label[a], _label[b]) = (_label[b], _label[a]);
    }

    /// <summary>Cells in the longest straight line of one family through this one.</summary>
    private List<int> Line(int cell)
    {
        var best = new List<int>();
        foreach (var step in new[] { 1, Columns })
        {
            var through = new List<int> { cell };
            for (var direction = -1; direction <= 1; direction += 2)
            {
                var at = cell;
                while (true)
                {
                    var next = at + direction * step;
                    // The walk stops at the board edge, at a row wrap, at another family, and at
                    // once when this cell is empty (-1), so empty cells never make a line.
                    if (next < 0 || next >= Cells || !Neighbours(at, next) || _family[next] != _family[cell] || _family[cell] < 0)
                        break;
                    through.Add(next);
                    at = next;
                }
            }
            // Only one direction is kept: the longer of the row and the column, the row on a tie.
            if (through.Count > best.Count) best = through;
        }

        best.Sort();
        return best;
    }

    /// <summary>Scores an answer, and on a slip finds a swap that would have worked to show.</summary>
    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // The wrong pause timer is set but never counted down; EndAnswerPause ends it.
        _timer = right ? RightPause : 1d;
        if (!right && FindSwap(out var a, out var b)) { HintA = a; HintB = b; }
    }

    private void Next()
    {
        if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }

        // Only a right answer leaves a trio to remove; after a slip the board stays as it was.
        if (Trio.Count > 0) Collapse();
        Begin();
    }

    private void Begin()
    {
        Current = Step.Swapping;
        Trio.Clear();
        TrioName = null;
        HintA = HintB = SlipA = SlipB = -1;
        TimedOut = false;
        Picked = -1;
        // A board with no move, a line already standing, or not the number of families
        // the level wants is drawn anew.
        if (!FindSwap(out _, out _) || HasTrio() || FamiliesOnBoard() != _maker.Families(_finder.Level)) NewBoard();
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Math.Max(LeastClock, Squeeze.Answer(TopClock, _finder.Pressure)) : 0d;
        TimeLeft = TimeLimit;
    }

    /// <summary>How many families the board holds.</summary>
    private int FamiliesOnBoard()
    {
        var count = 0;
        // Families are taken as 0..n-1, so the count is one more than the highest family present,
        // not the number of distinct ones.
        foreach (var family in _family) count = Math.Max(count, family + 1);
        return count;
    }

    /// <summary>The trio vanishes and every card above it slides down. Sixty tries at a board with a move on it and no line standing, then a new one.</summary>
    private void Collapse()
    {
        // A copy of the board before the cave-in lets every try start from the same cards.
        var families = (int[])_family.Clone();
        var labels = (string[])_label.Clone();

        for (var spin = 0; spin < 60; spin++)
        {
            Array.Copy(families, _family, Cells);
            Array.Copy(labels, _label, Cells);
            foreach (var cell in Trio) _family[cell] = -1;

            for (var x = 0; x < Columns; x++)
            {
                // Cards are packed down from the bottom row; low is the next row to fill, and the
                // rows above it are emptied afterwards.
                var low = Rows - 1;
                for (var y = Rows - 1; y >= 0; y--)
                {
                    var at = x + y * Columns;
                    if (_family[at] < 0) continue;

                    var down = x + low * Columns;
                    _family[down] = _family[at];
                    _label[down] = _label[at];
                    low--;
                }
                for (; low >= 0; low--) _family[x + low * Columns] = -1;
            }

            var kinds = _maker.Families(_finder.Level);
            var placed = true;
            // Gaps are filled from the last cell back, so the bottom rows are settled before the
            // ones above them; one cell that cannot be filled ends the try.
            for (var cell = Cells - 1; cell >= 0 && placed; cell--)
                if (_family[cell] < 0) placed = Place(cell, kinds);

            if (placed && !HasTrio() && FindSwap(out _, out _)) return;
        }

        NewBoard();
    }

    /// <summary>Fills a cell with a thing none of its neighbours could make a line with.</summary>
    private bool Place(int cell, int families)
    {
        var random = _random!;
        var start = random.Next(families);
        for (var offset = 0; offset < families; offset++)
        {
            _family[cell] = (start + offset) % families;
            // A family that would stand in a line of three is passed over, so newly placed cards
            // never make a line on their own.
            if (Line(cell).Count >= 3) continue;

            // Labels already on the board are passed to the maker so it can avoid handing out a
            // repeat.
            var used = new List<string>();
            for (var other = 0; other < Cells; other++)
                if (other != cell && _family[other] >= 0 && _label[other] != null) used.Add(_label[other]!);
            _label[cell] = _maker.Thing(_family[cell], random, used);
            return true;
        }

        _family[cell] = -1;
        return false;
    }

    private void NewBoard()
    {
        // At least two families, so the board is never all one family.
        var wanted = Math.Max(2, _maker.Families(_finder.Level));
        for (var spin = 0; spin < 400; spin++)
        {
            for (var cell = 0; cell < Cells; cell++) { _family[cell] = -1; _label[cell] = null; }

            var placed = true;
            for (var cell = 0; cell < Cells && placed; cell++) placed = Place(cell, wanted);

            // After 400 tries the last board is kept even if it fails these checks.
            if (placed && !HasTrio() && FindSwap(out _, out _) && FamiliesOnBoard() == wanted) break;
        }

        // The cursor starts on column 1 of row 1, off the edge.
        Cursor = Columns + 1;
        Picked = -1;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
