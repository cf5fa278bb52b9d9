using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Activities;
using DralaRia.Game.Bootstrap;
using DralaRia.MiniGames.Definitions;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;

namespace DralaRia.Game.Story
{
    /// The shelves the collection board shows, built from what this person has
    /// actually seen: every number on the board is someone's doing.
    public sealed class PlayerCollections
    {
        public const string IslandPrefix = "location.island.";

        const float RefreshEvery = 0.5f;

        readonly GameContext _context;
        readonly BuildingMissionCatalog _missions;

        readonly Content.AnimalCatalog _animals;
        readonly Content.FurnitureCatalog _furniture;

        public PlayerCollections(GameContext context, BuildingMissionCatalog missions)
        {
            _context = context;
            _missions = missions;
            _animals = Game.Animals.AnimalAlbum.LoadCatalog(context);
            _furniture = Game.Home.HomeRoomBuilder.LoadFurniture(context);
        }

        /// The furniture the home offers.
        public FurnitureCatalog Furniture => _furniture;

        /// <summary>
        /// Keyed by seat; each entry keeps the time built so callers within half a second share the
        /// same list.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<int, (float at, List<CollectionShelf> shelves)> _cache
            = new System.Collections.Generic.Dictionary<int, (float at, List<CollectionShelf> shelves)>();

        /// Whether a location has a postcard on the board: the islands and the
        /// eras.
        public static bool HasPostcard(string locationId) =>
            locationId != null && (locationId.StartsWith(IslandPrefix)
                || locationId == "location.old_west"
                || locationId.StartsWith("location.era."));

        /// What this seat has gathered so far, cached for half a second so that
        /// frequent callers do not rebuild it every frame.
        public IReadOnlyList<CollectionShelf> For(int seat)
        {
            float now = UnityEngine.Time.unscaledTime;
            // Unscaled time, so pausing the game does not freeze the cache.
            if (_cache.TryGetValue(seat, out var hit) && now - hit.at < RefreshEvery)
                return hit.shelves;
            List<CollectionShelf> shelves = Build(seat);
            _cache[seat] = (now, shelves);
            return shelves;
        }

        List<CollectionShelf> Build(int seat)
        {
            StoryProgress progress = _context.Story.Progress;
            var shelves = new List<CollectionShelf>();

            // Vehicles: the ride prizes the building missions offer.
            CollectionShelf vehicles = Shelf("vehicles", "car");
            if (_missions != null)
                foreach (BuildingPrize prize in _missions.Prizes)
                {
                    if (prize.Kind != "ride") continue;
                    // Vehicles are checked against the shared mission prizes, not per seat.
                    vehicles.Add(prize.Id, prize.NameKey, progress.Missions.HasPrize(prize.Id),
                        null, Game.World.VehicleBuilder.RideModelId(prize.StandIn), prize.Color);
                }
            shelves.Add(vehicles);

            // Places: what this player has actually found so far.
            CollectionShelf islands = Shelf("islands", "pin");
            CollectionShelf eras = Shelf("eras", "clock");
            IReadOnlyList<Game.World.MapPlace> places =
                _context.Maps != null ? _context.Maps.Places : null;
            if (places != null)
            {
                foreach (Game.World.MapPlace place in places)
                    if (place.Id.StartsWith(IslandPrefix))
                        islands.Add(place.Id, place.NameKey, progress.HasDiscovered(place.Id), PhotoStore.PlaceKey(place.Id));

                // Separate passes put the old west first on the era shelf, ahead of the numbered
                // eras, whatever the map's order.
                foreach (Game.World.MapPlace place in places)
                    if (place.Id == "location.old_west")
                        eras.Add(place.Id, place.NameKey, progress.HasDiscovered(place.Id), PhotoStore.PlaceKey(place.Id));

                foreach (Game.World.MapPlace place in places)
                    if (place.Id.StartsWith("location.era."))
                        eras.Add(place.Id, place.NameKey, progress.HasDiscovered(place.Id), PhotoStore.PlaceKey(place.Id));
            }
            shelves.Add(islands);
            shelves.Add(eras);

            // Animals and clothes: the world's own lists, ticked off what the
            // player has observed or owns.
            CollectionShelf animals = Shelf("animals", "paw");
            foreach (WildAnimal animal in _animals.Animals)
                animals.Add(animal.Id, animal.NameKey, progress.Album.Has(animal.Id), PhotoStore.AnimalKey(animal.Id), animal.Model);
            shelves.Add(animals);

            CollectionShelf clothes = Shelf("clothes", "shirt");
            // Starter clothes are left off because everyone owns them from the start.
            foreach (Progression.Cosmetics.CosmeticDefinition item in progress.Wardrobe.Catalog.All)
                if (!item.Starter) clothes.Add(item.Id, item.NameKey, progress.Wardrobe.Owns(seat, item.Id), null,
                    string.IsNullOrEmpty(item.Look) ? null : "look:" + item.Look);
            shelves.Add(clothes);

            // Furniture: the pieces on offer for the home, ticked off what has
            // been bought, each shown by its own model.
            CollectionShelf furnishings = Shelf("furniture", "door");
            foreach (Content.FurnitureItem piece in _furniture.Items)
                furnishings.Add(piece.Id, piece.NameKey, progress.Home.Owns(piece.Id), null, piece.Model);
            shelves.Add(furnishings);

            // Minigames: the playable activities, ticked off what this seat has
            // passed, with where each can be played.
            CollectionShelf minigames = Shelf("minigames", "puzzle");
            ActivityService activities = _context.Activities;
            if (activities != null)
                foreach (ActivityDefinition activity in activities.Catalog.All)
                {
                    // Only playable activities count, so the shelf total matches what can actually
                    // be done.
                    if (!activities.IsPlayable(activity.Id)) continue;
                    minigames.Add(activity.Id, activity.TitleKey, progress.Activities.HasPassed(seat, activity.Id),
                        null, null, null, MinigamePlaces.Of(activity.Id, activity.Place, _missions));
                }
            shelves.Add(minigames);

            return shelves;
        }

        static CollectionShelf Shelf(string id, string icon) => new CollectionShelf
        {
            Id = id,
            TitleKey = "hud.collections." + id,
            Icon = icon
        };

        /// The prize of the mission the first seat follows, and how many of its
        /// activities are still to be played. False when no mission with a prize
        /// is followed; missionId is then null.
        public bool FollowedPrize(out string missionId, out string prizeNameKey, out int gamesLeft)
        {
            missionId = null;
            prizeNameKey = null;
            gamesLeft = 0;

            MissionTracker tracker = _context.Story.Progress.Missions;
            // Only seat 0's followed mission is looked at.
            string id = tracker.FollowedMission(0);
            if (id == null || !tracker.TryGetDefinition(id, out MissionDefinition definition) || definition.Prizes.Count == 0)
                return false;

            ActivityCatalog catalog = _context.Activities?.Catalog;
            foreach (ObjectiveDefinition objective in definition.Objectives)
                if (catalog != null && catalog.Contains(objective.Target) && !tracker.IsObjectiveComplete(id, objective.Id))
                    gamesLeft++;

            missionId = id;
            // Only the first prize is named.
            prizeNameKey = definition.Prizes[0].NameKey;
            return true;
        }
    }
}
