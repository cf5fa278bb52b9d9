/*
 * Runs a series of picture puzzles solved from row and column run-length clues. NewBoard takes an
 * unused drawing of the level's size from Drawings, or builds a random mirror-symmetric one with
 * MadeUp once all are used, and MadeUp keeps only pictures that pure line reasoning in Reason can
 * fully solve. Paint marks a cell; a wrong paint counts a mistake and ends the board at
 * MistakeLimit, while finishing every line ends it as correct. Record reports the result to
 * _finder and starts a pause; Tick counts down the clock or pause and then builds the next board
 * or finishes the run. Initialize must run before ResetGame.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Nono
{
    public sealed class NonoGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind = "nono.picture";

        public const int Levels = 8;

        public const double RightPause = 2.0;

        public const double WrongPause = 3.5;

        /// <summary>
        /// Base clock in seconds handed to Squeeze.Answer on clocked levels.
        /// </summary>
        private const double TopClock = 240.0;

        public enum Step { Waiting, Solving, Right, Wrong, Done }

        /// <summary>
        /// Level to board size, indexed by level minus one; level 6 gives 7 × 7.
        /// </summary>
        private static readonly int[] Sizes =      { 4, 5, 5, 6, 6, 7, 7, 8 };
        /// <summary>
        /// Wrong paints allowed per board, indexed the same way; the board fails when Mistakes
        /// reaches the entry.
        /// </summary>
        private static readonly int[] MistakeLimits = { 3, 3, 2, 3, 2, 3, 2, 2 };

        /// <summary>
        /// Drawings grouped by size from 4 up to 8 and read as Drawings[size - 4]; rows are
        /// separated by '/' and '#' marks a filled cell.
        /// </summary>
        private static readonly string[][] Drawings =
        {
            new[]   // 4 × 4
            {
                ".##./####/####/.##.", "##../##../####/####", "#.../##../###./####",
                "####/#..#/#..#/####", ".##./#..#/####/#..#", "####/.##./.##./####",
                "#..#/####/.##./.##.", "..#./.###/####/.#.#"
            },
            new[]   // 5 × 5
            {
                ".#.#./#####/#####/.###./..#..", "..#../.###./#####/.###./.#.#.",
                "..#../..#../#####/.###./.#.#.", "..#../.###./#####/..#../..#..",
                "#####/#...#/#.#.#/#...#/#####", ".###./#.#.#/#####/#.#.#/#.#.#",
                ".###./##.##/#...#/##.##/.###.", "#...#/##.##/#.#.#/#...#/#...#",
                "####./#..#./####./#..../#....", "#####/..#../..#../..#../..#..",
                "..#../..##./..#.#/###../###.."
            },
            new[]   // 6 × 6
            {
                "..##../.####./######/.####./.#..#./.####.", ".#..#./######/######/.####./..##../..##..",
                "..##../..##../######/######/..##../..##..", "#....#/##..##/######/#.##.#/#....#/#....#",
                "..##../.####./######/..##../..##../.####.", "###.../#.#.../######/...#.#/...#.#/...###",
                "#####./#...#./#####./#...../#...../#.....", "######/#....#/#.##.#/#.##.#/#....#/######",
                ".##.##/######/######/.####./..##../...#.."
            },
            new[]   // 7 × 7
            {
                "...#.../..###../.#####./#######/.#####./.#.#.#./.#####.",
                ".##.##./#######/#######/.#####./..###../...#.../.......",
                "...#.../..###../.#####./#######/...#.../...#.../..###..",
                "#######/#.....#/#.###.#/#.#.#.#/#.###.#/#.....#/#######",
                "...#.../...##../...#.#./...#.../.###.../####.../.##....",
                "..###../.#####./##.#.##/#######/#.###.#/.#...#./..###..",
                "#.....#/##...##/#.#.#.#/#..#..#/#.....#/#.....#/#.....#",
                "...#.../..#.#../.#...#./#######/#.....#/#.###.#/#.#.#.#",
                "..###../.#...#./#.#.#.#/#.....#/#.###.#/.#...#./..###..",
                "###..../#.#..../#######/..#...#/..#####/....#.#/....###"
            },
            new[]   // 8 × 8
            {
                "...##.../..####../.######./########/.######./.#.##.#./.#.##.#./.######.",
                ".##..##./########/########/########/.######./..####../...##.../........",
                "...##.../..####../.######./########/...##.../...##.../...##.../..####..",
                "....#.../....##../....#.#./....#.../....#.../.####.../#####.../.###....",
                "########/#......#/#.####.#/#.#..#.#/#.#..#.#/#.####.#/#......#/########",
                "...##.../...##.../########/########/...##.../...##.../...##.../...##...",
                "..####../.######./##.##.##/########/########/#.####.#/.#....#./..####.."
            }
        };

        /// <summary>
        /// Drawings already handed out in this run, so none repeats until ResetGame clears the
        /// list.
        /// </summary>
        private readonly List<string> _used = new List<string>();

        private MiniGameSetup _setup;

        private Random _random;

        private LimitFinder _finder;

        private int _passCorrect;

        private int _maxLevel;

        private double _timer;

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        /// <summary>
        /// Picture is the target; Painted holds correct paints, Empty cells known to be blank, Note
        /// the player's own marks. All are row-major Size × Size arrays.
        /// </summary>
        public bool[] Picture { get; private set; } = Array.Empty<bool>();

        public bool[] Painted { get; private set; } = Array.Empty<bool>();

        public bool[] Empty { get; private set; } = Array.Empty<bool>();

        public bool[] Note { get; private set; } = Array.Empty<bool>();

        public int Size { get; private set; }

        public int Mistakes { get; private set; }

        public int MistakeLimit { get; private set; }

        public int Cursor { get; private set; }

        public bool NoteMode { get; private set; }

        /// <summary>
        /// Cell of the most recent wrong paint, or -1 once a correct paint follows or a new board
        /// starts.
        /// </summary>
        public int LastMistake { get; private set; } = -1;

        public bool TimedOut { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// Bedenkzeit fertig: sofort weiter, der lange Pausenschirm entfällt.
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
                _timer = 0;
        }

        /// <summary>
        /// Running out of mistakes yields an explanation key; a timeout yields none.
        /// </summary>
        public string WhyKey => Current != Step.Wrong || TimedOut ? null : "q.why.nono";

        public string[] WhyArgs => Array.Empty<string>();

        public double TimeLimit { get; private set; }

        public double TimeLeft { get; private set; }

        /// <summary>
        /// One-based number of the board in play, held at TotalSteps after the last answer.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);

        public int Steps => _finder.TotalSteps;

        public int StepsAnswered => _finder.Step;

        public int CorrectSteps => _finder.Correct;

        public int PassCorrect => _passCorrect;

        public int Level => _finder.Level;

        public int Pressure => _finder.Pressure;

        /// <summary>
        /// Both lookups clamp the level into 1..Levels before indexing.
        /// </summary>
        public static int SizeOf(int level) => Sizes[Math.Max(1, Math.Min(Levels, level)) - 1];

        public static int MistakesOf(int level) => MistakeLimits[Math.Max(1, Math.Min(Levels, level)) - 1];

        /// <summary>
        /// Parses every stored drawing of a size; sizes outside 4..8 give an empty list.
        /// </summary>
        public static List<bool[]> DrawingsOf(int size)
        {
            var result = new List<bool[]>();
            if (size < 4 || size > 8)
                return result;

            foreach (var text in Drawings[size - 4])
                result.Add(Parse(text));

            return result;
        }

        /// <summary>
        /// Width is taken from the number of rows, so each row needs at least that many characters;
        /// any character other than '#' is blank.
        /// </summary>
        private static bool[] Parse(string text)
        {
            var rows = text.Split('/');
            var picture = new bool[rows.Length * rows.Length];
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows.Length; c++)
                    picture[r * rows.Length + c] = rows[r][c] == '#';
            return picture;
        }

        /// Die Felder einer Zeile oder einer Spalte.
        public static int[] Line(int size, int index, bool column)
        {
            var result = new int[size];
            for (var k = 0; k < size; k++)
                result[k] = column ? k * size + index : index * size + k;
            return result;
        }

        /// <summary>
        /// Lengths of the filled runs along a line, in order: a line reading .##.# gives [2, 1]. A
        /// line with no filled cell gives [0] rather than an empty list, so it compares equal to
        /// CluesOfMask for an empty mask.
        /// </summary>
        public static List<int> Clues(int size, bool[] picture, int index, bool column)
        {
            var result = new List<int>();
            var run = 0;
            foreach (var p in Line(size, index, column))
                if (picture[p])
                    run++;
                else if (run > 0)
                {
                    result.Add(run);
                    run = 0;
                }

            if (run > 0)
                result.Add(run);

            if (result.Count == 0)
                result.Add(0);

            return result;
        }

        /// <summary>
        /// Same run-length rule over bit k of the mask as cell k of a line: size 5 with bits 1, 2
        /// and 4 set gives [2, 1].
        /// </summary>
        private static List<int> CluesOfMask(int size, int mask)
        {
            var result = new List<int>();
            var run = 0;
            for (var k = 0; k < size; k++)
                if ((mask >> k & 1) != 0)
                    run++;
                else if (run > 0)
                {
                    result.Add(run);
                    run = 0;
                }

            if (run > 0)
                result.Add(run);

            if (result.Count == 0)
                result.Add(0);

            return result;
        }

        private static bool Same(List<int> a, List<int> b)
        {
            if (a.Count != b.Count)
                return false;
            for (var k = 0; k < a.Count; k++)
                if (a[k] != b[k])
                    return false;
            return true;
        }

        /// <summary>
        /// Line solver over a copy of known, where 1 is filled, -1 blank and 0 unknown. For each
        /// row and then each column it tries every one of the 2^size fillings, keeps those that
        /// agree with the known cells and give the line's clues, and fixes any unknown cell that is
        /// filled in all of them or blank in all of them. The sweep repeats until a full pass
        /// changes nothing. Each line costs 2^size masks, 256 at size 8.
        /// </summary>
        public static int[] Reason(int size, bool[] picture, int[] known)
        {
            var result = (int[])known.Clone();
            var changed = true;
            while (changed)
            {
                changed = false;
                for (var pass = 0; pass < 2 * size; pass++)
                {
                    var column = pass >= size;
                    var index = column ? pass - size : pass;
                    var line = Line(size, index, column);
                    var clues = Clues(size, picture, index, column);

                    // Starts with all bits set: intersection keeps bits set in every fitting mask,
                    // and union, through the AND with ~mask, keeps bits clear in every fitting
                    // mask.
                    var intersection = (1 << size) - 1;
                    var union = (1 << size) - 1;
                    for (var mask = 0; mask < 1 << size; mask++)
                    {
                        var fits = true;
                        for (var k = 0; k < size && fits; k++)
                        {
                            bool bit = (mask >> k & 1) != 0;
                            if (result[line[k]] == 1 && !bit)
                                fits = false;
                            else if (result[line[k]] == -1 && bit)
                                fits = false;
                        }

                        // Clues come from the picture, so its true line always fits as long as
                        // known agrees with it.
                        if (!fits || !Same(CluesOfMask(size, mask), clues))
                            continue;

                        intersection &= mask;
                        union &= ~mask;
                    }

                    for (var k = 0; k < size; k++)
                    {
                        // Cells already decided are never revisited, which makes the loop end once
                        // no new cell is fixed.
                        if (result[line[k]] != 0)
                            continue;

                        if ((intersection >> k & 1) != 0)
                            result[line[k]] = 1;
                        else if ((union >> k & 1) != 0)
                            result[line[k]] = -1;
                        else
                            continue;

                        changed = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True only when line reasoning from a blank grid fixes every cell, so the puzzle needs no
        /// guessing.
        /// </summary>
        public static bool Solvable(int size, bool[] picture)
        {
            var known = Reason(size, picture, new int[size * size]);
            foreach (var field in known)
                if (field == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// A line counts as done when all its filled cells are painted; blank cells do not matter.
        /// </summary>
        public bool LineDone(int index, bool column)
        {
            foreach (var p in Line(Size, index, column))
                if (Picture[p] && !Painted[p])
                    return false;
            return true;
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // Seeding from setup.Seed makes drawing picks and made-up pictures repeat for the same
            // seed and moves.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null)
                throw new InvalidOperationException("Initialize the game first.");

            var steps = _setup.GetInt("steps", 4, 1, 100);
            // Capped at steps so the pass mark stays reachable.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 2, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup,
                1,
                _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 2, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // A reset starts the drawing rotation again.
            _used.Clear();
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

        public void MoveCursor(int dx, int dy)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return;

            // Moves one cell per call whatever the size of dx or dy, and stops at the edges.
            var c = Math.Max(0, Math.Min(Size - 1, (Cursor % Size) + Math.Sign(dx)));
            var r = Math.Max(0, Math.Min(Size - 1, (Cursor / Size) + Math.Sign(dy)));
            Cursor = (r * Size) + c;
        }

        public void SwitchNoteMode()
        {
            if ((State == MiniGameState.Playing) && (Current == Step.Solving))
                NoteMode = !NoteMode;
        }

        public bool Tap(int square)
        {
            // NoteMode picks whether a tap notes or paints.
            return NoteMode ? ToggleNote(square) : Paint(square);
        }

        public bool ToggleNote(int square)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return false;

            // Cells already painted or known blank cannot take a note.
            if ((square < 0) || (square >= Picture.Length) || Painted[square] || Empty[square])
                return false;

            Cursor = square;
            Note[square] = !Note[square];
            return true;
        }

        public bool Paint(int square)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return false;

            // A noted cell cannot be painted until its note is removed.
            if ((square < 0) || (square >= Picture.Length) || Painted[square] || Empty[square] || Note[square])
                return false;

            Cursor = square;
            // A wrong paint reveals the cell as blank and counts a mistake; the board keeps going
            // until the limit is reached.
            if (!Picture[square])
            {
                Empty[square] = true;
                LastMistake = square;
                Mistakes++;
                if (Mistakes >= MistakeLimit)
                    Record(false);
                return true;
            }

            Painted[square] = true;
            LastMistake = -1;
            var done = true;
            // Checks every row, then every column (passes 0 to Size - 1 are rows, the rest
            // columns). Each finished line has its blank cells revealed and their notes cleared,
            // and the board is correct only when all lines are finished.
            for (var pass = 0; pass < 2 * Size; pass++)
            {
                var column = pass >= Size;
                var index = column ? pass - Size : pass;
                if (!LineDone(index, column))
                {
                    done = false;
                    continue;
                }

                foreach (var p in Line(Size, index, column))
                    if (!Picture[p])
                    {
                        Empty[p] = true;
                        Note[p] = false;
                    }
            }

            if (done)
                Record(true);
            return true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
                return;

            switch (Current)
            {
                // A limit of zero means untimed and skips the countdown.
                case Step.Solving when TimeLimit > 0:
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft > 0)
                        break;
                    TimedOut = true;
                    Record(false);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0)
                        break;
                    // Passing needs at least _passCorrect correct boards over the whole run.
                    if (_finder.IsDone)
                        Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        NewBoard();
                        Begin();
                    }

                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            // Accuracy is correct over attempted and the second value counts wrong boards; nothing
            // attempted gives 0 and a limit share of -1.
            var attempted = _finder.Step;
            return new MiniGameScore(
                attempted == 0 ? 0 : (double)_finder.Correct / attempted,
                attempted - _finder.Correct,
                0,
                0,
                null,
                attempted > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            // Reported first so that Tick reads the updated Level and IsDone.
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewBoard()
        {
            Size = SizeOf(_finder.Level);
            MistakeLimit = MistakesOf(_finder.Level);
            Mistakes = 0;
            LastMistake = -1;
            TimedOut = false;
            NoteMode = false;
            // Stored drawings of this size not yet used in the run; one is picked at random and
            // marked used.
            var fresh = new List<string>();
            foreach (var text in Drawings[Size - 4])
                if (!_used.Contains(text))
                    fresh.Add(text);

            bool[] picture;
            if (fresh.Count > 0)
            {
                var chosen = fresh[_random.Next(fresh.Count)];
                _used.Add(chosen);
                picture = Parse(chosen);
            }
            else
                picture = MadeUp(Size);

            Picture = picture;
            Painted = new bool[picture.Length];
            Empty = new bool[picture.Length];
            Note = new bool[picture.Length];
            Cursor = 0;
        }

        private bool[] MadeUp(int size)
        {
            bool[] picture;
            int filled;
            do
            {
                // Each left-half cell is filled with probability 0.6 together with its mirror
                // cell, so rows are symmetric. With odd sizes the middle column mirrors onto
                // itself: at size 5, c = 2 maps to 5 - 1 - 2 = 2.
                picture = new bool[size * size];
                filled = 0;
                for (var r = 0; r < size; r++)
                    for (var c = 0; c < (size + 1) / 2; c++)
                    {
                        if (_random.NextDouble() >= 0.6)
                            continue;

                        picture[r * size + c] = true;
                        picture[r * size + size - 1 - c] = true;
                        filled++;
                    }
            }
            while (filled < size || !Solvable(size, picture));

            return picture;
        }

        private void Begin()
        {
            Current = Step.Solving;
            // Unclocked levels get a limit of zero, which Tick treats as no clock.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
