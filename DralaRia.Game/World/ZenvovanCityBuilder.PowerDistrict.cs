/*
 * Builds four landmarks on the shared ZenvovanCityBuilder: two activity buildings, the Academy,
 * and the fenced power district. Each landmark follows the same sequence. Building turns a
 * LandmarkStyle into a parent transform. Shapes, Prop and art spawns then add decoration in that
 * parent's local space. Interior fills the room with RoomStations, and Discovery places a trigger
 * volume in front of the door. In the power district, BuildPowerPlant creates one PowerPlantShow
 * and registers every glowing renderer, spinner, light and running-only object with it. That show
 * is the one place that switches the plant's appearance between off and running.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Activities;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void BuildMemoryLab(Vector3 position)
        {
            var size = new Vector3(10f, 9f, 10f);
            var style = new LandmarkStyle
            {
                Name = "MemoryLab",
                NameKey = "place.memory_lab",
                Size = size,
                RoofShape = RoofShape.Flat,
                Lit = true,
                Door = true,
                WindowRows = 1,
                Wall = new Color(0.62f, 0.6f, 0.97f),
                Trim = new Color(0.33f, 0.29f, 0.66f),
                Roof = new Color(0.42f, 0.38f, 0.8f),
                Accent = new Color(0.35f, 0.85f, 0.95f)
            };
            // Every later Shapes call in this method is parented to this transform, so offsets are
            // relative to the building's centre and facing.
            var building = Building(position, style);

            // Sits on the flat roof at size.y + 1 and turns at 12 degrees per second about its y
            // axis.
            var well = Shapes.Visual(PrimitiveType.Sphere, "Dome", building,
                new Vector3(0f, size.y + 1f, 0f), new Vector3(7f, 5f, 7f),
                _palette.Get(new Color(0.75f, 0.9f, 1f), true), null);
            well.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 12f, 0f);

            Color[] colors =
            {
                new Color(1f, 0.4f, 0.4f), new Color(0.4f, 0.9f, 0.5f),
                new Color(0.4f, 0.6f, 1f), new Color(1f, 0.85f, 0.3f)
            };
            // Lays a 4 by 2 grid of tiles on the front wall, just proud of the wall at size.z / 2
            // + 0.06. Columns fall at x = -2.7, -0.9, 0.9, 2.7 and rows at y = 4.4 and 6.0. The
            // colour index (c + r) % 4 shifts by one per row, so no column repeats a colour. The
            // palette flag is true only where (c + r) % 3 == 0: tiles (0,0), (2,1) and (3,0).
            for (var c = 0; c < 4; c++)
            {
                for (var r = 0; r < 2; r++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Tile" + c + r, building,
                        new Vector3(-2.7f + c * 1.8f, 4.4f + r * 1.6f, size.z / 2f + 0.06f),
                        new Vector3(1.4f, 1.3f, 0.1f),
                        _palette.Get(colors[(c + r) % 4], (c + r) % 3 == 0), null);
                }
            }
            Interior(building, size, style, new[]
            {
                new RoomStation("activity.memory_lab", new Color(0.6f, 0.55f, 1f)),
                new RoomStation("activity.memory_lab_pairs", new Color(0.35f, 0.8f, 0.95f))
            });
            // The volume sits 4 units in front of the front face and is 6 units wider than the
            // building. For this 10 by 10 lab that gives a 16 by 4 by 9 box centred at z = 9.
            Discovery(building, "location.memory_lab", "place.memory_lab",
                new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        private void BuildPuzzleWorkshop(Vector3 position)
        {
            var size = new Vector3(13f, 7f, 9f);
            var style = new LandmarkStyle
            {
                Name = "PuzzleWorkshop",
                NameKey = "place.puzzle_workshop",
                Size = size,
                RoofShape = RoofShape.Gable,
                Lit = true,
                Door = true,
                WindowRows = 1,
                KeepClear = new Rect(2.2f, 0f, FerryAlongside, 4.6f),
                Wall = new Color(0.99f, 0.82f, 0.4f),
                Trim = new Color(0.55f, 0.36f, 0.22f),
                Roof = new Color(0.36f, 0.6f, 0.85f),
                Accent = new Color(0.9f, 0.4f, 0.25f)
            };
            var building = Building(position, style);

            // Both gears are rotated 90 degrees about x so their discs face outward from the front
            // wall. Their spin rates have opposite signs, so they turn against each other.
            var gearA = Shapes.Visual(PrimitiveType.Cylinder, "GearA", building,
                new Vector3(TubeWidth, 3f, size.z / 2f + 0.2f), new Vector3(2.6f, 0.15f, 2.6f),
                _palette.Get(new Color(0.55f, 0.58f, 0.65f), false), Quaternion.Euler(90f, 0f, 0f));
            gearA.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 45f, 0f);
            var gearB = Shapes.Visual(PrimitiveType.Cylinder, "GearB", building,
                new Vector3(5.6f, 1.6f, size.z / 2f + 0.25f), new Vector3(1.6f, 0.15f, 1.6f),
                _palette.Get(new Color(0.85f, 0.55f, 0.25f), false), Quaternion.Euler(90f, 0f, 0f));
            gearB.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, -75f, 0f);

            // Stacks three crates 0.9 apart in height (y = 0.45, 1.35, 2.25), which leaves a 0.05
            // gap between cubes of size 0.85. Prop takes a world position, so each local point is
            // converted through building.TransformPoint first.
            for (var i = 0; i < 3; i++)
            {
                Prop(PrimitiveType.Cube, "WorkshopCrate",
                    building.TransformPoint(new Vector3(-4.5f, 0.45f + i * 0.9f, size.z / 2f + 1.5f)),
                    Vector3.one * 0.85f, GreyboxPalette.Wood, 5f, 0.05f, "prop.crate");
            }

            // Placed 2.2 units out from the front wall on the right side, beside the gears rather
            // than on the door's centre line.
            TestStation.Create(_context, building,
                new Vector3(5.2f, 0f, size.z / 2f + 2.2f), Quaternion.identity);

            Interior(building, size, style, new[]
            {
                new RoomStation("activity.puzzle_workshop", new Color(1f, 0.8f, 0.3f)),
                new RoomStation("activity.puzzle_workshop_slide", new Color(0.3f, 0.7f, 1f))
            });
            Discovery(building, "location.puzzle_workshop", "place.puzzle_workshop",
                new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        // --- The Academy: a little museum temple ---
        private void BuildAcademy(Vector3 position)
        {
            // The width comes from the SecretClearOfBoats constant rather than a literal. That
            // width also feeds the Discovery box below.
            var size = new Vector3(SecretClearOfBoats, 8f, 9f);
            var style = new LandmarkStyle
            {
                Name = "Academy",
                NameKey = "place.academy",
                Size = size,
                RoofShape = RoofShape.Flat,
                Lit = true,
                Door = true,
                SignForward = 2.6f,
                Wall = GreyboxPalette.White,
                Trim = new Color(0.62f, 0.66f, 0.76f),
                Roof = new Color(0.35f, 0.5f, 0.8f),
                Accent = new Color(0.35f, 0.5f, 0.8f)
            };
            var building = Building(position, style);

            // The portico outside the doors: columns, pediment, front steps.
            for (var i = 0; i < 5; i++)
            {
                if (i == 2) continue; // gap for the doors
                Shapes.Solid(PrimitiveType.Cylinder, "Column" + i, building,
                    new Vector3(-5.2f + i * 2.6f, 2.6f, size.z / 2f + 1.4f),
                    new Vector3(0.7f, 2.6f, 0.7f), _palette.Get(GreyboxPalette.Stone, false), null);
            }
            // Its underside, at 5.4 - 0.3 = 5.1, rests just under the column tops at 5.2. Its 13.4
            // width overhangs the outer columns.
            Shapes.Solid(PrimitiveType.Cube, "Portico", building,
                new Vector3(0f, 5.4f, size.z / 2f + 1.4f), new Vector3(13.4f, 0.6f, 2.4f),
                _palette.Get(GreyboxPalette.White, false), null);
            // A cube turned 45 degrees about z becomes a diamond, and its upper half rises above
            // the portico as a triangular pediment. It is Visual, so it adds no collider.
            Shapes.Visual(PrimitiveType.Cube, "Pediment", building,
                new Vector3(0f, 6f, size.z / 2f + 1.4f), new Vector3(4.5f, 4.5f, 2.2f),
                _palette.Get(GreyboxPalette.White, false), Quaternion.Euler(0f, 0f, 45f));
            // Being 0.14 thick and centred at 0.07, the step slab sits exactly on the ground in
            // front of the columns.
            Shapes.Solid(PrimitiveType.Cube, "Steps", building,
                new Vector3(0f, 0.07f, size.z / 2f + 3.2f), new Vector3(8f, 0.14f, 1.6f),
                _palette.Get(GreyboxPalette.Stone, false), null);

            Discovery(building, "location.academy", "place.academy",
                new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));

            BuildBrainMachineCorner(building, size);

            Interior(building, size, style, new[]
            {
                new RoomStation("activity.academy_coins", new Color(1f, 0.78f, 0.25f))
            });
        }

        // --- PowerDistrict: the fenced district behind a locked gate ---
        private void BuildPowerDistrict(Vector3 center)
        {
            // FacingPlaza gives the group's rotation, so every offset below is expressed in
            // district space, with the gate side at +z.
            var district = Shapes.Group("PowerDistrict", _root, center, FacingPlaza(center));
            var fenceMaterial = _palette.Get(new Color(0.55f, 0.55f, 0.6f), false);

            // Fenced compound with a gated side; the gate is the lock.
            Shapes.Solid(PrimitiveType.Cube, "FenceSouth", district.transform,
                new Vector3(0f, 1.7f, -12f), new Vector3(36f, 3.4f, 0.4f), fenceMaterial);
            Shapes.Solid(PrimitiveType.Cube, "FenceEast", district.transform,
                new Vector3(18f, 1.7f, 0f), new Vector3(0.4f, 3.4f, 24f), fenceMaterial);
            Shapes.Solid(PrimitiveType.Cube, "FenceWest", district.transform,
                new Vector3(-18f, 1.7f, 0f), new Vector3(0.4f, 3.4f, 24f), fenceMaterial);
            Shapes.Solid(PrimitiveType.Cube, "FenceNorthL", district.transform,
                new Vector3(-10.75f, 1.7f, 12f), new Vector3(14.5f, 3.4f, 0.4f), fenceMaterial);
            Shapes.Solid(PrimitiveType.Cube, "FenceNorthR", district.transform,
                new Vector3(10.75f, 1.7f, 12f), new Vector3(14.5f, 3.4f, 0.4f), fenceMaterial);

            // Index 0 is the yellow hazard material and index 1 is the dark one. The pillars,
            // arch, panel and stripes pick between the two.
            var worn = new[]
            {
                _palette.Get(new Color(1f, 0.8f, 0.1f), false),
                _palette.Get(GreyboxPalette.Dark, false)
            };
            // The pillars stand on the edges of the opening at x = ±3.5. The 7.9-wide arch spans
            // their outer faces (7 + 0.9).
            Shapes.Solid(PrimitiveType.Cube, "GatePillarL", district.transform,
                new Vector3(-3.5f, 2.6f, 12f), new Vector3(0.9f, 5.2f, 0.9f), worn[1]);
            Shapes.Solid(PrimitiveType.Cube, "GatePillarR", district.transform,
                new Vector3(3.5f, 2.6f, 12f), new Vector3(0.9f, 5.2f, 0.9f), worn[1]);
            Shapes.Solid(PrimitiveType.Cube, "GateArch", district.transform,
                new Vector3(0f, 5.5f, 12f), new Vector3(7.9f, 0.8f, 0.9f), worn[0]);
            // The label is set at z = 12.6, in front of the arch's face, and its text comes from
            // the localisation lookup, not a literal.
            Shapes.ExtrudedLabel(_context.Text.Get("place.power_district"), district.transform,
                new Vector3(0f, 5.5f, 12.6f), 0.55f, GreyboxPalette.Dark,
                new Color(0.45f, 0.35f, 0.05f), 0.12f, _context.Fonts.Heavy, true);

            // The gate with warning stripes; it is the locked door of the zone.
            var gate = Shapes.Group("Gate", district.transform, new Vector3(0f, 0f, 12f), null).transform;
            // The panel is 6.1 wide, which exactly fills the space between the pillars' inner
            // faces (3.05 on each side). It is 4.6 tall and centred at 2.3, so it stands on the
            // ground.
            var panel = Shapes.Solid(PrimitiveType.Cube, "Panel", gate, new Vector3(0f, 2.3f, 0f),
                new Vector3(6.1f, 4.6f, 0.3f), worn[0]).transform;
            // The stripes are children of the scaled panel. If the panel transform carries its
            // size as scale, these numbers are fractions of it: the x offsets spread over about
            // ±2.2 world units, a y scale of 1 spans the full height, and z = 0.55 puts them just
            // in front of the face.
            for (var i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Stripe" + i, panel,
                    new Vector3(-0.36f + i * 0.24f, 0f, 0.55f), new Vector3(0.09f, 1f, 0.2f),
                    worn[1], Quaternion.Euler(0f, 0f, 30f));
            }
            // The LockedDoor is placed on the Gate group, and the panel is passed to it
            // separately.
            gate.gameObject.AddComponent<LockedDoor>().Init(_context, "door.power_district",
                "zone.power_district", "door.locked.power", panel);

            BuildPowerPlant(district.transform);
            // The power box and the electrician are placed at z = 14.6 and 15.4. That is beyond
            // the north fence at z = 12, so both stand outside the yard by the gate.
            BuildPowerBox(district.transform, new Vector3(7.5f, 0f, 14.6f));
            BuildElectrician(district.transform, new Vector3(10.2f, 0.06f, 15.4f));

            // Grabbable traffic cones the child can knock over.
            var coneInfo = new[]
            {
                new Vector3(-7f, 0f, 3f), new Vector3(-5.4f, 0f, 4.4f),
                new Vector3(-3.8f, 0f, 3f), new Vector3(-6.2f, 0f, 5.8f)
            };
            for (var i = 0; i < coneInfo.Length; i++)
            {
                // Each cone gets a yaw of i * 30 degrees and is shifted in z by CoastMargin. A
                // null result skips that cone without affecting the others.
                var cone = _art.Spawn(_art.Pick("road.cone", 0), district.transform,
                    coneInfo[i] + new Vector3(0f, 0f, CoastMargin), i * 30f, ArtCollision.Box, 1f);
                if (cone == null) continue;
                // The second argument, true, keeps the cone's world pose as it moves from the
                // district group to _root. Once free, the rigidbody moves the cone in world space,
                // not under the district's transform.
                cone.Root.SetParent(_root, true);
                var body = cone.Root.gameObject.AddComponent<Rigidbody>();
                body.mass = 2f;
                body.interpolation = RigidbodyInterpolation.Interpolate;
                // Damping goes through PhysicsCompat rather than the Rigidbody properties
                // directly.
                PhysicsCompat.SetDamping(body, 0.05f, 0.3f);
                cone.Root.gameObject.AddComponent<Grabbable>().Init("prop.cone", false);
            }

            // Centred at z = 17, the volume lies outside the gate, so it can fire without passing
            // the lock.
            Discovery(district.transform, "location.power_district", "place.power_district",
                new Vector3(0f, 0f, 17f), new Vector3(SecretClearOfBoats, 4f, 8f));
        }

        /// <summary>The district's show: a big two-tower Tesla field churning behind its fence.</summary>
        private void BuildPowerPlant(Transform zone)
        {
            // Each registration below goes to this component. A Glow pairs a renderer with a lit
            // and an unlit material, and every renderer is created wearing the unlit one. A Turn
            // pairs a spinner with a running speed and Vector3.zero. Objects passed to
            // AddRunningOnly, and lights, are handed over as they are.
            var show = zone.gameObject.AddComponent<PowerPlantShow>();
            show.Init(_context, "mission.power_outage");

            var metal = _palette.Get(GreyboxPalette.Dark, false);
            var offGlow = _palette.Get(new Color(0.16f, 0.17f, 0.22f), false);
            var lit = new Color(0.45f, 0.95f, 1f);

            // Concrete pad and a generator block.
            Shapes.Bevel("Platform", zone, new Vector3(0f, 0.15f, -4f), new Vector3(13f, 0.3f, 7f), 0.08f,
                _palette.Get(new Color(0.62f, 0.64f, 0.7f), false));
            Shapes.Bevel("GeneratorBase", zone, new Vector3(0f, 0.6f, -4.5f), new Vector3(5.8f, 0.6f, 2.6f),
                0.1f, metal);
            var generator = Shapes.Group("Generator", zone, new Vector3(0f, 2.1f, -4.5f), null).transform;
            // The drum and bands are Visual, so this empty group's box is the generator's only
            // collider. The drum is 2.8 across, and the primitive's 2-unit height scaled by 2.6
            // makes it 5.2 long. The box is 5.2 by 2.8 by 2.8 to match.
            generator.gameObject.AddComponent<BoxCollider>().size = new Vector3(5.2f, 2.8f, 2.8f);

            // The drum lies on its side; yellow bands march straight across it.
            var side = Quaternion.Euler(0f, 0f, 90f);
            Shapes.Visual(PrimitiveType.Cylinder, "Drum", generator, Vector3.zero,
                new Vector3(2.8f, 2.6f, 2.8f), _palette.Get(new Color(0.2f, 0.55f, 0.68f), false), side);
            // Three bands sit at x = -1.8, 0 and 1.8. They are 2.95 across against the drum's 2.8,
            // so they stand out from its surface.
            for (var i = -1; i <= 1; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Band" + i, generator,
                    new Vector3(i * 1.8f, 0f, 0f), new Vector3(2.95f, 0.12f, 2.95f),
                    _palette.Get(new Color(1f, 0.8f, 0.15f), false), side);
            }
            // end takes only -1 and 1, which puts a ring at each end face, x = ±2.62, just past
            // the drum's 2.6 half-length.
            for (var end = -1; end <= 1; end += 2)
            {
                var ring = Shapes.Visual(PrimitiveType.Cylinder, "EndRing" + end, generator,
                    new Vector3(end * 2.62f, 0f, 0f), new Vector3(2f, 0.04f, 2f), offGlow, side);
                show.Add(new PowerPlantShow.Glow(ring.GetComponent<Renderer>(),
                    _palette.Get(lit, true), offGlow));
            }
            // The dials sit at x = -1, 0 and 1, at z = 1.42, just outside the drum's 1.4 radius.
            // Only the middle dial (i == 1) lights green; the other two light amber.
            for (var i = 0; i < 3; i++)
            {
                var dial = Shapes.Visual(PrimitiveType.Cylinder, "Dial" + i, generator,
                    new Vector3(-1f + i, 0.3f, 1.42f), new Vector3(0.42f, 0.03f, 0.42f), offGlow,
                    Quaternion.Euler(90f, 0f, 0f));
                show.Add(new PowerPlantShow.Glow(dial.GetComponent<Renderer>(),
                    _palette.Get(i == 1 ? new Color(0.5f, 1f, 0.5f) : new Color(1f, 0.85f, 0.35f), true),
                    offGlow));
            }

            // The spinning flywheel out the front.
            Shapes.Visual(PrimitiveType.Cylinder, "Axle", zone, new Vector3(3.2f, 2.1f, -4.5f),
                new Vector3(0.4f, 0.6f, 0.4f), _palette.Get(GreyboxPalette.Stone, false), side);
            // The group carries the side rotation, so the wheel and spokes are built in its local
            // frame. Its spinner turns about that local y, which here runs along the generator's x
            // axis.
            var flywheel = Shapes.Group("Flywheel", zone, new Vector3(3.8f, 2.1f, -4.5f), side).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", flywheel, Vector3.zero,
                new Vector3(3.6f, 0.16f, 3.6f), _palette.Get(new Color(0.9f, 0.25f, 0.22f), false));
            // Three bars at 0, 60 and 120 degrees pass through the hub and give six spoke ends.
            for (var i = 0; i < 3; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke" + i, flywheel, new Vector3(0f, 0.12f, 0f),
                    new Vector3(3.3f, 0.12f, 0.3f), metal, Quaternion.Euler(0f, i * 60f, 0f));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Hub", flywheel, new Vector3(0f, 0.15f, 0f),
                new Vector3(0.6f, 0.12f, 0.6f), _palette.Get(new Color(1f, 0.8f, 0.15f), false));
            show.Add(new PowerPlantShow.Turn(flywheel.gameObject.AddComponent<Spinner>(),
                new Vector3(0f, 420f, 0f), Vector3.zero));

            // Two chimneys with red stripes, smoking only while the plant runs.
            var chimneys = new[] { new Vector3(-4.4f, 0f, -6.6f), new Vector3(-2.9f, 0f, -7.2f) };
            for (var c = 0; c < chimneys.Length; c++)
            {
                // The heights come out as 6 and 7.2. The cylinder's y scale of height / 2, centred
                // at height / 2, keeps each base on the ground.
                var height = 6f + c * 1.2f;
                Shapes.Solid(PrimitiveType.Cylinder, "Chimney" + c, zone,
                    chimneys[c] + Vector3.up * (height / 2f), new Vector3(0.9f, height / 2f, 0.9f),
                    _palette.Get(GreyboxPalette.White, false));
                // Two red bands per chimney sit at height - 0.5 and height - 1.8.
                for (var s = 0; s < 2; s++)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Stripe" + s, zone,
                        chimneys[c] + Vector3.up * (height - 0.5f - s * 1.3f), new Vector3(0.94f, 0.25f, 0.94f),
                        _palette.Get(new Color(0.9f, 0.2f, 0.2f), false));
                }
                var stack = Shapes.Group("Smoke" + c, zone, chimneys[c] + Vector3.up * (height + 0.2f), null);
                stack.AddComponent<SmokePuffs>().Init(5, 4f, 0.7f, 0.25f + c * 0.05f,
                    _palette.Get(new Color(0.88f, 0.9f, 0.95f), false));
                show.AddRunningOnly(stack);
            }

            // The Tesla towers: a concrete base, five stacked coils of lit rings, a toroid,
            // and a glowing ball with a light at the coil mouth; an arc runs between them.
            var left = TeslaTower(zone, new Vector3(-7f, 0f, 1.5f), show, lit, offGlow);
            var right = TeslaTower(zone, new Vector3(7f, 0f, 1.5f), show, lit, offGlow);
            var arc = Shapes.Group("Arc", zone, Vector3.zero, null);
            arc.AddComponent<ElectricArc>().Init(left, right, 18, 0.55f,
                _palette.Get(new Color(0.75f, 0.98f, 1f), true), lit);
            show.AddRunningOnly(arc);

            // String lights slung from the coil mouths to the yard and between the two towers.
            var bulbColors = new[]
            {
                new Color(1f, 0.35f, 0.4f), new Color(1f, 0.85f, 0.25f),
                new Color(0.4f, 1f, 0.5f), new Color(0.4f, 0.7f, 1f), new Color(1f, 0.5f, 0.95f)
            };
            // The first two strings hang from 1.4 below each coil ball down to a yard corner on
            // the same side. The third links the two towers 2.2 below their balls.
            BulbString(zone, left + Vector3.down * 1.4f, new Vector3(-6.4f, 0.6f, -7.4f), 0.5f, 9,
                bulbColors, show, offGlow);
            BulbString(zone, right + Vector3.down * 1.4f, new Vector3(6.4f, 0.6f, -7.4f), 0.5f, 9,
                bulbColors, show, offGlow);
            BulbString(zone, left + Vector3.down * 2.2f, right + Vector3.down * 2.2f, 1.4f, 17,
                bulbColors, show, offGlow);

            // The beacon on top of the generator with a lamp that sweeps the plant.
            Shapes.Visual(PrimitiveType.Cylinder, "BeaconBase", zone,
                new Vector3(0f, 3.6f, -4.5f), new Vector3(0.6f, 0.12f, 0.6f), metal);
            var beacon = Shapes.Visual(PrimitiveType.Sphere, "BeaconDome", zone,
                new Vector3(0f, 3.85f, -4.5f), new Vector3(0.5f, 0.45f, 0.5f), offGlow);
            show.Add(new PowerPlantShow.Glow(beacon.GetComponent<Renderer>(),
                _palette.Get(new Color(1f, 0.6f, 0.15f), true), offGlow));
            // The spot light is a child of this spinning group rather than of the dome, so only
            // the beam sweeps, at 200 degrees per second while running.
            var sweep = Shapes.Group("BeaconSweep", zone, new Vector3(0f, 3.85f, -4.5f), null).transform;
            show.Add(new PowerPlantShow.Turn(sweep.gameObject.AddComponent<Spinner>(),
                new Vector3(0f, 200f, 0f), Vector3.zero));
            var beam = new GameObject("Beam").AddComponent<Light>();
            beam.transform.SetParent(sweep, false);
            // A positive x rotation tips the beam 8 degrees downward so it falls across the plant.
            beam.transform.localRotation = Quaternion.Euler(8f, 0f, 0f);
            beam.type = LightType.Spot;
            beam.color = new Color(1f, 0.65f, 0.25f);
            beam.range = 30f;
            beam.spotAngle = 30f;
            beam.intensity = 5f;
            beam.shadows = LightShadows.None;
            show.Add(beam);

            // The homes overlooking the plant, each with windows that glow with the power.
            for (var s = -1; s <= 1; s += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "House" + s, zone,
                    new Vector3(s * 11f, 2.5f, -5f), new Vector3(6f, 5f, 6f),
                    _palette.Get(new Color(0.55f, 0.52f, 0.62f), false));
                Shapes.Solid(PrimitiveType.Cube, "HouseRoof" + s, zone,
                    new Vector3(s * 11f, 5.3f, -5f), new Vector3(6.6f, 0.6f, 6.6f),
                    _palette.Get(new Color(0.32f, 0.3f, 0.42f), false));
                Shapes.Visual(PrimitiveType.Cube, "HouseDoor" + s, zone,
                    new Vector3(s * 11f, 1.1f, -1.97f), new Vector3(1.2f, 2.2f, 0.08f),
                    _palette.Get(GreyboxPalette.Wood, false));
                for (var w = 0; w < 4; w++)
                {
                    // w % 2 picks the left or right column at ±1.8, and w < 2 picks the lower row
                    // at 1.6 or the upper row at 3.6, giving a 2 by 2 grid of windows.
                    var wx = s * 11f + (w % 2 == 0 ? -1.8f : 1.8f);
                    var wy = w < 2 ? 1.6f : 3.6f;
                    var glass = Shapes.Visual(PrimitiveType.Cube, "Window" + w, zone,
                        new Vector3(wx, wy, -1.97f), new Vector3(1.1f, 1.1f, 0.08f), offGlow);
                    show.Add(new PowerPlantShow.Glow(glass.GetComponent<Renderer>(),
                        _palette.Get(new Color(1f, 0.82f, 0.45f), true), offGlow));
                }
            }

            // A warm light over the plant.
            var display = new GameObject("DistrictLight").AddComponent<Light>();
            display.transform.SetParent(zone, false);
            display.transform.localPosition = new Vector3(0f, 6f, -3f);
            display.type = LightType.Point;
            display.color = new Color(1f, 0.85f, 0.55f);
            display.range = 26f;
            display.intensity = 2.2f;
            show.Add(display);
        }

        /// <summary>
        /// One Tesla tower: a concrete base, five tapering discs each ringed with a lit coil,
        /// capped by the toroid and the glowing ball the spark leaps between.
        /// Returns the position of the ball.
        /// </summary>
        private Vector3 TeslaTower(Transform zone, Vector3 position, PowerPlantShow show,
            Color glow, Material off)
        {
            // Nothing rotates the group, so adding a local offset to position gives a zone-local
            // point, which the return value depends on.
            var tower = Shapes.Group("TeslaTower", zone, position, null).transform;
            // A concrete base block.
            Shapes.Bevel("Base", tower, new Vector3(0f, 0.25f, 0f), new Vector3(1.6f, 0.5f, 1.6f), 0.08f,
                _palette.Get(GreyboxPalette.Dark, false));
            var metal = _palette.Get(new Color(0.62f, 0.66f, 0.75f), false);
            var litRing = new Color(0.95f, 0.55f, 0.25f);
            for (var i = 0; i < 5; i++)
            {
                // The radius tapers linearly from 0.55 at the bottom disc to 0.22 at the top. At i
                // = 2 it is 0.385.
                var radius = Mathf.Lerp(0.55f, 0.22f, i / 4f);
                // Each disc is one unit tall and centred at 1 + i, so the stack runs solidly from
                // 0.5 to 5.5.
                Shapes.Solid(PrimitiveType.Cylinder, "Column" + i, tower,
                    new Vector3(0f, 1f + i, 0f), new Vector3(radius * 2f, 0.5f, radius * 2f), metal);
                // Each coil sits at 1.45 + i, just under the top of its disc at 1.5 + i, and
                // overhangs it by 0.14 per side.
                var ring = Shapes.Visual(PrimitiveType.Cylinder, "Coil" + i, tower,
                    new Vector3(0f, 1.45f + i, 0f), new Vector3(radius * 2f + 0.28f, 0.07f, radius * 2f + 0.28f),
                    _palette.Get(litRing, false));
                // The off material here is the same orange without the lit flag, not the shared
                // off material, so the coils keep their colour when the plant stops.
                show.Add(new PowerPlantShow.Glow(ring.GetComponent<Renderer>(),
                    _palette.Get(litRing, true), _palette.Get(litRing, false)));
            }
            // A flattened sphere at 5.7 forms the toroid shape above the stacked discs.
            Shapes.Visual(PrimitiveType.Sphere, "Torus", tower, new Vector3(0f, 5.7f, 0f),
                new Vector3(1.7f, 0.45f, 1.7f), metal);

            // The ball, its light and the returned point all use this one offset, so the arc ends
            // meet the ball centres.
            var mouth = new Vector3(0f, 6.3f, 0f);
            var ball = Shapes.Visual(PrimitiveType.Sphere, "Ball", tower, mouth, Vector3.one * 0.8f, off);
            show.Add(new PowerPlantShow.Glow(ball.GetComponent<Renderer>(),
                _palette.Get(glow, true), off));
            var halo = new GameObject("Glow").AddComponent<Light>();
            halo.transform.SetParent(tower, false);
            halo.transform.localPosition = mouth;
            halo.type = LightType.Point;
            halo.color = glow;
            halo.range = 9f;
            halo.intensity = 2.5f;
            halo.shadows = LightShadows.None;
            show.Add(halo);
            return position + mouth;
        }
    }
}
