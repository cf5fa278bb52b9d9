using System;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Hop
{
    /// <summary>A row of numbers where one rule explains all of them; the kid hops to the platform
    /// holding the next one.</summary>
    public sealed class HopGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>A hop's flight in seconds: <see cref="Air"/> reaches 1, the landing, after this long.</summary>
        public const double JumpTime = 0.45;

        /// <summary>How long the pause is after a right series, in seconds.</summary>
        public const double RightPause = 1.0;

        /// <summary>How long the pause is after a wrong answer, in seconds: longer than a right one so
        /// there's time for the kid to read why.</summary>
        public const double WrongPause = 2.8;

        /// <summary>Where the time limit starts, seconds, before <see cref="Squeeze"/> narrows it.</summary>
        public const double TopClock = 60;

        /// <summary>The opening pace. A right series makes it 0.9× as much, a wrong one 1.2×, both
        /// clamped between QuickestPace and SlowestPace.</summary>
        public const double FirstPace = 1.3;

        /// <summary>The lowest the pace can go.</summary>
        public const double QuickestPace = 0.8;

        /// <summary>The highest the pace can go.</summary>
        public const double SlowestPace = 2.0;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;

        // how many right series pass the set
        private int _passCorrect;
        private int _maxLevel;

        // what's left of the current pause, counted down to the next series
        private double _timer;

        // where the sway's swing stands
        private double _phase;

        public HopGame(string kind) { Kind = kind ?? throw new ArgumentNullException(nameof(kind)); }

        public string Kind { get; }

        public MiniGameState State { get; private set; }

        // whether the set was passed: enough right series by the time the finder is done
        public bool Passed { get; private set; }

        /// <summary>The step the round is in.</summary>
        public Step Current { get; private set; }

        /// <summary>The series being worked.</summary>
        public HopSeries Series { get; private set; }

        /// <summary>Terms onscreen so far: shown ones, then hops asked.</summary>
        public int Index { get; private set; }

        /// <summary>The lane the right answer is under right now.</summary>
        public int GoodAt { get; private set; }

        /// <summary>The platforms' numbers, in screen order.</summary>
        public long[] Options { get; private set; } = Array.Empty<long>();

        /// <summary>The platform a wrong landing was on, -1 otherwise.</summary>
        public int LandedAt { get; private set; } = -1;

        /// <summary>The current pace; the sway swings slower the higher it is.</summary>
        public double Pace { get; private set; } = FirstPace;

        /// <summary>Which platform the kid is hopping from right now.</summary>
        public int Lane { get; private set; }

        /// <summary>Whether a jump is in flight, and how far along it is: <see cref="Air"/> reaches 1
        /// when the hop lands, after <see cref="JumpTime"/>, and the jump ends at 2.</summary>
        public bool Jumping { get; private set; }
        public double Air { get; private set; }

        /// <summary>Hops this series that landed off the platform; each slows the pace a little but
        /// isn't an answer.</summary>
        public int Misses { get; private set; }

        /// <summary>
        /// Index can reach Terms.Length after the last right hop, so it is capped there. Hops then
        /// equals HopsNeeded.
        /// </summary>
        public int Hops { get => Series != null ? Math.Min(Index, Series.Terms.Length) - Series.Shown : 0; }

        public int HopsNeeded { get => Series != null ? Series.Terms.Length - Series.Shown : 0; }

        /// <summary>The series' time limit in seconds, 0 when unclocked.</summary>
        public double TimeLimit { get; private set; }

        public double TimeLeft { get; private set; }

        /// <summary>Whether the series ran out of time.</summary>
        public bool TimedOut { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            // Zeroing the timer lets the next Tick end the pause and deal the next series, or
            // finish the set.
            if (ShowingAnswer)
                _timer = 0;
        }

        /// <summary>The explanation of the wrong answer being shown, null otherwise.</summary>
        public string WhyKey
        {
            get
            {
                // During a wrong pause, Index still points at the missed term, so Index - Shown
                // selects its explanation.
                if (Current != Step.Wrong || Series == null || Index >= Series.Terms.Length)
                    return null;
                return Series.WhyKeys[Index - Series.Shown];
            }
        }

        public string[] WhyArgs
        {
            get
            {
                // Unlike WhyKey, this does not check the step, so it returns the current hop's
                // arguments at any point in a series.
                if (Series == null || Index >= Series.Terms.Length)
                    return Array.Empty<string>();
                return Series.WhyArgs[Index - Series.Shown];
            }
        }

        /// <summary>The limit finder's progress over the trials in hand.</summary>
        public int StepNumber { get => Math.Min(_finder.Step + 1, _finder.TotalSteps); }
        public int Steps { get => _finder.TotalSteps; }
        public int StepsAnswered { get => _finder.Step; }
        public int CorrectSteps { get => _finder.Correct; }

        /// <summary>How many right series pass the set.</summary>
        public int PassCorrect { get => _passCorrect; }

        /// <summary>The level the finder is at now.</summary>
        public int Level { get => _finder.Level; }

        /// <summary>The finder's pressure, which sizes the clock.</summary>
        public int Pressure { get => _finder.Pressure; }

        /// <summary>How many platforms a row has: 3 up to level 4, then 4.</summary>
        public static int Platforms(int level)
        {
            if (level > 4) return 4;
            return 3;
        }

        /// <summary>The distance between adjacent platforms as a share of the board's width, narrower
        /// once the board holds four.</summary>
        public static double Spacing(int platforms)
            => platforms <= 3 ? 0.30 : 0.22;

        /// <summary>Half a platform's width as a share of the board's: how far the sway may have carried
        /// the row and still leave the kid over a platform.</summary>
        public static double HalfWidth(int platforms)
            => platforms <= 3 ? 0.10 : 0.08;

        /// <summary>How far the platform row sways side to side, as a share of the board: none up to
        /// level 2, then more with each level, capped at half the four-platform spacing.</summary>
        public static double Sway(int level)
        {
            // With no sway through level 2, and sway below the 0.10 half width for levels 3 and 4,
            // a landing there is always over a platform.
            if (level <= 2) return 0;
            if (level == 3) return 0.05;
            if (level == 4) return 0.08;
            // From level 5 the sway is 0.09 plus 0.005 per level, capped at 0.11. Because this
            // exceeds the four-platform half width of 0.08, a jump can miss.
            return Math.Min(Spacing(4) / 2, 0.09 + 0.005 * (level - 5));
        }

        /// <summary>How fast the sway swings: quicker with each level from 3 on, slower with a higher
        /// pace.</summary>
        public static double SwaySpeed(int level, double pace)
            => (1 + 0.15 * (Math.Max(3, level) - 3)) / pace;

        /// <summary>The sway right now, where <see cref="Tick"/> last left it.</summary>
        public double Offset => OffsetIn(0);

        /// <summary>The sway <paramref name="seconds"/> ahead of where <see cref="Tick"/> left it,
        /// without advancing anything.</summary>
        public double OffsetIn(double seconds)
            => Sway(Level) * Math.Sin(_phase + SwaySpeed(Level, Pace) * seconds);

        /// <summary>Where platform <paramref name="lane"/> sits on the board, as a fraction of its width:
        /// centred on 0.5, <see cref="Spacing"/> apart.</summary>
        public double LaneX(int lane) => 0.5 + (lane - (Options.Length - 1) / 2.0) * Spacing(Options.Length);

        /// <summary>Whether the sway right now still leaves the kid over a platform.</summary>
        public bool Overhead => Math.Abs(Offset) <= HalfWidth(Options.Length);

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // A fixed seed gives the same series and platform order for the same inputs.
            _random = new Random(setup.Seed);

            // the highest level the finder may reach
            _maxLevel = setup.GetInt("maxLevel", 10, 1, 10);
            // _maxLevel must be set first, because ResetGame caps the start level with it.
            ResetGame();
        }

        /// <summary>Starts the set over: the pass mark and the limit finder's steps, search and push
        /// settings are read from the setup.</summary>
        public void ResetGame()
        {
            if (_setup == null)
                throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 6, 1, 100);
            // The pass mark is capped at the number of steps so passing stays reachable.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 3, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Pace = FirstPace;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Hopping;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }

        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>Steps the kid <paramref name="lanes"/> to the side, clamped to the board.</summary>
        public bool Move(int lanes) => MoveTo(Lane + lanes);

        /// <summary>Puts the kid over <paramref name="lane"/>, clamped to the board.</summary>
        public bool MoveTo(int lane)
        {
            if (State != MiniGameState.Playing || Current != Step.Hopping || Jumping) return false;
            lane = Math.Max(0, Math.Min(Options.Length - 1, lane));
            if (lane == Lane) return false;
            Lane = lane;
            return true;
        }

        /// <summary>Starts a jump from the current lane; <see cref="Tick"/> lands it.</summary>
        public bool Jump()
        {
            if (State != MiniGameState.Playing || Current != Step.Hopping || Jumping) return false;
            Jumping = true;
            Air = 0;
            return true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            if (Current == Step.Right || Current == Step.Wrong)
            {
                _timer -= seconds;
                // Until the pause runs out, the sway, jumps and clock are all frozen.
                if (_timer > 0) return;

                if (_finder.IsDone)
                {
                    // The set ends only after the last pause, so the final answer is still shown.
                    Finish(_finder.Correct >= _passCorrect);
                    return;
                }

                NewRound();
                Current = Step.Hopping;
                return;
            }
            if (Current != Step.Hopping) return;

            // The sway advances only while hopping, so pauses don't shift it.
            _phase += SwaySpeed(_finder.Level, Pace) * seconds;

            if (Jumping)
            {
                double before = Air;
                Air += seconds / JumpTime;
                // Landing is checked once, on the tick Air crosses 1. A miss keeps flying until 2,
                // so the kid waits out a second jump time before trying again.
                if (before < 1 && Air >= 1)
                {
                    // the landing is judged against the sway as it stands right now
                    if (Overhead)
                    {
                        Land();
                        // Returning here means the tick that lands a hop does not spend the clock.
                        return;
                    }
                    Misses++;
                    // Each miss slows the pace by 8%, up to SlowestPace. The pace is not an
                    // answer, so the finder hears nothing.
                    Pace = Math.Min(SlowestPace, Pace * 1.08);
                }
                if (Air >= 2)
                {
                    Jumping = false;
                    Air = 0;
                }
            }
            if (TimeLimit <= 0) return;
            TimeLeft = Math.Max(0, TimeLeft - seconds);
            // Record moves the step off Hopping, so the timeout fires only once per series.
            if (TimeLeft <= 0)
            {
                // out of time: the series counts as wrong and any jump is cut off
                TimedOut = true;
                Jumping = false;
                Air = 0;
                Record(false);
            }
        }

        /// <summary>The share of series answered right, with the finder's limit estimate.</summary>
        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            // The share is right over answered, with 0 before any answer and a limit of -1 until
            // the first answer.
            return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0,
                null, steps > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>Judges a landing: on the wrong platform the series is lost; on the right one the next
        /// hop is asked, or the series is won after the last.</summary>
        private void Land()
        {
            Jumping = false;
            Air = 0;
            if (Lane != GoodAt)
            {
                LandedAt = Lane;
                Record(false);
                return;
            }

            // A right landing moves on to the next term. Reaching Terms.Length means every hop was
            // made.
            Index++;
            if (Index >= Series.Terms.Length)
            {
                Record(true);
                return;
            }

            NewRow();
        }

        /// <summary>Banks the outcome with the finder, starts the pause and moves the pace: 0.9× after a
        /// right series, 1.2× after a wrong one, within QuickestPace and SlowestPace.</summary>
        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            // Starting from 1.3, a right series gives 1.17 and a wrong one gives 1.56.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.9) : Math.Min(SlowestPace, Pace * 1.2);
        }

        private void NewRound()
        {
            Series = HopSeriesMaker.Make(_finder.Level, _random);
            Index = Series.Shown;
            Misses = 0;
            TimedOut = false;
            Jumping = false;
            Air = 0;
            // The phase is reset so each series starts with the row centred.
            _phase = 0;
            Options = new long[Platforms(_finder.Level)];
            // The kid starts in the middle lane: 1 of 3, or 2 of 4.
            Lane = Options.Length / 2;
            NewRow();
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            // TimeLimit is 0 on unclocked levels, and Tick then skips the clock.
            TimeLeft = TimeLimit;
        }

        private void NewRow()
        {
            LandedAt = -1;
            // after the first hop the right answer never stays under the same platform
            var wrongs = HopSeriesMaker.Wrongs(Series.Terms, Index, Options.Length - 1, _random);
            // GoodAt still holds the previous row's lane here. It is compared only within a
            // series, since the first row of a series is exempt.
            int prevGoodAt = GoodAt;
            bool first = Index == Series.Shown;
            GoodAt = _random.Next(Options.Length);
            if (!first && GoodAt == prevGoodAt)
                GoodAt = (GoodAt + 1 + _random.Next(Options.Length - 1)) % Options.Length;

            var options = new long[Options.Length];
            int next = 0;
            for (int i = 0; i < Options.Length; i++)
                options[i] = i == GoodAt ? Series.Terms[Index] : wrongs[next++];
            Options = options;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        /// <summary>Where the round stands: waiting on the kid, hopping over a row, pausing on a right
        /// series or a wrong answer, or done.</summary>
        public enum Step
        {
            Waiting,
            Hopping,
            /// <summary>Pausing after a right series before the next one deals.</summary>
            Right,
            /// <summary>Showing the wrong answer's explanation (<see cref="WhyKey"/>) before the next
            /// series deals.</summary>
            Wrong,
            Done,
        }
    }

    public static class HopGames
    {
        /// <summary>The registry kind.</summary>
        public const string Series = "hop.series";

        /// <summary>Adds <see cref="Series"/> to the factory.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null)
                return null;

            factory.Register(Series, () => new HopGame(Series));
            return factory;
        }
    }
}
