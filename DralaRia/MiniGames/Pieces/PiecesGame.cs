namespace DralaRia.MiniGames.Pieces {

    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Runtime;

    /// <summary>
    /// The pieces sorter. A piece falls from the sky onto a floor with a hole in it; moved
    /// and turned, it has to drop so that it fills the hole exactly. From level 4 a second
    /// hole, a decoy, looks as if it might fit but does not.
    /// </summary>
    public sealed class PiecesGame : IMiniGame, IStepRun {
        public const int MaxLevel = 10;

        /// <summary>How many columns the board has.</summary>
        public const int Columns = 8;

        /// <summary>How many rows of sky lie above the floor.</summary>
        public const int Sky = 7;

        /// <summary>The level from which the piece comes turned another way than its hole.</summary>
        public const int TurnedFrom = 3;

        /// <summary>The level from which a decoy hole is cut beside the real one.</summary>
        public const int DecoyFrom = 4;
        public const double RightPause = 1.0;
        public const double WrongPause = 1.6;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public PiecesRound Round { get; private set; }

        /// <summary>The piece as it is turned now.</summary>
        public List<(int, int)> Shape { get; private set; } = new List<(int, int)>();

        /// <summary>The column of the piece's left edge.</summary>
        public int X { get; private set; }

        /// <summary>How far the piece has fallen, in rows.</summary>
        public float Y { get; private set; }

        /// <summary>The row the piece landed on.</summary>
        public int Row { get; private set; }

        /// <summary>Sky and floor together.</summary>
        public int Rows => Sky + (Round == null ? 0 : Round.FloorHeight);

        /// <summary>Rows a second the piece falls: one, and a little faster each level.</summary>
        public static double FallSpeed(int level) => 1.0 + 0.15 * (Math.Max(1, level) - 1);

        public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>True for a square of floor; the holes and everything above the floor are open.</summary>
        public bool Solid(int column, int row) {
            if (Round == null || column < 0 || column >= Columns || row < Sky || row >= Rows) return false;
            return !Round.Hole.Contains((column, row - Sky)) && !Round.Decoy.Contains((column, row - Sky));
        }

        public void Initialize(MiniGameSetup setup) {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame() {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Listen;
            NewRound();
        }

        public void StartGame() {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Playing;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds) {
            if (State != MiniGameState.Playing) return;
            switch (Current) {
                case Step.Playing:
                    // The resting row is found before the fall, so a long tick cannot carry the
                    // piece past it into the floor.
                    int rest = RestRow();
                    Y += (float)(FallSpeed(_finder.Level) * seconds);
                    if (Y >= rest) Land(rest);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Current = Step.Playing; }
                    break;
            }
        }

        /// <summary>Slides the piece a column; false when the wall or the floor is in the way.</summary>
        public bool Move(int dx) {
            if (State != MiniGameState.Playing || Current != Step.Playing || dx == 0) return false;
            int to = X + Math.Sign(dx);
            if (!Fits(Shape, to, Top)) return false;
            X = to;
            return true;
        }

        /// <summary>Turns the piece a quarter, right for a positive way; near the right wall it
        /// shifts left to make room.</summary>
        public bool Turn(int way) {
            if (State != MiniGameState.Playing || Current != Step.Playing || way == 0) return false;
            var turned = Shapes.Turn(Shape, Math.Sign(way));
            int at = Math.Min(X, Columns - Shapes.Width(turned));
            if (!Fits(turned, at, Top)) return false;
            Shape = turned;
            X = at;
            return true;
        }

        /// <summary>Drops the piece straight down at once.</summary>
        public bool Drop() {
            if (State != MiniGameState.Playing || Current != Step.Playing) return false;
            Land(RestRow());
            return true;
        }

        public MiniGameScore GetScore() {
            int total = _finder.Step;
            return new MiniGameScore(total == 0 ? 0.0 : (double)_finder.Correct / total,
                total - _finder.Correct, 0, 0, null, total > 0 ? _finder.LimitShare : -1.0);
        }

        /// <summary>The lowest row the piece has reached.</summary>
        private int Top => (int)Math.Ceiling(Y);

        /// <summary>The row the piece comes to rest on when it falls straight down from where it is.</summary>
        private int RestRow() {
            int row = Top;
            while (Fits(Shape, X, row + 1)) row++;
            return row;
        }

        private bool Fits(List<(int, int)> shape, int x, int row) {
            foreach (var (column, r) in shape) {
                if (x + column < 0 || x + column >= Columns || row + r >= Rows || Solid(x + column, row + r)) return false;
            }
            return true;
        }

        /// <summary>Sets the piece down: right when it fills the hole square for square.</summary>
        private void Land(int row) {
            Row = row;
            Y = row;
            var landed = new List<(int, int)>();
            foreach (var (column, r) in Shape) landed.Add((X + column, row + r - Sky));
            landed.Sort();
            var hole = new List<(int, int)>(Round.Hole);
            hole.Sort();
            bool right = Shapes.Same(landed, hole);
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        /// <summary>
        /// A piece of three squares at first, up to six; its hole is the piece turned a way that
        /// drops in, cut into the top of the floor.
        /// </summary>
        private void NewRound() {
            int level = _finder.Level;
            int size = Math.Min(6, 2 + (level + 1) / 2);
            List<(int, int)> piece, hole;
            do {
                piece = Shapes.Grow(_random, size);
                hole = DropIn(piece);
            } while (hole == null || Shapes.Width(hole) > Columns);
            var round = new PiecesRound { Colour = _random.Next(8), FloorHeight = Shapes.Height(hole) + 1 };
            int left = _random.Next(Columns - Shapes.Width(hole) + 1);
            foreach (var (column, row) in hole) round.Hole.Add((left + column, row));
            if (level >= DecoyFrom) {
                // The decoy is as big as the piece but of another shape, with a column of floor
                // between it and the hole.
                for (int attempt = 0; attempt < 40 && round.Decoy.Count == 0; attempt++) {
                    var decoy = DropIn(Shapes.Grow(_random, size));
                    if (decoy == null || Shapes.SameUpToTurning(piece, decoy)) continue;
                    int at = _random.Next(Columns - Shapes.Width(decoy) + 1);
                    if (at + Shapes.Width(decoy) < left || at > left + Shapes.Width(hole)) {
                        foreach (var (column, row) in decoy) round.Decoy.Add((at + column, row));
                        round.FloorHeight = Math.Max(round.FloorHeight, Shapes.Height(decoy) + 1);
                    }
                }
            }
            round.Piece = level >= TurnedFrom ? Shapes.Turn(hole, 1 + _random.Next(3)) : hole;
            Round = round;
            Shape = round.Piece;
            X = (Columns - Shapes.Width(Shape)) / 2;
            Y = 0;
            Row = 0;
        }

        /// <summary>The shape turned a way that drops into the floor, starting from a random way;
        /// null when no way does.</summary>
        private List<(int, int)> DropIn(List<(int, int)> shape) {
            int first = _random.Next(4);
            for (int t = 0; t < 4; t++) {
                var turned = Shapes.Turn(shape, first + t);
                if (Shapes.DropsIn(turned)) return turned;
            }
            return null;
        }

        private void Finish(bool passed) {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        /// <summary>
        /// Listen until the start, Playing while the piece falls, Right or Wrong once it lands.
        /// Play, Pass and Fail name the same steps as the board draws them.
        /// </summary>
        public enum Step {
            Listen,
            Playing,
            Right,
            Wrong,
            Done,
            Play = Playing,
            Pass = Right,
            Fail = Wrong,
        }
    }
}
