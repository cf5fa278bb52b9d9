using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>Every Activity, by id, checked as it is added &#8212; an id twice, an invalid
    /// skill, a difficulty outside 0..100 or a Spot taken twice are all refused.</summary>
    public sealed class ActivityCatalog
    {
        /// <summary>
        /// Ids and Spots match case-sensitively.
        /// </summary>
        private readonly Dictionary<string, ActivityDefinition> _byId =
            new Dictionary<string, ActivityDefinition>(StringComparer.Ordinal);
        private readonly Dictionary<string, ActivityDefinition> _bySpot =
            new Dictionary<string, ActivityDefinition>(StringComparer.Ordinal);
        private readonly List<ActivityDefinition> _ordered = new List<ActivityDefinition>();
        public IReadOnlyList<ActivityDefinition> All => _ordered;
        public void Add(ActivityDefinition activity)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            // FormatException throughout, since the entries are read as data.
            if (string.IsNullOrEmpty(activity.Id)) throw new FormatException("An activity has no id.");
            if (_byId.ContainsKey(activity.Id))
                throw new FormatException("Duplicate activity id '" + activity.Id + "'.");
            if (string.IsNullOrEmpty(activity.Game))
                throw new FormatException("Activity '" + activity.Id + "' names no game.");
            if (activity.Skills == null || activity.Skills.Count == 0)
                throw new FormatException("Activity '" + activity.Id + "' exercises no skill.");
            foreach (ActivitySkill skill in activity.Skills)
                if (skill == null || !DralaRia.Learning.Skills.SkillId.IsValid(skill.Id))
                    throw new FormatException("Activity '" + activity.Id + "' has an invalid skill id '" +
                        skill?.Id + "'.");
            // A missing range counts as the full 0..100.
            DifficultyRange range = activity.Difficulty ?? new DifficultyRange();
            if (range.Min < 0 || range.Max > 100 || range.Min > range.Max)
                throw new FormatException("Activity '" + activity.Id + "' has a difficulty range outside 0..100.");
            if (activity.Tuning != null)
                foreach (KeyValuePair<string, double[]> pair in activity.Tuning)
                    if (pair.Value == null || pair.Value.Length != 2)
                        throw new FormatException("Activity '" + activity.Id + "': tuning '" + pair.Key +
                            "' needs [easiest, hardest].");
            // Every check runs before anything is stored, so a refused activity leaves all three
            // collections untouched.
            if (!string.IsNullOrEmpty(activity.Spot) && _bySpot.ContainsKey(activity.Spot))
                throw new FormatException("Spot '" + activity.Spot + "' already starts activity '" +
                    _bySpot[activity.Spot].Id + "'.");
            _byId.Add(activity.Id, activity);
            // Empty or null Spots are not indexed, so any number of activities may have none.
            if (!string.IsNullOrEmpty(activity.Spot)) _bySpot.Add(activity.Spot, activity);
            // All keeps the order activities were added in.
            _ordered.Add(activity);
        }
        public bool Contains(string id) => id != null && _byId.ContainsKey(id);
        public bool TryGet(string id, out ActivityDefinition activity)
        {
            activity = null;
            return id != null && _byId.TryGetValue(id, out activity);
        }

        /// <summary>The Activity a Place's Spot starts.</summary>
        public bool TryGetForSpot(string spotId, out ActivityDefinition activity)
        {
            activity = null;
            // A null id finds nothing rather than throwing, as in TryGet.
            return spotId != null && _bySpot.TryGetValue(spotId, out activity);
        }
    }

    /// <summary>What an Activity is made of &#8212; its game, where it is played, the skills it
    /// exercises, the difficulty range it may be played at, and its tuning.</summary>
    public sealed class ActivityDefinition
    {
        public string Id { get; set; }

        /// <summary>The Place's Spot that starts it &#8212; empty for one that no Spot starts.</summary>
        public string Spot { get; set; }
        public string Game { get; set; }
        public string Place { get; set; }
        public string TitleKey { get; set; }
        public string HowToKey { get; set; }
        public List<ActivitySkill> Skills { get; set; } = new List<ActivitySkill>();
        public string MissionSignal { get; set; }

        /// <summary>The Spot that must be done before this one opens &#8212; empty for one
        /// that is open from the start.</summary>
        public string UnlockAfter { get; set; }

        /// <summary>The difficulty range it may be played at, within 0..100.</summary>
        public DifficultyRange Difficulty { get; set; } = new DifficultyRange();

        /// <summary>What the Parent's Options move, by the Game's own names, each as
        /// [easiest, hardest].</summary>
        public Dictionary<string, double[]> Tuning { get; set; } = new Dictionary<string, double[]>(StringComparer.Ordinal);
    }
    public sealed class ActivitySkill
    {
        public string Id { get; set; }

        /// <summary>How much of the Activity's time this skill takes up.</summary>
        public double Weight { get; set; } = 1.0;
    }
    public sealed class DifficultyRange
    {
        public double Min { get; set; }
        /// <summary>
        /// The default range is the full 0..100.
        /// </summary>
        public double Max { get; set; } = 100.0;
    }

    /// <summary>A digit and the letters that go with it.</summary>
    public sealed class CodeDigit
    {
        public int Digit { get; set; }
        public string Letters { get; set; }
    }

    /// <summary>A number to say, the word it says, and the picture of it.</summary>
    public sealed class NumberWord
    {
        public int Number { get; set; }
        public string Word { get; set; }
        public string Picture { get; set; }
    }

    /// <summary>A pair of numbers and what to say for them.</summary>
    public sealed class PairWord
    {
        public string Pair { get; set; }
        public string Word { get; set; }
    }
}
