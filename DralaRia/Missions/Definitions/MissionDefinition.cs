using System.Collections.Generic;

namespace DralaRia.Missions.Definitions
{
    /// <summary>
    /// Sequential in the early game, optionally
    /// non-sequential later (list several and mark none sequential).
    /// No going back: a completed mission never becomes active again.
    /// </summary>
    public sealed class MissionDefinition
    {
        public string Id { get; set; }

        /// <summary>
        /// Localization key of what the mission is called, shown on
        /// the clipboard when it stands in the world.
        /// </summary>
        public string TitleKey { get; set; }
        /// <summary>
        /// True by default, so objectives are offered one at a time unless a mission turns this
        /// off.
        /// </summary>
        public bool Sequential { get; set; } = true;

        /// <summary>
        /// Which NPC asks for this mission. Walking up to them is how it starts.
        /// </summary>
        public string Giver { get; set; }
        /// <summary>
        /// Order matters: a sequential mission works through these from first to last.
        /// </summary>
        public List<ObjectiveDefinition> Objectives { get; set; } = new List<ObjectiveDefinition>();
        public string RewardId { get; set; }

        /// <summary>Missions that must be completed first.</summary>
        public List<string> After { get; set; } = new List<string>();

        /// <summary>What finishing the mission earns the player.</summary>
        public List<string> Unlocks { get; set; } = new List<string>();

        /// <summary>The prize ids this mission hands out, for the backpack.</summary>
        public List<string> RewardItems { get; set; } = new List<string>();

        /// <summary>What the player must already have won before the
        /// giver will hand this mission over: prize ids.</summary>
        public List<string> Needs { get; set; } = new List<string>();

        /// <summary>
        /// The prizes the mission hands out across its objectives, in
        /// the order they are won.
        /// </summary>
        public List<PrizeDefinition> Prizes { get; set; } =
            new List<PrizeDefinition>();

        /// <summary>
        /// What the giver asks for before handing the mission over. Evaluated
        /// by the game through <c>MissionTracker.RequirementCheck</c> — this
        /// package only carries the data.
        /// </summary>
        public ConditionDefinition Requires { get; set; }
    }
}
