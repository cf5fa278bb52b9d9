using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Piano
{
    /// <summary>
    /// Hear a short tune on the keyboard, then play it back key for key. At first the keys
    /// light up as the tune sounds; later it is only heard, and its first key is marked.
    /// </summary>
    public sealed class PianoGame : IMiniGame, IStepRun
    {
        public const double RightPause = 1.0;

        /// <summary>Quiet before the first note &#8212; and again after the last.</summary>
        public const double Breath = 0.45;

        /// <summary>How long the wrong key stays up once the tune has been shown again.</summary>
        public const double WrongPause = 0.8;
        public const int MostReplays = 1;
        private const double TopClock = 20.0;
        private readonly PianoMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _clock;
        private int _sounded;

        public PianoGame(string kind, PianoMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public PianoRound Round { get; private set; }

        /// <summary>Notes of the tune played right so far.</summary>
        public int Progress { get; private set; }
        public int Cursor { get; private set; }

        /// <summary>The key pressed last, -1 for none yet.</summary>
        public int Pressed { get; private set; } = -1;

        /// <summary>The wrong key pressed, -1 when the clock ran out instead.</summary>
        public int Mistake { get; private set; } = -1;
        public int Replays { get; private set; }

        /// <summary>Notes that sounded, as MIDI numbers, until the UI clears them.</summary>
        public List<int> Sounds { get; } = new List<int>();

        /// <summary>Seconds on the clock, <c>0</c> when none.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>Whether the keys light up with the tune now: while it is heard on a lit round,
        /// and always when it is shown again after a mistake.</summary>
        public bool ShowsTune => Round != null && ((Current == Step.WatchHearing && Round.Lit) || Current == Step.Wrong);

        /// <summary>The key whose note of the tune is sounding now, <c>-1</c> in the quiet.</summary>
        public int Sounding
        {
            get
            {
                if (Round == null || (Current != Step.WatchHearing && Current != Step.Wrong)) return -1;
                if (_sounded == 0 || _sounded > Round.Tune.Count) return -1;
                double into = _clock - Breath - (_sounded - 1) * Round.NoteSeconds;
                return into >= Round.NoteSeconds * 0.8 ? -1 : Round.Tune[_sounded - 1];
            }
        }

        public int StepNumber =>
            Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>How long the tune sounds, with a breath at each end.</summary>
        private double TuneSeconds => Breath + Round.Tune.Count * Round.NoteSeconds + Breath;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Intro;
            Sounds.Clear();
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Listen();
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

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.WatchHearing:
                    Sound(seconds);
                    if (_clock >= TuneSeconds) Current = Step.Yours;
                    break;
                case Step.Yours:
                    if (TimeLimit <= 0.0) return;
                    TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                    if (TimeLeft <= 0.0)
                    {
                        Mistake = -1;
                        Record(false);
                    }
                    break;
                case Step.Wrong:
                    // The tune sounds again, lit, beside the wrong key.
                    Sound(seconds);
                    if (_clock >= TuneSeconds + WrongPause) Next();
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0.0) Next();
                    break;
            }
        }

        /// <summary>Slide the cursor one key.</summary>
        public void Move(int dx)
        {
            if (State != MiniGameState.Playing || Current != Step.Yours || dx == 0) return;
            Cursor = Math.Max(0, Math.Min(Round.Keys.Count - 1, Cursor + Math.Sign(dx)));
        }

        public void PressAtCursor() => Press(Cursor);

        /// <summary>Plays a key: the next note of the tune counts on, any other is the mistake.</summary>
        public void Press(int key)
        {
            if (State != MiniGameState.Playing || Current != Step.Yours) return;
            if (key < 0 || key >= Round.Keys.Count) return;
            Cursor = key;
            Pressed = key;
            Sounds.Add(Round.Keys[key]);
            if (Round.Tune[Progress] != key)
            {
                Mistake = key;
                Record(false);
                return;
            }
            if (++Progress == Round.Tune.Count) Record(true);
        }

        /// <summary>Hear the tune once more, before the first key is played.</summary>
        public bool HearAgain()
        {
            if (State != MiniGameState.Playing || Current != Step.Yours) return false;
            if (Progress > 0 || Replays >= MostReplays) return false;
            Replays++;
            // hearing again is not more time
            double limit = TimeLimit;
            double left = TimeLeft;
            Listen();
            TimeLimit = limit;
            TimeLeft = left;
            return true;
        }

        public MiniGameScore GetScore()
        {
            int total = _finder.Step;
            double share = total == 0 ? 0.0 : (double)_finder.Correct / total;
            return new MiniGameScore(share, total - _finder.Correct, 0, 0, null,
                                     total > 0 ? _finder.LimitShare : -1.0);
        }

        private void Sound(double seconds)
        {
            _clock += seconds;
            // Note n starts at Breath + n * NoteSeconds; a long tick can sound several.
            while (_sounded < Round.Tune.Count && _clock >= Breath + _sounded * Round.NoteSeconds)
            {
                Sounds.Add(Round.Keys[Round.Tune[_sounded]]);
                _sounded++;
            }
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // The clock and note count restart so the Wrong step can play the tune from its start.
            _clock = 0.0;
            _sounded = 0;
            _timer = RightPause;
        }

        private void Next()
        {
            if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
            else
            {
                NewRound();
                Listen();
            }
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            Progress = 0;
            Pressed = -1;
            Mistake = -1;
            Replays = 0;
            Cursor = 0;
        }

        private void Listen()
        {
            Current = Step.WatchHearing;
            _clock = 0.0;
            _sounded = 0;
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
                ? Squeeze.Answer(TopClock, _finder.Pressure) : 0.0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        /// <summary>
        /// Where the game is in a round. Listen, Play, Pass, Reward and Show name the same steps
        /// as the keyboards draw them.
        /// </summary>
        public enum Step
        {
            /// <summary>Until the start.</summary>
            Intro,
            /// <summary>The tune is sounding.</summary>
            WatchHearing,
            /// <summary>The keys are under the child.</summary>
            Yours,
            Right,
            /// <summary>The tune is shown again beside the wrong key.</summary>
            Wrong,
            Done,
            Listen = WatchHearing,
            Play = Yours,
            Pass = Right,
            Reward = Right,
            Show = Wrong,
        }
    }
}
