using System;
using System.Collections.Generic;

namespace DralaRia.Persistence.Model
{
    /// <summary>The characters made on this device, each with its own slot, and the one played last.</summary>
    public sealed class ProfileRoster
    {
        public List<RosterEntry> Characters { get; set; } = new List<RosterEntry>();

        /// <summary>Null until a character has come down into the city.</summary>
        public string LastSlot { get; set; }

        /// <summary>
        /// A slot no character has: a new profile id in it, dashes left out, so a new character's
        /// save never lands on an existing one - even one whose roster entry was lost.
        /// </summary>
        public string NewSlot() => "profile_" + Guid.NewGuid().ToString("N");

        /// <summary>Names the character in the slot, adding the slot when it is not listed yet.</summary>
        public void Put(string slot, string name)
        {
            var entry = Characters.Find(c => c.Slot == slot);
            if (entry == null) Characters.Add(new RosterEntry { Slot = slot, Name = name });
            else entry.Name = name;
        }
    }

    public sealed class RosterEntry
    {
        public string Slot { get; set; }
        public string Name { get; set; }
    }
}
