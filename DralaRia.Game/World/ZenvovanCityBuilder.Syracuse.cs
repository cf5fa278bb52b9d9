/*
 * Lays out two period scenes, a factory district and a walled harbour town, as primitive shapes
 * parented under the theme transform passed in, plus small builders for houses, lamps, flags,
 * easels and café tables. Each scene method computes world positions from a local anchor vector
 * and hands them to Shapes, LowPoly and the Era helpers, taking every material from _palette.
 * Multi-part objects such as the crane, catapults, houses and water screw are made as a
 * Shapes.Group whose children use local coordinates, so one rotation on the group turns the whole
 * piece. Moving parts get a Spinner component configured right after it is added.
 */
using System.Collections.Generic;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Missions;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the controllable DralaRia world without requiring a checked-in binary scene.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lyon 1894: a factory with its gate and chimney, a cinematograph house, a red-lit drawer room,
        /// a turreted house and a lamp-lined street.
        /// </summary>
        private void Lyon1894World(Transform theme)
        {
            // Every Lyon landmark is positioned as an offset from this anchor, so moving it moves
            // the factory, its windows, gate, chimney, sign and boxes together.
            var center = new Vector3(0f, 0f, 52f);
            EraBlock(theme, "Factory", center, new Vector3(60f, 10f, 16f), Brick, 0f, solid: true);
            // Twelve panes 5 apart: w = 0 gives x = -27.5 and w = 11 gives x = 27.5, spread evenly
            // across the 60-wide factory front.
            for (var w = 0; w < 12; w++)
            {
                // The z offset of -8.03 sits just past -8, half of the factory's 16 depth, so the
                // thin pane lies flush on the front face without sharing its plane.
                Shapes.Visual(PrimitiveType.Cube, "Window", theme, center + new Vector3(-27.5f + w * 5f, 6f, -8.03f),
                    new Vector3(2f, 2.4f, 0.06f), _palette.Get(new Color(0.3f, 0.35f, 0.4f), false));
            }
            // A 4-high panel centred at y 2 runs from the ground to y 4, on the same front plane
            // as the windows.
            Shapes.Visual(PrimitiveType.Cube, "Gate", theme, center + new Vector3(0f, 2f, -8.03f),
                new Vector3(5f, 4f, 0.06f), _palette.Get(GreyboxPalette.Dark, false));
            // A cylinder primitive is 2 units tall, so a y scale of 15 gives a 30-high stack, and
            // centring it at y 15 stands it on the ground behind the factory's right end.
            Shapes.Solid(PrimitiveType.Cylinder, "Chimney", theme, center + new Vector3(24f, 15f, 4f), new Vector3(2.4f, 15f, 2.4f), _palette.Get(Brick, false));

            // A sign in front of the factory and a stack of plate boxes beside it.
            EraSign(theme, center + new Vector3(8f, 0f, -11f), 0f, "era.lyon_1894.factory",
                new Color(0.15f, JettyDeck, 0.45f), new Color(0.98f, 0.85f, 0.4f));
            // Eight boxes in two layers of four: p % 4 picks the column and p / 4 the layer, so p
            // = 5 lands at x -7.3 and y 0.6.
            for (var p = 0; p < 8; p++)
            {
                EraProp(theme, PrimitiveType.Cube, center + new Vector3(-8f + (p % 4) * 0.7f, 0.2f + (p / 4) * 0.4f, -11f),
                    new Vector3(0.6f, 0.38f, 0.45f), new Color(0.2f, 0.4f, 0.8f), 1f, "prop.plate_box");
            }

            // House of the cinematograph: a camera on a tripod and a sewing bench.
            var house = new Vector3(-16f, 0f, 22f);
            // The workshop is built around the house anchor, and the camera, bench and room light
            // below are offset from that same point.
            EraWorkshop(theme, house, new Vector2(SecretClearOfBoats, 8f), 4.5f, Plaster, Slate);
            var camera = house + new Vector3(-2f, 0f, 0f);
            // Three legs 120 degrees apart: the same yaw rotates both the 0.3 offset and the leg,
            // and the extra -12 degree pitch leans each leg's top toward the centre so the three
            // meet under the camera.
            for (var l = 0; l < 3; l++)
            {
                Shapes.Visual(PrimitiveType.Cube, "TripodLeg", theme, camera + Quaternion.Euler(0f, l * 120f, 0f) * new Vector3(0f, 0.65f, 0.3f),
                    new Vector3(0.05f, 1.3f, 0.05f), _palette.Get(Timber, false), Quaternion.Euler(0f, l * 120f, 0f) * Quaternion.Euler(-12f, 0f, 0f));
            }
            // The body is centred at 1.5, just above the 1.3-long legs, and the lens and crank use
            // the same height so they attach to it.
            Shapes.Visual(PrimitiveType.Cube, "Cinematograph", theme, camera + Vector3.up * 1.5f, new Vector3(0.35f, 0.35f, 0.45f),
                _palette.Get(Timber, false));
            // The 90 degree pitch lays the cylinder's axis along z, and -0.3 puts it just past the
            // body's front face at -0.225.
            Shapes.Visual(PrimitiveType.Cylinder, "Lens", theme, camera + new Vector3(0f, 1.5f, -0.3f), new Vector3(0.12f, 0.08f, 0.12f),
                _palette.Get(Brass, false), Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Crank", theme, camera + new Vector3(0.22f, 1.5f, 0f), new Vector3(0.04f, JettyDeck, 0.04f),
                _palette.Get(Brass, false));

            // The bench is offset from the house anchor, so the sewing machine placed at y 1 rests
            // on the 0.8-high table.
            var bench = house + new Vector3(3f, 0f, 1f);
            EraBlock(theme, "SewingTable", bench, new Vector3(1.2f, 0.8f, 0.6f), Timber, 0f, solid: true);
            Shapes.Visual(PrimitiveType.Cube, "SewingMachine", theme, bench + new Vector3(0f, 1f, 0f), new Vector3(0.6f, 0.35f, 0.2f),
                _palette.Get(GreyboxPalette.Dark, false));
            // The light hangs at 3.8, below the 4.5 height given to the workshop, so it sits
            // inside the room.
            EraRoomLight(theme, house + new Vector3(0f, 3.8f, 0f), new Color(1f, 0.9f, 0.75f), CoastMargin);

            // The drawer room is under red lamp light.
            var drawer = new Vector3(SecretClearOfBoats, 0f, 24f);
            // The red lamp, its light and the trays are all offset from this drawer anchor.
            EraWorkshop(theme, drawer, new Vector2(6f, 5f), 3.5f, Brick, Slate);
            Shapes.Visual(PrimitiveType.Cube, "RedLamp", theme, drawer + new Vector3(0f, 2.8f, 2f), new Vector3(0.4f, 0.4f, 0.2f),
                _palette.Get(new Color(0.9f, RailGradient, 0.05f), glow: true));
            // The light sits slightly below and behind the visible lamp, so the room takes its red
            // tint from the lamp's position.
            EraRoomLight(theme, drawer + new Vector3(0f, 2.6f, 1f), new Color(1f, 0.15f, RailGradient), 7f);
            EraBlock(theme, "Trays", drawer + new Vector3(0f, 0f, 1f), new Vector3(3f, 0.9f, 1f), Timber, 0f, solid: true);

            // Yaw 180 turns the house's front, where EraHouse puts the door and windows, toward
            // -z; floors is 3, giving three rows of windows.
            EraHouse(theme, new Vector3(-60f, 0f, CoastMargin * 5f), new Vector3(18f, CoastMargin, CoastMargin), 180f,
                new Color(0.95f, 0.9f, 0.8f), Slate, 3);
            // A 16-high block with the cone placed at y 16, so the roof sits exactly on top of the
            // turret.
            EraBlock(theme, "Turret", new Vector3(-52f, 0f, 54f), new Vector3(4f, 16f, 4f), new Color(0.95f, 0.9f, 0.8f), 0f, solid: true);
            EraCone(theme, "TurretRoof", new Vector3(-52f, 16f, 54f), 3f, 4f, Slate, 8, false, 0f);

            // Lamps are placed every SecretClearOfBoats units from z -40 until PitchLength is
            // passed; the step has to be positive or the loop never ends.
            for (var z = -40f; z <= PitchLength; z += SecretClearOfBoats)
            {
                EraLamp(theme, new Vector3(8f, 0f, z));
            }
            EraTrees(theme, "trees", 12, new Vector3(-60f, 0f, -(SprintLength - 5f)), new Vector2(PitchLength, 25f), 4901, 0f);
        }

        /// <summary>
        /// Builds the house in its own rotated group, so every child below uses coordinates
        /// relative to the house centre and yaw turns the whole house.
        /// </summary>
        private void EraHouse(Transform parent, Vector3 position, Vector3 size, float yaw, Color wall, Color roof, int floors = 1)
        {
            var house = Shapes.Group("House", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            // The walls are centred at half their height so they stand on the group's origin.
            Shapes.Bevel("Walls", house, new Vector3(0f, size.y / 2f, 0f), size, 0.06f, _palette.Get(wall, false), solid: true);
            var frame = _palette.Get(GreyboxPalette.Dark, false);
            // The door's z of size.z / 2 + 0.02 sits just in front of the wall face, centred at y
            // 1 so its 2 height starts at the ground.
            Shapes.Visual(PrimitiveType.Cube, "Door", house, new Vector3(0f, 1f, size.z / 2f + 0.02f), new Vector3(1.1f, 2f, 0.06f), frame);
            // Each floor gets an equal share of the height, and a window sits 0.6 of the way up
            // its storey: a 4-high one-floor house puts windows at y 2.4.
            var storey = size.y / floors;
            for (var f = 0; f < floors; f++)
            {
                // side takes only -1 and 1, giving one window on each side of the door at 0.28 of
                // the width; a width of 9 puts them at x ±2.52.
                for (var side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Window", house, new Vector3(side * size.x * 0.28f, storey * (f + 0.6f), size.z / 2f + 0.02f),
                        new Vector3(0.8f, 1f, 0.06f), frame);
                }
            }
            // A two-sided roof: two tilted, overlapping slabs meeting at a ridge along the width.
            var half = Mathf.Sqrt((size.z * size.z) / 4f + 1.6f * 1.6f);
            // The ridge rises 1.6 above the wall top. For a depth of 7, half = sqrt(12.25 + 2.56)
            // ≈ 3.85 is the slope length and tilt = atan2(1.6, 3.5) ≈ 24.6 degrees.
            var tilt = Mathf.Atan2(1.6f, size.z / 2f) * Mathf.Rad2Deg;
            for (var side = -1; side <= 1; side += 2)
            {
                // Each slab is centred at a quarter of the depth and 0.8 up, halfway up the rise,
                // and side * tilt raises its inner edge, so the two meet at the ridge; the extra
                // 0.6 and 0.4 give eaves and overlap.
                Shapes.Visual(PrimitiveType.Cube, "Roof", house, new Vector3(0f, size.y + 0.8f, side * size.z / 4f),
                    new Vector3(size.x + 0.6f, 0.2f, half + 0.4f), _palette.Get(roof, false), Quaternion.Euler(side * tilt, 0f, 0f));
            }
            // Runs after every part has been created under the house group, so the call has to
            // stay last.
            Batching.Combine(house.gameObject);
        }

        private void EraLamp(Transform parent, Vector3 position)
        {
            // A cylinder primitive is 2 tall, so a y scale of 1.8 centred at 1.8 gives a 3.6-high
            // post from the ground, and the lamp at 3.8 sits above its top.
            Shapes.Solid(PrimitiveType.Cylinder, "LampPost", parent, position + Vector3.up * 1.8f, new Vector3(0.14f, 1.8f, 0.14f),
                _palette.Get(Iron, false));
            Shapes.Visual(PrimitiveType.Cube, "Lamp", parent, position + Vector3.up * 3.8f, new Vector3(0.45f, PlatformRise, 0.45f),
                _palette.Get(new Color(1f, 0.85f, 0.5f), glow: true));
        }

        /// <summary>
        /// A flag on a pole. <paramref name="cross"/> gives a Nordic cross; otherwise a horizontal
        /// band across the field.
        /// </summary>
        private void EraFlag(Transform parent, Vector3 position, float height, Color field, Color mark, bool cross = false)
        {
            // Centring at half the height with a y scale of height / 2 makes the cylinder run from
            // the ground exactly to the given height.
            Shapes.Solid(PrimitiveType.Cylinder, "FlagPole", parent, position + Vector3.up * height / 2f, new Vector3(RailGradient, height / 2f, RailGradient),
                _palette.Get(new Color(0.85f, 0.85f, 0.85f), false));
            // The cloth group is shifted by 0.9, half the field's 1.8 width, so the field's edge
            // touches the pole, and its top sits near the pole's top.
            var cloth = Shapes.Group("Flag", parent, position + new Vector3(0.9f, height - 0.7f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Field", cloth.transform, Vector3.zero, new Vector3(1.8f, 1.2f, 0.04f),
                _palette.Get(field, false));
            if (cross)
            {
                // The upright bar is moved 0.25 toward the pole, which places the cross off-centre
                // toward the hoist side.
                Shapes.Visual(PrimitiveType.Cube, "Cross", cloth.transform, new Vector3(-0.25f, 0f, 0f),
                    new Vector3(0.24f, 1.2f, 0.06f), _palette.Get(mark, false));
                // The crossbar spans the full 1.8 width, and both bars are 0.06 deep, thicker than
                // the 0.04 field, so they show on both faces.
                Shapes.Visual(PrimitiveType.Cube, "Cross", cloth.transform, Vector3.zero, new Vector3(1.8f, 0.24f, 0.06f),
                    _palette.Get(mark, false));
            }
            else
            {
                // Without cross, a single full-width band across the middle of the field is added
                // instead.
                Shapes.Visual(PrimitiveType.Cube, "Band", cloth.transform, Vector3.zero, new Vector3(1.8f, TubeClimb, 0.06f),
                    _palette.Get(mark, false));
            }
        }

        /// <summary>A landscape painting on an easel.</summary>
        private void EraEasel(Transform parent, Vector3 position, float yaw, Color sky, Color land)
        {
            // Children use easel-local coordinates, so yaw turns the whole easel.
            var easel = Shapes.Group("Easel", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            var wood = _palette.Get(Timber, false);
            for (var leg = -1; leg <= 1; leg += 2)
            {
                // leg takes -1 and 1: each leg sits 0.45 to one side, rolled by -leg * 6 degrees
                // so the pair splays apart at the bottom, and pitched -8 degrees.
                Shapes.Solid(PrimitiveType.Cube, "Leg", easel, new Vector3(leg * 0.45f, 0.9f, 0f), new Vector3(0.07f, 1.8f, 0.07f),
                    wood, Quaternion.Euler(-8f, 0f, -leg * 6f));
            }
            // The back support starts behind at z -0.4 and is pitched 25 degrees so it props up
            // the front legs.
            Shapes.Visual(PrimitiveType.Cube, "Back", easel, new Vector3(0f, 0.85f, -0.4f), new Vector3(0.07f, 1.7f, 0.07f),
                wood, Quaternion.Euler(25f, 0f, 0f));
            // The canvas is centred at 1.45; the sky and land panels sit in front of it at z 0.09,
            // upper and lower halves, to form the painting.
            Shapes.Visual(PrimitiveType.Cube, "Canvas", easel, new Vector3(0f, 1.45f, 0.06f), new Vector3(1f, 0.8f, 0.04f),
                _palette.Get(Ivory, false));
            Shapes.Visual(PrimitiveType.Cube, "Sky", easel, new Vector3(0f, 1.6f, 0.09f), new Vector3(0.9f, 0.4f, 0.02f),
                _palette.Get(sky, false));
            Shapes.Visual(PrimitiveType.Cube, "Land", easel, new Vector3(0f, 1.27f, 0.09f), new Vector3(0.9f, 0.34f, 0.02f),
                _palette.Get(land, false));
        }

        /// <summary>One marble table with its two chairs.</summary>
        private void EraCafeTable(Transform parent, Vector3 position)
        {
            // With the 2-tall cylinder primitive, a y scale of 0.03 gives a 0.06-thick top at
            // 0.75, and the foot, scaled 0.37 and centred at 0.37, reaches from the ground up to
            // it.
            Shapes.Solid(PrimitiveType.Cylinder, "Table", parent, position + Vector3.up * 0.75f, new Vector3(0.8f, 0.03f, 0.8f),
                _palette.Get(Marble, false));
            Shapes.Solid(PrimitiveType.Cylinder, "Foot", parent, position + Vector3.up * 0.37f, new Vector3(0.08f, 0.37f, 0.08f),
                _palette.Get(Iron, false));
            // Two chairs at x ±0.75, one on each side of the table.
            for (var side = -1; side <= 1; side += 2)
            {
                var at = position + new Vector3(side * 0.75f, 0f, 0f);
                Shapes.Solid(PrimitiveType.Cube, "Chair", parent, at + Vector3.up * 0.45f, new Vector3(0.45f, 0.06f, 0.45f),
                    _palette.Get(Iron, false));
                // Each back is pushed 0.22 further out, away from the table, so it stands at the
                // seat's outer edge.
                Shapes.Visual(PrimitiveType.Cube, "ChairBack", parent, at + new Vector3(side * 0.22f, 0.75f, 0f),
                    new Vector3(0.05f, 0.6f, 0.45f), _palette.Get(Iron, false));
            }
        }

        /// <summary>
        /// Syracuse 212 BC: a sea wall with towers, a claw crane, catapults, a workshop with a sand tray,
        /// a lever and a water screw, fields, houses and a temple.
        /// </summary>
        private void SyracuseWorld(Transform theme)
        {
            // One sandstone colour is shared by the wall, towers and merlons so they read as one
            // structure.
            var stone = new Color(0.86f, 0.8f, 0.64f);
            // Seawall and tower battlements.
            Shapes.Solid(PrimitiveType.Cube, "SeaWall", theme, new Vector3(-37f, 3f, 20f),
                new Vector3(4f, 6f, 160f), _palette.Get(stone, false));
            // Towers are placed every PlatformLength units from z -50 until 90 is passed, along
            // the 160-long wall centred at z 20, which spans z -60 to 100.
            for (var z = -50f; z <= 90f; z += PlatformLength)
            {
                EraBlock(theme, "Tower", new Vector3(-37f, 0f, z), new Vector3(7f, 10f, 7f), stone, 0f, solid: true);
                for (var side = -1; side <= 1; side += 2)
                {
                    // Two merlons per tower at x ±2.6, 1 high and centred at 10.5, on top of the
                    // 10-high tower.
                    Shapes.Solid(PrimitiveType.Cube, "Merlon", theme, new Vector3(-37f + side * 2.6f, 10.5f, z),
                        new Vector3(1.2f, 1f, 6f), _palette.Get(stone, false));
                }
            }

            // CRANE: the claw mast at the fort.
            var claws = Shapes.Group("Claw", theme, new Vector3(-37f, 6f, SprintLength), Quaternion.Euler(0f, -90f, 0f)).transform;
            // Every crane part is in claw-local coordinates; the group's -90 degree yaw points the
            // beam's local +z toward world -x.
            Shapes.Solid(PrimitiveType.Cylinder, "Mast", claws, new Vector3(0f, 3f, 0f), new Vector3(0.6f, 3f, 0.6f), _palette.Get(Timber, false));
            // The 18-long beam is centred at z 8 and pitched -12 degrees so its far end rises
            // above the chain hanging at z 16.5.
            Shapes.Visual(PrimitiveType.Cube, "Beam", claws, new Vector3(0f, 6.5f, 8f), new Vector3(0.5f, 0.5f, 18f),
                _palette.Get(Timber, false), Quaternion.Euler(-12f, 0f, 0f));
            // With the 2-tall cylinder, a y scale of 3.5 makes the chain 7 long, reaching from y 9
            // down to y 2, where the hook group is placed.
            Shapes.Visual(PrimitiveType.Cylinder, "Chain", claws, new Vector3(0f, 5.5f, 16.5f), new Vector3(RailGradient, 3.5f, RailGradient),
                _palette.Get(Iron, false));
            var hook = Shapes.Group("Hook", claws, new Vector3(0f, 2f, 16.5f));
            for (var f = 0; f < 3; f++)
            {
                // Three fingers 120 degrees apart, each pushed 0.4 out and down and pitched 30
                // degrees, form the claw.
                Shapes.Visual(PrimitiveType.Cube, "Finger", hook.transform, Quaternion.Euler(0f, f * 120f, 0f) * new Vector3(0f, -0.4f, 0.4f),
                    new Vector3(0.2f, 1f, 0.2f), _palette.Get(Iron, false), Quaternion.Euler(0f, f * 120f, 0f) * Quaternion.Euler(30f, 0f, 0f));
            }
            // The Spinner goes on the hook group, so the fingers turn and bob while the mast, beam
            // and chain stay still.
            var turn = hook.gameObject.AddComponent<Spinner>();
            turn.degreesPerSecond = new Vector3(0f, 20f, 0f);
            turn.bobAmplitude = 0.4f;
            turn.bobSpeed = 0.8f;

            // Two catapults ahead of the towers, each with a stone beside it.
            for (var c = 0; c < 2; c++)
            {
                // c = 0 and 1 place the catapults at z -5 and z 55, both at x -29.
                var at = new Vector3(-29f, 0f, -5f + c * 60f);
                var engine = Shapes.Group("Catapult", theme, at, Quaternion.Euler(0f, -90f, 0f)).transform;
                Shapes.Solid(PrimitiveType.Cube, "Frame", engine, new Vector3(0f, 0.5f, 0f), new Vector3(2.4f, 1f, 3.4f), _palette.Get(Timber, false));
                // The arm is pitched -55 degrees, raised as if ready to throw.
                Shapes.Visual(PrimitiveType.Cube, "Arm", engine, new Vector3(0f, 2f, 0.4f), new Vector3(JettyDeck, JettyDeck, 4f),
                    _palette.Get(Timber, false), Quaternion.Euler(-55f, 0f, 0f));
                // The stone is parented to theme with a world position, so the catapult's yaw does
                // not move it: it always sits 2.5 along +x and 1 along +z from the catapult.
                EraProp(theme, PrimitiveType.Sphere, at + new Vector3(2.5f, 0.4f, 1f), Vector3.one * 0.8f, new Color(0.6f, 0.58f, 0.55f), 12f, "prop.stone");
            }

            // SCIENCE: the sand tray with its circles, the lever, and the water screw.
            var lab = new Vector3(CoastMargin, 0f, SecretClearOfBoats);
            // The lab is a three-sided room: the back wall at z +6, two side walls at x ±8
            // reaching from z -4.3 to 6.3, and the front at z -4 left open.
            EraBlock(theme, "BackWall", lab + new Vector3(0f, 0f, 6f), new Vector3(16f, 4f, 0.6f), Ivory, 0f, solid: true);
            for (var side = -1; side <= 1; side += 2)
            {
                EraBlock(theme, "SideWall", lab + new Vector3(side * 8f, 0f, 1f), new Vector3(0.6f, 4f, 10.6f), Ivory, 0f, solid: true);
            }
            // The 17.4 by 11.4 roof overhangs the 16.6 outer width of the walls and sits at their
            // 4 height.
            EraBlock(theme, "Roof", lab + new Vector3(0f, 4f, 1f), new Vector3(17.4f, 0.4f, 11.4f), RoofTile, 0f, solid: false);

            var tray = lab + new Vector3(-3f, 0.4f, 2f);
            // The tray is centred at 0.4 with a 0.8 height, so its top is at 0.8, and the sand
            // layer at 0.41 above centre lies just on it.
            Shapes.Solid(PrimitiveType.Cube, "SandTray", theme, tray, new Vector3(3f, 0.8f, 2f), _palette.Get(Timber, false));
            Shapes.Visual(PrimitiveType.Cube, "Sand", theme, tray + new Vector3(0f, 0.41f, 0f), new Vector3(2.8f, 0.02f, 1.8f),
                _palette.Get(new Color(0.93f, 0.84f, 0.62f), false));
            // The lathe profile rises from radius 0.88 to a 0.5-high peak at 1 and drops back at
            // 1.12, a ring with a triangular ridge turned with 16 sides, since no primitive has
            // that shape.
            var ring = LowPoly.Shape("EraRing", () => LowPoly.Lathe(new List<Vector2>
            {
                new(0.88f, 0f), new(1f, 0.5f), new(1.12f, 0f),
            }, sides: 16));
            // Three rings: x -0.7, -0.1 and 0.5, the middle one moved to z 0.3, scaled 0.35, 0.43
            // and 0.51 wide.
            for (var c = 0; c < 3; c++)
            {
                var circle = Shapes.Group("Circle", theme, tray + new Vector3(-0.7f + c * 0.6f, 0.42f, (c == 1 ? 0.3f : -0.2f)));
                // A y scale of 0.02 flattens the 0.5-high ridge to 0.01, drawing the circles as
                // marks in the sand.
                circle.transform.localScale = new Vector3(0.35f + c * 0.08f, 0.02f, 0.35f + c * 0.08f);
                // The ring mesh is shared by all three circles, so one mesh serves every instance
                // and only the transforms differ.
                circle.AddComponent<MeshFilter>().sharedMesh = ring;
                circle.AddComponent<MeshRenderer>().sharedMaterial = _palette.Get(new Color(0.55f, 0.42f, 0.28f), false);
            }
            // The cylinder is 0.8 tall, from y 1.2 to 2.0, and the 0.8 sphere centred at 2.4 rests
            // on it, both standing on the shelf at 1.1.
            Shapes.Visual(PrimitiveType.Cylinder, "Cylinder", theme, lab + new Vector3(4f, 1.6f, 5.2f), new Vector3(0.8f, 0.4f, 0.8f),
                _palette.Get(new Color(0.85f, 0.65f, 0.3f), false));
            Shapes.Visual(PrimitiveType.Sphere, "Sphere", theme, lab + new Vector3(4f, 2.4f, 5.2f), Vector3.one * 0.8f,
                _palette.Get(new Color(0.3f, 0.5f, 0.8f), false));
            Shapes.Solid(PrimitiveType.Cube, "Shelf", theme, lab + new Vector3(4f, 1.1f, 5.2f), new Vector3(3f, RailGradient, 0.8f),
                _palette.Get(Timber, false));

            // The lever: a fulcrum with a long beam and a boulder at one end.
            var fulcrum = lab + new Vector3(0f, 0f, -12f);
            // A cone with 3 sides gives a triangular fulcrum for the beam.
            EraCone(theme, "Fulcrum", fulcrum, 0.9f, 1.2f, new Color(0.6f, 0.58f, 0.55f), 3, true, 0f);
            // The beam is 9 long and centred over the fulcrum at y 1.5; IslandProp receives the
            // object Shapes.Solid returns.
            IslandProp(Shapes.Solid(PrimitiveType.Cube, "Lever", theme, fulcrum + new Vector3(0f, 1.5f, 0f),
                new Vector3(9f, JettyDeck, 0.6f), _palette.Get(Timber, false)), 25f, 0f, "prop.lever");
            // The boulder sits at x -3.6, near one end of the 9-long beam, resting on top of it at
            // 2.3.
            EraProp(theme, PrimitiveType.Cube, fulcrum + new Vector3(-3.6f, 2.3f, 0f), new Vector3(1.4f, 1.2f, 1.4f),
                new Color(0.62f, 0.6f, 0.56f), 60f, "prop.stone");

            // The water screw, in its own little channel.
            Shapes.Visual(PrimitiveType.Cube, "Channel", theme, new Vector3(PlatformLength, 0.01f, -10f), new Vector3(2f, 0.02f, PlatformLength),
                _palette.Get(new Color(0.3f, 0.55f, 0.75f), false));
            // The group is pitched 60 degrees, which sets the axis the tube and spiral lie along.
            var screw = Shapes.Group("WaterScrew", theme, new Vector3(PlatformLength, 1.4f, 7f), Quaternion.Euler(60f, 0f, 0f)).transform;
            var turning = Shapes.Group("Turning", screw, Vector3.zero);
            // The Spinner turns about the child's local y, which is the tilted tube axis, so the
            // spiral rotates around the tube rather than around world up.
            turning.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 120f, 0f);
            // A y scale of 2.6 makes the tube 5.2 long, from -2.6 to 2.6, with a 0.6 radius.
            Shapes.Visual(PrimitiveType.Cylinder, "Tube", turning.transform, Vector3.zero, new Vector3(1.2f, 2.6f, 1.2f), _palette.Get(Timber, false));
            // Each of the 14 steps adds 50 degrees and 0.37 height: from y -2.4 at s = 0 to about
            // 2.41 at s = 13, about 1.8 turns, at radius 0.62 just outside the tube.
            for (var s = 0; s < 14; s++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spiral", turning.transform, Quaternion.Euler(0f, s * 50f, 0f) * new Vector3(0.62f, -2.4f + s * 0.37f, 0f),
                    new Vector3(0.12f, 0.12f, 0.5f), _palette.Get(new Color(0.4f, JettyDeck, 0.15f), false), Quaternion.Euler(0f, s * 50f, 0f));
            }
            // The crank is parented to the screw, not the turning child, so it stays still while
            // the spiral turns, and sits at 2.9, beyond the tube's top end.
            Shapes.Solid(PrimitiveType.Cube, "Crank", screw, new Vector3(0f, 2.9f, 0f), new Vector3(0.2f, 0.3f, 1.4f), _palette.Get(Iron, false));

            // Fields to the north and an inland quarter.
            EraField(theme, new Vector3(36f, 0f, 22f), new Vector2(10f, 8f), new Color(0.45f, 0.7f, 0.3f), 0.5f);
            // Eight houses in two rows: c % 4 sets x to -22, -9, 4 or 17 and c / 4 picks the row;
            // yaw 180 turns each front toward -z.
            for (var c = 0; c < 8; c++)
            {
                EraHouse(theme, new Vector3(-22f + (c % 4) * 13f, 0f, 44f + (c / 4) * SecretClearOfBoats), new Vector3(9f, 4f, 7f), 180f,
                    Ivory, RoofTile);
            }

            // A temple on a raised platform, ringed by columns.
            var temple = new Vector3(55f, 0f, 70f);
            // The 1.2-high platform is the base: the columns start at y 1.2 and the roof is placed
            // at 10.2, the top of the 9-high columns.
            EraBlock(theme, "Steps", temple, new Vector3(22f, 1.2f, 36f), Limestone, 0f, solid: true);
            for (var side = -1; side <= 1; side += 2)
            {
                // Seven columns per side at z -15 to 15, 5 apart, at x ±9.5, inside the platform's
                // 11 half-width.
                for (var k = 0; k < 7; k++)
                {
                    EraColumn(theme, temple + new Vector3(side * 9.5f, 1.2f, -15f + k * 5f), 9f, 0.75f, Limestone);
                }
            }
            EraBlock(theme, "Roof", temple + new Vector3(0f, 10.2f, 0f), new Vector3(22f, 1.6f, 36f), Limestone, 0f, solid: false);
            // The pediment sits on top of the 1.6-thick roof at 11.8; 4 sides with a 45 degree
            // turn align the pyramid's edges with the roof's.
            EraCone(theme, "Pediment", temple + new Vector3(0f, 11.8f, 0f), 11f, 3f, Limestone, 4, false, 45f);
            EraTrees(theme, "trees", 12, new Vector3(70f, 0f, -20f), new Vector2(25f, 40f), 1101, 0f);
        }
    }
}
