/*
 * Runs a counting game: a tune of beats on one or two pads sounds, then the child taps each pad as
 * many times as it sounded and calls Finish to check. Tick drives each round through Listening,
 * Playing and then Right or Wrong, and refills Sounds with the beats and taps a UI should play.
 * Each answer goes to a LimitFinder, whose Level picks the next round from the DrumMaker and whose
 * IsDone ends the game, passed when at least PassCorrect answers were right. Initialize must come
 * first, then StartGame; nothing advances unless State is Playing.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Drum
{
    /// <summary>Hear a tune of beats, then tap out how many &#8212; two pads from Level 5.</summary>
    public sealed class DrumGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>
        /// Seconds the Right step lasts; Record puts it in _timer, and only the Right step counts
        /// that timer down.
        /// </summary>
        public const double RightPause = 0.9;

        /// <summary>Quiet before the first beat &#8212; and again after the last, before the pads
        /// answer.</summary>
        public const double Breath = 0.45;

        /// <summary>The most taps a pad takes.</summary>
        public const int MostTaps = 15;
        /// <summary>
        /// Replays HearAgain allows per round; NewRound sets the count back to zero.
        /// </summary>
        public const int MostReplays = 2;
        private const double TopClock = 20.0;
        private readonly DrumMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Countdown of the Right pause; in Wrong it is only compared with zero, so Wrong moves on
        /// once EndAnswerPause zeroes it.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Seconds since the tune last started; Listen and Record both set it back to zero so the
        /// beats replay from the top.
        /// </summary>
        private double _clock;
        private int _sounded;
        /// <summary>
        /// Always two slots, even for one-pad rounds, where pad 1 stays at zero and so matches
        /// Round.Count(1), which is zero too.
        /// </summary>
        public int[] Taps { get; } = new int[2];
        public int Struck { get; private set; } = -1;

        /// <summary>Beats and taps that sounded since the last Tick.</summary>
        public List<int> Sounds { get; } = new List<int>();
        public DrumGame(string kind, DrumMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }
        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        /// <summary>Where the game is in a round.</summary>
        public Step Current { get; private set; }
        public DrumRound Round { get; private set; }
        public int Cursor { get; private set; }

        /// <summary>Quiet since the pad last sounded &#8212; lets a UI end the pad's pulse.</summary>
        public double SinceStruck { get; private set; }
        public int Replays { get; private set; }
        public bool TimedOut { get; private set; }

        /// <summary>Beats that have sounded this round.</summary>
        public int Sounded => Current == Step.Listening || Current == Step.Wrong ? _sounded : 0;

        /// <summary>How many of a pad's beats have sounded so far.</summary>
        public int Counted(int pad)
        {
            int count = 0;
            // Only beats already sounded are counted, so a UI can tally as the tune plays; with
            // Beats {0,1,0} and two sounded, Counted(0) is 1.
            for (int beat = 0; beat < Sounded && beat < Round.Beats.Count; beat++)
                if (Round.Beats[beat] == pad) count++;
            return count;
        }

        /// <summary>The pad whose beat is sounding now, <c>-1</c> in the quiet.</summary>
        public int Sounding
        {
            get
            {
                if (Round == null) return -1;
                if (Current != Step.Listening && Current != Step.Wrong) return -1;
                if (_sounded == 0 || _sounded > Round.Beats.Count) return -1;
                // Seconds since the latest sounded beat began; beat k, counted from one, starts at
                // Breath + (k - 1) * BeatSeconds.
                double into = _clock - Breath - (_sounded - 1) * Round.BeatSeconds;
                // A beat shows for the shorter of 0.25 s and 60% of the gap: a 0.36 s gap gives
                // 0.216 s, a 0.6 s gap gives 0.25 s.
                return into >= Math.Min(0.25, Round.BeatSeconds * 0.6) ? -1 : Round.Beats[_sounded - 1];
            }
        }
        /// <summary>
        /// True only after the replayed tune and its closing breath have finished, so the answer is
        /// shown once it has been heard again.
        /// </summary>
        public bool ShowingAnswer =>
            State == MiniGameState.Playing && Current == Step.Wrong && _clock >= BeatsSeconds;

        public void EndAnswerPause()
        {
            // Zeroing the timer lets the next Tick in Wrong call Next; no other code brings that
            // timer down.
            if (State == MiniGameState.Playing && Current == Step.Wrong) _timer = 0.0;
        }

        /// <summary>What the tune played really was &#8212; built from what only the machine knew.</summary>
        public string WhyKey => Current == Step.Wrong && Round != null
                              ? (Round.Pads == 2 ? "q.why.drum.two" : "q.why.drum.one")
                              : null;
        public string[] WhyArgs
        {
            get
            {
                if (WhyKey == null) return null;
                // Per-pad beat counts as text, for example 4 and 3 for four beats on pad 0 and
                // three on pad 1.
                return Round.Pads == 2
                    ? new[] { Round.Count(0).ToString(), Round.Count(1).ToString() }
                    : new[] { Round.Count(0).ToString() };
            }
        }

        /// <summary>Seconds on the clock, <c>0</c> when none.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        public int StepNumber =>
            Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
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
            // The setup may lower the top level but not raise it past the maker's table, which has
            // eight levels.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }
        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at the step count so a pass can still be reached; steps 3 with passCorrect 5
            // makes it 3.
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
            Current = Step.Waiting;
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

        /// <summary>How long the tune sounds, with a breath at each end.</summary>
        public double BeatsSeconds => Breath + Round.Beats.Count * Round.BeatSeconds + Breath;
        public void Tick(double seconds)
        {
            // Clearing first, even when not Playing, means taps added by Hit since the last Tick
            // are dropped here; a UI should read Sounds before the next Tick.
            Sounds.Clear();
            if (State != MiniGameState.Playing) return;
            SinceStruck += seconds;
            switch (Current)
            {
                case Step.Listening:
                    Sound(seconds);
                    if (_clock >= BeatsSeconds)
                    {
                        // Pads open only after the closing breath, so taps made while the tune
                        // plays are refused by Hit.
                        Current = Step.Playing;
                    }
                    break;
                case Step.Playing:
                    if (TimeLimit <= 0.0) return;
                    TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                    if (TimeLeft <= 0.0)
                    {
                        TimedOut = true;
                        Record(false);
                    }
                    break;
                case Step.Wrong:
                    // the tune sounds again while the answer is shown
                    Sound(seconds);
                    if (_timer <= 0.0) Next();
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0.0) Next();
                    break;
            }
        }

        /// <summary>Slide the cursor one pad.</summary>
        public void Move(int dx)
        {
            if (State != MiniGameState.Playing || Current != Step.Playing || dx == 0) return;
            // Only the sign of dx counts, so any move is one pad, clamped to 0..Pads-1; on one pad
            // the cursor stays at 0.
            Cursor = Math.Max(0, Math.Min(Round.Pads - 1, Cursor + Math.Sign(dx)));
        }

        /// <returns><c>false</c> once a pad has been struck MostTaps times.</returns>
        public bool HitCursor() => Hit(Cursor);

        /// <returns><c>false</c> once a pad has been struck MostTaps times.</returns>
        public bool Hit(int pad)
        {
            if (State != MiniGameState.Playing || Current != Step.Playing) return false;
            if (pad < 0 || pad >= Round.Pads || Taps[pad] >= MostTaps) return false;
            Cursor = pad;
            Taps[pad]++;
            Struck = pad;
            SinceStruck = 0.0;
            Sounds.Add(pad);
            return true;
        }

        /// <summary>Rub both pads out &#8212; a clean slate still costs the time that had passed.</summary>
        public bool Wipe()
        {
            if (State != MiniGameState.Playing || Current != Step.Playing) return false;
            if (Taps[0] + Taps[1] == 0) return false;
            Taps[0] = 0;
            Taps[1] = 0;
            Struck = -1;
            return true;
        }

        /// <summary>Check what was tapped &#8212; <c>null</c> while nothing has been tapped,
        /// otherwise whether it was right.</summary>
        public bool? Finish()
        {
            if (State != MiniGameState.Playing || Current != Step.Playing) return null;
            if (Taps[0] + Taps[1] == 0) return null;
            // Both pads must match exactly; with one pad, Taps[1] and Round.Count(1) are both 0.
            bool right = Taps[0] == Round.Count(0) && Taps[1] == Round.Count(1);
            Record(right);
            return right;
        }
        public bool HearAgain()
        {
            if (State != MiniGameState.Playing || Current != Step.Playing) return false;
            if (Replays >= MostReplays) return false;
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
            // With 7 right of 10 answered the share is 0.7 and 3 goes in as the wrong count;
            // before any answer the share is 0 and -1 is passed in place of LimitShare.
            double share = total == 0 ? 0.0 : (double)_finder.Correct / total;
            return new MiniGameScore(share, total - _finder.Correct, 0, 0, null,
                                     total > 0 ? _finder.LimitShare : -1.0);
        }
        private void Sound(double seconds)
        {
            _clock += seconds;
            // Every beat whose start, Breath + index * BeatSeconds, has passed is emitted, so a
            // long tick can sound several at once; with Breath 0.45 and a 0.6 s gap, a clock of
            // 1.1 emits beats 0 and 1.
            while (_sounded < Round.Beats.Count && _clock >= Breath + _sounded * Round.BeatSeconds)
            {
                Sounds.Add(Round.Beats[_sounded]);
                _sounded++;
            }
        }
        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _clock = 0.0;
            _sounded = 0;
            _timer = right ? RightPause : 1.0;
        }
        private void Next()
        {
            // The game ends only after a round's Right or Wrong step, once the finder has taken
            // all its steps.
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
            if (Round.Beats.Count == 0) throw new InvalidOperationException("A round needs beats.");
            Taps[0] = 0;
            Taps[1] = 0;
            Struck = -1;
            Replays = 0;
            Cursor = 0;
            TimedOut = false;
        }
        private void Listen()
        {
            Current = Step.Listening;
            _clock = 0.0;
            _sounded = 0;
            // Squeeze, given the level and the top level, decides whether there is a clock at all;
            // the limit is set when the tune starts and does not run down while listening.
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

        /// <summary>Where the game is in a round.</summary>
        public enum Step
        {
            Waiting,
            /// <summary>The tune is sounding.</summary>
            Listening,
            /// <summary>The pads are under the child.</summary>
            Playing,
            Right,
            Wrong,
            Done
        }
    }
}
