using System;

namespace DralaRia.Progression.Pets
{
    /// <summary>
    /// The pet the player looks after and the tricks they have taught it.
    /// <para>
    /// Training builds to the next trick rather than counting attempts, so each new one
    /// takes longer than the last: one trick costs one lesson, the next two, then three.
    /// </para>
    /// </summary>
    public sealed class PetBook
    {
        public string Kind { get; private set; }

        public string Name { get; private set; }

        /// <summary>Lessons taught in all.</summary>
        public int Training { get; private set; }

        public bool HasPet => !string.IsNullOrEmpty(Kind);

        /// <summary>How many tricks there are to learn.</summary>
        public int TrickCount { get; set; } = int.MaxValue;

        /// <summary>How many tricks the pet knows now, never more than there are.</summary>
        public int TricksKnown => Math.Min(TrickCount, TricksAfter(Training));

        public event Action<int> Learned;

        public event Action Changed;

        /// <summary>Total lessons needed to know a number of tricks: one, then two, then three.</summary>
        public static int LessonsFor(int tricks)
        {
            // Triangular totals: 3 tricks need 1 + 2 + 3 = 6 lessons.
            return tricks > 0 ? tricks * (tricks + 1) / 2 : 0;
        }

        /// <summary>How many tricks a run of lessons amounts to.</summary>
        public static int TricksAfter(int lessons)
        {
            // Counts up one trick at a time; 10 lessons give 4 tricks.
            int tricks = 0;
            while (LessonsFor(tricks + 1) <= lessons) tricks++;
            return tricks;
        }

        public void Load(string kind, string name, int training)
        {
            // A pet missing either kind or name is dropped entirely, training included.
            Kind = string.IsNullOrEmpty(kind) || string.IsNullOrEmpty(name) ? null : kind;
            Name = Kind == null ? null : name;
            Training = Kind == null ? 0 : Math.Max(0, training);
        }

        public bool Adopt(string kind, string name)
        {
            if (HasPet || string.IsNullOrEmpty(kind) || string.IsNullOrEmpty(name)) return false;

            Kind = kind;
            Name = name;
            Training = 0;
            Changed?.Invoke();
            return true;
        }

        /// <summary>One lesson; returns the new trick number, or -1 if none was learned.</summary>
        public int Train()
        {
            if (!HasPet) return -1;

            // Captured before the lesson so a newly crossed threshold shows as a change. The value
            // returned is this count, so the first trick reports 0. Once TrickCount is reached, no
            // further trick is reported.
            int known = TricksKnown;
            Training++;
            Changed?.Invoke();

            if (TricksKnown == known) return -1;
            Learned?.Invoke(known);
            return known;
        }
    }
}
