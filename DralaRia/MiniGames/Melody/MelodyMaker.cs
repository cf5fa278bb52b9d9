using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Melody
{
    public sealed class MelodyRound
    {
        public List<int> Notes = new List<int>();

        // The directions a hop can take: 1 up, -1 down, 0 stay, 2 and -2 a leap.
        public int[]       Lanes = { 1, -1 };
        /// <summary>
        /// Only rises of at least Leap count as leaps. Hops from the lanes 2 or -2 move exactly Far
        /// places, so they always reach it.
        /// </summary>
        public int         Leap;                     // 0 for no leaps, else the smallest rise that counts as one

        // Which way a hop went: 0 stays, 1 or -1 a step, 2 or -2 a leap.
        public int Way(int hop)
        {
            // Notes are places on Scale, not MIDI numbers, so a rise is counted in scale places.
            var rise = Notes[hop + 1] - Notes[hop];
            if (rise == 0) return 0;
            if (Leap > 0 && Math.Abs(rise) >= Leap) return 2 * Math.Sign(rise);
            return Math.Sign(rise);
        }
    }

    public sealed class MelodyMaker
    {
        // The white keys from G3 to G5, as MIDI note numbers.
        public static readonly int[] Scale = { 55, 57, 59, 60, 62, 64, 65, 67, 69, 71, 72, 74, 76, 77, 79 };
        // How many hops a level's melody has.
        static readonly int[] Hops = { 3, 3, 4, 4, 4, 5, 5, 6 };
        // The smallest and biggest step a level takes, in places on the scale.
        static readonly int[] Smallest = { 3, 1, 2, 1, 1, 1, 1, 1 };
        static readonly int[] Biggest = { 4, 2, 3, 2, 1, 1, 1, 1 };
        // The size of a leap, where a level has them.
        static readonly int[] Far = { 0, 0, 0, 0, 4, 4, 2, 2 };
        public int Levels => Hops.Length;

        public MelodyRound Make(int level, System.Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int i = level - 1;

            var round = new MelodyRound
            {
                Leap = Far[i],
                // Leaps where the level has them, a stay from level 3, else up and down.
                Lanes = Far[i] > 0 ? new[] { 2, 1, 0, -1, -2 } : level >= 3 ? new[] { 1, 0, -1 } : new[] { 1, -1 }
            };
            // The first note is place 5 to 9 on the 15-key scale, away from both ends.
            int note = 5 + random.Next(5);
            round.Notes.Add(note);
            int last = int.MinValue;
            int guard = 0;
            // A melody of n hops has n + 1 notes.
            while (round.Notes.Count <= Hops[i])
            {
                int hop = round.Lanes[random.Next(round.Lanes.Length)];
                // No two stays or two leaps running, while the guard allows.
                if (hop == last && (hop == 0 || Math.Abs(hop) == 2) && guard++ < 50) continue;
                int amplitude = hop == 0 ? 0
                    : Math.Abs(hop) == 2 ? Far[i]
                    : Smallest[i] + random.Next(Biggest[i] - Smallest[i] + 1);
                int next = note + Math.Sign(hop) * amplitude;
                // Off the keyboard: ask for another hop, and once the guard runs out
                // go the other way instead.
                if ((next < 0 || next >= Scale.Length) && guard++ < 200) continue;
                // Turning the hop around keeps the note on the scale, since the amplitude is at
                // most 4 and the note is a place on the scale.
                if (next < 0 || next >= Scale.Length) next = note - Math.Sign(hop) * amplitude;
                round.Notes.Add(next);
                note = next;
                last = hop;
            }
            return round;
        }
    }
}
