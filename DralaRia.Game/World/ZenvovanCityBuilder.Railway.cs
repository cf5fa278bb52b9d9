/*
 * Plans the city's railway and then builds it. PlanRailway reads the archipelago's railway data
 * and places a station on each loop island. It threads a Catmull-Rom curve through those stations
 * and can add a straight line from the city's coast to one more island. It then sets the height of
 * each point with TrackHeights, clears the ground along both routes with TakeTrack, and stores
 * everything in _railway. BuildRailway reads that plan to lay track meshes, stations and buffer
 * stops, and starts the trains. The station indices recorded during planning become distances
 * along a RailPath while building, so planning has to run first.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Vehicles;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The city's railway: a loop through a station on each island the archipelago's railway lists,
    /// and a second line from the city out to one more island. Over water the track rises onto a
    /// viaduct on pillars; elsewhere it sits on a bed in the ground.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        private void PlanRailway()
        {
            ArchipelagoRailway railwayData = _archipelago.Railway;
            // With no railway data nothing is planned, and _railway is not assigned here.
            if (railwayData == null)
                return;

            var loop = new List<BuiltIsland>();
            foreach (string id in railwayData.Loop)
            {
                // Every loop island must already be built; if any id has no match, planning stops
                // and _railway is left unassigned.
                BuiltIsland island = _builtIslands.Find(i => i.Data.Id == id);
                if (island == null)
                    return;
                loop.Add(island);
            }

            int count = loop.Count;

            // A first place for each station, on the island's side away from the city.
            var stations = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                // Neighbouring stations are not placed yet, so this first pass aligns each
                // platform across the outward direction (its perpendicular), only to get a rough
                // spot for each island.
                Vector3 outward = -loop[i].ToCity;
                stations[i] = StationSpot(loop[i], outward, new Vector3(-outward.z, 0f, outward.x));
            }

            // Each station is then turned along the line from the one before it to the one after it.
            for (int i = 0; i < count; i++)
            {
                // The indices wrap, so the first station's previous is the last one. When i is
                // past 0, previous already holds its turned spot while next still holds its first
                // one.
                Vector3 next = stations[(i + 1) % count];
                Vector3 previous = stations[(i + count - 1) % count];
                Vector3 along = Flat(next - previous).normalized;
                stations[i] = StationSpot(loop[i], -loop[i].ToCity, along);
            }

            var points = new List<Vector3>();
            var stationFirst = new int[count];
            for (int i = 0; i < count; i++)
            {
                // Points for the stretch starting at station i begin here, so this index is the
                // station's own point on the loop (t = 0 gives exactly here).
                stationFirst[i] = points.Count;
                Vector3 previous = stations[(i + count - 1) % count];
                Vector3 here = stations[i];
                Vector3 next = stations[(i + 1) % count];
                Vector3 beyond = stations[(i + 2) % count];

                // Roughly one point per RailStep of straight distance, but never fewer than 4; a
                // gap ten steps long gets 10 points, and a short gap gets 4.
                int between = Mathf.Max(4, Mathf.CeilToInt(Vector3.Distance(here, next) / RailStep));
                for (int k = 0; k < between; k++)
                {
                    // t runs from 0 up to but not including 1. The next station's point is the
                    // first point of the next stretch, so it is not written twice.
                    float t = k / (float)between;
                    points.Add(CatmullRom(previous, here, next, beyond, t));
                }
            }

            var flat = new HashSet<int>();
            // Each station holds its point and seven either side flat, with the indices wrapping
            // round the loop.
            foreach (int first in stationFirst)
                MarkStation(flat, points, first, loop: true);

            // TrackHeights replaces each point's y, so the points are flat before this call and
            // final after it.
            TrackHeights(points, true, flat);

            // The line out from the city: a straight run from the city's coast to the island the
            // railway names, with a station at each end.
            List<Vector3> line = null;
            BuiltIsland cityLine = _builtIslands.Find(i => i.Data.Id == railwayData.CityLine);
            if (cityLine != null)
            {
                // Walk out across the island until a station's footprint sits on flat ground.
                Vector3 side = cityLine.At(35f, 0.86f);
                // Steps the angle fraction from 0.86 up to just under 0.99 by 0.02. The spot
                // tested is 16 units inland from side along the outward direction. If no spot
                // passes, side keeps the last one tried.
                for (float angleFraction = 0.86f; angleFraction < 0.99f; angleFraction += 0.02f)
                {
                    side = cityLine.At(35f, angleFraction);
                    Vector3 outward = Flat(side).normalized;
                    if (IsFlat(cityLine, side - outward * 16f, outward))
                        break;
                }

                // The line's city end sits 1 unit inside the city island's coast, at the same
                // bearing from the origin as the island end.
                Vector3 centre = OnIsland(
                    Mathf.Atan2(side.z, side.x) * Mathf.Rad2Deg,
                    _island.Coast - 1f);
                // Using segments + 1 points from t = 0 to t = 1, both ends are included exactly,
                // so index 0 is the city end and the last index is the island end.
                int segments = Mathf.CeilToInt(Flat(side - centre).magnitude / RailStep);
                line = new List<Vector3>();
                for (int i = 0; i <= segments; i++)
                    line.Add(Vector3.Lerp(Flat(centre), Flat(side), i / (float)segments));

                var stationsFlat = new HashSet<int>();
                // Both stations on the line sit at its ends, so MarkStation holds 15 points flat
                // on the inward side of each end.
                MarkStation(stationsFlat, line, 0, loop: false);
                MarkStation(stationsFlat, line, line.Count - 1, loop: false);
                TrackHeights(line, false, stationsFlat);
            }

            // LoopStations holds point indices into Loop, one per island in the same order as
            // Islands. Line and LineIsland are null when the railway names no city-line island
            // that was built.
            _railway = new RailwayPlan { Islands = loop, Loop = points, LoopStations = stationFirst, Line = line, LineIsland = cityLine };

            // Clearing happens after TrackHeights, so the ground is cleared around the final
            // positions.
            TakeTrack(points);
            if (line != null)
                TakeTrack(line);
        }

        /// <summary>
        /// Walks outward across the island for the first spot where a station fits on flat ground,
        /// falling back to a spot near the coast.
        /// </summary>
        Vector3 StationSpot(BuiltIsland island, Vector3 outward, Vector3 along)
        {
            // Tries distances from 0.8 up to about 0.98 of the island's Coast in steps of 0.02,
            // moving outward, and keeps the first spot where a platform footprint is flat.
            for (float angleFraction = 0.8f; angleFraction < 0.99f; angleFraction += 0.02f)
            {
                Vector3 candidate = island.Shape.PointAt(island.Centre + outward, island.Coast * angleFraction);
                if (IsFlat(island, candidate, along))
                    return Flat(candidate);
            }

            // The fallback at 0.94 of Coast is returned without a flatness check.
            return Flat(island.Shape.PointAt(island.Centre + outward, island.Coast * 0.94f));
        }

        bool IsFlat(BuiltIsland island, Vector3 spot, Vector3 along)
        {
            // Only the horizontal direction counts. The footprint spans 38 units along it and 6
            // units across, from 1 on one side to 5 on the other.
            along = Flat(along).normalized;
            Vector3 across = new Vector3(-along.z, 0f, along.x);
            // A grid of 20 positions along by 5 across, 100 samples in all. A single sample whose
            // island height is over the threshold makes the spot not flat.
            for (float a = -19f; a <= 19f; a += 2f)
            {
                for (float s = -1f; s <= 5f; s += 1.5f)
                {
                    Vector3 p = spot + along * a + across * s;
                    if (IslandHeight(island, p.x, p.z) > 0.20000002f)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks the points either side of a station that are held flat; at an open end of a line
        /// they all lie on the inner side of it.
        /// </summary>
        static void MarkStation(HashSet<int> flat, List<Vector3> points, int middle, bool loop)
        {
            int count = points.Count;
            // This evaluates to 7, so a station holds 15 consecutive points flat: its middle and 7
            // either side.
            int half = Mathf.CeilToInt(7f);

            if (!loop)
            {
                // At the start of an open line the 15 points run from index 0 forward. At the end
                // they run back from the last index. The clamp keeps indices in range on a line
                // shorter than 15 points, where duplicates simply collapse in the set.
                int start = middle == 0 ? 0 : count - 1 - half * 2;
                for (int i = 0; i <= half * 2; i++)
                    flat.Add(Mathf.Clamp(start + i, 0, count - 1));
                return;
            }

            for (int i = -half; i <= half; i++)
                flat.Add(((middle + i) % count + count) % count);
        }

        /// <summary>
        /// Sets the rail's height along the route: low at stations, raised onto a viaduct over water,
        /// and eased both ways so no stretch climbs steeper than the gradient allows.
        /// </summary>
        void TrackHeights(List<Vector3> points, bool loop, HashSet<int> flat)
        {
            int n = points.Count;
            var ground = new float[n];
            var height = new float[n];
            for (int i = 0; i < n; i++)
            {
                float under = GroundAt(points[i].x, points[i].z);
                // ground is the lowest height the rail may take: RailOnGround above the terrain,
                // and never below RailOnGround even where the terrain dips under it.
                ground[i] = Mathf.Max(RailOnGround, under + RailOnGround);
                // Held station points start at RailOnGround. Points over water deeper than 1.5
                // below zero start at viaduct height, and all others start at their ground height.
                height[i] = flat.Contains(i) ? RailOnGround : under < -1.5f ? RailOnViaduct : ground[i];
            }

            // Each pass clips the heights forward and then backward, so no point can stand more
            // than RailGradient per flat unit above a neighbour. Heights are only ever lowered
            // here. On a loop the indices wrap and a second pass carries the clipping across the
            // seam between the last point and the first.
            for (int pass = 0; pass < (loop ? 2 : 1); pass++)
            {
                for (int i = 1; i < n + (loop ? 1 : 0); i++)
                {
                    int a = i % n;
                    int b = i - 1;
                    // Forward: with the previous point 10 flat units back at RailOnGround, this
                    // point can be no higher than RailOnGround + 10 × RailGradient.
                    height[a] = Mathf.Min(height[a], height[b] + RailGradient * Flat(points[a] - points[b]).magnitude);
                }

                // On a loop this starts at n - 1 and pairs it with point 0, which covers the
                // closing segment in the backward direction too.
                for (int i = n - 2 + (loop ? 1 : 0); i >= 0; i--)
                {
                    int a = (i + 1) % n;
                    int b = i;
                    height[b] = Mathf.Min(height[b], height[a] + RailGradient * Flat(points[a] - points[b]).magnitude);
                }
            }

            float aloft = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                Vector3 p = points[i];
                // The final height never drops below ground, so over high terrain a clipped or
                // held point is lifted back up to ground.
                points[i] = new Vector3(p.x, Mathf.Max(height[i], ground[i]), p.z);
                // Over deep water this measures the gap between the sea and a spot 0.8 below the
                // rail, the underside of the deck as BuildTrack lays it, and keeps the smallest
                // gap. aloft stays at float.MaxValue when there is no deep water, so no warning is
                // logged.
                if (GroundAt(p.x, p.z) < -3.6f)
                    aloft = Mathf.Min(aloft, points[i].y - 0.8f - SeaLevel);
            }

            if (aloft < BoatClearance)
                _context.Log.Warn($"Railway: a viaduct over deep water leaves only {aloft:0.0} m for the boats' masts.");
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            // Uniform Catmull-Rom: it passes through p1 at t = 0 and p2 at t = 1, with p0 and p3
            // shaping the tangents, so the loop runs smoothly through every station.
            return 0.5f * (2f * p1 + (p2 - p0) * t +
                (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>Takes the points and the strips beside them off anything put out at this spot.</summary>
        void TakeTrack(List<Vector3> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                foreach (BuiltIsland island in _builtIslands)
                {
                    // Only islands whose shape measure at the point is within 3 units beyond their
                    // Coast are touched.
                    if (island.Shape.Measure(points[i].x, points[i].z) > island.Coast + 3f)
                        continue;

                    island.Take(points[i], 3.5f);
                    // The next index wraps to the first point after the last one, which matches
                    // the loop's closing segment.
                    Vector3 direction = Flat(points[(i + 1) % points.Count] - points[i]).normalized;
                    // A second clearing sits 3 units to the left of the direction of travel,
                    // widening the cleared strip to that side.
                    island.Take(points[i] + new Vector3(-direction.z, 0f, direction.x) * 3f, 3f);
                }
            }
        }

        void BuildRailway()
        {
            RailwayPlan plan = _railway;
            if (plan == null)
                return;
            // A plan is only stored when railway data existed during planning, so railwayData is
            // used here without a null check.
            ArchipelagoRailway railwayData = _archipelago.Railway;

            Transform group = Shapes.Group("Railway", _root).transform;

            // The loop is one path with the stations part-way round it; the line out to the city is an
            // ordinary end-to-end path of its own.
            var loopPath = new RailPath(plan.Loop, true);
            // loop: true makes the path and the track both include the segment that closes the
            // ring.
            BuildTrack(group, "Loop", plan.Loop, loop: true);

            var stops = new TrainRun.Stop[plan.Islands.Count];
            for (int i = 0; i < plan.Islands.Count; i++)
            {
                BuiltIsland island = plan.Islands[i];
                // This converts the station's point index from planning into a distance along the
                // path.
                float middle = loopPath.AlongAt(plan.LoopStations[i]);
                string name = _context.Text.Get(island.Data.NameKey);

                BuildStation(group, loopPath, middle, name, _context.Text.Get("train.loop"), island.Root);

                // Front is where the train's front halts, 14.3 past the station's middle in the
                // direction of the path.
                stops[i] = new TrainRun.Stop
                {
                    Front = middle + 14.3f,
                    Arrival = _context.Text.Format("train.arrive", name),
                };
            }

            var colours = new[]
            {
                new Color(0.8f, 0.16f, 0.16f), new Color(0.16f, 0.5f, 0.3f),
                new Color(0.18f, 0.35f, 0.75f), new Color(0.55f, 0.25f, 0.6f),
            };

            TrainRun trainRun = null;
            for (int i = 0; i < railwayData.Trains; i++)
            {
                // Colours cycle through the four above, so a fifth train reuses the first colour.
                TrainRun train = BuildTrain(group, "LoopTrain" + i, colours[i % colours.Length], loopPath, stops, railwayData.Speed, railwayData.Stop, 0f);
                if (trainRun == null)
                    trainRun = train;

                // Spread evenly round the loop by the first train's period.
                train.Init(_context, loopPath, stops, _lastCars, _lastSeats, _lastWheels, 0.5f, railwayData.Speed, railwayData.Stop, i * trainRun.Period / railwayData.Trains);
            }

            if (plan.Line == null)
                return;

            var linePath = new RailPath(plan.Line, false);
            BuildTrack(group, "CityLine", plan.Line, loop: false);

            string cityName = _context.Text.Get("train.station_city");
            string islandName = _context.Text.Get(plan.LineIsland.Data.NameKey);
            // The city station's middle sits 16 along the line from its city end, and its stop
            // below at 30.3 is that middle plus the same 14.3.
            float cityMiddle = 16f;
            var cityStation = BuildStation(group, linePath, cityMiddle, cityName, _context.Text.Get("train.to_islands"), group);
            // Keeps the city station's world position in _cityStationAt.
            _cityStationAt = cityStation.position;
            GateBoard(cityStation, new Vector3(1.25f, 0.55f, 10f), Quaternion.Euler(0f, 90f, 0f), TrainGate, Array.Empty<GameObject>());

            // The island station mirrors the city one: its middle is 16 short of the far end, so
            // its stop lands 1.7 before the end of the line.
            float islandMiddle = linePath.Length - 15f - 1f;
            BuildStation(group, linePath, islandMiddle, islandName, _context.Text.Get("train.to_city"), plan.LineIsland.Root);

            var lineStop = new TrainRun.Stop[]
            {
                new TrainRun.Stop
                {
                    Front = 30.3f,
                    Arrival = _context.Text.Get("train.arrive_city"),
                },
                new TrainRun.Stop
                {
                    Front = islandMiddle + 14.3f,
                    Arrival = _context.Text.Format("train.arrive", islandName),
                },
            };

            TrainRun line = BuildTrain(group, "CityTrain", new Color(0.95f, 0.6f, 0.15f), linePath, lineStop, railwayData.Speed, railwayData.Stop, 0f);
            line.Init(_context, linePath, lineStop, _lastCars, _lastSeats, _lastWheels, 0.5f, railwayData.Speed, railwayData.Stop, 0f);

            // This runs after the city train is built, so _lastSeats holds whatever it holds at
            // that point. The predicate selects seats whose flat distance from the origin is
            // beyond CityGateRadius.
            GateSeats(_lastSeats, TrainGate, at => Flat(at).magnitude > CityGateRadius);

            _context.Log.Info($"Railway: a loop of {loopPath.Length:0} m round {plan.Islands.Count} islands, {railwayData.Trains} trains, and a line of {linePath.Length:0} m from the city.");
        }

        /// <summary>
        /// Lays the track: a solid bed where it runs close to the ground, a viaduct on pillars where it
        /// is raised, and ties and rails along all of it, built in chunks of a few hundred boxes.
        /// </summary>
        void BuildTrack(Transform parent, string name, List<Vector3> points, bool loop)
        {
            var rails = new MeshBoxes();
            var viaduct = new MeshBoxes();
            var iron = new MeshBoxes();
            var ballast = new MeshBoxes();
            // An open line has one segment fewer than it has points, and a loop's last segment
            // joins the last point back to the first.
            int segments = loop ? points.Count : points.Count - 1;

            // Carried across segments so ties stay evenly spaced over the joins.
            float sinceTie = 0f;
            const float TieSpacing = 1.1f;

            // How far the viaduct has run since its last pillar; the first comes half a span in.
            float sinceStrut = 7f;

            int chunk = 0;
            for (int segment = 0; segment < segments; segment++)
            {
                Vector3 a = points[segment];
                Vector3 b = points[(segment + 1) % points.Count];
                Vector3 delta = b - a;
                float length = delta.magnitude;
                // Near-zero segments are skipped before LookRotation, and they place no ties.
                if (length < 0.01f)
                    continue;

                Quaternion rotation = Quaternion.LookRotation(delta / length, Vector3.up);
                Vector3 middle = (a + b) / 2f;
                float ground = GroundAt(middle.x, middle.z);

                // Within 1.2 of the ground the track gets a solid bed instead of a viaduct.
                if (middle.y - ground < 1.2f)
                {
                    // The bed reaches 0.2 below the terrain or 0.5 below the rail, whichever is
                    // lower. With the rail at 1.0 and ground at 0.8, the foundation is 0.5 and the
                    // bed box is 0.42 tall, centred at 0.71.
                    float foundation = Mathf.Min(ground - 0.2f, middle.y - 0.5f);
                    float under = (middle.y - 0.08f + foundation) / 2f;
                    rails.Box(new Vector3(middle.x, under, middle.z), rotation,
                        new Vector3(TubeHeight, middle.y - 0.08f - foundation, length + 0.1f));
                }
                else
                {
                    // The deck is 7 wide and 0.7 thick, centred 0.45 under the rail. Two parapets
                    // stand at 3.35 either side of the centre.
                    viaduct.Box(middle + rotation * new Vector3(0f, -0.45f, 0f), rotation,
                        new Vector3(7f, 0.7f, length + 0.06f));
                    for (int side = -1; side <= 1; side += 2)
                        viaduct.Box(middle + rotation * new Vector3(side * 3.35f, 0.35f, 0f), rotation,
                            new Vector3(0.3f, 0.9f, length + 0.06f));

                    // A pillar every so often, from a cap just under the deck down past the sea floor.
                    sinceStrut += length;
                    // A pillar is placed once the viaduct's run since the last one reaches
                    // SecretClearOfBoats.
                    if (sinceStrut >= SecretClearOfBoats)
                    {
                        sinceStrut = 0f;
                        float top = middle.y - 0.8f;
                        float bottom = Mathf.Min(ground, SeaFloorY) - 0.2f;
                        // Only the yaw is kept, so pillars stand upright even where the deck
                        // slopes.
                        var strut = Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
                        viaduct.Box(new Vector3(middle.x, (top + bottom) / 2f, middle.z), strut,
                            new Vector3(5f, top - bottom, 2f));
                        viaduct.Box(new Vector3(middle.x, top - 0.2f, middle.z), strut,
                            new Vector3(6.4f, 0.4f, 2.8f));
                    }

                }

                // Places one tie each time the carried distance passes another 1.1. With 0.5
                // carried into a 2-long segment, ties land 0.6 and 1.7 along it, and 0.3 is
                // carried on.
                for (sinceTie += length; sinceTie >= TieSpacing; sinceTie -= TieSpacing)
                {
                    float along = 1f - (sinceTie - TieSpacing) / length; // 0..1 along this segment
                    Vector3 tie = Vector3.Lerp(a, b, Mathf.Clamp01(along));
                    ballast.Box(tie + rotation * new Vector3(0f, -0.03f, 0f), rotation,
                        new Vector3(2.5f, 0.12f, 0.3f));
                }

                for (int side = -1; side <= 1; side += 2)
                    iron.Box(middle + rotation * new Vector3(side * 0.72f, 0.09f, 0f), rotation,
                        new Vector3(0.1f, 0.14f, length + 0.04f));

                // The boxes are flushed into a new chunk once they pass 600 in total, and again at
                // the last segment, after which all four sets start empty.
                if (rails.Count + viaduct.Count + ballast.Count + iron.Count > 600
                    || segment == segments - 1)
                {
                    var part = Shapes.Group(name + "_" + chunk++, parent).transform;
                    var meshes = MeshBoxes.Build("Track", viaduct, rails);
                    var structure = new GameObject("Structure");
                    structure.transform.SetParent(part, false);
                    structure.AddComponent<MeshFilter>().sharedMesh = meshes;
                    structure.AddComponent<MeshRenderer>().sharedMaterials = new Material[]
                    {
                        _palette.Get(new Color(0.74f, 0.66f, 0.56f), false),
                        _palette.Get(new Color(0.52f, 0.48f, 0.45f), false),
                    };
                    // Only the bed and viaduct mesh gets a collider; ties and rails are visual.
                    structure.AddComponent<MeshCollider>().sharedMesh = meshes;

                    var rail = new GameObject("Rails");
                    rail.transform.SetParent(part, false);
                    rail.AddComponent<MeshFilter>().sharedMesh = MeshBoxes.Build("Rails", ballast, iron);
                    rail.AddComponent<MeshRenderer>().sharedMaterials = new Material[]
                    {
                        _palette.Get(new Color(0.42f, 0.28f, 0.17f), false),
                        _palette.Get(new Color(0.55f, 0.57f, 0.62f), false),
                    };

                    rails = new MeshBoxes();
                    viaduct = new MeshBoxes();
                    ballast = new MeshBoxes();
                    iron = new MeshBoxes();
                }
            }
            // Open-ended ends get a buffer stop; a loop's track ends at the same point it begins.
            if (loop)
                return;

            var buffer = _palette.Get(new Color(0.85f, 0.15f, 0.15f), false);
            for (int end = 0; end < 2; end++)
            {
                Vector3 at = end == 0 ? points[0] : points[points.Count - 1];
                // The direction points from each end back into the track, so each buffer faces
                // along the line it stops.
                Vector3 direction = (end == 0 ? points[1] - points[0] : points[points.Count - 2] - points[points.Count - 1]).normalized;
                var stop = Shapes.Group("Buffer", parent, at, Quaternion.LookRotation(Flat(direction))).transform;

                Shapes.Solid(PrimitiveType.Cube, "Beam", stop, new Vector3(0f, 0.9f, -0.3f), new Vector3(2.8f, 0.5f, 0.5f), buffer);
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Post", stop, new Vector3(side * 0.72f, 0.45f, -0.5f), new Vector3(0.3f, 0.9f, 0.3f), _palette.Get(GreyboxPalette.Dark, false));
                    Shapes.Visual(PrimitiveType.Cylinder, "Pad", stop, new Vector3(side * 0.8f, 0.9f, 0f), new Vector3(0.4f, 0.12f, 0.4f), _palette.Get(GreyboxPalette.Dark, false), Quaternion.Euler(90f, 0f, 0f));
                }
            }
        }

        Transform BuildStation(Transform group, RailPath path, float middle, string name, string line, Transform owner)
        {
            // The platform sits PlatformAside to the left of the track. Its rotation faces against
            // the path's direction, so local z runs backward along the line.
            Vector3 at = path.At(middle);
            Vector3 forward = Flat(path.Direction(middle)).normalized;
            Vector3 left = new Vector3(-forward.z, 0f, forward.x);

            // Parented to the island it serves, so it comes and goes with that island; otherwise to
            // the railway's group.
            var station = Shapes.Group("Station_" + name, owner != null ? owner : group).transform;
            station.SetPositionAndRotation(at + left * PlatformAside, Quaternion.LookRotation(-forward));

            float top = PlatformRise;
            var concrete = _palette.Get(new Color(0.85f, 0.8f, 0.7f), false);
            var stripe = _palette.Get(new Color(0.98f, 0.85f, 0.2f), false);
            var dark = _palette.Get(GreyboxPalette.Dark, false);
            var red = _palette.Get(new Color(0.75f, 0.2f, 0.18f), false);
            var wood = _palette.Get(GreyboxPalette.Wood, false);

            // A platform has to reach the ground underneath it or it comes out as a floating tray.
            float drop = 0f;
            // Samples the ground every 3 units over the 30 units centred on the station. drop is
            // the lowest ground relative to the rail, and never above zero.
            for (float f = -15f; f <= 15f; f += 3f)
            {
                Vector3 end = station.TransformPoint(new Vector3(0f, 0f, f));
                drop = Mathf.Min(drop, GroundAt(end.x, end.z) - at.y);
            }
            // The platform's base goes 0.3 below that lowest ground, so its box reaches into the
            // terrain.
            float bottom = drop - 0.3f;

            Shapes.Solid(PrimitiveType.Cube, "Platform", station, new Vector3(0f, (top + bottom) / 2f, 0f), new Vector3(PlatformWidth, top - bottom, PlatformLength), concrete);
            Shapes.Visual(PrimitiveType.Cube, "Edge", station, new Vector3(-1.25f, top + 0.005f, 0f), new Vector3(0.3f, 0.01f, PlatformLength), stripe);

            for (int end = -1; end <= 1; end += 2)
            {
                // The ground is checked 18.5 beyond each end, measured against the rail's height,
                // to choose between a ramp and a railing.
                Vector3 edge = station.TransformPoint(new Vector3(0f, 0f, end * 18.5f));
                float outside = GroundAt(edge.x, edge.z) - at.y;

                if (outside > SeaLevel)
                {
                    // A concrete ramp down to the land beyond this end, shallow enough to walk.
                    float rise = top - outside;
                    // The run is 3.5 times the rise, and at least 2. A rise of 1 gives a run of
                    // 3.5, a slope of about 16° and a ramp about 3.64 long.
                    float run = Mathf.Max(2f, rise * 3.5f);
                    float slope = Mathf.Atan2(rise, run) * Mathf.Rad2Deg;
                    float length = Mathf.Sqrt(rise * rise + run * run);
                    Shapes.Solid(PrimitiveType.Cube, "Ramp", station, new Vector3(0f, (top + outside) / 2f - RailGradient, end * (15f + run / 2f - 0.05f)),
                        new Vector3(PlatformWidth, JettyDeck, length), concrete,
                        Quaternion.Euler(end * slope, 0f, 0f));
                }
                else
                {
                    // Where the ground beyond is not above SeaLevel, the end gets a railing on two
                    // posts.
                    Shapes.Solid(PrimitiveType.Cube, "EndRail", station, new Vector3(0f, top + 0.5f, end * 14.9f), new Vector3(PlatformWidth, 0.12f, 0.12f), dark);
                    for (int side = -1; side <= 1; side += 2)
                        Shapes.Solid(PrimitiveType.Cube, "EndPost", station, new Vector3(side * 1.4f, top + JettyDeck, end * 14.9f), new Vector3(0.12f, 0.5f, 0.12f), dark);
                }
            }

            // A ramp off the back of the platform, where the ground behind it lies below the deck but
            // above the sea.
            Vector3 back = station.TransformPoint(new Vector3(4f, 0f, 0f));
            float backFootprint = GroundAt(back.x, back.z) - at.y;
            // A back ramp is only added when the ground behind lies above SeaLevel and below the
            // platform's top.
            if (backFootprint > SeaLevel && backFootprint < top)
            {
                float rise = top - backFootprint;
                float run = Mathf.Max(2f, rise * 3.5f);
                Shapes.Solid(PrimitiveType.Cube, "BackRamp", station,
                    new Vector3(1.5f + run / 2f - 0.05f, (top + backFootprint) / 2f - RailGradient, 0f),
                    new Vector3(Mathf.Sqrt(rise * rise + run * run), JettyDeck, 4f), concrete,
                    Quaternion.Euler(0f, 0f, -Mathf.Atan2(rise, run) * Mathf.Rad2Deg));
            }
            // Four roof posts, at -6, -2, 2 and 6 along the platform.
            for (float post = -6f; post <= 6f; post += 4f)
                Shapes.Solid(PrimitiveType.Cylinder, "Post", station, new Vector3(1.2f, top + 1.6f, post), new Vector3(0.22f, 1.6f, 0.22f), dark);
            Shapes.Bevel("Roof", station, new Vector3(0.1f, top + 3.3f, 0f), new Vector3(3.8f, 0.2f, SecretClearOfBoats), 0.05f, red, true,
                Quaternion.Euler(0f, 0f, -6f));

            // A bench under the roof.
            Shapes.Bevel("BenchSeat", station, new Vector3(0.7f, top + 0.45f, 3f), new Vector3(0.5f, 0.1f, 2.2f), 0.03f, wood, true);
            Shapes.Bevel("BenchBack", station, new Vector3(0.95f, top + 0.8f, 3f), new Vector3(0.08f, 0.5f, 2.2f), 0.03f, wood, true);
            for (int leg = -1; leg <= 1; leg += 2)
                Shapes.Solid(PrimitiveType.Cube, "BenchLeg", station, new Vector3(0.7f, top + 0.2f, 3f + leg * 0.9f), new Vector3(0.4f, 0.4f, 0.08f), dark);

            Shapes.Visual(PrimitiveType.Sphere, "Lamp", station, new Vector3(0.3f, top + 3.05f, -4f), Vector3.one * 0.4f, _palette.Get(new Color(1f, 0.9f, 0.6f), true));

            // The nameboard hangs under the roof, turned to face the track.
            var boardGroup = Shapes.Group("NameBoard", station, new Vector3(0f, top + 2.55f, -1f), Quaternion.Euler(0f, 90f, 0f)).transform;
            Shapes.Bevel("Board", boardGroup, Vector3.zero, new Vector3(5.6f, 0.95f, 0.12f), 0.04f, _palette.Get(new Color(0.14f, 0.24f, 0.45f), false), false);
            for (int chain = -1; chain <= 1; chain += 2)
                Shapes.Visual(PrimitiveType.Cube, "Hanger", boardGroup, new Vector3(chain * 2.2f, 0.62f, 0f), new Vector3(0.06f, 0.35f, 0.06f), dark);
            var nameColour = Color.white;
            var nameRim = new Color(0.75f, 0.78f, 0.85f);
            // Each text is extruded twice, one copy on each face of the board, so it reads from
            // both sides.
            Shapes.ExtrudedLabel(name, boardGroup, new Vector3(0f, 0.08f, 0.08f), 0.42f, nameColour, nameRim, 0.03f, _context.Fonts.Heavy, facesPositiveZ: true);
            Shapes.ExtrudedLabel(name, boardGroup, new Vector3(0f, 0.08f, -0.08f), 0.42f, nameColour, nameRim, 0.03f, _context.Fonts.Heavy, facesPositiveZ: false);
            Shapes.ExtrudedLabel(line, boardGroup, new Vector3(0f, -0.3f, 0.08f), 0.2f, stripe.color, nameRim, 0.02f, _context.Fonts.Heavy, facesPositiveZ: true);
            Shapes.ExtrudedLabel(line, boardGroup, new Vector3(0f, -0.3f, -0.08f), 0.2f, stripe.color, nameRim, 0.02f, _context.Fonts.Heavy, facesPositiveZ: false);

            // The finished station is passed whole to Batching.Combine. The caller gets its
            // transform back to place a gate board and record the city station's position.
            Batching.Combine(station.gameObject);
            return station;
        }
    }
}
