/*
 * Runs a sum-making game: each round seeds five columns with one block each and drops numbered
 * blocks one at a time, and a block landing on a pile whose top adds with it to Total clears that
 * top. Four such pairs make the round right; three mismatches, a pile reaching Rows, or the clock
 * running out make it wrong. Tick moves the falling block and runs the pauses between rounds,
 * while Move, Drop, DropOn and TapOn steer it. Each result goes to a LimitFinder that sets the
 * next level, and Pace quickens after a right round and slows after a wrong one.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Fall
{
    /// <summary>The total game.</summary>
    public sealed class FallGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const int LevelCount = 6;
        public const int Columns = 5;
        public const int Rows = 6;
        public const int Pairs = 4;
        public const int MostSlips = 3;
        public const double RightPause = 1.0;
        public const double WrongPause = 2.8;
        public const double FirstPace = 1.4;
        public const double QuickestPace = 0.8;
        public const double SlowestPace = 2.0;
        private const double TopClock = 60.0;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Countdown of the Right or Wrong pause before the next round or the finish.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Seconds left before the falling block drops a row, used only once it falls alone.
        /// </summary>
        private double _fall;
        /// <summary>
        /// One list per column, bottom block first; the last item is the top a falling block lands
        /// on.
        /// </summary>
        public List<int>[] Piles { get; } = new List<int>[Columns];

        /// <summary>How fast blocks fall now &#8212; lower is quicker.</summary>
        public double Pace { get; private set; } = FirstPace;
        public FallGame(string kind)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            for (int column = 0; column < Columns; column++) Piles[column] = new List<int>();
        }
        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        /// <summary>Where the game is in a round.</summary>
        public Step Current { get; private set; }
        public int Total { get; private set; }
        public int Block { get; private set; }
        public int Column { get; private set; }
        /// <summary>
        /// Row of the falling block, 0 at the top and Rows - 1 at the bottom.
        /// </summary>
        public int Row { get; private set; }
        /// <summary>
        /// Set by any move, tap or drop attempt; from Level 3 it starts the fall on its own.
        /// </summary>
        public bool Moving { get; private set; }
        public int Made { get; private set; }
        public int Slips { get; private set; }
        /// <summary>
        /// LastBelow, LastFallen and LastMade describe the latest landing on a non-empty pile, for
        /// WhyKey and WhyArgs.
        /// </summary>
        public int LastBelow { get; private set; }
        public int LastFallen { get; private set; }
        public bool LastMade { get; private set; }
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0.0;
        }

        /// <summary>Why the round went wrong &#8212; built from facts only the machine knew.</summary>
        public string WhyKey => Current == Step.Wrong && LastBelow > 0 && !LastMade ? "fall.why" : null;
        /// <summary>
        /// In order: the top it landed on, the block, their sum, Total and what was needed; a 3
        /// under a falling 4 with Total 10 gives 3, 4, 7, 10, 7.
        /// </summary>
        public string[] WhyArgs =>
            new[] { LastBelow.ToString(), LastFallen.ToString(), (LastBelow + LastFallen).ToString(), Total.ToString(), (Total - LastBelow).ToString() };

        /// <summary>Seconds on the clock, <c>0</c> when none.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>The total two blocks must make at a level.</summary>
        public static int TotalOf(int level)
        {
            // Levels 2 and 3 share 20, and anything above 5 stays at 100; below 1 falls back to
            // 10.
            switch (level)
            {
                case 1:  return 10;
                case 2:  return 20;
                case 3:  return 20;
                case 4:  return 50;
                case 5:  return 100;
                default: return level < 1 ? 10 : 100;
            }
        }

        /// <summary>How whole the blocks stay at a level.</summary>
        public static int Grain(int level)
        {
            // Levels 1 to 3 use single units, 4 uses fives, 5 tens, and 6 up fives again.
            switch (level)
            {
                case 5:  return 10;
                case 4:  return 5;
                default: return level >= LevelCount ? 5 : 1;
            }
        }

        /// <summary>Seconds per row of fall &#8212; quicker at higher levels, scaled by the pace.</summary>
        public static double FallSeconds(int level, double pace)
        {
            // Each level takes 0.07 s off a 0.75 s start, down to 0.3, before the pace scales it:
            // level 6 at pace 1.4 gives 0.40 * 1.4 = 0.56 s.
            double seconds = 0.75 - 0.07 * (Math.Max(1, level) - 1);
            return Math.Max(0.3, seconds) * pace;
        }

        /// <summary>The row a block lands on in a column.</summary>
        public int Floor(int column)
        {
            // A pile of two in a six-row grid puts the landing row at 3; a full pile gives -1.
            return Rows - 1 - Piles[column].Count;
        }
        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
            ResetGame();
        }
        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 6, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 3, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // Only here does Pace go back to its start; between rounds it keeps what Record made
            // it.
            Pace = FirstPace;
            NewRound();
        }
        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Begin();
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

        /// <summary>Slide the falling block one column.</summary>
        public bool Move(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Falling || step == 0) return false;
            // Moving is set before the bounds check, so even a refused slide starts the fall from
            // Level 3.
            Moving = true;
            int next = Column + Math.Sign(step);
            // A column whose pile reaches above the block's row stops the slide, as do the edges.
            if (next < 0 || next >= Columns || Floor(next) < Row) return false;
            Column = next;
            return true;
        }

        /// <summary>Drop it straight down in its column.</summary>
        public bool Drop()
        {
            if (State != MiniGameState.Playing || Current != Step.Falling) return false;
            Moving = true;
            Row = Floor(Column);
            Land();
            return true;
        }

        /// <summary>Drop it into one column straight away &#8212; tapping a column is the same as
        /// moving to it and dropping, so the child can skip the steps in between.</summary>
        public bool DropOn(int column)
        {
            if (State != MiniGameState.Playing || Current != Step.Falling) return false;
            if (column < 0 || column >= Columns) return false;
            // A column piled higher than the block cannot be reached.
            if (Floor(column) < Row) return false;
            Column = column;
            return Drop();
        }

        /// <summary>Tap a column &#8212; move that far when there is room, drop when that is here.</summary>
        public bool TapOn(int column)
        {
            if (State != MiniGameState.Playing || Current != Step.Falling) return false;
            if (column < 0 || column >= Columns) return false;
            // Tapping the block's own column drops it; another column only moves it, with no drop.
            if (column == Column) return Drop();
            if (Floor(column) < Row) return false;
            Moving = true;
            Column = column;
            return true;
        }

        /// <summary>True from Level 3, where the block falls on its own once the child has moved it.</summary>
        public bool FallsAlone => _finder.Level >= 3;
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Falling:
                    // From Level 3 the block keeps falling on its own once the child has moved it.
                    if (Moving && FallsAlone)
                    {
                        _fall -= seconds;
                        // Each time the countdown runs out it is refilled from the current level
                        // and Pace, then the block goes down one row or lands if it is already on
                        // the floor.
                        if (_fall <= 0)
                        {
                            _fall = FallSeconds(_finder.Level, Pace);
                            if (Row >= Floor(Column)) Land();
                            else Row++;
                        }
                    }
                    if (Current != Step.Falling || TimeLimit <= 0.0) return;
                    TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                    // Running out of time counts as a wrong round, whatever pairs were made.
                    if (TimeLeft <= 0.0) Record(false);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0.0) return;
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        NewRound();
                        Begin();
                    }
                    break;
            }
        }
        public MiniGameScore GetScore()
        {
            int total = _finder.Step;
            // Share is right rounds over rounds played, 0 before any; -1 is passed in place of
            // LimitShare until one is played.
            double share = total == 0 ? 0.0 : (double)_finder.Correct / total;
            return new MiniGameScore(share, total - _finder.Correct, 0, 0, null,
                                     total > 0 ? _finder.LimitShare : -1.0);
        }

        /// <summary>The block bottoms out, touches, or merges.</summary>
        private void Land()
        {
            List<int> pile = Piles[Column];
            // Landing on an empty pile just starts it; only a block on a top counts as a pair or a
            // slip.
            if (pile.Count > 0)
            {
                LastBelow = pile[pile.Count - 1];
                LastFallen = Block;
                // With Total 20, a 12 landing on an 8 makes a pair and clears that 8.
                LastMade = LastBelow + Block == Total;
                if (LastMade)
                {
                    pile.RemoveAt(pile.Count - 1);
                    Made++;
                    if (Made >= Pairs)
                    {
                        Block = 0;
                        Record(true);
                        return;
                    }
                }
                else
                {
                    pile.Add(Block);
                    Slips++;
                    // Three mismatches, or a pile filling all six rows, end the round wrong.
                    if (Slips >= MostSlips || pile.Count >= Rows)
                    {
                        Block = 0;
                        Record(false);
                        return;
                    }
                }
            }
            else pile.Add(Block);
            NewBlock();
        }
        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            // Pace shrinks by 12% after a right round, no lower than 0.8, and grows by 20% after a
            // wrong one, up to 2.0: 1.4 becomes 1.232 or 1.68.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
        }

        /// <summary>Any whole block that fits &#8212; never the whole total.</summary>
        private int AnyBlock()
        {
            int grain = Grain(_finder.Level);
            // Values run from grain to Total - grain in steps of grain, so never 0 or Total: level
            // 4 gives 5, 10, up to 45.
            return grain * (1 + _random.Next(Total / grain - 1));
        }

        /// <summary>The part that finishes a column wins most turns.</summary>
        private void NewBlock()
        {
            // Holds, for each non-empty pile, the value that would pair with its top.
            var finishing = new List<int>();
            bool empty = false;
            foreach (List<int> pile in Piles)
            {
                if (pile.Count == 0) empty = true;
                else finishing.Add(Total - pile[pile.Count - 1]);
            }
            // With every pile non-empty a finishing value is always chosen; with an empty pile it
            // is chosen 7 times in 10 and a random block otherwise.
            Block = finishing.Count > 0 && (!empty || _random.Next(10) < 7)
                ? finishing[_random.Next(finishing.Count)] : AnyBlock();
            Row = 0;
            // If the current column has at most the top row free, the block moves to the column
            // with the fewest blocks, the leftmost on a tie.
            if (Floor(Column) < 1)
            {
                int free = 0;
                for (int column = 1; column < Columns; column++)
                    if (Piles[column].Count < Piles[free].Count) free = column;
                Column = free;
            }
            _fall = FallSeconds(_finder.Level, Pace);
        }
        private void NewRound()
        {
            Total = TotalOf(_finder.Level);
            foreach (List<int> pile in Piles)
            {
                pile.Clear();
                // Every column starts the round with one random block, so the first falling block
                // always has a top to pair with.
                pile.Add(AnyBlock());
            }
            Made = 0;
            Slips = 0;
            LastBelow = 0;
            LastFallen = 0;
            LastMade = false;
            // Moving back to false means the first block waits for the child before falling alone.
            Moving = false;
            Column = Columns / 2;
            NewBlock();
        }
        private void Begin()
        {
            Current = Step.Falling;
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
            /// <summary>A block is falling.</summary>
            Falling,
            /// <summary>Enough pairs were made.</summary>
            Right,
            /// <summary>Too many slips, a full pile, or the clock ran out.</summary>
            Wrong,
            Done
        }
    }
}
