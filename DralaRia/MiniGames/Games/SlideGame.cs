using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>
    /// Sliding water. The player slides one pipe at a time into the empty cell until the
    /// water reaches the tank. Filling the tank settles the board as correct. Using up the
    /// board's slides without filling it settles it as wrong, and so does running out of
    /// time when the pressure clock is on. After a short pause a fresh board begins, until
    /// every step has been answered.
    ///
    /// Each board allows a fixed number of slides, taken from the length of its scramble.
    /// Once the pressure is on, every fresh board also runs a timer. The run is a pass when
    /// at least <see cref="PassCorrect"/> boards were filled.
    /// </summary>
    public sealed class SlideGame : IMiniGame, IStepRun, IStepClock
    {
        /// <summary>The game name, for results and the report.</summary>
        public const string Kind = "slide";

        /// <summary>The four ways an opening can face on a cell.</summary>
        public const int North = 1;
        /// <summary>
        /// Each direction is a distinct bit, so a tile's openings combine with OR.
        /// </summary>
        public const int East = 2;
        public const int South = 4;
        public const int West = 8;

        /// <summary>Seconds the finished step lingers before the next one begins.</summary>
        const double FeedbackPause = 1.3;

        /// <summary>The highest level a board can be built for.</summary>
        public const int MaxLevel = 60;

        /// <summary>The most extra slides a step allows beyond its scramble.</summary>
        const int MostSpare = 9;

        /// <summary>Seconds a step is worth for every slide it allows, once the clock counts.</summary>
        const double SecondsPerSlide = 2d;

        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect;
        int _maxLevel;
        double _timer;

        /// <summary>Slides played over all boards, and the scramble lengths of those boards.</summary>
        int _totalMoves, _totalScramble;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; } = Step.Waiting;
        public SlideBoard Board { get; private set; }

        /// <summary>Seconds the current step is worth, or zero with the pressure off.</summary>
        public double StepClock { get; private set; }

        /// <summary>Seconds of that clock left. Zero with the pressure off.</summary>
        public double StepClockLeft { get; private set; }

        /// <summary>Whether the current step ran out of time rather than out of slides.</summary>
        public bool TimedOut { get; private set; }

        /// <summary>How many slides this step allows in all.</summary>
        public int MoveBudget { get; private set; }

        /// <summary>
        /// This never goes negative, even though Board.Moves can reach the budget.
        /// </summary>
        public int MovesLeft => Math.Max(0, MoveBudget - Board.Moves);

        /// <summary>
        /// This is capped at the total so that, after the last answer, it shows the last step
        /// rather than one past it.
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
        public int TankRow => Board.TankRow;
        public bool TankFilled => Board.Filled;
        public int Tile(int x, int y) => Board.Tile(x, y);
        public bool IsHole(int x, int y) => Board.IsHole(x, y);
        public bool IsWet(int x, int y) => Board.IsWet(x, y);

        /// <summary>The phases of a step.</summary>
        public enum Step { Waiting, Sliding, Filled, OutOfMoves, Done }

        /// <summary>Takes the settings and seed, and sets up a fresh run.</summary>
        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // A fixed seed reproduces the same sequence of boards.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark is capped at the step count so that a pass can always be reached.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));

            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                _setup.GetInt("startLevel", 2, 1, MaxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 2, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _totalMoves = 0;
            _totalScramble = 0;
            // Building the first board here means Board and MoveBudget are set before StartGame
            // and before any property reads them.
            NewBoard();
        }

        /// <summary>
        /// The board for a level: it widens every three levels up to 10 columns and grows
        /// taller every four levels up to 8 rows, gets one more pipe per level, and its
        /// random chance rises with the level up to 0.7.
        /// </summary>
        public static (int width, int height, int pipes, double detour) Shape(int level)
        {
            // Out-of-range levels are clamped first, so level 0 builds like level 1 and level 99
            // like level 60. Level 1 gives a 3 by 3 board with 3 pipes and a 0.2 chance. Level 60
            // gives 10 by 8 with 62 pipes, and its chance of 3.15 is capped to 0.7.
            level = Math.Max(1, Math.Min(MaxLevel, level));
            int wide = Math.Min(10, 3 + (level - 1) / 3);
            int tall = Math.Min(8, 3 + (level - 1) / 4);
            int pipes = 2 + level;
            double pRandom = Math.Min(0.7, 0.15 + 0.05 * level);
            return (wide, tall, pipes, pRandom);
        }

        /// <summary>
        /// Slides a step allows in total: the scramble's length plus half of it again,
        /// kept between 3 and <see cref="MostSpare"/> extra slides.
        /// </summary>
        public static int BudgetFor(int scramble)
        {
            // A scramble of 4 allows 4 + 3 = 7 slides, because half of 4 is raised to the minimum
            // of 3. A scramble of 30 allows 30 + 9 = 39, because half of 30 is capped at
            // MostSpare.
            return scramble + Math.Max(3, Math.Min(MostSpare, scramble / 2));
        }

        /// <summary>
        /// The seconds a step is worth at this much pressure — <see cref="SecondsPerSlide"/>
        /// for every slide its allowance buys, at least twenty, over
        /// <see cref="Squeeze.Answer"/>'s shrink. Zero with the pressure off.
        /// </summary>
        public static double ClockFor(int budget, int pressure)
        {
            if (pressure <= 0) return 0d;
            // A budget of 7 is worth 14 seconds, which is raised to 20 before the shrink is
            // applied.
            return Squeeze.Answer(Math.Max(20d, SecondsPerSlide * budget), pressure);
        }

        public void StartGame()
        {
            // A run starts only from Ready. Once finished, it needs ResetGame first.
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Sliding;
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
            // Abandoning always settles the run as not passed, whatever was scored so far.
            Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            // A zero StepClock means the pressure is off, so a sliding step with no clock never
            // times out here.
            if (Current == Step.Sliding && StepClock > 0d)
            {
                StepClockLeft = Math.Max(0d, StepClockLeft - seconds);
                if (StepClockLeft > 0d) return;
                // A timeout settles the board as wrong and moves it to OutOfMoves. EndBoard has
                // already set the pause, so later ticks run the pause path below.
                TimedOut = true;
                EndBoard(false);
                Current = Step.OutOfMoves;
                return;
            }

            // Only a settled step counts down the feedback pause. While sliding without a clock,
            // ticks do nothing.
            if (Current != Step.Filled && Current != Step.OutOfMoves) return;

            _timer -= seconds;
            if (_timer > 0d) return;

            // This is checked only after the pause, so the last board's result still stays on
            // screen for FeedbackPause seconds.
            if (_finder.IsDone)
            {
                Finish(_finder.Correct >= _passCorrect);
                return;
            }

            NewBoard();
            Current = Step.Sliding;
        }

        /// <summary>Slides one pipe into the empty cell.</summary>
        public bool Slide(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Sliding) return false;
            if (!Board.Slide(dx, dy)) return false;

            AfterMove();
            return true;
        }

        public MiniGameScore GetScore()
        {
            int total = _finder.Step;
            // The share is taken over answered steps only, so it is zero before any board is
            // settled.
            double percent = total == 0 ? 0d : (double)_finder.Correct / total;

            // This counts slides beyond the scramble over the whole run. For example, 40 slides
            // against scrambles totalling 25 gives 15 extra, which earns the tag.
            int extra = Math.Max(0, _totalMoves - _totalScramble);
            string[] tags = extra >= 15
                ? new[] { "trial_and_error" }
                : null;

            return new MiniGameScore(percent, total - _finder.Correct, 0, 0,
                tags, total > 0 ? _finder.LimitShare : -1d);
        }

        void AfterMove()
        {
            // Filling is checked before the budget, so a board filled on its very last allowed
            // slide counts as correct.
            if (Board.Filled)
            {
                EndBoard(true);
                Current = Step.Filled;
                return;
            }

            // A board that ran out of slides without being filled counts as wrong.
            if (Board.Moves >= MoveBudget)
            {
                EndBoard(false);
                Current = Step.OutOfMoves;
            }
        }

        void EndBoard(bool right)
        {
            // Boards that time out also add their slides and scramble here, so they count toward
            // the trial-and-error total.
            _totalMoves += Board.Moves;
            _totalScramble += Board.ScrambleMoves;
            _finder.Record(right);
            _timer = FeedbackPause;
        }

        void NewBoard()
        {
            var (width, height, pipes, pRandom) = Shape(_finder.Level);
            Board = new SlideBoard(_random, width, height, pipes, pRandom);
            MoveBudget = BudgetFor(Board.ScrambleMoves);
            StepClock = ClockFor(MoveBudget, _finder.Pressure);
            StepClockLeft = StepClock;
            TimedOut = false;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
