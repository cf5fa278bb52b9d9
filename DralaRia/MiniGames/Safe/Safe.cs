using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Safe
{
    /// <summary>
    /// A code of digits to remember and enter again; from a set level on it
    /// must be entered backwards.
    /// </summary>
    public sealed class SafeRound
    {
        public List<int> Digits = new List<int>();
        public bool Backwards;
        public double ShowSeconds;
        /// <summary>The digits in the order they must be entered.</summary>
        public List<int> Answer
        {
            get
            {
                var list = new List<int>(Digits);
                if (Backwards) list.Reverse();
                return list;
            }
        }
    }

    public sealed class SafeMaker
    {
        /// <summary>
        /// From level 8 on the code is entered backwards; Length restarts at 4 there so reversing
        /// starts with a short code again.
        /// </summary>
        public const int BackwardsFrom = 8;
        /// <summary>Length of the code at each level.</summary>
        private static readonly int[] Length = { 3, 4, 5, 6, 7, 8, 9, 4, 5, 6, 7, 8 };

        public int Levels => Length.Length;

        public SafeRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            // Display time drops 0.03 s per level from 1.1 s and stops at 0.75 s: level 12 gives
            // 1.1 - 0.33 = 0.77 s.
            var round = new SafeRound { Backwards = level >= BackwardsFrom, ShowSeconds = Math.Max(0.75, 1.1 - 0.03 * (level - 1)) };
            for (int i = 0; i < Length[level - 1]; i++)
            {
                int digit = random.Next(10);
                while (i > 0 && digit == round.Digits[i - 1]) digit = random.Next(10);
                round.Digits.Add(digit);
            }
            return round;
        }
    }
}
