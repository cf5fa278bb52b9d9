using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Stats
{
    /// <summary>
    /// One adult-screen view at a moment in time. Systems own their own aggregation; this
    /// record only carries it.
    /// </summary>
    public sealed class MinigameStatsSnapshot
    {
        /// <summary>
        /// Written into each snapshot so a reader can tell which layout it holds.
        /// </summary>
        public const int CurrentSchemaVersion = 1;

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            // Old and future payloads should not become exceptions in an adult dashboard.
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        [JsonProperty("schemaVersion")] public int SchemaVersion { get; set; } = CurrentSchemaVersion;
        [JsonProperty("gameVersion")] public string GameVersion { get; set; } = "";
        [JsonProperty("activities")] public List<MinigameActivityStats> Activities { get; set; }
            = new List<MinigameActivityStats>();

        public string ToJson(bool indented = false)
        {
            return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None, Json);
        }

        public static MinigameStatsSnapshot FromJson(string json)
        {
            // The result may be null when the JSON text is the literal null; malformed JSON still
            // throws.
            return JsonConvert.DeserializeObject<MinigameStatsSnapshot>(json, Json);
        }
    }

    /// <summary>
    /// Everything the adult screen needs for a single minigame: the community's votes beside the
    /// child's own play counters. Date fields are labels produced by the owning system so Stats
    /// never guesses a culture or stores a raw time span.
    /// </summary>
    public sealed class MinigameActivityStats
    {
        [JsonProperty("activityId")] public string ActivityId { get; set; } = "";
        [JsonProperty("likes")] public int Likes { get; set; }
        [JsonProperty("dislikes")] public int Dislikes { get; set; }
        [JsonProperty("skipped")] public int Skipped { get; set; }

        [JsonProperty("opened")] public int Opened { get; set; }

        [JsonProperty("sessionsStarted")] public int SessionsStarted { get; set; }

        [JsonProperty("sessionsFinished")] public int SessionsFinished { get; set; }
        [JsonProperty("passed")] public int Passed { get; set; }
        [JsonProperty("failed")] public int Failed { get; set; }
        [JsonProperty("abandoned")] public int Abandoned { get; set; }

        /// <summary>Minigame-specific; null when no level above zero was reached.</summary>
        [JsonProperty("bestLevel")] public int? BestLevel { get; set; }

        [JsonProperty("averageSessionSeconds")] public double AverageSessionSeconds { get; set; }

        /// <summary>
        /// A yyyy-MM-dd label or null; never a DateTime, so no culture enters the snapshot.
        /// </summary>
        [JsonProperty("lastPlayed")] public string LastPlayed { get; set; }

        public MinigameActivityStats Copy()
        {
            // A shallow copy is enough because every field is a value or an immutable string.
            return (MinigameActivityStats)MemberwiseClone();
        }
    }
}
