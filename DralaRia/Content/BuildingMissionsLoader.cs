using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DralaRia.Persistence;

namespace DralaRia.Content
{
    /// <summary>Reads the building missions content.</summary>
    public static class BuildingMissionsLoader
    {
        /// <summary>
        ///     Reads the content and proves what the json shape cannot say by itself. Every building
        ///     has an id, a location, its activities' prefix and a giver. Its missions name a known
        ///     building, are numbered from one and are never there twice. Every prize a mission gives
        ///     away is there to give away, exactly once, and a vehicle has the ride it stands in for.
        ///     A mistake is a FormatException.
        /// </summary>
        public static BuildingMissionCatalog Load(string json)
        {
            // Blank or whitespace-only text is refused here, before the deserializer sees it, so
            // every empty input gets the same message.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The building missions content is empty.");
            }

            // A json "null" literal deserializes to null. It is reported as unreadable here rather
            // than failing later on a null catalog.
            BuildingMissionCatalog catalog = JsonConvert.DeserializeObject<BuildingMissionCatalog>(json, SaveSerializer.Settings)
                                             ?? throw new FormatException("The building missions content could not be read.");

            // Ids are compared ordinally, so two ids that differ only in case count as two
            // different buildings.
            HashSet<string> buildings = new HashSet<string>(StringComparer.Ordinal);
            foreach (MissionBuilding building in catalog.Buildings)
            {
                if (string.IsNullOrWhiteSpace(building.Id) || string.IsNullOrWhiteSpace(building.Location) || string.IsNullOrWhiteSpace(building.ActivityPrefix))
                {
                    throw new FormatException("A mission building needs an id, a location and its activities' prefix.");
                }

                // HashSet.Add returns false for an id already seen, and that is what catches a
                // building listed twice.
                if (!buildings.Add(building.Id))
                {
                    throw new FormatException("Mission building '" + building.Id + "' is there twice.");
                }

                MissionGiver? giver = building.Giver;
                if (giver == null || string.IsNullOrWhiteSpace(giver.Id) || string.IsNullOrWhiteSpace(giver.NameKey) || string.IsNullOrWhiteSpace(giver.Dialogue))
                {
                    throw new FormatException("Mission building '" + building.Id + "' needs a giver with an id, a name and a dialogue.");
                }

                // This runs after the null check above, so the giver is known to exist here.
                if (giver.Stand == null || giver.Basket == null)
                {
                    throw new FormatException("The giver of '" + building.Id + "' needs a place to stand and a basket.");
                }
            }

            // Every prize is gathered before any mission is checked, so a mission may name a prize
            // listed anywhere in the file.
            HashSet<string> prizes = new HashSet<string>(StringComparer.Ordinal);
            foreach (BuildingPrize prize in catalog.Prizes)
            {
                if (string.IsNullOrWhiteSpace(prize.Id) || string.IsNullOrWhiteSpace(prize.NameKey) || !Missions.Definitions.PrizeKinds.IsKnown(prize.Kind))
                {
                    throw new FormatException("Prize '" + prize.Id + "' needs an id, a name and a known kind (not '" + prize.Kind + "').");
                }

                if (!prizes.Add(prize.Id))
                {
                    throw new FormatException("Prize '" + prize.Id + "' is there twice.");
                }

                // A city prize stands somewhere: it needs a model and a place.
                if (prize.Kind == "town" && (prize.At == null || string.IsNullOrWhiteSpace(prize.Model)))
                {
                    throw new FormatException("City prize '" + prize.Id + "' needs a model and a place.");
                }

                // A vehicle is shown as one of the game's rides.
                if (prize.Kind == "ride" && string.IsNullOrWhiteSpace(prize.StandIn))
                {
                    throw new FormatException("Vehicle '" + prize.Id + "' needs a stand-in ride.");
                }
            }

            // A part needs to know what it is and which vehicle it fits, and that vehicle has to be there.
            foreach (BuildingPrize prize in catalog.Prizes)
            {
                // This is a second pass because a part may name a vehicle listed after it. A
                // missing Fits becomes an empty id, and blank prize ids were refused above, so it
                // never finds a ride.
                if (prize.Kind == "part" && (string.IsNullOrWhiteSpace(prize.Part) || catalog.Prize(prize.Fits ?? string.Empty)?.Kind != "ride"))
                {
                    throw new FormatException("Part '" + prize.Id + "' needs what it is and the vehicle it fits.");
                }
            }

            // Duplicates are keyed by mission Id, not by building and number. The messages name
            // building and number only so a reader can find the mission.
            HashSet<string> missionIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (BuildingMission mission in catalog.Missions)
            {
                string where = mission.Building + " " + mission.Number;

                if (!buildings.Contains(mission.Building ?? string.Empty))
                {
                    throw new FormatException("Mission " + where + ": no building '" + mission.Building + "'.");
                }

                // Zero and negative numbers are refused.
                if (mission.Number < 1)
                {
                    throw new FormatException("Mission " + where + ": numbers start at 1.");
                }

                if (!missionIds.Add(mission.Id))
                {
                    throw new FormatException("Mission " + where + " is there twice.");
                }

                // A mission abroad is played on a stage of its own, nothing of its own here to prove against.
                if (mission.External != null)
                {
                    // An external mission has still had its building, number and id checked, but
                    // not its games, task or reward.
                    continue;
                }

                // There must be exactly two games, and they must differ. For example, the same
                // game listed twice is refused.
                if (mission.Games.Count != 2 || mission.Games[0] == mission.Games[1])
                {
                    throw new FormatException("Mission " + where + " needs two different minigames.");
                }

                // An empty list of future games is allowed. Otherwise there must be one future
                // game per game played, which is two after the check above.
                if (mission.FutureGames.Count != 0 && mission.FutureGames.Count != mission.Games.Count)
                {
                    throw new FormatException("Mission " + where + ": one game of its own building to come for each game it plays now.");
                }

                // The == compares two booleans. It is true when both are null or both are set, and
                // those are the two cases refused.
                if (mission.Fetch == null == (mission.Know == null))
                {
                    throw new FormatException("Mission " + where + " is either a fetch or a 'Saber', not both or neither.");
                }

                if (mission.Fetch != null && (mission.Fetch.At == null || string.IsNullOrWhiteSpace(mission.Fetch.Model)))
                {
                    throw new FormatException("Mission " + where + ": the thing to fetch needs a model and a place.");
                }

                // Correct is a zero-based index. With Answers = 3, only 0, 1 or 2 pass.
                if (mission.Know != null && (mission.Know.At == null || string.IsNullOrWhiteSpace(mission.Know.Clue) || mission.Know.Answers < 2 || mission.Know.Correct < 0 || mission.Know.Correct >= mission.Know.Answers))
                {
                    throw new FormatException("Mission " + where + ": a 'Saber' needs a clue, a place and one right answer among two or more.");
                }

                if (mission.Task != null)
                {
                    string? problem = WorldTaskKinds.Problem(mission.Task);
                    if (problem != null)
                    {
                        throw new FormatException("Mission " + where + ": its task: " + problem + ".");
                    }
                }

                // The reward is checked against the prize ids gathered in the first prize pass.
                if (!prizes.Contains(mission.Reward ?? string.Empty))
                {
                    throw new FormatException("Mission " + where + ": no prize '" + mission.Reward + "'.");
                }

                // A bay a mission reaches is the bay of a vehicle.
                MissionSpot? reached = mission.Fetch?.At ?? mission.Know?.At;
                // The check at 128 leaves exactly one of Fetch or Know, so reached is that one's
                // place. A bay anchor must lead to a prize of kind "ride".
                if (BuildingMissionAnchors.IsBay(reached?.Anchor) && catalog.Prize(BuildingMissionAnchors.RideOfBay(reached!.Anchor!))?.Kind != "ride")
                {
                    throw new FormatException("Mission " + where + ": '" + reached!.Anchor + "' is not the bay of a vehicle.");
                }
            }

            return catalog;
        }
    }
}
