using System.Collections.Generic;

namespace DralaRia.MiniGames.Piano
{
    /// <summary>One round: the keys on offer, as MIDI notes low to high, and the tune to play on them.</summary>
    public sealed class PianoRound
    {
        public List<int> Keys = new List<int>();

        /// <summary>The tune, as indices into Keys.</summary>
        public List<int> Tune = new List<int>();

        /// <summary>Whether the keys light up as the tune is played; an unlit tune is only heard.</summary>
        public bool Lit;
        public double NoteSeconds;
    }
}
