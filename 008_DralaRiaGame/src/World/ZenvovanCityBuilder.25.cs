using System;
using System.Linq;
using DralaRia.Dialogue;
using DralaRia.Stats;
using UnityEngine;
using DralaRia.Feedback;
using DralaRia.MiniGames;
using DralaRia.Learning;
using DralaRia.Core;
using DralaRia.Persistence;
using DralaRia.Missions;
using DralaRia.Online;
using DralaRia.Progression;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds the walled abbey island. The order matters: each piece is reserved with
        /// island.Take before the houses check island.IsFree, so houses cannot overlap the abbey,
        /// the ramparts' gate or the stepped street.
        /// </summary>
        private void SaintMichelIsland(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            Material material = this._palette.Get(new Color(0.62f, 0.6f, 0.56f), false);
            Material material2 = this._palette.Get(new Color(0.3f, 0.32f, 0.36f), false);
            Transform parent = Summit(island, theme, "Abbey");
            Shapes.Solid(PrimitiveType.Cube, "Nave", parent, new Vector3(0f, 1.5f, -1f), new Vector3(5f, 9f, 10f), material, null);
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Roof", parent, new Vector3((float)i * 1.4f, 6.8f, -1f), new Vector3(3.4f, 0.3f, 10.2f), material2, new Quaternion?(Quaternion.Euler(0f, 0f, (float)i * -40f)), false);
            }
            Shapes.Solid(PrimitiveType.Cube, "Tower", parent, new Vector3(0f, 5.5f, 3f), new Vector3(3.4f, 17f, 3.4f), material, null);
            this.EraCone(parent, "Spire", new Vector3(0f, 14f, 3f), 2f, 10f, new Color(0.3f, 0.32f, 0.36f), 8, false, 0f);
            Material material3 = this._palette.Get(new Color(1f, 0.82f, 0.3f), true);
            Shapes.Visual(PrimitiveType.Capsule, "Archangel", parent, new Vector3(0f, 24.6f, 3f), new Vector3(0.35f, 0.6f, 0.35f), material3, null, true);
            Shapes.Visual(PrimitiveType.Cube, "Sword", parent, new Vector3(0.25f, 25.5f, 3f), new Vector3(0.05f, 1f, 0.05f), material3, null, false);
            for (int j = 0; j < 3; j++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Window", parent, new Vector3(2.51f, 3.4f, -4f + (float)j * 2.5f), new Vector3(0.04f, 1.8f, 0.8f), this._palette.Get(new Color(0.35f, 0.45f, 0.7f), true), null, false);
            }
            Board(parent, new Vector3(-3.5f, 0f, 5.5f), "saint_michel.abbey");
            Batching.Combine(parent.gameObject);
            island.Take(island.Centre, 6.5f);
            Transform parent2 = Shapes.Group("Ramparts", theme, Vector3.zero, null).transform;
            // There are 24 wall segments of 15 degrees each around the 0.45 ring. Each one spans
            // from its centre minus 7.5 to its centre plus 7.5 degrees. Segment 0 is skipped so
            // the gap at 0 degrees, where the street starts, stays open as the gate.
            for (int k = 0; k < 24; k++)
            {
                float num = (float)k * 15f;
                if (k != 0)
                {
                    Vector3 vector = island.At(num - 7.5f, 0.45f);
                    Vector3 vector2 = island.At(num + 7.5f, 0.45f);
                    // The wall is placed at the grounded midpoint of the two ring points. The
                    // chord is flattened so the wall stays upright on sloped ground.
                    Vector3 v = this.OnGround((vector + vector2) / 2f);
                    Vector3 v2 = Flat(vector2 - vector);
                    // Each segment is 0.6 longer than its chord, so neighbouring segments overlap
                    // and leave no cracks at the corners.
                    Shapes.Solid(PrimitiveType.Cube, "Wall", parent2, v + Vector3.up * 1.5f, new Vector3(1.4f, 4f, v2.magnitude + 0.6f), material, new Quaternion?(Quaternion.LookRotation(v2.normalized)));
                    // A round tower goes on every third segment (k = 3, 6, ... 21), which gives 7
                    // towers at 45-degree spacing. k = 0 never reaches this check, so there is no
                    // tower in the gate gap.
                    if (k % 3 == 0)
                    {
                        Shapes.Solid(PrimitiveType.Cylinder, "Tower", parent2, this.OnGround(vector) + Vector3.up * 2.5f, new Vector3(3f, 2.5f, 3f), material, null);
                    }
                }
            }
            // The two gate towers sit at -10 and +10 degrees on a slightly wider ring (0.47). They
            // flank the skipped 0-degree segment.
            for (int l = -1; l <= 1; l += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "GateTower", parent2, this.OnGround(island.At((float)l * 10f, 0.47f)) + Vector3.up * 3f, new Vector3(3.2f, 3f, 3.2f), material, null);
            }
            Batching.Combine(parent2.gameObject);
            Transform parent3 = Shapes.Group("GrandeRue", theme, Vector3.zero, null).transform;
            Vector3 vector3 = island.At(0f, 0.45f);
            Vector3 vector4 = island.At(0f, 0.14f);
            // This places 26 steps from the rampart ring (0.45) inward to 0.14. Adding 0.04 as a
            // float can drift, so the last step near 1.0 may or may not be produced.
            for (float num2 = 0f; num2 <= 1f; num2 += 0.04f)
            {
                Vector3 v3 = this.OnGround(Vector3.Lerp(vector3, vector4, num2));
                // The steps are rotated to face away from the city direction, so they run along
                // the street.
                Shapes.Bevel("Step", parent3, v3 + Vector3.up * 0.05f, new Vector3(2.6f, 0.2f, 0.9f), 0.02f, material, true, new Quaternion?(Quaternion.LookRotation(-island.ToCity)));
            }
            // Five reservations of radius 2 (t = 0, 0.25 ... 1) cover the street, which keeps the
            // houses off it.
            for (float num3 = 0f; num3 <= 1f; num3 += 0.25f)
            {
                island.Take(Vector3.Lerp(vector3, vector4, num3), 2f);
            }
            Batching.Combine(parent3.gameObject);
            Color[] array = new Color[]
            {
                new Color(0.85f, 0.8f, 0.7f),
                new Color(0.75f, 0.7f, 0.62f),
                new Color(0.9f, 0.86f, 0.78f)
            };
            for (int m = 0; m < 9; m++)
            {
                // The houses sit every 36 degrees from 30 to 318. Odd indices are pushed out to
                // 0.36 instead of 0.3 to stagger the row. Each house is built only if its spot is
                // free, so fewer than 9 may appear.
                Vector3 vector5 = island.At(30f + (float)m * 36f, 0.3f + (float)(m % 2) * 0.06f);
                if (island.IsFree(vector5, 2.5f))
                {
                    Transform transform = this.Facing(theme, "House", island, vector5);
                    // Facing turns the group toward the island, and this half turn points the
                    // window side (+Z) outward.
                    transform.Rotate(0f, 180f, 0f);
                    // The wall colour cycles through the three tones by index.
                    Shapes.Solid(PrimitiveType.Cube, "Walls", transform, new Vector3(0f, 0.4f, 0f), new Vector3(3.2f, 6f, 3f), this._palette.Get(array[m % 3], false), null);
                    for (int n = -1; n <= 1; n += 2)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Roof", transform, new Vector3((float)n * 0.9f, 3.9f, 0f), new Vector3(2.1f, 0.2f, 3.3f), material2, new Quaternion?(Quaternion.Euler(0f, 0f, (float)n * -38f)), false);
                    }
                    Shapes.Visual(PrimitiveType.Cube, "Window", transform, new Vector3(0f, 2.4f, 1.51f), new Vector3(0.7f, 0.8f, 0.04f), this._palette.Get(new Color(1f, 0.85f, 0.55f), true), null, false);
                    Batching.Combine(transform.gameObject);
                    island.Take(vector5, 2.5f);
                }
            }
        }
        /// <summary>
        /// Picks the builder for a harbour island by its exact theme string. Returns false when no
        /// harbour theme matches, so the caller can try other builders. The match is
        /// case-sensitive.
        /// </summary>
        private bool BuildHarbourIslandTheme(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            string theme2 = island.Theme;
            if (theme2 == "pirates")
            {
                this.PiratesIsland(island, theme);
                return true;
            }
            if (theme2 == "fishing")
            {
                this.FishingIsland(island, theme);
                return true;
            }
            if (theme2 == "shipyard")
            {
                this.ShipyardIsland(island, theme);
                return true;
            }
            if (theme2 == "atoll")
            {
                this.AtollIsland(island, theme);
                return true;
            }
            if (theme2 == "turtles")
            {
                this.TurtlesIsland(island, theme);
                return true;
            }
            if (theme2 == "whales")
            {
                this.WhalesIsland(island, theme);
                return true;
            }
            if (theme2 == "seals")
            {
                this.SealsIsland(island, theme);
                return true;
            }
            if (theme2 == "ocean_lab")
            {
                this.OceanLabIsland(island, theme);
                return true;
            }
            if (theme2 == "salt")
            {
                this.SaltIsland(island, theme);
                return true;
            }
            if (!(theme2 == "sailing"))
            {
                return false;
            }
            this.SailingIsland(island, theme);
            return true;
        }
        /// <summary>
        /// Returns a point on the island's coast line in the given direction, pushed the given
        /// number of metres past the coast.
        /// </summary>
        private static Vector3 OffCoast(ZenvovanCityBuilder.BuiltIsland island, float degrees, float metres)
        {
            return island.Shape.PointAt(island.Centre + island.Towards(degrees), island.Coast + metres);
        }
        /// <summary>
        /// Builds a small boat under its own group at the given position and rotation. All sizes
        /// scale with length: the beam is 0.38 of the length, and the hull covers 0.8 of it.
        /// </summary>
        private void SmallBoat(Transform parent, string name, Vector3 at, Quaternion rotation, float length, Color colour, bool mast)
        {
            Transform transform = Shapes.Group(name, parent, at, new Quaternion?(rotation)).transform;
            Material material = this._palette.Get(colour, false);
            Material material2 = this._palette.Get(GreyboxPalette.Wood, false);
            float num = length * 0.38f;
            Shapes.Solid(PrimitiveType.Cube, "Hull", transform, new Vector3(0f, 0.35f, -length * 0.1f), new Vector3(num, 0.7f, length * 0.8f), material, null);
            // The bow is a square turned 45 degrees, with side beam × 0.7071 (1/√2). Its diagonal
            // then equals the beam, so the point meets the hull's width exactly. For a length of
            // 5: beam 1.9, side about 1.34.
            float num2 = num * 0.7071f;
            Shapes.Visual(PrimitiveType.Cube, "Bow", transform, new Vector3(0f, 0.35f, length * 0.3f), new Vector3(num2, 0.7f, num2), material, new Quaternion?(Quaternion.Euler(0f, 45f, 0f)), false);
            Shapes.Visual(PrimitiveType.Cube, "Inside", transform, new Vector3(0f, 0.66f, -length * 0.1f), new Vector3(num - 0.2f, 0.06f, length * 0.8f - 0.2f), material2, null, false);
            Shapes.Visual(PrimitiveType.Cube, "Thwart", transform, new Vector3(0f, 0.6f, 0f), new Vector3(num - 0.1f, 0.08f, 0.3f), material2, null, false);
            // Without a mast the boat is just the hull, bow, inside and thwart.
            if (!mast)
            {
                return;
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", transform, new Vector3(0f, 2.3f, length * 0.12f), new Vector3(0.1f, 2f, 0.1f), material2, null, false);
            Shapes.Visual(PrimitiveType.Cube, "Sail", transform, new Vector3(0f, 2.4f, -length * 0.12f), new Vector3(0.03f, 3f, length * 0.42f), this._palette.Get(GreyboxPalette.White, false), new Quaternion?(Quaternion.Euler(-8f, 0f, 0f)), false);
        }
        /// <summary>
        /// Puts count gulls evenly around a circle and spins the whole group about Y, so they
        /// circle the point. A count of zero makes an empty spinning group.
        /// </summary>
        private void Gulls(Transform parent, Vector3 over, int count, float radius, float speed)
        {
            Transform transform = Shapes.Group("Gulls", parent, over, null).transform;
            Material material = this._palette.Get(GreyboxPalette.White, false);
            Material material2 = this._palette.Get(new Color(0.6f, 0.62f, 0.66f), false);
            for (int i = 0; i < count; i++)
            {
                // Gull i is placed at i × 360 / count degrees. With 4 gulls that is 0, 90, 180 and
                // 270.
                float num = (float)i * 360f / (float)count;
                // Odd gulls fly 3 units farther out, and heights cycle through 0, 1.5 and 3, so
                // the flock does not sit on one flat ring.
                Transform transform2 = Shapes.Group("Gull", transform, Quaternion.Euler(0f, num, 0f) * new Vector3(radius + (float)(i % 2) * 3f, (float)(i % 3) * 1.5f, 0f), new Quaternion?(Quaternion.Euler(0f, num, 0f))).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Body", transform2, Vector3.zero, new Vector3(0.3f, 0.3f, 0.7f), material, null, true);
                for (int j = -1; j <= 1; j += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Wing", transform2, new Vector3((float)j * 0.55f, 0.08f, 0f), new Vector3(0.9f, 0.04f, 0.35f), material2, new Quaternion?(Quaternion.Euler(0f, 0f, (float)j * -12f)), false);
                }
            }
            // The spin is negative so each gull, whose heading is its placement angle, flies
            // forward along the circle.
            transform.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, -speed, 0f);
        }
        /// <summary>
        /// Builds the pirate island: a ship offshore, a treasure cave, a map sign, a flag pole,
        /// shore cannons and barrels. Each landmark is reserved before the cannons and barrels
        /// check IsFree.
        /// </summary>
        private void PiratesIsland(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            Material material = this._palette.Get(new Color(0.1f, 0.1f, 0.11f), false);
            Material material2 = this._palette.Get(GreyboxPalette.White, false);
            Material material3 = this._palette.Get(new Color(0.4f, 0.26f, 0.15f), false);
            Material material4 = this._palette.Get(new Color(1f, 0.82f, 0.25f), true);
            // The ship is anchored 22 metres off the coast at 185 degrees. It is lowered to y -0.6
            // so the hull sits in the water, and pointed along the 95-degree direction.
            Vector3 vector = ZenvovanCityBuilder.OffCoast(island, 185f, 22f);
            Transform parent = Shapes.Group("PirateShip", theme, new Vector3(vector.x, -0.6f, vector.z), new Quaternion?(Quaternion.LookRotation(island.Towards(95f)))).transform;
            Material material5 = this._palette.Get(new Color(0.36f, 0.22f, 0.13f), false);
            Shapes.Solid(PrimitiveType.Cube, "Hull", parent, new Vector3(0f, 0.7f, -1f), new Vector3(6f, 3f, 15f), material5, null);
            Shapes.Visual(PrimitiveType.Cube, "Bow", parent, new Vector3(0f, 0.7f, 6.5f), new Vector3(4.24f, 3f, 4.24f), material5, new Quaternion?(Quaternion.Euler(0f, 45f, 0f)), false);
            Shapes.Visual(PrimitiveType.Cube, "Stripe", parent, new Vector3(0f, 1.6f, -1f), new Vector3(6.05f, 0.3f, 15.05f), this._palette.Get(new Color(0.85f, 0.7f, 0.3f), false), null, false);
            Shapes.Solid(PrimitiveType.Cube, "SternCastle", parent, new Vector3(0f, 3f, -6.6f), new Vector3(6f, 1.8f, 3.8f), material5, null);
            Shapes.Visual(PrimitiveType.Cube, "Deck", parent, new Vector3(0f, 2.22f, 0f), new Vector3(5.6f, 0.06f, 13f), material3, null, false);
            for (int i = -1; i <= 1; i += 2)
            {
                // This places four cannons per side, at z -4, -1.4, 1.2 and 3.8. The next step,
                // 6.4, passes 4 and stops the loop.
                for (float num = -4f; num <= 4f; num += 2.6f)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Cannon", parent, new Vector3((float)i * 3.1f, 1.1f, num), new Vector3(0.35f, 0.4f, 0.35f), material, new Quaternion?(Quaternion.Euler(0f, 0f, 90f)), false);
                }
            }
            // Each mast is given as (z position, height). The mast, yard and sail heights all
            // scale with the height above the deck line at 2.2.
            foreach (ValueTuple<float, float> valueTuple in new ValueTuple<float, float>[]
            {
                new ValueTuple<float, float>(4.5f, 9f),
                new ValueTuple<float, float>(-0.5f, 11f),
                new ValueTuple<float, float>(-5f, 8f)
            })
            {
                float item = valueTuple.Item1;
                float item2 = valueTuple.Item2;
                // A cylinder's Y scale is half its height, so item2 / 2 gives a mast item2 tall,
                // centred at its mid-height.
                Shapes.Visual(PrimitiveType.Cylinder, "Mast", parent, new Vector3(0f, 2.2f + item2 / 2f, item), new Vector3(0.35f, item2 / 2f, 0.35f), material3, null, false);
                Shapes.Visual(PrimitiveType.Cube, "Yard", parent, new Vector3(0f, 2.2f + item2 * 0.85f, item), new Vector3(5f, 0.15f, 0.15f), material3, null, false);
                Shapes.Visual(PrimitiveType.Cube, "Sail", parent, new Vector3(0f, 2.2f + item2 * 0.6f, item + 0.15f), new Vector3(4.6f, item2 * 0.45f, 0.08f), material, null, false);
            }
            Transform flag = Shapes.Group("JollyRoger", parent, new Vector3(0f, 14f, -1.2f), null).transform;
            this.JollyRoger(flag, material, material2);
            Batching.Combine(parent.gameObject);
            Vector3 vector2 = island.At(160f, 0.42f);
            // The cave faces outward like the houses. The rock shell sits behind the dark opening,
            // and the chest is placed in front.
            Transform transform = this.Facing(theme, "Cave", island, vector2);
            transform.Rotate(0f, 180f, 0f);
            Material material6 = this._palette.Get(new Color(0.55f, 0.5f, 0.42f), false);
            Shapes.Solid(PrimitiveType.Sphere, "Rock", transform, new Vector3(0f, 1.6f, -3.2f), new Vector3(10f, 7f, 7f), material6, null);
            Shapes.Visual(PrimitiveType.Sphere, "Dark", transform, new Vector3(0f, 1.2f, 0.05f), new Vector3(3.6f, 4.2f, 1.2f), material, null, false);
            Transform transform2 = Shapes.Group("TreasureChest", transform, new Vector3(0.4f, 0f, 1.6f), new Quaternion?(Quaternion.Euler(0f, 15f, 0f))).transform;
            Shapes.Solid(PrimitiveType.Cube, "Box", transform2, new Vector3(0f, 0.4f, 0f), new Vector3(1.4f, 0.8f, 0.9f), material3, null);
            // The lid is tilted back 70 degrees to show an open chest.
            Shapes.Visual(PrimitiveType.Cube, "Lid", transform2, new Vector3(0f, 1.05f, -0.55f), new Vector3(1.44f, 0.12f, 0.9f), material3, new Quaternion?(Quaternion.Euler(-70f, 0f, 0f)), false);
            for (int j = -1; j <= 1; j += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Band", transform2, new Vector3((float)j * 0.5f, 0.42f, 0f), new Vector3(0.1f, 0.84f, 0.94f), this._palette.Get(new Color(0.75f, 0.6f, 0.2f), false), null, false);
            }
            Shapes.Visual(PrimitiveType.Sphere, "Gold", transform2, new Vector3(0f, 0.82f, 0f), new Vector3(1.25f, 0.35f, 0.8f), material4, null, false);
            Color[] array = new Color[]
            {
                new Color(0.9f, 0.15f, 0.25f),
                new Color(0.2f, 0.75f, 0.35f),
                new Color(0.25f, 0.45f, 1f)
            };
            for (int k = 0; k < 3; k++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Gem", transform2, new Vector3(-0.35f + (float)k * 0.35f, 1f, 0.1f * (float)k), Vector3.one * 0.16f, this._palette.Get(array[k], true), new Quaternion?(Quaternion.Euler(30f, 45f, 0f)), false);
            }
            for (int l = 0; l < 6; l++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Coin", transform2, new Vector3(-0.9f + (float)l * 0.35f, 0.02f, 0.75f + (float)(l % 2) * 0.2f), new Vector3(0.18f, 0.015f, 0.18f), material4, null, false);
            }
            Batching.Combine(transform.gameObject);
            // A radius of 6 reserves the cave together with its wide rock.
            island.Take(vector2, 6f);
            Vector3 vector3 = island.At(50f, 0.6f);
            Transform transform3 = this.Facing(theme, "TreasureMap", island, vector3);
            transform3.Rotate(0f, 180f, 0f);
            Shapes.Solid(PrimitiveType.Cylinder, "Post", transform3, new Vector3(0f, 1f, 0f), new Vector3(0.18f, 1f, 0.18f), material3, null);
            Shapes.Bevel("Parchment", transform3, new Vector3(0f, 1.75f, 0.12f), new Vector3(1.5f, 1.1f, 0.05f), 0.02f, this._palette.Get(new Color(0.93f, 0.85f, 0.62f), false), true, null);
            Material material7 = this._palette.Get(new Color(0.45f, 0.3f, 0.18f), false);
            Shapes.Visual(PrimitiveType.Sphere, "Island", transform3, new Vector3(-0.1f, 1.7f, 0.16f), new Vector3(1f, 0.7f, 0.02f), this._palette.Get(new Color(0.6f, 0.75f, 0.4f), false), null, false);
            for (int m = 0; m < 5; m++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Dot", transform3, new Vector3(-0.45f + (float)m * 0.13f, 1.5f + (float)m * 0.06f, 0.18f), new Vector3(0.06f, 0.03f, 0.01f), material7, null, false);
            }
            Material material8 = this._palette.Get(new Color(0.85f, 0.1f, 0.1f), false);
            for (int n = -1; n <= 1; n += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "X", transform3, new Vector3(0.25f, 1.85f, 0.19f), new Vector3(0.24f, 0.05f, 0.01f), material8, new Quaternion?(Quaternion.Euler(0f, 0f, (float)n * 45f)), false);
            }
            Batching.Combine(transform3.gameObject);
            island.Take(vector3, 1.5f);
            Vector3 vector4 = island.At(175f, 0.25f);
            Transform transform4 = Shapes.Group("FlagPole", theme, OnGround(vector4), null).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", transform4, new Vector3(0f, 3.5f, 0f), new Vector3(0.15f, 3.5f, 0.15f), material3, null);
            Transform flag2 = Shapes.Group("Flag", transform4, new Vector3(0.75f, 6.4f, 0f), new Quaternion?(Quaternion.Euler(0f, 90f, 0f))).transform;
            this.JollyRoger(flag2, material, material2);
            island.Take(vector4, 1.5f);
            // The shore cannons sit at -70, -95 and 215 degrees on the outer ring (0.9). Any spot
            // already taken is skipped.
            foreach (float num2 in new float[]
            {
                -70f,
                -95f,
                215f
            })
            {
                Vector3 vector5 = island.At(num2, 0.9f);
                if (island.IsFree(vector5, 2f))
                {
                    Transform transform5 = this.Facing(theme, "Cannon", island, vector5);
                    transform5.Rotate(0f, 180f, 0f);
                    Shapes.Solid(PrimitiveType.Cube, "Carriage", transform5, new Vector3(0f, 0.35f, 0f), new Vector3(1f, 0.5f, 1.6f), material3, null);
                    for (int num3 = -1; num3 <= 1; num3 += 2)
                    {
                        for (int num4 = -1; num4 <= 1; num4 += 2)
                        {
                            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", transform5, new Vector3((float)num3 * 0.55f, 0.3f, (float)num4 * 0.5f), new Vector3(0.6f, 0.06f, 0.6f), material3, new Quaternion?(Quaternion.Euler(0f, 0f, 90f)), false);
                        }
                    }
                    Shapes.Visual(PrimitiveType.Cylinder, "Barrel", transform5, new Vector3(0f, 0.85f, 0.4f), new Vector3(0.45f, 1.1f, 0.45f), material, new Quaternion?(Quaternion.Euler(80f, 0f, 0f)), true);
                    for (int num5 = 0; num5 < 3; num5++)
                    {
                        // Three cannon balls are stacked: two side by side, 0.34 apart, and the
                        // third centred between them and raised 0.28 on top.
                        Shapes.Visual(PrimitiveType.Sphere, "Ball", transform5, new Vector3(-0.9f + ((num5 == 2) ? 0.17f : ((float)num5 * 0.34f)), 0.17f + ((num5 == 2) ? 0.28f : 0f), -0.6f), Vector3.one * 0.34f, material, null, true);
                    }
                    Batching.Combine(transform5.gameObject);
                    island.Take(vector5, 2f);
                }
            }
            // This tries four barrels from 140 to 167 degrees, 9 degrees apart, near the cave.
            // Each one is placed only where free.
            for (int num6 = 0; num6 < 4; num6++)
            {
                Vector3 vector6 = island.At(140f + (float)num6 * 9f, 0.62f);
                if (island.IsFree(vector6, 0.8f))
                {
                    this.Barrel(theme, OnGround(vector6) + Vector3.up * 0.5f);
                    island.Take(vector6, 0.8f);
                }
            }
            // The flock is 4 gulls circling 18 units above the centre, with a radius of 14 and a
            // speed of 16 degrees per second.
            this.Gulls(theme, island.Centre + Vector3.up * 18f, 4, 14f, 16f);
        }
        /// <summary>
        /// Builds the skull-and-crossbones cloth on the given flag group. The two bones cross at
        /// ±30 degrees.
        /// </summary>
        private void JollyRoger(Transform flag, Material black, Material white)
        {
            Shapes.Visual(PrimitiveType.Cube, "Cloth", flag, Vector3.zero, new Vector3(1.6f, 1.1f, 0.04f), black, null, false);
            Shapes.Visual(PrimitiveType.Sphere, "Skull", flag, new Vector3(0f, 0.15f, 0f), new Vector3(0.42f, 0.42f, 0.08f), white, null, false);
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Bone", flag, new Vector3(0f, -0.25f, 0f), new Vector3(0.8f, 0.08f, 0.06f), white, new Quaternion?(Quaternion.Euler(0f, 0f, (float)i * 30f)), false);
            }
        }
    }
}
