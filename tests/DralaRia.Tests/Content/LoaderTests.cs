using System;
using DralaRia.Content;
using Xunit;

namespace DralaRia.Tests.Content
{
    /// <summary>Each loader reads a small file of its shape and refuses a broken one.</summary>
    public class LoaderTests
    {
        [Fact]
        public void AnimalsLoad()
        {
            var animals = AnimalsLoader.Load("{version:1, animals:[{id:'animal.fox', nameKey:'a.fox', factKey:'f.fox', model:'fox', scale:1.2, colour:'#c06020'}]}");
            Assert.Equal(1.2f, animals.Find("animal.fox").Scale);
            Assert.Throws<FormatException>(() => AnimalsLoader.Load("{animals:[{id:'animal.fox', nameKey:'a', factKey:'f', model:'fox', scale:6, colour:'#c06020'}]}"));
            Assert.Throws<FormatException>(() => AnimalsLoader.Load(""));
        }

        [Fact]
        public void FishLoadAndAreCaughtByWeight()
        {
            var fish = FishLoader.Load("{version:1, fish:[{id:'fish.guppy', nameKey:'n', factKey:'f', minCm:2, maxCm:5, weight:3, colour:'#ffaa00'},"
                + "{id:'fish.carp', nameKey:'n', factKey:'f', minCm:30, maxCm:60, weight:1, colour:'#886600'}]}");
            Assert.Equal(("fish.guppy", 2), (fish.Pick(0.7, 0).Species.Id, fish.Pick(0.7, 0).LengthCm));
            Assert.Equal(("fish.carp", 60), (fish.Pick(0.8, 1).Species.Id, fish.Pick(0.8, 1).LengthCm));
            Assert.Throws<FormatException>(() => FishLoader.Load("{fish:[{id:'fish.x', nameKey:'n', factKey:'f', minCm:9, maxCm:5, weight:1, colour:'#ffaa00'}]}"));
        }

        [Fact]
        public void FurnitureLoads()
        {
            var furniture = FurnitureLoader.Load("{version:1, furniture:[{id:'furniture.bed', nameKey:'n', model:'bed', price:20, x:2, y:0, z:-3, yaw:90}]}");
            Assert.Equal(20, furniture.Find("furniture.bed").Price);
            Assert.Throws<FormatException>(() => FurnitureLoader.Load("{furniture:[{id:'furniture.bed', nameKey:'n', model:'bed', price:20, x:9}]}"));
        }

        [Fact]
        public void PetsAndTricksLoad()
        {
            var pets = PetsLoader.Load("{version:1, pets:[{id:'pet.dog', nameKey:'n', model:'dog', names:['Rex']}], tricks:[{id:'sit', nameKey:'t.sit'}]}");
            Assert.Equal(("Rex", "sit"), (pets.Find("pet.dog").Names[0], pets.Tricks[0].Id));
            Assert.Throws<FormatException>(() => PetsLoader.Load("{pets:[], tricks:[{id:'fly', nameKey:'t'}]}"));
        }

        [Fact]
        public void JobsLoad()
        {
            var jobs = JobsLoader.Load("{version:1, jobs:[{id:'job.taxi', nameKey:'n', kind:'taxi', stops:3, pay:12}]}");
            Assert.Equal(3, Assert.Single(jobs.Jobs).Stops);
            Assert.Throws<FormatException>(() => JobsLoader.Load("{jobs:[{id:'job.taxi', nameKey:'n', kind:'bus', stops:3, pay:12}]}"));
        }

        [Fact]
        public void GardenCropsLoad()
        {
            var garden = GardenLoader.Load("{version:1, crops:[{id:'crop.carrot', nameKey:'n', factKey:'f', hours:6, pay:5, leafSize:0.3, fruits:1, fruitSize:0.2, leaf:'#22aa22', colour:'#ff8800'}]}");
            Assert.Equal(6f, garden.HoursOf("crop.carrot"));
            Assert.Equal(0.01f, garden.HoursOf("crop.none"));
            Assert.Throws<FormatException>(() => GardenLoader.Load("{crops:[{id:'crop.carrot', nameKey:'n', factKey:'f', hours:60, pay:5, leafSize:0.3, fruits:1, fruitSize:0.2, leaf:'#22aa22', colour:'#ff8800'}]}"));
        }

        [Fact]
        public void InteriorThemesLoad()
        {
            var rooms = InteriorThemeLoader.Load("{version:1, rooms:[{place:'place.bakery', floor:'tiles', floorColour:'#ffffff', wainscot:'#aa8866', accent:'#cc2222', doodles:['bread'],"
                + " props:[{model:'int_oven', slot:'wall_e', scale:1}]}]}");
            Assert.Single(rooms.Rooms);
            Assert.Throws<FormatException>(() => InteriorThemeLoader.Load("{rooms:[{place:'p', floor:'tiles', floorColour:'#ffffff', wainscot:'#aa8866', accent:'#cc2222',"
                + " props:[{model:'int_oven', slot:'wall_e', scale:1}, {model:'int_sink', slot:'wall_e', scale:1}]}]}"));
        }

        [Fact]
        public void SkyObjectsLoad()
        {
            var sky = SkyLoader.Load("{version:1, objects:[{id:'sky.plough', nameKey:'n', factKey:'f', look:'stars', colour:'#ffffff', points:[[0,0,1],[0.5,0.5,1]], lines:[[0,1]]}]}");
            Assert.Equal(new[] { "sky.plough" }, sky.Order());
            Assert.Throws<FormatException>(() => SkyLoader.Load("{objects:[{id:'sky.plough', nameKey:'n', factKey:'f', look:'stars', colour:'#ffffff', points:[[0,0,1]], lines:[[0,0]]}]}"));
        }

        [Fact]
        public void SportsFactsLoad()
        {
            var facts = SportsLoader.Load("{version:1, facts:['sport.fact.1', 'sport.fact.2']}");
            Assert.Equal(2, facts.Facts.Count);
            Assert.Throws<FormatException>(() => SportsLoader.Load("{facts:['a', 'a']}"));
        }

        [Fact]
        public void SoundsLoadAndVariantsNeverRepeat()
        {
            var sounds = SoundCatalog.FromJson("{sounds:[{id:'ui.correct', clip:'ui/correct', bus:'ui', pitchMin:0.9, pitchMax:1.1, variants:3}]}");
            Assert.True(sounds.TryGet("ui.correct", out var sound));
            Assert.Equal((SoundBus.Ui, 3), (sound.Bus, sound.Variants));
            Assert.Equal(2, SoundCatalog.PickVariant(3, 1, 0.9));
            Assert.Equal(0, SoundCatalog.PickVariant(3, 1, 0.1));
            Assert.Throws<FormatException>(() => SoundCatalog.FromJson("{sounds:[{id:'a', clip:'a', pitchMin:1.2, pitchMax:1.1}]}"));
            Assert.Throws<FormatException>(() => SoundCatalog.FromJson(" "));
        }

        [Fact]
        public void ArtLoadsAndPicksStablyByGroup()
        {
            var art = ArtCatalog.FromJson("{models:[{id:'tree_a', resource:'Art/tree_a', nativeHeight:2}, {id:'tree_b', resource:'Art/tree_b', nativeHeight:3}],"
                + " groups:[{name:'trees', ids:['tree_a','tree_b']}]}");
            Assert.Equal(("tree_a", "tree_b"), (art.Pick("trees", 2), art.Pick("trees", -1)));
            Assert.Null(art.Pick("rocks", 1));
            Assert.Throws<FormatException>(() => ArtCatalog.FromJson("{models:[], groups:[{name:'trees', ids:['tree_a']}]}"));
        }
    }
}
