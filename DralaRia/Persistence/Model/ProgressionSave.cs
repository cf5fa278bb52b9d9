using System.Collections.Generic;

namespace DralaRia.Persistence.Model
{
    /// <summary>
    /// The story's own books: flags, unlocks, places, activities, work, pet, home, fishing,
    /// photos, the hour, the sky, the garden and sports. Every collection starts empty, so a new
    /// save loads as a game with nothing done.
    /// </summary>
    public sealed class ProgressionSave
    {
        public HashSet<string> StoryFlags { get; set; } = new HashSet<string>();
        public HashSet<string> Unlocks { get; set; } = new HashSet<string>();
        public HashSet<string> DiscoveredLocations { get; set; } = new HashSet<string>();

        /// <summary>Keyed by seat, then by activity.</summary>
        public Dictionary<string, HashSet<string>> PassedActivities { get; set; } = new Dictionary<string, HashSet<string>>();
        public Dictionary<string, Dictionary<string, int>> ActivityRunLengths { get; set; } = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int[]>> ActivityStandings { get; set; } = new Dictionary<string, Dictionary<string, int[]>>();
        public Dictionary<string, Dictionary<string, HashSet<string>>> ActivityOffered { get; set; } = new Dictionary<string, Dictionary<string, HashSet<string>>>();

        public int Coins { get; set; }
        public bool CanWork { get; set; }
        public Dictionary<string, int> JobsDone { get; set; } = new Dictionary<string, int>();

        public string PetKind { get; set; }
        public string PetName { get; set; }
        public int PetTraining { get; set; }

        public HashSet<string> Furniture { get; set; } = new HashSet<string>();
        public Dictionary<string, int> FishCaught { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> FishBiggest { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> AnimalPhotos { get; set; } = new Dictionary<string, int>();

        /// <summary>Below 0 until the clock has been written, so a new game starts at the clock's own start hour.</summary>
        public float DayHour { get; set; } = -1f;

        public Dictionary<string, int> SkySightings { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, string> GardenCrops { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, float> GardenGrown { get; set; } = new Dictionary<string, float>();
        public Dictionary<string, float> GardenWater { get; set; } = new Dictionary<string, float>();

        public int SportsGoals { get; set; }
        public int SportsBaskets { get; set; }
        public float SprintBest { get; set; }
    }
}
