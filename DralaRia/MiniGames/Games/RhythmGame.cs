using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>
    /// Rhythm. A short pattern of claps is laid out on a grid of slots, a bar a row, and
    /// played once on the drum. A bar of count-in follows, then the player taps the pattern
    /// back in time while a cursor runs along the slots. Every note must be tapped near its
    /// slot, and no tap may land where there is no note.
    /// </summary>
    public sealed class RhythmGame : IMiniGame, IStepRun
    {
        public const string Kind = "rhythm";
        public const int MaxLevel = 10;
        public const int BeatsPerBar = 4;

        /// <summary>Quiet before the pattern is played.</summary>
        public const double IntroSeconds = 0.8;

        /// <summary>How long the compared taps stay up before the verdict.</summary>
        public const double JudgedSeconds = 0.6;
        public const double RightPause = 1.2;

        /// <summary>Quiet after the pattern is played again on a wrong one.</summary>
        public const double WrongPause = 0.6;

        /// <summary>How far from its slot a tap still counts, as a share of a slot either way.</summary>
        public const double Window = 0.5;

        /// <summary>How close to its slot a tap counts as dead on, as a share of a slot.</summary>
        public const double PerfectWindow = 0.2;

        /// <summary>Share of a beat's first slot that holds a note.</summary>
        private const double OnBeatChance = 0.65;

        // Indexed by level - 1: eighths come in at level 4, a second bar at level 6.
        private static readonly int[] SlotsPerBeat = { 1, 1, 1, 2, 2, 2, 2, 2, 2, 2 };
        private static readonly int[] BarsAt = { 1, 1, 1, 1, 1, 2, 2, 2, 2, 2 };
        private static readonly double[] BeatSecondsAt = { 0.8, 0.75, 0.7, 0.8, 0.75, 0.75, 0.7, 0.65, 0.6, 0.55 };
        private static readonly double[] OffBeatChance = { 0, 0, 0, 0.25, 0.35, 0.3, 0.4, 0.45, 0.5, 0.55 };

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;

        /// <summary>The next slot, or count-in beat, whose cue has not sounded.</summary>
        private int _nextCue;

        /// <summary>Seconds off its slot of the tap that took each note; null for none yet.</summary>
        private double?[] _taken = new double?[0];
        private readonly List<HitResult> _hitResults = new List<HitResult>();

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Phase Current { get; private set; }

        /// <summary>Which slots hold a note, bar after bar.</summary>
        public bool[] Hits { get; private set; } = new bool[0];
        public int Slots => Hits.Length;
        public int Bars { get; private set; }
        public int BeatSlots { get; private set; } = 1;
        public int BarSlots => BeatsPerBar * BeatSlots;
        public double BeatSeconds { get; private set; }
        public double SlotSeconds => BeatSeconds / BeatSlots;

        /// <summary>Seconds since the phase began.</summary>
        public double PhaseTime { get; private set; }

        /// <summary>Where the cursor is, in slots with a fraction; -1 while it is not running.</summary>
        public float SlotPosition => Running ? (float)(PhaseTime / SlotSeconds) : -1f;

        /// <summary>The slot under the cursor; -1 while it is not running or has run off the end.</summary>
        public int CurrentSlot
        {
            get
            {
                if (!Running) return -1;
                int slot = (int)Math.Floor(PhaseTime / SlotSeconds);
                return slot < Slots ? slot : -1;
            }
        }

        /// <summary>The beat of the count-in, from 1; 0 outside it.</summary>
        public int CountInBeat =>
            Current == Phase.Yours ? Math.Min(BeatsPerBar, (int)Math.Floor(PhaseTime / BeatSeconds) + 1) : 0;

        /// <summary>How each note was taken, in the order of the notes, once the taps are compared.</summary>
        public IReadOnlyList<HitResult> HitResults => _hitResults;

        /// <summary>Taps that landed where there was no note.</summary>
        public int ExtraTaps { get; private set; }

        /// <summary>Counts every tap taken, so a drawing can tell a new one.</summary>
        public int TapSerial { get; private set; }

        /// <summary>What sounded in the last Tick.</summary>
        public List<Cue> Cues { get; } = new List<Cue>();

        public int StepNumber =>
            Math.Min(_finder.Step + (Current == Phase.Right || Current == Phase.Wrong ? 0 : 1), _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>While the cursor runs along the slots.</summary>
        private bool Running => Current == Phase.Listening || Current == Phase.Playing || Current == Phase.Wrong;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            // The pattern is drawn while the game is still Ready, so the grid is there before StartGame.
            NewPattern();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            // Cues are rebuilt every tick, so a UI must read them before the next Tick.
            Cues.Clear();
            if (State != MiniGameState.Playing) return;
            PhaseTime += seconds;
            double run = Slots * SlotSeconds;
            switch (Current)
            {
                case Phase.Intro:
                    if (PhaseTime >= IntroSeconds) Enter(Phase.Listening);
                    break;
                case Phase.Listening:
                    Sound(true, true);
                    if (PhaseTime >= run) Enter(Phase.Yours);
                    break;
                case Phase.Yours:
                    // The count-in: the bright click on one, quiet ones after.
                    while (_nextCue < BeatsPerBar && PhaseTime >= _nextCue * BeatSeconds)
                        Cues.Add(new Cue(_nextCue++ == 0 ? CueKind.Bright : CueKind.Quiet));
                    if (PhaseTime >= BeatsPerBar * BeatSeconds) Enter(Phase.Playing);
                    break;
                case Phase.Playing:
                    // The clicks keep time; the drum is the player's.
                    Sound(false, true);
                    // The last note can still be taken half a slot late.
                    if (PhaseTime >= run + Window * SlotSeconds) Compare();
                    break;
                case Phase.Judged:
                    if (PhaseTime >= JudgedSeconds) Judge();
                    break;
                case Phase.Right:
                    if (PhaseTime >= RightPause) Next();
                    break;
                case Phase.Wrong:
                    // The pattern is played again beside the taps, so the right one is heard.
                    Sound(true, false);
                    if (PhaseTime >= run + WrongPause) Next();
                    break;
            }
        }

        /// <summary>A clap. It takes the nearest note not yet taken when there is one close
        /// enough, and counts as extra otherwise.</summary>
        public TapResult Tap()
        {
            if (State != MiniGameState.Playing) return TapResult.Ignored;
            // Seconds into the taps; the end of the count-in already counts, as a little early.
            double at = Current == Phase.Yours ? PhaseTime - BeatsPerBar * BeatSeconds : PhaseTime;
            if ((Current != Phase.Playing && Current != Phase.Yours) || at < -Window * SlotSeconds) return TapResult.Ignored;
            TapSerial++;
            int best = -1;
            double bestOff = 0;
            for (int slot = 0; slot < Slots; slot++)
            {
                if (!Hits[slot] || _taken[slot] != null) continue;
                double off = at - slot * SlotSeconds;
                if (Math.Abs(off) <= Window * SlotSeconds && (best < 0 || Math.Abs(off) < Math.Abs(bestOff)))
                {
                    best = slot;
                    bestOff = off;
                }
            }
            if (best < 0)
            {
                ExtraTaps++;
                return TapResult.Extra;
            }
            _taken[best] = bestOff;
            return TapResult.Hit;
        }

        public MiniGameScore GetScore()
        {
            int total = _finder.Step;
            return new MiniGameScore(total == 0 ? 0.0 : (double)_finder.Correct / total,
                total - _finder.Correct, 0, 0, null, total > 0 ? _finder.LimitShare : -1.0);
        }

        /// <summary>Sounds the cues of the slots the cursor has reached.</summary>
        private void Sound(bool drum, bool clicks)
        {
            while (_nextCue < Slots && PhaseTime >= _nextCue * SlotSeconds)
            {
                int slot = _nextCue++;
                if (clicks && slot % BeatSlots == 0) Cues.Add(new Cue(slot % BarSlots == 0 ? CueKind.Bright : CueKind.Quiet));
                if (drum && Hits[slot]) Cues.Add(new Cue(CueKind.Drum));
            }
        }

        /// <summary>Lays each note's tap beside it.</summary>
        private void Compare()
        {
            _hitResults.Clear();
            for (int slot = 0; slot < Slots; slot++)
            {
                if (!Hits[slot]) continue;
                double? off = _taken[slot];
                _hitResults.Add(off == null ? HitResult.Missed
                    : Math.Abs(off.Value) <= PerfectWindow * SlotSeconds ? HitResult.Perfect
                    : off.Value > 0 ? HitResult.Late : HitResult.Hit);
            }
            Enter(Phase.Judged);
        }

        /// <summary>Right when every note was taken and nothing else was tapped.</summary>
        private void Judge()
        {
            bool right = ExtraTaps == 0 && !_hitResults.Contains(HitResult.Missed);
            _finder.Record(right);
            Enter(right ? Phase.Right : Phase.Wrong);
        }

        private void Next()
        {
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewPattern();
        }

        private void Enter(Phase phase)
        {
            Current = phase;
            PhaseTime = 0;
            _nextCue = 0;
        }

        private void NewPattern()
        {
            int index = Math.Max(1, Math.Min(MaxLevel, _finder.Level)) - 1;
            BeatSlots = SlotsPerBeat[index];
            Bars = BarsAt[index];
            BeatSeconds = BeatSecondsAt[index];
            var hits = new bool[Bars * BarSlots];
            int notes = 0;
            for (int slot = 0; slot < hits.Length; slot++)
            {
                hits[slot] = _random.NextDouble() < (slot % BeatSlots == 0 ? OnBeatChance : OffBeatChance[index]);
                if (hits[slot]) notes++;
            }
            // The pattern opens on a note, and has at least two.
            if (!hits[0]) { hits[0] = true; notes++; }
            while (notes < 2)
            {
                int slot = BeatSlots * _random.Next(1, hits.Length / BeatSlots);
                if (!hits[slot]) { hits[slot] = true; notes++; }
            }
            Hits = hits;
            _taken = new double?[hits.Length];
            _hitResults.Clear();
            ExtraTaps = 0;
            Enter(Phase.Intro);
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Phase.Done;
        }

        /// <summary>One sound to play.</summary>
        public readonly struct Cue
        {
            public Cue(CueKind kind) { Kind = kind; }
            public CueKind Kind { get; }
        }

        /// <summary>A quiet click keeps the beat, a bright one opens the bar, and the drum plays a note.</summary>
        public enum CueKind { Quiet, Bright, Drum }

        public enum TapResult
        {
            /// <summary>Not the player's turn.</summary>
            Ignored,
            /// <summary>The tap took a note.</summary>
            Hit,
            /// <summary>No note was there to take.</summary>
            Extra,
        }

        /// <summary>How a note was taken: not at all, a little early, dead on, or a little late.</summary>
        public enum HitResult { Missed, Hit, Perfect, Late }

        /// <summary>
        /// Intro, Listening (the pattern plays), Yours (the count-in), Playing (the taps), Judged
        /// (the taps laid beside the notes), then Right, or Wrong while the pattern is played back
        /// beside the taps. Play, Cheering, Showing, Playback and Extra name the same phases as
        /// the sheets draw them.
        /// </summary>
        public enum Phase
        {
            Intro,
            Listening,
            Yours,
            Playing,
            Judged,
            Right,
            Wrong,
            Done,
            Play = Playing,
            Cheering = Right,
            Showing = Wrong,
            Playback = Wrong,
            Extra = Wrong,
        }
    }
}
