/*
 * Builds a steam train out of primitive shapes, places the hidden secret cairns on islands and era
 * worlds, and puts up the shore landmarks with their signboards. The train is an engine, a tender
 * and two carriages. Each car gets a kinematic body that is registered as a TrainRun.Car, and the
 * benches get seats that are linked to the TrainRun once it exists. Secrets and landmarks are
 * placed by walking an ordered list of candidate spots and keeping the first one that passes
 * height, road, ferry and water tests and a physics overlap test. Each search calls
 * Physics.SyncTransforms first, so the overlap queries see objects that were just built.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds the whole train under one group. Cars are created front to back, and each one
        /// adds itself to cars through Car. Every Wheels call appends two transforms to wheels, and
        /// each carriage adds its seats to seats. These three lists are stored in the _last fields.
        /// The TrainRun component is added to the engine only after every seat exists, and then
        /// each TrainSeat is initialised with it.
        /// </summary>
        private TrainRun BuildTrain(Transform group, string name, Color colour, RailPath path, TrainRun.Stop[] stops, float speed, float wait, float phase)
        {
            Transform train = Shapes.Group(name, group, Vector3.zero).transform;
            List<TrainRun.Car> cars = new List<TrainRun.Car>();
            List<Seat> seats = new List<Seat>();
            List<Transform> wheels = new List<Transform>();
            Material body = _palette.Get(colour);
            Material iron = _palette.Get(new Color(0.14f, 0.14f, 0.16f));
            Material brass = _palette.Get(new Color(0.9f, 0.7f, 0.3f));
            Material red = _palette.Get(new Color(0.8f, 0.12f, 0.12f));
            // The 4 passed here is the engine's Behind value. The others are 10.2 for the tender
            // and 16.6 and 24.8 for the two carriages.
            Transform engine = Car(train, "Engine", 4f, cars, new Vector3(2.5f, 2.6f, 8f));
            Shapes.Visual(PrimitiveType.Cube, "Frame", engine, new Vector3(0f, 1.05f, 0f), new Vector3(2.2f, 0.4f, 8f), iron);
            Shapes.Visual(PrimitiveType.Cylinder, "Boiler", engine, new Vector3(0f, 2.05f, 1.2f), new Vector3(1.8f, 2.4f, 1.8f), body, Quaternion.Euler(90f, 0f, 0f), true);
            // Places brass bands along the boiler every 1.2 units from z 0, with the 2.4 limit
            // written as inclusive.
            for (float band = 0f; band <= 2.4f; band += 1.2f)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Band", engine, new Vector3(0f, 2.05f, band), new Vector3(1.86f, 0.05f, 1.86f), brass, Quaternion.Euler(90f, 0f, 0f), true);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Smokebox", engine, new Vector3(0f, 2.05f, 3.65f), new Vector3(1.85f, 0.15f, 1.85f), iron, Quaternion.Euler(90f, 0f, 0f), true);
            Shapes.Visual(PrimitiveType.Cylinder, "Chimney", engine, new Vector3(0f, 3.3f, 3.1f), new Vector3(0.6f, 0.55f, 0.6f), iron, null, true);
            Shapes.Visual(PrimitiveType.Cylinder, "ChimneyTop", engine, new Vector3(0f, 3.85f, 3.1f), new Vector3(0.85f, 0.1f, 0.85f), iron, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Dome", engine, new Vector3(0f, 3f, 1.2f), new Vector3(0.75f, 0.6f, 0.75f), brass, null, true);
            Shapes.Visual(PrimitiveType.Cube, "Cab", engine, new Vector3(0f, 2.35f, -2.5f), new Vector3(2.5f, 2.2f, 2.6f), body);
            Shapes.Visual(PrimitiveType.Cube, "CabRoof", engine, new Vector3(0f, 3.55f, -2.5f), new Vector3(2.8f, 0.18f, 3f), iron);
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "CabWindow", engine, new Vector3((float)side * 1.26f, 2.8f, -2.3f), new Vector3(0.04f, 0.7f, 0.9f), _palette.Get(new Color(1f, 0.92f, 0.6f), true));
            }
            Shapes.Visual(PrimitiveType.Cube, "Cowcatcher", engine, new Vector3(0f, 0.75f, 4.15f), new Vector3(2.2f, 0.7f, 0.6f), red, Quaternion.Euler(30f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Lamp", engine, new Vector3(0f, 2.95f, 3.8f), new Vector3(0.45f, 0.1f, 0.45f), _palette.Get(new Color(1f, 0.95f, 0.7f), true), Quaternion.Euler(90f, 0f, 0f));
            // The smoke emitter sits at the same x and z as the chimney (z 3.1), just above the
            // chimney top at y 3.85.
            Shapes.Group("Smoke", engine, new Vector3(0f, 4.2f, 3.1f)).AddComponent<SmokePuffs>().Init(6, 6f, 1.1f, 1.4f, _palette.Get(new Color(0.88f, 0.88f, 0.9f)));
            // There are three large driving axles and one smaller leading axle at z 3, toward the
            // cowcatcher end. Each call adds a wheel on both sides.
            foreach (float axle in new float[] { -2f, -0.4f, 1.2f })
            {
                Wheels(engine, axle, 0.66f, iron, brass, wheels);
            }
            Wheels(engine, 3f, 0.45f, iron, brass, wheels);
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Rod", engine, new Vector3((float)side * 1.22f, 0.66f, -0.4f), new Vector3(0.08f, 0.12f, 3.4f), brass);
            }
            Transform tender = Car(train, "Tender", 10.2f, cars, new Vector3(2.4f, 2f, 4f));
            Shapes.Visual(PrimitiveType.Cube, "Frame", tender, new Vector3(0f, 1.05f, 0f), new Vector3(2.2f, 0.4f, 4f), iron);
            Shapes.Visual(PrimitiveType.Cube, "Tank", tender, new Vector3(0f, 1.9f, 0f), new Vector3(2.4f, 1.3f, 3.8f), body);
            Shapes.Visual(PrimitiveType.Sphere, "Coal", tender, new Vector3(0f, 2.55f, 0.2f), new Vector3(2f, 0.8f, 3f), iron);
            foreach (float axle in new float[] { -1.2f, 1.2f })
            {
                Wheels(tender, axle, 0.45f, iron, brass, wheels);
            }
            for (int index = 0; index < 2; index++)
            {
                // Carriage Behind values step by 8.2: for index 0 the value is 16.6, and for index
                // 1 it is 16.6 + 8.2 = 24.8.
                Transform carriage = Car(train, "Carriage" + index, 16.6f + (float)index * 8.2f, cars, new Vector3(2.6f, 1.4f, 7.6f));
                // The trim colour is the train colour moved 55% of the way toward white. It is
                // used for the pillars and the roof.
                Material trim = _palette.Get(Color.Lerp(colour, Color.white, 0.55f));
                Shapes.Visual(PrimitiveType.Cube, "Floor", carriage, new Vector3(0f, 1.05f, 0f), new Vector3(2.6f, 0.3f, 7.6f), _palette.Get(GreyboxPalette.Wood));
                Shapes.Visual(PrimitiveType.Cube, "Skirt", carriage, new Vector3(0f, 0.85f, 0f), new Vector3(2.5f, 0.2f, 7.4f), body);
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Side", carriage, new Vector3((float)side * 1.25f, 1.55f, 0f), new Vector3(0.1f, 0.7f, 7.6f), body);
                    for (float pillarZ = -3.6f; pillarZ <= 3.6f; pillarZ += 2.4f)
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "Pillar", carriage, new Vector3((float)side * 1.2f, 2.4f, pillarZ), new Vector3(0.12f, 1.2f, 0.12f), trim);
                    }
                }
                for (int end = -1; end <= 1; end += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "End", carriage, new Vector3(0f, 1.55f, (float)end * 3.75f), new Vector3(2.6f, 0.7f, 0.1f), body);
                }
                Shapes.Visual(PrimitiveType.Cube, "Roof", carriage, new Vector3(0f, 3.65f, 0f), new Vector3(2.9f, 0.16f, 8f), trim);
                foreach (float axle in new float[] { -2.6f, 2.6f })
                {
                    Wheels(carriage, axle, 0.45f, iron, brass, wheels);
                }
                for (int row = 0; row < 2; row++)
                {
                    // The two bench rows sit at z -1.6 and z 1.4. Each backrest is placed 0.4
                    // behind its bench.
                    float benchZ = -1.6f + (float)row * 3f;
                    Shapes.Visual(PrimitiveType.Cube, "Bench", carriage, new Vector3(0f, 1.45f, benchZ), new Vector3(2.2f, 0.12f, 0.7f), _palette.Get(new Color(0.5f, 0.3f, 0.18f)));
                    Shapes.Visual(PrimitiveType.Cube, "BenchBack", carriage, new Vector3(0f, 1.85f, benchZ - 0.4f), new Vector3(2.2f, 0.6f, 0.1f), _palette.Get(new Color(0.5f, 0.3f, 0.18f)));
                    // Each bench holds two seats, at x -0.55 and x 0.55, so each carriage has four
                    // seats.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The seat object carries a trigger box collider, so it is found by
                        // trigger overlap and does not block physics.
                        Transform seatSpot = Shapes.Group("Seat", carriage, new Vector3((float)side * 0.55f, 1.25f, benchZ)).transform;
                        BoxCollider boxCollider = seatSpot.gameObject.AddComponent<BoxCollider>();
                        boxCollider.size = new Vector3(1f, 1.2f, 0.9f);
                        boxCollider.isTrigger = true;
                        Seat seat = seatSpot.gameObject.AddComponent<Seat>();
                        TrainSeat trainSeat = seatSpot.gameObject.AddComponent<TrainSeat>();
                        // The offset's x cancels the seat's own side offset. For side 1 the seat
                        // is at 0.55 and the offset is -3.55, which gives -3. For side -1 it is
                        // -0.55 + -2.45, also -3. The carriage's Rigidbody created by Car is
                        // passed in along with the seat's TrainSeat.
                        seat.Init("seat.train", "prompt.train_seat", seatSpot, new Vector3(-3f - (float)side * 0.55f, 0.1f, 0f), SeatPose.Sitting, carriage.GetComponent<Rigidbody>(), trainSeat);
                        seat.CameraDistance = 9f;
                        seat.WindowView = true;
                        seat.HintKey = "train.hint";
                        seats.Add(seat);
                    }
                }
            }
            // These arrays are kept on the builder after the method returns and reflect only the
            // train built most recently.
            this._lastCars = cars.ToArray();
            this._lastSeats = seats.ToArray();
            this._lastWheels = wheels.ToArray();
            TrainRun trainRun = engine.gameObject.AddComponent<TrainRun>();
            // The TrainSeat components are initialised in a second pass because the TrainRun did
            // not exist while the seats were being built.
            foreach (Seat seat in seats)
            {
                seat.GetComponent<TrainSeat>().Init(trainRun);
            }
            return trainRun;
        }

        /// <summary>
        /// Creates one car group and gives it a collider and a kinematic Rigidbody. The car is
        /// registered in cars in call order, with its Behind value.
        /// </summary>
        private static Transform Car(Transform root, string name, float behind, List<TrainRun.Car> cars, Vector3 size)
        {
            Transform car = Shapes.Group(name, root, Vector3.zero).transform;
            BoxCollider boxCollider = car.gameObject.AddComponent<BoxCollider>();
            // The collider's bottom is lifted to y 0.9 and the box rises by size.y from there. Its
            // length is 0.2 shorter than the car.
            boxCollider.center = new Vector3(0f, 0.9f + size.y / 2f, 0f);
            boxCollider.size = new Vector3(size.x, size.y, size.z - 0.2f);
            Rigidbody rigidbody = car.gameObject.AddComponent<Rigidbody>();
            // A kinematic body is moved by script rather than by forces. Interpolation smooths its
            // rendered position between physics steps.
            rigidbody.isKinematic = true;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            cars.Add(new TrainRun.Car
            {
                Body = rigidbody,
                Behind = behind
            });
            return car;
        }

        /// <summary>
        /// Adds one wheel on each side at the given axle z. Each wheel's bottom rests at y 0.16,
        /// because its centre is raised by the radius.
        /// </summary>
        private void Wheels(Transform car, float z, float radius, Material iron, Material brass, List<Transform> wheels)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                Transform wheel = Shapes.Group("Wheel", car, new Vector3((float)side * 0.72f, 0.16f + radius, z)).transform;
                // A Unity cylinder is 1 wide and 2 tall. The x and z scales of radius*2 give a
                // disc of the requested radius, and the y scale of 0.06 makes it 0.12 thick. The
                // 90° roll turns its axis sideways.
                Shapes.Visual(PrimitiveType.Cylinder, "Disc", wheel, Vector3.zero, new Vector3(radius * 2f, 0.06f, radius * 2f), iron, Quaternion.Euler(0f, 0f, 90f));
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, new Vector3((float)side * 0.04f, 0f, 0f), new Vector3(0.04f, radius * 1.7f, 0.12f), brass);
                wheels.Add(wheel);
            }
        }

        /// <summary>
        /// Builds one id per secret slot, numbered from 1. For place "era.a" this gives
        /// "secret.era.a.1", "secret.era.a.2", and so on up to SecretsPerPlace.
        /// </summary>
        private static string[] SecretIds(string place)
        {
            string[] ids = new string[SecretsPerPlace];
            for (int i = 0; i < SecretsPerPlace; i++)
            {
                ids[i] = "secret." + place + "." + (i + 1);
            }
            return ids;
        }

        /// <summary>
        /// Places up to three island secrets: slot 0 at the highest usable point, slot 1 on the
        /// back side near 180°, and slot 2 on a rock out at sea, falling back to land near 0°. A
        /// slot whose search finds nothing is left unplaced.
        /// </summary>
        private void IslandSecrets(ZenvovanCityBuilder.BuiltIsland island)
        {
            string[] ids = SecretIds("island." + Short(island.Data.Id));
            string nameKey = island.Data.NameKey;
            Vector3 peak = Vector3.zero;
            float peakHeight = float.MinValue;
            // Scans rings from the centre outward in steps of 0.1 of the island's size. The
            // share-0 ring is sampled only once, because the angle step jumps straight to 360.
            for (float share = 0f; share <= 0.7f; share += 0.1f)
            {
                for (float degrees = 0f; degrees < 360f; degrees += (share == 0f) ? 360f : 20f)
                {
                    Vector3 at = island.At(degrees, share);
                    float height = IslandHeight(island, at.x, at.z);
                    // A candidate replaces the current best only if it is higher, is free within
                    // 2.5, and has a clear sphere 1.2 above the ground.
                    if (height > peakHeight && island.IsFree(at, 2.5f) && SecretClear(new Vector3(at.x, height + 1.2f, at.z)))
                    {
                        peak = new Vector3(at.x, height, at.z);
                        peakHeight = height;
                    }
                }
            }
            // peakHeight is still float.MinValue only when no sample passed, and in that case slot
            // 0 gets no secret.
            if (peakHeight > float.MinValue)
            {
                IslandSecret(island, peak, ids, 0, nameKey, false);
            }
            // Bearings fan out from 180° in alternating 20° steps. Each bearing tries three shares
            // near the rim before moving on, and the first success places slot 1.
            foreach (float degrees in new float[]
            {
                180f,
                160f,
                200f,
                140f,
                220f,
                120f,
                240f
            })
            {
                Vector3 spot;
                if (TryIslandSpot(island, degrees, new float[]
                {
                    0.9f,
                    0.82f,
                    0.74f
                }, out spot))
                {
                    IslandSecret(island, spot, ids, 1, nameKey, false);
                    break;
                }
            }
            bool placed = false;
            foreach (float degrees in new float[]
            {
                90f,
                270f,
                60f,
                300f,
                120f,
                240f,
                30f,
                330f
            })
            {
                // Each sea candidate lies 7 beyond the island's BeachEnd along the bearing.
                // Bearings alternate across the island, starting at 90 and 270.
                Vector3 point = island.Shape.PointAt(island.Centre + island.Towards(degrees), island.Data.BeachEnd + 7f);
                point.y = IslandHeight(island, point.x, point.z);
                // The spot is accepted only if the sea floor is at or below -0.4, the area is free
                // within 3, the spot is not within 14 of the ferry route, and a 2.5 sphere at y
                // 1.2 is clear.
                if (!(point.y > -0.4f) && island.IsFree(point, 3f) && !NearFerry(point) && SecretClear(new Vector3(point.x, 1.2f, point.z), 2.5f))
                {
                    IslandSecret(island, point, ids, 2, nameKey, true);
                    placed = true;
                    break;
                }
            }
            // If no sea spot passed, slot 2 falls back to land bearings around 0°, trying shares
            // from 0.85 down to 0.4.
            if (!placed)
            {
                foreach (float degrees in new float[]
                {
                    0f,
                    30f,
                    330f,
                    60f,
                    300f,
                    90f,
                    270f
                })
                {
                    Vector3 spot;
                    if (TryIslandSpot(island, degrees, new float[]
                    {
                        0.85f,
                        0.7f,
                        0.55f,
                        0.4f
                    }, out spot))
                    {
                        IslandSecret(island, spot, ids, 2, nameKey, false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first share along the bearing whose ground is at least 0.3 high, is free
        /// within 2.5, and has a clear sphere 1.2 above it. On failure, spot is zero and the result
        /// is false.
        /// </summary>
        private bool TryIslandSpot(ZenvovanCityBuilder.BuiltIsland island, float degrees, float[] shares, out Vector3 spot)
        {
            foreach (float share in shares)
            {
                Vector3 at = island.At(degrees, share);
                at.y = IslandHeight(island, at.x, at.z);
                if (!(at.y < 0.3f) && island.IsFree(at, 2.5f) && SecretClear(at + Vector3.up * 1.2f))
                {
                    spot = at;
                    return true;
                }
            }
            spot = Vector3.zero;
            return false;
        }

        /// <summary>
        /// island.Take is called with the ground point before anything is built. Land secrets go
        /// directly under the island root, while sea secrets stand on a rock built first.
        /// </summary>
        private void IslandSecret(ZenvovanCityBuilder.BuiltIsland island, Vector3 ground, string[] ids, int index, string placeKey, bool inSea)
        {
            island.Take(ground, 2.5f);
            Transform root = island.Root;
            if (inSea)
            {
                Transform rock = Shapes.Group("SecretRock", root, Vector3.zero).transform;
                rock.position = new Vector3(ground.x, 0f, ground.z);
                float top = 0.35f;
                // The rock cylinder spans from the sea floor up to 0.35. For ground.y -1.65 its
                // centre is at -0.65, and its y scale of 1 gives a height of 2, from -1.65 to
                // 0.35. The cairn is then set on its top.
                Shapes.Solid(PrimitiveType.Cylinder, "Rock", rock, new Vector3(0f, (top + ground.y) / 2f, 0f), new Vector3(2.6f, (top - ground.y) / 2f, 2.6f), _palette.Get(new Color(0.42f, 0.4f, 0.38f)));
                Secret(rock, new Vector3(ground.x, top, ground.z), ids, index, placeKey);
                return;
            }
            Secret(root, ground, ids, index, placeKey);
        }

        /// <summary>
        /// Treats the ferry Round as a closed loop, where the last point joins the first. It
        /// returns true if the spot is within 14 of any leg, since 196 = 14².
        /// </summary>
        private bool NearFerry(Vector3 spot)
        {
            List<Vector3> round = _ferry?.Round;
            // Returns false when there is no ferry or fewer than two points, because then there is
            // no leg to test.
            if (round == null || round.Count < 2)
            {
                return false;
            }
            for (int i = 0; i < round.Count; i++)
            {
                Vector3 start = Flat(round[i]);
                Vector3 leg = Flat(round[(i + 1) % round.Count]) - start;
                // Projects the spot onto the leg and clamps the result to the segment ends. A
                // zero-length leg is measured from its start point.
                float along = (leg.sqrMagnitude > 0f) ? Mathf.Clamp01(Vector3.Dot(Flat(spot) - start, leg) / leg.sqrMagnitude) : 0f;
                if ((Flat(spot) - (start + leg * along)).sqrMagnitude < 196f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Syncs physics so the overlap tests see this era's freshly placed objects. Secrets are
        /// spread 120° apart, and the start is offset by the world slot. For slot 2 and i 1, the
        /// bearing is 45 + 46 + 120 = 211.
        /// </summary>
        private void EraSecrets(Transform root, EraWorld world, IList<Rect> waters)
        {
            Physics.SyncTransforms();
            string[] ids = SecretIds("era." + world.Id);
            for (int i = 0; i < SecretsPerPlace; i++)
            {
                float bearing = 45f + (float)world.Slot * 23f + (float)i * 120f;
                Vector3 spot;
                if (TryEraSpot(root, bearing, waters, out spot))
                {
                    // TryEraSpot returns a spot local to root, and it is converted to world space
                    // before the secret is built.
                    Secret(root, root.TransformPoint(spot), ids, i, world.NameKey);
                }
            }
        }

        /// <summary>
        /// Searches from radius 100 inward in steps of 8, and tries each radius at the bearing and
        /// then at ±10° and ±20°. The first spot that passes every test is returned in root-local
        /// coordinates.
        /// </summary>
        private bool TryEraSpot(Transform root, float bearing, IList<Rect> waters, out Vector3 local)
        {
            foreach (float radius in new float[]
            {
                100f,
                92f,
                84f,
                76f,
                68f,
                60f
            })
            {
                foreach (float turn in new float[]
                {
                    0f,
                    10f,
                    -10f,
                    20f,
                    -20f
                })
                {
                    Vector3 spot = Quaternion.Euler(0f, bearing + turn, 0f) * Vector3.forward * radius;
                    // Keeps the spot inside the ±107 square and at least 20 from both the era
                    // machine and the arrival point. The distances are compared squared.
                    if (Mathf.Abs(spot.x) <= 107f && Mathf.Abs(spot.z) <= 107f && !((spot - ZenvovanCityBuilder.EraMachineAt).sqrMagnitude < 20f * 20f) && !((spot - ZenvovanCityBuilder.EraArrivalAt).sqrMagnitude < 20f * 20f))
                    {
                        bool wet = false;
                        foreach (Rect rect in waters)
                        {
                            // Each water rect is grown by 4 on every side. Rect x and y are
                            // matched against the spot's x and z.
                            if (Rect.MinMaxRect(rect.xMin - 4f, rect.yMin - 4f, rect.xMax + 4f, rect.yMax + 4f).Contains(new Vector2(spot.x, spot.z)))
                            {
                                wet = true;
                            }
                        }
                        if (!wet && SecretClear(root.TransformPoint(spot + Vector3.up * 1.2f)))
                        {
                            local = spot;
                            return true;
                        }
                    }
                }
            }
            local = Vector3.zero;
            return false;
        }

        /// <summary>
        /// The layer mask -1 covers every layer and triggers are ignored, so a trigger-only object
        /// such as a seat or a secret reach zone does not block a spot.
        /// </summary>
        private static bool SecretClear(Vector3 centre, float radius = 1f)
        {
            return Physics.OverlapSphere(centre, radius, -1, QueryTriggerInteraction.Ignore).Length == 0;
        }

        /// <summary>
        /// Builds a three-stone cairn with a spinning gem above it and a reach zone that carries
        /// the HiddenSecret logic. index must be a valid position in ids.
        /// </summary>
        private void Secret(Transform parent, Vector3 ground, string[] ids, int index, string placeKey)
        {
            Transform secret = Shapes.Group("Secret_" + ids[index], parent, Vector3.zero).transform;
            secret.position = ground;
            Material stone = _palette.Get(new Color(0.62f, 0.6f, 0.56f));
            Shapes.Visual(PrimitiveType.Sphere, "Cairn0", secret, new Vector3(0f, 0.12f, 0f), new Vector3(0.9f, 0.35f, 0.8f), stone);
            Shapes.Visual(PrimitiveType.Sphere, "Cairn1", secret, new Vector3(0.05f, 0.38f, 0f), new Vector3(0.65f, 0.28f, 0.6f), stone);
            Shapes.Visual(PrimitiveType.Sphere, "Cairn2", secret, new Vector3(0f, 0.58f, 0.03f), new Vector3(0.42f, 0.2f, 0.4f), stone);
            GameObject gem = Shapes.Group("Gem", secret, new Vector3(0f, 1.25f, 0f));
            // Gem colours cycle through SecretColours by slot, so the same slot gets the same
            // colour everywhere.
            Color colour = SecretColours[index % SecretColours.Length];
            Shapes.Visual(PrimitiveType.Cube, "Stone", gem.transform, Vector3.zero, Vector3.one * 0.5f, _palette.Get(colour, true), Quaternion.Euler(45f, 0f, 45f));
            Spinner spinner = gem.AddComponent<Spinner>();
            spinner.degreesPerSecond = new Vector3(0f, 90f, 0f);
            spinner.bobAmplitude = 0.15f;
            // The HiddenSecret gets this secret's id, the place key and the whole id list for the
            // place, along with the gem object it can act on.
            Shapes.Group("Reach", secret, new Vector3(0f, 1f, 0f)).AddComponent<HiddenSecret>().Init(this._context, ids[index], placeKey, ids, gem, SecretReach);
        }

        /// <summary>
        /// Places up to five landmarks around the main island, and each is skipped if its search
        /// fails. Nothing is built when there is no island.
        /// </summary>
        private void BuildShoreLandmarks()
        {
            if (this._island == null)
            {
                return;
            }
            Physics.SyncTransforms();
            Transform parent = Shapes.Group("ShoreLandmarks", this._root, Vector3.zero).transform;
            LocalizationTable text = this._context.Text;
            Vector3 spot;
            if (this.FindShoreSpot(this._island.HarbourAngle + 9f, 14f, 6f, out spot))
            {
                this.ShoreLighthouse(this.Landmark(parent, "Lighthouse", spot, text.Get("landmark.ring1.name"), text.Get("landmark.ring1.how")));
            }
            // Converts the station's position to a bearing in degrees (57.29578 per radian),
            // measured with Atan2(z, x). It falls back to 0 when the city station is not set.
            float stationBearing = (this._cityStationAt != null) ? (Mathf.Atan2(this._cityStationAt.Value.z, this._cityStationAt.Value.x) * 57.29578f) : 0f;
            if (this.FindShoreSpot(stationBearing - 8f, 14f, 5f, out spot))
            {
                this.ClockTower(this.Landmark(parent, "ClockTower", spot, text.Get("landmark.ring2.name"), text.Format("landmark.ring2.how", new object[]
                {
                    text.Get(ZenvovanCityBuilder.TrainGate.NameKey)
                })));
            }
            // If the railway or its city line is missing, no island matches, and the big wheel's
            // text uses an empty line name.
            ZenvovanCityBuilder.BuiltIsland built = this._builtIslands.Find((ZenvovanCityBuilder.BuiltIsland i) => i.Data.Id == this._archipelago.Railway?.CityLine);
            string lineName = (built != null) ? text.Get(built.Data.NameKey) : "";
            if (this.FindShoreSpot(90f, 24f, 13f, out spot))
            {
                this.BigWheel(this.Landmark(parent, "BigWheel", spot, text.Get("landmark.ring3.name"), text.Format("landmark.ring3.how", new object[]
                {
                    lineName,
                    text.Get(ZenvovanCityBuilder.FerryGate.NameKey)
                })));
            }
            if (this.FindShoreSpot(270f, 24f, 7f, out spot))
            {
                this.DrillTower(this.Landmark(parent, "DrillTower", spot, text.Get("landmark.ring4.name"), text.Format("landmark.ring4.how", new object[]
                {
                    text.Get(ZenvovanCityBuilder.TunnelGate.NameKey)
                })));
            }
            if (this.FindNearSpot(ZenvovanCityBuilder.HelipadAt, 12f, 30f, 5f, out spot))
            {
                this.ControlTower(this.Landmark(parent, "ControlTower", spot, text.Get("landmark.ring5.name"), text.Get("landmark.ring5.how")));
            }
        }

        /// <summary>
        /// Sweeps outward from the bearing in 2° steps on alternating sides. For degrees 100 it
        /// tries 100, 98, 102, 96, 104 and so on. Offset 0 is tried only once, and each angle tests
        /// five distances around the coast, starting just inside it.
        /// </summary>
        private bool FindShoreSpot(float degrees, float spread, float radius, out Vector3 spot)
        {
            for (float offset = 0f; offset <= spread; offset += 2f)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    if (offset != 0f || side > 0)
                    {
                        foreach (float reach in new float[]
                        {
                            this._island.Coast - 4f,
                            this._island.Coast + 4f,
                            this._island.Coast - 12f,
                            this._island.Coast + 9f,
                            this._island.Coast - 20f
                        })
                        {
                            Vector3 at = OnIsland(degrees + (float)side * offset, reach);
                            if (this.TryLandmarkSpot(at, radius, out spot))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            spot = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Tries rings from near to far in steps of 3, with 18 bearings on each. For 12 to 30 that
        /// is 7 rings and 126 candidates.
        /// </summary>
        private bool FindNearSpot(Vector3 centre, float near, float far, float radius, out Vector3 spot)
        {
            for (float distance = near; distance <= far; distance += 3f)
            {
                for (float degrees = 0f; degrees < 360f; degrees += 20f)
                {
                    Vector3 at = centre + Quaternion.Euler(0f, degrees, 0f) * Vector3.forward * distance;
                    if (this.TryLandmarkSpot(at, radius, out spot))
                    {
                        return true;
                    }
                }
            }
            spot = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Rejects a spot whose ground is below 0.25 or that is within radius of a road. It then
        /// checks a box with half-width radius that runs from 0.6 above the ground to 12.6 above it
        /// for any non-trigger collider.
        /// </summary>
        private bool TryLandmarkSpot(Vector3 at, float radius, out Vector3 spot)
        {
            spot = Vector3.zero;
            float ground = this.GroundAt(at.x, at.z);
            if (ground < 0.25f || this._rings.OnRoad((double)at.x, (double)at.z, (double)radius))
            {
                return false;
            }
            // Starting the box 0.6 above the ground keeps the ground surface itself out of the
            // overlap.
            if (Physics.OverlapBox(new Vector3(at.x, ground + 0.6f + 6f, at.z), new Vector3(radius, 6f, radius), Quaternion.identity, -1, QueryTriggerInteraction.Ignore).Length != 0)
            {
                return false;
            }
            spot = new Vector3(at.x, ground, at.z);
            return true;
        }

        /// <summary>
        /// Creates the landmark root turned toward the plaza and adds a signboard 5 to the side and
        /// 8 forward. Both the title and the how-to text are drawn on the front and back faces of
        /// the board.
        /// </summary>
        private Transform Landmark(Transform group, string name, Vector3 spot, string ring, string how)
        {
            Transform landmark = Shapes.Group(name, group, spot, new Quaternion?(FacingPlaza(spot))).transform;
            Transform board = Shapes.Group("Board", landmark, new Vector3(5f, 0f, 8f)).transform;
            Material post = this._palette.Get(GreyboxPalette.Dark);
            for (int side = -1; side <= 1; side += 2)
            {
                // The posts are 1.8 tall, since the cylinder y scale of 0.9 doubles to 1.8. They
                // are centred at y 0.9, so they stand from the ground up to the board's underside
                // near 1.9.
                Shapes.Solid(PrimitiveType.Cylinder, "BoardPost", board, new Vector3((float)side * 3.4f, 0.9f, 0f), new Vector3(0.16f, 0.9f, 0.16f), post);
            }
            Shapes.Bevel("Board", board, new Vector3(0f, 1.9f, 0f), new Vector3(7.4f, 1.2f, 0.14f), 0.05f, this._palette.Get(ZenvovanCityBuilder.LandmarkBoard), true, default(Quaternion?));
            Color extrusion = new Color(0.75f, 0.78f, 0.85f);
            foreach (bool front in new bool[] { true, false })
            {
                float depth = front ? 0.08f : -0.08f;
                Shapes.ExtrudedLabel(ring, board, new Vector3(0f, 2.15f, depth), 0.32f, Color.white, extrusion, 0.03f, this._context.Fonts.Heavy, front);
                Shapes.ExtrudedLabel(how, board, new Vector3(0f, 1.7f, depth), 0.14f, new Color(0.98f, 0.85f, 0.2f), extrusion, 0.02f, this._context.Fonts.Heavy, front);
            }
            // The log line shows x and z rounded to whole units.
            this._context.Log.Info(string.Format("Landmark: {0} at ({1:0}, {2:0}).", name, spot.x, spot.z));
            return landmark;
        }

        /// <summary>
        /// Stretches a unit cube between a and b. Its height equals the distance between the
        /// points, it is centred at their midpoint, and its y axis is turned onto the span
        /// direction. When solid is true it is built with Shapes.Solid instead of Shapes.Visual.
        /// </summary>
        private static void Strut(Transform parent, Vector3 a, Vector3 b, float thickness, Material material, bool solid = false)
        {
            Vector3 span = b - a;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, span.normalized);
            Vector3 size = new Vector3(thickness, span.magnitude, thickness);
            if (solid)
            {
                Shapes.Solid(PrimitiveType.Cube, "Strut", parent, (a + b) / 2f, size, material, rotation);
                return;
            }
            Shapes.Visual(PrimitiveType.Cube, "Strut", parent, (a + b) / 2f, size, material, rotation);
        }
    }
}
