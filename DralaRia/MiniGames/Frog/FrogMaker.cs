using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Frog
{
    /// <summary>One round: the pad notes, the start pad, the target pad and the tries allowed.</summary>
    public sealed class FrogRound
    {
        public List<int> Notes = new List<int>();
        public int Start;
        public int Target;
        public int Tries;
    }

    /// <summary>
    /// Builds rounds of pads tuned to a major scale, with a target pad
    /// within reach of the start pad.
    /// </summary>
    public sealed class FrogMaker
    {
        // Per level: the pad count, the farthest hop and the tries allowed.
        static readonly int[] Scale = { 0, 2, 4, 5, 7, 9, 11, 12 };
        /// <summary>
        /// Pads never exceed the Scale table's eight entries, so every pad has a note.
        /// </summary>
        static readonly int[] Pads = { 5, 5, 6, 6, 7, 8, 8, 8 };
        static readonly int[] Reach = { 2, 3, 3, 4, 5, 6, 7, 7 };
        /// <summary>
        /// Tries allowed per level.
        /// </summary>
        static readonly int[] Hops = { 3, 2, 2, 2, 2, 2, 2, 1 };

        public int Levels { get { return Pads.Length; } }

        /// <summary>Makes a round for the given level.</summary>
        public FrogRound Make(int level, Random random)
        {
            // Levels outside 1..Levels are clamped; size is the zero-based table index.
            level = Math.Max(1, Math.Min(Levels, level));
            int size = level - 1;
            var round = new FrogRound { Tries = Hops[size] };
            // The lowest note varies by up to five above 57, and each pad adds the scale offset
            // for its position.
            int start = 57 + random.Next(6);
            for (int i = 0; i < Pads[size]; i++)
                round.Notes.Add(start + Scale[i]);

            round.Start = random.Next(Pads[size]);
            do
            {
                // A hop is 1 to Reach steps in either direction. Out-of-range targets are redrawn,
                // and a hop of 1 always fits one way, so a valid target exists. Target never
                // equals Start.
                int hop = 1 + random.Next(Reach[size]);
                round.Target = round.Start + (random.Next(2) == 0 ? hop : -hop);
            }
            while (round.Target < 0 || round.Target >= Pads[size]);
            return round;
        }
    }
}
