/*
 * Checks four collection books: animal photos, fish catches, sky sightings and sports records. In
 * each, a true result from a call marks something new, and a fresh book is then rebuilt from the
 * saved values. Loads are given extra entries to show that a zero count, or a record for a species
 * never caught, is dropped.
 */
using System.Collections.Generic;
using DralaRia.Progression.Animals;
using DralaRia.Progression.Fishing;
using DralaRia.Progression.Sky;
using DralaRia.Progression.Sports;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class BookTests
    {
        [Fact]
        public void AnimalPhotosCountAndTellTheFirst()
        {
            var album = new AnimalBook();
            Assert.True(album.Photograph("animal.fox"));
            Assert.False(album.Photograph("animal.fox"));

            var copy = new AnimalBook();
            // The owl is added to the save with a count of 0 and is not kept as photographed.
            copy.Load(new Dictionary<string, int>(album.Save()) { ["animal.owl"] = 0 });
            Assert.Equal(2, copy.Count("animal.fox"));
            Assert.False(copy.Has("animal.owl"));
        }

        [Fact]
        public void FishBookTellsNewSpeciesAndRecords()
        {
            var fish = new FishBook();
            Assert.True(fish.Record("fish.trout", 30));
            Assert.False(fish.Record("fish.trout", 20));
            // True marks a new species or a new biggest size: 30 is the first catch, 20 is
            // smaller, 41 beats 30, and a size of 0 gives false.
            Assert.True(fish.Record("fish.trout", 41));
            Assert.False(fish.Record("fish.trout", 0));

            var copy = new FishBook();
            // Pike has a biggest size but no catches, so its loaded record reads 0.
            copy.Load(fish.SaveCaught(), new Dictionary<string, int>(fish.SaveBiggest()) { ["fish.pike"] = 60 });
            Assert.Equal(3, copy.Count("fish.trout"));
            Assert.Equal(41, copy.Biggest("fish.trout"));
            Assert.Equal(0, copy.Biggest("fish.pike"));
        }

        [Fact]
        public void SkyBookShowsTheUnseenThenTheLeastSeen()
        {
            var sky = new SkyBook();
            var order = new[] { "sky.moon", "sky.mars", "sky.plough" };
            // With nothing seen yet, Next gives the first item in the order, the moon.
            Assert.True(sky.See(sky.Next(order)));
            Assert.Equal("sky.mars", sky.Next(order));
            sky.See("sky.mars");
            sky.See("sky.plough");
            sky.See("sky.moon");
            sky.See("sky.plough");

            Assert.False(sky.See("sky.mars"));
            // Moon, mars and plough have each been seen twice, so the tie goes to the one that
            // comes first in the order.
            Assert.Equal("sky.moon", sky.Next(order));
            Assert.Null(sky.Next(new string[0]));
            // Total counts distinct sights, not sightings.
            Assert.Equal(3, sky.Total);
        }

        [Fact]
        public void SportsBookKeepsRecordsFactsAndSpeed()
        {
            var sports = new SportsBook();
            sports.Goal();
            sports.Basket();
            Assert.True(sports.Sprint(12f));
            Assert.False(sports.Sprint(12f));
            // A sprint is a record only when it is faster than the best so far; an equal time and
            // NaN are both refused.
            Assert.True(sports.Sprint(11.5f));
            Assert.False(sports.Sprint(float.NaN));

            var copy = new SportsBook();
            copy.Load(sports.Goals, sports.Baskets, sports.BestSprint);
            Assert.Equal(2, copy.NextFact(5));
            Assert.Equal(0, copy.NextFact(3));
            Assert.Equal(-1, copy.NextFact(0));
            Assert.Equal(11.5f, copy.BestSprint);
            // 100 over 12 seconds gives 8.3 after rounding to one place, with 30 as the second
            // value (8.33 times 3.6, rounded); a zero time gives zeros instead of a division.
            Assert.Equal((8.3f, 30), SportsBook.Speed(100f, 12f));
            Assert.Equal((0f, 0), SportsBook.Speed(100f, 0f));
        }
    }
}
