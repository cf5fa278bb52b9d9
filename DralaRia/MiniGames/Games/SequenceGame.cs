/*
 * Runs a sequence-memory drill on four pads. Each round shows a fresh random sequence as timed
 * lights, then the player repeats it pad by pad. The sequence length is the LimitFinder's current
 * level, bounded by minLength and maxLength, and each round's outcome is recorded with the finder.
 * Tick drives the showing through a dark lead-in, alternating lit and dark intervals and the
 * switch to Input. It also counts down the optional repeat clock and, after the Correct or Mistake
 * pause, builds the next round or finishes the run. Press checks each pad against the next
 * expected entry, so one wrong pad or an expired repeat clock fails the round.
 */
namespace DralaRia.MiniGames.Games
{
    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Runtime;

    public sealed class SequenceGame : IMiniGame, IStepRun, IStepClock
    {
        public const string Kind = "sequence";

        /// <summary>Four lights for four colors.</summary>
        public const int Pads = 4;

        /// <summary>The longest sequence and the last level of this run; the showing speeds up after <see cref="TempoFrom"/>.</summary>
        public const int MaxLength = 100;

        /// <summary>From this length on every light gets shorter.</summary>
        public const int TempoFrom = 20;

        /// <summary>
        /// Serves two purposes: it is the floor on the light-length factor past TempoFrom, and it
        /// sets the dark gap as a share of a light. A 0.7 s light, for example, is followed by a
        /// 0.245 s gap.
        /// </summary>
        private const double FastestTempo = 0.35;
        private const double ShortestLight = 0.05;
        private const int SearchStepDefault = 2;
        /// <summary>
        /// Repeat time per light, added to one second before the 20-second floor in RepeatClockFor.
        /// </summary>
        private const double RepeatSecondsPerLight = 0.6;
        /// <summary>
        /// Dark pause before the first light of each showing. Less 0.04 s, it is also the length of
        /// the Correct step.
        /// </summary>
        private const double LeadIn = 0.6;
        /// <summary>
        /// How long the Mistake step lasts before the next round or the end of the run.
        /// </summary>
        private const double FeedbackPause = 0.8;

        /// <summary>
        /// StepPassed means the whole sequence was repeated. StepFailed means one wrong pad ended
        /// the round.
        /// </summary>
        public enum PressResult
        {
            Ignored,
            Correct,
            StepPassed,
            StepFailed,
        }

        /// <summary>The client draws from this.</summary>
        public enum Step
        {
            /// <summary>
            /// Showing lights the pads and Input takes presses. Correct and Mistake hold feedback
            /// before the next round, and Done follows Finish.
            /// </summary>
            Waiting,
            Showing,
            Input,
            Correct,
            Mistake,
            Done,
        }

        private MiniGameSetup _setup = null!;
        private Random _random = null!;
        private LimitFinder _finder = null!;
        private int _passCorrect;
        private int _minLength;
        private int _maxLength;
        /// <summary>
        /// Base light length before tempo and pressure apply; at least 0.15 s.
        /// </summary>
        private double _showSeconds;
        private readonly List<int> _sequence = new ();
        /// <summary>
        /// NewSequence sets this and _gapSeconds once per round.
        /// </summary>
        private double _lightSeconds;
        private double _gapSeconds;
        /// <summary>
        /// Counts down the current lit or dark interval, or the feedback pause. Parked at MaxValue
        /// while nothing is timed.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Index of the next sequence entry to light during Showing.
        /// </summary>
        private int _showIndex;
        private int _correctPresses;
        private int _wrongPresses;

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        /// <summary>How long one light is lit this round.</summary>
        public double LightSeconds => this._lightSeconds;

        /// <summary>
        /// Total seconds allowed for the repeat, or 0 when the round has no repeat limit.
        /// StepClockLeft counts it down only during Input.
        /// </summary>
        public double StepClock { get; private set; }

        public double StepClockLeft { get; private set; }

        /// <summary>Tells a timeout from a wrong press; both show the same feedback.</summary>
        public bool TimedOut { get; private set; }

        /// <summary>The client lights this pad, or -1 while the sequence is dark.</summary>
        public int LitPad { get; private set; } = -1;

        public int RoundLength => this._sequence.Count;

        /// <summary>How much of the sequence was answered correctly.</summary>
        public int Repeated { get; private set; }

        /// <summary>
        /// One-based round in play, held at TotalSteps once all rounds are answered.
        /// </summary>
        public int StepNumber => Math.Min(this._finder.Step + 1, this._finder.TotalSteps);

        public int Steps => this._finder.TotalSteps;

        public int StepsAnswered => this._finder.Step;

        public int CorrectSteps => this._finder.Correct;

        public int PassCorrect => this._passCorrect;

        public int Level => this._finder.Level;

        public int Pressure => this._finder.Pressure;

        /// <summary>
        /// A negative HighestPassed reads as 0.
        /// </summary>
        public int Best => Math.Max(0, this._finder.HighestPassed);

        /// <summary>The client's tap sound follows this.</summary>
        public int PressSerial { get; private set; }

        /// <summary>
        /// Updated together with PressSerial on every accepted press, wrong ones included. It is -1
        /// until the first press.
        /// </summary>
        public int LastPressedPad { get; private set; } = -1;

        /// <summary>
        /// Returns the live list, which NewSequence clears and refills each round.
        /// </summary>
        public IReadOnlyList<int> Sequence => this._sequence;

        public void Initialize(MiniGameSetup setup)
        {
            this._setup = setup ?? throw new ArgumentNullException(nameof(setup));
            this._random = new Random(setup.Seed);
            this._minLength = setup.GetInt("minLength", 2, 1, 30);
            // maxLength is raised to at least minLength, so the length range cannot be inverted.
            this._maxLength = Math.Max(this._minLength, setup.GetInt("maxLength", MaxLength, 1, MaxLength));
            // showSeconds has a floor of 0.15 but no ceiling.
            this._showSeconds = Math.Max(0.15, setup.Get("showSeconds", 0.7));

            this.ResetGame();
        }

        public void ResetGame()
        {
            if (this._setup is null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }

            // steps defaults to TempoFrom, which is 20 rounds.
            var steps = this._setup.GetInt("steps", TempoFrom, 1, MaxLength);
            // Capped at steps, so with 10 steps the default of 15 becomes 10.
            this._passCorrect = Math.Min(steps, this._setup.GetInt("passCorrect", 15, 1, MaxLength));
            // Lengths run from _minLength to _maxLength, starting at startLength, which defaults
            // to 3.
            this._finder = LimitFinder.FromSetup(this._setup, this._minLength, this._maxLength, this._setup.GetInt("startLength", 3, 1, MaxLength), steps, this._setup.GetInt("searchSteps", 10, 0, MaxLength), this._setup.GetInt("pushEvery", 3, 2, MaxLength), this._setup.GetInt("searchStep", SearchStepDefault, 1, 10));
            this.State = MiniGameState.Ready;
            this.Passed = false;
            this.Current = Step.Waiting;
            this.LitPad = -1;
            this.Repeated = 0;
            this._correctPresses = 0;
            this._wrongPresses = 0;
            this.LastPressedPad = -1;
            // NewSequence reads the new finder's level, so it must follow the finder's creation.
            // StartGame then shows the sequence.
            this.NewSequence();
        }

        public void StartGame()
        {
            if (this.State != MiniGameState.Ready)
            {
                return;
            }

            this.State = MiniGameState.Playing;
            // The showing begins at once, with the LeadIn dark pause.
            this.Show();
        }

        public void PauseGame()
        {
            if (this.State == MiniGameState.Playing)
            {
                this.State = MiniGameState.Paused;
            }
        }

        public void ResumeGame()
        {
            if (this.State == MiniGameState.Paused)
            {
                this.State = MiniGameState.Playing;
            }
        }

        public void Abandon()
        {
            if (this.State == MiniGameState.Finished)
            {
                return;
            }

            // A run counts only with the whole table: fewer steps means a shorter game, and counting
            // the answered steps would reward stopping at a length that is easy for the client.
            this.Finish(false);
        }

        public void Tick(double seconds)
        {
            // Non-positive ticks are ignored so no timer runs backwards.
            if (this.State != MiniGameState.Playing || seconds <= 0)
            {
                return;
            }

            // During a timed Input only the repeat clock runs, and reaching zero fails the round
            // as a timeout.
            if (this.Current == Step.Input && this.StepClock > 0)
            {
                this.StepClockLeft = Math.Max(0, this.StepClockLeft - seconds);
                if (this.StepClockLeft <= 0)
                {
                    this.Fail(true);
                }

                return;
            }

            // The loop lets one long tick cross several intervals, and += keeps the overshoot. For
            // example, with 0.1 s left on a light, a 0.3 s tick turns it dark and leaves 0.045 s
            // of a 0.245 s gap.
            this._timer -= seconds;
            while (this._timer <= 0 && this.State == MiniGameState.Playing)
            {
                switch (this.Current)
                {
                    case Step.Showing:
                        // A lit pad goes dark and the index moves on; a dark interval lights the
                        // next entry. Once every entry has shown and its gap has passed, Input
                        // begins.
                        if (this.LitPad >= 0)
                        {
                            this.LitPad = -1;
                            this._showIndex++;
                            this._timer += this._gapSeconds;
                        }
                        else if (this._showIndex < this._sequence.Count)
                        {
                            this.LitPad = this._sequence[this._showIndex];
                            this._timer += this._lightSeconds;
                        }
                        else
                        {
                            this.Current = Step.Input;
                            this.Repeated = 0;
                            // Input waits on presses, not on _timer, so parking the timer at
                            // MaxValue ends the loop.
                            this._timer = double.MaxValue;
                        }

                        break;
                    case Step.Correct:
                    case Step.Mistake:
                        // After feedback, the run finishes once the finder is done and passes with
                        // at least passCorrect correct rounds. Otherwise Show starts a new round,
                        // setting _timer to LeadIn rather than adding to it, so any overshoot is
                        // dropped at this boundary.
                        if (this._finder.IsDone)
                        {
                            this.Finish(this._finder.Correct >= this._passCorrect);
                        }
                        else
                        {
                            this.NewSequence();
                            this.Show();
                        }

                        break;
                    default:
                        // Any other step has nothing timed, so parking the timer ends the loop.
                        this._timer = double.MaxValue;
                        break;
                }
            }
        }

        /// <summary>How long one light is lit, for a sequence of this length.</summary>
        public static double LightSecondsFor(int length, double showSeconds, int pressure)
        {
            // Lights keep full length up to TempoFrom, then lose 1% of showSeconds per extra entry
            // down to FastestTempo. Length 50 gives a factor of 0.7, and length 85 and over gives
            // 0.35. Squeeze.Seconds then applies pressure and is given ShortestLight.
            var gaps = length <= TempoFrom ? 1 : Math.Max(FastestTempo, 1 - (0.01 * (length - TempoFrom)));
            return Squeeze.Seconds(showSeconds * gaps, pressure, ShortestLight);
        }

        /// <summary>How long the whole repeat may take; not a per-press window, so a hesitation between lights does not end it.</summary>
        public static double RepeatClockFor(int length, int pressure)
        {
            // Without pressure there is no repeat clock, and 0 lets Input wait indefinitely.
            if (pressure <= 0)
            {
                return 0;
            }

            // The base is 1 s plus 0.6 s per light, floored at 20 s, before Squeeze.Answer applies
            // pressure. Length 10 gets 20 s and length 50 gets 31 s.
            return Squeeze.Answer(Math.Max(20.0, 1 + (RepeatSecondsPerLight * length)), pressure);
        }

        public PressResult Press(int pad)
        {
            if (this.State != MiniGameState.Playing || this.Current != Step.Input || pad < 0 || pad >= Pads)
            {
                return PressResult.Ignored;
            }

            // The pad and serial update before the check, so the client plays a tap for wrong
            // presses too.
            this.LastPressedPad = pad;
            this.PressSerial++;
            // Repeated is the index of the expected pad. It stays below the sequence length here,
            // because reaching the length ends Input.
            if (this._sequence[this.Repeated] != pad)
            {
                this._wrongPresses++;
                this.Fail(false);
                return PressResult.StepFailed;
            }

            this._correctPresses++;
            this.Repeated++;
            if (this.Repeated < this._sequence.Count)
            {
                return PressResult.Correct;
            }

            // Only a completed repeat is recorded as correct, and the Correct step then holds for
            // 0.56 s.
            this._finder.Record(true);
            this.Current = Step.Correct;
            this._timer = LeadIn - 0.04;
            return PressResult.StepPassed;
        }

        public MiniGameScore GetScore()
        {
            // Rounds are scored, not presses: accuracy is correct rounds over answered rounds, and
            // the mistakes figure is failed rounds. sequence_order is marked after any failed
            // round.
            var answered = this._finder.Step;
            var accuracy = answered == 0 ? 0 : (double)this._finder.Correct / (double)answered;
            var mistakes = answered - this._finder.Correct;
            return new MiniGameScore(accuracy, mistakes, 0, 0, mistakes > 0 ? new[] { "sequence_order" } : null, answered > 0 ? this._finder.LimitShare : -1);
        }

        private void Fail(bool timedOut)
        {
            // Wrong presses and timeouts share this path, and TimedOut is the only difference the
            // client sees.
            this.TimedOut = timedOut;
            this._finder.Record(false);
            this.Current = Step.Mistake;
            this._timer = FeedbackPause;
        }

        private void NewSequence()
        {
            // Each round draws a whole new sequence at the finder's level rather than extending
            // the last one.
            this._sequence.Clear();
            var length = this._finder.Level;
            this._lightSeconds = LightSecondsFor(length, this._showSeconds, this._finder.Pressure);
            // The dark gap is FastestTempo times the light, so it shrinks as the light does.
            this._gapSeconds = this._lightSeconds * FastestTempo;
            this.StepClock = RepeatClockFor(length, this._finder.Pressure);
            this.StepClockLeft = this.StepClock;
            for (var i = 0; i < length; i++)
            {
                int pad;
                // Redraws a pad that would make three of the same in a row: after 2, 2, another 2
                // is rejected. Two in a row are allowed.
                do
                {
                    pad = this._random.Next(Pads);
                }
                while (i >= 2 && this._sequence[i - 1] == pad && this._sequence[i - 2] == pad);

                this._sequence.Add(pad);
            }
        }

        private void Show()
        {
            // Resets per-round input state and starts dark for LeadIn seconds; Tick lights the
            // first pad when that time runs out.
            this.Current = Step.Showing;
            this.TimedOut = false;
            this.StepClockLeft = this.StepClock;
            this.LitPad = -1;
            this._showIndex = 0;
            this.Repeated = 0;
            this._timer = LeadIn;
        }

        private void Finish(bool passed)
        {
            this.Passed = passed;
            this.State = MiniGameState.Finished;
            this.Current = Step.Done;
            // Clears LitPad so no pad stays lit after the run.
            this.LitPad = -1;
        }
    }
}
