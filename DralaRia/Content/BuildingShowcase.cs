using DralaRia.Missions.Definitions;

namespace DralaRia.Content
{
    /// <summary>Picks the ride each building shows first.</summary>
    public static class BuildingShowcase
    {
        /// <summary>The prefix of the source name a building's showcase goes by.</summary>
        public const string SourcePrefix = "showcase.";

        /// <summary>The source name of a building's showcase.</summary>
        public static string Source(string buildingId) => SourcePrefix + buildingId;

        /// <summary>A ride that is worn rather than boarded.</summary>
        public static bool IsWorn(string standIn) => standIn == "jetpack" || standIn == "wingsuit";

        /// <summary>
        ///     The mission of a building whose reward is the best-ranked ride. A ride missing from the
        ///     ranking counts below all others, and among those the last one wins.
        /// </summary>
        public static BuildingMission? Pick(BuildingMissionCatalog catalog, string buildingId)
        {
            // This stays null when no mission of the building, other than external ones, rewards a
            // ride.
            BuildingMission? best = null;
            int bestRank = int.MaxValue;
            foreach (BuildingMission mission in catalog.ChainOf(buildingId))
            {
                // A mission abroad is played on a stage nothing here stands on.
                if (mission.External != null)
                {
                    continue;
                }

                BuildingPrize? reward = catalog.Prize(mission.Reward);
                if (reward == null || reward.Kind != "ride")
                {
                    continue;
                }

                int rank = System.Array.IndexOf(Ranking, reward.StandIn);
                if (rank < 0)
                {
                    // Every unranked ride shares rank Ranking.Length, which is 48 with the list
                    // below, one past the last ranked ride.
                    rank = Ranking.Length;
                }

                // The strict < keeps the first of two rides with the same rank. The second clause
                // lets a later unranked ride replace an earlier unranked one, so among those the
                // last one wins.
                if (rank < bestRank || (rank == Ranking.Length && rank == bestRank))
                {
                    best = mission;
                    bestRank = rank;
                }
            }

            return best;
        }

        /// <summary>The rides, best first.</summary>
        public static readonly string[] Ranking = new string[]
        {
            "rocket", "helicopter", "airship", "jetpack", "seaplane", "biplane", "light_plane",
            "balloon", "submarine", "wingsuit", "bathyscaphe", "tunnel_borer",

            "steam_train", "caravel", "rover", "glider", "hover", "catamaran", "speedboat",
            "double_decker", "car_sports", "parade_float", "hang_glider", "paraglider",

            "jet_ski", "snowmobile", "tram", "bus", "steamboat", "studio_boat", "sailboat", "felucca",
            "quad", "moto", "sidecar", "kart", "zipline", "tractor",

            "car_suv", "car_taxi", "river_boat", "windsurf", "sail_dinghy", "car_van", "car_sedan",
            "car_delivery", "carriage", "sledge",
        };
    }
}
