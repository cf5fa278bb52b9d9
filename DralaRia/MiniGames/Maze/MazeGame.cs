/*
 * Runs a maze game in rounds. Each round the maker builds a maze at the finder's current level.
 * The player moves a cursor among the doors of the current crossing and picks one, and the pick is
 * judged only after a short walk. A wrong door or an empty clock ends the round as a miss,
 * reaching the last crossing ends it as a hit, and each result is passed to the LimitFinder, which
 * tracks the level and the steps. Initialize must run before ResetGame or StartGame, and Tick
 * drives every timed change between the steps.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;
using Squeeze = DralaRia.MiniGames.Runtime.Squeeze;

namespace DralaRia.MiniGames.Maze {
    public sealed class MazeGame : IMiniGame, IStepRun, IAnswerPause {
        public enum Step { Waiting, Choosing, Walking, Right, Wrong, Done }
        /// <summary>
        /// A wrong answer pauses for WrongPause seconds, unless EndAnswerPause cuts it short.
        /// </summary>
        public const double WalkSeconds = 0.4, RightPause = 0.9, WrongPause = 3.0;
        /// <summary>
        /// The base answer time, in seconds, handed to Squeeze.Answer with the finder's pressure on
        /// clocked levels.
        /// </summary>
        const double TopClock = 30;
        readonly MazeMaker _maker;
        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        /// <summary>
        /// _passCorrect is held to at most the step count, so a pass can always be reached.
        /// </summary>
        int _passCorrect, _maxLevel;
        /// <summary>
        /// _timer counts down the pause after a result, and _walk counts up from zero during a
        /// walk.
        /// </summary>
        double _timer, _walk;

        public MazeGame(string kind, MazeMaker maker) {
            Kind = kind ?? throw new ArgumentNullException("kind");
            _maker = maker ?? throw new ArgumentNullException("maker");
        }
        public string Kind { get; private set; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public MazeRound Round { get; private set; }
        /// <summary>
        /// Holds the door picked at each crossing so far, so its count is the index of the crossing
        /// now being chosen.
        /// </summary>
        public List<int> Path { get; } = new List<int>();
        public int Cursor { get; private set; }
        /// <summary>
        /// Stays -1 unless a wrong door is walked to, and then holds that door's index.
        /// </summary>
        public int Mistake { get; private set; } = -1;
        // How far down the way the chooser is walking, so it can be drawn walking down it.
        public double WalkProgress { get { return Current == Step.Walking ? Math.Min(1, _walk / WalkSeconds) : 1; } }
        public bool ShowingAnswer { get { return State == MiniGameState.Playing && Current == Step.Wrong; } }
        /// <summary>
        /// Zeroing the timer lets the next Tick leave the Wrong step at once, and a call at any
        /// other time does nothing.
        /// </summary>
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        /// <summary>
        /// This is one-based and capped: with 10 steps and all 10 answered it shows 10, not 11.
        /// </summary>
        public int StepNumber { get { return Math.Min(_finder.Step + 1, _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        public void Initialize(MiniGameSetup setup) {
            _setup = setup ?? throw new ArgumentNullException("setup");
            _random = new Random(setup.Seed);
            // The level cap comes from the setup but can never exceed the levels the maker knows.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame() {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // For example, steps 3 with the default passCorrect of 5 gives a pass mark of 3.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready; Passed = false;
            Current = Step.Waiting;
            // A round is made here, so a maze exists to draw while the game is still Ready.
            NewRound();
        }

        public void StartGame() { if (State != MiniGameState.Ready) return; State = MiniGameState.Playing; Begin(); }
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        /// <summary>
        /// Abandoning counts as a fail.
        /// </summary>
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds) {
            if (State != MiniGameState.Playing) return;
            switch (Current) {
                case Step.Choosing:
                    // Without a limit the chooser may take as long as needed.
                    if (TimeLimit <= 0) break;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // A clock that runs out counts as a wrong answer, and Mistake stays -1 because
                    // no door was reached.
                    if (TimeLeft <= 0) Record(false);
                    break;
                case Step.Walking:
                    _walk += seconds;
                    if (_walk < WalkSeconds) break;
                    // last is the crossing just walked through, checked against the right door at
                    // the same index.
                    int last = Path.Count - 1;
                    // A door is judged only once the walk to it ends, so the walk is drawn before
                    // a wrong door is marked.
                    if (Path[last] != Round.Right[last]) { Mistake = Path[last]; Record(false); break; }
                    // Reaching the last crossing through right doors wins the round.
                    if (Path.Count >= Round.Crossings) { Record(true); break; }
                    // The clock is not reset here, because Begin runs only at the start of a
                    // round, so one time limit covers every crossing.
                    Current = Step.Choosing;
                    // The next crossing may have fewer doors, so the cursor is pulled back into
                    // range.
                    Cursor = Math.Min(Cursor, Round.Rooms[Path.Count].Length - 1);
                    break;
                case Step.Right: case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // When the finder has no steps left, the game ends, and it passes only with
                    // enough right steps.
                    if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); break; }
                    NewRound();
                    // The new maze gets a fresh clock.
                    Begin();
                    break;
            }
        }

        public void Move(int dy) {
            if (State != MiniGameState.Playing || Current != Step.Choosing || dy == 0) return;
            // For example, with three doors and the cursor on door 2, Move(5) stays on 2 and
            // Move(-5) goes to 1.
            Cursor = Math.Max(0, Math.Min(Round.Rooms[Path.Count].Length - 1, Cursor + Math.Sign(dy)));
        }
        public bool PickAtCursor() { return Pick(Cursor); }
        public bool Pick(int room) {
            if (State != MiniGameState.Playing || Current != Step.Choosing ||
                room < 0 || room >= Round.Rooms[Path.Count].Length) return false;
            // The pick is only recorded here, and Tick judges it once the walk ends.
            Path.Add(room);
            Cursor = room;
            Current = Step.Walking;
            _walk = 0;
            return true;
        }

        public MiniGameScore GetScore() {
            int viewed = _finder.Step, correct = _finder.Correct;
            // For example, 7 right out of 10 answered gives 0.7 and 3 wrong, and the last value is
            // -1 until some step is answered.
            return new MiniGameScore(viewed == 0 ? 0 : (double)correct / viewed,
                viewed - correct, 0, 0, null, viewed > 0 ? _finder.LimitShare : -1);
        }

        void Record(bool right) {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // This pause counts down in Tick before the next round or the end.
            _timer = right ? RightPause : WrongPause;
        }
        /// <summary>
        /// Every round starts on the first door with no mistake marked.
        /// </summary>
        void NewRound() { Round = _maker.Make(_finder.Level, _random); Path.Clear(); Cursor = 0; Mistake = -1; }
        void Begin() {
            Current = Step.Choosing;
            // A limit of 0 means no clock for this round.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }
        /// <summary>
        /// Passed is set before the state flips, so anything reading Finished also sees the
        /// outcome.
        /// </summary>
        void Finish(bool passed) { Passed = passed; State = MiniGameState.Finished; Current = Step.Done; }
    }
}
