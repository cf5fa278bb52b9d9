/*
 * Builds the shore's landmark models out of primitive shapes, and the prize showcases that stand
 * beside mission givers. Each landmark stacks solid and visual pieces under a group and passes
 * that static group to Batching.Combine. Moving parts such as beams, the wheel's rotor, the drill
 * bit and the clock hands are kept outside that group and driven by Spinner or TowerClock. The
 * showcase code walks the BuildingMissionCatalog: for each building it resolves the picked
 * mission's prize and registers a story line for it. It then either straps the prize onto the
 * giver or builds a stage with a locked ride and a sign. Givers are read from _givers, so that map
 * must be filled before BuildShowcases or BuildGiverCheers runs.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // ------------------------------------------------------- landmarks

        /// <summary>
        /// A beam sweeping round at a fixed height: the light-tower lantern and
        /// the control tower's warning.
        /// </summary>
        private void TurningBeam(Transform parent, Vector3 at, float length, Color colour, float speed)
        {
            // The beam's pivot sits at `at`, so the Spinner added below turns both shafts about
            // the vertical axis through that point.
            var beam = Shapes.Group("Beam", parent, at).transform;
            var body = _palette.Get(colour, true);
            // Side takes only -1 and 1, which gives two opposite shafts. Each is centred at
            // ±(length/2 + 1) so it spans 1 to length + 1 from the pivot. For length 24 the
            // centres are at ±13 and there is a 2 m gap around the lantern.
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Shaft", beam,
                    new Vector3(0f, 0f, side * (length / 2f + 1f)), new Vector3(0.6f, 0.6f, length), body);
            }

            // Speed is in degrees per second about Y, so 40 gives one turn every 9 s and 60 one
            // every 6 s.
            beam.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, speed, 0f);
        }

        private void ShoreLighthouse(Transform root)
        {
            var tower = Shapes.Group("Tower", root, Vector3.zero).transform;
            var white = _palette.Get(GreyboxPalette.White);
            var red = _palette.Get(new Color(0.9f, 0.18f, 0.2f));
            var dark = _palette.Get(GreyboxPalette.Dark);
            Shapes.Solid(PrimitiveType.Cylinder, "Plinth", tower, new Vector3(0f, 0.6f, 0f), new Vector3(9f, 0.6f, 9f), _palette.Get(GreyboxPalette.Stone));
            // Each band is a cylinder with a Y scale of 2.2, which is 4.4 m tall, placed every 4.4
            // m from 1.2 up. The bands stack with no gaps: band 0 spans 1.2 to 5.6 and band 7
            // spans 32 to 36.4.
            const int bands = 8;
            // A real lighthouse tapers up to the lantern: each band a little
            // narrower than the one below it.
            for (var band = 0; band < bands; band++)
            {
                // The radius goes from 3.6 at band 0 to 2.4 at band 7 in equal steps, and is
                // doubled into a diameter: 7.2 m at the bottom and 4.8 m at the top. Even bands
                // are white and odd bands red.
                var across = Mathf.Lerp(3.6f, 2.4f, band / (float)(bands - 1));
                Shapes.Solid(PrimitiveType.Cylinder, "Band" + band, tower,
                    new Vector3(0f, 1.2f + 4.4f * (band + 0.5f), 0f),
                    new Vector3(across * 2f, 2.2f, across * 2f),
                    band % 2 == 0 ? white : red);
            }

            // This is the top of the last band (1.2 + 8 × 4.4 = 36.4), and the gallery, rail,
            // lantern and cap are all placed relative to it.
            const float gallery = 1.2f + bands * 4.4f;
            Shapes.Visual(PrimitiveType.Cylinder, "Gallery", tower, new Vector3(0f, gallery + 0.15f, 0f), new Vector3(7f, 0.15f, 7f), dark);
            Shapes.Visual(PrimitiveType.Cylinder, "Rail", tower, new Vector3(0f, gallery + 1.2f, 0f), new Vector3(6.8f, 0.05f, 6.8f), dark);
            Shapes.Visual(PrimitiveType.Cylinder, "Lantern", tower, new Vector3(0f, gallery + 1.6f, 0f), new Vector3(3.6f, 1.4f, 3.6f), _palette.Get(new Color(1f, 0.92f, 0.55f), glow: true));
            Shapes.Visual(PrimitiveType.Sphere, "Cap", tower, new Vector3(0f, gallery + TubeHeight, 0f), new Vector3(TubeWidth, 2f, TubeWidth), red);
            Shapes.Visual(PrimitiveType.Cube, "Door", tower, new Vector3(0f, 2.3f, 3.55f), new Vector3(1.4f, 2.4f, 0.2f), _palette.Get(new Color(0.25f, 0.4f, 0.65f)));
            // The beam is added after this call and parented to root rather than to the combined
            // tower group, so it keeps its own transform and can turn.
            Batching.Combine(tower.gameObject);

            // The beam sweeps round the lantern.
            TurningBeam(root, new Vector3(0f, gallery + 1.6f, 0f), 24f, new Color(1f, 0.95f, 0.65f), 40f);
        }

        private void ClockTower(Transform root)
        {
            var tower = Shapes.Group("Tower", root, Vector3.zero).transform;
            var brick = _palette.Get(new Color(0.72f, 0.36f, 0.26f));
            var stone = _palette.Get(new Color(0.9f, 0.86f, 0.76f));
            Shapes.Solid(PrimitiveType.Cube, "Base", tower, new Vector3(0f, 1.5f, 0f), new Vector3(8f, 3f, 8f), stone);
            // The shaft is centred at 16.5 and 27 m tall, so it runs from 3 to 30, resting on top
            // of the 3 m base.
            Shapes.Solid(PrimitiveType.Cube, "Shaft", tower, new Vector3(0f, 16.5f, 0f), new Vector3(6.4f, 27f, 6.4f), brick);
            // A string course band every six metres.
            for (var ring = 6f; ring < 30f; ring += 6f)
            {
                // The loop yields rings at 6, 12, 18 and 24 only; 30 is excluded because the clock
                // stage starts there.
                Shapes.Visual(PrimitiveType.Cube, "Course", tower, new Vector3(0f, ring, 0f), new Vector3(6.6f, 0.4f, 6.6f), stone);
            }

            // The stage spans 30 to 37 and the roof cone is set at 37, its top. The Vane sphere is
            // placed above that cone.
            Shapes.Solid(PrimitiveType.Cube, "ClockStage", tower, new Vector3(0f, 33.5f, 0f), new Vector3(7.4f, 7f, 7.4f), stone);
            Shapes.Visual(PrimitiveType.Cube, "Door", tower, new Vector3(0f, 1.4f, 4.05f), new Vector3(1.6f, 2.6f, 0.2f), _palette.Get(new Color(0.3f, 0.2f, 0.14f)));
            Batching.Combine(tower.gameObject);
            EraCone(root, "Roof", new Vector3(0f, 37f, 0f), 5.6f, 7f, new Color(0.2f, 0.35f, 0.3f), 4, false, 45f);
            Shapes.Visual(PrimitiveType.Sphere, "Vane", root, new Vector3(0f, 44.3f, 0f), Vector3.one * 0.7f, _palette.Get(new Color(0.95f, 0.75f, 0.25f)));

            // The four dials and their hands, driven by the story clock's hour.
            var lit = _palette.Get(new Color(1f, 0.97f, 0.85f), glow: true);
            var hands = _palette.Get(GreyboxPalette.Dark);
            // The clock is on root, and each dial is added to it below. Init comes last, after all
            // four dials are registered.
            var clock = root.gameObject.AddComponent<TowerClock>();
            for (var side = 0; side < 4; side++)
            {
                // Every dial group shares the stage centre and is turned by side × 90° about Y.
                // The same local offsets along +Z therefore put one face on each of the four
                // walls.
                var dial = Shapes.Group("Clock" + side, root, new Vector3(0f, 33.5f, 0f), Quaternion.Euler(0f, side * 90f, 0f)).transform;
                // At z 3.72 the face sits just outside the stage's 3.7 half-width. The notches
                // (3.78), hour hand (3.82) and minute hand (3.86) each step a little further out,
                // so the layers do not overlap in depth.
                Shapes.Visual(PrimitiveType.Cylinder, "Face", dial, new Vector3(0f, 0f, 3.72f), new Vector3(5f, 0.05f, 5f), lit, Quaternion.Euler(90f, 0f, 0f));
                for (var notch = 0; notch < 12; notch++)
                {
                    // Twelve notches are placed 30° apart by rotating a point 2.15 up around the
                    // dial's Z axis. Each notch is rotated by the same angle so it points at the
                    // centre.
                    Shapes.Visual(PrimitiveType.Cube, "Mark", dial,
                        new Vector3(0f, 0f, 3.78f) + Quaternion.Euler(0f, 0f, notch * 30f) * new Vector3(0f, 2.15f, 0f),
                        new Vector3(0.14f, 0.45f, 0.05f), hands, Quaternion.Euler(0f, 0f, notch * 30f));
                }

                // The hand group's origin is the pivot. The cube is offset by half its length (0.7
                // of 1.4, and 1 of 2 for the minute hand), so it reaches from the centre outwards
                // as the group turns.
                var hourHand = Shapes.Group("HourHand", dial, new Vector3(0f, 0f, 3.82f)).transform;
                Shapes.Visual(PrimitiveType.Cube, "Hand", hourHand, new Vector3(0f, 0.7f, 0f), new Vector3(0.22f, 1.4f, 0.05f), hands);
                var minuteHand = Shapes.Group("MinuteHand", dial, new Vector3(0f, 0f, 3.86f)).transform;
                Shapes.Visual(PrimitiveType.Cube, "Hand", minuteHand, new Vector3(0f, 1f, 0f), new Vector3(0.14f, 2f, 0.05f), hands);
                clock.Add(hourHand, minuteHand);
            }

            // The lambda is handed to Init rather than a value, so the current story hour is read
            // through it each time it is called.
            clock.Init(() => _context.Story.Progress.Clock.Hour);
        }

        private void BigWheel(Transform root)
        {
            var steel = _palette.Get(GreyboxPalette.White);
            var dark = _palette.Get(GreyboxPalette.Dark);
            Shapes.Solid(PrimitiveType.Cube, "Deck", root, new Vector3(0f, 0.3f, 0f), new Vector3(24f, 0.6f, 8f), _palette.Get(GreyboxPalette.Stone));
            var frame = Shapes.Group("Frame", root, Vector3.zero).transform;
            for (var side = -1; side <= 1; side += 2)
            {
                for (var end = -1; end <= 1; end += 2)
                {
                    // The loops make four struts from the deck's ends at x ±10 to the axle height
                    // of 21, one pair on each side at z ±2.6. This forms an A-frame on each side
                    // of the wheel.
                    Strut(frame, new Vector3(end * 10f, 0.6f, side * 2.6f), new Vector3(0f, 21f, side * 2.6f), 0.7f, steel, true);
                }
            }

            Shapes.Visual(PrimitiveType.Cylinder, "Axle", frame, new Vector3(0f, 21f, 0f), new Vector3(1.2f, 3f, 1.2f), dark, Quaternion.Euler(90f, 0f, 0f));
            Batching.Combine(frame.gameObject);

            var wheel = Shapes.Group("Rotor", root, new Vector3(0f, 21f, 0f)).transform;
            const float radius = 3.6342916f;
            var spokes = 16;
            // The rim is made of 32 straight segments, twice the spoke count, one every 11.25° at
            // radius 18. Two rims are built, at z ±1.4.
            for (var rung = 0; rung < spokes * 2; rung++)
            {
                var point = Quaternion.Euler(0f, 0f, rung * 360f / (spokes * 2));
                for (var side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Rim", wheel, point * new Vector3(0f, 18f, side * 1.4f), new Vector3(radius, 0.4f, 0.4f), steel, point);
                }
            }

            var bulb = _palette.Get(new Color(1f, 0.85f, 0.4f), glow: true);
            var cabins = new[]
            {
                new Color(0.9f, 0.25f, 0.25f), new Color(0.25f, 0.55f, 0.9f),
                new Color(0.95f, 0.8f, 0.2f), new Color(0.3f, 0.75f, 0.4f),
            };
            // The 16 spokes are 22.5° apart, and each cube is centred at 9 with a length of 18, so
            // it runs from the hub to the rim. Cabin colours cycle through the four entries by
            // spoke % 4; spoke 5, for example, takes blue.
            for (var spoke = 0; spoke < spokes; spoke++)
            {
                var angle = spoke * 360f / spokes;
                var point = Quaternion.Euler(0f, 0f, angle);
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, point * new Vector3(0f, 9f, 0f), new Vector3(0.25f, 18f, 0.25f), steel, point);
                Shapes.Visual(PrimitiveType.Sphere, "Cabin", wheel, point * new Vector3(0f, 18f, 0f), new Vector3(2.2f, 2.2f, 2.2f), _palette.Get(cabins[spoke % cabins.Length]));
                Shapes.Visual(PrimitiveType.Sphere, "Bulb", wheel, point * new Vector3(0f, 18.5f, 0f), Vector3.one * 0.5f, bulb);
            }

            // The rotor turns about Z, the wheel's own axle, at 5° per second, which is one turn
            // every 72 s. The frame was combined separately above and stays still.
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 5f);
        }

        private void DrillTower(Transform root)
        {
            var yellow = _palette.Get(new Color(0.98f, 0.75f, 0.15f));
            var dark = _palette.Get(GreyboxPalette.Dark);
            Shapes.Solid(PrimitiveType.Cube, "Pad", root, new Vector3(0f, 0.3f, 0f), new Vector3(12f, 0.6f, 12f), _palette.Get(GreyboxPalette.Stone));
            var legs = Shapes.Group("Frame", root, Vector3.zero).transform;
            for (var side = -1; side <= 1; side += 2)
            {
                for (var end = -1; end <= 1; end += 2)
                {
                    // The four legs lean in from (±5, 0.6, ±5) on the pad to (±1.2, 36, ±1.2)
                    // under the crown.
                    Strut(legs, new Vector3(side * 5f, 0.6f, end * 5f), new Vector3(side * 1.2f, 36f, end * 1.2f), 0.6f, yellow, true);
                }
            }

            // Bracing is added at heights 6, 12, 18, 24 and 30. At each level the half-width is
            // lerped from 5 down to 1.2 along the tower's height, following the legs' taper; at 18
            // it is 3.1.
            for (var height = 6f; height < 36f; height += 6f)
            {
                var across = Mathf.Lerp(5f, 1.2f, height / 36f);
                // Each of the four quarter turns about Y repeats one face of bracing. It has a
                // horizontal bar at this level and a diagonal from the corner one level below to
                // the opposite corner at this level. At height 6, `above` lerps at 0 and gives the
                // full 5.
                for (var turn = 0; turn < 4; turn++)
                {
                    var point = Quaternion.Euler(0f, turn * 90f, 0f);
                    Strut(legs, point * new Vector3(-across, height, across), point * new Vector3(across, height, across), 0.25f, dark, false);
                    var above = Mathf.Lerp(5f, 1.2f, (height - 6f) / 36f);
                    Strut(legs, point * new Vector3(-above, height - 6f, above), point * new Vector3(across, height, across), 0.18f, dark, false);
                }
            }

            Shapes.Visual(PrimitiveType.Cube, "Crown", legs, new Vector3(0f, 36.5f, 0f), new Vector3(3.4f, 1f, 3.4f), dark);
            Batching.Combine(legs.gameObject);

            var bit = Shapes.Group("Bit", root, new Vector3(0f, TubeWidth, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Head", bit, Vector3.zero, new Vector3(6.4f, 0.4f, 6.4f), _palette.Get(new Color(0.6f, 0.62f, 0.66f)), Quaternion.Euler(90f, 0f, 0f));
            // The six cutters are spaced 60° apart around the head's Z axis, and each is turned to
            // point outward.
            for (var cutter = 0; cutter < 6; cutter++)
            {
                var point = Quaternion.Euler(0f, 0f, cutter * 60f);
                Shapes.Visual(PrimitiveType.Cube, "Cutter", bit, point * new Vector3(0f, 1.8f, 0.45f), new Vector3(0.5f, 2.6f, 0.3f), yellow, point);
            }

            // The bit turns at 30° per second, one turn every 12 s, and is parented to root
            // outside the combined frame.
            bit.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 30f);
            Shapes.Visual(PrimitiveType.Sphere, "Light", root, new Vector3(0f, 37.6f, 0f), Vector3.one * 1.6f, _palette.Get(new Color(1f, 0.6f, 0.15f), glow: true));
        }

        private void ControlTower(Transform root)
        {
            var shaft = Shapes.Group("Tower", root, Vector3.zero).transform;
            var grey = _palette.Get(GreyboxPalette.White);
            var dark = _palette.Get(GreyboxPalette.Dark);
            Shapes.Solid(PrimitiveType.Cylinder, "Base", shaft, new Vector3(0f, 1.5f, 0f), new Vector3(8f, 1.5f, 8f), _palette.Get(GreyboxPalette.Stone));
            // The shaft spans 3 to 27, from the top of the base to the cab floor at 27.4. The
            // glass, roof and mast stack above it: the mast runs from 32 to 40 and the light sits
            // at 40.3.
            Shapes.Solid(PrimitiveType.Cylinder, "Shaft", shaft, new Vector3(0f, 15f, 0f), new Vector3(4.2f, 12f, 4.2f), grey);
            Shapes.Solid(PrimitiveType.Cylinder, "Floor", shaft, new Vector3(0f, 27.4f, 0f), new Vector3(9f, 0.4f, 9f), grey);
            Shapes.Visual(PrimitiveType.Cylinder, "Glass", shaft, new Vector3(0f, 29.8f, 0f), new Vector3(8.6f, 2f, 8.6f), _palette.Get(new Color(0.45f, 0.75f, 1f), glow: true));
            Shapes.Visual(PrimitiveType.Cylinder, "Roof", shaft, new Vector3(0f, 32f, 0f), new Vector3(9.4f, 0.3f, 9.4f), dark);
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", shaft, new Vector3(0f, 36f, 0f), new Vector3(0.3f, 4f, 0.3f), _palette.Get(new Color(0.9f, 0.2f, 0.2f)));
            Shapes.Visual(PrimitiveType.Cube, "Door", shaft, new Vector3(0f, 4.2f, 2.1f), new Vector3(1.4f, 2.4f, 0.2f), dark);
            Batching.Combine(shaft.gameObject);
            Shapes.Visual(PrimitiveType.Sphere, "Light", root, new Vector3(0f, 40.3f, 0f), Vector3.one * 0.9f, _palette.Get(new Color(1f, 0.15f, 0.15f), glow: true));
            // The beacon sweeps round just above the roof.
            TurningBeam(root, new Vector3(0f, 32.8f, 0f), 14f, new Color(0.7f, 0.9f, 1f), 60f);
        }

        // ------------------------------------------------- the showcases

        /// <summary>
        /// One prize of every building's chain, on its own little stage beside the
        /// giver, with a sign naming it.
        /// </summary>
        private void BuildShowcases(BuildingMissionCatalog catalog)
        {
            // Every showcase is put under one group on _root. Staged prizes become its children;
            // worn prizes go on the giver instead.
            var group = Shapes.Group("Showcases", _root, Vector3.zero).transform;
            foreach (var building in catalog.Buildings)
            {
                var shown = BuildingShowcase.Pick(catalog, building.Id);
                // A building is skipped when no mission is picked or its reward names no prize in
                // the catalog.
                var prize = shown == null ? null : catalog.Prize(shown.Reward);
                if (prize == null)
                {
                    continue;
                }

                // The story line is registered before the worn/staged branch, so both kinds of
                // prize get one.
                RegisterShowcaseLine(building, shown, prize);
                // A prize that is worn goes on the giver instead of on a stage.
                if (BuildingShowcase.IsWorn(prize.StandIn))
                {
                    WearShowcase(building, prize);
                    continue;
                }

                BuildShowcase(group, building, shown, prize);
            }
        }

        /// <summary>
        /// Gives each giver a cheer for the missions of its building's chain.
        /// </summary>
        private void BuildGiverCheers(BuildingMissionCatalog catalog)
        {
            foreach (var building in catalog.Buildings)
            {
                // A giver that is missing from the map or has been destroyed is skipped with no
                // warning.
                if (!_givers.TryGetValue(building.Giver.Id, out var giver) || giver == null)
                {
                    continue;
                }

                // The cheer receives the ids of every mission in the building's chain, in the
                // order ChainOf yields them.
                var ids = new List<string>();
                foreach (var mission in catalog.ChainOf(building.Id))
                {
                    ids.Add(mission.Id);
                }

                var body = giver.gameObject;
                // The wobble and face components are fetched with GetComponent, which returns null
                // for a giver that lacks them. The body is found by the path "Scaled/Body" under
                // the giver.
                body.AddComponent<GiverCheer>().Init(_context.Events, ids,
                    body.GetComponent<PlayerWobble>(), body.GetComponent<FaceAnimator>(),
                    giver.transform.Find("Scaled/Body"));
            }
        }

        private void RegisterShowcaseLine(MissionBuilding building, BuildingMission mission,
            BuildingPrize prize)
        {
            // The line is formatted once, here, with the prize's name and the mission number. The
            // registered lambda ignores its argument and returns that same string every time.
            var line = _context.Text.Format("bm.showcase.line", _context.Text.Get(prize.NameKey), mission.Number);
            _context.Story.LineSources.Register(BuildingShowcase.Source(building.Id), _ => line);
        }

        /// <summary>
        /// One stage with the prize's stand-in parked on it, locked until the
        /// prize is won, and a sign beside it.
        /// </summary>
        private void BuildShowcase(Transform group, MissionBuilding building,
            BuildingMission mission, BuildingPrize prize)
        {
            var spot = building.Giver.Stand;
            // On the other side from the giver.
            var across = spot.X < 0f ? 1f : -1f;
            // The X offset is set outright rather than added to the giver's X, while Z is the
            // giver's Z pushed out by ShowcaseOut. Anchor is kept, so both spots resolve against
            // the same anchor.
            var place = new MissionSpot { Anchor = spot.Anchor, X = across * ShowcaseAcross, Z = spot.Z + ShowcaseOut };
            // When the spot cannot be resolved into world space, no showcase is built for this
            // building.
            if (!SpotInWorld(place, out var position, out var rotation, $"the showcase of '{building.Id}'"))
            {
                return;
            }

            var root = Shapes.Group("Showcase_" + building.Id, group, position, rotation).transform;
            var tint = Hex(prize.Color, Color.white);

            var stage = Shapes.Group("Stage", root, Vector3.zero).transform;
            // The stage is passed `across` so it can lay itself out on the same side. Only the
            // stage is combined; the ride parked on it keeps its own objects.
            Stage(stage, tint, across);
            Batching.Combine(stage.gameObject);

            // The ride sits at the stage's top height. It faces -90° when the stage is on +X and
            // 90° otherwise, so it is turned the same way relative to the giver on either side.
            var stand = _vehicles.PrizeRide(root, new Vector3(0f, ShowcaseStage.y, 0f),
                across > 0f ? -90f : 90f, prize.StandIn, tint);
            if (stand == null)
            {
                _context.Log.Warn($"Showcase of '{building.Id}': no stand-in for '{prize.StandIn}'.");
                return;
            }

            Park(stand);
            // The id and name are copied into locals so the HasPrize lambda captures only the id
            // string. The lock is checked through Tracker.HasPrize each time the lambda runs.
            var prizeId = prize.Id;
            var name = _context.Text.Get(prize.NameKey);
            root.gameObject.AddComponent<ShowcaseRide>().Init(
                "showcase." + building.Id,
                _context.Text.Format("showcase.locked", name, mission.Number),
                _context.Text.Get("showcase.owned"),
                () => Tracker.HasPrize(prizeId),
                stand);
            // The sign stands just beyond the stage's outer edge, at half the stage width plus
            // 0.35 on the far side, and 0.6 forward.
            ShowcaseSign(root, new Vector3(across * (ShowcaseStage.x / 2f + 0.35f), 0f, 0.6f), name, mission.Number);
        }

        /// <summary>
        /// A prize the giver wears: a jetpack on the giver's back, with a hover
        /// and a shadow on the ground.
        /// </summary>
        private void WearShowcase(MissionBuilding building, BuildingPrize prize)
        {
            if (!_givers.TryGetValue(building.Giver.Id, out var giver) || giver == null)
            {
                _context.Log.Warn($"Showcase of '{building.Id}': no giver '{building.Giver.Id}' to wear the {prize.StandIn}.");
                return;
            }

            var body = giver.transform;
            var visual = body.Find("Scaled");
            var torso = body.Find("Scaled/Body/Visual/Back");
            // If the giver's rig does not have the "Scaled" or "Scaled/Body/Visual/Back"
            // transforms, nothing is worn and no warning is logged.
            if (visual == null || torso == null)
            {
                return;
            }

            var tanks = Jetpack(torso, Hex(prize.Color, Color.white));
            var markers = new List<Transform>();
            // Iterating a Transform visits only its direct children, so only markers parented
            // straight to the giver are collected. Names are matched with an ordinal "Marker"
            // suffix.
            foreach (Transform child in body)
            {
                if (child.name.EndsWith("Marker", System.StringComparison.Ordinal))
                {
                    markers.Add(child);
                }
            }

            // A flat, dark cylinder just above the giver's feet serves as the ground shadow,
            // handed to the hover along with the visual, markers and flames.
            var shadow = Shapes.Visual(PrimitiveType.Cylinder, "HoverShadow", body,
                new Vector3(0f, 0.03f, 0f), new Vector3(0.8f, 0.004f, 0.8f),
                _palette.Get(new Color(0.16f, 0.17f, 0.22f)), null, true).transform;
            // GiverHover receives the "Scaled" visual, the collected markers, the two flame groups
            // returned by Jetpack, and the shadow.
            body.gameObject.AddComponent<GiverHover>().Init(visual, markers.ToArray(), tanks, shadow);
        }

        private Transform[] Jetpack(Transform back, Color colour)
        {
            // The pack hangs just behind the back transform it is parented to, so it follows the
            // giver's torso.
            var pack = Shapes.Group("Jetpack", back, new Vector3(0f, 0f, -0.06f)).transform;
            var tank = _palette.Get(colour);
            // The tank bands are the prize colour blended halfway to white.
            var band = _palette.Get(Color.Lerp(colour, Color.white, 0.5f));
            var metal = _palette.Get(GreyboxPalette.Stone);
            var dark = _palette.Get(GreyboxPalette.Dark);
            var flame = _palette.Get(new Color(1f, 0.5f, 0.12f), glow: true);
            var lit = _palette.Get(new Color(1f, 0.92f, 0.45f), glow: true);
            Shapes.Visual(PrimitiveType.Cube, "Plate", pack, new Vector3(0f, 0.02f, 0.02f), new Vector3(0.3f, 0.38f, 0.05f), dark);
            var burners = new Transform[2];
            // Side takes -1 and 1, mirroring each tank, dome, band, nozzle and strap at x ±0.11.
            for (var side = -1; side <= 1; side += 2)
            {
                var at = side * 0.11f;
                Shapes.Visual(PrimitiveType.Cylinder, "Tank", pack, new Vector3(at, 0.02f, -0.07f), new Vector3(0.15f, 0.2f, 0.15f), tank);
                Shapes.Visual(PrimitiveType.Sphere, "Dome", pack, new Vector3(at, 0.22f, -0.07f), new Vector3(0.15f, 0.1f, 0.15f), band);
                Shapes.Visual(PrimitiveType.Cylinder, "Band", pack, new Vector3(at, 0.08f, -0.07f), new Vector3(0.155f, 0.015f, 0.155f), band);
                Shapes.Visual(PrimitiveType.Cylinder, "Nozzle", pack, new Vector3(at, -0.21f, -0.07f), new Vector3(0.09f, 0.04f, 0.09f), metal);
                Shapes.Visual(PrimitiveType.Cube, "Strap", pack, new Vector3(at * 0.9f, 0.1f, 0.22f),
                    new Vector3(0.05f, 0.04f, 0.42f), dark, Quaternion.Euler(-60f, 0f, 0f));
                // Each flame is its own group hung below its nozzle. This lets the returned
                // transforms be moved or scaled apart from the tanks.
                var burner = Shapes.Group(side < 0 ? "FlameL" : "FlameR", pack,
                    new Vector3(at, -0.25f, -0.07f)).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Outer", burner, new Vector3(0f, -0.14f, 0f), new Vector3(0.08f, 0.14f, 0.08f), flame);
                Shapes.Visual(PrimitiveType.Cylinder, "Inner", burner, new Vector3(0f, -0.1f, 0f), new Vector3(0.045f, 0.1f, 0.045f), lit);
                // (side + 1) / 2 maps -1 to 0 and 1 to 1, so the array is always [FlameL, FlameR].
                burners[(side + 1) / 2] = burner;
            }

            return burners;
        }
    }
}
