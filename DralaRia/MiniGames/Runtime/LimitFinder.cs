using System;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Finds a game's personal limit inside one run, and holds it there.
    /// </summary>
    /// <remarks>
    /// An upward search climbs while answers are right. Once a level has failed, the level holds:
    /// a miss steps down by one, and a run of right answers tries one level higher. At the top
    /// level, such a run adds practice pressure instead.
    /// </remarks>
    public sealed class LimitFinder
    {
        private readonly int _min;
        private readonly int _max;
        private readonly int _searchSteps;
        private readonly int _pushEvery;
        private readonly int _searchStep;
        private int _rightInARow;

        /// <summary>Steps played in waves before a lighter one is given.</summary>
        public const int HardBeforeBreather = 3;
        private int _hardInARow;
        private int _restLevel;
        private int _restPressure;

        /// <summary>The most practice pressure counted at the top level.</summary>
        public const int MaxPressure = 30;

        /// <summary>
        /// Builds the finder for a game, resuming at a stored level when the setup holds one, and
        /// playing in waves when the setup asks for it.
        /// </summary>
        public static LimitFinder FromSetup(
            MiniGameSetup setup, int min, int max, int start, int totalSteps, int searchSteps,
            int pushEvery, int searchStep = 2)
        {
            int resume = setup != null ? setup.GetInt("resumeLevel", 0, 0, 100_000) : 0;
            bool waves = setup != null && setup.GetInt("waves", 0, 0, 1) == 1;
            // A stored level below the minimum, including the 0 default, means a fresh run with
            // the normal search.
            if (resume < min) return new LimitFinder(min, max, start, totalSteps, searchSteps, pushEvery, searchStep) { Waves = waves };
            // A resumed run skips the search: the level below the stored one counts as passed, and
            // the stored pressure is kept when the level is the top one.
            var f = new LimitFinder(min, max, resume, totalSteps, 0, pushEvery, searchStep) { Waves = waves };
            // Treating the level below as passed lets a miss after resuming drop by just one
            // level.
            f.HighestPassed = f.Level - 1;
            f._lastPassed = f.HighestPassed;
            // Pressure only means something at the top level, so a resume elsewhere starts with
            // none.
            f.Pressure = f.Level == max ? setup.GetInt("resumePressure", 0, 0, MaxPressure) : 0;
            return f;
        }

        /// <summary>Level most recently passed.</summary>
        private int _lastPassed = int.MinValue;

        /// <summary>
        /// Creates the finder.
        /// </summary>
        /// <param name="min">Easiest level.</param>
        /// <param name="max">Hardest level.</param>
        /// <param name="start">Level the run starts at - the child's own level, when they have played before.</param>
        /// <param name="totalSteps">Length of one run.</param>
        /// <param name="searchSteps">Steps of upward search at the start.</param>
        /// <param name="pushEvery">After the limit is known, try one level above every this many right answers.</param>
        /// <param name="searchStep">Smallest jump the upward search takes, so a high limit is not crawled one level at a time.</param>
        public LimitFinder(int min, int max, int start, int totalSteps, int searchSteps, int pushEvery, int searchStep = 2)
        {
            _searchStep = Math.Max(1, searchStep);
            if (max < min) throw new ArgumentException("max must not be below min.");
            _min = min;
            _max = max;
            TotalSteps = Math.Max(1, totalSteps);
            _searchSteps = Math.Max(0, searchSteps);
            // Push spacing is at least two, so a single right answer never raises the level.
            _pushEvery = Math.Max(2, pushEvery);
            Level = Clamp(start);
            HighestPassed = _min - 1;
            LowestFailed = _max + 1;
        }

        /// <summary>Length of one run.</summary>
        public int TotalSteps { get; }
        /// <summary>Whether the game counts waves: play at the limit, then a lighter round to catch breath, then back.</summary>
        public bool Waves { get; set; }

        /// <summary>True for the lighter round between two waves.</summary>
        public bool IsBreather { get; private set; }

        /// <summary>Level that was set before the breather, played when it ends.</summary>
        public int WorkLevel => IsBreather ? _restLevel : Level;
        /// <summary>Steps recorded so far.</summary>
        public int Step { get; private set; }
        /// <summary>Right answers recorded so far.</summary>
        public int Correct { get; private set; }
        /// <summary>Level the next step is asked at.</summary>
        public int Level { get; private set; }
        /// <summary>True once the run is over.</summary>
        public bool IsDone => Step >= TotalSteps;
        /// <summary>Highest level seen right.</summary>
        public int HighestPassed { get; private set; }
        /// <summary>Lowest level seen wrong.</summary>
        public int LowestFailed { get; private set; }
        /// <summary>True when the next level was raised after a run of right answers.</summary>
        public bool IsPush { get; private set; }
        /// <summary>
        /// Practice counted at the top level, where there is no level above to try.
        /// </summary>
        public int Pressure { get; private set; }

        /// <summary>
        /// How far inside the level range the highest passed level lies, 0 at the easiest and 1 at
        /// the hardest.
        /// </summary>
        public double LimitShare => _max == _min
            ? 1 : Math.Max(0, Math.Min(1, (Math.Max(HighestPassed, _min) - _min) / (double)(_max - _min)));

        /// <summary>
        /// Records the answer to the level that was just asked.
        /// </summary>
        public void Record(bool success)
        {
            if (IsDone) return;
            ++Step;
            if (success) ++Correct;
            // A breather step counts toward the score but changes neither the bracket nor the
            // level found.
            if (IsBreather)
            {
                // Back to the level and pressure kept through the lighter round.
                IsBreather = false;
                IsPush = false;
                Level = _restLevel;
                Pressure = _restPressure;
                return;
            }
            int asked = Level;
            if (success)
            {
                if (asked > HighestPassed) HighestPassed = asked;
                // A pass at or above the lowest failure moves that failure up, so HighestPassed
                // stays below LowestFailed.
                if (LowestFailed <= HighestPassed) LowestFailed = HighestPassed + 1;
            }
            else if (asked > HighestPassed && asked < LowestFailed)
                LowestFailed = asked;
            Level = Clamp(Next(success));
            // In waves, once the search is over, a lighter round comes every few steps.
            if (Waves && Step >= _searchSteps && !IsDone) Breathe();
        }

        /// <summary>
        /// Gives the player a lighter round after every few steps played at the working level.
        /// </summary>
        private void Breathe()
        {
            if (++_hardInARow < HardBeforeBreather) return;
            _hardInARow = 0;
            // The lighter level drops by a third of the span above the minimum, at least two; at
            // level 10 with minimum 1 it is 10 - 3 = 7.
            int lighter = Clamp(Level - Math.Max(2, (Level - _min + 1) / 3));
            // Only when there is a lighter level to go to.
            if (lighter < Level)
            {
                _restLevel = Level;
                _restPressure = Pressure;
                Level = lighter;
                Pressure = 0;
                IsPush = false;
                IsBreather = true;
            }
        }

        private int Next(bool success)
        {
            IsPush = false;
            int level = Level;
            if (success) _lastPassed = level;
            // While nothing has failed, the search goes on past its planned steps, as long as
            // searchSteps is above zero.
            if (Step < _searchSteps || (_searchSteps > 0 && LowestFailed > _max))
            {
                // Search up: jump while nothing has failed, one level at a time once a level has.
                // A miss spends pressure first, then falls back to the last level passed below it.
                if (level < _max || !success)
                {
                    _rightInARow = 0;
                    // Climb jumps only until the first failure; after that the search rises one
                    // level at a time.
                    if (success) return level + (LowestFailed > _max ? Climb : 1);
                    if (Pressure > 0) { --Pressure; return level; }
                    // A miss falls back to the last level passed, when it lies below; otherwise it
                    // drops by one.
                    return _lastPassed >= _min && _lastPassed < level ? _lastPassed : level - 1;
                }
            }
            if (!success)
            {
                _rightInARow = 0;
                // A miss spends practice pressure before it lowers the level.
                if (Pressure > 0) { --Pressure; return level; }
                return level - 1;
            }
            // At the top, one right answer fewer adds pressure, but never fewer than two.
            int hold = level >= _max ? Math.Max(2, _pushEvery - 1) : _pushEvery;
            if (++_rightInARow < hold) return level;
            _rightInARow = 0;
            IsPush = true;
            if (level < _max) return level + 1;
            // At the very top there is nothing higher to try, so practice pressure rises instead,
            // up to its maximum.
            if (Pressure < MaxPressure) ++Pressure;
            else IsPush = false;
            return level;
        }

        /// <summary>Jump of the upward search: a tenth of the range, never less than the search step.</summary>
        private int Climb => Math.Max(_searchStep, (int)Math.Ceiling((_max - _min) / 10.0));

        private int Clamp(int level)
        {
            // Every level handed out stays in min to max, whatever Next or Breathe computed.
            return Math.Max(_min, Math.Min(_max, level));
        }
    }
}
