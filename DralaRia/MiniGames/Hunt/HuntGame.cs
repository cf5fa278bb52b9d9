/*
 * Runs the token hunt as a small state machine. Initialize seeds the random source and caps the
 * level, ResetGame builds a LimitFinder from the setup and makes the first board, and StartGame
 * moves from Ready to Playing and starts the hunt clock. Touch, or TouchCursor after Move, scores
 * each board once through Record, which passes the outcome to the finder and starts a pause. Tick
 * counts down the hunt clock and that pause, then Next either finishes the game or asks the maker
 * for a board at the finder's current level. NewRound rebuilds all per-board state, and ResetGame
 * throws until Initialize has run.
 */
using System;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Hunt
{
    /// <summary>
    /// Hunting tokens: find every token matching the one shown,
    /// touching each once. A wrong touch ends the round and shows what should have
    /// been touched, instead of letting the child tap onwards to guess the rule.
    /// </summary>
    public sealed class HuntGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>
        /// The hunt clock starts from TopClock, shortened by Squeeze.Answer under pressure, but
        /// Hunt never lets it drop below LeastClock seconds.
        /// </summary>
        private const double TopClock = 40;
        private const double LeastClock = 20;

        /// <summary>The pause after a board is cleared, in seconds.</summary>
        public const double RightPause = 0.8;

        /// <summary>One play of a round.</summary>
        public enum Step
        {
            Waiting,
            Hunting,
            Right,
            Wrong,
            Done
        }

        private readonly HuntMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        /// <summary>
        /// Rebuilt on every ResetGame. Its Level chooses each board, and its Step and Correct feed
        /// StepNumber, Next and GetScore.
        /// </summary>
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Seconds left in the Right or Wrong pause. Tick counts it down and calls Next when it
        /// reaches zero.
        /// </summary>
        private double _timer;

        /// <summary>
        /// One flag per cell of the current board. It starts empty, so Found reads false before the
        /// first board exists.
        /// </summary>
        private bool[] _found = Array.Empty<bool>();

        public HuntGame(string kind, HuntMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public HuntRound Round { get; private set; }

        /// <summary>Which cell was wrongly touched last, so the screen can mark it.</summary>
        public int Mistake { get; private set; } = -1;

        /// <summary>Tokens of the target found so far this round.</summary>
        public int Progress { get; private set; }

        /// <summary>The selected cell, drawn so a keys-only child can tell where they are.</summary>
        public int Cursor { get; private set; }

        /// <summary>
        /// Out-of-range cells read false instead of throwing.
        /// </summary>
        public bool Found(int cell) => cell >= 0 && cell < _found.Length && _found[cell];

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Ends the pause at once (the key is always the way out).</summary>
        public void EndAnswerPause()
        {
            // Only the wrong-answer pause can be cut short. Zeroing the timer lets the next Tick
            // call Next.
            if (State == MiniGameState.Playing && Current == Step.Wrong)
                _timer = 0;
        }

        /// <summary>Why the mistake happened, showing what was really there to touch.</summary>
        public string WhyKey =>
            Current == Step.Wrong && Round != null ? "q.why.count_targets" : null;

        /// <summary>
        /// Null whenever WhyKey is null, so Round is read only during a wrong step. The arguments
        /// are the target's shape, its colour and how many targets the board held.
        /// </summary>
        public string[] WhyArgs => WhyKey == null
            ? null
            : new[] { TokenWhy.Shape(Round.Target), TokenWhy.Color(Round.Target), Round.Count.ToString() };

        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>
        /// Once Record has counted the board, the +1 is dropped so the number stays on the board
        /// just played. For example, Step is 3 while hunting the fourth board, giving 4; after
        /// Record, Step becomes 4 and the +0 keeps showing 4. The result is capped at TotalSteps.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step +
            (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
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
            // Clamped to 1 through the maker's level count, defaulting to that count.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at steps so passing stays possible; for example, steps 3 with passCorrect 5
            // gives 3.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup,
                min: 1,
                max: _maxLevel,
                start: Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                totalSteps: steps,
                searchSteps: _setup.GetInt("searchSteps", 5, 0, 100),
                pushEvery: _setup.GetInt("pushEvery", 3, 2, 100),
                searchStep: _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // The first board is made while still Ready, so it can be drawn before StartGame. The
            // clock starts only in Hunt.
            NewRound();
        }

        public void StartGame()
        {
            // A second call, or a call after Finish, does nothing.
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Hunt();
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
            // Abandoning counts as a failed game.
            if (State != MiniGameState.Finished) Finish(false);
        }

        public void Tick(double seconds)
        {
            // Nothing counts down outside Playing, so a pause freezes both the hunt clock and the
            // answer pauses.
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Hunting:
                    // A TimeLimit of 0 marks an unclocked board.
                    if (TimeLimit <= 0) return;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // Running out of time records a miss but leaves Mistake at -1, because no cell
                    // was touched wrongly.
                    if (TimeLeft <= 0) Record(false);
                    break;

                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;

                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        /// <summary>Keyboard-style movement; clamps at the board's edges.</summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Hunting) return;
            // Math.Sign moves one cell per call whatever the size of dx, and clamping stops the
            // cursor from wrapping to another row. For example, with 6 columns and Cursor 11 (x 5,
            // y 1), dx +1 keeps x at 5.
            int x = Math.Max(0, Math.Min(Round.Columns - 1, Cursor % Round.Columns + Math.Sign(dx)));
            int y = Math.Max(0, Math.Min(Round.Rows - 1, Cursor / Round.Columns + Math.Sign(dy)));
            Cursor = y * Round.Columns + x;
        }

        public bool? TouchCursor() => Touch(Cursor);

        /// <summary>
        /// Touches a cell. Returns null when the touch is ignored or the round goes on,
        /// false for a wrong cell, and true when the last target is found.
        /// </summary>
        public bool? Touch(int cell)
        {
            if (State != MiniGameState.Playing || Current != Step.Hunting ||
                cell < 0 || cell >= Round.Cells.Length) return null;

            // The cursor follows touches, so keys carry on from the last touched cell.
            Cursor = cell;
            if (_found[cell]) return null; // already touched: nothing, and nothing scored.

            // Any wrong token ends the board at once, even after some targets were found.
            if (Round.Cells[cell] != Round.Target)
            {
                Mistake = cell;
                Record(false);
                return false;
            }

            // The _found check means Progress counts distinct target cells. With Count 4, the
            // fourth distinct target returns true.
            _found[cell] = true;
            Progress++;
            if (Progress >= Round.Count)
            {
                Record(true);
                return true;
            }
            return null;
        }

        public MiniGameScore GetScore()
        {
            // Accuracy is correct over answered steps, or 0 before any step. limitShare is -1
            // until something has been answered.
            int total = _finder.Step;
            return new MiniGameScore(
                accuracy: total == 0 ? 0 : (double)_finder.Correct / total,
                errors: total - _finder.Correct,
                hintsUsed: 0,
                repetitions: 0,
                errorTypes: null,
                limitShare: total > 0 ? _finder.LimitShare : -1);
        }

        void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A miss always pauses for a fixed 1 second. A cleared board pauses for RightPause.
            _timer = right ? RightPause : 1.0;
        }

        void Next()
        {
            // The game passes when correct steps reach _passCorrect once the finder reports it is
            // done.
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound();
            Hunt();
        }

        void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            // A board with nothing to find could only end by the clock, so it is refused.
            if (Round.Count <= 0 || Round.Cells.Length == 0)
                throw new InvalidOperationException("A board needs tokens to find.");
            _found = new bool[Round.Cells.Length];
            Progress = 0;
            Mistake = -1;
            // The cursor starts mid-board; for example, a 5 by 4 board of 20 cells starts at cell
            // 10.
            Cursor = Round.Cells.Length / 2;
        }

        void Hunt()
        {
            Current = Step.Hunting;
            // Squeeze.Clocked decides from the level and _maxLevel whether this board is timed.
            // Otherwise TimeLimit is 0 and Tick leaves the clock alone.
            TimeLimit = DralaRia.MiniGames.Runtime.Squeeze.Clocked(_finder.Level, _maxLevel)
                ? Math.Max(LeastClock, DralaRia.MiniGames.Runtime.Squeeze.Answer(TopClock, _finder.Pressure))
                : 0;
            TimeLeft = TimeLimit;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            // With State Finished, Tick, Touch and Move all return without acting.
            Current = Step.Done;
        }
    }
}
