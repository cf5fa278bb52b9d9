using System.Collections.Generic;

namespace DralaRia.Missions.Runtime
{
    /// <summary>Pure mutable state of one mission. Serializable by game services.</summary>
    public sealed class MissionState
    {
        public string MissionId { get; set; }
        public MissionStatus Status { get; set; }
        /// <summary>
        /// Keyed by objective id; a missing key means zero progress.
        /// </summary>
        public Dictionary<string, int> ObjectiveProgress { get; set; } = new Dictionary<string, int>();

        /// <summary>Objectives that need things carried from the scene the mission began in, each to a count already taken in.</summary>
        public Dictionary<string, int> StoredItems { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The seats following it.
        /// </summary>
        public List<int> Seats { get; set; } = new List<int>();
    }
}
