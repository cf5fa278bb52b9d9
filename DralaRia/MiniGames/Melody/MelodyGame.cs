using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;
using Squeeze = DralaRia.MiniGames.Runtime.Squeeze;

namespace DralaRia.MiniGames.Melody {
    /// <summary>
    /// A tune is heard a pair at a time: after the first two notes, each right fork sounds one more
    /// note, until every way between neighbouring notes has been chosen.
    /// </summary>
    public sealed class MelodyGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake {
        public enum Step { Waiting, Listening, Choosing, Right, Wrong, Done }
        /// <summary>
        /// All in seconds: the pause after a right tune, the gap between notes of a replay, and how
        /// long the ways take to fly off after a later note.
        /// </summary>
        public const double RightPause = 0.9, NoteSeconds = 0.7, FlySeconds = 0.5;
        const double TopClock = 20;
        readonly MelodyMaker _maker;
        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect, _maxLevel;
        /// <summary>
        /// _timer counts down the pause after an answer; _clock restarts at zero whenever a listen
        /// or an answer begins, and every due time is measured against it.
        /// </summary>
        double _timer, _clock;
        // The notes on the way: each one when it is due, and the note sounded then. They ride on
        // the run's own clock.
        readonly List<double> _dueAt = new List<double>();
        readonly List<int> _dueNote = new List<int>();

        public MelodyGame(string kind, MelodyMaker maker) {
            Kind = kind ?? throw new ArgumentNullException("kind");
            _maker = maker ?? throw new ArgumentNullException("maker");
        }
        public string Kind { get; private set; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public MelodyRound Round { get; private set; }
        public int Progress { get; private set; }
        public int Cursor { get; private set; }
        public int Mistake { get; private set; } = -1;
        public List<int> Sounds { get; } = new List<int>();
        // How far away the ways have gone: grown while a later note is heard, drawn whole once
        // one is chosen, and whole while a wrong tune is replayed.
        public double Flight {
            get {
                // The first pair of a round has no earlier fork to fly away from, so it is drawn
                // whole.
                if (Current != Step.Listening || Progress <= 0) return 1;
                return Math.Min(1, _clock / FlySeconds);
            }
        }
        // Which note of the tune is being sounded while a wrong answer replays it.
        public int Teaching {
            get {
                if (Round == null || Current != Step.Wrong) return -1;
                int note = (int)Math.Floor(_clock / NoteSeconds);
                return note < 0 || note >= Round.Notes.Count ? -1 : note;
            }
        }
        /// <summary>
        /// The answer is showing only once the replayed tune has fully sounded.
        /// </summary>
        public bool ShowingAnswer { get { return State == MiniGameState.Playing && Current == Step.Wrong && _dueAt.Count == 0; } }
        /// <summary>
        /// After a mistake the timer is never counted down, so the next round waits for this call;
        /// a call before the replay ends cuts it short.
        /// </summary>
        public void EndAnswerPause() { if (State == MiniGameState.Playing && Current == Step.Wrong) _timer = 0; }

        // Why the fork was wrong, in terms of the tune: a repeat for a repeat; up or down, with a
        // leap where the note jumped two steps and a step otherwise. The writing owns the words.
        public string WhyKey {
            get {
                // Null once the tune is whole, since no fork is left to explain.
                if (Current != Step.Wrong || Round == null || Progress >= Round.Notes.Count - 1) return null;
                int change = Round.Way(Progress);
                if (change == 0) return "q.why.melody.same";
                if (Round.Leap == 0) return change > 0 ? "q.why.melody.up" : "q.why.melody.down";
                if (Math.Abs(change) == 2) return change > 0 ? "q.why.melody.up_leap" : "q.why.melody.down_leap";
                return change > 0 ? "q.why.melody.up_step" : "q.why.melody.down_step";
            }
        }
        /// <summary>
        /// The reasons take no arguments, so an empty array means "a reason with nothing to fill
        /// in".
        /// </summary>
        public string[] WhyArgs { get { return WhyKey != null ? new string[0] : null; } }
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        /// <summary>
        /// During an answer pause the step just answered is already counted, so one is not added
        /// again.
        /// </summary>
        public int StepNumber { get { return Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        public void Initialize(MiniGameSetup setup) {
            _setup = setup ?? throw new ArgumentNullException("setup");
            _random = new Random(setup.Seed);
            // The level is capped by both the setup and the levels the maker knows.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame() {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark is held to at most the number of steps, so a pass can always be
            // reached.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready; Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame() { if (State != MiniGameState.Ready) return; State = MiniGameState.Playing; Listen(true); }
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds) {
            // Sounds holds only what fell due in this tick, so it is cleared even while paused.
            Sounds.Clear();
            if (State != MiniGameState.Playing) return;
            _clock += seconds;
            // The notes that were due are sounded in the order they fell due.
            for (int at = 0; at < _dueAt.Count; ) {
                if (_dueAt[at] > _clock) { at++; continue; }
                Sounds.Add(_dueNote[at]); _dueAt.RemoveAt(at); _dueNote.RemoveAt(at);
            }
            switch (Current) {
                case Step.Listening:
                    // Once every note on the way has been sounded, a fork can be chosen.
                    if (_dueAt.Count == 0) Current = Step.Choosing;
                    break;
                // The clock counts only while a fork is there to be chosen, and only while the
                // pair itself is no longer sounding.
                case Step.Choosing:
                    if (TimeLimit <= 0 || _dueAt.Count > 0) break;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0) Record(false);
                    break;
                case Step.Wrong: // waits until the answer pause is ended
                    if (_timer <= 0) Next();
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        public void Move(int dy) {
            if (State != MiniGameState.Playing || Current != Step.Choosing || dy == 0) return;
            // One lane per call, whatever the size of dy, kept within the lanes.
            Cursor = Math.Max(0, Math.Min(Round.Lanes.Length - 1, Cursor + Math.Sign(dy)));
        }
        public bool? FlyCursor() { return Fly(Cursor); }

        // One fork is chosen. A wrong one ends the round; a right one grows the tune by one note,
        // or ends the round once the tune is whole.
        public bool? Fly(int lane) {
            if (State != MiniGameState.Playing || Current != Step.Choosing ||
                lane < 0 || lane >= Round.Lanes.Length) return null;
            Cursor = lane;
            // The right lane is the one whose way matches the change from the current note to the
            // next.
            if (Round.Lanes[lane] != Round.Way(Progress)) {
                Mistake = lane; // the fork that was wrongly chosen
                Record(false);
                return false;
            }
            Progress++;
            // A tune of n notes has n - 1 forks; when the last is right the round ends.
            if (Progress >= Round.Notes.Count - 1) {
                Record(true);
                return true;
            }
            Listen(false);
            return null;
        }

        // Asked to hear the current pair again, while a fork is being chosen.
        public bool HearAgain() {
            // A repeat is refused while any note is still due, so sounds never pile up.
            if (State != MiniGameState.Playing || Current != Step.Choosing || _dueAt.Count > 0)
                return false;
            Due(_clock, Round.Notes[Progress]);
            Due(_clock + NoteSeconds, Round.Notes[Progress + 1]);
            return true;
        }

        public MiniGameScore GetScore() {
            int viewed = _finder.Step, correct = _finder.Correct;
            // Share right, number wrong, and the finder's limit share, or -1 when no step has been
            // answered.
            return new MiniGameScore(viewed == 0 ? 0 : (double)correct / viewed,
                viewed - correct, 0, 0, null, viewed > 0 ? _finder.LimitShare : -1);
        }

        void Due(double at, int note) {
            _dueAt.Add(at);
            // The scale degree is turned into the sound here, so the due list holds sounds.
            _dueNote.Add(MelodyMaker.Scale[note]);
        }
        void Record(bool right) {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _dueAt.Clear(); _dueNote.Clear();
            _clock = 0;
            // Because a wrong answer waits on EndAnswerPause, its timer only has to be above zero.
            _timer = right ? RightPause : 1.0; // the tune is replayed after a mistake
            // A mistake replays the whole tune from its first note.
            if (!right) for (int at = 0; at < Round.Notes.Count; at++) Due(at * NoteSeconds, Round.Notes[at]);
        }
        void Next() {
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound();
            Listen(true);
        }
        void NewRound() {
            Round = _maker.Make(_finder.Level, _random);
            // Every round needs a first pair and a choice, else Listen and Move would fail.
            if (Round.Notes.Count < 2 || Round.Lanes.Length < 2)
                throw new InvalidOperationException("A tune needs two notes and two ways.");
            Progress = 0;
            Mistake = -1;
            // With three lanes the cursor starts on lane 1.
            Cursor = Round.Lanes.Length / 2; // start on the middle lane
        }
        void Listen(bool first) {
            Current = Step.Listening;
            _clock = 0; _dueAt.Clear(); _dueNote.Clear();
            if (first) {
                // A new tune sounds its first pair 0.7 apart; a later step sounds only the new
                // note.
                Due(0.45, Round.Notes[0]);
                Due(1.15, Round.Notes[1]);
            } else {
                Due(0.75, Round.Notes[Progress + 1]);
            }
            // A time limit is set only for the levels Squeeze marks as clocked; pressure shortens
            // it from TopClock.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }
        void Finish(bool passed) { Passed = passed; State = MiniGameState.Finished; Current = Step.Done; }
    }
}
