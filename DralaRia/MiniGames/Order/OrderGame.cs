using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Order;

public sealed class OrderGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>
    /// How long a right answer stays up: time to look at the finished picture, the
    /// scene, the word.
    /// </summary>
    public const double RightPause = 1;
    public const double StripRightPause = 1.8;

    /// <summary>
    /// How many parts a puzzle shows across.
    /// </summary>
    public const int Columns = 5;

    /// <summary>
    /// How many rows the board has.
    /// </summary>
    public const int Rows = 3;

    /// <summary>The largest strip, in parts.</summary>
    public const int MostStripParts = 8;
    /// <summary>
    /// How long a wrong answer stays up.
    /// </summary>
    public const double WrongPause = 2.6;

    private const double PressureStart = 20;

    private readonly OrderMaker _maker;
    private MiniGameSetup? _setup;
    private Random _random;
    private LimitFinder? _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    public OrderGame(string kind, OrderMaker maker)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        _maker = maker ?? throw new ArgumentNullException(nameof(maker));
    }

    /// <summary>The reason shown after a wrong answer; a steps puzzle names the place the child was at.</summary>
    public string? WhyKey
    {
        get
        {
            // Only a wrong answer has a reason; any other step shows none.
            if (Current != Step.Wrong) return null;
            if (!NamesThePlace) return Puzzle?.WhyKey;
            // No part taken yet means the mistake was on the very first step, so the reason names
            // only that one.
            return Taken.Count != 0 ? "q.why.order.steps.after" : "q.why.order.steps.first";
        }
    }

    /// <summary>The words filled into the reason: the steps before and at the mistake, or the puzzle's own.</summary>
    public string[] WhyArgs
    {
        get
        {
            if (Current != Step.Wrong || !NamesThePlace) return Puzzle?.WhyArgs ?? Array.Empty<string>();
            // Taken.Count is both the number of parts in place and the index of the part that
            // should have come next, so these are the last right step and the missed one.
            if (Taken.Count != 0) return new[] { Bare(Puzzle!.Items[Taken.Count - 1]), Bare(Puzzle.Items[Taken.Count]) };
            return new[] { Bare(Puzzle!.Items[0]) };
        }
    }

    /// <summary>The parts the child has already set in place, in order.</summary>
    public List<int> Taken { get; } = new List<int>();

    /// <summary>Where the child put the wrong part, so the board can show it: -1 until a mistake.</summary>
    public int Mistake { get; private set; } = -1;

    /// <summary>
    /// Only a steps puzzle whose items are plain text names the place; items starting with "order."
    /// are catalogue keys, and the count check keeps Items[Taken.Count] in range.
    /// </summary>
    private bool NamesThePlace => Puzzle != null && Puzzle.Strip && Puzzle.WhyKey == StepsWhy
        && Taken.Count < Puzzle.Items.Count && !Puzzle.Items[0].StartsWith("order.", StringComparison.Ordinal);

    private static string Bare(string step) => step.TrimEnd('.', ' ');

    /// <summary>The ask for setting the steps in place.</summary>
    public const string StepsWhy = "q.why.order.steps";

    public string Kind { get; }
    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }

    /// <summary>True while a wrong answer stays on the board.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    public void EndAnswerPause()
    {
        // Setting the timer to zero lets the next Tick move on at once rather than wait out the
        // wrong pause.
        if (ShowingAnswer) _timer = 0;
    }

    public OrderPuzzle? Puzzle { get; private set; }

    /// <summary>The puzzle's board cell for each item, row by row.</summary>
    public List<int> Cells { get; } = new List<int>();

    /// <summary>The selected item, what a direction key or Return is applied to.</summary>
    public int Selected { get; private set; }

    public double TimeLimit { get; private set; }
    public double TimeLeft { get; private set; }

    /// <summary>
    /// Capped at the total so the last answered step doesn't read as one past the end.
    /// </summary>
    public int StepNumber => Math.Min(_finder!.Step + 1, _finder.TotalSteps);
    public int Steps => _finder!.TotalSteps;
    public int StepsAnswered => _finder!.Step;
    public int CorrectSteps => _finder!.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder!.Level;
    public int Pressure => _finder!.Pressure;
    public bool IsTaken(int item) => Taken.Contains(item);

    /// <summary>
    /// A strip shows its parts in one column; any other game keeps its own grid.
    /// </summary>
    public int BoardColumns => Puzzle != null && Puzzle.Strip ? 1 : Columns;
    /// <summary>
    /// A strip has one row per part, and at least one so an empty puzzle still has a board.
    /// </summary>
    public int BoardRows => Puzzle != null && Puzzle.Strip ? Math.Max(1, Puzzle.Items.Count) : Rows;

    /// <summary>
    /// Rises from 0 to 1 over the last 1.5 seconds of a right answer on a strip; 1.8 seconds of
    /// pause keeps it at zero for the first 0.3.
    /// </summary>
    public double StripLight => Current == Step.Right && Puzzle != null && Puzzle.Strip
        ? Math.Min(1, Math.Max(0, 1 - _timer / 1.5))
        : 0;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The level cap falls between 1 and the maker's own level count, whatever the setup asks.
        _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null)
        {
            throw new InvalidOperationException("Initialize the game first.");
        }

        int steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark can never exceed the number of steps, or the game could never be passed.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // The first puzzle is made here, before StartGame, so the board is ready to show while the
        // game waits.
        NewPuzzle();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing; Begin();
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Paused == State ? MiniGameState.Playing : State; }
    public void Abandon() { if (State != MiniGameState.Finished) Finish(passed: false); }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        switch (Current)
        {
            case Step.Placing:
                // An untimed round has a limit of 0 and never runs out.
                if (TimeLimit <= 0) return;
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                // Running out of time counts as a wrong answer, with the same pause and reason.
                if (TimeLeft <= 0) Record(false);
                break;
            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer <= 0)
                {
                    // The game ends only after the last answer's pause has run, so the child still
                    // sees it.
                    if (_finder!.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }

                    NewPuzzle();
                    Begin();
                }
                break;
        }
    }

    /// <summary>Moves the selection to the nearest cell the puzzle has in that direction, so the child never meets an empty one.</summary>
    public void Move(int dx, int dy)
    {
        if (State != MiniGameState.Playing || Current != Step.Placing || (dx == 0 && dy == 0)) return;

        int from = Cells[Selected];
        int width = BoardColumns;
        // Cells are numbered row by row, so the column is the remainder and the row the quotient
        // by the board width.
        int sx = from % width, sy = from / width;
        int best = -1;
        double bestScore = double.MaxValue;

        for (int i = 0; i < Cells.Count; i++)
        {
            if (i == Selected || IsTaken(i)) continue;
            int dxc = Cells[i] % width - sx;
            int dyc = Cells[i] / width - sy;
            // The projection onto the direction: how far the cell lies that way; zero or less is
            // beside or behind.
            int along = dxc * dx + dyc * dy;

            if (along <= 0) continue;   // the wrong way

            // The cross product gives the sideways distance from the line of the move.
            int aside = Math.Abs(dxc * dy - dyc * dx);
            double score = along + aside * 2.5;   // a diagonal loses to a straight move
            if (score < bestScore) { bestScore = score; best = i; }
        }

        if (best >= 0) Selected = best;
    }

    /// <summary>Puts the selected part in its place, if it's a legal move.</summary>
    public bool? TakeSelected() => Take(Selected);

    /// <summary>Puts a part in place; wrong ones stay where they were.</summary>
    public bool? Take(int item)
    {
        if (State != MiniGameState.Playing || Current != Step.Placing
            || item < 0 || item >= Puzzle!.Items.Count || IsTaken(item)) return null;

        // The right part is always the one whose index equals the count already taken, since items
        // are listed in the answer order.
        if (item != Taken.Count)
        {
            Mistake = item;
            Record(false);
            return false;
        }

        Taken.Add(item);
        if (Taken.Count == Puzzle.Items.Count) { Record(true); return true; }

        // The selection jumps to the nearest part still free so the child doesn't land on one
        // already placed.
        Selected = NextOnBoard(item);

        return null;
    }

    public MiniGameScore GetScore()
    {
        int total = _finder!.Step;
        // The accuracy is 0 before any answer, and the limit share is -1 until there is one.
        return new MiniGameScore(total == 0 ? 0 : (double)(_finder.Correct) / total, total - _finder.Correct, 0, 0, null, (total > 0 ? _finder.LimitShare : -1));
    }

    private int NextOnBoard(int from)
    {
        int back = -1;
        int backDistance = int.MaxValue;

        for (int i = 0; i < Cells.Count; i++)
        {
            if (IsTaken(i)) continue;
            int width = BoardColumns;
            // Manhattan distance on the board; ties go to the lower item index.
            int d = Math.Abs(Cells[i] % width - Cells[from] % width) + Math.Abs(Cells[i] / width - Cells[from] / width);

            if (d < backDistance) { backDistance = d; back = i; }
        }

        return back >= 0 ? back : from;
    }

    private void Record(bool right)
    {
        _finder!.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        // A strip's right answer stays up longer than a grid's so the whole row can be read.
        _timer = !right ? WrongPause : Puzzle!.Strip ? StripRightPause : RightPause;
    }

    private void NewPuzzle()
    {
        Puzzle = _maker.Make(_finder!.Level, _random);
        // A strip may hold at most MostStripParts; any other puzzle must fit the Columns by Rows
        // grid.
        if (Puzzle.Items.Count > (Puzzle.Strip ? MostStripParts : Columns * Rows))
        {
            throw new InvalidOperationException("Too many things for the board.");
        }

        List<int> cells = new List<int>();
        for (int i = 0; i < BoardColumns * BoardRows; i++) cells.Add(i);
        Shuffle(cells);
        Cells.Clear();
        // Each item gets a distinct random cell, so on a grid some cells stay empty.
        for (int i = 0; i < Puzzle.Items.Count; i++) Cells.Add(cells[i]);
        Taken.Clear();
        Mistake = -1;
        Selected = 0;
        for (int i = 1; i < Cells.Count; i++) if (Cells[i] < Cells[Selected]) Selected = i;   // the top-left first
    }

    private void Begin()
    {
        Current = Step.Placing;
        // Only the levels Squeeze marks as clocked are timed; the puzzle's own limit is never
        // taken below PressureStart before the pressure is applied.
        if (!Squeeze.Clocked(_finder!.Level, _maxLevel)) TimeLimit = 0;
        else TimeLimit = Puzzle!.TimeLimit > 0 ? Squeeze.Answer(Math.Max(Puzzle.TimeLimit, PressureStart), _finder!.Pressure) : Squeeze.Answer(PressureStart, _finder!.Pressure);
        TimeLeft = TimeLimit;
    }

    private void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Fisher–Yates: each j is chosen from 0 to i inclusive, which gives every order the
            // same chance.
            int j = _random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    public enum Step { Waiting, Placing, Right, Wrong, Done }
}
