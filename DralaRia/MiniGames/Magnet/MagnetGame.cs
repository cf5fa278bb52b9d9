using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Magnet
{
    /// <summary>
    /// A find game on a table: a steel ball is drawn across it with a magnet, round the holes,
    /// into the cup of the right answer. Same questions as the catch game, with three answers.
    /// Positions are shares of the table's width, across and down; the table is
    /// <see cref="Depth"/> as deep as it is wide.
    /// </summary>
    public sealed class MagnetGame : IMiniGame, IStepRun
    {
        public const string Prefix = "magnet.";
        public const int Answers = 3;
        public const int MostMisses = 3;
        public const double Depth = 0.8;

        /// <summary>How wide a hole is, from its middle.</summary>
        public const double HoleRadius = 0.05;

        /// <summary>Where the ball starts, across and down.</summary>
        public const double StartX = 0.5, StartY = 0.72;

        /// <summary>One step of the magnet on the keys: a cell of a 15 by 12 grid over the table.</summary>
        public const double StepX = 1.0 / 15, StepY = Depth / 12;
        public const double RightPause = 1.2;
        public const double WrongPause = 1.6;

        public enum Step
        {
            Idle,
            /// <summary>The magnet waits for where to go.</summary>
            Tap,
            Right,
            Wrong,
            Over,
        }

        public MagnetGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new System.ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new System.ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public CatchRound Round { get; private set; }
        public string[] Labels { get; } = new string[Answers];
        public int Good { get; private set; }

        /// <summary>The cup the ball went into when it was a wrong one, else -1.</summary>
        public int Mistake { get; private set; } = -1;

        /// <summary>Times the ball fell into a hole this round.</summary>
        public int Misses { get; private set; }
        public double SinceMiss { get; private set; } = 10.0;

        /// <summary>Whether the ball is rolling to the magnet; the magnet waits till it stops.</summary>
        public bool Moving { get; private set; }

        /// <summary>The ball.</summary>
        public double X { get; private set; }
        public double Y { get; private set; }
        public double MagnetX { get; private set; }
        public double MagnetY { get; private set; }

        /// <summary>The cups, one per answer, across and down.</summary>
        public (double, double)[] Cups { get; } = new (double, double)[Answers];

        /// <summary>How wide a cup's mouth is, from its middle: narrower each level.</summary>
        public double Cup => System.Math.Max(0.035, 0.06 - 0.003 * (System.Math.Max(1, _finder.Level) - 1));
        public System.Collections.Generic.IReadOnlyList<(double, double)> Holes => _holes;

        /// <summary>Width of the table a second the ball rolls: a third, a little faster each level.</summary>
        public static double Speed(int level) => 0.33 + 0.02 * (System.Math.Max(1, level) - 1);

        /// <summary>Holes on the table: two, one more every second level, to seven.</summary>
        public static int HolesAt(int level) => System.Math.Min(7, 2 + (System.Math.Max(1, level) - 1) / 2);

        public int StepNumber => System.Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1),
                                                 _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>Moves the magnet a cell or so from where it is.</summary>
        public void MagnetBy(int dx, int dy) => MagnetTo(MagnetX + System.Math.Sign(dx) * StepX, MagnetY + System.Math.Sign(dy) * StepY);

        /// <summary>Puts the magnet down on the table, and the ball starts rolling to it.</summary>
        public void MagnetTo(double x, double y)
        {
            if (State != MiniGameState.Playing || Current != Step.Tap || Moving) return;
            MagnetX = System.Math.Max(0, System.Math.Min(1, x));
            MagnetY = System.Math.Max(0, System.Math.Min(Depth, y));
            Moving = Distance(X, Y, MagnetX, MagnetY) > 1e-6;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            SinceMiss += seconds;
            switch (Current)
            {
                case Step.Tap:
                    if (!Moving) break;
                    // Rolled in short steps, so a fast tick cannot carry the ball over a hole.
                    double left = Speed(_finder.Level) * seconds;
                    while (left > 0 && Moving && Current == Step.Tap)
                    {
                        double step = System.Math.Min(0.01, left);
                        left -= step;
                        Roll(step);
                    }
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new System.ArgumentNullException(nameof(setup));
            _random = new System.Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new System.InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = System.Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                                            System.Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                                            steps,
                                            _setup.GetInt("searchSteps", 5, 0, 100),
                                            _setup.GetInt("pushEvery", 3, 2, 100),
                                            _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Idle;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Tap;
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

        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            return new MiniGameScore(steps == 0 ? 0.0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0, null,
                                     steps > 0 ? _finder.LimitShare : -1.0);
        }

        private readonly CatchMaker _maker;
        private readonly System.Collections.Generic.List<(double, double)> _holes = new System.Collections.Generic.List<(double, double)>();
        private MiniGameSetup _setup;
        private System.Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            return System.Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Rolls the ball a little way to the magnet; a cup takes it, a hole swallows it.</summary>
        private void Roll(double step)
        {
            double gap = Distance(X, Y, MagnetX, MagnetY);
            if (gap <= step) { X = MagnetX; Y = MagnetY; Moving = false; }
            else { X += (MagnetX - X) * step / gap; Y += (MagnetY - Y) * step / gap; }
            for (int i = 0; i < Answers; i++)
            {
                if (Distance(X, Y, Cups[i].Item1, Cups[i].Item2) >= Cup) continue;
                Moving = false;
                if (i != Good) Mistake = i;
                Record(i == Good);
                return;
            }
            foreach (var (holeX, holeY) in _holes)
            {
                if (Distance(X, Y, holeX, holeY) >= HoleRadius) continue;
                Miss();
                return;
            }
        }

        /// <summary>The ball fell in: it comes back to the start, and the third fall loses the question.</summary>
        private void Miss()
        {
            Misses++;
            SinceMiss = 0;
            Moving = false;
            X = MagnetX = StartX;
            Y = MagnetY = StartY;
            if (Misses >= MostMisses) Record(false);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void Next()
        {
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound();
            Current = Step.Tap;
        }

        /// <summary>
        /// The question and its three cups along the far side of the table, then the holes,
        /// kept clear of the cups, the start and each other.
        /// </summary>
        private void NewRound()
        {
            NewQuestion();
            for (int i = 0; i < Answers; i++)
                Cups[i] = (0.18 + i * 0.32 + (_random.NextDouble() - 0.5) * 0.08, 0.1 + _random.NextDouble() * 0.06);
            _holes.Clear();
            int want = HolesAt(_finder.Level);
            for (int attempt = 0; attempt < 400 && _holes.Count < want; attempt++)
            {
                double x = 0.08 + _random.NextDouble() * 0.84, y = 0.24 + _random.NextDouble() * 0.38;
                bool clear = Distance(x, y, StartX, StartY) > 0.15;
                foreach (var (cupX, cupY) in Cups) clear &= Distance(x, y, cupX, cupY) > 0.15;
                foreach (var (holeX, holeY) in _holes) clear &= Distance(x, y, holeX, holeY) > 0.16;
                if (clear) _holes.Add((x, y));
            }
            X = MagnetX = StartX;
            Y = MagnetY = StartY;
            Moving = false;
        }

        /// <summary>
        /// One right answer among three, with two wrong ones whose words differ from the right
        /// one's, in random cups.
        /// </summary>
        private void NewQuestion()
        {
            CatchFish good = null;
            var others = new System.Collections.Generic.List<CatchFish>();
            for (int attempt = 0; attempt < 40; attempt++)
            {
                Round = _maker.Make(_finder.Level, _random);
                good = Round.Fish.Find(f => f.Good);
                others = Round.Fish.FindAll(f => !f.Good && (good == null || f.Label != good.Label));
                if (good != null && Round.Fish.FindAll(f => f.Good).Count == 1 && others.Count >= Answers - 1) break;
                good = null;
            }
            if (good == null) throw new System.InvalidOperationException("A question needs one right answer and two wrong ones.");
            Good = _random.Next(Answers);
            int extra = 0;
            for (int i = 0; i < Answers; i++) Labels[i] = i == Good ? good.Label : others[extra++].Label;
            Mistake = -1;
            Misses = 0;
            SinceMiss = 10;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Over;
        }
    }
}
