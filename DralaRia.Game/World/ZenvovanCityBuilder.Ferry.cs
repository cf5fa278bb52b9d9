/*
 * Plans and builds a looping ferry round between archipelago islands, and separately lays a water
 * area with a bed and a swelling surface. PlanFerry must run first: it resolves the spec's loop
 * into built islands, places a pier root beside each railway station or on the coast, walks each
 * pier out to a shared distance at sea, and smooths the boat stops into a closed Catmull-Rom round
 * stored in _ferry. BuildFerry reads only _ferry, so it does nothing without a plan. It builds a
 * pier per stop through FerryPier, and starts the boats spaced evenly in time around the round.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// The bed is one unit thick and centred at -depth - 0.5, so its top sits exactly at -depth
        /// (depth 3 gives a centre at -3.5 and a top at -3); the thin surface is visual only and
        /// gets a SeaSwell seeded from the area's centre x.
        /// </summary>
        private void EraWater(Transform root, Rect area, float depth)
        {
            var water = Shapes.Group("Water", root, new Vector3(area.center.x, 0f, area.center.y), null).transform;
            SurfaceMarker.Mark(water.gameObject, SurfaceKind.Water);

            Shapes.Solid(PrimitiveType.Cube, "Bed", water, new Vector3(0f, -depth - 0.5f, 0f),
                new Vector3(area.width, 1f, area.height), _palette.Get(new Color(0.6f, 0.52f, 0.38f)), null);

            Shapes.Visual(PrimitiveType.Cube, "Surface", water, new Vector3(0f, EraWaterSurface, 0f),
                new Vector3(area.width, 0.04f, area.height), _palette.Get(new Color(0.25f, 0.55f, 0.75f)), null)
                .AddComponent<SeaSwell>().Init(0.04f, 0.8f, area.center.x * 0.1f);
        }

        private void PlanFerry()
        {
            var spec = _archipelago.Ferry;
            // With no ferry spec no plan is stored, and BuildFerry then returns at once.
            if (spec == null)
            {
                return;
            }
            var built = new List<BuiltIsland>();
            foreach (var id in spec.Loop)
            {
                var isle = _builtIslands.Find(i => i.Data.Id == id);
                if (isle == null)
                {
                    // One loop id without a built island abandons the whole plan, not just that
                    // stop.
                    return;
                }
                built.Add(isle);
            }

            // Pier-ring islands give the smallest measure, the rest the largest, and the sea line
            // lies 4 past their midpoint: pier-ring islands at 120 and 140 with others at 80 and
            // 90 give (120 + 90) / 2 + 4 = 109. If every island shares one ring, outermost stays 0
            // and atSea is half the innermost plus 4.
            int pier = MostCommonRing(built);
            float innermost = float.MaxValue, outermost = 0f;
            foreach (var isle in built)
            {
                float along = (float)IslandLayout.Measure(isle.Centre.x, isle.Centre.z);
                if (isle.Data.Ring == pier)
                {
                    innermost = Mathf.Min(innermost, along);
                }
                else
                {
                    outermost = Mathf.Max(outermost, along);
                }
            }
            float atSea = (innermost + outermost) / 2f + 4f;

            int count = built.Count;
            var roots = new Vector3[count];
            var boats = new Vector3[count];
            var onLeft = new bool[count];
            // Without a railway, body is -1 for every island, so path is never read.
            var path = _railway != null ? new RailPath(_railway.Loop, true) : null;
            for (int i = 0; i < count; i++)
            {
                var isle = built[i];
                int body = _railway != null ? _railway.Islands.IndexOf(isle) : -1;

                const float HalfBehind = 22f;
                Vector3 root;
                Vector3 towards;
                // Station islands root their pier 22 along the loop past the station and 6.5 to
                // the perpendicular (ahead (0,0,1) gives towards (1,0,0)); the others root on the
                // coast and point toward the world origin.
                if (body >= 0)
                {
                    float along = path.AlongAt(_railway.LoopStations[body]) + HalfBehind;
                    Vector3 ahead = Flat(path.Direction(along)).normalized;
                    towards = new Vector3(ahead.z, 0f, -ahead.x);
                    root = Flat(path.At(along)) + towards * 6.5f;
                    onLeft[i] = true;
                }
                else
                {
                    root = Flat(isle.Shape.PointAt(isle.Centre + isle.Towards(PlatformLength), isle.Coast - 2f));
                    towards = -root.normalized;
                }

                // Step outward until the pier reaches the round.
                var shore = root;
                // Station piers walk until the measure rises to atSea - FerryAlongside, the others
                // until it falls to atSea + FerryAlongside; the walk stops after 300 half-unit
                // steps (150 units) even if the line is not reached, and the boat point sits
                // FerryAlongside beyond the pier's end.
                for (int step = 0; step < 300; step++)
                {
                    float along = (float)IslandLayout.Measure(shore.x, shore.z);
                    if (onLeft[i] ? along >= atSea - FerryAlongside : along <= atSea + FerryAlongside)
                    {
                        break;
                    }
                    shore += towards * 0.5f;
                }
                roots[i] = root;
                boats[i] = shore + towards * FerryAlongside;
            }

            var round = new List<Vector3>();
            var roundStops = new int[count];
            var rawPoints = new List<Vector3>();
            var preAt = new int[count];
            // Each boat point goes in, and if the angle to the next boat, wrapped into 0 to 360,
            // exceeds PitchLength, a midpoint on the atSea line is added between them: boats at 10
            // and 100 degrees add one at 55 degrees when PitchLength is under 90. preAt keeps each
            // boat's raw index.
            for (int i = 0; i < count; i++)
            {
                preAt[i] = rawPoints.Count;
                rawPoints.Add(boats[i]);
                float fromAngle = Mathf.Atan2(boats[i].z, boats[i].x) * Mathf.Rad2Deg;
                float toAngle = Mathf.Repeat(
                    Mathf.Atan2(boats[(i + 1) % count].z, boats[(i + 1) % count].x) * Mathf.Rad2Deg - fromAngle, 360f);
                if (toAngle <= PitchLength)
                {
                    continue;
                }
                var (bx, bz) = IslandLayout.PointAt(fromAngle + toAngle / 2f, atSea);
                rawPoints.Add(new Vector3((float)bx, 0f, (float)bz));
            }
            int rawCount = rawPoints.Count;
            // Each raw segment is sampled from its neighbours with wrapped indices, so the round
            // closes; a 20-unit segment gives max(4, ceil(6.67)) = 7 samples. A stop's round index
            // is its segment's first sample, where the spline passes through the boat point
            // itself.
            for (int raw = 0; raw < rawCount; raw++)
            {
                for (int i = 0; i < count; i++)
                {
                    if (preAt[i] == raw)
                    {
                        roundStops[i] = round.Count;
                    }
                }
                var beforePoint = rawPoints[(raw + rawCount - 1) % rawCount];
                var startPoint = rawPoints[raw];
                var endPoint = rawPoints[(raw + 1) % rawCount];
                var afterPoint = rawPoints[(raw + 2) % rawCount];
                int steps = Mathf.Max(4, Mathf.CeilToInt(Vector3.Distance(startPoint, endPoint) / 3f));
                for (int s = 0; s < steps; s++)
                {
                    round.Add(CatmullRom(beforePoint, startPoint, endPoint, afterPoint, (float)s / steps)
                              + Vector3.up * SeaLevel);
                }
            }

            // draught is the highest ground under any round point; shallow water only logs a
            // warning and the plan still stands.
            float draught = float.MinValue;
            foreach (var point in round)
            {
                draught = Mathf.Max(draught, GroundAt(point.x, point.z));
            }
            if (draught > -2.2f)
            {
                _context.Log.Warn($"Ferry: its round runs over shallow water ({draught:0.0} m).");
            }

            _ferry = new FerryPlan { Islands = built, Roots = roots, Boats = boats,
                OnLeft = onLeft, Round = round, RoundStops = roundStops };
            // From 3 units behind each root toward its boat, ground is taken every 2.5 units with
            // radius 3, stopping once a point lies more than 3 past the island's coast.
            for (int i = 0; i < count; i++)
            {
                var island = built[i];
                var towards = Flat(boats[i] - roots[i]);
                for (float along = -3f; along < towards.magnitude; along += 2.5f)
                {
                    var foot = roots[i] + towards.normalized * along;
                    if (island.Shape.Measure(foot.x, foot.z) > island.Coast + 3f)
                    {
                        break;
                    }
                    island.Take(foot, 3f);
                }
            }
        }

        /// <summary>
        /// Returns the ring of the island whose centre is nearest in the horizontal plane; ties
        /// keep the earlier island, and an empty list gives ring 0.
        /// </summary>
        private static int NearestRing(List<BuiltIsland> islands, Vector3 at)
        {
            float best = float.MaxValue;
            int ring = 0;
            foreach (var isle in islands)
            {
                float across = Flat(isle.Centre - at).sqrMagnitude;
                if (across < best)
                {
                    best = across;
                    ring = isle.Data.Ring;
                }
            }
            return ring;
        }

        /// <summary>
        /// Only a strictly larger count replaces the best, so ties go to the ring met first in the
        /// dictionary's enumeration; an empty list gives ring 0.
        /// </summary>
        private static int MostCommonRing(List<BuiltIsland> islands)
        {
            var counts = new Dictionary<int, int>();
            foreach (var isle in islands)
            {
                counts[isle.Data.Ring] = (counts.TryGetValue(isle.Data.Ring, out int n) ? n : 0) + 1;
            }
            int best = 0, bestCount = -1;
            foreach (var pair in counts)
            {
                if (pair.Value > bestCount)
                {
                    best = pair.Key;
                    bestCount = pair.Value;
                }
            }
            return best;
        }

        private void BuildFerry()
        {
            var plan = _ferry;
            if (plan == null)
            {
                return;
            }
            var spec = _archipelago.Ferry;
            var loopRoot = Shapes.Group("Ferry", _root, Vector3.zero, null).transform;
            var route = new RailPath(plan.Round, true);
            int count = plan.Islands.Count;
            var stops = new TrainRun.Stop[count];
            // The same ring PlanFerry used for its pier line; piers on lower-numbered rings get a
            // gate board 5 units behind their root.
            int outerRing = MostCommonRing(plan.Islands);
            for (int i = 0; i < count; i++)
            {
                var island = plan.Islands[i];
                // A stop's distance along the route comes from its round sample index, and the
                // boat point is rebuilt from the smoothed route offset FerryAlongside sideways,
                // the side flipped for OnLeft stops.
                float at = route.AlongAt(plan.RoundStops[i]);
                var ahead = Flat(route.Direction(at)).normalized;
                var towards = new Vector3(ahead.z, 0f, -ahead.x);
                var boat = Flat(route.At(at)) + (plan.OnLeft[i] ? -towards : towards) * FerryAlongside;
                string name = _context.Text.Get(island.Data.NameKey);
                var pier = FerryPier(island, plan.Roots[i], boat, ahead, name);
                if (island.Data.Ring < outerRing)
                {
                    GateBoard(pier, new Vector3(0f, 0f, -5f), Quaternion.identity, FerryGate);
                }
                // Front lies 8 past the stop point, the same 8 the single car sits behind the
                // front.
                stops[i] = new TrainRun.Stop
                {
                    Front = at + 8f,
                    Arrival = _context.Text.Format("ferry.arrive", name),
                };
            }

            // Hull colours repeat every three boats.
            var hulls = new Color[]
            {
                new Color(0.12f, TubeClimb, 0.7f), new Color(0.8f, 0.2f, 0.18f), new Color(0.1f, PlatformRise, 0.45f),
            };
            TrainRun watcher = null;
            // Boat i starts i / Boats of the first boat's period along, so three boats start at 0,
            // 1/3 and 2/3 of a period.
            for (int i = 0; i < spec.Boats; i++)
            {
                var (run, body, seats, seatX) = FerryBoat(loopRoot, "Ferry" + i, hulls[i % hulls.Length]);
                // Each arrival sets which side the seats let out on.
                run.Arrived = stop =>
                {
                    // The stop index is clamped into range; each seat exits FerryAlongside to the
                    // pier side, less its own x, so all seats land at the same sideways spot.
                    float side = plan.OnLeft[Mathf.Clamp(stop, 0, count - 1)] ? -1f : 1f;
                    for (int s = 0; s < seats.Length; s++)
                    {
                        seats[s].ExitOffset = new Vector3(side * FerryAlongside - seatX[s], 0.1f, 0f);
                    }
                };
                if (watcher == null)
                {
                    watcher = run;
                }
                var cars = new[] { new TrainRun.Car { Body = body, Behind = 8f } };
                run.Init(_context, route, stops, cars, seats, new Transform[0],
                    0.5f, spec.Speed, spec.Stop, i * watcher.Period / spec.Boats);
                // Seats are gated by FerryGate wherever the nearest island's ring is at least the
                // pier ring.
                GateSeats(seats, FerryGate, at => NearestRing(plan.Islands, at) >= outerRing);
            }
            _context.Log.Info($"Ferry: a round of {route.Length:0} m calling at {count} piers, {spec.Boats} boats.");
        }

        /// <summary>
        /// Builds the pier in a group at the root facing the boat, so local +z runs from the shore
        /// toward the boat.
        /// </summary>
        private Transform FerryPier(BuiltIsland island, Vector3 root, Vector3 boat, Vector3 ahead, string name)
        {
            var toward = Flat(boat - root);
            float length = toward.magnitude;
            var pier = Shapes.Group("FerryPier", island.Root, root,
                Quaternion.LookRotation(toward / length)).transform;
            var walk = new MeshBoxes();
            var structure = new MeshBoxes();
            float deck = 0.45f;
            var structMat = _palette.Get(new Color(0.45f, 0.3f, 0.18f));
            var woodDeck = _palette.Get(GreyboxPalette.Wood);
            // Centred at length / 2 - 1 and length + 2 long, the deck spans from -2 to exactly
            // length, meeting the stage centre.
            walk.Box(new Vector3(0f, deck, length / 2f - 1f), Quaternion.identity, new Vector3(3f, 0.2f, length + 2f));
            // Every 4 units a pair of piles reaches from 0.1 below the ground to 0.1 above the
            // deck, each with a railing post; the two handrails run length - 4 along at rail
            // height.
            for (float s = 2f; s < length - 1f; s += 4f)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    float below = OnGround(pier.TransformPoint(new Vector3(side * 1.4f, 0f, s))).y;
                    structure.Box(new Vector3(side * 1.4f, (deck + below) / 2f, s), Quaternion.identity,
                        new Vector3(0.26f, deck - below + 0.2f, 0.26f));
                    structure.Box(new Vector3(side * 1.45f, deck + 0.5f, s), Quaternion.identity, new Vector3(0.12f, 0.9f, 0.12f));
                }
            }
            for (int side = -1; side <= 1; side += 2)
            {
                structure.Box(new Vector3(side * 1.45f, deck + 0.95f, length / 2f), Quaternion.identity,
                    new Vector3(0.1f, 0.1f, length - 4f));
            }

            // The stage rotation is expressed in pier space so the landing stage lines up with the
            // route's direction at the stop rather than with the pier.
            var stageRotation = Quaternion.Inverse(pier.transform.rotation) * Quaternion.LookRotation(ahead);
            var stageCenter = new Vector3(0f, deck, length);
            walk.Box(stageCenter, stageRotation, new Vector3(StageWidth, 0.2f, StageLength));
            // Crossings at -7.5, -2.5, 2.5 and 7.5 along the stage each get two piles down to the
            // ground.
            for (float s = -7.5f; s <= 8f; s += 5f)
            {
                var crossAt = stageCenter + stageRotation * new Vector3(0f, 0f, s);
                for (int direction = -1; direction <= 1; direction += 2)
                {
                    var p = crossAt + stageRotation * new Vector3(direction * 1.3f, 0f, 0f);
                    float g = OnGround(pier.TransformPoint(new Vector3(p.x, 0f, p.z))).y;
                    structure.Box(new Vector3(p.x, (deck + g) / 2f, p.z), Quaternion.identity,
                        new Vector3(0.3f, deck - g + 0.2f, 0.3f));
                }
            }
            // The deck and structure boxes build one mesh whose parts take the wood and structure
            // materials in that order; the same mesh serves as its collider.
            var mesh = MeshBoxes.Build("FerryPier", walk, structure);
            var structured = new GameObject("Structure");
            structured.transform.SetParent(pier.transform, false);
            structured.AddComponent<MeshFilter>().sharedMesh = mesh;
            structured.AddComponent<MeshRenderer>().sharedMaterials = new[] { woodDeck, structMat };
            structured.AddComponent<MeshCollider>().sharedMesh = mesh;
            // The ramp its boat arrives on, short enough to step across either way.
            Shapes.Bevel("Ramp", pier, new Vector3(0f, deck / 2f - 0.1f, -2.4f),
                new Vector3(3f, 0.15f, 3f), 0.04f, woodDeck, true, Quaternion.Euler(-9f, 0f, 0f));
            var stage = Shapes.Group("Stage", pier, stageCenter, stageRotation).transform;
            var boardMat = _palette.Get(new Color(0.15f, 0.15f, 0.17f));
            for (float s = -6f; s <= 6f; s += 6f)
            {
                // The bollards go on the stage side whose right vector points along the pier's +z,
                // the side away from the shore.
                float side = Vector3.Dot(stageRotation * Vector3.right, Vector3.forward) > 0f ? 1f : -1f;
                Shapes.Solid(PrimitiveType.Cylinder, "Bollard", stage,
                    new Vector3(side * 1.2f, 0.4f, s), new Vector3(0.35f, 0.3f, 0.35f), boardMat);
            }
            Shapes.Solid(PrimitiveType.Cylinder, "LampPost", stage,
                new Vector3(0f, 1.6f, 7.5f), new Vector3(0.15f, 1.5f, 0.15f), boardMat);
            Shapes.Visual(PrimitiveType.Sphere, "Lamp", stage,
                new Vector3(0f, 3.2f, 7.5f), Vector3.one * 0.45f,
                _palette.Get(new Color(1f, 0.9f, 0.6f), true));
            Shapes.Visual(PrimitiveType.Cylinder, "LifeRing", stage,
                new Vector3(0f, 1.2f, 7.32f), new Vector3(0.7f, 0.06f, 0.7f),
                _palette.Get(new Color(1f, 0.4f, 0.25f)), Quaternion.Euler(90f, 0f, 0f));
            // The sign stands beside the pier's shore end, with a large label over a smaller one.
            var bard = Shapes.Group("PierBoard", pier, new Vector3(-2.6f, 0f, -1f), null).transform;
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "BoardPost", bard, new Vector3(side * 1.5f, 1.2f, 0f),
                    new Vector3(0.16f, 1.2f, 0.16f), structMat);
            }
            Shapes.Bevel("Board", bard, new Vector3(0f, 2.3f, 0f), new Vector3(3.8f, 1.2f, 0.14f), 0.05f,
                _palette.Get(new Color(0.14f, 0.3f, 0.55f)));
            Shapes.ExtrudedLabel(_context.Text.Get("ferry.pier"), bard,
                new Vector3(0f, 2.5f, -0.09f), 0.42f, Color.white, new Color(0.75f, 0.78f, 0.85f), 0.03f,
                _context.Fonts.Heavy);
            Shapes.ExtrudedLabel(_context.Text.Get("ferry.loop"), bard,
                new Vector3(0f, 2.05f, -0.09f), 0.2f, new Color(0.98f, 0.85f, 0.2f), new Color(0.75f, 0.78f, 0.85f), 0.02f,
                _context.Fonts.Heavy);
            // After batching, a 3.5 radius of ground around the root is taken on the island.
            Batching.Combine(pier.gameObject);
            island.Take(root, 3.5f);
            return pier;
        }
    }
}
