/*
 * Runs a series of hidden-trap boards. NewBoard scatters traps at random, opens a zero-clue start
 * region with Flood, and keeps only layouts that leave at least two unopened safe squares and pass
 * Solvable. The player works through Tap, Open and ToggleFlag; a sprung trap, an expired clock or
 * the last safe square opened ends the board through Record, which reports to _finder and starts a
 * result pause. Tick counts down either the board clock or that pause, then builds the next board
 * at _finder.Level or finishes the run. Initialize must come before ResetGame, and StartGame acts
 * only in the Ready state.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Mines
{
    public sealed partial class MinesGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>
        /// Key under which MinesGames registers this game with the factory.
        /// </summary>
        public const string Kind = "mines.clues";

        public const int Levels = 8;

        /// <summary>
        /// Seconds the Right step lasts before Tick moves on; WrongPause is the same for the Wrong
        /// step.
        /// </summary>
        public const double RightPause = 1.2;

        public const double WrongPause = 3.0;

        /// <summary>
        /// Base clock in seconds handed to Squeeze.Answer when a level is clocked.
        /// </summary>
        private const double TopClock = 120.0;

        /// <summary>
        /// A board moves from Waiting to Solving, then to Right or Wrong, then back to Solving on a
        /// new board, and ends in Done.
        /// </summary>
        public enum Step { Waiting, Solving, Right, Wrong, Done }

        /// <summary>
        /// Both tables are indexed by level minus one, so level 3 gives a 5 × 5 board with 4 traps.
        /// </summary>
        private static readonly int[] Sizes =      { 4, 5, 5, 6, 6, 6, 7, 7 };
        private static readonly int[] TrapCounts = { 2, 3, 4, 5, 6, 7, 8, 10 };

        private MiniGameSetup _setup;

        private Random _random;

        private LimitFinder _finder;

        /// <summary>
        /// Correct boards needed to pass, already capped at the number of steps.
        /// </summary>
        private int _passCorrect;

        private int _maxLevel;

        /// <summary>
        /// Remaining seconds of the Right or Wrong pause; Tick advances once it reaches zero or
        /// below.
        /// </summary>
        private double _timer;

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        /// <summary>
        /// Trap, Opened and Flag are row-major arrays of Size × Size squares, replaced together by
        /// NewBoard.
        /// </summary>
        public bool[] Trap { get; private set; } = Array.Empty<bool>();

        public bool[] Opened { get; private set; } = Array.Empty<bool>();

        public bool[] Flag { get; private set; } = Array.Empty<bool>();

        public int Size { get; private set; }

        public int Traps { get; private set; }

        public int Cursor { get; private set; }

        public bool FlagMode { get; private set; }

        /// <summary>
        /// Index of the trap the player opened, or -1 when none was hit, including after a timeout.
        /// </summary>
        public int Sprung { get; private set; } = -1;

        public bool TimedOut { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// Bedenkzeit fertig: sofort weiter, der lange Pausenschirm entfällt.
        public void EndAnswerPause()
        {
            // Only the Wrong pause can be cut short; the next Tick then sees an expired timer and
            // moves on.
            if (ShowingAnswer)
                _timer = 0;
        }

        /// <summary>
        /// A timeout leaves Sprung at -1, so only a sprung trap yields an explanation key.
        /// </summary>
        public string WhyKey => Current != Step.Wrong || Sprung < 0 ? null : "q.why.mines";

        public string[] WhyArgs => Array.Empty<string>();

        public double TimeLimit { get; private set; }

        public double TimeLeft { get; private set; }

        /// <summary>
        /// One-based number of the board in play, held at TotalSteps once the last answer is in.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);

        public int Steps => _finder.TotalSteps;

        public int StepsAnswered => _finder.Step;

        public int CorrectSteps => _finder.Correct;

        public int PassCorrect => _passCorrect;

        public int Level => _finder.Level;

        public int Pressure => _finder.Pressure;

        /// <summary>
        /// Counts set flags with a full pass over the board on each read.
        /// </summary>
        public int Flags
        {
            get
            {
                var count = 0;
                foreach (var placed in Flag)
                    if (placed)
                        count++;
                return count;
            }
        }

        /// <summary>
        /// The level is clamped to 1..Levels first, so level 0 reads the first entry and level 12
        /// the last.
        /// </summary>
        public static int SizeOf(int level) => Sizes[Math.Max(1, Math.Min(Levels, level)) - 1];

        public static int TrapsOf(int level) => TrapCounts[Math.Max(1, Math.Min(Levels, level)) - 1];

        /// <summary>
        /// Lists the up to eight squares touching a square in row-major order, skipping the square
        /// itself and anything off the board. With size 4, square 5 (row 1, column 1) gets all
        /// eight, while corner square 0 gets only 1, 4 and 5.
        /// </summary>
        public static List<int> Around(int size, int square)
        {
            var result = new List<int>(8);
            var c = square % size;
            var r = square / size;
            for (var dr = -1; dr <= 1; dr++)
                for (var dc = -1; dc <= 1; dc++)
                {
                    if ((dr == 0) && (dc == 0))
                        continue;

                    var nc = c + dc;
                    var nr = r + dr;
                    if ((nc < 0) || (nr < 0) || (nc >= size) || (nr >= size))
                        continue;

                    result.Add((nr * size) + nc);
                }

            return result;
        }

        /// <summary>
        /// Number of trapped squares around the given square, which is the number shown on an
        /// opened square.
        /// </summary>
        public static int Clue(int size, bool[] trap, int square)
        {
            var count = 0;
            foreach (var neighbor in Around(size, square))
                if (trap[neighbor])
                    count++;
            return count;
        }

        /// <summary>
        /// Opens squares from the start square with an explicit stack instead of recursion. Trapped
        /// squares are never opened, and squares with a nonzero clue are opened but do not spread
        /// further, so only a zero-clue square reveals its neighbours.
        /// </summary>
        public static void Flood(int size, bool[] trap, bool[] opened, int square)
        {
            var todo = new Stack<int>();
            todo.Push(square);
            while (todo.Count > 0)
            {
                var current = todo.Pop();
                // Opened squares can be pushed more than once, so they are skipped here instead of
                // being checked before pushing.
                if (opened[current] || trap[current])
                    continue;

                opened[current] = true;
                if (Clue(size, trap, current) != 0)
                    continue;

                foreach (var neighbor in Around(size, current))
                    if (!opened[neighbor])
                        todo.Push(neighbor);
            }
        }

        public void Initialize(MiniGameSetup setup)
        {
            // The Random is seeded from the setup, so the same seed and the same moves give the
            // same boards.
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // maxLevel is read with Levels as fallback and 1 and Levels as bounds.
            _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null)
                throw new InvalidOperationException("Initialize the game first.");

            var steps = _setup.GetInt("steps", 5, 1, 100);
            // Capping at steps keeps the pass mark reachable: steps 2 with passCorrect 3 makes it
            // 2.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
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
            // The first board is built here, before StartGame, so it exists while the state is
            // still Ready.
            NewBoard();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready)
                return;

            State = MiniGameState.Playing;
            // Begin switches to Solving and sets the clock for the current level.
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
            // Ending an unfinished game always counts as failed.
            if (State != MiniGameState.Finished)
                Finish(false);
        }

        public void MoveCursor(int dx, int dy)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return;

            // Math.Sign turns any offset into one step, and the clamp stops at the edge without
            // wrapping: on a 5 × 5 board, cursor 4 with dx 3 stays at column 4.
            var c = Math.Max(0, Math.Min(Size - 1, (Cursor % Size) + Math.Sign(dx)));
            var r = Math.Max(0, Math.Min(Size - 1, (Cursor / Size) + Math.Sign(dy)));
            Cursor = (r * Size) + c;
        }

        public void SwitchFlagMode()
        {
            if ((State == MiniGameState.Playing) && (Current == Step.Solving))
                FlagMode = !FlagMode;
        }

        public bool Tap(int square)
        {
            // FlagMode picks whether a tap flags or opens.
            return FlagMode ? ToggleFlag(square) : Open(square);
        }

        public bool ToggleFlag(int square)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return false;

            // Opened squares cannot be flagged; a second toggle removes the flag.
            if ((square < 0) || (square >= Trap.Length) || Opened[square])
                return false;

            Cursor = square;
            Flag[square] = !Flag[square];
            return true;
        }

        public bool Open(int square)
        {
            if ((State != MiniGameState.Playing) || (Current != Step.Solving))
                return false;

            // A flagged square cannot be opened directly, so a flag guards against a mistaken tap.
            if ((square < 0) || (square >= Trap.Length) || Opened[square] || Flag[square])
                return false;

            Cursor = square;
            // Opening a trap ends the board at once as wrong and remembers which square it was.
            if (Trap[square])
            {
                Sprung = square;
                Record(false);
                return true;
            }

            Flood(Size, Trap, Opened, square);
            // Walks every square, clearing flags on opened ones, and returns without a result as
            // soon as an unopened safe square appears; only a board with every safe square opened
            // reaches Record(true).
            for (var s = 0; s < Trap.Length; s++)
                if (Opened[s])
                    Flag[s] = false;
                else if (!Trap[s])
                    return true;
            Record(true);
            return true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
                return;

            switch (Current)
            {
                // With a time limit of zero the board is untimed and this case never matches.
                case Step.Solving when TimeLimit > 0:
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft > 0)
                        break;
                    // TimedOut lets callers tell an expired clock apart from a sprung trap.
                    TimedOut = true;
                    Record(false);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0)
                        break;
                    // After the last step the run ends; passing needs at least _passCorrect
                    // correct boards.
                    if (_finder.IsDone)
                        Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        // The next board is sized from _finder.Level, which has already taken the
                        // last result.
                        NewBoard();
                        Begin();
                    }

                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            // Accuracy is correct over attempted, and the second value is the number of wrong
            // boards; with nothing attempted the accuracy is 0 and the limit share -1.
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
            // The result goes to _finder before the step changes, so Level and IsDone reflect it
            // when Tick next reads them.
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewBoard()
        {
            Size = SizeOf(_finder.Level);
            // May be lowered below TrapsOf in the loop below, so Traps holds the count actually
            // placed.
            var traps = TrapsOf(_finder.Level);
            var count = Size * Size;
            Sprung = -1;
            TimedOut = false;
            FlagMode = false;
            var attempt = 0;
            while (true)
            {
                // Findet sich bei der Anzahl keine Stelle, die der erste
                // Zug sicher treffen kann, schwindet das Feld allmählich.
                if ((attempt > 0) && ((attempt % 300) == 0) && (traps > 1))
                    traps--;

                var trap = new bool[count];
                var needed = traps;
                // Draws squares until the needed number of distinct ones is trapped, skipping
                // repeats.
                while (needed > 0)
                {
                    var square = _random.Next(count);
                    if (trap[square])
                        continue;

                    trap[square] = true;
                    needed--;
                }

                // Das erste Feld muss eines sein, das der Zug nachweist.
                var opened = new List<int>();
                for (var s = 0; s < count; s++)
                    if (!trap[s] && (Clue(Size, trap, s) == 0))
                        opened.Add(s);

                if (opened.Count > 0)
                {
                    // The start is picked at random among all safe zero-clue squares and flooded
                    // open as the board's first move.
                    var start = opened[_random.Next(opened.Count)];
                    var reached = new bool[count];
                    Flood(Size, trap, reached, start);
                    var frontier = 0;
                    // Counts safe squares the start region left closed, which are what the player
                    // still has to open.
                    for (var s = 0; s < count; s++)
                        if (!trap[s] && !reached[s])
                            frontier++;

                    // Zwei offene Felder sind das Minimum, damit »Offen« auch
                    // etwas Anderes bedeuten kann als »Sicher«.
                    if (frontier >= 2 && Solvable(Size, trap, reached))
                    {
                        // The accepted board replaces the arrays wholesale, with flags cleared and
                        // the cursor on the start square.
                        Trap = trap;
                        Opened = reached;
                        Flag = new bool[count];
                        Traps = traps;
                        Cursor = start;
                        return;
                    }
                }

                attempt++;
            }
        }

        private void Begin()
        {
            Current = Step.Solving;
            // A level that is not clocked gets a limit of zero, which Tick treats as no clock.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            // Finished stops Tick and all moves, since they require the Playing state.
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
