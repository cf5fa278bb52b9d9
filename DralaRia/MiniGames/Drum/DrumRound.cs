using System.Collections.Generic;

namespace DralaRia.MiniGames.Drum
{
    /// <summary>One round: a few beats, each on one of the pads, a fixed gap apart.</summary>
    public sealed class DrumRound
    {
        public List<int> Beats = new List<int>();
        public int Pads = 1;
        public double BeatSeconds;
        /// <summary>
        /// Beats holds pad numbers; a pad never used counts 0.
        /// </summary>
        public int Count(int pad)
        {
            int count = 0;
            foreach (int beat in Beats) if (beat == pad) count++;
            return count;
        }
    }
}
