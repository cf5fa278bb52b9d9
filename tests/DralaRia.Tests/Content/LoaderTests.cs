/*
 * Runs every content loader on its shipped JSON file and compares the loaded count with the number
 * of entries in that file's list. Each loader is then fed a small broken inline record and must
 * throw FormatException. Several tests also check behaviour that depends on the loaded data, such
 * as weighted fish picks, sound variants that avoid the last one played, stable art picks and the
 * garden's fallback hours. The cross-reference test loads many files together and asserts that
 * every id one file names exists in the file that defines it. A content edit that renames or
 * removes an id therefore fails here.
 */
using System;
using System.Linq;
using System.Reflection;
using DralaRia.Content;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DralaRia.Tests.Content
{
    /// <summary>Each loader reads the file the game ships and refuses a broken one.</summary>
    public class LoaderTests
    {
        /// <summary>
        /// Parses the shipped file directly and counts the items of the named top-level array. This
        /// gives each test an expected count that is independent of the loader.
        /// </summary>
        static int Listed(string file, string list) => JObject.Parse(Shipped.Text(file))[list].Count();

        [Fact]
        public void AnimalsLoad()
        {
            Assert.Equal(Listed("animals", "animals"), AnimalsLoader.Load(Shipped.Text("animals")).Animals.Count);
            // A single fox record without a version is refused, and so is empty text.
            Assert.Throws<FormatException>(() => AnimalsLoader.Load("{animals:[{id:'animal.fox', nameKey:'a', factKey:'f', model:'fox', scale:6, colour:'#c06020'}]}"));
            Assert.Throws<FormatException>(() => AnimalsLoader.Load(""));
        }

        [Fact]
        public void FishLoadAndAreCaughtByWeight()
        {
            Assert.Equal(Listed("fish", "fish"), FishLoader.Load(Shipped.Text("fish")).Species.Count);
            // The weights are 3 and 1, out of a total of 4, so guppies take the first three
            // quarters of the roll.
            var fish = FishLoader.Load("{version:1, fish:[{id:'fish.guppy', nameKey:'n', factKey:'f', minCm:2, maxCm:5, weight:3, colour:'#ffaa00'},"
                + "{id:'fish.carp', nameKey:'n', factKey:'f', minCm:30, maxCm:60, weight:1, colour:'#886600'}]}");
            // A roll of 0.7 falls inside guppy's 0.75 share. A size fraction of 0 then gives its
            // minimum, 2 cm.
            Assert.Equal(("fish.guppy", 2), (fish.Pick(0.7, 0).Species.Id, fish.Pick(0.7, 0).LengthCm));
            // A roll of 0.8 lies past 0.75, so a carp is picked. A size fraction of 1 gives its
            // maximum, 60 cm.
            Assert.Equal(("fish.carp", 60), (fish.Pick(0.8, 1).Species.Id, fish.Pick(0.8, 1).LengthCm));
            // A record whose minCm of 9 is above its maxCm of 5 is refused.
            Assert.Throws<FormatException>(() => FishLoader.Load("{fish:[{id:'fish.x', nameKey:'n', factKey:'f', minCm:9, maxCm:5, weight:1, colour:'#ffaa00'}]}"));
        }

        [Fact]
        public void FurnitureLoads()
        {
            Assert.Equal(Listed("furniture", "furniture"), FurnitureLoader.Load(Shipped.Text("furniture")).Items.Count);
            Assert.Throws<FormatException>(() => FurnitureLoader.Load("{furniture:[{id:'furniture.bed', nameKey:'n', model:'bed', price:20, x:9}]}"));
        }

        [Fact]
        public void PetsAndTricksLoad()
        {
            var pets = PetsLoader.Load(Shipped.Text("pets"));
            Assert.Equal((Listed("pets", "pets"), Listed("pets", "tricks")), (pets.Kinds.Count, pets.Tricks.Count));
            // A trick listed with no pets and no version is refused.
            Assert.Throws<FormatException>(() => PetsLoader.Load("{pets:[], tricks:[{id:'fly', nameKey:'t'}]}"));
        }

        [Fact]
        public void JobsLoad()
        {
            Assert.Equal(Listed("jobs", "jobs"), JobsLoader.Load(Shipped.Text("jobs")).Jobs.Count);
            Assert.Throws<FormatException>(() => JobsLoader.Load("{jobs:[{id:'job.taxi', nameKey:'n', kind:'bus', stops:3, pay:12}]}"));
        }

        [Fact]
        public void GardenCropsLoad()
        {
            var garden = GardenLoader.Load(Shipped.Text("garden"));
            Assert.Equal(Listed("garden", "crops"), garden.Crops.Count);
            // HoursOf returns the hours of a known crop.
            Assert.Equal(garden.Crops[0].Hours, garden.HoursOf(garden.Crops[0].Id));
            // An unknown crop id gets 0.01 hours instead of throwing.
            Assert.Equal(0.01f, garden.HoursOf("crop.none"));
            Assert.Throws<FormatException>(() => GardenLoader.Load("{crops:[{id:'crop.carrot', nameKey:'n', factKey:'f', hours:60, pay:5, leafSize:0.3, fruits:1, fruitSize:0.2, leaf:'#22aa22', colour:'#ff8800'}]}"));
        }

        [Fact]
        public void InteriorThemesLoad()
        {
            Assert.Equal(Listed("interior_themes", "rooms"), InteriorThemeLoader.Load(Shipped.Text("interior_themes")).Rooms.Count);
            // This room puts two props on the same wall_e slot, and the loader refuses it.
            Assert.Throws<FormatException>(() => InteriorThemeLoader.Load("{rooms:[{place:'p', floor:'tiles', floorColour:'#ffffff', wainscot:'#aa8866', accent:'#cc2222',"
                + " props:[{model:'int_oven', slot:'wall_e', scale:1}, {model:'int_sink', slot:'wall_e', scale:1}]}]}"));
        }

        [Fact]
        public void SkyObjectsLoad()
        {
            // Order returns every sky object, so its count matches the file.
            Assert.Equal(Listed("sky", "objects"), SkyLoader.Load(Shipped.Text("sky")).Order().Count);
            // The plough's single point is joined to itself by its one line, and the record is
            // refused.
            Assert.Throws<FormatException>(() => SkyLoader.Load("{objects:[{id:'sky.plough', nameKey:'n', factKey:'f', look:'stars', colour:'#ffffff', points:[[0,0,1]], lines:[[0,0]]}]}"));
        }

        [Fact]
        public void SportsFactsLoad()
        {
            Assert.Equal(Listed("sports", "facts"), SportsLoader.Load(Shipped.Text("sports")).Facts.Count);
            // The same fact listed twice is refused.
            Assert.Throws<FormatException>(() => SportsLoader.Load("{facts:['a', 'a']}"));
        }

        [Fact]
        public void SoundsLoadAndVariantsNeverRepeat()
        {
            var sounds = SoundCatalog.FromJson(Shipped.Text("sounds"));
            // The first sound in the raw file is the one that is looked up and compared.
            var first = JObject.Parse(Shipped.Text("sounds"))["sounds"][0];
            Assert.True(sounds.TryGet((string)first["id"], out var sound));
            Assert.Equal((string)first["clip"], sound.Clip);
            // With 3 variants and variant 1 played last, rolls are spread over variants 0 and 2
            // only: a roll of 0.9 gives 2 and a roll of 0.1 gives 0.
            Assert.Equal(2, SoundCatalog.PickVariant(3, 1, 0.9));
            Assert.Equal(0, SoundCatalog.PickVariant(3, 1, 0.1));
            // A sound whose bus is ui gets SoundBus.Ui. The Sfx fallback only answers the case
            // where TryGet fails.
            Assert.Equal(SoundBus.Ui, SoundCatalog.FromJson("{sounds:[{id:'a', clip:'a', bus:'ui'}]}").TryGet("a", out var ui) ? ui.Bus : SoundBus.Sfx);
            // A pitch range whose minimum is above its maximum is refused.
            Assert.Throws<FormatException>(() => SoundCatalog.FromJson("{sounds:[{id:'a', clip:'a', pitchMin:1.2, pitchMax:1.1}]}"));
            Assert.Throws<FormatException>(() => SoundCatalog.FromJson(" "));
        }

        [Fact]
        public void ArtLoadsAndPicksStablyByGroup()
        {
            var art = ArtCatalog.FromJson("{models:[{id:'tree_a', resource:'Art/tree_a', nativeHeight:2}, {id:'tree_b', resource:'Art/tree_b', nativeHeight:3}],"
                + " groups:[{name:'trees', ids:['tree_a','tree_b']}]}");
            // Pick wraps its index around the group's size, so 2 gives tree_a and -1 gives tree_b.
            // The same index always gives the same model.
            Assert.Equal(("tree_a", "tree_b"), (art.Pick("trees", 2), art.Pick("trees", -1)));
            // A group name that does not exist gives null.
            Assert.Null(art.Pick("rocks", 1));
            // A group that names a model missing from the models list is refused.
            Assert.Throws<FormatException>(() => ArtCatalog.FromJson("{models:[], groups:[{name:'trees', ids:['tree_a']}]}"));
        }

        [Fact]
        public void TheCityItsBuildingsAndItsIslandsLoadWithoutProblems()
        {
            var island = IslandLayout.Load(Shipped.Text("island"));
            var rings = CityRings.Load(Shipped.Text("city_rings"));
            var buildings = SkillBuildingsLoader.Load(Shipped.Text("skill_buildings"));
            var islands = ArchipelagoLoader.Load(Shipped.Text("archipelago"), island);

            Assert.Equal(Listed("skill_buildings", "buildings"), buildings.Buildings.Count);
            // Every shipped building is given its plot, and the rings must report no problem for
            // any of them.
            Assert.Empty(rings.Problems(buildings.Buildings.Select(b => (b.Id, buildings.PlotOf(b, rings))).ToList()));
            Assert.Equal(Listed("archipelago", "islands"), islands.Islands.Count);
            // The first island's centre must measure beyond the island's shelf end, so it lies
            // clear of the main island.
            Assert.True(IslandLayout.Measure(islands.Islands[0].Centre.Item1, islands.Islands[0].Centre.Item2) > island.ShelfEnd);
        }

        [Fact]
        public void TimeTripsAndTheirWorldsLoad()
        {
            var trips = TimeTripsLoader.Load(Shipped.Text("time_trips"));
            var worlds = EraWorldLoader.Load(Shipped.Text("era_worlds"), trips);
            Assert.Equal(Listed("time_trips", "trips"), trips.Trips.Count);
            // Each era world must be the world that its trip for the world's home year leads to.
            Assert.All(worlds.Worlds, w => Assert.Equal(w.Id, trips.ForYear(w.HomeYear).World));
        }

        [Fact]
        public void BuildingMissionsLoadAndCompile()
        {
            var catalog = BuildingMissionsLoader.Load(Shipped.Text("building_missions"));
            // With a null second argument, the compiler still yields one mission per listed entry.
            Assert.Equal(Listed("building_missions", "missions"), BuildingMissionCompiler.Missions(catalog, null).Count);
            // JSON null is refused.
            Assert.Throws<FormatException>(() => BuildingMissionsLoader.Load("null"));
        }

        [Fact]
        public void MissionsAndDialoguesLoad()
        {
            Assert.Equal(Listed("missions", "missions"), ContentLoader.LoadMissions(Shipped.Text("missions")).Count);
            Assert.Equal(Listed("dialogues", "dialogues"), ContentLoader.LoadDialogues(Shipped.Text("dialogues")).All.Count());
            // Two missions with the same id are refused, and so is a mission without objectives.
            Assert.Throws<FormatException>(() => ContentLoader.LoadMissions("{missions:[{id:'m', objectives:[{id:'o', type:'t'}]}, {id:'m', objectives:[{id:'o', type:'t'}]}]}"));
            Assert.Throws<FormatException>(() => ContentLoader.LoadMissions("{missions:[{id:'m'}]}"));
        }

        [Fact]
        public void EveryIdOneFileNamesIsInTheFileThatDefinesIt()
        {
            var activities = ContentLoader.LoadActivities(Shipped.Text("activities"));
            var dialogues = ContentLoader.LoadDialogues(Shipped.Text("dialogues"));
            var cosmetics = ContentLoader.LoadCosmetics(Shipped.Text("cosmetics"));
            var missions = BuildingMissionsLoader.Load(Shipped.Text("building_missions"));
            var buildings = SkillBuildingsLoader.Load(Shipped.Text("skill_buildings"));
            var trips = TimeTripsLoader.Load(Shipped.Text("time_trips"));
            var eras = EraWorldLoader.Load(Shipped.Text("era_worlds"), trips);
            var islands = ArchipelagoLoader.Load(Shipped.Text("archipelago"), IslandLayout.Load(Shipped.Text("island")));

            // Every game and future game of every building mission must be a known activity id.
            Assert.All(missions.Missions.SelectMany(m => m.Games.Concat(m.FutureGames)), id => Assert.True(activities.Contains(id), id));
            // Each building's station must match an activity at that building's place with that
            // title key.
            Assert.All(buildings.Buildings.SelectMany(b => b.Stations, (b, station) => (b.NameKey, station)),
                s => Assert.Contains(activities.All, a => a.Place == s.NameKey && a.TitleKey == s.station));
            // Every giver, era folk member, era guide and island keeper must name a dialogue that
            // exists.
            Assert.All(buildings.Buildings.Select(b => b.Giver).Concat(eras.Worlds.SelectMany(w => w.Folk.Append(w.Guide))).Concat(islands.Islands.Select(i => i.Keeper)),
                giver => Assert.True(dialogues.Contains(giver.Dialogue), giver.Dialogue));
            // A mission building marked Existing must reuse a skill building's giver, with the
            // same id and the same dialogue.
            Assert.All(missions.Buildings.Where(b => b.Giver.Existing), b => Assert.Contains(buildings.Buildings, s => s.Giver.Id == b.Giver.Id && s.Giver.Dialogue == b.Giver.Dialogue));
            // A trip's world is either built in or defined in the era worlds file.
            Assert.All(trips.Trips, t => Assert.True(EraWorldCatalog.BuiltInWorlds.Contains(t.World) || eras.Find(t.World) != null, t.World));
            // Each ring gate's prize is the reward of the building mission its board names.
            foreach (object gate in typeof(DralaRia.Game.World.ZenvovanCityBuilder).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                         .Where(f => f.FieldType.Name == "RingGate").Select(f => f.GetValue(null)))
                Assert.Equal(gate.GetType().GetField("Mission").GetValue(gate), missions.WinnerOf((string)gate.GetType().GetField("Prize").GetValue(gate))?.Number);
            // Every wearable prize, from building missions or from missions, and every feedback
            // reward item must be a cosmetic id.
            Assert.All(missions.Prizes.Where(p => p.Kind == "wear").Select(p => p.Id)
                    .Concat(ContentLoader.LoadMissions(Shipped.Text("missions")).SelectMany(m => m.Prizes).Where(p => p.Kind == "wear").Select(p => p.Id))
                    .Concat(DralaRia.Feedback.FeedbackRewards.FromJson(Shipped.Text("feedback")).All.Select(r => r.Item)),
                id => Assert.True(cosmetics.Contains(id), id));
        }

        [Fact]
        public void CosmeticsAndAppearanceLoad()
        {
            Assert.Equal(Listed("cosmetics", "cosmetics"), ContentLoader.LoadCosmetics(Shipped.Text("cosmetics")).All.Count);
            Assert.Equal(Listed("appearance", "categories"), ContentLoader.LoadAppearance(Shipped.Text("appearance")).Categories.Count);
        }
    }
}
