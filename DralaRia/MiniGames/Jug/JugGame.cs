/*
 * Runs the Water Jugs game. In each round the child carries water between the tap (place 0), the
 * jugs (1 up to the jug count) and the sink (the last place) to leave the target amount in some
 * jug within MovesLeft pours, and within a clock at the levels Squeeze.Clocked selects. Press
 * works as pick up, then set down: the first press selects a source, and a press on another place
 * pours through JugMaker.Move, after which the round is checked for success or for running out of
 * moves. Record passes the result to the LimitFinder and starts a pause. Tick ends that pause and
 * either finishes the game or makes the next puzzle at the finder's level, handing over the last
 * puzzle so JugMaker can avoid repeating it.
 */
using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Jug
{
    /// <summary>
    /// Water Jugs: an amount made with pours alone, within a number of moves.
    /// </summary>
    public sealed class JugGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Step
        {
            Waiting,
            Pouring,
            Right,
            Wrong,
            Done
        }

        /// <summary>
        /// A miss holds the screen much longer than a success, while WhyArgs shows the shortest
        /// way.
        /// </summary>
        public const double RightPause = 1.4;
        public const double WrongPause = 4.0;

        /// <summary>The longest any round may take, at the hardest level.</summary>
        public const double TopClock = 120;

        /// <summary>The place of the tap.</summary>
        public const int Tap = 0;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Seconds left in the Right or Wrong pause, counted down by Tick.
        /// </summary>
        private double _timer;

        public JugGame(string kind)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public JugPuzzle Puzzle { get; private set; }
        /// <summary>
        /// One entry per jug in capacity order: index i is place i + 1.
        /// </summary>
        public int[] Amounts { get; private set; } = Array.Empty<int>();
        public int MovesLeft { get; private set; }

        /// <summary>Places: 0 is the tap, 1 to Jugs are the jugs, the sink is last.</summary>
        public int Sink => Puzzle.Capacities.Length + 1;

        /// <summary>-1 when nothing is being carried.</summary>
        public int Selected { get; private set; } = -1;

        /// <summary>Where the latest pour went, so the screen can show what it did.</summary>
        public int LastMoveAt { get; private set; } = -1;

        /// <summary>
        /// Ranges from 0 (the tap) to Sink.
        /// </summary>
        public int Cursor { get; private set; }
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        /// <summary>
        /// Tells the screen a miss came from the clock rather than from running out of moves.
        /// NewPuzzle clears it.
        /// </summary>
        public bool TimedOut { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Ends the pause after a miss at once.</summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>The shortest way to make the amount, shown only after a miss.</summary>
        public string WhyKey =>
            Current == Step.Wrong && Puzzle != null ? "q.why.jug" : null;

        public string[] WhyArgs
        {
            get
            {
                // Returns an empty array rather than null when there is no puzzle.
                if (Puzzle == null) return Array.Empty<string>();
                // Rows one to the end: the first row is every jug empty.
                var sb = new System.Text.StringBuilder();
                // Way[0] is the all-empty start, so it is skipped. Each later state is joined with
                // "·", and states are separated by arrows. For example, capacities 3 and 5 with
                // Way [0,0], [0,5], [3,2] give "0·5 → 3·2".
                for (int i = 1; i < Puzzle.Way.Count; i++)
                {
                    if (i > 1) sb.Append(" → ");
                    sb.Append(string.Join("·", Puzzle.Way[i]));
                }
                return new[] { Puzzle.Shortest.ToString(), sb.ToString() };
            }
        }

        /// <summary>
        /// Unlike the hunt game, this always adds 1 (capped at TotalSteps), including during the
        /// pauses.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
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
            // Clamped to 1 through JugMaker.Levels, defaulting to the highest level.
            _maxLevel = setup.GetInt("maxLevel", JugMaker.Levels, 1, JugMaker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 6, 1, 100);
            // Capped at steps; the defaults are 3 correct out of 6.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup,
                min: 1,
                max: _maxLevel,
                start: Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                totalSteps: steps,
                searchSteps: _setup.GetInt("searchSteps", 3, 0, 100),
                pushEvery: _setup.GetInt("pushEvery", 2, 2, 100),
                searchStep: _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // Clearing the puzzle stops the first puzzle after a reset from being compared with
            // the previous game's last one.
            Puzzle = null;
            NewPuzzle();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            // The game goes straight to pouring, because NewPuzzle has already set the clock.
            Current = Step.Pouring;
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
            if (State != MiniGameState.Finished) Finish(false);
        }

        bool Pouring => State == MiniGameState.Playing && Current == Step.Pouring;

        /// <summary>The tap, or any jug with water in it.</summary>
        public bool CanTakeFrom(int place) =>
            Pouring && (place == 0 || (place > 0 && place < Sink && Amounts[place - 1] > 0));

        /// <summary>
        /// Whether what is held can be poured into this place, changing something.
        /// </summary>
        public bool CanPourTo(int place) =>
            Pouring && Selected >= 0 && place != Selected && place > 0 && place <= Sink &&
            JugMaker.Move(Puzzle.Capacities, Amounts, Selected - 1,
                          place == Sink ? -1 : place - 1) != null;

        /// <summary>
        /// Takes hold of a place, or sets down what is held. <c>true</c> when the press
        /// was used at all, so a press outside any jug is left to the screen.
        /// </summary>
        public bool Press(int place)
        {
            // A refused press returns false, so the screen can handle it itself.
            if (!Pouring || place < 0 || place > Sink) return false;

            // With nothing held, only the tap or a jug with water can be taken; the sink and empty
            // jugs are refused.
            if (Selected < 0)
            {
                if (!CanTakeFrom(place)) return false;
                Selected = place;
                return true;
            }
            // Pressing the held place again puts it down without spending a move.
            if (place == Selected)
            {
                Selected = -1;
                return true;
            }
            // The tap is never a destination, and a pour that changes nothing is refused. For
            // example, holding the tap and pressing a full jug fails CanPourTo, but that jug can
            // be taken from, so it becomes the held place.
            if (!CanPourTo(place))
            {
                // Changing what is carried is not a move.
                if (CanTakeFrom(place)) Selected = place;
                else return false;
                return true;
            }

            // The sink maps to -1 and the tap (Selected 0) maps to -1 as source; a jug place maps
            // to place - 1. For example, Selected 0 and place 2 fill the second jug.
            Amounts = JugMaker.Move(Puzzle.Capacities, Amounts, Selected - 1,
                                    place == Sink ? -1 : place - 1);
            Selected = -1;
            MovesLeft--;
            LastMoveAt = place;

            // Success is checked before moves run out, so reaching the target on the last allowed
            // pour counts as right. The target may appear in any jug.
            if (Array.IndexOf(Amounts, Puzzle.Target) >= 0) Record(true);
            else if (MovesLeft == 0) Record(false);
            return true;
        }

        /// <summary>Sets down what is held, for the screen when the drag ends over nothing.</summary>
        public bool Release()
        {
            // Fails when nothing is held, so the screen knows nothing changed.
            if (!Pouring || Selected < 0) return false;
            Selected = -1;
            return true;
        }

        /// <summary>Buttons and keys: places away, the cursor stops at the ends.</summary>
        public bool MoveCursor(int step)
        {
            if (!Pouring || step == 0) return false;
            // Steps larger than 1 jump, clamped at the ends. For example, with two jugs Sink is 3,
            // so Cursor 1 with step 5 lands on 3. A press at an end returns false.
            int next = Math.Max(0, Math.Min(Sink, Cursor + step));
            if (next == Cursor) return false;
            Cursor = next;
            return true;
        }

        public bool PressCursor() => Press(Cursor);

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Pouring:
                    if (TimeLimit <= 0) return;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0)
                    {
                        // A timeout ends the round as a miss with TimedOut set.
                        TimedOut = true;
                        Record(false);
                    }
                    break;

                // Both pauses end the same way. The next puzzle goes straight to Pouring, with no
                // Waiting step.
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;

                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewPuzzle(); Current = Step.Pouring; }
                    break;
            }
        }

        public MiniGameScore GetScore()
        {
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
            // Clearing the held place stops it carrying into the pause or the next puzzle.
            Selected = -1;
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        void NewPuzzle()
        {
            // The previous puzzle is passed so JugMaker can skip the same capacities and target.
            Puzzle = JugMaker.Make(_finder.Level, _random, Puzzle);
            // Every jug starts empty, matching the first row of Puzzle.Way.
            Amounts = new int[Puzzle.Capacities.Length];
            MovesLeft = Puzzle.Moves;
            Selected = -1;
            Cursor = 0;
            LastMoveAt = -1;
            TimedOut = false;
            // Unlike the hunt game, there is no lower floor here; the limit is whatever
            // Squeeze.Answer gives from TopClock.
            TimeLimit = DralaRia.MiniGames.Runtime.Squeeze.Clocked(_finder.Level, _maxLevel)
                ? DralaRia.MiniGames.Runtime.Squeeze.Answer(TopClock, _finder.Pressure)
                : 0;
            TimeLeft = TimeLimit;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
