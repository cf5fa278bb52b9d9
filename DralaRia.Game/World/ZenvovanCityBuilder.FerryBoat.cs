/*
 * Builds parts of the city scene: a ferry made of primitive shapes whose seats ride on one
 * kinematic body, extras for particular buildings such as the farm's garden plot, and the boards
 * and seat gates tied to a ring gate's prize. FerryBoat returns its driver, body, seats and seat
 * offsets to the caller, and it binds each seat's TrainSeat to the driver only after every seat
 * exists. BuildSkillBuildingExtras picks the builders by building id, and the garden builder gets
 * its crops through LoadGarden. Won is the shared prize test. GateSeats and GateBoard both hand it
 * on as a delegate, so it is checked when used rather than once at build time.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Garden;
using DralaRia.Game.Interaction;
using DralaRia.Game.Vehicles;
using DralaRia.Missions.Runtime;
using UnityEngine;
namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds one ferry in a new group named name under group. The colour paints the hull,
        /// roof, funnel and flag, and a 60% blend toward white of it paints the awning. Every part
        /// hangs off hullRoot, so moving the kinematic body moves the whole boat and its seats. The
        /// returned arrays are parallel: bench[i] is the x offset of seats[i].
        /// </summary>
        private (TrainRun driver, Rigidbody body, Seat[] seats, float[] bench) FerryBoat(Transform group, string name, Color colour)
        {
            var hullRoot = Shapes.Group(name, group).transform;
            var hull = hullRoot.gameObject.AddComponent<BoxCollider>();
            hull.center = new Vector3(0f, 0.1f, -0.5f);
            hull.size = new Vector3(4.8f, 1.7f, 15f);
            var body = hullRoot.gameObject.AddComponent<Rigidbody>();
            // Being kinematic, the body moves only where code places it, not under physics.
            // Interpolation smooths its motion between physics steps.
            body.isKinematic = true;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            var paint = _palette.Get(colour);
            var teal = _palette.Get(new Color(0.96f, 0.96f, 0.94f));
            var red = _palette.Get(new Color(0.65f, 0.12f, 0.1f));
            var dark = _palette.Get(new Color(0.15f, 0.15f, 0.17f));
            var wood = _palette.Get(GreyboxPalette.Wood);
            var glass = _palette.Get(new Color(0.65f, 0.85f, 0.95f), true);
            // The hull runs from z -8 to 5.5, which is its centre of -1.25 plus or minus half of
            // 13.5.
            Shapes.Visual(PrimitiveType.Cube, "Hull", hullRoot, new Vector3(0f, 0.15f, -1.25f),
                new Vector3(5f, 1.5f, 13.5f), paint);
            // The bow is a square turned 45° so one corner points forward. A 3.54 side gives a
            // diagonal of about 5, the hull's width, and its centre at z 5.5 sits on the hull's
            // front edge.
            Shapes.Visual(PrimitiveType.Cube, "Bow", hullRoot, new Vector3(0f, 0.15f, 5.5f),
                new Vector3(3.54f, 1.5f, 3.54f), paint, Quaternion.Euler(0f, 45f, 0f));
            // The bottom is 0.04 wider and longer than the hull, so its red faces sit just outside
            // the hull's faces.
            Shapes.Visual(PrimitiveType.Cube, "Bottom", hullRoot, new Vector3(0f, -0.35f, -1.25f),
                new Vector3(5.04f, 0.5f, 13.54f), red);
            Shapes.Visual(PrimitiveType.Cube, "BowBottom", hullRoot, new Vector3(0f, -0.35f, 5.5f),
                new Vector3(3.58f, 0.5f, 3.58f), red, Quaternion.Euler(0f, 45f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Band", hullRoot, new Vector3(0f, 0.7f, -1.25f),
                new Vector3(5.06f, 0.2f, 13.56f), teal);
            Shapes.Visual(PrimitiveType.Cube, "Deck", hullRoot, new Vector3(0f, 0.92f, -1.25f),
                new Vector3(4.7f, 0.1f, 13.3f), wood);
            Shapes.Visual(PrimitiveType.Cube, "BowDeck", hullRoot, new Vector3(0f, 0.92f, 5.5f),
                new Vector3(3.3f, 0.1f, 3.3f), wood, Quaternion.Euler(0f, 45f, 0f));
            // Low white rail around the saloon deck.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Rail", hullRoot, new Vector3(side * 2.4f, 1.85f, -1.5f),
                    new Vector3(0.08f, 0.08f, 12.5f), teal);
                // The posts run from z -7.5 to 4.5 every 1.5. That gives nine per side, and
                // because 1.5 is exact in binary the last step lands on 4.5 and is kept.
                for (float z = -7.5f; z <= 4.5f; z += 1.5f)
                    Shapes.Visual(PrimitiveType.Cube, "RailPost", hullRoot, new Vector3(side * 2.4f, 1.42f, z),
                        new Vector3(0.06f, 0.85f, 0.06f), teal);
            }
            Shapes.Visual(PrimitiveType.Cube, "SternRail", hullRoot, new Vector3(0f, 1.85f, -7.75f),
                new Vector3(4.8f, 0.08f, 0.08f), teal);
            // Wheelhouse with windows to the front and sides.
            Shapes.Visual(PrimitiveType.Cube, "Wheelhouse", hullRoot, new Vector3(0f, 2.05f, 3.4f),
                new Vector3(3.2f, 2.2f, 2.6f), teal);
            Shapes.Visual(PrimitiveType.Cube, "FrontWindow", hullRoot, new Vector3(0f, 2.5f, 4.71f),
                new Vector3(2.8f, 0.8f, 0.04f), glass);
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "SideWindow", hullRoot, new Vector3(side * 1.61f, 2.5f, 3.4f),
                    new Vector3(0.04f, 0.8f, 2f), glass);
            Shapes.Visual(PrimitiveType.Cube, "WheelhouseRoof", hullRoot, new Vector3(0f, 3.22f, 3.4f),
                new Vector3(3.6f, 0.15f, 3f), paint);
            // Narrow funnel with a small smoke plume.
            Shapes.Visual(PrimitiveType.Cylinder, "Funnel", hullRoot, new Vector3(0f, 3.9f, 2.3f),
                new Vector3(0.9f, 0.7f, 0.9f), paint, null, true);
            Shapes.Visual(PrimitiveType.Cylinder, "FunnelTop", hullRoot, new Vector3(0f, 4.65f, 2.3f),
                new Vector3(0.94f, 0.08f, 0.94f), dark, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "MastLight", hullRoot, new Vector3(0f, 3.5f, 4.4f),
                Vector3.one * 0.25f, _palette.Get(new Color(1f, 0.95f, 0.7f), true));
            Shapes.Group("Smoke", hullRoot, new Vector3(0f, 4.9f, 2.3f)).AddComponent<SmokePuffs>()
                .Init(4, 4f, 0.8f, 1f, _palette.Get(new Color(0.85f, 0.85f, 0.88f)));
            // Boat name on both sides of the hull.
            var ferryName = _context.Text.Get("ferry.name");
            for (int side = -1; side <= 1; side += 2)
            {
                // At x ±2.53 each name sits on the band's side face (5.06 wide) and is turned ±90°
                // so it faces outward on its own side.
                var page = Shapes.Group("Name", hullRoot, new Vector3(side * 2.53f, 0.35f, -1.5f),
                    Quaternion.Euler(0f, side * 90f, 0f)).transform;
                Shapes.ExtrudedLabel(ferryName, page, Vector3.zero, 0.45f, Color.white,
                    new Color(0.8f, 0.8f, 0.8f), 0.02f, _context.Fonts.Heavy);
            }
            // Awning posts either side with life rings on all but the rearmost, the awning
            // over the deck and a flag at the stern.
            for (int side = -1; side <= 1; side += 2)
            {
                // The posts stand at z -7, -2.75 and 1.5, three per side. The z > -7 test leaves
                // the rearmost without a ring, so each side gets two rings.
                for (float z = -7f; z <= 1.5f; z += 4.25f)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "AwningPost", hullRoot,
                        new Vector3(side * 2.2f, 2.05f, z), new Vector3(0.12f, 1.1f, 0.12f), teal);
                    if (z > -7f)
                        Shapes.Visual(PrimitiveType.Cylinder, "LifeRing", hullRoot,
                            new Vector3(side * 2.28f, 2f, z), new Vector3(0.6f, 0.05f, 0.6f),
                            _palette.Get(new Color(1f, 0.4f, 0.25f)), Quaternion.Euler(0f, 0f, 90f));
                }
            }
            Shapes.Visual(PrimitiveType.Cube, "Awning", hullRoot, new Vector3(0f, 3.2f, -2.75f),
                new Vector3(4.8f, 0.12f, 9.5f), _palette.Get(Color.Lerp(colour, Color.white, 0.6f)));
            Shapes.Visual(PrimitiveType.Cylinder, "FlagPole", hullRoot, new Vector3(0f, 2.4f, -7.6f),
                new Vector3(0.06f, 1.5f, 0.06f), teal);
            Shapes.Visual(PrimitiveType.Cube, "Flag", hullRoot, new Vector3(0f, 3.5f, -8.1f),
                new Vector3(0.03f, 0.6f, 0.9f), paint);
            // Varnished benches along the deck either side, two seats each, riding with the boat.
            var boatSeats = new List<Seat>();
            var benchHeights = new List<float>();
            var varnish = _palette.Get(new Color(0.5f, 0.3f, 0.18f));
            // The three tiers sit at z -6.2, -3.6 and -1.0. Each side of each tier has one bench
            // and two seats at |x| 0.85 and 1.75, giving 12 seats in all.
            for (int tier = 0; tier < 3; tier++)
            {
                float z = -6.2f + tier * 2.6f;
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Bench", hullRoot, new Vector3(side * 1.3f, 1.4f, z),
                        new Vector3(1.7f, 0.12f, 0.6f), varnish);
                    Shapes.Visual(PrimitiveType.Cube, "BenchBack", hullRoot, new Vector3(side * 1.3f, 1.8f, z - 0.35f),
                        new Vector3(1.7f, 0.6f, 0.1f), varnish);
                    for (int row = 0; row < 2; row++)
                    {
                        float x = side * (0.85f + row * 0.9f);
                        var seatGroup = Shapes.Group("Seat", hullRoot, new Vector3(x, 1.2f, z)).transform;
                        var trigger = seatGroup.gameObject.AddComponent<BoxCollider>();
                        trigger.size = new Vector3(0.85f, 1.2f, 0.9f);
                        // Marking it as a trigger lets the seat volume detect overlaps without
                        // blocking movement on deck.
                        trigger.isTrigger = true;
                        var seat = seatGroup.gameObject.AddComponent<Seat>();
                        var trainSeat = seatGroup.gameObject.AddComponent<TrainSeat>();
                        // The seat is tied to the boat's body and to its TrainSeat. The offset's x
                        // is FerryAlongside minus the seat's own x, so the seat x plus this x
                        // always equals FerryAlongside. For example, x -1.75 gives FerryAlongside
                        // + 1.75.
                        seat.Init("seat.ferry", "prompt.ferry_seat", seatGroup,
                            new Vector3(FerryAlongside - x, 0.1f, 0f), SeatPose.Sitting, body, trainSeat);
                        seat.CameraDistance = 10f;
                        seat.WindowView = true;
                        seat.HintKey = "ferry.hint";
                        boatSeats.Add(seat);
                        // The bench list takes the seat's x in the same order as boatSeats. For
                        // example, side -1 of tier 0 adds -0.85 and then -1.75.
                        benchHeights.Add(x);
                    }
                }
            }
            // The ferry's run drives every seat on board.
            var driver = hullRoot.gameObject.AddComponent<TrainRun>();
            foreach (var seat in boatSeats) seat.GetComponent<TrainSeat>().Init(driver);
            return (driver, body, boatSeats.ToArray(), benchHeights.ToArray());
        }
        /// <summary>Scene content that fits a building in particular, beyond the shared set
        /// and the skill prop.</summary>
        private void BuildSkillBuildingExtras(string id, Transform building, float front)
        {
            // Each id is compared on its own. The observatory gets both the telescope and the
            // rocket pad, and an id that matches none builds no extras.
            if (id == ObservatoryId) { BuildTelescope(building, front); BuildRocketPad(building, front); }
            if (id == FarmId) BuildFarmGarden(building, front);
            if (id == SportsCentreId) BuildSportsGround(building, front);
        }
        /// <summary>The garden plot at the farm: a picket fence with a gap for the gate, a
        /// signboard, a water butt and up to six crop beds from the garden catalog.</summary>
        private void BuildFarmGarden(Transform building, float front)
        {
            var catalog = LoadGarden();
            // With no crops, nothing is built: no fence, sign, plot or _thirdRingPlots entry.
            if (catalog.Crops.Count == 0) return;
            // The anchor comes from the building's local space, so it follows the building's
            // position and rotation. The group, however, is parented to _root and not to the
            // building.
            var anchor = building.TransformPoint(new Vector3(-15.5f, 0f, front - 1.5f));
            var group = Shapes.Group("Garden", _root, anchor, building.rotation).transform;
            var plot = group.gameObject.AddComponent<GardenPlot>();
            plot.Init(_context, catalog);
            var fence = _palette.Get(new Color(0.93f, 0.9f, 0.82f));
            // This places pickets at x -5.5, -4.6 and so on up to 5.3, 13 in all. The z -3.7 row
            // gets every one, while the z 3.7 row skips those with |x| ≤ 1.2 (-1.0, -0.1 and 0.8),
            // which leaves the gate gap.
            for (float x = -5.5f; x <= 5.5f + 0.01f; x += 0.9f)
            {
                Shapes.Solid(PrimitiveType.Cube, "Picket", group, new Vector3(x, 0.45f, -3.7f), new Vector3(0.12f, 0.9f, 0.08f), fence);
                if (Mathf.Abs(x) > 1.2f)
                    Shapes.Solid(PrimitiveType.Cube, "Picket", group, new Vector3(x, 0.45f, 3.7f), new Vector3(0.12f, 0.9f, 0.08f), fence);
            }
            // The side pickets run from z -2.8 up to 3.5 in 0.9 steps, eight per side, at x
            // ±PitchWidth/2.
            for (float z = -2.8f; z < 3.7f; z += 0.9f)
                foreach (var side in new[] { -1f, 1f })
                    Shapes.Solid(PrimitiveType.Cube, "Picket", group, new Vector3(side * PitchWidth / 2f, 0.45f, z), new Vector3(0.08f, 0.9f, 0.12f), fence);
            foreach (var side in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Cube, "Rail", group, new Vector3(side * PitchWidth / 2f, 0.6f, 0f),
                    new Vector3(0.06f, 0.08f, 7.4f), fence);
                // On the z 3.7 side the rails sit at x ±3.35 with FerryAlongside as their length,
                // flanking the gap.
                Shapes.Visual(PrimitiveType.Cube, "Rail", group, new Vector3(side * 3.35f, 0.6f, 3.7f), new Vector3(FerryAlongside, 0.08f, 0.06f), fence);
            }
            Shapes.Visual(PrimitiveType.Cube, "Rail", group, new Vector3(0f, 0.6f, -3.7f),
                new Vector3(PitchWidth, 0.08f, 0.06f), fence);
            var sign = Shapes.Group("Sign", group, new Vector3(0f, 0f, 3.8f)).transform;
            foreach (var side in new[] { -1f, 1f })
                Shapes.Solid(PrimitiveType.Cube, "Post", sign, new Vector3(side * 1.3f, 1.1f, 0f), new Vector3(0.14f, 2.2f, 0.14f), _palette.Get(GreyboxPalette.Wood));
            Shapes.Bevel("Board", sign, new Vector3(0f, 2.1f, 0f), new Vector3(2.8f, 0.6f, 0.1f), 0.04f,
                _palette.Get(new Color(0.42f, 0.62f, 0.25f)), false);
            // The label's font is read through ?., so a null Fonts passes null here.
            Shapes.Label(_context.Text.Get("place.garden"), sign, new Vector3(0f, 2.1f, 0.06f), 0.07f, GreyboxPalette.White, true, _context.Fonts?.Heavy);
            Shapes.Solid(PrimitiveType.Cylinder, "WaterButt", group, new Vector3(4.8f, 0.5f, -3f), new Vector3(0.8f, 0.5f, 0.8f), _palette.Get(new Color(0.3f, 0.45f, 0.7f)));
            // At most six beds are placed, and crops past the sixth get none. The value i%3 picks
            // x -3.3, 0 or 3.3, and the first three beds sit at z -1.6 with the rest at 1.4. For
            // example, i=4 lands at (0, 0, 1.4).
            var bays = Mathf.Min(6, catalog.Crops.Count);
            for (var i = 0; i < bays; i += 1)
            {
                var local = new Vector3((i % 3 - 1) * 3.3f, 0f, i < 3 ? -1.6f : 1.4f);
                var bed = Shapes.Group("Bed_" + catalog.Crops[i].Id, group, local)
                    .AddComponent<GardenBed>();
                // Each bed gets the shared garden progress, its own crop and its index i.
                bed.Init(_context, _context.Story.Progress.Garden, catalog.Crops[i], i, BedSize);
                plot.Add(bed);
            }
            // This records the anchor in _thirdRingPlots, with 7 as the tuple's second item.
            _thirdRingPlots.Add((anchor, 7f, anchor, anchor));
        }
        /// <summary>The crop catalog from its resource - absent or broken data gives an empty catalog.</summary>
        private GardenCatalog LoadGarden()
        {
            var asset = Resources.Load<TextAsset>(GardenResource);
            // Resources.Load returns null when there is no TextAsset at that path, so a missing
            // file yields the empty catalog.
            if (asset == null) return GardenCatalog.Empty;
            try { return GardenLoader.Load(asset.text); }
            catch (FormatException exception)
            {
                _context.Log.Error("garden.json: " + exception.Message);
                return GardenCatalog.Empty;
            }
        }
        /// <summary>
        /// Without a Tracker, every gate counts as not won.
        /// </summary>
        private bool Won(RingGate gate) { return Tracker != null && Tracker.HasPrize(gate.Prize); }
        /// <summary>Gates the seats behind the prize: positions the filter lets through still
        /// pass, anyone else gets the toast.</summary>
        private void GateSeats(IEnumerable<Seat> seats, RingGate gate, Func<Vector3, bool> free)
        {
            // The toast text is formatted once here and shared by every seat.
            var toast = GateLine("toast.needs_prize", gate);
            foreach (var seat in seats)
            {
                // The gate delegate runs on each use, so winning the prize later opens the seats
                // without a rebuild. A null interactor passes only once the prize is won, and free
                // is tested against the interactor's world position.
                seat.Gate = interactor => Won(gate) || (interactor != null && free(interactor.transform.position));
                seat.GateNameKey = gate.NameKey;
                seat.GateToast = toast;
            }
        }
        private string GateLine(string key, RingGate gate)
        {
            // The format receives, in order, the gate's localized name, its localized place and
            // its mission value as a plain string.
            return _context.Text.Format(key, _context.Text.Get(gate.NameKey),
                _context.Text.Get(gate.Place), gate.Mission.ToString());
        }
        /// <summary>The gate board telling what a closed place needs; it and the extra
        /// objects are switched by whether the gate's prize is won.</summary>
        private Transform GateBoard(Transform parent, Vector3 localPosition, Quaternion localRotation,
            RingGate gate, params GameObject[] alsoHidden)
        {
            var root = Shapes.Group("RingGate", parent, localPosition, localRotation).transform;
            var board = Shapes.Group("Board", root).transform;
            var dark = _palette.Get(GreyboxPalette.Dark);
            for (int side = -1; side <= 1; side += 2)
                Shapes.Solid(PrimitiveType.Cylinder, "BoardPost", board,
                    new Vector3(side * 2.6f, 1.25f, 0f), new Vector3(0.16f, 1.25f, 0.16f), dark);
            // The board is 5.8 wide and 0.14 thick, set between the posts at x ±2.6.
            Shapes.Bevel("Board", board, new Vector3(0f, 2.5f, 0f), new Vector3(5.8f, 1.7f, 0.14f), 0.05f,
                _palette.Get(new Color(0.72f, 0.14f, 0.12f)));
            var gold = new Color(1f, 0.88f, 0.3f);
            var edge = new Color(0.75f, 0.7f, 0.7f);
            var closed = _context.Text.Get("gate.closed");
            var need = _context.Text.Format("gate.needs", _context.Text.Get(gate.NameKey));
            var won = GateLine("gate.won_at", gate);
            // The three lines are drawn twice, at z +0.08 and -0.08, just beyond the board's faces
            // at ±0.07, with front passed through so both sides carry text. They stack top to
            // bottom at heights 2.95, 2.5 and 2.08 with shrinking sizes.
            foreach (var front in new[] { true, false })
            {
                var facing = front ? 0.08f : -0.08f;
                Shapes.ExtrudedLabel(closed, board, new Vector3(0f, 2.95f, facing), 0.36f, Color.white, edge, 0.03f, _context.Fonts.Heavy, front);
                Shapes.ExtrudedLabel(need, board, new Vector3(0f, 2.5f, facing), 0.24f, Color.white, edge, 0.02f, _context.Fonts.Heavy, front);
                Shapes.ExtrudedLabel(won, board, new Vector3(0f, 2.08f, facing), 0.17f, gold, edge, 0.02f, _context.Fonts.Heavy, front);
            }
            var hide = new List<GameObject> { board.gameObject };
            // Null entries in alsoHidden are dropped, and the board itself is always first in the
            // list. The root is not in the list.
            foreach (var extra in alsoHidden) if (extra != null) hide.Add(extra);
            // Won(gate) goes in as a lambda, so ConditionalShow can recheck the prize rather than
            // use a value fixed at build time.
            root.gameObject.AddComponent<ConditionalShow>().Init(() => Won(gate), null, null, hide.ToArray());
            return root;
        }
    }
}
