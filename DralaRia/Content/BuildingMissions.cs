/*
 * Holds the building-mission catalog: buildings with their givers, prizes and missions, stored as
 * flat lists that refer to each other by string id. Properties are settable and have defaults, so
 * missing fields end up as empty lists or fixed values. BuildingMission derives its key, its ids
 * and its dialogue ids from Building and Number, unless External replaces the id.
 * BuildingMissionAnchors lists the known anchor names and the prefix families accepted as anchors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    public sealed class BuildingMissionCatalog
    {
        public int Version { get; set; }
        public List<MissionBuilding> Buildings { get; set; } = new List<MissionBuilding>();

        /// <summary>
        /// Linear search returning the first building with a matching id, or null if none matches.
        /// </summary>
        public MissionBuilding Building(string id) => Buildings.Find(b => b.Id == id);

        public BuildingPrize Prize(string id) => Prizes.Find(p => p.Id == id);

        /// <summary>A building's missions, sorted by Number.</summary>
        public List<BuildingMission> ChainOf(string buildingId)
        {
            // Builds a new list on every call, so callers may modify it. List.Sort is not stable,
            // so missions with equal Numbers come back in no fixed order.
            var chain = Missions.FindAll(m => m.Building == buildingId);
            chain.Sort((a, b) => a.Number.CompareTo(b.Number));
            return chain;
        }

        /// <summary>The mission whose reward is the given prize, if any.</summary>
        public BuildingMission WinnerOf(string prizeId) => Missions.Find(m => m.Reward == prizeId);

        public List<BuildingPrize> Prizes { get; set; } = new List<BuildingPrize>();

        public List<BuildingMission> Missions { get; set; } = new List<BuildingMission>();
    }

    public sealed class MissionBuilding
    {
        public string Id { get; set; }
        public string Location { get; set; }
        public string Place { get; set; }
        public string ActivityPrefix { get; set; }
        public MissionGiver Giver { get; set; } = new MissionGiver();
    }

    public sealed class MissionGiver
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string Dialogue { get; set; }
        public string Body { get; set; }
        public string Skin { get; set; }
        public string Hair { get; set; }
        public string Trousers { get; set; }
        public string Hat { get; set; }
        public string Glasses { get; set; }
        public string Neck { get; set; }
        /// <summary>
        /// Giver height used when the catalog omits it.
        /// </summary>
        public float Height { get; set; } = 1.1f;
        public MissionSpot Stand { get; set; } = new MissionSpot();
        public MissionSpot Basket { get; set; } = new MissionSpot();
        public bool Existing { get; set; }
    }

    public sealed class MissionSpot
    {
        public string Anchor { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Yaw { get; set; }
    }

    public sealed class BuildingPrize
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public string NameKey { get; set; }
        public int UsedIn { get; set; }
        public string StandIn { get; set; }
        public bool NeedsModel { get; set; }
        public string Color { get; set; }
        public string Model { get; set; }
        public MissionSpot At { get; set; }
        public string Fits { get; set; }
        public string Part { get; set; }
    }

    public sealed class BuildingMission
    {
        public string Building { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// Missions default to chapter 1.
        /// </summary>
        public int Chapter { get; set; } = 1;

        /// <summary>
        /// Building "b" with Number 7 gives "bm.b.07". Numbers are padded to two digits only.
        /// </summary>
        public string Key => "bm." + Building + "." + Number.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// External missions are identified by their external id. All others get the id built by
        /// IdFor.
        /// </summary>
        public string Id => External ?? IdFor(Building, Number);

        public TaskStep Task { get; set; }
        public string External { get; set; }
        public List<string> Games { get; set; } = new List<string>();
        public List<string> FutureGames { get; set; } = new List<string>();
        public FetchStep Fetch { get; set; }
        public KnowStep Know { get; set; }
        public string Requires { get; set; }
        public string FuturePlace { get; set; }
        public List<string> Needs { get; set; } = new List<string>();
        public string Reward { get; set; }
        /// <summary>
        /// The item, clue and dialogue ids all derive from Key, so they change whenever Building or
        /// Number does.
        /// </summary>
        public string ItemId => "item." + Key;
        public string ClueId => "clue." + Key;
        public string ClueDialogue => "dlg.clue." + Key;
        public string ThanksDialogue => "dlg.thanks." + Key;

        /// <summary>
        /// Building "b" with number 7 gives "mission.bm.b.07".
        /// </summary>
        public static string IdFor(string building, int number) =>
            "mission.bm." + building + "." + number.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class FetchStep
    {
        public string Model { get; set; }
        public string Color { get; set; }
        public string Text { get; set; }
        public MissionSpot At { get; set; }
    }

    public sealed class KnowStep
    {
        public string Clue { get; set; }
        public MissionSpot At { get; set; }
        /// <summary>
        /// Three answers by default. Correct is a zero-based index into them.
        /// </summary>
        public int Answers { get; set; } = 3;
        public int Correct { get; set; }
    }

    public static class BuildingMissionAnchors
    {
        /// <summary>
        /// Prefixes for anchor families that are matched by prefix instead of listed by name.
        /// </summary>
        public const string BayPrefix = "bay.";
        public const string IslandPrefix = "location.island.";
        public const string EraPrefix = "location.era.";

        public static readonly string[] All =
        {
            "location.plaza",
            "location.english_cafe",
            "location.memory_lab",
            "location.puzzle_workshop",
            "location.library",
            "location.mental_gym",
            "location.academy",
            "location.tower",
            "location.science_lab",
            "location.hawkins_centre",
            "location.zennebex_institute",
            "location.park",
            "location.art_studio",
            "location.garage",
            "location.explorers_house",
            "location.music_house",
            "location.power_district",
            "location.history_museum",
            "location.time_machine",
            "spot.fun_park",
            "spot.playground",
            "spot.beach",
            "spot.coast_east",
            "spot.south_quarter",
            "spot.harbour",
            "location.old_west",
            "location.speech_theatre",
            "location.market",
            "location.team_room",
            "location.publishing_house",
            "location.savings_bank",
            "location.idea_incubator",
            "location.coding_school",
            "location.chess_club",
            "location.town_hall",
            "location.newspaper",
            "location.cyber_school",
            "location.traffic_park",
            "location.kitchen",
            "location.health_centre",
            "location.sports_centre",
            "location.study_hall",
            "location.green_centre",
            "location.farm",
            "location.observatory",
            "location.film_studio",
        };

        /// <summary>
        /// An anchor is known if it is listed in All, is a bay with a name after the prefix, or
        /// starts with the island or era prefix. Null gives false.
        /// </summary>
        public static bool IsKnown(string anchor)
        {
            if (System.Array.IndexOf(All, anchor) >= 0 || IsBay(anchor))
            {
                return true;
            }
            return anchor != null
                && (anchor.StartsWith(IslandPrefix, System.StringComparison.Ordinal)
                    || anchor.StartsWith(EraPrefix, System.StringComparison.Ordinal));
        }

        /// <summary>
        /// "bay." on its own is not a bay; at least one character must follow the prefix.
        /// </summary>
        public static bool IsBay(string anchor)
            => anchor != null && anchor.StartsWith(BayPrefix, System.StringComparison.Ordinal) && anchor.Length > BayPrefix.Length;

        /// <summary>
        /// "bay.x" gives "x", and any anchor that is not a bay gives null.
        /// </summary>
        public static string RideOfBay(string anchor)
            => IsBay(anchor) ? anchor.Substring(BayPrefix.Length) : null;
    }
}
