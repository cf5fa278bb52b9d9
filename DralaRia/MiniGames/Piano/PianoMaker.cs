using System;

namespace DralaRia.MiniGames.Piano
{
    /// <summary>Writes a round for a level: how many keys, how long a tune, how fast, and whether it is shown.</summary>
    public sealed class PianoMaker
    {
        /// <summary>The level from which the black keys are on the keyboard.</summary>
        public const int BlackFrom = 6;

        /// <summary>The level from which the tune is only heard.</summary>
        public const int HeardFrom = 4;

        /// <summary>Middle C, the lowest key.</summary>
        public const int Lowest = 60;

        /// <summary>Indexed by level - 1: five white keys, then the octave to high C.</summary>
        private static readonly int[] Highest = { 67, 67, 72, 72, 72, 72, 72, 72, 72, 72 };
        private static readonly int[] Length = { 3, 3, 4, 3, 4, 4, 5, 6, 7, 8 };
        private static readonly double[] Gap = { 0.6, 0.6, 0.55, 0.6, 0.55, 0.55, 0.5, 0.5, 0.45, 0.42 };

        /// <summary>The widest leap between two notes of a tune, in keys.</summary>
        private const int Leap = 3;

        public int Levels => Length.Length;

        /// <summary>True for the sharps and flats.</summary>
        public static bool IsBlack(int midi)
        {
            int pitch = ((midi % 12) + 12) % 12;
            return pitch == 1 || pitch == 3 || pitch == 6 || pitch == 8 || pitch == 10;
        }

        public PianoRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            int index = level - 1;
            var round = new PianoRound { Lit = level < HeardFrom, NoteSeconds = Gap[index] };
            for (int midi = Lowest; midi <= Highest[index]; midi++)
                if (level >= BlackFrom || !IsBlack(midi)) round.Keys.Add(midi);
            // A tune moves by small steps, and never sounds the same key three times running.
            int key = random.Next(round.Keys.Count);
            round.Tune.Add(key);
            while (round.Tune.Count < Length[index])
            {
                int next = Math.Max(0, Math.Min(round.Keys.Count - 1, key + random.Next(-Leap, Leap + 1)));
                int count = round.Tune.Count;
                if (count >= 2 && round.Tune[count - 1] == next && round.Tune[count - 2] == next) continue;
                round.Tune.Add(next);
                key = next;
            }
            return round;
        }
    }
}
