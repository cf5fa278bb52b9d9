/*
 * Checks the plain rules behind world tasks, called directly on data with no game running.
 * WorldTaskKinds.Problem validates a task step per kind and returns null or a message; the
 * per-kind helpers score balance, piano, target, pizza, compass and letter play; TaskEase scales a
 * task by the child's trend. It also covers collection shelves and their nudges, how a minigame's
 * place is found, and the loading of time trips and era worlds, whose loader checks its worlds
 * against the trips.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class WorldTests
    {
        [Fact]
        public void WorldTasksAreCheckedAndPlayedByTheirRules()
        {
            // Weights 2 and 3 can make 5, so there is no problem and null comes back.
            Assert.Null(WorldTaskKinds.Problem(new TaskStep { Kind = "balance", Target = 5, Weights = { 2, 3 } }));
            Assert.True(BalanceRules.Level(5, 0, 5));
            Assert.Equal(6f, BalanceRules.Tilt(5, 1, 8));

            // Letters map to steps: C, E and G give 0, 2 and 4, and lower-case c, one octave up,
            // gives 7.
            int[] tune = PianoRules.Parse("CEGc");
            Assert.Equal(new[] { 0, 2, 4, 7 }, tune);
            Assert.Equal((1, 0, 1), (PianoRules.Step(tune, 0, 0), PianoRules.Step(tune, 1, 4), PianoRules.Step(tune, 2, 0)));

            // With panels 5 and 7, 17 = 5 + 5 + 7, so three throws is the fewest.
            Assert.Equal(3, TargetRules.FewestThrows(17, new[] { 5, 7 }));
            Assert.Equal(((9, false), (0, true)), (TargetRules.Hit(4, 5, 10), TargetRules.Hit(8, 5, 10)));
            // Three quarters of 4 slices is 3.
            Assert.Equal(3, PizzaRules.Needed(4, "3/4"));
            // N3 then S4 leaves y at 3 − 4 = −1, and E2 gives x = 2.
            Assert.Equal((2, -1), CompassRules.End("N3 E2 S4"));
            // Spellable trims the spaces and upper-cases the word.
            Assert.Equal("GATO", LetterRules.Spellable(" gato "));
            Assert.True(LetterRules.Spelled("GATO", new[] { 'G', 'A', 'T', 'O' }));

            // The three letters of SOL plus 2 extra letters drawn from the alphabet make 5 cubes;
            // the seeded Random shuffles them, so the first three do not spell SOL in order.
            var cubes = LetterRules.Cubes("SOL", 2, "ABCDEFGHIJKLMNOPQRSTUVWXYZ", new Random(4));
            // 3 letters of the word plus 2 extra letters.
            Assert.Equal(5, cubes.Count);
            Assert.NotEqual("SOL", new string(cubes.GetRange(0, 3).ToArray()));
        }

        [Fact]
        public void EveryTaskKindRefusesWhatCannotBePlayed()
        {
            // Any sum or difference of 2 and 4 is even, so an odd target of 5 can never be
            // levelled.
            Assert.Equal("no way to level it with those weights", WorldTaskKinds.Problem(new TaskStep { Kind = "balance", Target = 5, Weights = { 2, 4 } }));
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "piano", Notes = "CDX" }));
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "truck", Crates = 13 }));
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "letters" }));
            // A quarter of 6 slices is 1.5, not a whole number of slices, so the share is refused.
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "pizza", Slices = 6, Share = "1/4" }));
            // Two panels worth the same points are refused before the target is checked.
            Assert.Equal("every panel has its own points", WorldTaskKinds.Problem(new TaskStep { Kind = "target", Target = 10, Values = { 5, 5 } }));
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "target", Target = 5, Values = { 5, 7 } }));
            // N2 then S2 ends back at the start, and that route is refused.
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "compass", Route = "N2 S2" }));
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "compass", Route = "N4" }));
            // An unknown kind is always reported as a problem.
            Assert.NotNull(WorldTaskKinds.Problem(new TaskStep { Kind = "swim" }));
        }

        [Fact]
        public void TasksEaseWithTheChildsTrend()
        {
            var target = new TaskStep { Kind = "target", Target = 17, Values = { 5, 7 } };
            // The expected values pin the scaling: a trend of −1 lowers target 17 to 10 and +1
            // raises it to 22, both still reachable with panels 5 and 7.
            Assert.Equal(10, TaskEase.Adapt(target, -1).Target);
            Assert.Equal(22, TaskEase.Adapt(target, 1).Target);
            // A trend of 3 raises 5 crates to 7.
            Assert.Equal(7, TaskEase.Adapt(new TaskStep { Kind = "truck", Crates = 5 }, 3).Crates);
            // An easier piano task drops the last note of the tune.
            Assert.Equal("CDE", TaskEase.Adapt(new TaskStep { Kind = "piano", Notes = "CDEF" }, -1).Notes);
            // A zero trend returns the same object, not a copy.
            Assert.Same(target, TaskEase.Adapt(target, 0));
            // Going by these cases, rising trends give 1, a falling one gives −1, and an empty
            // list gives 0.
            Assert.Equal((1, -1, 0), (TaskEase.FromTrends(new[] { 1, 2 }), TaskEase.FromTrends(new[] { 1, -1 }), TaskEase.FromTrends(new int[0])));
        }

        [Fact]
        public void CollectionShelvesCountAndNudge()
        {
            var shelf = new CollectionShelf { Id = "fish" };
            shelf.Add("fish.carp", "n", true);
            // Adding carp again, now with false, adds no row and does not clear ownership.
            shelf.Add("fish.carp", "n", false);
            shelf.Add("fish.pike", "n", false, placeKey: "place.lake");
            shelf.Add("fish.trout", "n", true);

            // Three distinct items; carp and trout are owned, pike is missing.
            Assert.Equal((3, 2, 1), (shelf.Total, shelf.Owned, shelf.Missing));
            // Pike carries a place key, so the shelf has places; one item missing means one to go.
            Assert.True(shelf.HasPlaces && CollectionNudges.OneToGo(shelf));
            // Going from 2 missing to 1 is a nudge; with no earlier count there is nothing to
            // compare, so no nudge.
            Assert.Equal((true, false), (CollectionNudges.JustReachedOne(2, 1), CollectionNudges.JustReachedOne(null, 1)));
            // With 80 coins, a at 50 is already affordable; b at 90 is the cheapest item out of
            // reach, 10 coins short, ahead of d at 95 and c at 200.
            Assert.Equal(10, CollectionNudges.CoinsShort(80, new[] { ("a", 50), ("b", 90), ("c", 200), ("d", 95) }, out var closest));
            Assert.Equal("b", closest);
            // Pages rounds up (10 items at 4 a page is 3) and never returns fewer than 1, even for
            // no items.
            Assert.Equal((3, 1), (CollectionNudges.Pages(10, 4), CollectionNudges.Pages(0, 4)));

            var missions = new BuildingMissionCatalog { Buildings = { new MissionBuilding { ActivityPrefix = "activity.garage", Place = "place.garage" } } };
            // With no place given, the mission building whose ActivityPrefix starts the activity
            // id supplies the place.
            Assert.Equal("place.garage", MinigamePlaces.Of("activity.garage_gears", null, missions));
            // A place given by the caller wins over the building catalog.
            Assert.Equal("place.school", MinigamePlaces.Of("activity.garage_gears", "place.school", missions));
            // This west activity, with no catalog at all, maps to WestPlace.
            Assert.Equal(MinigamePlaces.WestPlace, MinigamePlaces.Of("activity.west_lasso", null, null));
        }

        [Fact]
        public void TimeTripsLandInTheirYearsAndEraWorldsAreBuiltForThem()
        {
            // ID, YEAR and WORLD are placeholders that the Trips helper replaces for each trip.
            const string Trip = "{id:'trip.ID', year:YEAR, world:'WORLD', placeKey:'p', eventKey:'e', storyKey:'s'}";
            string Trips(params (string Id, int Year, string World)[] trips) => "{version:1, trips:[" + string.Join(",",
                Array.ConvertAll(trips, t => Trip.Replace("ID", t.Id).Replace("YEAR", t.Year.ToString()).Replace("WORLD", t.World))) + "]}";
            var trips = TimeTripsLoader.Load(Trips(("moon", 1969, "present"), ("rome", -44, "rome"), ("rex", -10065, "dinos")));
            const string Guide = "guide:{id:'npc.guide', nameKey:'n', dialogue:'dlg.guide'}";
            var worlds = EraWorldLoader.Load("{version:1, worlds:[{id:'rome', nameKey:'n', theme:'rome', slot:0, homeYear:-44, " + Guide + "},"
                + " {id:'dinos', nameKey:'n', theme:'dinosaurs', slot:1, homeYear:-10065, " + Guide + "}]}", trips);

            // Trips come out sorted by year, oldest first, whatever order they were loaded in.
            Assert.Equal(new[] { -10065, -44, 1969 }, System.Linq.Enumerable.Select(trips.Trips, t => t.Year));
            Assert.Equal("rome", trips.ForYear(-44).World);
            Assert.True(trips.ForYear(-44).BeforeChrist && trips.ForYear(-10065).MillionsAgo);
            // Years at −10000 and below stand for millions of years ago: −10065 is 65 million, and
            // Compose(65, MillionsAgo) turns it back into −10065.
            Assert.Equal(new[] { "00", "65" }, TimeYears.Pairs(-10065));
            // Label passes the era key and number to the callback: negative years get the BC key,
            // years in the millions-ago range get the MA key, and later years are written plainly.
            Assert.Equal(("time.year.bc 44", "time.year.ma 65", "1969"), (Label(-44), Label(-10065), Label(1969)));
            // Year 0 after Christ composes to 0, even though a trip set in year 0 is refused
            // below.
            Assert.Equal((-10065, 0), (TimeYears.Compose(65, TimeEra.MillionsAgo), TimeYears.Compose(0, TimeEra.AfterChrist)));
            Assert.Equal("location.era.dinos", worlds.Find("dinos").LocationId);

            // A trip in year 0 is refused.
            Assert.Throws<FormatException>(() => TimeTripsLoader.Load(Trips(("none", 0, "present"))));
            // Two trips in the same year are refused.
            Assert.Throws<FormatException>(() => TimeTripsLoader.Load(Trips(("a", 1969, "present"), ("b", 1969, "present"))));
            // An empty trip list is refused.
            Assert.Throws<FormatException>(() => TimeTripsLoader.Load("{trips:[]}"));
            // A world's homeYear must match a trip for that world: 1969 belongs to a 'present'
            // trip, so the rome world is refused.
            Assert.Throws<FormatException>(() => EraWorldLoader.Load("{worlds:[{id:'rome', nameKey:'n', theme:'rome', slot:0, homeYear:1969, " + Guide + "}]}", trips));
            // The id 'present' cannot be an era world, and with no trips the load is refused.
            Assert.Throws<FormatException>(() => EraWorldLoader.Load("{worlds:[{id:'present', nameKey:'n', theme:'rome', slot:0, " + Guide + "}]}", null));
        }

        /// <summary>
        /// Writes a label as 'key value', so the asserts can see which key and number Label chose.
        /// </summary>
        static string Label(int year) => TimeYears.Label(year, (key, value) => key + " " + value);
    }
}
