/*
 * Builds three themed islands (a covered railway with a steam train, an anthill with an ant farm,
 * and a meerkat colony) out of primitive shapes parented under the given theme transform. Static
 * scenery is grouped, passed to Batching.Combine once every part is added, and its footprint
 * handed to island.Take. Moving pieces (the train and the wandering ants and meerkats) are built
 * as separate groups that are never combined. Ant and Meerkat fill a model transform with parts
 * and are handed to WanderingBeast as builders for each creature.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds Zenvovan City and every establishment.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lays the track along the island's direction at 60 degrees and covers part of it with a
        /// grassed tunnel. It adds a platform with a station roundel, then puts a steam train with
        /// a TrackShuttle on the rails. All track, tunnel and platform pieces are children of the
        /// Metro group, so local z runs along the rails.
        /// </summary>
        private void MetroIsland(BuiltIsland island, Transform theme)
        {
            Material brick = _palette.Get(new Color(0.62f, 0.3f, 0.22f), false);
            Material soot = _palette.Get(new Color(0.18f, 0.16f, 0.15f), false);
            Material steel = _palette.Get(new Color(0.25f, 0.26f, 0.28f), false);
            Material timber = _palette.Get(new Color(0.45f, 0.3f, 0.18f), false);
            Transform line = Shapes.Group("Metro", theme, OnGround(island.Centre), Quaternion.LookRotation(island.Towards(60f))).transform;

            // side takes only -1 and 1, giving one rail at x = -0.72 and one at x = 0.72.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Rail", line, new Vector3(side * 0.72f, 0.12f, 0f), new Vector3(0.1f, 0.12f, 54f), steel);
            }
            // z runs -26.5, -25.5, … 26.5, giving 54 sleepers at unit spacing under the 54-long
            // rails, which span z = -27 to 27.
            for (float z = -26.5f; z < 27f; z++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Sleeper", line, new Vector3(0f, 0.04f, z), new Vector3(2.2f, 0.08f, 0.25f), timber);
            }

            // The tunnel is centred at z = -4 with length 20, so it covers z = -14 to 6; its walls
            // sit at x = ±3.2, well clear of the rails.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "CoverWall", line, new Vector3(side * 3.2f, 2.4f, -4f), new Vector3(0.8f, 4.8f, 20f), brick);
            }
            Shapes.Solid(PrimitiveType.Cube, "CoverRoof", line, new Vector3(0f, 5.1f, -4f), new Vector3(7.2f, 0.6f, 20f), brick);
            Shapes.Visual(PrimitiveType.Cube, "Grass", line, new Vector3(0f, 5.42f, -4f), new Vector3(7.2f, 0.06f, 20f), _palette.Get(ColourOf(island.Data.Ground), false));
            // end = -1 and 1 put a mouth at z = -14.1 and z = 5.9, 0.1 beyond each tunnel end, so
            // the facades sit just outside the brick.
            for (int end = -1; end <= 1; end += 2)
            {
                // The cylinder is turned 90 degrees about x so its flat face points along the
                // track, giving a round arch over each entrance.
                Vector3 mouth = new Vector3(0f, 0f, -4f + end * 10.1f);
                Shapes.Visual(PrimitiveType.Cylinder, "Arch", line, mouth + new Vector3(0f, TubeHeight, 0f), new Vector3(5.6f, 0.15f, 5.6f), soot, Quaternion.Euler(90f, 0f, 0f));
                Shapes.Visual(PrimitiveType.Cube, "Mouth", line, mouth + new Vector3(0f, 1.7f, 0f), new Vector3(5.6f, TubeHeight, 0.3f), soot);
            }

            // The platform sits beside the track on +x. With length 14 centred at z = 14, it
            // covers z = 7 to 21, past the tunnel's far end at z = 6.
            Vector3 platform = new Vector3(3.4f, 0f, 14f);
            Shapes.Bevel("Platform", line, platform + new Vector3(0f, 0.45f, 0f), new Vector3(3f, 0.9f, 14f), 0.05f, _palette.Get(GreyboxPalette.Stone, false), true);
            // z takes -5, 0 and 5, giving three columns at z = 9, 14 and 19. A unit cylinder is 2
            // tall, so a y scale of 1.5 centred at 2.4 spans 0.9 to 3.9. That runs from the
            // platform top (0.45 + 0.45) to just under the canopy at 3.95.
            for (float z = -5f; z <= 5f; z += 5f)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Column", line, platform + new Vector3(0.6f, 2.4f, z), new Vector3(0.18f, 1.5f, 0.18f), steel);
            }
            Shapes.Visual(PrimitiveType.Cube, "Canopy", line, platform + new Vector3(0.2f, 3.95f, 0f), new Vector3(3.8f, 0.12f, 13f), _palette.Get(new Color(0.3f, 0.45f, 0.35f), false), Quaternion.Euler(0f, 0f, -6f));

            // Turning -90 degrees about y points the roundel's local z toward the track. The ring,
            // middle, bar and label are stacked at local z 0, 0.02, 0.06 and 0.1 so each layer
            // sits in front of the one before.
            Transform roundel = Shapes.Group("Roundel", line, platform + new Vector3(1.3f, 2.6f, 6f), Quaternion.Euler(0f, -90f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", roundel, Vector3.zero, new Vector3(1.6f, 0.05f, 1.6f), _palette.Get(new Color(0.85f, 0.1f, 0.12f), false), Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Middle", roundel, new Vector3(0f, 0f, 0.02f), new Vector3(1.1f, 0.05f, 1.1f), _palette.Get(GreyboxPalette.White, false), Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Bar", roundel, new Vector3(0f, 0f, 0.06f), new Vector3(2f, 0.42f, 0.04f), _palette.Get(new Color(0.1f, 0.2f, 0.55f), false));
            Shapes.ExtrudedLabel(_context.Text.Get("metro.station"), roundel, new Vector3(0f, 0f, 0.1f), 0.3f, Color.white, new Color(0.8f, 0.85f, 0.95f), 0.02f, _context.Fonts.Heavy, true);

            // Combine runs only after every static track, tunnel and platform part exists. The
            // train is parented to theme, not line, so it stays out of the combined mesh.
            Batching.Combine(line.gameObject);
            // z takes -27, -21, … 27, giving 10 points along the track. With radius 4.5 and
            // spacing 6, neighbouring circles overlap, so the whole track length is covered with
            // no gaps.
            for (float z = -27f; z <= 27f; z += 6f)
            {
                island.Take(line.TransformPoint(new Vector3(0f, 0f, z)), 4.5f);
            }
            island.Take(line.TransformPoint(platform), 4f);

            // The train starts at the line's origin and rotation. It is built with the locomotive
            // toward +z and the carriages trailing toward -z.
            Transform train = Shapes.Group("MetroTrain", theme, line.position, line.rotation).transform;
            Material paint = _palette.Get(new Color(0.2f, 0.38f, 0.25f), false);
            List<Transform> wheels = new List<Transform>();
            Shapes.Visual(PrimitiveType.Cylinder, "Boiler", train, new Vector3(0f, 1.7f, 2.2f), new Vector3(1.3f, 1.6f, 1.3f), paint, Quaternion.Euler(90f, 0f, 0f), true);
            Shapes.Visual(PrimitiveType.Cube, "Cab", train, new Vector3(0f, 2f, 0f), new Vector3(1.8f, 2f, 1.6f), paint);
            Shapes.Visual(PrimitiveType.Cylinder, "Chimney", train, new Vector3(0f, 2.9f, 3.3f), new Vector3(0.35f, 0.4f, 0.35f), soot);
            // carZ is -3.6 and -9.0. Each carriage is 5 long, so they span -6.1 to -1.1 and -11.5
            // to -6.5, leaving a 0.4 gap between them.
            for (int car = 0; car < 2; car++)
            {
                float carZ = -3.6f - car * 5.4f;
                Shapes.Bevel("Carriage", train, new Vector3(0f, 1.8f, carZ), new Vector3(2f, 2f, 5f), 0.08f, _palette.Get(new Color(0.55f, 0.22f, 0.18f), false), false);
                for (int pane = -1; pane <= 1; pane++)
                {
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // x = ±1.01 puts each window just outside the carriage's half-width of
                        // 1.0. Three panes per side at carZ - 1.5, carZ and carZ + 1.5 give six
                        // windows per carriage.
                        Shapes.Visual(PrimitiveType.Cube, "Window", train, new Vector3(side * 1.01f, 2.1f, carZ + pane * 1.5f), new Vector3(0.02f, 0.7f, 0.9f), _palette.Get(new Color(1f, 0.9f, 0.6f), true));
                    }
                }
            }
            // Two axles sit under the locomotive (2.6, 0.6) and two under each carriage (-2.2, -5
            // and -7.6, -10.4). Each axle has two sides, so 12 wheels are added to the list.
            foreach (float axleZ in new[] { 2.6f, 0.6f, -2.2f, -5f, -7.6f, -10.4f })
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Transform wheel = Shapes.Group("Wheel", train, new Vector3(side * 0.75f, 0.55f, axleZ)).transform;
                    // The group's 90-degree y turn and the disc's 90-degree x turn combine so that
                    // each disc's axis lies along the train's x axis. The Wheel group, not the
                    // disc, is the transform that is stored.
                    wheel.localRotation = Quaternion.Euler(0f, 90f, 0f);
                    Shapes.Visual(PrimitiveType.Cylinder, "Disc", wheel, Vector3.zero, new Vector3(0.95f, 0.06f, 0.95f), steel, Quaternion.Euler(90f, 0f, 0f));
                    wheels.Add(wheel);
                }
            }
            Shapes.Group("Smoke", train, new Vector3(0f, 3.4f, 3.3f)).AddComponent<SmokePuffs>().Init(5, 4f, 0.8f, 0.6f, _palette.Get(new Color(0.85f, 0.85f, 0.88f), false));

            // A single box covers the whole train. It is centred at z = -3.6 with length 15,
            // spanning z = -11.1 to 3.9 from the last carriage to past the chimney.
            BoxCollider body = train.gameObject.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1.6f, -3.6f);
            body.size = new Vector3(2.1f, 2.8f, 15f);
            train.gameObject.AddComponent<Rigidbody>();
            TrackShuttle shuttle = train.gameObject.AddComponent<TrackShuttle>();
            // Wheels must be assigned before Init is called. Both endpoints come from the line's
            // local frame at z = 21 and z = -14 and are converted to world space. That gives a run
            // from the far end of the platform to the far end of the tunnel.
            shuttle.Wheels = wheels.ToArray();
            shuttle.Init(line.TransformPoint(new Vector3(0f, 0.05f, 21f)), line.TransformPoint(new Vector3(0f, 0.05f, -14f)), 5f, 7f, 0.47f);
        }

        /// <summary>
        /// Raises the anthill at the island's summit, places a glass-fronted ant farm at 170
        /// degrees, and releases six wandering ants.
        /// </summary>
        private void AntsIsland(BuiltIsland island, Transform theme)
        {
            _palette.Get(new Color(0.55f, 0.38f, 0.22f), false);
            Material dark = _palette.Get(new Color(0.22f, 0.15f, 0.1f), false);
            Transform anthill = Summit(island, theme, "Anthill");
            EraCone(anthill, "Mound", Vector3.zero, 5.5f, 6f, new Color(0.55f, 0.38f, 0.22f), 10, true, 0f);
            // Five doors at 72-degree steps go all the way round. Odd i gives height 2.2 and inset
            // 3.5 instead of 0.6 and 4.9, alternating low and high doors around the mound.
            for (int i = 0; i < 5; i++)
            {
                Quaternion turn = Quaternion.Euler(0f, i * 72f, 0f);
                Shapes.Visual(PrimitiveType.Sphere, "Door", anthill, turn * new Vector3(0f, 0.6f + i % 2 * 1.6f, 4.9f - i % 2 * 1.4f), new Vector3(0.9f, 0.7f, 0.4f), dark, turn);
            }
            Batching.Combine(anthill.gameObject);
            island.Take(island.Centre, 7f);

            Vector3 farmAt = island.At(170f, 0.55f);
            Transform farm = this.Facing(theme, "AntFarm", island, farmAt);
            // The frame is 0.5 deep, so its front face is at z = 0.25. The soil (0.26), tunnels
            // and rooms (0.29), room contents (0.31) and glass (0.33) are layered in front of it
            // in that order.
            Shapes.Solid(PrimitiveType.Cube, "Frame", farm, new Vector3(0f, 1.6f, 0f), new Vector3(6.4f, 3.2f, 0.5f), _palette.Get(new Color(0.4f, 0.28f, 0.16f), false));
            Shapes.Visual(PrimitiveType.Cube, "Soil", farm, new Vector3(0f, 1.6f, 0.26f), new Vector3(6f, 2.8f, 0.04f), _palette.Get(new Color(0.75f, 0.58f, 0.38f), false));
            // Each tuple gives the centre, size and z tilt in degrees of one dark tunnel strip on
            // the soil. Only the last strip is tilted.
            foreach ((float x, float y, float width, float height, float tilt) in new[]
            {
                (-2.2f, 2.6f, 0.3f, 1.4f, 0f),
                (-1.2f, 1.6f, 2.4f, 0.3f, 0f),
                (0.6f, 2.2f, 0.3f, 1.6f, 0f),
                (1.6f, 1f, 2f, 0.3f, 0f),
                (-2f, 0.8f, 1.6f, 0.3f, 20f),
            })
            {
                Shapes.Visual(PrimitiveType.Cube, "Tunnel", farm, new Vector3(x, y, 0.29f), new Vector3(width, height, 0.03f), dark, Quaternion.Euler(0f, 0f, tilt));
            }
            foreach ((float x, float y, Color store) in new[]
            {
                (-2.2f, 1.6f, new Color(0.95f, 0.85f, 0.5f)),
                (0.6f, 1.2f, new Color(1f, 1f, 0.95f)),
                (2.4f, 2.2f, new Color(0.45f, 0.75f, 0.3f)),
            })
            {
                Shapes.Visual(PrimitiveType.Sphere, "Room", farm, new Vector3(x, y, 0.29f), new Vector3(0.9f, 0.6f, 0.03f), dark);
                Shapes.Visual(PrimitiveType.Sphere, "Inside", farm, new Vector3(x, y, 0.31f), new Vector3(0.4f, 0.25f, 0.02f), _palette.Get(store, false));
            }
            Shapes.Visual(PrimitiveType.Cube, "Glass", farm, new Vector3(0f, 1.6f, 0.33f), new Vector3(6f, 2.8f, 0.02f), _palette.Get(new Color(0.8f, 0.9f, 1f), false));
            Batching.Combine(farm.gameObject);
            island.Take(farmAt, 4f);

            // The ants start at angles 130, 152, … 240 at radius fraction 0.5. All six share one
            // anchor at 180 degrees and the same 9 by 7 extent.
            for (int i = 0; i < 6; i++)
            {
                WanderingBeast(theme, "Ant", island.At(130f + i * 22f, 0.5f), island.At(180f, 0.45f), new Vector2(9f, 7f), 0.6f, 0f, Ant);
            }
        }

        /// <summary>
        /// Builds one ant from shared-material parts, with the head toward +z. It returns a fixed
        /// size rather than one measured from the parts.
        /// </summary>
        private Vector3 Ant(Transform model)
        {
            Material shell = _palette.Get(new Color(0.12f, 0.08f, 0.07f), false);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.35f, 0.55f), new Vector3(0.32f, 0.28f, 0.32f), shell, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Thorax", model, new Vector3(0f, 0.35f, 0.15f), new Vector3(0.28f, 0.24f, 0.4f), shell, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Abdomen", model, new Vector3(0f, 0.42f, -0.4f), new Vector3(0.45f, 0.4f, 0.65f), shell, null, true);
            for (int side = -1; side <= 1; side += 2)
            {
                // pair -1, 0, 1 gives three legs per side. The y rotation pair × 25 × side fans
                // the front and rear legs in mirror image on each side. The z rotation side × -35
                // tilts each leg down and outward.
                for (int pair = -1; pair <= 1; pair++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Leg", model, new Vector3(side * 0.3f, 0.18f, 0.15f + pair * 0.18f), new Vector3(0.5f, 0.04f, 0.04f), shell, Quaternion.Euler(0f, pair * 25f * side, side * -35f));
                }
                Shapes.Visual(PrimitiveType.Cube, "Feeler", model, new Vector3(side * 0.1f, 0.6f, 0.78f), new Vector3(0.03f, 0.03f, 0.4f), shell, Quaternion.Euler(-35f, side * 25f, 0f));
            }
            return new Vector3(0.7f, 0.6f, 1.3f);
        }

        /// <summary>
        /// Places five burrows, a guard rock with a standing sentinel, six wandering meerkats, and
        /// up to two acacias.
        /// </summary>
        private void MeerkatsIsland(BuiltIsland island, Transform theme)
        {
            Color sand = new Color(0.85f, 0.72f, 0.5f);
            Material hole = _palette.Get(new Color(0.25f, 0.18f, 0.12f), false);
            for (int i = 0; i < 5; i++)
            {
                // Angles are 140, 162, … 228. The radius fraction alternates 0.35 and 0.5 with i,
                // so the burrows zigzag in and out.
                Vector3 burrowAt = island.At(140f + i * 22f, 0.35f + i % 2 * 0.15f);
                Transform burrow = this.Facing(theme, "Burrow", island, burrowAt);
                Shapes.Solid(PrimitiveType.Sphere, "Mound", burrow, Vector3.zero, new Vector3(3f, 1f, 2.6f), _palette.Get(sand, false));
                Shapes.Visual(PrimitiveType.Sphere, "Hole", burrow, new Vector3(0.6f, 0.25f, 0.9f), new Vector3(0.7f, 0.45f, 0.4f), hole);
                Batching.Combine(burrow.gameObject);
                island.Take(burrowAt, 2f);
            }

            Vector3 rockAt = island.At(180f, 0.2f);
            Transform rock = this.Facing(theme, "GuardRock", island, rockAt);
            Shapes.Solid(PrimitiveType.Sphere, "Rock", rock, new Vector3(0f, 0.5f, 0f), new Vector3(2.4f, 1.6f, 2f), _palette.Get(new Color(0.62f, 0.5f, 0.38f), false));
            // The rock sphere is centred at y = 0.5 with height 1.6, so its top is at 1.3. The
            // sentinel's base at 1.25 sets it into the crown. Meerkat's returned size is not used
            // here.
            Transform sentinel = Shapes.Group("Sentinel", rock, new Vector3(0f, 1.25f, 0f)).transform;
            Meerkat(sentinel, true);
            island.Take(rockAt, 2.5f);

            for (int i = 0; i < 6; i++)
            {
                // The lambda fixes standing to false, so every wandering meerkat uses the crouched
                // pose.
                WanderingBeast(theme, "Meerkat", island.At(150f + i * 15f, 0.42f), island.At(170f, 0.4f), new Vector2(8f, 6f), 0.8f, 0f, model => Meerkat(model, false));
            }

            for (int i = 0; i < 2; i++)
            {
                // The trees go at 95 and 255 degrees. Each is skipped unless IsFree reports room
                // within radius 3, and the same radius is then passed to Take.
                Vector3 treeAt = island.At(95f + i * 160f, 0.55f);
                if (island.IsFree(treeAt, 3f))
                {
                    Transform tree = this.Facing(theme, "Acacia", island, treeAt);
                    Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0f, 1.6f, 0f), new Vector3(0.35f, 1.6f, 0.35f), _palette.Get(new Color(0.4f, 0.3f, 0.2f), false));
                    Shapes.Visual(PrimitiveType.Sphere, "Crown", tree, new Vector3(0f, 3.5f, 0f), new Vector3(5.5f, 0.9f, 5.5f), _palette.Get(new Color(0.45f, 0.58f, 0.25f), false), null, true);
                    Batching.Combine(tree.gameObject);
                    island.Take(treeAt, 3f);
                }
            }
        }

        /// <summary>
        /// Builds a meerkat in one of two poses and returns a fixed size for that pose. Standing
        /// gives an upright capsule 0.85 tall. Otherwise the body capsule is pitched 70 degrees
        /// onto its side, giving a low shape 0.4 tall and 0.7 long.
        /// </summary>
        private Vector3 Meerkat(Transform model, bool standing)
        {
            Material fur = _palette.Get(new Color(0.78f, 0.64f, 0.45f), false);
            Material patch = _palette.Get(new Color(0.2f, 0.15f, 0.1f), false);
            if (standing)
            {
                Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.32f, 0f), new Vector3(0.22f, 0.3f, 0.2f), fur, null, true);
                Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.72f, 0.04f), new Vector3(0.16f, 0.16f, 0.2f), fur, null, true);
                // side -1 and 1 place the two eye patches at x = ±0.05, on the front of the head.
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "EyePatch", model, new Vector3(side * 0.05f, 0.75f, 0.12f), Vector3.one * 0.05f, patch);
                }
                Shapes.Visual(PrimitiveType.Cylinder, "Tail", model, new Vector3(0f, 0.12f, -0.18f), new Vector3(0.05f, 0.18f, 0.05f), fur, Quaternion.Euler(60f, 0f, 0f));
                return new Vector3(0.3f, 0.85f, 0.3f);
            }
            Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.18f, 0f), new Vector3(0.2f, 0.22f, 0.2f), fur, Quaternion.Euler(70f, 0f, 0f), true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.3f, 0.25f), new Vector3(0.15f, 0.15f, 0.2f), fur, null, true);
            Shapes.Visual(PrimitiveType.Cylinder, "Tail", model, new Vector3(0f, 0.2f, -0.32f), new Vector3(0.05f, 0.16f, 0.05f), fur, Quaternion.Euler(-60f, 0f, 0f));
            return new Vector3(0.3f, 0.4f, 0.7f);
        }
    }
}
