/*
 * Furnishes three kinds of island with props built from primitive shapes: a fishing harbour, a
 * shipyard and a lagoon atoll. Most props follow the same sequence: pick a spot with island.At or
 * OffCoast, test it with island.IsFree, build the parts under one group transform, merge that
 * group with Batching.Combine, then reserve the footprint with island.Take. Because the
 * reservations are shared state on the island, the order of the steps inside each method decides
 * which prop wins a contested spot. AtollHeight is a standalone height profile, and the atoll's
 * corals are scattered from a random generator seeded by the island's data.
 */
using System;
using DralaRia.Content;
using DralaRia.Missions;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Hand-assembles the sandbox world from styled primitive volumes: islands,
    /// boardwalks, boats and cranes.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lays out the harbour's cottages, drying racks, moored boats, fish stall and gulls, in
        /// that order, so earlier props claim space first.
        /// </summary>
        private void FishingIsland(BuiltIsland island, Transform theme)
        {
            Material wood = _palette.Get(new Color(0.3f, 0.22f, 0.15f));
            Material netMaterial = _palette.Get(new Color(0.25f, 0.3f, 0.35f));
            Color[] facas = { new Color(0.97f, 0.96f, 0.92f), new Color(0.98f, 0.9f, 0.7f), new Color(0.85f, 0.92f, 0.98f) };
            Color[] awnings = { new Color(0.75f, 0.3f, 0.2f), new Color(0.2f, 0.45f, 0.7f), new Color(0.3f, 0.55f, 0.35f) };

            // Cottages lining the harbour edge.
            for (int i = 0; i < 4; i++)
            {
                // The first argument steps 140, 166, 192, 218 at a fixed 0.5 fraction; a taken
                // spot is skipped rather than moved, so fewer than four cottages may appear.
                Vector3 point = island.At(140f + i * 26f, 0.5f);
                if (!island.IsFree(point, 4f)) continue;
                // The flattened vector from the point to the island centre, so LookRotation turns
                // each cottage level towards the centre with no pitch.
                Vector3 outward = Flat(island.Centre - point);
                Quaternion facing = Quaternion.LookRotation(outward.normalized);
                // facas and awnings both have three entries, so the fourth cottage reuses the
                // first cottage's colours.
                Cottage(theme, OnGround(point), facing, new Vector3(4.5f, 3f, 4f), facas[i % facas.Length], awnings[i % awnings.Length]);
                // Reserved only after the cottage is built, so the next iteration's IsFree check
                // sees it.
                island.Take(point, 4f);
            }

            // Drying racks, each its own object.
            foreach (float angle in new[] { -60f, -100f })
            {
                Vector3 rackPoint = island.At(angle, 0.72f);
                if (!island.IsFree(rackPoint, 3.5f)) continue;
                // Each rack gets its own group so Batching.Combine below merges only that rack's
                // parts.
                Transform rack = Facing(theme, "DryingNets", island, rackPoint);
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    // sign takes only -1 and 1, giving one post at x = -2.6 and one at x = 2.6.
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", rack, new Vector3(sign * 2.6f, 1.2f, 0f), new Vector3(0.18f, 1.2f, 0.18f), wood);
                }
                Shapes.Visual(PrimitiveType.Cube, "Line", rack, new Vector3(0f, 2.3f, 0f), new Vector3(5.2f, 0.05f, 0.05f), netMaterial);
                // Vertical cords every 0.4 from -2.2; whether the last cord at 2.2 appears depends
                // on float rounding in the repeated additions.
                for (float x = -2.2f; x <= 2.2f; x += 0.4f)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Cord", rack, new Vector3(x, 1.5f, 0f), new Vector3(0.025f, 1.6f, 0.025f), netMaterial);
                }
                for (float y = 0.8f; y <= 2.2f; y += 0.35f)
                {
                    // Horizontal cords at y = 0.8, 1.15, 1.5, 1.85 and about 2.2, together with
                    // the vertical cords forming the net's mesh.
                    Shapes.Visual(PrimitiveType.Cube, "Cord", rack, new Vector3(0f, y, 0f), new Vector3(4.4f, 0.025f, 0.025f), netMaterial);
                }
                // Cork floats along one edge.
                for (int i = 0; i < 5; i++)
                {
                    // x runs -2, -1, 0, 1, 2, spreading five floats just above the top line at y =
                    // 2.3.
                    Shapes.Visual(PrimitiveType.Sphere, "Float", rack, new Vector3(-2f + i, 2.25f, 0.05f), Vector3.one * 0.2f,
                        _palette.Get(new Color(1f, 0.55f, 0.15f)));
                }
                // Called after every part is parented to the rack, so the whole rack is under the
                // root when it is merged.
                Batching.Combine(rack.gameObject);
                island.Take(rackPoint, 3.5f);
            }

            // Parked fleet offshore.
            Color[] hulls =
            {
                new Color(0.15f, 0.45f, 0.8f), new Color(0.9f, 0.3f, 0.2f),
                new Color(0.2f, 0.65f, 0.45f), new Color(0.95f, 0.8f, 0.2f),
            };
            // Advanced only when a boat is actually placed, because the continue comes first; a
            // blocked mooring therefore does not use up a hull colour.
            int hullIndex = 0;
            foreach (float angle in new[] { 70f, 84f, -130f, -144f })
            {
                Vector3 mooring = OffCoast(island, angle, 2.5f);
                if (!island.IsFree(mooring, 2f)) continue;
                Vector3 outward = Flat(island.Centre - mooring);
                Quaternion facing = Quaternion.LookRotation(outward.normalized);
                // The extra 6-degree roll about the boat's forward axis gives each moored hull a
                // slight list.
                SmallBoat(theme, "FishingBoat", OnGround(mooring), facing * Quaternion.Euler(0f, 0f, 6f), 5f,
                    hulls[hullIndex++ % hulls.Length], false);
                island.Take(mooring, 2f);
            }

            // Fish stall.
            Vector3 stallPoint = island.At(62f, 0.55f);
            // Unlike the racks, the stall is built without an IsFree check, yet it still reserves
            // its spot below.
            Transform stall = Facing(theme, "FishStall", island, stallPoint);
            // Turns the stall half a turn from the orientation Facing gives it.
            stall.Rotate(0f, 180f, 0f);
            Material bench = _palette.Get(GreyboxPalette.Wood);
            Shapes.Bevel("Counter", stall, new Vector3(0f, 0.5f, 0f), new Vector3(3.2f, 1f, 1.2f), 0.04f, bench);
            Shapes.Visual(PrimitiveType.Cube, "Ice", stall, new Vector3(0f, 1.03f, 0f), new Vector3(3f, 0.06f, 1f), _palette.Get(new Color(0.88f, 0.95f, 1f)));
            Color[] fish = { new Color(0.7f, 0.75f, 0.8f), new Color(0.95f, 0.5f, 0.35f), new Color(0.55f, 0.6f, 0.7f) };
            for (int i = 0; i < 9; i++)
            {
                // x steps 0.32 from -1.3 to 1.26, and i % 2 alternates z between -0.15 and 0.15,
                // so the nine fish lie in a staggered row on the ice.
                Shapes.Visual(PrimitiveType.Sphere, "Fish", stall, new Vector3(-1.3f + i * 0.32f, 1.1f, (i % 2) * 0.3f - 0.15f),
                    new Vector3(0.14f, 0.1f, 0.45f), _palette.Get(fish[i % fish.Length]), Quaternion.Euler(0f, 90f, 0f), true);
            }
            for (int sign = -1; sign <= 1; sign += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Pole", stall, new Vector3(sign * 1.5f, 1.25f, -0.6f), new Vector3(0.1f, 1.25f, 0.1f), wood);
            }
            Shapes.Visual(PrimitiveType.Cube, "Awning", stall, new Vector3(0f, 2.5f, 0f), new Vector3(3.6f, 0.08f, 1.8f),
                _palette.Get(new Color(0.2f, 0.45f, 0.8f)), Quaternion.Euler(-12f, 0f, 0f));
            for (int i = 0; i < 3; i++)
            {
                // i = 0 sits at z -0.3, i = 1 beside it at z 0.35, and i = 2 is raised 0.6 onto
                // the first, giving two crates on the ground and one on top.
                Shapes.Solid(PrimitiveType.Cube, "Crate", stall, new Vector3(2.4f, 0.3f + (i == 2 ? 0.6f : 0f), -0.3f + (i == 1 ? 0.65f : 0f)),
                    new Vector3(0.6f, 0.6f, 0.6f), bench);
            }
            for (int i = 0; i < 2; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "LobsterPot", stall, new Vector3(-2.4f, 0.3f, -0.3f + i * 0.8f), new Vector3(0.6f, 0.3f, 0.6f), netMaterial, null, true);
            }
            Batching.Combine(stall.gameObject);
            island.Take(stallPoint, 3f);

            // Gulls circling the fish.
            Gulls(theme, island.At(90f, 0.6f) + Vector3.up * 12f, 6, 9f, 22f);
        }

        /// <summary>
        /// Builds the slipway, a hull frame on it, a crane, a hut, log piles and an anchor,
        /// reserving each footprint as it goes.
        /// </summary>
        private void ShipyardIsland(BuiltIsland island, Transform theme)
        {
            Material wood = _palette.Get(new Color(0.72f, 0.5f, 0.3f));
            Material beam = _palette.Get(new Color(0.42f, 0.28f, 0.17f));
            Material timber = _palette.Get(new Color(0.58f, 0.4f, 0.24f));

            // Slipway running down from the shore into the water.
            Vector3 slipTop = OnGround(island.At(185f, 0.45f));
            Vector3 slipBottom = OffCoast(island, 185f, 6f);
            // The resulting height is -1.4, so the lower end of the ramp is submerged.
            slipBottom.y = -0.6f - 0.8f;  // Below sea level.
            Vector3 slipDelta = slipBottom - slipTop;
            // The group sits at the slip's midpoint, with local z pointing down the slope; the
            // ramp's z length equals slipDelta.magnitude, so it spans exactly from top to bottom.
            Transform slipway = Shapes.Group("Slipway", theme, (slipTop + slipBottom) / 2f, Quaternion.LookRotation(slipDelta.normalized)).transform;
            Shapes.Solid(PrimitiveType.Cube, "Ramp", slipway, new Vector3(0f, -0.15f, 0f), new Vector3(7f, 0.3f, slipDelta.magnitude), beam);
            // Sleepers start 1 unit in from the upper end and repeat every 2 while short of the
            // lower end; for a length of 10 they land at -4, -2, 0, 2 and 4.
            for (float along = -slipDelta.magnitude / 2f + 1f; along < slipDelta.magnitude / 2f; along += 2f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Sleeper", slipway, new Vector3(0f, 0.05f, along), new Vector3(7.4f, 0.12f, 0.3f), timber);
            }

            // Vessel under construction: a ribbed skeleton.
            Transform frame = Shapes.Group("ShipFrame", theme, slipTop + Vector3.up * 0.2f + Flat(slipDelta).normalized * 4f,
                Quaternion.LookRotation(Flat(slipDelta).normalized)).transform;
            Shapes.Solid(PrimitiveType.Cube, "Keel", frame, new Vector3(0f, 0.6f, 4f), new Vector3(0.5f, 0.5f, 14f), timber);
            Shapes.Visual(PrimitiveType.Cube, "Stem", frame, new Vector3(0f, 2.6f, 11.2f), new Vector3(0.45f, 4.5f, 0.45f), timber, Quaternion.Euler(20f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "SternPost", frame, new Vector3(0f, 2.4f, -3f), new Vector3(0.45f, 4f, 0.45f), timber);
            for (float z = -2f; z <= 10f; z += 1.5f)
            {
                // Hull half-width follows a sine over z from -3.5 to 11.5. At z = 4, InverseLerp
                // gives 0.5, the sine is 1 and half is 3.0; at z = -2 it gives 0.1 and half is
                // about 1.2.
                float half = 2.6f * Mathf.Sin(Mathf.PI * Mathf.InverseLerp(-3.5f, 11.5f, z)) + 0.4f;
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    // Each floor is half wide and centred at half/2, so it reaches from the keel
                    // to x = ±half; the rib stands just outside that end at ±(half + 0.15).
                    Shapes.Visual(PrimitiveType.Cube, "Floor", frame, new Vector3(sign * half / 2f, 0.95f, z), new Vector3(half, 0.25f, 0.25f), timber, Quaternion.Euler(0f, 0f, sign * 12f));
                    Shapes.Visual(PrimitiveType.Cube, "Rib", frame, new Vector3(sign * (half + 0.15f), 2.4f, z), new Vector3(0.25f, 2.8f, 0.25f), timber, Quaternion.Euler(0f, 0f, sign * -10f));
                }
            }
            for (int i = 0; i < 3; i++)
            {
                // Three strakes on the -x side only, each stepping 0.12 outwards and 0.55 upwards
                // from the one below.
                Shapes.Visual(PrimitiveType.Cube, "Plank", frame, new Vector3(-2.6f - i * 0.12f, 1.4f + i * 0.55f, 4.2f),
                    new Vector3(0.1f, 0.5f, 9f), wood, Quaternion.Euler(0f, 0f, 10f));
            }
            Batching.Combine(slipway.gameObject);
            Batching.Combine(frame.gameObject);

            // Reserve the slip and the frame's plot.
            for (float u = 0f; u <= 1f; u += 0.25f)
            {
                // u takes 0, 0.25, 0.5, 0.75 and 1, which are exact in binary, so five radius-5
                // circles cover the slip from end to end.
                island.Take(Vector3.Lerp(slipTop, slipBottom, u), 5f);
            }
            // Centred on the keel's midpoint at local z = 4 and given radius 8, which covers the
            // whole frame.
            island.Take(frame.TransformPoint(new Vector3(0f, 0f, 4f)), 8f);

            // Tall derrick crane looming over the yard.
            Vector3 cranePoint = island.At(205f, 0.4f);
            Transform crane = Facing(theme, "Crane", island, cranePoint);
            Shapes.Solid(PrimitiveType.Cube, "Mast", crane, new Vector3(0f, 4f, 0f), new Vector3(0.5f, 8f, 0.5f), beam);
            Shapes.Visual(PrimitiveType.Cube, "Boom", crane, new Vector3(0f, 6.4f, -2.8f), new Vector3(0.35f, 0.35f, 6.5f), beam, Quaternion.Euler(-18f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Rope", crane, new Vector3(0f, 5f, -5.7f), new Vector3(0.05f, 1.9f, 0.05f), _palette.Get(new Color(0.8f, 0.7f, 0.5f)));
            Shapes.Visual(PrimitiveType.Cube, "Beam", crane, new Vector3(0f, 3f, -5.7f), new Vector3(3f, 0.35f, 0.35f), timber);
            for (int i = 0; i < 4; i++)
            {
                // The four legs are turned to 45, 135, 225 and 315 degrees, each set 1.1 out from
                // the mast and splayed 30 degrees.
                Shapes.Visual(PrimitiveType.Cube, "Leg", crane, Quaternion.Euler(0f, i * 90f + 45f, 0f) * new Vector3(0f, 0.9f, 1.1f),
                    new Vector3(0.25f, 2f, 0.25f), beam, Quaternion.Euler(0f, i * 90f + 45f, 0f) * Quaternion.Euler(-30f, 0f, 0f));
            }
            Batching.Combine(crane.gameObject);
            island.Take(cranePoint, 3f);

            // Hut beside the slip.
            Vector3 hutPoint = island.At(140f, 0.48f);
            // Checked against radius 5 but reserved at 5.5, which leaves a slightly wider
            // clearance around the larger hut.
            if (island.IsFree(hutPoint, 5f))
            {
                Cottage(theme, OnGround(hutPoint), Quaternion.LookRotation(Flat(island.Centre - hutPoint).normalized),
                    new Vector3(7f, 3.4f, 5f), new Color(0.75f, 0.55f, 0.35f), new Color(0.45f, 0.3f, 0.2f));
                island.Take(hutPoint, 5.5f);
            }

            // Stacked log piles.
            foreach (float angle in new[] { -120f, 240f, -75f })
            {
                Vector3 pile = island.At(angle, 0.6f);
                if (!island.IsFree(pile, 2.5f)) continue;
                Transform stack = Facing(theme, "LogPile", island, pile);
                for (int i = 0; i < 6; i++)
                {
                    // Six logs form a 3-2-1 pyramid: i 0 to 2 sit on layer 0, i 3 and 4 on layer
                    // 1, and i 5 on layer 2.
                    int layer = i < 3 ? 0 : (i < 5 ? 1 : 2);
                    // Positions along the pile are -0.75, 0 and 0.75 on the bottom, -0.375 and
                    // 0.375 in the middle, and 0 on top, so each upper log rests in the gap
                    // between two below.
                    float along = ((i < 3 ? i - 1f : (i < 5 ? i - 3.5f : 0f)) * 0.75f);
                    // The 90-degree pitch lays each cylinder on its side.
                    Shapes.Solid(PrimitiveType.Cylinder, "Log", stack, new Vector3(along, 0.38f + layer * 0.65f, 0f),
                        new Vector3(0.75f, 2f, 0.75f), timber, Quaternion.Euler(90f, 0f, 0f));
                }
                Batching.Combine(stack.gameObject);
                island.Take(pile, 2.5f);
            }

            // Decorative anchor.
            Vector3 anchorPoint = island.At(80f, 0.55f);
            if (island.IsFree(anchorPoint, 2f))
            {
                Transform anchor = Facing(theme, "Anchor", island, anchorPoint);
                Material metal = _palette.Get(new Color(0.25f, 0.25f, 0.28f));
                Shapes.Solid(PrimitiveType.Cube, "Shank", anchor, new Vector3(0f, 0.2f, 0f), new Vector3(0.3f, 0.3f, 3f), metal);
                Shapes.Visual(PrimitiveType.Cube, "Stock", anchor, new Vector3(0f, 0.2f, 1.3f), new Vector3(2f, 0.2f, 0.2f), metal);
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    // The arms are offset to either side of the shank's far end and splayed ±35
                    // degrees.
                    Shapes.Visual(PrimitiveType.Cube, "Arm", anchor, new Vector3(sign * 0.6f, 0.2f, -1.5f), new Vector3(1.4f, 0.25f, 0.25f),
                        metal, Quaternion.Euler(0f, sign * 35f, 0f));
                }
                Shapes.Visual(PrimitiveType.Cylinder, "Ring", anchor, new Vector3(0f, 0.2f, 1.75f), new Vector3(0.5f, 0.05f, 0.5f), metal);
                Batching.Combine(anchor.gameObject);
                island.Take(anchorPoint, 2f);
            }

            Gulls(theme, island.Centre + Vector3.up * 16f, 3, 11f, 14f);
        }

        /// <summary>
        /// Height profile across a normalised distance u. From 0.55 to 0.95 it is a sine hump, with
        /// 0 at both ends and island.Data.Hill at u = 0.75; beyond 0.95 the clamp holds it at about
        /// 0.
        /// </summary>
        private static float AtollHeight(BuiltIsland island, float u)
        {
            if (u >= 0.55f) return island.Data.Hill * Mathf.Sin(Mathf.PI * Mathf.Clamp01((u - 0.55f) / 0.40f));
            // tidal is 0 at u = 0.55 and reaches 1 at 0.45 and below, and the smoothstep eases the
            // drop to -2. At u = 0.5 tidal is 0.5, the smoothstep is 0.5 and the height is -1.
            float tidal = Mathf.InverseLerp(0.55f, 0.45f, u);
            return -2f * tidal * tidal * (3f - 2f * tidal);
        }

        /// <summary>
        /// Builds a stilt hut, a jetty with a diving board, corals, circling fish schools, a kayak
        /// and starfish.
        /// </summary>
        private void AtollIsland(BuiltIsland island, Transform theme)
        {
            // Seeded from the island data, so the same seed gives the same coral layout; each
            // coral draws its angle first and then its distance, so adding draws earlier would
            // shift every coral.
            System.Random random = new System.Random(island.Data.Seed);
            Material gray = _palette.Get(new Color(0.85f, 0.65f, 0.4f));
            Material thatch = _palette.Get(new Color(0.95f, 0.8f, 0.45f));

            // Stilt hut over the shallows.
            Vector3 hutPoint = island.At(180f, 0.52f);
            Transform hut = Facing(theme, "StiltHut", island, hutPoint);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    // The four stilts stand at x ±1.8 and z -0.8 or 2.8, under the deck centred at
                    // z 1.5.
                    Shapes.Solid(PrimitiveType.Cylinder, "Stilt", hut, new Vector3(sx * 1.8f, 0f, sz * 1.8f + 1f),
                        new Vector3(0.22f, 2.2f, 0.22f), gray);
                }
            }
            Shapes.Bevel("Deck", hut, new Vector3(0f, 1.1f, 1.5f), new Vector3(4.4f, 0.2f, 5.4f), 0.04f, gray);
            Shapes.Visual(PrimitiveType.Sphere, "Roof", hut, new Vector3(0f, 3.7f, 1f), new Vector3(5.2f, 1.8f, 5.2f), thatch);
            for (int sign = -1; sign <= 1; sign += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "RoofPost", hut, new Vector3(sign * 1.8f, 2.2f, -0.6f), new Vector3(0.14f, 1.1f, 0.14f), gray);
            }
            Shapes.Solid(PrimitiveType.Cube, "Steps", hut, new Vector3(0f, 0.5f, -1.8f), new Vector3(1.4f, 0.2f, 2.2f), gray, Quaternion.Euler(-25f, 0f, 0f));
            Batching.Combine(hut.gameObject);
            island.Take(hutPoint, 4f);

            // Jetty long enough to dive from, reaching into the lagoon.
            Vector3 jettyNear = OnGround(island.At(235f, 0.55f));
            Vector3 jettyFar = island.At(235f, 0.25f);
            // Only the near end rests on the ground; the far end and the group origin are fixed at
            // height 0.4.
            jettyFar.y = 0.4f;
            Vector3 jettyDelta = Flat(jettyFar - jettyNear);
            Transform jetty = Shapes.Group("Boardwalk", theme, new Vector3(jettyNear.x, 0.4f, jettyNear.z), Quaternion.LookRotation(Flat(jettyDelta).normalized)).transform;
            // The deck is centred at half its length, so it starts at the group origin and ends at
            // jettyDelta.magnitude.
            Shapes.Solid(PrimitiveType.Cube, "Deck", jetty, new Vector3(0f, 0f, jettyDelta.magnitude / 2f), new Vector3(1.8f, 0.18f, jettyDelta.magnitude), gray);
            for (float along = 2f; along < jettyDelta.magnitude; along += 3f)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Pile", jetty, new Vector3(sign * 0.8f, -1.2f, along), new Vector3(0.2f, 1.2f, 0.2f), gray);
                }
            }
            // Centred 1.5 past the deck end, so this 3.5-wide platform overlaps the deck by 0.25
            // and reaches 3.25 beyond it.
            Shapes.Solid(PrimitiveType.Cube, "Platform", jetty, new Vector3(0f, 0f, jettyDelta.magnitude + 1.5f), new Vector3(3.5f, 0.18f, 3.5f), gray);
            // Centred at the deck end plus 4 and 3 long, the board spans from end + 2.5 to end +
            // 5.5, projecting 2.25 past the platform.
            Shapes.Solid(PrimitiveType.Cube, "DivingBoard", jetty, new Vector3(0f, 0.25f, jettyDelta.magnitude + 4f),
                new Vector3(0.8f, 0.1f, 3f), _palette.Get(new Color(0.2f, 0.65f, 0.9f)));
            Batching.Combine(jetty.gameObject);
            // Only the landward end is reserved, so other placements can still land near the
            // jetty's far end.
            island.Take(jettyNear, 2.5f);

            // Shallow-water corals on the lagoon floor.
            Transform corals = Shapes.Group("LagoonCorals", theme, Vector3.zero).transform;
            Color[] coralColors =
            {
                new Color(1f, 0.45f, 0.6f), new Color(1f, 0.6f, 0.2f), new Color(0.7f, 0.4f, 0.95f),
                new Color(1f, 0.9f, 0.3f), new Color(0.3f, 0.9f, 0.75f),
            };
            for (int i = 0; i < 30; i++)
            {
                // The distance fraction stays below 0.38, keeping the corals towards the lagoon
                // centre; colours cycle through five, so each appears six times.
                Vector3 point = OnGround(island.At((float)random.NextDouble() * 360f, 0.38f * (float)random.NextDouble()));
                Shapes.Visual(PrimitiveType.Sphere, "Coral", corals, point + Vector3.up * 0.2f, new Vector3(0.9f, 0.6f, 0.9f),
                    _palette.Get(coralColors[i % coralColors.Length]));
            }
            Batching.Combine(corals.gameObject);

            // Schools of fish swimming the lagoon, each just six primitives.
            Color[] goldfish = { new Color(1f, 0.55f, 0.1f), new Color(0.2f, 0.6f, 1f), new Color(1f, 0.9f, 0.2f) };
            for (int school = 0; school < 3; school++)
            {
                // The three school centres sit at 40, 160 and 280 at fraction 0.2, 1.6 below their
                // surface point.
                Transform swarm = Shapes.Group("FishSchool", theme, island.At(school * 120f + 40f, 0.2f) + Vector3.up * -1.6f).transform;
                for (int i = 0; i < 6; i++)
                {
                    // Six fish at 60-degree steps on a 2.2 circle, each yawed a further 90 degrees
                    // so its long axis lies along the circle.
                    Transform fish = Shapes.Group("Fish", swarm, Quaternion.Euler(0f, i * 60f, 0f) * new Vector3(0f, 0f, 2.2f), Quaternion.Euler(0f, i * 60f + 90f, 0f)).transform;
                    Shapes.Visual(PrimitiveType.Sphere, "Body", fish, Vector3.zero,
                        new Vector3(0.15f, 0.24f, 0.42f), _palette.Get(goldfish[school]), null, true);
                }
                // Schools 0 and 2 turn at +24 degrees per second and school 1 at -24, so
                // neighbouring schools circle in opposite directions.
                swarm.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, (school % 2 == 0 ? 1f : -1f) * 24f, 0f);
            }

            // Kayak in the lagoon, with starfish on the shallow sand.
            Vector3 kayakAt = island.At(130f, 0.25f);
            // Only the yaw of the rotation towards island.Towards(220) is passed to the boat
            // builder.
            _vehicles.Boat(theme, VehicleBuilder.BoatKind.Kayak, kayakAt, Quaternion.LookRotation(island.Towards(220f)).eulerAngles.y, -0.6f);
            for (int i = 0; i < 6; i++)
            {
                // Offsets cycle 2, 3, 4 across angles 120 to 270, and the i * 37 yaw varies each
                // starfish's turn; starfish reserve no space.
                Vector3 starAt = OffCoast(island, 120f + i * 30f, 2f + i % 3);
                Transform star = Shapes.Group("Starfish", theme, OnGround(starAt) + Vector3.up * 0.04f, Quaternion.Euler(0f, i * 37f, 0f)).transform;
                for (int arm = 0; arm < 5; arm++)
                {
                    // Each of the five arms is turned in 72-degree steps and pushed 0.18 out along
                    // its own direction, so the arms radiate from the centre.
                    Shapes.Visual(PrimitiveType.Cube, "Arm", star, Quaternion.Euler(0f, arm * 72f, 0f) * new Vector3(0f, 0f, 0.18f),
                        new Vector3(0.12f, 0.05f, 0.36f), _palette.Get(new Color(1f, 0.45f, 0.3f)), Quaternion.Euler(0f, arm * 72f, 0f));
                }
            }
        }
    }
}
