using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.Core.Events;
using DralaRia.Dialogue.Runtime;
using DralaRia.Learning.Adaptive;
using DralaRia.Learning.Profile;
using DralaRia.Missions.Conditions;
using DralaRia.Missions.Runtime;
using DralaRia.Persistence.Model;
using DralaRia.Progression.Cosmetics;
using DralaRia.Progression.Home;
using DralaRia.Progression.Onboarding;
using DralaRia.Progression.Pets;
using DralaRia.Progression.Animals;
using DralaRia.Progression.Fishing;
using DralaRia.Progression.Garden;
using DralaRia.Progression.Activities;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Sky;
using DralaRia.Progression.Sports;
using DralaRia.Progression.Work;
using DralaRia.Game.Activities;
using DralaRia.Game.World;

namespace DralaRia.Game.Story
{
    /// <summary>
    /// What the world knows about the character as the story unfolds: the
    /// story's flags, what the learning loop has measured and the things the
    /// character has been offered.
    /// <para>
    /// Missions, dialogue and scenarios each keep their own progress. This is
    /// the one place that also holds the story's own words about the
    /// character, so interaction points can be shown or hidden for what the
    /// character has done.
    /// It is filled from a save and is what the save is written to.
    /// </para>
    /// </summary>
    public sealed class StoryProgress : IConditionContext, IDisposable
    {
        /// <summary>
        /// Ordinal, so unlock ids differing only in case count as different unlocks.
        /// </summary>
        private readonly HashSet<string> _unlocks = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public event Action Changed;

        public StoryProgress(
            IEventBus events,
            MissionTracker missions,
            CosmeticCatalog cosmetics,
            AppearanceCatalog appearance = null)
        {
            // Looks is set up first; it and Wardrobe must exist before their Changed events are
            // hooked.
            Looks = new LookBook(appearance);
            Looks.Changed += RaiseChanged;
            // Only missions is required; a missing cosmetics catalog falls back to an empty one
            // and appearance may stay null.
            Missions = missions ?? throw new ArgumentNullException(nameof(missions));
            Wardrobe = new Wardrobe(cosmetics ?? new CosmeticCatalog());
            Wardrobe.Changed += RaiseChanged;
            // The Activities handlers are hooked here, before the other books, but every book
            // raises the same Changed.
            Activities.Passed += OnActivityPassed;
            Activities.Changed += RaiseChanged;

            _subscriptions.Add(events.Subscribe<UnlockGrantedEvent>(e =>
            {
                // Add returns false for an unlock already held, so a repeated grant raises no
                // change and no write.
                if (_unlocks.Add(e.UnlockId)) RaiseChanged();
            }));
            _subscriptions.Add(events.Subscribe<LocationDiscoveredEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<MissionStartedEvent>(_ => RaiseChanged()));
            // The pause is a choice the child made - one not written would be
            // lost when the game is saved or read again.
            _subscriptions.Add(events.Subscribe<MissionPausedEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<MissionResumedEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<MissionItemsStoredEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<ObjectiveProgressedEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<MissionCompletedEvent>(_ => RaiseChanged()));
            _subscriptions.Add(events.Subscribe<SkillUpdatedEvent>(_ => RaiseChanged()));
            // Every mission the child completes counts as work done.
            _subscriptions.Add(events.Subscribe<MissionCompletedEvent>(_ => Work.MissionCompleted()));
            // Every activity passed trains the pet.
            _subscriptions.Add(events.Subscribe<ActivityPassedEvent>(_ => Pet.Train()));

            // Every book reports through the one Changed event that the saver watches; a book not
            // hooked here is written only when something else changes.
            Flags.Changed += RaiseChanged;
            Soul.Changed += RaiseChanged;
            Work.Changed += RaiseChanged;
            Pet.Changed += RaiseChanged;
            Home.Changed += RaiseChanged;
            Fish.Changed += RaiseChanged;
            Album.Changed += RaiseChanged;
            Sky.Changed += RaiseChanged;
            Garden.Changed += RaiseChanged;
            Sports.Changed += RaiseChanged;
        }

        public MissionTracker Missions { get; }

        /// <summary>The story's flags.</summary>
        public FlagSet Flags { get; } = new FlagSet();

        /// <summary>What the learning loop has measured about this child across the whole story.</summary>
        public LearnerProfile Learning { get; private set; } = new LearnerProfile();

        /// <summary>
        /// The profiles of the other children at this table - each seat's
        /// own. The missions and activities those children run write against
        /// their own profile, and their adaptive bands come from it.
        /// <para>
        /// Seat 0 is the one the story started with – it is <see cref="Learning"/>.
        /// A seat that has not been learnt from yet gets a fresh profile.
        /// </para>
        /// </summary>
        public LearnerProfile LearningFor(int seat)
        {
            // Zero and negative seats both mean the first child's profile.
            if (seat <= 0) return Learning;
            // Seats are keyed by invariant text so the keys match the save's dictionary keys
            // whatever the device culture.
            var key = seat.ToString(CultureInfo.InvariantCulture);
            if (!_seatLearning.TryGetValue(key, out var profile))
            {
                // It is kept once it exists, and the save carries it from then
                // on.
                profile = new LearnerProfile();
                _seatLearning.Add(key, profile);
            }
            return profile;
        }

        private readonly Dictionary<string, LearnerProfile> _seatLearning = new Dictionary<string, LearnerProfile>();

        public DralaRia.Progression.Activities.ActivityRecord Activities { get; } = new DralaRia.Progression.Activities.ActivityRecord();

        /// <summary>The character's real name, what the character is known by and the gender the player picked.</summary>
        public Soul Soul { get; } = new Soul();

        /// <summary>What the character does to earn a bit of money.</summary>
        public WorkLedger Work { get; } = new WorkLedger();

        /// <summary>The character's pet, and how it has been training since it was picked.</summary>
        public PetBook Pet { get; } = new PetBook();

        /// <summary>What the character has worked and bought for the pet's den.</summary>
        public HomeBook Home { get; } = new HomeBook();

        /// <summary>What the character has caught, and the biggest of each kind.</summary>
        public FishBook Fish { get; } = new FishBook();

        /// <summary>The animals the character has photographed at the park.</summary>
        public AnimalBook Album { get; } = new AnimalBook();

        /// <summary>What the character is wearing, pet aside.</summary>
        public Wardrobe Wardrobe { get; }

        /// <summary>The way the character is seen, and the other things that make the one character.</summary>
        public LookBook Looks { get; }

        /// <summary>The time of day - carried from one place to the next.</summary>
        public DayClock Clock { get; } = new DayClock();

        /// <summary>The constellations the character has matched up.</summary>
        public SkyBook Sky { get; } = new SkyBook();

        /// <summary>What the character has planted and how it has been growing since.</summary>
        public GardenBook Garden { get; } = new GardenBook();

        /// <summary>How the character has been doing at the goal and the run to the basket.</summary>
        public SportsBook Sports { get; } = new SportsBook();

        /// <summary>Always zero.</summary>
        public int AdventureStars => 0;

        /// <summary>Always zero.</summary>
        public int PracticedDisciplineCount => 0;

        /// <summary>Everywhere the character has been to, across the whole village.</summary>
        public HashSet<string> Discovered { get; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// A mission the tracker does not know is neither completed nor active, as far as the
        /// tracker's status says.
        /// </summary>
        public bool IsMissionCompleted(string missionId) =>
            Missions.GetStatus(missionId) == MissionStatus.Completed;

        public bool IsMissionActive(string missionId) =>
            Missions.GetStatus(missionId) == MissionStatus.Active;

        public bool HasUnlock(string unlockId) =>
            unlockId != null && _unlocks.Contains(unlockId);

        /// <summary>True if the location is among those in <see cref="Discovered"/>.</summary>
        public bool HasDiscovered(string locationId) =>
            locationId != null && Discovered.Contains(locationId);

        /// <summary>
        /// Replaces the whole state from the save, clearing sets first so nothing from the previous
        /// game survives a reload.
        /// </summary>
        public void Load(SaveGame save)
        {
            Missions.Load(save.Missions);
            Flags.Load(save.Progression.StoryFlags);
            _unlocks.Clear();
            _unlocks.UnionWith(save.Progression.Unlocks);
            Discovered.Clear();
            Discovered.UnionWith(save.Progression.DiscoveredLocations);
            // An older save has no wardrobe; the wardrobe is then loaded empty.
            Wardrobe.Load(save.Wardrobe?.Owned, save.Wardrobe?.Worn, save.Wardrobe?.OwnedBySeat);
            Activities.Load(save.Progression.PassedActivities, save.Progression.ActivityRunLengths, save.Progression.ActivityStandings);
            Activities.LoadOffered(save.Progression.ActivityOffered);
            Looks.Load(save.Wardrobe?.Looks);
            // A save without a learning profile starts a fresh one.
            Learning = save.Learning ?? new LearnerProfile();
            _seatLearning.Clear();
            if (save.LearningBySeat != null)
                foreach (var entry in save.LearningBySeat)
                    // Seat 0 is the one above, and an empty profile is none.
                    if (entry.Value != null && entry.Key != "0") _seatLearning[entry.Key] = entry.Value;
            Work.Load(save.Progression.Coins, save.Progression.CanWork, save.Progression.JobsDone);
            Pet.Load(save.Progression.PetKind, save.Progression.PetName, save.Progression.PetTraining);
            Home.Load(save.Progression.Furniture);
            Fish.Load(save.Progression.FishCaught, save.Progression.FishBiggest);
            Album.Load(save.Progression.AnimalPhotos);
            Clock.Load(save.Progression.DayHour);
            Sky.Load(save.Progression.SkySightings);
            Garden.Load(save.Progression.GardenCrops, save.Progression.GardenGrown, save.Progression.GardenWater);
            Sports.Load(save.Progression.SportsGoals, save.Progression.SportsBaskets, save.Progression.SprintBest);
            // A save without a soul record gets false for each flag and an unknown gender; the
            // character name comes from the identity instead.
            Soul.Load(save.Soul?.RealName, save.Identity?.Nickname, save.Soul?.Descended ?? false, save.Soul?.TutorialDone ?? false, GenderFrom(save.Soul?.Gender), save.Soul?.Unnamed ?? false);
        }

        /// <summary>
        /// Collections are copied so later changes to the progress do not alter the save object
        /// while it is being written.
        /// </summary>
        public void WriteTo(SaveGame save)
        {
            save.Missions = new List<MissionState>(Missions.States);
            save.Progression.StoryFlags = new HashSet<string>(Flags.All);
            save.Progression.Unlocks = new HashSet<string>(_unlocks);
            save.Progression.DiscoveredLocations = new HashSet<string>(Discovered);
            save.Progression.PassedActivities = Activities.Save();
            save.Progression.ActivityRunLengths = Activities.SaveRunLengths();
            save.Progression.ActivityStandings = Activities.SaveStandings();
            save.Progression.ActivityOffered = Activities.SaveOffered();
            save.Wardrobe = new WardrobeSave
            {
                Owned = Wardrobe.SaveOwned(),
                Worn = Wardrobe.SaveWorn(),
                OwnedBySeat = Wardrobe.SaveOwnedBySeat(),
                Looks = Looks.Save()
            };
            // The profiles are passed by reference, not copied, so the save holds the live
            // objects.
            save.Learning = Learning;
            save.LearningBySeat = new Dictionary<string, LearnerProfile>(_seatLearning);
            save.Progression.Coins = Work.Coins;
            save.Progression.CanWork = Work.CanWork;
            save.Progression.JobsDone = Work.SaveDone();
            save.Progression.PetKind = Pet.Kind;
            save.Progression.PetName = Pet.Name;
            save.Progression.PetTraining = Pet.Training;
            save.Progression.Furniture = Home.Save();
            save.Progression.FishCaught = Fish.SaveCaught();
            save.Progression.FishBiggest = Fish.SaveBiggest();
            save.Progression.AnimalPhotos = Album.Save();
            save.Progression.DayHour = Clock.Hour;
            save.Progression.SkySightings = Sky.Save();
            save.Progression.GardenCrops = Garden.SaveCrops();
            save.Progression.GardenGrown = Garden.SaveGrown();
            save.Progression.GardenWater = Garden.SaveWater();
            save.Progression.SportsGoals = Sports.Goals;
            save.Progression.SportsBaskets = Sports.Baskets;
            save.Progression.SprintBest = Sports.BestSprint;
            save.Soul = new SoulSave
            {
                RealName = Soul.RealName,
                Descended = Soul.Descended,
                TutorialDone = Soul.TutorialDone,
                Gender = GenderName(Soul.Gender),
                Unnamed = Soul.Unnamed
            };
            // The character's name is kept in the identity, beside the real
            // name rather than written over it.
            save.Identity ??= new PlayerIdentity();
            // Written over on every save so the identity always has the current character name.
            save.Identity.Nickname = Soul.CharacterName;
        }

        private void RaiseChanged() => Changed?.Invoke();

        private void OnActivityPassed(int seat, string activityId) => RaiseChanged();

        /// <summary>
        /// Any unrecognised or null text reads as Unset, and Unset writes back as null, so the
        /// two round-trip.
        /// </summary>
        internal static CharacterGender GenderFrom(string saved) => saved switch
        {
            "man" => CharacterGender.Man,
            "woman" => CharacterGender.Woman,
            _ => CharacterGender.Unset
        };

        internal static string GenderName(CharacterGender gender) => gender switch
        {
            CharacterGender.Woman => "woman",
            CharacterGender.Man => "man",
            _ => null
        };

        /// <summary>
        /// Only the handlers listed here and the bus subscriptions are removed; the other books
        /// keep their handlers to RaiseChanged.
        /// </summary>
        public void Dispose()
        {
            Flags.Changed -= RaiseChanged;
            Soul.Changed -= RaiseChanged;
            Wardrobe.Changed -= RaiseChanged;
            Looks.Changed -= RaiseChanged;
            Activities.Passed -= OnActivityPassed;
            foreach (var subscription in _subscriptions) subscription.Dispose();
            _subscriptions.Clear();
        }
    }
}
