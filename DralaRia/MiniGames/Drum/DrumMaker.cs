/*
 * Builds a DrumRound for a level from three eight-entry tables indexed by level - 1: the fewest
 * and most beats and the gap between beats; levels from BellFrom on use two pads, each beat picked
 * at random between them.
 */
using System;

namespace DralaRia.MiniGames.Drum
{
    /// <summary>Writes a round for a level: how many beats, how fast, and on how many pads.</summary>
    public sealed class DrumMaker
    {
        /// <summary>The level from which rounds use two pads.</summary>
        public const int BellFrom = 5;
        private static readonly int[] Fewest = { 2, 3, 4, 5, 4, 5, 6, 7 };
        private static readonly int[] Most   = { 4, 5, 7, 8, 6, 8, 9, 10 };
        private static readonly double[] Gap = { 0.60, 0.55, 0.45, 0.38, 0.55, 0.50, 0.42, 0.36 };
        public int Levels => Fewest.Length;
        public DrumRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int index = level - 1;
            var round = new DrumRound
            {
                Pads = level >= BellFrom ? 2 : 1,
                BeatSeconds = Gap[index]
            };
            // Next is exclusive at the top, so the count covers both ends: level 1 gives 2 to 4
            // beats.
            int count = Fewest[index] + random.Next(Most[index] - Fewest[index] + 1);
            for (int beat = 0; beat < count; beat++) round.Beats.Add(round.Pads == 2 ? random.Next(2) : 0);
            if (round.Pads == 2)
            {
                // Two-pad rounds are made to use both pads, each fix overwriting one random beat.
                if (round.Count(0) == 0) round.Beats[random.Next(count)] = 0;
                if (round.Count(1) == 0)
                {
                    int at = random.Next(count);
                    if (round.Count(0) == 1 && round.Beats[at] == 0) at = (at + 1) % count;
                    round.Beats[at] = 1;
                }
            }
            return round;
        }
    }
}
