/*
 * Checks the city's placement rules through their results. Skill buildings loaded from inline JSON
 * get plots on the ring roads, and CityRings reports any plot that sits on a road, on the helipad
 * or across the outer ring. The road network is counted by kind, and malformed ring settings are
 * refused. The island squircle and the archipelago are also measured. Each test builds its inputs
 * from JSON strings and reads back only positions, counts and problem messages, so it pins down
 * the numbers the loaders produce from the given settings.
 */
using System;
using System.Linq;
using DralaRia.Content;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class CityTests
    {
        /// <summary>
        /// The shared giver and building records are spliced into the inline catalogues below, so
        /// each test changes only the parts it checks.
        /// </summary>
        const string Giver = "giver:{id:'npc.baker', nameKey:'n', dialogue:'dlg.baker', body:'#aa0000', skin:'#eebb99', hair:'#442200', trousers:'#222266'}";
        const string Building = "{id:'location.bakery', name:'Bakery', nameKey:'place.bakery', skillKey:'skill.maths', group:'maths', angle:18, width:10, height:6, depth:8,"
            + " roof:'gable', wall:'#ffeecc', trim:'#ffffff', roofColor:'#aa3333', accent:'#3366aa', stations:['act.count'], " + Giver + "}";

        [Fact]
        public void SkillBuildingsStandOnTheRingsWithTheirDoorsOnTheRoad()
        {
            // Only keepClear is given, so every other ring setting comes from the loader itself.
            // The helipad circle of radius 6 at (0, 118) is what the onHelipad plot is checked
            // against.
            var rings = CityRings.Load("{version:1, keepClear:[{name:'the helipad', x:0, z:118, radius:6}]}");
            var buildings = SkillBuildingsLoader.Load("{version:1, groups:[{id:'maths', labelKey:'group.maths'}], buildings:[" + Building + "]}");
            // The catalogue's PlotOf takes the bakery's angle and sizes from its record. The
            // rings' PlotOf below takes an angle and two sizes directly.
            Plot plot = buildings.PlotOf(buildings.Find("location.bakery"), rings);
            Plot onHelipad = rings.PlotOf(90, 10, 8);
            // An angle of -40 gives a corner plot, which the asserts below place at (122, -122)
            // with Corner set.
            Plot corner = rings.PlotOf(-40, 10, 10);

            // Z is rounded to three places because the plot lies off the axis. A FacingX of -1
            // turns the door toward falling X, which is why RoadFromDoor lands at X 108, inward of
            // the plot's 117.
            Assert.Equal((117.0, 48.8, -1.0), (plot.X, Math.Round(plot.Z, 3), plot.FacingX));
            Assert.Equal(108.0, rings.RoadFromDoor(plot).X, 3);
            Assert.True(corner.Corner);
            Assert.Equal((122.0, -122.0), (corner.X, corner.Z));
            // Problems takes named plots and returns readable messages that begin with the given
            // name, so an empty result means the bakery plot clashes with nothing.
            Assert.Empty(rings.Problems(new[] { ("bakery", plot) }));
            Assert.Contains("hall stands on the road at (112, 0).", rings.Problems(new[] { ("hall", rings.PlotOf(0, 10, 8)) }));
            Assert.Contains("school stands on the helipad.", rings.Problems(new[] { ("school", onHelipad) }));
            Assert.Contains("tower reaches the outer ring road.", rings.Problems(new[] { ("tower", rings.PlotOf(0, 10, 40)) }));
            // The same building is refused when the catalogue has no version and no groups.
            Assert.Throws<FormatException>(() => SkillBuildingsLoader.Load("{groups:[], buildings:[" + Building + "]}"));
        }

        [Fact]
        public void RoadsAreLaidRingByRingWithLinksBetween()
        {
            var rings = CityRings.Default();
            var roads = rings.Roads();

            // Road pieces are counted per kind: 104 on the inner ring, 144 on the outer ring and
            // 48 on the links between them.
            Assert.Equal(104, roads.Count(r => r.Kind == RoadKind.InnerRing));
            Assert.Equal(144, roads.Count(r => r.Kind == RoadKind.OuterRing));
            Assert.Equal(48, roads.Count(r => r.Kind == RoadKind.Link));
            // The inner-ring piece at (104, 0) is marked as a crossing.
            Assert.True(roads.Single(r => r.Kind == RoadKind.InnerRing && r.X == 104 && r.Z == 0).Crossing);
            // Moving from Z 0 to Z 50 at the same X takes the point off the road.
            Assert.True(rings.OnRoad(124, 0, 0));
            Assert.False(rings.OnRoad(124, 50, 0));
            Assert.True(rings.OnRoad(-146, 30, 0));
            // SouthPavement of the default rings is (0, -149.3).
            Assert.Equal((0.0, -149.3), rings.SouthPavement);
        }

        [Fact]
        public void BadRingsAreRefused()
        {
            // Each input changes a single setting and must be refused on its own.
            Assert.Throws<FormatException>(() => CityRings.Load("{innerRoad:100}"));
            Assert.Throws<FormatException>(() => CityRings.Load("{links:[0, 0]}"));
            Assert.Throws<FormatException>(() => CityRings.Load("{links:[112]}"));
            Assert.Throws<FormatException>(() => CityRings.Load("{cornerAngle:50}"));
            Assert.Throws<FormatException>(() => CityRings.Load("{homeAlong:140}"));
            // Blank text is refused as well, not read as all defaults.
            Assert.Throws<FormatException>(() => CityRings.Load(" "));
        }

        [Fact]
        public void TheIslandIsASquircleAndTheArchipelagoLiesClearOfIt()
        {
            var city = IslandLayout.Load("{version:1, seaRoom:400, seaReach:1200}");
            // PointAt gives the coast point at 45 degrees, and Measure of that point returns the
            // coast value again, so the two agree along the squircle. On this diagonal x comes out
            // at 174.6.
            var (x, z) = IslandLayout.PointAt(45, city.Coast);
            Assert.Equal(city.Coast, IslandLayout.Measure(x, z), 3);
            Assert.Equal(174.6, x, 1);
            // With seaRoom 400 and seaReach 1200 the flying range is 610.
            Assert.Equal(610f, city.FlyingRange);

            const string Keeper = "keeper:{id:'npc.keeper', nameKey:'n', dialogue:'dlg.keeper'}";
            // The archipelago is loaded against the city layout just built, and its two islands
            // are joined by one bridge.
            var islands = ArchipelagoLoader.Load("{version:1, islands:["
                + "{id:'isle.north', nameKey:'n', ring:1, theme:'lighthouse', angle:90, offshore:80, coast:20, " + Keeper + "},"
                + "{id:'isle.west', nameKey:'w', ring:1, theme:'castle', angle:120, offshore:80, coast:20, " + Keeper + "}],"
                + " bridges:[{from:'isle.north', to:'isle.west'}]}", city);
            // An island at angle 90 that lies offshore 80 with coast 20 gets its centre at (0,
            // 316).
            Assert.Equal(0.0, islands.Find("isle.north").Centre.Item1, 3);
            Assert.Equal(316.0, islands.Find("isle.north").Centre.Item2, 3);

            // An island with offshore 0 is refused.
            Assert.Throws<FormatException>(() => ArchipelagoLoader.Load("{islands:[{id:'isle.near', nameKey:'n', ring:1, theme:'reef', angle:0, offshore:0, coast:20, " + Keeper + "}]}", city));
            // A null layout is refused with FormatException rather than a null reference error.
            Assert.Throws<FormatException>(() => ArchipelagoLoader.Load("{islands:[{id:'isle.far', nameKey:'n', ring:1, theme:'reef', angle:0, offshore:80, coast:20, " + Keeper + "}]}", null));
            // A coast of 220 and a worldHalf of 262.5 are each refused by IslandLayout.
            Assert.Throws<FormatException>(() => IslandLayout.Load("{coast:220}"));
            Assert.Throws<FormatException>(() => IslandLayout.Load("{worldHalf:262.5}"));
        }
    }
}
