using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Trios
{
    /// <summary>
    /// What a <see cref="TriosGame"/> needs from the thing it is drawn from: a set of families,
    /// each with a name and as many distinct things in it as the board asks for.
    /// </summary>
    public abstract class TriosMaker
    {
        /// <summary>The levels this maker supports. The game's limit search clamps itself to this,
        /// and the UI shows the level as a fraction of it.</summary>
        public abstract int Levels { get; }

        /// <summary>How many families a board of that level uses.</summary>
        public abstract int Families(int level);

        /// <summary>The family's name.</summary>
        public abstract string Name(int family);

        /// <summary>One thing drawn from a family, preferably not in <paramref name="onBoard"/>.</summary>
        public abstract string Thing(int family, Random random, ICollection<string> onBoard);
    }
}
