/*
 * Runs a Schulte-table drill. Each table is a shuffled square of the numbers 1 to Size², and the
 * player presses them in ascending order, by index or with the cursor, before the clock runs out
 * or the allowed mistakes are exceeded. Initialize reads the setup and calls ResetGame, which
 * builds a LimitFinder and the first table; StartGame then opens play. Press and Tick move the
 * table from Searching to one of three end steps, each through EndTable, which records the outcome
 * with the finder and starts a feedback countdown. When that countdown runs out, Tick either
 * builds the next table at the finder's current level or, once the finder is done, finishes the
 * run.
 */
namespace DralaRia.MiniGames.Games
{
    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Runtime;

    public sealed class SchulteGame : IMiniGame, IStepRun
    {
        public const string Kind = "schulte";
        public const int MaxLevel = 25;
        /// <summary>
        /// Seconds each end step stays on screen before Tick builds the next table or finishes the
        /// run.
        /// </summary>
        private const double FeedbackPause = 0.9;

        /// <summary>Grid size, seconds allowed and mistakes allowed for each level. The host may add to the mistakes.</summary>
        private static readonly (int Size, double Seconds, int Mistakes)[] Levels =
        {
            (3, 30, 3), (4, 60, 3), (4, 40, 2),
            (5, 90, 3), (5, 70, 2), (5, 55, 2), (5, 45, 1),
            (6, 100, 2), (6, 80, 2), (6, 65, 1),
            (7, 120, 2), (7, 95, 1), (7, 75, 1),
            (8, 140, 2), (8, 110, 1), (8, 85, 1),
            (9, 160, 2), (9, 125, 1), (9, 95, 1), (9, 70, 0),
            (10, 140, 1), (10, 100, 0), (10, 70, 0), (10, 45, 0), (10, 30, 0),
        };

        /// <summary>
        /// Ignored covers presses outside play, outside Searching, out of range, or on a number
        /// already found. TableCleared and TableFailed mean the table has ended and the feedback
        /// pause has begun.
        /// </summary>
        public enum PressResult
        {
            Ignored,
            Correct,
            Wrong,
            TableCleared,
            TableFailed,
        }

        /// <summary>The client draws and sounds from this.</summary>
        public enum Step
        {
            /// <summary>
            /// Waiting lasts from ResetGame until StartGame. Cleared, OutOfTime and TooManyMistakes
            /// each last FeedbackPause seconds of Tick time, and Done follows Finish.
            /// </summary>
            Waiting,
            Searching,
            Cleared,
            OutOfTime,
            TooManyMistakes,
            Done,
        }

        private MiniGameSetup _setup = null!;
        private Random _random = null!;
        /// <summary>
        /// Supplies the level of each table and counts answered and correct tables. EndTable is the
        /// only place that records an outcome with it.
        /// </summary>
        private LimitFinder _finder = null!;
        private int _passCorrect;
        private int _maxLevel;
        private double _timeScale;
        private int _mistakesBonus;
        /// <summary>
        /// _cells[i] is the number shown in cell i, in row-major order, and its length is Size ×
        /// Size.
        /// </summary>
        private int[] _cells = Array.Empty<int>();
        /// <summary>
        /// Counts down the feedback pause after a table ends.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Counts down the current table's time limit while Searching.
        /// </summary>
        private double _clock;
        /// <summary>
        /// Unlike Mistakes, this and _timeouts span the whole run until ResetGame, and GetScore
        /// uses them only for its marks.
        /// </summary>
        private int _totalMistakes;
        private int _timeouts;

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        public int Size { get; private set; }

        public int CellCount => this._cells.Length;

        /// <summary>Which number is in this cell.</summary>
        public int Cell(int index) => this._cells[index];

        /// <summary>
        /// Numbers are found strictly in order, so any number below Next has been pressed. With
        /// Next at 4, the cells holding 1 to 3 are found.
        /// </summary>
        public bool IsFound(int index) => this._cells[index] < this.Next;

        /// <summary>
        /// The number to press next; it reaches Size² + 1 when the table is cleared.
        /// </summary>
        public int Next { get; private set; } = 1;

        public int Cursor { get; private set; }

        /// <summary>
        /// Cursor is a row-major index, and the Size 0 check avoids dividing by zero.
        /// </summary>
        public int CursorX => this.Size == 0 ? 0 : this.Cursor % this.Size;

        public int CursorY => this.Size == 0 ? 0 : this.Cursor / this.Size;

        public int Mistakes { get; private set; }

        public int AllowedMistakes { get; private set; }

        /// <summary>Which cell the last mistake was on; -1 if none. Lets the client mark it.</summary>
        public int LastWrongCell { get; private set; } = -1;

        /// <summary>Counts once for every mistake, even on the same cell twice.</summary>
        public int WrongSerial { get; private set; }

        /// <summary>Zero means no time limit.</summary>
        public double TimeLimit { get; private set; }

        public double TimeLeft => Math.Max(0, this._clock);

        /// <summary>
        /// One-based number of the table in play, held at TotalSteps once every table is answered.
        /// With 10 steps and 3 answered it shows 4.
        /// </summary>
        public int StepNumber => Math.Min(this._finder.Step + 1, this._finder.TotalSteps);

        public int Steps => this._finder.TotalSteps;

        public int StepsAnswered => this._finder.Step;

        public int CorrectSteps => this._finder.Correct;

        public int PassCorrect => this._passCorrect;

        public int Level => this._finder.Level;

        public int Pressure => this._finder.Pressure;

        public void Initialize(MiniGameSetup setup)
        {
            this._setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // Seeding from setup.Seed repeats the same shuffles for the same seed and the same run
            // of levels.
            this._random = new Random(setup.Seed);
            this._maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            // timeScale is held between 0.2 and 5.0, so level 1's 30 seconds becomes between 6 and
            // 150 seconds before Squeeze.Answer adjusts it.
            this._timeScale = Math.Max(0.2, Math.Min(5.0, setup.Get("timeScale", 1.0)));
            // Added to every level's allowed mistakes. NewTable floors the sum at zero.
            this._mistakesBonus = setup.GetInt("allowedMistakes", 0, -3, 10);

            this.ResetGame();
        }

        public void ResetGame()
        {
            if (this._setup is null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }

            var steps = this._setup.GetInt("steps", 10, 1, 100);
            // Capped at steps so a pass stays reachable. For example, 3 steps with passCorrect 5
            // needs 3 correct tables.
            this._passCorrect = Math.Min(steps, this._setup.GetInt("passCorrect", 5, 1, 100));
            // The finder's range runs from level 1 to _maxLevel, and startLevel is read with the
            // same upper bound.
            this._finder = LimitFinder.FromSetup(this._setup, 1, this._maxLevel, this._setup.GetInt("startLevel", 1, 1, this._maxLevel), steps, this._setup.GetInt("searchSteps", 5, 0, 100), this._setup.GetInt("pushEvery", 3, 2, 100), this._setup.GetInt("searchStep", 1, 1, 10));
            this.State = MiniGameState.Ready;
            this.Passed = false;
            this.Current = Step.Waiting;
            this._totalMistakes = 0;
            this._timeouts = 0;
            // NewTable reads the finder's level, so it must come after the new finder is built.
            this.NewTable();
        }

        /// <summary>
        /// Out-of-range levels are clamped: level 0 gives level 1's entry, and level 30 gives level
        /// 25's.
        /// </summary>
        public static (int Size, double Seconds, int Mistakes) LevelFor(int level) =>
            Levels[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

        public void StartGame()
        {
            if (this.State != MiniGameState.Ready)
            {
                return;
            }

            this.State = MiniGameState.Playing;
            this.Current = Step.Searching;
        }

        public void PauseGame()
        {
            if (this.State == MiniGameState.Playing)
            {
                this.State = MiniGameState.Paused;
            }
        }

        public void ResumeGame()
        {
            if (this.State == MiniGameState.Paused)
            {
                this.State = MiniGameState.Playing;
            }
        }

        public void Abandon()
        {
            if (this.State == MiniGameState.Finished)
            {
                return;
            }

            // A run counts only with the whole table: fewer levels means a shorter game, and counting
            // the answered levels would reward stopping at a level that is easy for the client.
            this.Finish(false);
        }

        public void Tick(double seconds)
        {
            // Only Playing advances time, so a paused table keeps both its clock and its feedback
            // pause.
            if (this.State != MiniGameState.Playing)
            {
                return;
            }

            if (this.Current == Step.Searching)
            {
                // A TimeLimit of 0 means the table is untimed, so searching ends only through
                // presses.
                if (this.TimeLimit <= 0)
                {
                    return;
                }

                this._clock -= seconds;
                if (this._clock > 0)
                {
                    return;
                }

                // The clock is clamped at zero and the timeout is counted before EndTable records
                // a failed table.
                this._clock = 0;
                this._timeouts++;
                this.EndTable(false, Step.OutOfTime);
                return;
            }

            // Waiting needs StartGame and Done needs a reset, so only the three end steps count
            // down the feedback pause.
            if (this.Current != Step.Cleared && this.Current != Step.OutOfTime && this.Current != Step.TooManyMistakes)
            {
                return;
            }

            this._timer -= seconds;
            if (this._timer > 0)
            {
                return;
            }

            if (this._finder.IsDone)
            {
                // The run passes when correct tables reach passCorrect; with the default of 5,
                // five or more correct tables pass.
                this.Finish(this._finder.Correct >= this._passCorrect);
                return;
            }

            // NewTable refills the clock, cursor and mistakes before Searching resumes.
            this.NewTable();
            this.Current = Step.Searching;
        }

        /// <summary>Moves the cursor, keeping it inside the grid.</summary>
        public void MoveCursor(int dx, int dy)
        {
            if (this.State != MiniGameState.Playing || this.Size == 0)
            {
                return;
            }

            // Each axis is clamped separately. On a 4×4 grid at (3,1), moving by (1,1) gives
            // (3,2).
            var x = Math.Max(0, Math.Min(this.Size - 1, this.CursorX + dx));
            var y = Math.Max(0, Math.Min(this.Size - 1, this.CursorY + dy));
            this.Cursor = (y * this.Size) + x;
        }

        public PressResult Press() => this.Press(this.Cursor);

        public PressResult Press(int index)
        {
            if (this.State != MiniGameState.Playing || this.Current != Step.Searching || index < 0 || index >= this._cells.Length)
            {
                return PressResult.Ignored;
            }

            // The cursor follows the pressed cell even when that press is then ignored because the
            // cell was already found.
            this.Cursor = index;
            if (this.IsFound(index))
            {
                return PressResult.Ignored;
            }

            // A correct press advances Next. On a 3×3 table, pressing 9 makes Next 10, which
            // exceeds the 9 cells and clears the table.
            if (this._cells[index] == this.Next)
            {
                this.Next++;
                if (this.Next > this._cells.Length)
                {
                    this.EndTable(true, Step.Cleared);
                    return PressResult.TableCleared;
                }

                return PressResult.Correct;
            }

            // A wrong press raises both counters and the serial. The table fails only when
            // Mistakes passes AllowedMistakes, so with 3 allowed the fourth wrong press ends it.
            this.Mistakes++;
            this._totalMistakes++;
            this.LastWrongCell = index;
            this.WrongSerial++;
            if (this.Mistakes > this.AllowedMistakes)
            {
                this.EndTable(false, Step.TooManyMistakes);
                return PressResult.TableFailed;
            }

            return PressResult.Wrong;
        }

        public MiniGameScore GetScore()
        {
            // Tables are scored, not presses: accuracy is correct tables over answered tables, and
            // the mistakes figure is the number of failed tables.
            var steps = this._finder.Step;
            var accuracy = steps == 0 ? 0 : (double)this._finder.Correct / steps;
            var marks = new List<string>();
            // impulsive needs at least two wrong presses per answered table and at least four in
            // all; after 5 tables that means 10 wrong presses.
            if (this._totalMistakes >= (steps * 2) && this._totalMistakes >= 4)
            {
                marks.Add("impulsive");
            }

            if (this._timeouts >= 3)
            {
                marks.Add("slow_search");
            }

            // -1 stands in for LimitShare while no table has been answered.
            return new MiniGameScore(accuracy, steps - this._finder.Correct, 0, 0, marks, steps > 0 ? this._finder.LimitShare : -1);
        }

        private void EndTable(bool right, Step result)
        {
            // Recording first means the finder's updated level picks the next table's size and
            // limits when NewTable runs.
            this._finder.Record(right);
            this.Current = result;
            this._timer = FeedbackPause;
        }

        private void NewTable()
        {
            var (size, seconds, mistakes) = LevelFor(this._finder.Level);
            this.Size = size;
            this._cells = new int[size * size];
            for (var i = 0; i < this._cells.Length; i++)
            {
                this._cells[i] = i + 1;
            }

            this.Shuffle(this._cells);
            this.Next = 1;
            this.Mistakes = 0;
            // Floored at zero. Level 7 allows 1 mistake, and with a bonus of -3 it allows none.
            this.AllowedMistakes = Math.Max(0, mistakes + this._mistakesBonus);
            this.LastWrongCell = -1;
            // Squeeze.Clocked decides whether this level is timed. An untimed table gets a
            // TimeLimit of 0, which Tick treats as no limit.
            this.TimeLimit = Squeeze.Clocked(this._finder.Level, this._maxLevel) ? Squeeze.Answer(seconds * this._timeScale, this._finder.Pressure) : 0;
            this._clock = this.TimeLimit;
            // Starts the cursor in the middle: size 5 gives index 12, cell (2,2), and size 4 gives
            // index 10, also cell (2,2).
            this.Cursor = ((size / 2) * size) + (size / 2);
        }

        private void Shuffle(int[] cells)
        {
            // Fisher–Yates shuffle over the whole array, drawing from the seeded Random.
            for (var i = cells.Length - 1; i > 0; i--)
            {
                var j = this._random.Next(i + 1);
                var value = cells[i];
                cells[i] = cells[j];
                cells[j] = value;
            }
        }

        private void Finish(bool passed)
        {
            this.Passed = passed;
            this.State = MiniGameState.Finished;
            this.Current = Step.Done;
        }
    }
}
