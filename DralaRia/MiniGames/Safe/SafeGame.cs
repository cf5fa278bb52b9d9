using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Safe
{
    /// <summary>A code is shown briefly and the player must key it back into a pad.</summary>
    public sealed class SafeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>How long a right answer rests before the next code.</summary>
        public const double RightPause = 1.1; // seconds
        /// <summary>Held still before the code begins to show.</summary>
        public const double Breath = 0.5; // seconds
        /// <summary>Answer time at the top level, before practice squeezes it.</summary>
        private const double TopClock = 20; // seconds
        /// <summary>Phases of a round.</summary>
        public enum Step
        {
            /// <summary>Before the game starts.</summary>
            Waiting,
            /// <summary>The code is shown.</summary>
            Watching,
            /// <summary>The player is keying the code in.</summary>
            Keying,
            /// <summary>Last was right.</summary>
            Right,
            /// <summary>Last was wrong.</summary>
            Wrong,
            /// <summary>Finished.</summary>
            Done
        }

        private readonly SafeMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _clock;
        private List<int> _answer;

        /// <summary>Creates a code memory game.</summary>
        public SafeGame(string kind, SafeMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        /// <summary>Identifier of the activity.</summary>
        public string Kind { get; }
        /// <summary>Current phase.</summary>
        public MiniGameState State { get; private set; }
        /// <summary>Whether the standard was met.</summary>
        public bool Passed { get; private set; }
        /// <summary>What is happening now.</summary>
        public Step Current { get; private set; } = Step.Waiting;
        /// <summary>This round.</summary>
        public SafeRound Round { get; private set; }
        /// <summary>How many digits have been keyed correctly this round.</summary>
        public int Progress { get; private set; }
        /// <summary>The answer so far - for the tally, never the code itself.</summary>
        public IReadOnlyList<int> Keyed => _answer.GetRange(0, Progress);
        /// <summary>The digit on screen while it is shown, -1 otherwise.</summary>
        public int Showing
        {
            get
            {
                // Nothing is shown before the half-second breath or outside the watching phase, so
                // the pad stays blank while the child settles.
                if (Round == null || Current != Step.Watching || _clock < Breath) return -1;
                // Each digit owns one ShowSeconds slot; with 0.5 s breath and 1 s slots, a clock
                // of 2.3 gives 1.8, so index 1.
                double into = (_clock - Breath) / Round.ShowSeconds;
                int index = (int)Math.Floor(into);
                // The last fifth of every slot is left blank, so two equal digits in a row still
                // read as two flashes.
                if (index >= Round.Digits.Count || into - index > 0.8) return -1; // the blank between digits
                return Round.Digits[index];
            }
        }

        /// <summary>How many digits have been revealed so far - used to draw them one at a time.</summary>
        public int Shown => Round == null || Current != Step.Watching || _clock < Breath
            ? 0 : Math.Min(Round.Digits.Count, (int)Math.Floor((_clock - Breath) / Round.ShowSeconds) + 1);

        /// <summary>True while a wrong answer is shown.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
        /// <summary>The learner has read the answer.</summary>
        public void EndAnswerPause() { if (State == MiniGameState.Playing && Current == Step.Wrong) _timer = 0; }

        /// <summary>
        /// Key of the explanation shown after a wrong code; a backwards code has its own.
        /// </summary>
        public string WhyKey => Current != Step.Wrong || Round == null ? null
            : Round.Backwards ? "q.why.digit_span.back" : "q.why.digit_span.ask";

        /// <summary>The numbers the explanation needs: the code as shown and the answer it asked for.</summary>
        public string[] WhyArgs => WhyKey == null ? null
            : new[] { string.Join(" ", Round.Digits), string.Join(" ", _answer) };
        /// <summary>Seconds for this code, 0 when there is no limit.</summary>
        public double TimeLimit { get; private set; }
        /// <summary>Seconds left to key it in.</summary>
        public double TimeLeft { get; private set; }

        /// <inheritdoc />
        public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
        /// <inheritdoc />
        public int Steps => _finder.TotalSteps;
        /// <inheritdoc />
        public int StepsAnswered => _finder.Step;
        /// <inheritdoc />
        public int CorrectSteps => _finder.Correct;
        /// <summary>Correct answers needed to pass.</summary>
        public int PassCorrect => _passCorrect;
        /// <summary>Difficulty being found.</summary>
        public int Level => _finder.Level;
        /// <summary>Practice standing on top of the limit found.</summary>
        public int Pressure => _finder.Pressure;

        /// <inheritdoc />
        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // The level cap cannot rise above what the maker can build.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        /// <inheritdoc />
        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int attempts = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark can never exceed the number of steps, so a run can always be passed.
            _passCorrect = Math.Min(attempts, _setup.GetInt("passCorrect", 5, 1, 100));
            // The start level is clamped both by GetInt and by the cap, keeping it inside 1 to the
            // maximum level.
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                attempts, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        /// <inheritdoc />
        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Watch();
        }

        /// <inheritdoc />
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        /// <inheritdoc />
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        /// <inheritdoc />
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>Seconds for the code to show.</summary>
        public double ShowTime => Breath + Round.Digits.Count * Round.ShowSeconds;

        /// <inheritdoc />
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Watching:
                    _clock += seconds;
                    if (_clock >= ShowTime) { Current = Step.Keying; }
                    break;
                case Step.Keying:
                    // An unclocked code waits for the child indefinitely; TimeLeft is only counted
                    // down when a limit was set.
                    if (TimeLimit <= 0) return;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0) Record(false);
                    break;
                case Step.Wrong:
                    // A wrong answer waits on EndAnswerPause to zero the timer, so the answer
                    // stays shown until the learner has read it.
                    if (_timer <= 0) { Next(); }
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) { Next(); }
                    break;
            }
        }

        /// <summary>Moves the cursor across the pad: columns wrap, rows between 7-8-9, 4-5-6 and 1-2-3.</summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Keying) return;
            // Keys 1-9 sit in three columns from the top row 1-2-3 down, and 0 takes row 3;
            // (Cursor - 1) / 3 gives row 0 for 1-3, so dy moves toward 0 as it grows.
            int col = Cursor == 0 ? 1 : (Cursor - 1) % 3;
            int row = Cursor == 0 ? 3 : (Cursor - 1) / 3;
            // Row 3 holds only the 0 key, so sideways moves are ignored there and the column is
            // kept for moving back up.
            if (row < 3) col = Math.Max(0, Math.Min(2, col + Math.Sign(dx)));
            row = Math.Max(0, Math.Min(3, row + Math.Sign(dy)));
            // Any column on row 3 maps to 0, which is why 0 is always reached from the middle.
            Cursor = row == 3 ? 0 : row * 3 + col + 1;
        }

        /// <summary>Key hovered on the pad, 0-9.</summary>
        public int Cursor { get; private set; } = 5;

        /// <summary>Accepts the key under the cursor: 0 is the bottom middle just as moving onto it points.</summary>
        public bool? PressCursor() => Press(Cursor);

        /// <summary>Digit the learner missed, shown on the pad as the answer (-1 when there was none).</summary>
        public int Mistake { get; private set; } = -1;

        /// <summary>Accepts a digit typed by hand. Null until the code is complete.</summary>
        public bool? Press(int digit)
        {
            if (State != MiniGameState.Playing || Current != Step.Keying || digit < 0 || digit > 9) return null;
            Cursor = digit;
            // The first wrong digit ends the round at once; later digits are never compared.
            if (digit != _answer[Progress])
            {
                Mistake = digit;
                Record(false);
                return false;
            }
            // Progress only grows on a right digit, so Keyed never reveals digits that were not
            // yet entered.
            if (++Progress < _answer.Count) return null;
            Record(true);
            return true;
        }

        /// <inheritdoc />
        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps, steps - _finder.Correct, limitShare: steps > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // The one-second wrong pause is not counted down by Tick; it only matters as a
            // positive value until EndAnswerPause clears it.
            _timer = right ? RightPause : 1.0;
        }

        private void Next()
        {
            // The pass is judged only after the pause of the last step, so its right or wrong
            // screen is still shown.
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound();
            Watch();
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            // Showing, Progress and Press all index the first digit, so an empty code would fail
            // later in harder ways.
            if (Round.Digits.Count == 0) throw new InvalidOperationException("A code needs digits.");
            _answer = Round.Answer;
            Progress = 0;
            Mistake = -1;
            Cursor = 5;
        }

        private void Watch()
        {
            Current = Step.Watching;
            _clock = 0;
            // The clock runs only at levels Squeeze marks as clocked, and its length shrinks with
            // pressure from the top-level 20 seconds.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0.0;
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
