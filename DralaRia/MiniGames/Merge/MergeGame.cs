using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Merge
{
    // Raindrops that slide together.
    //
    // SLIDING, not dragging. Tap a direction and every drop moves that way until
    // it hits the wall or another drop. Two drops that land touching and SUM to
    // the target merge and leave the board. Make enough pairs before the slides
    // run out.
    public sealed class MergeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind = "merge.bonds";
        public const int Size = 4;
        public const int Levels = 8;
        public const double RightPause = 1.0;
        public const double WrongPause = 2.8;
        const double TopClock = 90;
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        public enum Step { Waiting, Sliding, Right, Wrong, Done }
        public Step Current { get; private set; }
        public int Target { get; private set; }
        public int[] Board { get; } = new int[Size * Size];
        public int Pairs { get; private set; }
        public int PairsNeeded { get; private set; }
        public int SlidesLeft { get; private set; }
        public int Newest { get; private set; } = -1;
        public int LastA { get; private set; }
        public int LastB { get; private set; }
        public bool TimedOut { get; private set; }

        // A wrong answer is a board that ran out of slides or out of time
        // with pairs still to make.
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
        /// <summary>
        /// Zeroing the pause timer makes the next Tick leave the wrong-answer screen at once;
        /// outside the answer pause it does nothing.
        /// </summary>
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }
        /// <summary>
        /// The reason text needs both drops and the target, so a loss with no summing pair still on
        /// the board gets no key.
        /// </summary>
        public string WhyKey => Current == Step.Wrong && WhyArgs.Length == 3 ? "q.why.merge" : null;

        /// <summary>
        /// The level tables run in parallel, one column per level from 1 to 8, and are read only
        /// through the clamped accessors below.
        /// </summary>
        static readonly int[] Targets      = { 10, 10, 20, 20, 50, 100, 100, 100 };
        /// <summary>
        /// Every fresh drop is a multiple of the grain, so at level 5 the drops are 5, 10 ... 45
        /// against a target of 50.
        /// </summary>
        static readonly int[] Grain        = {  1,  1,  1,  1,  5,  10,   5,   1 };
        static readonly int[] PairsToMake  = {  3,  4,  3,  4,  4,   4,   5,   5 };
        static readonly int[] MostTiles    = {  6,  6,  6,  8,  8,   8,   8,   8 };
        // Slides allowed for each pair to make.
        static readonly int[] SlidesPerPair = { 12,11,11,10,10,9,9,8 };

        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public static int TargetOf(int level) => Targets[Clamp(level) - 1];
        public static int GrainOf(int level) => Grain[Clamp(level) - 1];
        public static int PairsOf(int level) => PairsToMake[Clamp(level) - 1];
        public static int MostTilesOf(int level) => MostTiles[Clamp(level) - 1];
        /// <summary>
        /// Slides scale with the pairs to make: level 1 gives 3 * 12 = 36 slides, level 8 gives 5 *
        /// 8 = 40.
        /// </summary>
        public static int SlidesOf(int level) => PairsToMake[Clamp(level) - 1] * SlidesPerPair[Clamp(level) - 1];
        /// <summary>
        /// Any level outside 1..Levels is pulled to the nearest end, so the table lookups never go
        /// out of range.
        /// </summary>
        static int Clamp(int level) => Math.Max(1, Math.Min(Levels, level));

        // One slide. dx/dy is where the drops go - one of them is zero. Within a
        // lane the drops stack up against the wall or each other, and a drop that
        // lands against one it sums to the target with merges with it.
        // Returns the pairs made, or -1 when nothing moved.
        public int Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Sliding) return -1;
            // A diagonal input keeps only its horizontal part, so every slide runs along one axis.
            if (dx != 0) dy = 0;
            if (dx == 0 && dy == 0) return -1;
            var made = new List<int>();
            // A slide that moves nothing costs no slide and adds no drop, so tapping against a
            // wall is free.
            if (!Slide(Board, Target, Math.Sign(dx), Math.Sign(dy), made)) return -1;
            SlidesLeft--;
            Newest = -1;
            // Pairs arrive two values at a time; only the last pair made is kept for display.
            if (made.Count > 0) { Pairs += made.Count / 2; LastA = made[made.Count - 2]; LastB = made[made.Count - 1]; }

            // The win is checked before the slide count, so a pair made on the final slide still
            // counts as a win.
            if (Pairs >= PairsNeeded) { Record(true); return made.Count / 2; }
            if (SlidesLeft <= 0) { Lose(false); return made.Count / 2; }
            // Refilling only happens while the round goes on, so a finished board stays exactly as
            // it ended.
            Fill();
            return made.Count / 2;
        }

        /// <summary>
        /// Public and static so a board can be slid without a game, and pairs may be null when the
        /// merged values are not needed.
        /// </summary>
        public static bool Slide(int[] board, int target, int dx, int dy, List<int> pairs)
        {
            bool moved = false;
            var sq = new int[Size];
            for (int lane = 0; lane < Size; lane++)
            {
                for (int i = 0; i < Size; i++)
                    sq[i] = dx != 0 ? lane * Size + (dx > 0 ? Size - 1 - i : i)
                                    : (dy > 0 ? Size - 1 - i : i) * Size + lane;
                // wall counts the cells already packed against the wall; the next drop lands at
                // sq[wall].
                int wall = 0;
                for (int idx = 0; idx < Size; idx++)
                {
                    int v = board[sq[idx]];
                    if (v == 0) continue;
                    board[sq[idx]] = 0;
                    // Only the drop it lands against is checked, and a merged cell is cleared, so
                    // one drop merges at most once per slide and a chain never forms.
                    if (wall > 0 && board[sq[wall - 1]] + v == target)
                    {
                        pairs?.Add(board[sq[wall - 1]]); pairs?.Add(v);
                        // Freeing the cell lets a later drop in the same lane slide into it or
                        // merge against what is now in front.
                        board[sq[wall - 1]] = 0; wall--; moved = true;
                    }
                    else { board[sq[wall]] = v; if (wall != idx) moved = true; wall++; }
                }
            }
            return moved;
        }

        System.Random _random;
        LimitFinder _finder;
        int _passCorrect, _maxLevel;
        double _timer;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new System.Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
            ResetGame();
        }

        MiniGameSetup _setup;

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            var steps = _setup.GetInt("steps", 5, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 2, 0, 100), _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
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

        // The clock belongs to the round, so it stops with the
        // run. Leaving it ticking is how something times out
        // behind a pause screen.
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        void Lose(bool timedOut)
        {
            TimedOut = timedOut;
            // The reason is cleared first so a loss with no summing pair left never shows a stale
            // one.
            WhyArgs = Array.Empty<string>();
            // Name a pair still on the board that makes the target.
            for (int a = 0; a < Board.Length && WhyArgs.Length == 0; a++)
                for (int b = a + 1; b < Board.Length; b++)
                    if (Board[a] > 0 && Board[b] > 0 && Board[a] + Board[b] == Target)
                    { WhyArgs = new[] { Board[a].ToString(), Board[b].ToString(), Target.ToString() }; break; }
            Record(false);
        }

        // The two drops left on the board that make the target, and the target.
        public string[] WhyArgs { get; private set; } = Array.Empty<string>();

        void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // Record sets the pause the next Tick counts down before the next round or the end.
            _timer = right ? RightPause : WrongPause;
        }

        void NewRound()
        {
            var lvl = _finder.Level;
            Target = TargetOf(lvl);
            PairsNeeded = PairsOf(lvl);
            SlidesLeft = SlidesOf(lvl);
            Pairs = 0; LastA = LastB = 0;
            TimedOut = false;
            WhyArgs = Array.Empty<string>();
            // Every cell is cleared, so nothing carries over from the last round.
            for (int i = 0; i < Board.Length; i++) Board[i] = 0;

            // Start with a COUPLE of pairs already in play, so
            // the level opens on work instead of on waiting.
            for (int k = 0; k < 2; k++)
            {
                var a = Fresh();
                Put(a);
                // Each opening drop is placed with its partner, so the board opens with two pairs
                // that can be made.
                Put(Target - a);
            }
            // Newest marks a drop added after a slide; the opening drops are not marked.
            Newest = -1;
        }

        // Tops the board back up after a slide.
        void Fill()
        {
            int have = 0;
            foreach (var v in Board) if (v > 0) have++;
            // Refilling stops at the level's tile limit, so the board never fills past 6 or 8
            // drops.
            int want = MostTilesOf(_finder.Level);
            // One at a time, and two only when the
            // board is nearly empty - so it fills you back up
            // rather than burying you.
            int add = have <= 2 ? 2 : 1;
            for (int i = 0; i < add && have < want; i++, have++) Put(Wanted());
        }

        // What will complete a PAIR already showing, if there
        // is one - because nothing teaches "these two go
        // together" better than seeing two that do.
        int Wanted()
        {
            var alive = new List<int>();
            foreach (var v in Board)
            {
                if (v == 0) continue;
                // Drops that already pair up with each other cancel out; only those still lacking
                // a partner stay alive.
                int asked = alive.IndexOf(Target - v);
                if (asked >= 0) alive.RemoveAt(asked); else alive.Add(v);
            }
            // With every drop already paired, or an empty board, a fresh random drop is added
            // instead.
            return alive.Count > 0 ? Target - alive[_random.Next(alive.Count)] : Fresh();
        }

        // A fresh drop, a multiple of the level's grain.
        int Fresh()
        {
            var g = GrainOf(_finder.Level);
            // Random.Next excludes its upper bound, so a drop is at least one grain and below the
            // target. With target 10 and grain 1 the drops run from 1 to 9.
            return g * _random.Next(1, Target / g);
        }

        void Put(int value)
        {
            var empty = new List<int>();
            for (int i = 0; i < Board.Length; i++) if (Board[i] == 0) empty.Add(i);
            // A full board takes nothing, so a wanted partner can be lost when no cell is free.
            if (empty.Count == 0) return;
            Newest = empty[_random.Next(empty.Count)];
            Board[Newest] = value;
        }

        void Begin()
        {
            Current = Step.Sliding;
            // Only levels that Squeeze marks as clocked get a limit; a limit of 0 means the round
            // has no clock.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Sliding:
                    // Without a clock a round ends only by pairs or by running out of slides.
                    if (TimeLimit <= 0) return;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0) Lose(true);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) return;
                    // The finder decides when the run is over, and it passes only with at least
                    // passCorrect right steps.
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Begin(); }
                    break;
            }
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public MiniGameScore GetScore()
        {
            var asked = _finder.Step;
            // The limit share is -1 until a step has been answered.
            return new MiniGameScore(asked == 0 ? 0 : (double)_finder.Correct / asked, asked - _finder.Correct, 0, 0, null, asked > 0 ? _finder.LimitShare : -1);
        }
    }
}
