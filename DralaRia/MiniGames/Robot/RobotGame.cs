using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Robot
{
    /// <summary>
    /// The child writes a program of arrow blocks that takes a robot to the star of a board,
    /// then watches it run one block at a time.
    /// </summary>
    public sealed class RobotGame : IMiniGame, IStepRun, IAnswerPause
    {
        public enum Step { Waiting, Writing, Running, Right, Wrong, Done }

        /// <summary>How long one block of the program takes to run.</summary>
        public const double BlockSeconds = 0.45;

        /// <summary>
        /// Seconds on the result; a wrong answer stays longer so the child can see where the robot
        /// ended.
        /// </summary>
        public const double RightPause = 1;
        public const double WrongPause = 3;
        /// <summary>
        /// The writing time at no pressure, before Squeeze.Answer scales it.
        /// </summary>
        private const double TopClock = 40;

        private readonly RobotMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _blockTime;

        public RobotGame(string kind, RobotMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException("kind");
            _maker = maker ?? throw new ArgumentNullException("maker");
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        public RobotRound Round { get; private set; }
        public List<int> Program { get; } = new List<int>();
        /// <summary>The next arrow to program: one of the blocks, or Blocks for Go.</summary>
        public int Cursor { get; private set; }

        /// <summary>How many blocks the round offers: 4 once Forward 3 is in play.</summary>
        public int Blocks { get { return Round == null || !Round.Loops ? 3 : 4; } }

        /// <summary>The robot now, what the screen shows.</summary>
        public int Cell { get; private set; }
        public int Facing { get; private set; }

        /// <summary>The block that is running, or -1 before the first.</summary>
        public int RunningBlock { get; private set; }
        public double BlockProgress
        {
            get { return Current != Step.Running ? 0 : Math.Min(1, _blockTime / BlockSeconds); }
        }

        /// <summary>Where the robot stood before the running block.</summary>
        public int FromCell { get; private set; }
        public int FromFacing { get; private set; }

        /// <summary>The robot tried to move forward but stayed on its square.</summary>
        public bool Bumped { get; private set; }

        public bool ShowingAnswer { get { return State == MiniGameState.Playing && Current == Step.Wrong; } }

        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>
        /// Counted from 1 and capped, so after the last answer it stays on the last step.
        /// </summary>
        public int StepNumber { get { return Math.Min(_finder.Step + 1, _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException("setup");
            _random = new Random(setup.Seed);
            // maxLevel is clamped to the levels the maker has, so Make never receives a level
            // beyond its tables.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int rounds = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark can never be higher than the number of rounds.
            _passCorrect = Math.Min(rounds, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                rounds,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // A round is made now so the board can be shown while the game waits to start.
            NewRound();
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

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Writing:
                    // A limit of 0 means the round has no clock.
                    if (TimeLimit <= 0) break;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0) Record(false);
                    break;
                case Step.Running:
                    _blockTime += seconds;
                    // A long tick can run several blocks at once. The loop stops once a block
                    // records the result, so the time left over is not spent on the next round.
                    while (_blockTime >= BlockSeconds && Current == Step.Running)
                    {
                        _blockTime -= BlockSeconds;
                        NextBlock();
                    }
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // After the last step the game is passed on enough correct answers, otherwise
                    // the next board begins.
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Begin(); }
                    break;
            }
        }

        /// <summary>Moves the cursor over the blocks and Go.</summary>
        public void Move(int dx)
        {
            if (State != MiniGameState.Playing || Current != Step.Writing || dx == 0) return;
            // The cursor runs from 0 to Blocks, where Blocks itself stands for Go.
            Cursor = Math.Max(0, Math.Min(Blocks, Cursor + Math.Sign(dx)));
        }

        /// <summary>
        /// Adds the block under the cursor, or sends the robot off when the cursor is on Go.
        /// </summary>
        public bool UseCursor()
        {
            return Cursor < Blocks ? Add(Cursor) : Go();
        }

        /// <summary>Puts one of the blocks on the end of the program.</summary>
        public bool Add(int block)
        {
            // The program can hold at most Round.Places blocks, which is one more than the
            // solution on the first three levels.
            if (State != MiniGameState.Playing || Current != Step.Writing || block < 0 || block >= Blocks || Program.Count >= Round.Places) return false;
            Program.Add(block);
            return true;
        }

        public bool Undo()
        {
            if (State != MiniGameState.Playing || Current != Step.Writing || Program.Count == 0) return false;
            Program.RemoveAt(Program.Count - 1);
            return true;
        }

        /// <summary>Sends the robot off along the program.</summary>
        public bool Go()
        {
            if (State != MiniGameState.Playing || Current != Step.Writing || Program.Count == 0) return false;
            Current = Step.Running;
            RunningBlock = -1;
            // The first block starts straight away, and the star is checked only at the start of
            // the following call, so each block gets its full time on screen.
            NextBlock();
            _blockTime = 0;
            return true;
        }

        public MiniGameScore GetScore()
        {
            int tried = _finder.Step;
            return new MiniGameScore(tried == 0 ? 0 : (double) _finder.Correct / tried, tried - _finder.Correct, 0, 0, null,
                tried > 0 ? _finder.LimitShare : -1);
        }

        // --- one arrow at a time ---

        /// <summary>
        /// Records a win if the last block reached the star, a miss if the program has run out,
        /// and otherwise runs the next block.
        /// </summary>
        private void NextBlock()
        {
            // The star is checked after the block has been shown, before another block runs.
            // Running out of blocks without reaching the star is a miss.
            if (RunningBlock >= 0 && Cell == Round.Star) { Record(true); return; }
            RunningBlock++;
            if (RunningBlock >= Program.Count) { Record(false); return; }

            FromCell = Cell;
            FromFacing = Facing;
            int cell = Cell, facing = Facing, block = Program[RunningBlock];
            RobotMaker.Run(Round, ref cell, ref facing, block);
            bool turned = block == RobotMaker.Left || block == RobotMaker.Right;
            // A forward block that leaves the robot on its cell hit an edge or a wall. A Forward3
            // block that moved even one cell does not count as a bump.
            Bumped = !turned && cell == Cell;
            Cell = cell; Facing = facing;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            Program.Clear();
            Cursor = 0;
            Cell = Round.Start;
            Facing = Round.Facing;
            FromCell = Cell; FromFacing = Facing;
            RunningBlock = -1;
            Bumped = false;
        }

        private void Begin()
        {
            Current = Step.Writing;
            // Only some levels are clocked, as Squeeze.Clocked decides.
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

    /// <summary>
    /// Registers the Robot game with the factory.
    /// </summary>
    public static class RobotGames
    {
        public const string Guide = "robot.guide";

        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null) return null;
            factory.Register(Guide, () => new RobotGame(Guide, new RobotMaker()));
            return factory;
        }
    }
}
