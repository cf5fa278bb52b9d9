using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Orbit
{
    /// <summary>
    /// A find game told from above: three capsules wheel past, and a press flies at the one
    /// that is there as it comes through. Same questions as the catch game, with three answers.
    /// </summary>
    public sealed class OrbitGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Prefix = "orbit.";
        public const int Answers = 3;
        public const int MostMisses = 3;
        public const double FlySeconds = 0.45;
        public const double RightPause = 1.2;

        public enum Step
        {
            Waiting,
            /// <summary>The wheel is turning.</summary>
            Playing,
            Right,
            Wrong,
            Done,
        }

        public OrbitGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new System.ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new System.ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public CatchRound Round { get; private set; }
        public int Good { get; private set; }
        public int Misses { get; private set; }
        public bool Lost { get; private set; }

        /// <summary>Whether the wheel is turning; it waits for the first press.</summary>
        public bool Moving { get; private set; }

        /// <summary>Whether the answer is still being shown.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Cuts the mistake pause short.</summary>
        public void EndAnswerPause()
        {
            // Setting the timer to zero lets the next Tick move on, since the wrong step waits on
            // the timer without counting it down.
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>Why the answer was wrong, while it is shown.</summary>
        public string WhyKey => Current == Step.Wrong
            ? Lost ? LostWhy : Round?.WhyKey
            : null;

        /// <summary>
        /// After a lost question the argument is the right answer's label, shown as what should
        /// have been hit.
        /// </summary>
        public string[] WhyArgs => Current == Step.Wrong
            ? Lost ? new[] { Labels[Good] } : Round?.WhyArgs ?? System.Array.Empty<string>()
            : System.Array.Empty<string>();
        /// <summary>
        /// While a right or wrong answer is shown the step already counts as done, so the number
        /// does not jump ahead; it never goes past the total.
        /// </summary>
        public int StepNumber => System.Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1),
                                                 _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>Degrees a second: eighty, ten more a level, to 150.</summary>
        public static double Speed(int level) => System.Math.Min(150, 80 + 10 * (System.Math.Max(1, level) - 1));

        /// <summary>Every station's half of the window, forty to twenty-four.</summary>
        public static double HalfStation(int level) => System.Math.Max(24, 40 - 2.5 * (System.Math.Max(1, level) - 1));

        /// <summary>Where the wheel is now, 0 to 360.</summary>
        public double Angle { get; private set; }

        /// <summary>Which way the wheel turns, 1 or -1.</summary>
        public int Way { get; private set; } = 1;

        public bool Flying { get; private set; }
        public double[] Stations { get; } = new double[Answers];
        public string[] Labels { get; } = new string[Answers];
        public double Out { get; private set; }
        public int Mistake { get; private set; } = -1;
        public double SinceMiss { get; private set; } = 10.0;

        /// <summary>The station the wheel is at, or -1 for open space.</summary>
        public int StationAt(double angle)
        {
            for (int i = 0; i < Answers; i++)
            {
                // Signed distance round the wheel, -180 to 180.
                double gap = ((angle - Stations[i]) % 360 + 540) % 360 - 180;
                // The first station whose window holds the angle wins; with stations 120 apart and
                // half windows of at most 40 they never overlap.
                if (System.Math.Abs(gap) <= HalfStation(_finder.Level)) return i;
            }
            return -1;
        }

        /// <summary>A press: the first sets the wheel turning, later ones fly at whatever is there.</summary>
        public void Press()
        {
            // Presses outside play, or while a flight is under way, are ignored.
            if (State != MiniGameState.Playing || Current != Step.Playing || Flying) return;

            // The first press starts the wheel and does not fly.
            if (!Moving) { Moving = true; return; }

            Flying = true;
            _back = false;
            Out = 0;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            SinceMiss += seconds;

            switch (Current)
            {
                case Step.Playing:
                    if (Moving)
                    {
                        if (!Flying)
                        {
                            // Kept in 0 to 360 both ways; adding 360 after the remainder stops a
                            // backward turn from going negative.
                            Angle = ((Angle + Way * Speed(_finder.Level) * seconds) % 360 + 360) % 360;
                            break;
                        }

                        if (_back)
                        {
                            Out -= seconds / FlySeconds;
                            if (Out <= 0) { Out = 0; Flying = false; }
                            break;
                        }

                        Out += seconds / FlySeconds;
                        // The flight takes FlySeconds to get out; only at the far end is the
                        // answer decided.
                        if (Out < 1) break;
                        Out = 1;

                        // Flying into what is there: a capsule is the answer or a wrong one,
                        // open space a miss.
                        int capsule = StationAt(Angle);
                        if (capsule < 0)
                        {
                            // A miss that leaves tries flies back and play goes on; the last one
                            // ends the flight and the question is already recorded as lost.
                            if (Miss()) { _back = true; break; }
                            Flying = false;
                            break;
                        }
                        Flying = false;
                        if (capsule != Good) Mistake = capsule;
                        Record(capsule == Good);
                        break;
                    }
                    break;

                case Step.Wrong:
                    // The wrong step does not count down its timer here, so it holds until
                    // EndAnswerPause sets it to zero.
                    if (_timer <= 0) Next();
                    break;

                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        private void NewRound()
        {
            NewQuestion();

            // Stations every third of the wheel, with the wheel starting between two.
            int start = _random.Next(360);
            // Stations sit 120 degrees apart from a random start.
            for (int i = 0; i < Answers; i++) Stations[i] = (start + i * 120) % 360;
            // The wheel starts 60 degrees past the first station, halfway to the next, so nothing
            // is under it at the start.
            Angle = (start + 60) % 360;
            // From level 4 on, the wheel may turn either way.
            Way = _finder.Level >= 4 && _random.Next(2) == 0 ? -1 : 1;
            Flying = false;
            _back = false;
            Out = 0;
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new System.ArgumentNullException(nameof(setup));
            _random = new System.Random(setup.Seed);
            // maxLevel is held between 1 and the maker's own top level.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new System.InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 10, 1, 100);
            // The number right to pass can never be more than the number of steps.
            _passCorrect = System.Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                                            System.Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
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
            Current = Step.Playing;
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing) State = MiniGameState.Paused;
        }

        // Nothing is waiting for an answer, so they play on where they were.
        public void ResumeGame()
        {
            if (State == MiniGameState.Paused) State = MiniGameState.Playing;
        }

        public void Abandon()
        {
            // Abandoning always counts as failing, and does nothing once the game is finished.
            if (State != MiniGameState.Finished) Finish(false);
        }

        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            // With no steps answered the share right is 0, and -1 marks that there is no limit
            // share yet.
            return new MiniGameScore(steps == 0 ? 0.0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0, null,
                                     steps > 0 ? _finder.LimitShare : -1.0);
        }

        // Whether the flight is on its way back after a miss.
        private bool _back;
        private readonly CatchMaker _maker;
        private MiniGameSetup _setup;
        private System.Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        public const string LostWhy = "q.why.orbit.lost";

        /// <summary>
        /// A flight into open space; the last allowed miss in a round loses the question.
        /// </summary>
        private bool Miss()
        {
            Misses++;
            SinceMiss = 0;
            // A miss before the third keeps the question open; the third records it as wrong.
            if (Misses < MostMisses) return true;
            Lost = true;
            Record(false);
            return false;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A right answer pauses RightPause seconds; a wrong one sets 1.0, which is only used
            // when EndAnswerPause does not cut it.
            _timer = right ? RightPause : 1.0;
        }

        private void Next()
        {
            // When the finder is done, passing needs at least passCorrect right answers overall.
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound();
            Current = Step.Playing;
        }

        /// <summary>
        /// One right answer among three, with two wrong ones whose words differ from the right
        /// one's, set at random stations.
        /// </summary>
        private void NewQuestion()
        {
            CatchFish good = null;
            var others = new System.Collections.Generic.List<CatchFish>();

            for (int attempt = 0; attempt < 40; attempt++)
            {
                Round = _maker.Make(_finder.Level, _random);
                good = Round.Fish.Find(f => f.Good);
                // Wrong answers carrying the same label as the right one are left out, so no two
                // stations show the same words.
                others = Round.Fish.FindAll(f => !f.Good && (good == null || f.Label != good.Label));

                // Tries again unless there is exactly one right answer and at least two usable
                // wrong ones; after forty failures it throws.
                if (good != null && Round.Fish.FindAll(f => f.Good).Count == 1 && others.Count >= Answers - 1) break;
                good = null;
            }
            if (good == null) throw new System.InvalidOperationException("A question needs one right answer and two wrong ones.");

            // The right answer goes to a random station and the wrong ones fill the rest in their
            // order.
            Good = _random.Next(Answers);
            int extra = 0;
            for (int i = 0; i < Answers; i++) Labels[i] = i == Good ? good.Label : others[extra++].Label;
            Mistake = -1;
            Misses = 0;
            // A fresh round does not inherit the last one's time since a miss.
            SinceMiss = 10;
            Lost = false;
            Moving = false;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
