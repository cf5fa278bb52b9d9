using System.Collections.Generic;
using DralaRia.Learning.Profile;
using DralaRia.Missions.Runtime;

namespace DralaRia.Persistence.Model
{
    /// <summary>
    /// Everything one character's slot holds. A new one is a game not started yet: an identity
    /// and a progression with nothing in them, and no soul, wardrobe or learning profile.
    /// </summary>
    public sealed class SaveGame
    {
        public PlayerIdentity Identity { get; set; } = new PlayerIdentity();

        /// <summary>Null until the story writes one; an older save has none.</summary>
        public SoulSave Soul { get; set; }

        /// <summary>Null until the story writes one; an older save has none.</summary>
        public WardrobeSave Wardrobe { get; set; }

        public List<MissionState> Missions { get; set; } = new List<MissionState>();

        /// <summary>The first child's learning profile; null starts a fresh one.</summary>
        public LearnerProfile Learning { get; set; }

        /// <summary>The other seats' learning profiles, keyed by the seat in invariant text.</summary>
        public Dictionary<string, LearnerProfile> LearningBySeat { get; set; }

        public ProgressionSave Progression { get; set; } = new ProgressionSave();
    }

    /// <summary>Who the save belongs to.</summary>
    public sealed class PlayerIdentity
    {
        public string ProfileId { get; set; }

        /// <summary>The character's name, the one the others know it by.</summary>
        public string Nickname { get; set; }
    }

    /// <summary>The soul's answers: the real name, the gender ("man", "woman" or null) and how far the first meeting went.</summary>
    public sealed class SoulSave
    {
        public string RealName { get; set; }
        public string Gender { get; set; }
        public bool Descended { get; set; }
        public bool TutorialDone { get; set; }
        public bool Unnamed { get; set; }
    }

    /// <summary>What the character owns and wears, and the looks of each seat, keyed by seat.</summary>
    public sealed class WardrobeSave
    {
        public HashSet<string> Owned { get; set; }
        public Dictionary<string, Dictionary<string, string>> Worn { get; set; }
        public Dictionary<string, HashSet<string>> OwnedBySeat { get; set; }
        public Dictionary<string, Dictionary<string, string>> Looks { get; set; }
    }
}
