/*
 * Runs a memory round in which one or more random on/off matrices are shown in turn and the player
 * paints them back from memory. Initialize reads the setup and calls ResetGame, which builds a
 * LimitFinder and the first round. StartGame then begins the showing, and the host's Tick calls
 * advance each matrix's show time and the blank after it, then the pause after an answer. Painting
 * is driven by MoveCursor, Toggle, NextGrid and Send, and Send records the round's outcome in the
 * finder. The finder's Level picks each round from the Levels table, and its Pressure feeds into
 * the show time.
 */
namespace DralaRia.MiniGames.Games
{
    using System;
    using System.Collections.Generic;
    using MiniGames.Runtime;

    /// <summary>Matrix Memory: remember the matrices and paint each one.</summary>
    public sealed class MatrixMemoryGame : IMiniGame, IStepRun, IAnswerPause
    {
        public const string Kind = "matrix_memory";

        /// <summary>What the player is doing.</summary>
        public enum Step { Waiting, Showing, Painting, Right, Wrong, Done }

        /// <summary>Pause between matrices, so each can be told apart.</summary>
        private const double Blank = 0.6;

        /// <summary>The game's own ceiling: sizes, number matrices, and show time.</summary>
        public const int MaxLevel = 33;

        /// <summary>Rows, columns, matrices, show time.</summary>
        private static readonly (int Rows, int Columns, int Grids, double Seconds)[] Levels =
        {
            (2, 2, 1, 4), (2, 3, 1, 4), (2, 3, 2, 4), (3, 3, 1, 4), (2, 3, 3, 4), (3, 3, 2, 4),
            (2, 3, 4, 4), (3, 3, 3, 4), (2, 3, 6, 5), (3, 4, 2, 5), (3, 3, 4, 4), (2, 3, 8, 5),
            (3, 4, 3, 5), (3, 3, 6, 4), (2, 3, 10, 5), (4, 4, 2, 5), (2, 3, 12, 5), (3, 4, 4, 5),
            (3, 3, 8, 4), (4, 4, 3, 5), (3, 4, 6, 5), (3, 3, 12, 4), (4, 4, 4, 5), (3, 4, 8, 5),
            (4, 4, 6, 5), (3, 4, 12, 5), (4, 4, 8, 5), (4, 5, 6, 5), (4, 4, 12, 5), (4, 5, 10, 5),
            (4, 6, 12, 5), (4, 6, 12, 4), (5, 6, 12, 4)
        };

        /// <summary>The matrices to remember, in the order to give them back.</summary>
        private readonly List<bool[]> _grids = new List<bool[]>();

        /// <summary>What the player has painted so far.</summary>
        private readonly List<bool[]> _painted = new List<bool[]>();

        /// <summary>
        /// _timer counts down the current showing, blank or answer pause, and _blank tells a blank
        /// from a showing. _shown is the index of the matrix being shown.
        /// </summary>
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timeScale;
        private double _timer;
        private bool _blank;
        private int _shown;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        /// <summary>What the player is doing right now.</summary>
        public Step Current { get; private set; }

        public int Rows { get; private set; }
        public int Columns { get; private set; }

        /// <summary>Cells in one matrix.</summary>
        public int Cells => Rows * Columns;

        /// <summary>Matrices in the round.</summary>
        public int Count => _grids.Count;

        /// <summary>Whether a matrix is lit at one cell.</summary>
        public bool IsPainted(int grid, int cell) => _grids[grid][cell];

        /// <summary>Whether the player has painted one cell.</summary>
        public bool PlayerPainted(int grid, int cell) => _painted[grid][cell];

        /// <summary>Whether the painted matrix matches exactly.</summary>
        public bool GridRight(int grid)
        {
            // A matrix matches only if every cell agrees, including the cells that are left unlit.
            for (var cell = 0; cell < Cells; cell++)
            {
                if (_grids[grid][cell] != _painted[grid][cell]) return false;
            }
            return true;
        }

        /// <summary>Matrices matched at the last round.</summary>
        public int RightGrids { get; private set; }

        /// <summary>The matrix shown now, or -1 in a pause.</summary>
        public int Showing
        {
            get
            {
                // This returns -1 during the blank after each matrix, as well as outside the
                // showing step.
                if (Current != Step.Showing || _blank) return -1;
                return _shown;
            }
        }

        /// <summary>Seconds each matrix is shown.</summary>
        public double ShowTime { get; private set; }

        /// <summary>The matrix the cursor is on.</summary>
        public int Grid { get; private set; }
        public int Cursor { get; private set; }

        /// <summary>True during the wrong answer.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            // Setting the timer to zero lets the next Tick end the wrong-answer pause at once.
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>True while the player paints.</summary>
        public bool WantsPainting => State == MiniGameState.Playing && Current == Step.Painting;

        /// <summary>The round being played.</summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);

        public int Steps => _finder.TotalSteps;

        /// <summary>Rounds answered so far.</summary>
        public int StepsAnswered => _finder.Step;

        /// <summary>Rounds matched exactly.</summary>
        public int CorrectSteps => _finder.Correct;

        /// <summary>Rounds to win.</summary>
        public int PassCorrect => _passCorrect;

        public int Level => _finder.Level;

        public int Pressure => _finder.Pressure;

        public void Initialize(MiniGameSetup setup)
        {
            // The Random is seeded from the setup, so the same seed gives the same matrices over
            // the same run of rounds.
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            // The time scale is clamped to between 0.2 and 5.0. A value of 10, for example,
            // becomes 5.
            _timeScale = Math.Max(0.2, Math.Min(5.0, setup.Get("timeScale", 1.0)));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            // passCorrect is capped at the number of steps, so passing always stays reachable.
            // With steps 3 and passCorrect 5, three right rounds are needed.
            var steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                _setup.GetInt("startLevel", 1, 1, _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // The first round is built here, before StartGame, so Rows, Columns and Count are
            // already valid while the game is in Ready.
            NewRound();
        }

        /// <summary>Rows, columns, matrices and show time for a round.</summary>
        public static (int Rows, int Columns, int Grids, double Seconds) LevelFor(int level) => Levels[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            StartShowing();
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
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            // Painting and Waiting have no timer, so time stops until the player acts.
            if (Current == Step.Painting || Current == Step.Waiting || Current == Step.Done) return;
            _timer -= seconds;
            // When the timer runs out, the phase switches and the timer is assigned a fresh value.
            // Any leftover time from a large Tick is dropped rather than carried over.
            if (_timer > 0) return;

            if (Current == Step.Showing)
            {
                // Each matrix is followed by a Blank pause. Only when that blank ends does the
                // next matrix appear, or painting begin after the last one.
                if (!_blank)
                {
                    _blank = true;
                    _timer = Blank;
                    return;
                }
                _shown++;
                if (_shown >= _grids.Count)
                {
                    Current = Step.Painting;
                    return;
                }
                _blank = false;
                _timer = ShowTime;
                return;
            }

            // This branch runs when a Right or Wrong pause ends. The game finishes once the finder
            // is done, and otherwise a new round is built and shown.
            if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
            else { NewRound(); StartShowing(); }
        }

        /// <summary>The cursor moves through the cells and across the matrices.</summary>
        public void MoveCursor(int dx, int dy)
        {
            if (!WantsPainting) return;
            // Moving sideways past the edge of a matrix wraps into the neighbouring matrix, while
            // the row is only clamped. For example, with 3 columns and the cursor at cell 5 (row
            // 1, column 2), dx = 1 moves to the next matrix at cell 3, which is row 1, column 0.
            // On the last matrix, the cursor stays at column 2 instead.
            var column = Cursor % Columns + dx;
            var row = Math.Max(0, Math.Min(Rows - 1, Cursor / Columns + dy));
            if (column < 0)
            {
                if (Grid > 0) { Grid--; column = Columns - 1; } else column = 0;
            }
            else if (column >= Columns)
            {
                if (Grid < _grids.Count - 1) { Grid++; column = 0; } else column = Columns - 1;
            }
            Cursor = row * Columns + column;
        }

        /// <summary>Paints or unpaints the cell the cursor is on.</summary>
        public void Toggle()
        {
            if (!WantsPainting) return;
            _painted[Grid][Cursor] = !_painted[Grid][Cursor];
        }

        /// <summary>Paints or unpaints one given cell.</summary>
        public void Toggle(int grid, int cell)
        {
            if (!WantsPainting || grid < 0 || grid >= _grids.Count || cell < 0 || cell >= Cells) return;
            // The cursor is moved to the given cell so that the shared Toggle applies the flip,
            // along with its state check.
            Grid = grid;
            Cursor = cell;
            Toggle();
        }

        /// <summary>Moves to the next matrix, and sends when it was the last.</summary>
        public bool? NextGrid()
        {
            if (!WantsPainting) return null;
            // On any matrix but the last, this only advances and returns null. On the last, it
            // returns Send's verdict.
            if (Grid < _grids.Count - 1) { Grid++; return null; }
            return Send();
        }

        public void PreviousGrid() { if (WantsPainting && Grid > 0) Grid--; }

        /// <summary>Sends the matrices in for checking, true when every one matches.</summary>
        public bool? Send()
        {
            if (!WantsPainting) return null;
            // Every matrix must match for the round to count as right. RightGrids still reports
            // the partial count, for example 2 of 3.
            RightGrids = 0;
            for (var g = 0; g < _grids.Count; g++)
            {
                if (GridRight(g)) RightGrids++;
            }
            var right = RightGrids == _grids.Count;
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A right answer pauses for 1.2 seconds before the next round, and a wrong one for 3.0
            // seconds, while ShowingAnswer is true.
            _timer = right ? 1.2 : 3.0;
            return right;
        }

        public MiniGameScore GetScore()
        {
            var steps = _finder.Step;
            // The score passes the share of answered rounds that matched and the count that did
            // not. Before any round is answered, it passes 0 and -1 instead of dividing by zero.
            return new MiniGameScore(
                steps == 0 ? 0 : (double)_finder.Correct / steps,
                steps - _finder.Correct,
                0,
                0,
                null,
                steps > 0 ? _finder.LimitShare : -1);
        }

        private void StartShowing()
        {
            Current = Step.Showing;
            _shown = 0;
            _blank = false;
            // The level's base seconds are scaled first, so 4 seconds at scale 1.5 gives 6.
            // Squeeze.Seconds then combines that with the finder's Pressure and 0.3.
            ShowTime = Squeeze.Seconds(LevelFor(_finder.Level).Seconds * _timeScale, _finder.Pressure, 0.3);
            _timer = ShowTime;
        }

        private void NewRound()
        {
            var level = LevelFor(_finder.Level);
            var rows = level.Rows;
            var columns = level.Columns;
            var grids = level.Grids;
            Rows = rows;
            Columns = columns;
            _grids.Clear();
            _painted.Clear();
            // The key set keeps matrices within one round distinct. After 50 draws that all repeat
            // a pattern, the last draw is kept anyway.
            var test = new HashSet<string>();
            for (var g = 0; g < grids; g++)
            {
                bool[] grid = null;
                for (var guard = 0; guard < 50; guard++)
                {
                    grid = RandomGrid(rows * columns);
                    if (test.Add(Key(grid))) break;
                }
                _grids.Add(grid);
                // Each painted matrix starts with every cell unlit and is the same size as its
                // target.
                _painted.Add(new bool[rows * columns]);
            }
            Grid = 0;
            Cursor = 0;
            RightGrids = 0;
        }

        /// <summary>Random cells, never none and never all.</summary>
        private bool[] RandomGrid(int cells)
        {
            var grid = new bool[cells];
            var count = 0;
            // Draws are repeated until at least one cell is lit and at least one is not, so no
            // matrix is blank or fully lit.
            while (count == 0 || count == cells)
            {
                count = 0;
                for (var c = 0; c < cells; c++)
                {
                    grid[c] = _random.Next(2) == 1;
                    if (grid[c]) count++;
                }
            }
            return grid;
        }

        /// <summary>
        /// Each cell becomes one character, '1' or '0' in cell order, so identical matrices give
        /// identical keys.
        /// </summary>
        private static string Key(bool[] grid)
        {
            var chars = new char[grid.Length];
            for (var c = 0; c < grid.Length; c++) chars[c] = grid[c] ? '1' : '0';
            return new string(chars);
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            // Setting Finished makes Abandon and Tick do nothing from then on, until ResetGame is
            // called.
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
