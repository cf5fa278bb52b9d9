using System;
using System.Collections.Generic;

using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Catch
{
    /// <summary>
    /// One fish on offer. Several of a step's list may say Good: the task is not
    /// to be first, it is that none of the good ones gets away.
    /// </summary>
    public sealed class CatchFish
    {
        public string Label { get; set; }
        public bool Good { get; set; }
    }

    /// <summary>
    /// One step: what to look for, the fish on offer, the reason shown after a
    /// mistake, and an optional study beat before the fish swim.
    /// </summary>
    public sealed class CatchRound
    {
        public string PromptKey { get; set; }
        public string[] PromptArgs { get; set; } = Array.Empty<string>();

        public List<CatchFish> Fish { get; set; } = new List<CatchFish>();
        public string WhyKey { get; set; }
        public string[] WhyArgs { get; set; } = Array.Empty<string>();

        /// <summary>A wide school: fewer fish with longer labels, swimming slower.</summary>
        public bool Wide { get; set; }

        /// <summary>How long to show <see cref="StudyKey"/> before the fish swim, in seconds. Zero is no beat.</summary>
        public double StudySeconds { get; set; }
        public string StudyKey { get; set; }
        public List<string> StudyLines { get; set; } = new List<string>();

        /// <summary>How the prompt's sentence is coloured; null reads as a plain line.</summary>
        public string Swatch { get; set; }
    }

    /// <summary>Makes the round for a level, drawing from the caller's random.</summary>
    public abstract class CatchMaker
    {
        public abstract int Levels { get; }
        public abstract CatchRound Make(int level, Random random);
    }

    /// <summary>
    /// Feed the salmon.
    ///
    /// A step is a question, and a school of fish swims past along three lanes. The
    /// ones that answer the question are to be caught; the rest should be let go.
    /// Catching every good fish settles the step as right; catching a bad one, or
    /// running out of time, settles it as wrong.
    /// </summary>
    public sealed class CatchGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const double RightPause = 0.9;
        public const double WrongPause = 2.6;

        /// <summary>How many lanes the fish are spread across.</summary>
        public const int Lanes = 3;

        /// <summary>Most fish a school may hold.</summary>
        public const int MostFish = 9;

        /// <summary>Most fish a wide school may hold.</summary>
        public const int MostWide = 6;

        /// <summary>The pace a wide school runs at, on top of <see cref="Speed"/>.</summary>
        public const double WideSlow = 0.6;

        /// <summary>The answer time the pressure squeezes from, in seconds.</summary>
        private const double TopClock = 20;

        /// <summary>How long the study beat must have run before <see cref="EndStudy"/> lets the fish swim.</summary>
        public const double ShortestStudy = 1;

        /// <summary>The scenes a game can run on.</summary>
        public const int Water = 0;
        public const int Sky = 1;

        private readonly CatchMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect, _maxLevel;

        private double _timer;

        /// <summary>What is left of the study beat, in seconds.</summary>
        public double StudyLeft { get; private set; }

        /// <summary>Lets the fish swim now, if the step is studying and the beat has run at least <see cref="ShortestStudy"/>.</summary>
        public void EndStudy()
        {
            // StudySeconds - StudyLeft is how long the beat has run, so it can only be cut short
            // after ShortestStudy.
            if (State == MiniGameState.Playing && Current == Step.Studying && Round.StudySeconds - StudyLeft >= ShortestStudy) Fish();
        }

        /// <summary>Which lane each fish swims along, by fish.</summary>
        public List<int> Lane { get; } = new List<int>();
        public List<double> Start { get; } = new List<double>();
        /// <summary>Which fish have been caught this step.</summary>
        public List<bool> Caught { get; } = new List<bool>();
        public int Mistake { get; private set; } = -1;

        public CatchGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        public enum Step { Waiting, Fishing, Right, Wrong, Done, Studying }
        public Step Current { get; private set; }

        public CatchRound Round { get; private set; }

        public bool ShowingAnswer
        {
            get { return State == MiniGameState.Playing && Current == Step.Wrong; }
        }

        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

        public string WhyKey
        {
            get { return Current == Step.Wrong ? Round?.WhyKey : null; }
        }

        public string[] WhyArgs
        {
            get { return Round?.WhyArgs ?? Array.Empty<string>(); }
        }

        /// <summary>The fish a pull of the net would take.</summary>
        public int Selected { get; private set; }

        /// <summary>Seconds the fish have been swimming this step.</summary>
        public double Elapsed { get; private set; }

        /// <summary>How far along its lane a fish swims per second, at this level.</summary>
        public double Speed { get { return SpeedAt(_finder.Level) * (Round != null && Round.Wide ? WideSlow : 1); } }

        /// <summary>
        /// Each level adds 0.008 to the base of 0.04 lanes per second, and speed stops at 0.12 from
        /// level 11; level 6 gives 0.04 + 0.04 = 0.08.
        /// </summary>
        public static double SpeedAt(int level) { return Math.Min(0.12, 0.04 + 0.008 * (Math.Max(1, level) - 1)); }

        /// <summary>Seconds this step allows, 0 when it is not timed.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        public int StepNumber { get { return Math.Min(_finder.Step + 1, _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        /// <summary>How many good fish are still to be caught.</summary>
        public int Left
        {
            get
            {
                int left = 0;
                for (int i = 0; i < Round.Fish.Count; i++)
                    if (Round.Fish[i].Good && !Caught[i]) left++;
                return left;
            }
        }

        /// <summary>
        /// Where a fish is across its lane, 0 at the end it enters at and 1 at the end
        /// it leaves by. Odd lanes swim the other way, so the lanes read apart.
        /// </summary>
        public double PositionOf(int fish)
        {
            // Start and speed are both lane fractions, so % 1 wraps a fish back round to the end
            // it entered at.
            double along = (Start[fish] + Elapsed * Speed) % 1;
            return Lane[fish] % 2 == 0 ? along : 1 - along;
        }

        /// <summary>Which scene the game is running on, <see cref="Water"/> or <see cref="Sky"/>, read from the setup.</summary>
        public int Scene { get; private set; }

        /// <summary>How far a fish has risen along its lane, in 0..1, the same way in every lane.</summary>
        public double RiseOf(int fish) { return (Start[fish] + Elapsed * Speed) % 1; }

        /// <summary>
        /// Moves the selection across lanes by <paramref name="column"/>, or along its
        /// own lane by <paramref name="up"/>, as the sky scene draws the fish.
        /// </summary>
        public void MoveSky(int column, int up)
        {
            if (State != MiniGameState.Playing || Current != Step.Fishing || (column == 0 && up == 0)) return;
            double fromAlong = RiseOf(Selected);
            int best = -1; double bestScore = double.MaxValue;
            for (int i = 0; i < Round.Fish.Count; i++)
            {
                if (i == Selected || Caught[i]) continue;
                double score;
                if (column != 0)
                {
                    int a = (Lane[i] - Lane[Selected]) * Math.Sign(column);
                    if (a <= 0) continue;
                    // Each lane crossed adds 10, far more than any gap along the lane, which is
                    // always under 1; so the nearest lane wins and the closest fish in it breaks
                    // the tie.
                    score = a * 10 + Math.Abs(RiseOf(i) - fromAlong);
                }
                else
                {
                    if (Lane[i] != Lane[Selected]) continue;
                    double a = (RiseOf(i) - fromAlong) * Math.Sign(up);
                    // Adding 2 places every fish behind the selection after every fish ahead of
                    // it, so the move wraps round.
                    score = a > 0 ? a : a + 2;   /* behind the selection: wraps round past the end */
                }
                if (score < bestScore) { bestScore = score; best = i; }
            }
            if (best >= 0) Selected = best;
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            Scene = setup.GetInt("scene", Water, Water, Sky);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Begin();
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Studying:
                    StudyLeft = Math.Max(0, StudyLeft - seconds);
                    if (StudyLeft <= 0) Fish();
                    break;

                case Step.Fishing:
                    Elapsed += seconds;
                    if (TimeLimit <= 0) break;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // An untimed step, with TimeLimit 0, never runs out; the study beat is never
                    // timed either.
                    if (TimeLeft <= 0) Record(false);
                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // Right and wrong pauses run out by themselves here, and EndAnswerPause only
                    // shortens the wrong one.
                    if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); break; }
                    NewRound(); Begin();
                    break;
            }
        }

        /// <summary>
        /// Moves the selection to another lane by <paramref name="dy"/>, or along its
        /// own lane by <paramref name="dx"/>, as the water scene draws the fish.
        /// </summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Fishing || (dx == 0 && dy == 0)) return;
            double fromAlong = PositionOf(Selected);
            int best = -1; double bestScore = double.MaxValue;
            for (int i = 0; i < Round.Fish.Count; i++)
            {
                if (i == Selected || Caught[i]) continue;
                double score;
                if (dy != 0)
                {
                    int across = (Lane[i] - Lane[Selected]) * Math.Sign(dy);
                    if (across <= 0) continue;
                    score = across * 10 + Math.Abs(PositionOf(i) - fromAlong);
                }
                else
                {
                    if (Lane[i] != Lane[Selected]) continue;
                    double along = (PositionOf(i) - fromAlong) * Math.Sign(dx);
                    score = along > 0 ? along : along + 2;   /* behind the selection: wraps round past the end */
                }
                if (score < bestScore) { bestScore = score; best = i; }
            }
            if (best >= 0) Selected = best;
        }

        /// <summary>Pulls the net on the selected fish.</summary>
        public bool? TakeSelected() { return Take(Selected); }

        /// <summary>Pulls the net on a fish: false for a bad fish, true when it was the last good one, null otherwise.</summary>
        public bool? Take(int fish)
        {
            if (State != MiniGameState.Playing || Current != Step.Fishing) return default(bool?);
            if (fish < 0 || fish >= Round.Fish.Count || Caught[fish]) return default(bool?);
            if (!Round.Fish[fish].Good) { Mistake = fish; Record(false); return false; }
            Caught[fish] = true;
            // The step counts as right only after every good fish is caught; bad ones may still be
            // in the water.
            if (Left == 0) { Record(true); return true; }
            // Another uncaught fish is picked at once, so the selection never stays on a caught
            // one.
            if (fish == Selected) Selected = Nearest(fish);
            return default(bool?);
        }

        public MiniGameScore GetScore()
        {
            int answered = _finder.Step;
            return new MiniGameScore(answered == 0 ? 0 : (double)_finder.Correct / answered, answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>The fish still in the water nearest to the given one.</summary>
        private int Nearest(int from)
        {
            // If every other fish is caught, from stays the selection.
            int best = from; double bestDistance = double.MaxValue;
            for (int i = 0; i < Round.Fish.Count; i++)
            {
                if (Caught[i]) continue;
                double along = Math.Abs(Lane[i] - Lane[from]) * 10 + Math.Abs(PositionOf(i) - PositionOf(from));
                if (along < bestDistance) { bestDistance = along; best = i; }
            }
            return best;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);

            int fish = Round.Fish.Count;
            // These limits are checked before anything is laid out, so a bad round throws before
            // any lanes are touched.
            if (fish < 2 || fish > MostFish) throw new InvalidOperationException("A school has 2 to " + MostFish + " fish.");
            if (Round.Wide && fish > MostWide) throw new InvalidOperationException("A wide school has at most " + MostWide + ".");
            if (!Round.Fish.Exists(f => f.Good)) throw new InvalidOperationException("A school needs a fish to catch.");

            /* Swimming order is shuffled, so the fish are not spread over the lanes in
             * the order the round lists them. */
            List<int> at = new List<int>();
            for (int i = 0; i < fish; i++) at.Add(i);
            for (int i = fish - 1; i > 0; i--)
            {
                int r = _random.Next(i + 1);
                (at[i], at[r]) = (at[r], at[i]);
            }
            Lane.Clear(); Start.Clear(); Caught.Clear();
            for (int i = 0; i < fish; i++) { Lane.Add(0); Start.Add(0); Caught.Add(false); }
            int[] perLane = new int[Lanes];
            // Fish go round the lanes in turn; with 7 fish the lanes hold 3, 2 and 2.
            for (int p = 0; p < fish; p++) perLane[p % Lanes]++;
            int[] done = new int[Lanes];
            double[] offset = new double[Lanes];
            for (int i = 0; i < Lanes; i++) offset[i] = _random.NextDouble();

            for (int p = 0; p < fish; p++)
            {
                int lane = p % Lanes;
                int i = at[p];
                Lane[i] = lane;
                // A lane's fish are spread evenly along it, starting from a random offset; with 3
                // fish in a lane and offset 0.5 they start at 0.5, 0.833 and 0.167.
                Start[i] = (offset[lane] + (double)done[lane] / perLane[lane]) % 1.0;
                done[lane]++;
            }

            Mistake = -1; Elapsed = 0;
            // The selection starts on the first fish in swimming order, which always lands in lane
            // 0.
            Selected = at[0];
        }

        /// <summary>
        /// Starts the fish, unless this step has a study beat to run first; the beat
        /// itself is not timed.
        /// </summary>
        private void Begin()
        {
            if (Round.StudySeconds > 0) { Current = Step.Studying; StudyLeft = Round.StudySeconds; TimeLimit = TimeLeft = 0; return; }
            Fish();
        }

        private void Fish()
        {
            Current = Step.Fishing;
            // Only the levels Squeeze marks as clocked get a limit, squeezed down from the
            // TopClock of 20 seconds by the pressure.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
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
