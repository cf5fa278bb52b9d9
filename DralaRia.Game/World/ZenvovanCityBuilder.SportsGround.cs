/*
 * Builds the science-and-sports side of the city: a telescope stand, a rocket pad, a sports ground
 * with a pitch, a basketball court and a sprint track, and the third ring of skill buildings. It
 * also reads the JSON content these need from Resources. LoadLayoutContent fills _island, _rings
 * and _skillBuildings, checks them, and empties the building catalogue when the ring rules fail.
 * BuildThirdRing then places each catalogue entry on its plot. The builders record their results
 * in shared collections (_thirdRingPlots, _thirdRingPlaces, _thirdRingFrames, _givers, _ringPlots,
 * _ringPaths), which the guide and the ring checks read. LoadLayoutContent must run before
 * BuildThirdRing, RingRoad or RoadTile, because these read _rings and _skillBuildings.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Sports;
using DralaRia.Game.Sky;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // The telescope: a stand beside the building, gazing at the sky catalogue's objects.
        private void BuildTelescope(Transform building, float front)
        {
            // LoadSky returns SkyCatalog.Empty both for a missing asset and for a malformed one,
            // so an empty catalogue means no stage, stand or telescope is built at all.
            var sky = LoadSky();
            if (sky.Objects.Count == 0) return;

            // The stage is grouped at the root's origin rather than on the stand. It is kept only
            // to be handed to the Telescope at the end.
            var stage = Shapes.Group("TelescopeStage", _root, Vector3.zero).AddComponent<TelescopeStage>();
            stage.Init(_palette);

            // The stand sits in the building's own frame, 3.6 m to the side and 2.6 m beyond the
            // given front on z, and turns with the building.
            Transform stand = Shapes.Group("Telescope", _root,
                building.TransformPoint(new Vector3(3.6f, 0f, front + 2.6f)), building.rotation).transform;
            // A Unity cylinder is 2 units tall, so a y scale of 0.15 centred at 0.15 gives a base
            // 0.3 m high whose top is at 0.3, exactly where the model pivot sits.
            Shapes.Solid(PrimitiveType.Cylinder, "Base", stand, new Vector3(0f, 0.15f, 0f),
                new Vector3(2.6f, 0.15f, 2.6f), _palette.Get(GreyboxPalette.Stone));

            // The model stands on the stand, turned and scaled up.
            var pivot = Shapes.Group("Model", stand, new Vector3(0f, 0.3f, 0f),
                Quaternion.Euler(0f, 160f, 0f)).transform;
            pivot.localScale = Vector3.one * 1.5f;   // visitor size
            // When ModelKit.Place gives back null, a plain cylinder tube tilted -60° about x is
            // drawn under the same scaled pivot instead.
            if (ModelKit.Place("fur_telescope", pivot, _palette) == null)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Tube", pivot, new Vector3(0f, 1.4f, 0f),
                    new Vector3(0.24f, 0.7f, 0.24f), _palette.Get(new Color(0.23f, 0.37f, 0.78f)),
                    Quaternion.Euler(-60f, 0f, 0f));
            }

            // Init is called last, once the stage and all visuals exist; the reach of 2.6 is the
            // same figure as the base's diameter.
            stand.gameObject.AddComponent<Telescope>().Init(_context, sky, stage, reach: 2.6f);
        }

        // -------------------------------------------------------------
        // The rocket pad: the rocket stands on an apron behind the building, and the apron is kept
        // clear as a third-ring plot.
        // -------------------------------------------------------------
        private void BuildRocketPad(Transform building, float front)
        {
            // The apron lies on the building's negative z side, front + 8 m from its origin, which
            // is behind the building.
            Vector3 apron = building.TransformPoint(new Vector3(0f, 0f, -front - 8f));
            _vehicles.Rocket(_root, apron, building.eulerAngles.y);
            // The rocket pad enters the third-ring plot list with a 4 m figure, and its centre is
            // repeated in the last two slots.
            _thirdRingPlots.Add((apron, 4f, apron, apron));
        }
        private SkyCatalog LoadSky()
        {
            // Unlike LoadLayout, a missing sky file is not logged here; it just yields the empty
            // catalogue.
            var asset = Resources.Load<TextAsset>(SkyResource);
            if (asset == null) return SkyCatalog.Empty;
            // Only FormatException is caught and logged with the file name; other exceptions from
            // SkyLoader propagate to the caller.
            try { return SkyLoader.Load(asset.text); }
            catch (System.FormatException exception)
            {
                _context.Log.Error("sky.json: " + exception.Message);
                return SkyCatalog.Empty;
            }
        }

        // -------------------------------------------------------------
        // Science and Sports: a five-a-side pitch, a basketball court and a sprint track.
        // -------------------------------------------------------------
        private void BuildSportsGround(Transform building, float front)
        {
            // Everything on the sports ground hangs under the director's group, which takes the
            // building's position and rotation, so every offset below is in the building's frame.
            var director = Shapes.Group("SportsGround", _root, building.position,
                building.rotation).AddComponent<SportsDirector>();
            // The director gets the sports facts and the same SprintLength that spaces the two
            // sprint gates further down.
            director.Init(_context, LoadSportsFacts(), SprintLength);
            Transform site = director.transform;

            var white = _palette.Get(GreyboxPalette.White);

            // The pitch.
            var pitch = Shapes.Group("Pitch", site, new Vector3(0f, 0f, -front - 8f)).transform;
            // Five stripes, each PitchLength/5 long, are centred at (i-2)·PitchLength/5. With
            // PitchLength 20, that gives 4 m stripes at -8, -4, 0, 4 and 8, which tile -10 to 10
            // exactly. Even indices take PitchGreen.
            for (int i = 0; i < 5; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Stripe", pitch,
                    new Vector3((i - 2) * PitchLength / 5f, 0.02f, 0f),
                    new Vector3(PitchLength / 5f, 0.04f, PitchWidth),
                    _palette.Get(i % 2 == 0 ? PitchGreen : PitchStripe));
            }
            // For each side, a touchline runs at ±PitchWidth/2 and a goal line at ±PitchLength/2.
            // At y 0.045 they sit just above the stripes, whose tops are at 0.02 + 0.02 = 0.04.
            foreach (float side in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Cube, "Line", pitch,
                    new Vector3(0f, 0.045f, side * PitchWidth / 2f), new Vector3(PitchLength, 0.01f, 0.1f), white);
                Shapes.Visual(PrimitiveType.Cube, "Line", pitch,
                    new Vector3(side * PitchLength / 2f, 0.045f, 0f), new Vector3(0.1f, 0.01f, PitchWidth), white);
            }
            Shapes.Visual(PrimitiveType.Cube, "Halfway", pitch, new Vector3(0f, 0.045f, 0f),
                new Vector3(0.1f, 0.01f, PitchWidth), white);
            // The centre circle is a full 40-segment annulus, 1.6 to 1.7 m in radius. It is
            // positioned in world space from the pitch frame, 0.05 up so it clears the lines at
            // 0.045.
            SkyMeshes.Show("CentreCircle", pitch, SkyMeshes.Annulus(1.6f, 1.7f, 40, 0f, 360f), white).transform
                .SetPositionAndRotation(pitch.TransformPoint(new Vector3(0f, 0.05f, 0f)),
                    pitch.rotation * Quaternion.Euler(90f, 0f, 0f));

            // A single football body is created, and both goals receive it, so each goal trigger
            // watches this one ball.
            var ball = Ball("Football", pitch, Vector3.up * 0.4f, 0.5f, GreyboxPalette.White,
                GreyboxPalette.Dark, mass: 0.45f, bounce: 0.7f, id: "prop.football", range: 18f);
            // Side -1 builds GoalWest and side +1 builds GoalEast, one on each goal line.
            foreach (float side in new[] { -1f, 1f })
                Goal(pitch, side, director, ball);

            // The court.
            Transform court = Shapes.Group("Court", site, new Vector3(-14.5f, 0f, -3f)).transform;
            // The court floor is 7 m square, centred at -14.5, -3 in the site frame. The key mark
            // runs from x -3.5 to 0.5 across it.
            Shapes.Visual(PrimitiveType.Cube, "Floor", court, new Vector3(0f, 0.02f, 0f),
                new Vector3(7f, 0.04f, 7f), _palette.Get(Clay));
            Shapes.Visual(PrimitiveType.Cube, "Key", court, new Vector3(-1.5f, 0.045f, 0f),
                new Vector3(4f, 0.01f, 0.08f), white);
            // The basketball starts at court x 1 while the hoop group stands at x -3.2, so the
            // ball begins 4.2 m from the hoop's base.
            var basketball = Ball("Basketball", court, new Vector3(1f, 0.4f, 0f), 0.5f,
                new Color(0.95f, 0.5f, 0.15f), GreyboxPalette.Dark, mass: 0.6f, bounce: 0.85f,
                id: "prop.basketball", range: 12f);
            HoopStand(court, director, basketball);

            // The sprint track.
            Transform sprint = Shapes.Group("Sprint", site, new Vector3(15.5f, 0f, front + 1f)).transform;
            // The lane is centred at -SprintLength/2 and is SprintLength + 3 long, so it reaches
            // 1.5 m past each gate. With SprintLength 30, it runs from +1.5 to -31.5.
            Shapes.Visual(PrimitiveType.Cube, "Lane", sprint, new Vector3(0f, 0.02f, -SprintLength / 2f),
                new Vector3(2.6f, 0.04f, SprintLength + 3f), _palette.Get(Clay));
            foreach (float side in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Cube, "Edge", sprint,
                    new Vector3(side * 1.25f, 0.045f, -SprintLength / 2f), new Vector3(0.08f, 0.01f, SprintLength + 3f), white);
            }
            // The start is at z 0 and the finish at -SprintLength, so the gap between the two
            // trigger lines equals the length passed to the director.
            SprintGate(sprint, 0f, "sport.start", director, finish: false);
            SprintGate(sprint, -SprintLength, "sport.finish", director, finish: true);

            // The pitch and the court enter the plot list with their centre repeated. The sprint
            // entry instead carries two points 2 m beyond each gate along the lane.
            var spot = pitch.position;
            _thirdRingPlots.Add((spot, 12f, spot, spot));
            _thirdRingPlots.Add((court.position, 5f, court.position, court.position));
            _thirdRingPlots.Add((sprint.position, 2f, sprint.TransformPoint(new Vector3(0f, 0f, 2f)),
                sprint.TransformPoint(new Vector3(0f, 0f, -SprintLength - 2f))));
        }

        /// <summary>A ball, with its grabbable face, and the physics that carries it.</summary>
        private Rigidbody Ball(string name, Transform parent, Vector3 at, float size, Color colour,
            Color seams, float mass, float bounce, string id, float range)
        {
            // The ball comes from Shapes.Solid, and SetSurface reads its Collider below, so the
            // sphere is expected to carry one.
            var ball = Shapes.Solid(PrimitiveType.Sphere, name, parent, at, Vector3.one * size,
                _palette.Get(colour));
            // The seam discs are scaled 1.02 so their rims poke just outside the sphere. With a
            // cylinder's 2-unit height, a scale of 0.03 makes them 0.06 thick. The second disc is
            // turned 90° about x so the two seams cross.
            Shapes.Visual(PrimitiveType.Cylinder, "Seam", ball.transform, Vector3.zero,
                new Vector3(1.02f, 0.03f, 1.02f), _palette.Get(seams));
            Shapes.Visual(PrimitiveType.Cylinder, "Seam", ball.transform, Vector3.zero,
                new Vector3(1.02f, 0.03f, 1.02f), _palette.Get(seams), Quaternion.Euler(90f, 0f, 0f));

            var body = ball.AddComponent<Rigidbody>();
            body.mass = mass;
            // Interpolation smooths the drawn position between physics steps, which matters for a
            // ball the player carries and throws.
            body.interpolation = RigidbodyInterpolation.Interpolate;
            // A ball in the grass: damped, sprung, rolling to a stop.
            PhysicsCompat.SetDamping(body, 0.15f, 0.3f);
            PhysicsCompat.SetSurface(ball.GetComponent<Collider>(), 0.5f, bounce, false, true);

            // The Grabbable id is the prop key given by the caller. BallHome is given the world
            // position just set, together with the range.
            ball.AddComponent<Grabbable>().Init(id, false);
            ball.AddComponent<BallHome>().Init(ball.transform.position, range);
            // The Rigidbody is returned so the goal and hoop triggers can be told which body to
            // watch.
            return body;
        }

        /// <summary>A football goal: two posts, a bar and a back net, with a trigger behind the line.</summary>
        private void Goal(Transform pitch, float side, SportsDirector director, Rigidbody ball)
        {
            // The goal stands on the goal line at ±PitchLength/2. A yaw of 90° maps local +z to
            // pitch +x, so for the west goal local -z points outward along -x. The east goal's
            // -90° does the same toward +x, which puts the net behind the line on both sides.
            var goal = Shapes.Group(side < 0f ? "GoalWest" : "GoalEast", pitch,
                new Vector3(side * PitchLength / 2f, 0f, 0f),
                Quaternion.Euler(0f, side < 0f ? 90f : -90f, 0f)).transform;
            var frame = _palette.Get(GreyboxPalette.White);
            var netCloth = _palette.Get(new Color(0.86f, 0.88f, 0.92f));

            // The posts stand at ±1.6 and are 0.12 thick, so they span out to ±1.66; the 3.32 m
            // bar covers exactly that width.
            foreach (float across in new[] { -1.6f, 1.6f })
                Shapes.Solid(PrimitiveType.Cube, "Post", goal, new Vector3(across, 0.85f, 0f),
                    new Vector3(0.12f, 1.7f, 0.12f), frame);
            Shapes.Solid(PrimitiveType.Cube, "Bar", goal, new Vector3(0f, 1.7f, 0f),
                new Vector3(3.32f, 0.12f, 0.12f), frame);
            Shapes.Solid(PrimitiveType.Cube, "NetBack", goal, new Vector3(0f, 0.85f, -1.1f),
                new Vector3(3.2f, 1.7f, 0.05f), netCloth);
            Shapes.Solid(PrimitiveType.Cube, "NetTop", goal, new Vector3(0f, 1.7f, -0.55f),
                new Vector3(3.2f, 0.05f, 1.1f), netCloth);
            foreach (float across in new[] { -1.6f, 1.6f })
                Shapes.Solid(PrimitiveType.Cube, "NetSide", goal, new Vector3(across, 0.85f, -0.55f),
                    new Vector3(0.05f, 1.7f, 1.1f), netCloth);

            // The trigger box is centred at -0.65 and is 0.8 deep, so it spans 0.25 to 1.05 behind
            // the line and stops short of the back net at 1.1. Its height runs from 0.05 to 1.65,
            // below the bar, and its width of ±1.5 stays inside the posts.
            var inside = Shapes.Group("Inside", goal, new Vector3(0f, 0.85f, -0.65f));
            var trigger = inside.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(3f, 1.6f, 0.8f);
            inside.AddComponent<BallGoal>().Init(director, ball);
        }

        /// <summary>A basketball hoop: a pole, a board, a ring and a net that catches the ball.</summary>
        private void HoopStand(Transform court, SportsDirector director, Rigidbody ball)
        {
            // The board is 1.05 tall, centred at 3.05, so it spans about 2.53 to 3.58. The ring
            // sits 0.5 m in front of the board at a height of 2.6.
            var hoop = Shapes.Group("Hoop", court, new Vector3(-3.2f, 0f, 0f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", hoop, new Vector3(-0.3f, 1.6f, 0f),
                new Vector3(0.16f, 1.6f, 0.16f), _palette.Get(new Color(0.3f, 0.34f, 0.45f)));
            Shapes.Solid(PrimitiveType.Cube, "Board", hoop, new Vector3(0f, 3.05f, 0f),
                new Vector3(0.08f, 1.05f, 1.6f), _palette.Get(GreyboxPalette.White));
            // The square sits at x 0.045, just outside the board's front face at 0.04.
            Shapes.Visual(PrimitiveType.Cube, "Square", hoop, new Vector3(0.045f, 2.9f, 0f),
                new Vector3(0.01f, 0.45f, 0.6f), _palette.Get(new Color(0.9f, 0.3f, 0.2f)));

            var ring = new Vector3(0.5f, 2.6f, 0f);
            int rimParts = 12;
            var rimMaterial = _palette.Get(new Color(1f, 0.45f, 0.1f));
            float rimRadius = 0.38f;
            // Twelve small solid spheres are placed every 30° around a 0.38 m radius, giving the
            // rim a collidable outline. The annulus drawn after them (0.355 to 0.405) straddles
            // that same radius.
            for (int i = 0; i < rimParts; i++)
            {
                float angle = i * Mathf.PI * 2f / rimParts;
                Shapes.Solid(PrimitiveType.Sphere, "Rim", hoop,
                    ring + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * rimRadius,
                    Vector3.one * 0.07f, rimMaterial);
            }
            SkyMeshes.Show("Ring", hoop, SkyMeshes.Annulus(0.355f, 0.405f, 32, 0f, 360f), rimMaterial).transform
                .SetPositionAndRotation(hoop.TransformPoint(ring), hoop.rotation * Quaternion.Euler(90f, 0f, 0f));
            // The net narrows to 0.6 of the rim radius (0.228 m) and hangs 0.4 m down. Its cords
            // are offset half a step, at 22.5° plus multiples of 45°.
            float netRadius = rimRadius * 0.6f;
            float netDrop = 0.4f;
            var cordMaterial = _palette.Get(GreyboxPalette.White);
            int cords = 8;
            for (int i = 0; i < cords; i++)
            {
                float angle = (i + 0.5f) * Mathf.PI * 2f / cords;
                var top = ring + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * rimRadius;
                var bottom = ring + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * netRadius - Vector3.up * netDrop;
                // Each cord is a unit cube centred between its two ends and stretched to their
                // distance. The horizontal drop of 0.152 and vertical drop of 0.4 give about 0.428
                // m. FromToRotation then aims its up axis along the cord.
                Shapes.Visual(PrimitiveType.Cube, "Cord", hoop, (top + bottom) / 2f,
                    new Vector3(0.02f, Vector3.Distance(top, bottom), 0.02f), cordMaterial,
                    Quaternion.FromToRotation(Vector3.up, bottom - top));
            }

            // The trigger box spans 0.1 to 0.3 m below the ring. It is 0.456 wide, and its
            // half-width of 0.228 matches the net's bottom radius, so only a ball dropping through
            // the rim and down the net reaches it.
            var through = Shapes.Group("Through", hoop, ring - Vector3.up * 0.2f);
            var trigger = through.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(rimRadius * 1.2f, 0.2f, rimRadius * 1.2f);
            through.AddComponent<DralaRia.Game.Sports.Hoop>().Init(director, ball);
        }

        /// <summary>A sprint line: a mark across the lane, and a trigger the stopwatch starts or stops on.</summary>
        private void SprintGate(Transform track, float z, string key, SportsDirector director, bool finish)
        {
            // A finish gate has red tape and a start gate has green tape; otherwise the two are
            // built the same way.
            var gate = Shapes.Group(finish ? "Finish" : "Start", track, new Vector3(0f, 0f, z)).transform;
            var tape = _palette.Get(finish ? new Color(0.95f, 0.3f, 0.3f) : new Color(0.3f, 0.75f, 0.4f));
            foreach (float across in new[] { -1f, 1f })
                Shapes.Solid(PrimitiveType.Cube, "Post", gate, new Vector3(across * 1.6f, 1.4f, 0f),
                    new Vector3(0.15f, 2.8f, 0.15f), tape);
            Shapes.Bevel("Banner", gate, new Vector3(0f, 2.75f, 0f), new Vector3(3.4f, 0.55f, 0.1f), 0.04f, tape, false);
            // The label sits at z 0.06, just in front of the banner's 0.05 half-thickness. Its
            // text is looked up from the key, and when there are no fonts, null is passed as the
            // font.
            Shapes.Label(_context.Text.Get(key), gate, new Vector3(0f, 2.75f, 0.06f), 0.07f,
                GreyboxPalette.White, facesPositiveZ: true, font: _context.Fonts?.Heavy);
            Shapes.Visual(PrimitiveType.Cube, "Line", gate, new Vector3(0f, 0.045f, 0f),
                new Vector3(2.5f, 0.01f, 0.12f), _palette.Get(GreyboxPalette.White));

            // The trigger spans from the ground up to 2.4 m and is 3 m wide, wider than the 2.6 m
            // lane. SprintLine gets the director and whether this gate stops the stopwatch.
            var inside = Shapes.Group("Line", gate, new Vector3(0f, 1.2f, 0f));
            var trigger = inside.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(3f, 2.4f, 0.5f);
            inside.AddComponent<SprintLine>().Init(director, finish);
        }

        /// The sports' names, directions and texts (Resources/ZenvovanContent/sports.json).
        private SportsFacts LoadSportsFacts()
        {
            var asset = Resources.Load<TextAsset>(SportsResource);
            if (asset == null) return SportsFacts.Empty;
            // As with the sky file, only FormatException is caught; a missing file silently yields
            // SportsFacts.Empty.
            try { return SportsLoader.Load(asset.text); }
            catch (System.FormatException exception)
            {
                _context.Log.Error("sports.json: " + exception.Message);
                return SportsFacts.Empty;
            }
        }
        /// <summary>The inner ring road's centre radius.</summary>
        private float RingRoad => _rings.InnerRoad;
        /// <summary>One ring road's tile, in metres.</summary>
        private float RoadTile => _rings.RoadTile;

        // ---------------------------------------------------------------------
        // Content
        // ---------------------------------------------------------------------

        /// <summary>Reads the three layout files; says which one broke rather than quietly building nothing.</summary>
        private void LoadLayoutContent()
        {
            // Each LoadLayout call returns null after logging, and the ?? supplies a fallback: a
            // new IslandLayout, CityRings.Default(), or an empty building catalogue.
            _island = LoadLayout(IslandResource, IslandLayout.Load) ?? new IslandLayout();
            _rings = LoadLayout(CityRingsResource, CityRings.Load) ?? CityRings.Default();
            _skillBuildings = LoadLayout(SkillBuildingsResource, SkillBuildingsLoader.Load)
                              ?? SkillBuildingCatalog.Empty;

            // Checked before anything is built: a file that breaks a rule would otherwise build a city
            // that silently overlaps.
            var problems = _rings.Problems(ThirdRingPlots());
            if (problems.Count > 0)
            {
                foreach (var problem in problems) _context.Log.Error("skill_buildings.json / city_rings.json: " + problem);
                _context.Log.Error("The third ring is not built.");
                _skillBuildings = SkillBuildingCatalog.Empty;
            }

            // The helipad counts as kept clear when some KeepClear spot lies within 1 m of
            // HelipadAt on the ground plane. When it does not, an error is logged but loading
            // carries on.
            if (!_rings.KeepClear.Exists(spot => new Vector2(spot.X - HelipadAt.x, spot.Z - HelipadAt.z).magnitude < 1f))
            {
                _context.Log.Error("city_rings.json: the helipad is not kept clear.");
            }

            // Every ring's row area must stay inside the coast trees.
            for (int ring = 0; ring < 4; ring++)
            {
                var area = _rings.RowArea(ring);
                foreach (var (x, z) in area.Corners())
                {
                    if (IslandLayout.Measure(x, z) > _island.Coast - CoastMargin)
                    {
                        _context.Log.Error("city_rings.json: the fourth ring reaches the coast trees "
                                           + $"({_island.Coast} m); grow the island (island.json).");
                        return;
                    }
                }
            }
        }

        /// The intended third-ring positions, for the content validator.
        private List<(string Id, Plot Plot)> ThirdRingPlots()
        {
            // Each building's id is paired with the plot PlotOf gives it under the current rings,
            // in catalogue order.
            var result = new List<(string, Plot)>();
            foreach (var building in _skillBuildings.Buildings)
                result.Add((building.Id, _skillBuildings.PlotOf(building, _rings)));
            return result;
        }

        /// <summary>
        /// The doubles are narrowed to float, and the point is dropped onto the ground at y 0.
        /// </summary>
        private static Vector3 At(double x, double z) => new Vector3((float)x, 0f, (float)z);

        /// A plot's facing, on the ground plane.
        private static Quaternion Facing(Plot plot)
            => Quaternion.LookRotation(new Vector3((float)plot.FacingX, 0f, (float)plot.FacingZ));

        /// <summary>Reads one layout file, or says why it could not rather than building without it.</summary>
        private T LoadLayout<T>(string resource, System.Func<string, T> parse) where T : class
        {
            // Unlike the sky and sports loaders, a missing file is logged here and any exception
            // is caught. Null is the failure signal, which the class constraint allows.
            var asset = Resources.Load<TextAsset>(resource);
            if (asset == null) { _context.Log.Error($"Missing Resources/{resource}.json."); return null; }
            try { return parse(asset.text); }
            catch (System.Exception exception)
            {
                _context.Log.Error($"Resources/{resource}.json: {exception.Message}");
                return null;
            }
        }

        // ---------------------------------------------------------------------
        // The island
        // ---------------------------------------------------------------------

        /// <summary>A point on the island's outline, at an angle and a size.</summary>
        private static Vector3 OnIsland(float degrees, float size)
        {
            // The point comes from IslandLayout.PointAt and is set on the ground at y 0.
            var (x, z) = IslandLayout.PointAt(degrees, size);
            return new Vector3((float)x, 0f, (float)z);
        }

        /// <summary>Every place the guide knows: the landmarks, then the rings, in building order.</summary>
        private IEnumerable<(string Label, Vector3 At)> AllGuidePlaces()
        {
            // The enumeration is lazy: _thirdRingPlaces is filled by BuildSkillBuilding, so
            // enumerating before BuildThirdRing yields only GuidePlaces.
            foreach (var place in GuidePlaces) yield return place;
            foreach (var place in _thirdRingPlaces) yield return place;
        }

        /// <summary>The third ring of skill buildings, in file order, then its pavements and the pet shelter.</summary>
        private void BuildThirdRing()
        {
            // An empty catalogue also skips the pavements and the pet shelter.
            if (_skillBuildings.Buildings.Count == 0) return;

            foreach (var building in _skillBuildings.Buildings)
                BuildSkillBuilding(building, _skillBuildings.PlotOf(building, _rings));
            BuildThirdRingPavements();
            BuildPetShelter();
        }

        private static Color ColourOf(string hex)
        {
            var (r, g, b) = SkillBuildingCatalog.ParseColour(hex);
            return new Color(r, g, b);
        }
        /// <summary>
        /// One third-ring building from its file entry: the greybox landmark in the place's palette, a
        /// facade feature, a verb for each indoor station that names an activity, and the building's own
        /// discovery mission on its own trigger.
        /// </summary>
        private void BuildSkillBuilding(SkillBuilding data, Plot plot)
        {
            // The roof is gable only for the exact string "gable"; any other value gives a flat
            // roof. The front, half the depth, is the distance from the centre to the door face
            // that later offsets use.
            var position = At(plot.X, plot.Z);
            var size = new Vector3(data.Width, data.Height, data.Depth);
            var style = new LandmarkStyle
            {
                Name = data.Name, NameKey = data.NameKey, Size = size,
                RoofShape = data.Roof == "gable" ? RoofShape.Gable : RoofShape.Flat,
                // A greybox in the place's own palette, and lit so the building shows the way to it.
                Lit = true, Door = true, WindowRows = 0,
                Wall = ColourOf(data.Wall), Trim = ColourOf(data.Trim),
                Roof = ColourOf(data.RoofColor), Accent = ColourOf(data.Accent),
            };
            var landmark = _landmarks.Build(_root, position, Facing(plot), style, _context.Text.Get(style.NameKey));
            var front = size.z / 2f;

            Emblem(landmark, data.Emblem, style);
            BuildFacadeFeature(data.Id, landmark, size, style);
            BuildSkillBuildingExtras(data.Id, landmark, front);

            // The verbs, one per station that hangs an activity of the right place. A placed spot is
            // used; a station nothing hangs reads as coming soon rather than standing empty.
            var stations = new RoomStation[data.Stations.Count];
            // Station colours cycle through StationColors by index modulo its length; with three
            // colours, the fourth station reuses the first.
            for (int i = 0; i < stations.Length; i++)
            {
                // A station with a playable spot gets a working RoomStation. Without one,
                // RoomStation.Soon is built from the station key.
                var spot = PlayableSpot(data.NameKey, data.Stations[i]);
                var colour = StationColors[i % StationColors.Length];
                stations[i] = spot != null
                    ? new RoomStation(spot, colour)
                    : RoomStation.Soon(data.Stations[i], colour);
            }
            Interior(landmark, size, style, stations);

            // The sign the guide names: a trigger just at the door the player walks through.
            Discovery(landmark, data.Id, data.NameKey,
                new Vector3(0f, 0f, front + 4f), new Vector3(size.x + 6f, 4f, 9f));

            // Its own giver: named in the file, given a body shaped to their numbers, spoken to by a
            // script the file names.
            var giver = data.Giver;
            var look = new NpcAppearance
            {
                Body = ColourOf(giver.Body), Skin = ColourOf(giver.Skin), Hair = ColourOf(giver.Hair),
                Trousers = ColourOf(giver.Trousers), Goggles = false,
                Height = giver.Height, Hat = giver.Hat, Glasses = giver.Glasses, Neck = giver.Neck,
            };
            // Givers are keyed by id, so a second building naming the same giver id replaces the
            // first entry. The giver stands 2.8 m to the side and 2.4 m out from the door face.
            _givers[giver.Id] = DralaRia.Game.Characters.NpcFactory.Create(_context, giver.Id,
                giver.NameKey, giver.Dialogue, look, _root, landmark.TransformPoint(new Vector3(-2.8f, 0f, front + 2.4f)),
                landmark.rotation);
            // The building's place for the guide, and its frame.
            _thirdRingPlaces.Add((data.Id, position));
            // Frames are also keyed by id, while the places list keeps every entry, duplicates
            // included.
            _thirdRingFrames[data.Id] = (position, landmark.rotation);

            // A corner building gets a path from its door to the road.
            _ringPlots.Add(plot);
            // For a corner plot, a path runs from 0.5 m inside the door face to the road point
            // RoadFromDoor gives.
            if (plot.Corner)
            {
                var road = _rings.RoadFromDoor(plot);
                _ringPaths.Add((landmark.TransformPoint(new Vector3(0f, 0f, front - 0.5f)), At(road.Item1, road.Item2)));
            }
        }

        /// <summary>The catalogue's own spot for this station, or null while it hangs nothing playable.</summary>
        private string PlayableSpot(string placeKey, string stationKey)
        {
            // The first activity matching both the place key and the station's title key, with a
            // non-empty Spot, wins. With none, null is returned, which makes the station a
            // coming-soon one.
            foreach (var activity in _context.Activities.Catalog.All)
            {
                if (activity.Place == placeKey && activity.TitleKey == stationKey && !string.IsNullOrEmpty(activity.Spot))
                    return activity.Spot;
            }
            return null;
        }
    }
}
