/*
 * Adds procedural greybox geometry for rooftop emblems, the third ring's walkway and the trees
 * between the rings. Emblem picks a set of primitives by keyword and places them relative to a
 * roof apex. The third-ring walk cuts each of four sides into pieces around link crossings, and
 * adds the paths in _ringPaths. Strip draws every piece as one flat, rotated cube. Tree placement
 * steps through a fixed sequence of candidate spots and rejects any that RingCrowded reports,
 * which in turn relies on NearSegment for its segment checks.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using DralaRia.Core;
using DralaRia.Dialogue;
using DralaRia.Feedback;
using DralaRia.Learning;
using DralaRia.Online;
using DralaRia.Persistence;
using DralaRia.Progression;
using DralaRia.Missions;
using DralaRia.Stats;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the world procedurally - island, city, harbour.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        // A rooftop emblem, set above the roof's apex.
        private void Emblem(Transform building, string emblem, LandmarkStyle style)
        {
            // Returning here happens before the Emblem group exists. An unknown keyword gets past
            // this check, matches no case and leaves an empty group.
            if (string.IsNullOrEmpty(emblem) || emblem == "none") return;
            var size = style.Size;
            // A gable apex rises with depth times TubeClimb; other roofs sit a fixed 1.1 above the
            // wall height. For example, size (10, 6, 8) on a non-gable roof gives apex 7.1.
            var apex = style.RoofShape == RoofShape.Gable ? size.y + size.z * TubeClimb : size.y + 1.1f;
            var part = Shapes.Group("Emblem", building).transform;
            var accent = _palette.Get(style.Accent);
            var trim = _palette.Get(style.Trim);
            var white = _palette.Get(GreyboxPalette.White);
            switch (emblem)
            {
                case "dome":
                    Shapes.Visual(PrimitiveType.Sphere, "Dome", part, new Vector3(0, apex - 0.3f, -0.4f),
                        new Vector3(size.x * 0.4f, size.x * 0.3f, size.x * 0.4f),
                        _palette.Get(Color.Lerp(style.Accent, GreyboxPalette.White, 0.35f)), smooth: true);
                    break;
                case "flag":
                    Shapes.Visual(PrimitiveType.Cylinder, "FlagPole", part, new Vector3(size.x * 0.3f, apex + 2f, -0.6f),
                        new Vector3(0.14f, 2.2f, 0.14f), white);
                    Shapes.Visual(PrimitiveType.Cube, "Flag", part, new Vector3(size.x * 0.3f + 0.9f, apex + 3.5f, -0.6f),
                        new Vector3(1.7f, 1.1f, 0.06f), accent);
                    break;
                case "antenna":
                    Shapes.Visual(PrimitiveType.Cylinder, "Mast", part, new Vector3(-size.x * 0.25f, apex + 2.2f, -0.8f),
                        new Vector3(0.18f, 2.4f, 0.18f), trim);
                    Shapes.Visual(PrimitiveType.Sphere, "Light", part, new Vector3(-size.x * 0.25f, apex + 4.8f, -0.8f),
                        Vector3.one * 0.7f, _palette.Get(style.Accent, glow: true), smooth: true);
                    break;
                case "chimney":
                    Shapes.Bevel("Chimney", part, new Vector3(-size.x * 0.28f, apex + 0.6f, -size.z * 0.2f),
                        new Vector3(1.2f, 2.6f, 1.2f), 0.2f, trim);
                    Shapes.Visual(PrimitiveType.Sphere, "Smoke", part, new Vector3(-size.x * 0.28f, apex + 2.6f, -size.z * 0.2f),
                        new Vector3(1.4f, 1f, 1.4f), white, smooth: true);
                    break;
                case "tower":
                    // Unity's primitive cylinder is two units tall, so a y scale of (size.y + 3) /
                    // 2, centred at that same height, spans from the ground to size.y + 3. The cap
                    // sits just above that.
                    Shapes.Solid(PrimitiveType.Cylinder, "Tower", part, new Vector3(size.x / 2f - 1.2f, (size.y + 3f) / 2f, -size.z / 2f + 1.4f),
                        new Vector3(2.6f, (size.y + 3f) / 2f, 2.6f), _palette.Get(style.Wall));
                    Shapes.Visual(PrimitiveType.Cylinder, "TowerCap", part, new Vector3(size.x / 2f - 1.2f, size.y + 3.2f, -size.z / 2f + 1.4f),
                        new Vector3(3f, JettyDeck, 3f), _palette.Get(style.Roof));
                    break;
                case "clock":
                    // Each clock part is offset from one face point. The block is pushed back 0.4,
                    // the disc comes forward 0.24 and is turned 90° about x so it faces along z,
                    // and the hands sit further out at 0.3 so they show in front of the disc.
                    var face = new Vector3(0, apex + 1f, size.z / 2f - 0.6f);
                    Shapes.Bevel("ClockTower", part, face + new Vector3(0f, 0f, -0.4f), new Vector3(3f, 3f, 1.2f), 0.2f, trim);
                    Shapes.Visual(PrimitiveType.Cylinder, "ClockFace", part, face + new Vector3(0f, 0f, 0.24f),
                        new Vector3(2.3f, 0.05f, 2.3f), white, Quaternion.Euler(90f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "HourHand", part, face + new Vector3(0f, 0.3f, 0.3f),
                        new Vector3(0.12f, 0.65f, 0.04f), trim);
                    Shapes.Visual(PrimitiveType.Cube, "MinuteHand", part, face + new Vector3(0.35f, 0f, 0.3f),
                        new Vector3(0.75f, RailGradient, 0.04f), trim);
                    break;
            }
            // Combine merges the emblem's pieces under the group.
            Batching.Combine(part.gameObject);
        }

        // The third ring's walk: a strip along each of the four sides, broken where a link
        // crosses it, plus the paths out to the ring plots.
        private void BuildThirdRingPavements()
        {
            var parent = Shapes.Group("ThirdRingPavements", _root).transform;
            var material = _palette.Get(GreyboxPalette.Path);
            // The walk starts at the inner road's outer edge and is `outer` wide, and strips are
            // centred on `outward`. For example, InnerRoad 40, RoadHalf 3 and PavementEnd 49 give
            // inner 43, width 6 and centreline 46.
            var inner = _rings.InnerRoad + _rings.RoadHalf;
            var outer = (float)(_rings.PavementEnd - inner);
            var outward = inner + outer / 2f;
            // How far each facet runs out along its side.
            var reach = _rings.InnerRoad - _rings.RoadHalf;
            var ends = new List<double>();
            // Links at or beyond reach would fall past a side's ends and are dropped. Sorting lets
            // each side be walked from -reach upward.
            foreach (float link in _rings.Links)
            {
                if (Mathf.Abs(link) >= reach) continue;
                ends.Add(link);
            }
            ends.Sort();
            for (var side = 0; side < 4; side++)
            {
                var from = -reach;
                foreach (var end in ends)
                {
                    // Each strip stops RoadHalf short of a link, and the next one starts RoadHalf
                    // past it. With reach 37, one link at 0 and RoadHalf 3, the pieces are -37..-3
                    // and 3..37.
                    PavementStrip(parent, side, from, end - _rings.RoadHalf, outward, outer, material);
                    from = end + _rings.RoadHalf;
                }
                // The final strip closes the side. With no links, one strip covers -reach..reach.
                PavementStrip(parent, side, from, reach, outward, outer, material);
            }
            foreach (var (from, to) in _ringPaths)
                Strip(parent, from, to, 2.4f, 0f, material);

            Batching.Combine(parent.gameObject);
        }

        // One facet's stretch of walk between two offsets along its side, skipped when too short.
        private static void PavementStrip(Transform parent, int side, double from, double to, double outward,
            float width, Material material)
        {
            // Pieces under 0.5 are skipped. This includes negative ranges, which arise when two
            // links are close enough that their road gaps overlap.
            if (to - from < 0.5) return;
            var (x1, z1) = CityRings.OnSide(side, from, outward);
            var (x2, z2) = CityRings.OnSide(side, to, outward);
            Strip(parent, At(x1, z1), At(x2, z2), width, 0f, material);
        }

        // A walk segment as one stretched tile, rotated onto its line, `overlap` running past both
        // of its ends.
        private static void Strip(Transform parent, Vector3 from, Vector3 to, float width, float overlap, Material material)
        {
            var delta = to - from;
            // Zeroing y keeps the length and LookRotation horizontal, so the tile only turns about
            // the vertical axis. Its centre still takes the average height of the two ends.
            delta.y = 0f;
            var length = delta.magnitude;
            // The length check also keeps delta / length away from division by zero.
            if (length < 0.5f) return;
            Shapes.Visual(PrimitiveType.Cube, "Path", parent,
                (from + to) / 2f + Vector3.up * 0.015f, new Vector3(width, 0.03f, length + 2f * overlap),
                material, localRotation: Quaternion.LookRotation(delta / length));
        }

        // Trees on the island between the two rings.
        private void BuildRingTrees()
        {
            // The tree band starts 3 past the ring road's outer edge and ends CoastMargin inside
            // the coast. If the band is empty, no trees are placed.
            var inner = RingRoad + RoadTile / 2f + 3f;
            var outer = _island.Coast - CoastMargin;
            if (outer <= inner) return;
            // At most 2,400 candidates are tried, and placement stops at 150 trees. A crowded
            // island can therefore end with fewer.
            for (int count = 0, i = 0; i < 2_400 && count < 150; i++)
            {
                // The radius fraction is the fractional part of i × 0.618034, and the angle
                // advances 137.508° per step. For example, i = 2 gives fraction 0.236068 and angle
                // 275.016°.
                var radius = inner + (outer - inner) * Mathf.Repeat(i * 0.618034f, 1f);
                var spot = OnIsland(i * 137.508f % 360f, radius);
                if (RingCrowded(spot)) continue;

                // The tree scale cycles through 0.95, 1.07, 1.19 and 1.31 as i % 4 changes.
                Tree(spot, 0.95f + (i % 4) * 0.12f);
                count++;
            }
        }

        // True where a new tree would crowd the road, a plot, a path or the harbour approach.
        private bool RingCrowded(Vector3 spot)
        {
            // Roads, plots, row areas and keep-clear circles need a 2.5 clearance, paths 3.5, and
            // the harbour approach 5.
            if (_rings.OnRoad(spot.x, spot.z, 2.5)) return true;
            foreach (var plot in _ringPlots)
                if (plot.Contains(spot.x, spot.z, 2.5)) return true;
            for (var side = 0; side < 4; side++)
                if (_rings.RowArea(side).Contains(spot.x, spot.z, 2.5)) return true;
            foreach (var keepClear in _rings.KeepClear)
                if (new Vector2(spot.x - keepClear.X, spot.z - keepClear.Z).magnitude < keepClear.Radius + 2.5f) return true;
            foreach (var (from, to) in _ringPaths)
                if (NearSegment(spot, from, to, 3.5f)) return true;
            foreach (var (center, radius, toA, toB) in _thirdRingPlots)
                if (new Vector2(spot.x - center.x, spot.z - center.z).magnitude < radius + 2.5f
                    || NearSegment(spot, toA, toB, 3.5f)) return true;
            // The harbour approach is the segment along HarbourAngle from Coast − PlatformLength
            // out to the coast.
            return NearSegment(spot, OnIsland(_island.HarbourAngle, _island.Coast - PlatformLength),
                OnIsland(_island.HarbourAngle, _island.Coast), 5f);
        }

        /// <summary>
        /// This projects spot onto the segment, clamping t to 0..1 so that points beyond an end
        /// measure to that endpoint, and measures distance in x and z only. The 0.01 floor guards
        /// zero-length segments. For example, from (0,0,0) to (10,0,0) with spot (12,0,3) gives t =
        /// 1 and distance √13 ≈ 3.6, which is not under 3.5.
        /// </summary>
        private static bool NearSegment(Vector3 spot, Vector3 from, Vector3 to, float distance)
        {
            var direction = to - from;
            var t = Mathf.Clamp01(Vector3.Dot(spot - from, direction) / Mathf.Max(0.01f, direction.sqrMagnitude));
            var closest = from + direction * t;
            return new Vector2(spot.x - closest.x, spot.z - closest.z).magnitude < distance;
        }
    }
}
