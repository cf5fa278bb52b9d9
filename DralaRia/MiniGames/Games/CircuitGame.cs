/*
 * Runs a series of circuit boards as a levelled mini-game. Setup values are read in Initialize and
 * ResetGame. A LimitFinder then supplies the level and pressure for each new board and receives
 * each board's result through EndBoard. Player moves go through RotateTile or UseHint, and
 * AfterMove ends the board when the lamp lights or the turn budget is spent. Tick drives the
 * optional board clock and the feedback pause, then deals the next board or finishes once the
 * finder is done.
 */
using System;
using System.Linq;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    public sealed class CircuitGame : IMiniGame, IStepRun, IStepClock
    {
        public const string Kind = "circuit";

        private const int SearchStepDefault = 1;
        public const int North = 1;
        public const int East = 2;
        public const int South = 4;
        public const int West = 8;
        /// <summary>
        /// Seconds Tick waits in Solved or OutOfTurns before moving on.
        /// </summary>
        private const double FeedbackPause = 1.3;
        public const int MaxLevel = 34;
        private const double SecondsPerTurn = 2.0;

        /// <summary>
        /// OutOfTurns also marks a board whose clock ran out; TimedOut tells the two apart.
        /// </summary>
        public enum Step { Waiting, Solving, Solved, OutOfTurns, Done }

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// _timer counts down the feedback pause; the three totals accumulate every finished board
        /// for GetScore.
        /// </summary>
        private double _timer;
        private int _totalRotations;
        private int _totalMinimal;
        private int _totalHints;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public CircuitBoard Board { get; private set; }
        public double StepClock { get; private set; }
        public double StepClockLeft { get; private set; }
        public bool TimedOut { get; private set; }
        public int CursorX { get; private set; }
        public int CursorY { get; private set; }
        public int TurnBudget { get; private set; }
        /// <summary>
        /// Never below zero; hints do not spend the budget because they do not add to
        /// Board.Rotations.
        /// </summary>
        public int TurnsLeft => Math.Max(0, TurnBudget - Board.Rotations);
        /// <summary>
        /// One-based and capped at TotalSteps, so it stays on the last board after the final result
        /// is recorded.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;
        public int Width => Board.Width;
        public int Height => Board.Height;
        public int SourceRow => Board.SourceRow;
        public int LampRow => Board.LampRow;
        public bool LampLit => Board.LampLit;
        public int Tile(int x, int y) { return Board.Tile(x, y); }
        public bool IsPowered(int x, int y) { return Board.IsPowered(x, y); }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // Every board draws from this one Random seeded from setup, so the same seed and the
            // same board results give the same boards.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }
            // passCorrect is capped at the step count so the pass mark stays reachable.
            int steps = _setup.GetInt("steps", 20, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 15, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 2, 1, MaxLevel), steps,
                _setup.GetInt("searchSteps", 10, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", SearchStepDefault, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _totalRotations = _totalMinimal = _totalHints = 0;
            NewBoard();
        }

        /// <summary>
        /// Level 1 gives a 4×3 grid with decoys 0.4 and detour 0.2; decoys reach 1.0 at level 7,
        /// detour caps at 0.75 from level 12, and level 34 reaches 20×14.
        /// </summary>
        public static (int Width, int Height, double Decoys, double Detour) Shape(int level)
        {
            level = Math.Max(1, Math.Min(MaxLevel, level));
            int width = Math.Min(20, 4 + (level - 1) / 2);
            int height = Math.Min(14, 3 + (level - 1) / 3);
            return (width, height, Math.Min(1.0, 0.30 + 0.10 * level), Math.Min(0.75, 0.15 + 0.05 * level));
        }

        /// <summary>
        /// Pressure of zero or less means no clock (0). Otherwise two seconds per allowed turn, at
        /// least 20, is passed to Squeeze.Answer; a budget of 8 gives 16, raised to 20.
        /// </summary>
        public static double ClockFor(int budget, int pressure)
        {
            return pressure <= 0 ? 0.0 : Squeeze.Answer(Math.Max(20, SecondsPerTurn * budget), pressure);
        }

        private void NewBoard()
        {
            var (width, height, decoys, detour) = Shape(_finder.Level);
            Board = new CircuitBoard(_random, width, height, decoys, detour);
            // Minimal turns plus a quarter of the path length, at least 2: minimal 7 and a 13-cell
            // path give 7 + 3 = 10.
            TurnBudget = Board.MinimalRotations + Math.Max(2, Board.PathLength / 4);
            StepClock = ClockFor(TurnBudget, _finder.Pressure);
            StepClockLeft = StepClock;
            TimedOut = false;
            CursorX = 0;
            CursorY = Board.SourceRow;
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready)
            {
                return;
            }
            State = MiniGameState.Playing;
            Current = Step.Solving;
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing)
            {
                State = MiniGameState.Paused;
            }
        }

        public void ResumeGame()
        {
            if (State == MiniGameState.Paused)
            {
                State = MiniGameState.Playing;
            }
        }

        public void Abandon()
        {
            if (State != MiniGameState.Finished)
            {
                Finish(false);
            }
        }

        /// <summary>
        /// Does nothing unless playing. While solving with a clock it only counts down, and
        /// reaching zero fails the board. In Solved or OutOfTurns it runs the feedback pause, then
        /// finishes the run or deals the next board.
        /// </summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
            {
                return;
            }
            if (Current == Step.Solving && StepClock > 0)
            {
                StepClockLeft = Math.Max(0, StepClockLeft - seconds);
                if (StepClockLeft <= 0)
                {
                    TimedOut = true;
                    // EndBoard records the failure and starts the feedback pause before the step
                    // changes.
                    EndBoard(false);
                    Current = Step.OutOfTurns;
                }
                return;
            }
            if (Current != Step.Solved && Current != Step.OutOfTurns)
            {
                return;
            }
            _timer -= seconds;
            if (_timer > 0)
            {
                return;
            }
            if (_finder.IsDone)
            {
                // The run passes when correct boards reach passCorrect, 15 of 20 by default.
                Finish(_finder.Correct >= _passCorrect);
                return;
            }
            NewBoard();
            Current = Step.Solving;
        }

        public void MoveCursor(int dx, int dy)
        {
            if (State != MiniGameState.Playing)
            {
                return;
            }
            // Clamped to the grid, so moves past an edge stop there.
            CursorX = Math.Max(0, Math.Min(Board.Width - 1, CursorX + dx));
            CursorY = Math.Max(0, Math.Min(Board.Height - 1, CursorY + dy));
        }

        public bool RotateAtCursor()
        {
            return RotateTile(CursorX, CursorY);
        }

        /// <summary>
        /// Returns true only when a tile turned; these checks keep out-of-range or empty cells, and
        /// every step but Solving, from changing state.
        /// </summary>
        public bool RotateTile(int x, int y)
        {
            if (State != MiniGameState.Playing || Current != Step.Solving || x < 0 || y < 0
                || x >= Board.Width || y >= Board.Height || Board.Tile(x, y) == 0)
            {
                return false;
            }
            Board.RotateTile(x, y);
            AfterMove();
            return true;
        }

        /// <summary>
        /// Returns false when not solving or when the route is already correct; otherwise moves the
        /// cursor to the repaired tile and lets AfterMove judge the board.
        /// </summary>
        public bool UseHint()
        {
            if (State != MiniGameState.Playing || Current != Step.Solving)
            {
                return false;
            }
            var (firstWrongX, firstWrongY) = Board.UseHint();
            if (firstWrongX < 0)
            {
                return false;
            }
            CursorX = firstWrongX;
            CursorY = firstWrongY;
            AfterMove();
            return true;
        }

        private void AfterMove()
        {
            // The lamp check comes first, so a turn that spends the last of the budget still wins
            // if it lights the lamp; a board lit after any hint is recorded as not correct.
            if (Board.LampLit)
            {
                EndBoard(Board.HintsUsed == 0);
                Current = Step.Solved;
            }
            else if (Board.Rotations >= TurnBudget)
            {
                EndBoard(false);
                Current = Step.OutOfTurns;
            }
        }

        private void EndBoard(bool right)
        {
            // Adds this board's counts to the run totals, reports the result to the finder and
            // starts the feedback pause.
            _totalRotations += Board.Rotations;
            _totalMinimal += Board.MinimalRotations;
            _totalHints += Board.HintsUsed;
            _finder.Record(right);
            _timer = FeedbackPause;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public MiniGameScore GetScore()
        {
            // Accuracy is correct boards over boards answered, 0 before any. Extra turns are
            // floored at 0, since hints can leave fewer turns than the minimum; 12 or more adds
            // the trial_and_error flag. The limit share is passed after at least one board, -1
            // otherwise.
            int steps = _finder.Step;
            double accuracy = steps == 0 ? 0.0 : (double)_finder.Correct / steps;
            int extra = Math.Max(0, _totalRotations - _totalMinimal);
            var flags = extra >= 12 ? new[] { "trial_and_error" } : null;
            return new MiniGameScore(accuracy, steps - _finder.Correct, _totalHints, 0, flags,
                steps > 0 ? _finder.LimitShare : -1);
        }
    }
}
