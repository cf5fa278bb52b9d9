/*
 * Decorates themed harbour islands with greybox props made of primitive shapes, placing them by
 * bearing and radius through the island's At, OffCoast and Facing helpers. BuildHarbourIslandTheme
 * picks a builder from the island's theme string, and the Saint Michel and pirate builders each
 * assemble groups, then hand each finished group to Batching.Combine. Spots a prop occupies are
 * recorded with island.Take, and optional props first test island.IsFree at the same point and
 * radius. Because those records build up in call order, the earlier Take calls in a method decide
 * which later optional props still fit. SmallBoat, Gulls and JollyRoger are small shared builders
 * used by the theme methods.
 */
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
        /// Builds an abbey on the summit, a ring of ramparts with a gap at bearing 0, a stepped
        /// street up through that gap and up to nine houses that fit around the remaining space.
        /// </summary>
        private void SaintMichelIsland(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            Material stone = this._palette.Get(new Color(0.62f, 0.6f, 0.56f), false);
            Material slate = this._palette.Get(new Color(0.3f, 0.32f, 0.36f), false);
            Transform abbey = Summit(island, theme, "Abbey");
            // The nave is 9 tall centred at 1.5, so it spans -3 to 6 and the roof pieces at 6.8
            // sit just above its top.
            Shapes.Solid(PrimitiveType.Cube, "Nave", abbey, new Vector3(0f, 1.5f, -1f), new Vector3(5f, 9f, 10f), stone, null);
            // i takes only -1 and 1, mirroring one roof slab to each side, tilted ±40 degrees
            // about Z so the two meet as a ridge.
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Roof", abbey, new Vector3((float)i * 1.4f, 6.8f, -1f), new Vector3(3.4f, 0.3f, 10.2f), slate, new Quaternion?(Quaternion.Euler(0f, 0f, (float)i * -40f)), false);
            }
            Shapes.Solid(PrimitiveType.Cube, "Tower", abbey, new Vector3(0f, 5.5f, 3f), new Vector3(3.4f, 17f, 3.4f), stone, null);
            this.EraCone(abbey, "Spire", new Vector3(0f, 14f, 3f), 2f, 10f, new Color(0.3f, 0.32f, 0.36f), 8, false, 0f);
            Material gold = this._palette.Get(new Color(1f, 0.82f, 0.3f), true);
            Shapes.Visual(PrimitiveType.Capsule, "Archangel", abbey, new Vector3(0f, 24.6f, 3f), new Vector3(0.35f, 0.6f, 0.35f), gold, null, true);
            Shapes.Visual(PrimitiveType.Cube, "Sword", abbey, new Vector3(0.25f, 25.5f, 3f), new Vector3(0.05f, 1f, 0.05f), gold, null, false);
            for (int j = 0; j < 3; j++)
            {
                // x = 2.51 is 0.01 outside the nave's half width of 2.5, so the windows sit on the
                // wall face; j gives z = -4, -1.5 and 1.
                Shapes.Visual(PrimitiveType.Cube, "Window", abbey, new Vector3(2.51f, 3.4f, -4f + (float)j * 2.5f), new Vector3(0.04f, 1.8f, 0.8f), this._palette.Get(new Color(0.35f, 0.45f, 0.7f), true), null, false);
            }
            Board(abbey, new Vector3(-3.5f, 0f, 5.5f), "saint_michel.abbey");
            // Combine runs only after every abbey part has been added under the abbey group.
            Batching.Combine(abbey.gameObject);
            // The centre is recorded before the street and houses, so later IsFree checks for
            // houses see it.
            island.Take(island.Centre, 6.5f);
            Transform ramparts = Shapes.Group("Ramparts", theme, Vector3.zero, null).transform;
            // Each of the 24 segments covers 15 degrees, from angle - 7.5 to angle + 7.5; k = 1
            // spans 7.5 to 22.5.
            for (int k = 0; k < 24; k++)
            {
                float angle = (float)k * 15f;
                // Skipping k = 0 leaves the stretch from -7.5 to 7.5 open, which is where the
                // street at bearing 0 passes and the gate towers at ±10 stand.
                if (k != 0)
                {
                    Vector3 wallStart = island.At(angle - 7.5f, 0.45f);
                    Vector3 wallEnd = island.At(angle + 7.5f, 0.45f);
                    Vector3 wallMiddle = this.OnGround((wallStart + wallEnd) / 2f);
                    Vector3 chord = Flat(wallEnd - wallStart);
                    // The extra 0.6 on the chord length makes neighbouring segments overlap at the
                    // corners. The wall is 4 tall centred 1.5 up, so it spans -0.5 to 3.5 and its
                    // base is sunk half a unit below the ground sample.
                    Shapes.Solid(PrimitiveType.Cube, "Wall", ramparts, wallMiddle + Vector3.up * 1.5f, new Vector3(1.4f, 4f, chord.magnitude + 0.6f), stone, new Quaternion?(Quaternion.LookRotation(chord.normalized)));
                    // Towers go at k = 3, 6, ..., 21, seven in all, each on its segment's start
                    // point. A cylinder scale Y of 2.5 gives height 5, so centring it 2.5 up puts
                    // its base on the ground.
                    if (k % 3 == 0)
                    {
                        Shapes.Solid(PrimitiveType.Cylinder, "Tower", ramparts, this.OnGround(wallStart) + Vector3.up * 2.5f, new Vector3(3f, 2.5f, 3f), stone, null);
                    }
                }
            }
            for (int l = -1; l <= 1; l += 2)
            {
                // l = -1 and 1 give bearings -10 and 10 at radius 0.47, just outside the wall ring
                // at 0.45, flanking the gap.
                Shapes.Solid(PrimitiveType.Cylinder, "GateTower", ramparts, this.OnGround(island.At((float)l * 10f, 0.47f)) + Vector3.up * 3f, new Vector3(3.2f, 3f, 3.2f), stone, null);
            }
            Batching.Combine(ramparts.gameObject);
            Transform street = Shapes.Group("GrandeRue", theme, Vector3.zero, null).transform;
            // The street runs along bearing 0 from the rampart radius 0.45 inward to 0.14.
            Vector3 streetStart = island.At(0f, 0.45f);
            Vector3 streetEnd = island.At(0f, 0.14f);
            // Steps are placed every 0.04 of the way. Repeated float addition of 0.04 decides
            // whether a final step lands exactly at 1, so the count is about 25 or 26.
            for (float along = 0f; along <= 1f; along += 0.04f)
            {
                Vector3 stepAt = this.OnGround(Vector3.Lerp(streetStart, streetEnd, along));
                // Every step faces away from island.ToCity and is snapped to the ground at its own
                // point, so the steps follow the slope.
                Shapes.Bevel("Step", street, stepAt + Vector3.up * 0.05f, new Vector3(2.6f, 0.2f, 0.9f), 0.02f, stone, true, new Quaternion?(Quaternion.LookRotation(-island.ToCity)));
            }
            // 0.25 is exact in binary, so this records five circles of radius 2 at 0, 0.25, 0.5,
            // 0.75 and 1 along the street.
            for (float along = 0f; along <= 1f; along += 0.25f)
            {
                island.Take(Vector3.Lerp(streetStart, streetEnd, along), 2f);
            }
            Batching.Combine(street.gameObject);
            Color[] houseColours = new Color[]
            {
                new Color(0.85f, 0.8f, 0.7f),
                new Color(0.75f, 0.7f, 0.62f),
                new Color(0.9f, 0.86f, 0.78f)
            };
            // Houses go at bearings 30, 66, ..., 318. Radius alternates between 0.3 and 0.36 by m
            // % 2, and the colour cycles through the three entries by m % 3.
            for (int m = 0; m < 9; m++)
            {
                Vector3 houseAt = island.At(30f + (float)m * 36f, 0.3f + (float)(m % 2) * 0.06f);
                // Spots already taken by the abbey, the street or an earlier house are skipped, so
                // fewer than nine houses can appear.
                if (island.IsFree(houseAt, 2.5f))
                {
                    Transform house = this.Facing(theme, "House", island, houseAt);
                    // Facing's orientation is turned 180 degrees, as with the other facing props
                    // in this file.
                    house.Rotate(0f, 180f, 0f);
                    Shapes.Solid(PrimitiveType.Cube, "Walls", house, new Vector3(0f, 0.4f, 0f), new Vector3(3.2f, 6f, 3f), this._palette.Get(houseColours[m % 3], false), null);
                    for (int n = -1; n <= 1; n += 2)
                    {
                        Shapes.Visual(PrimitiveType.Cube, "Roof", house, new Vector3((float)n * 0.9f, 3.9f, 0f), new Vector3(2.1f, 0.2f, 3.3f), slate, new Quaternion?(Quaternion.Euler(0f, 0f, (float)n * -38f)), false);
                    }
                    Shapes.Visual(PrimitiveType.Cube, "Window", house, new Vector3(0f, 2.4f, 1.51f), new Vector3(0.7f, 0.8f, 0.04f), this._palette.Get(new Color(1f, 0.85f, 0.55f), true), null, false);
                    Batching.Combine(house.gameObject);
                    island.Take(houseAt, 2.5f);
                }
            }
        }
        /// <summary>
        /// Picks the builder for the theme and returns true once it has run, or false when the
        /// theme matches none of the ten names. The == comparisons are exact and case-sensitive,
        /// and a null theme returns false.
        /// </summary>
        private bool BuildHarbourIslandTheme(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            string themeName = island.Theme;
            if (themeName == "pirates")
            {
                this.PiratesIsland(island, theme);
                return true;
            }
            if (themeName == "fishing")
            {
                this.FishingIsland(island, theme);
                return true;
            }
            if (themeName == "shipyard")
            {
                this.ShipyardIsland(island, theme);
                return true;
            }
            if (themeName == "atoll")
            {
                this.AtollIsland(island, theme);
                return true;
            }
            if (themeName == "turtles")
            {
                this.TurtlesIsland(island, theme);
                return true;
            }
            if (themeName == "whales")
            {
                this.WhalesIsland(island, theme);
                return true;
            }
            if (themeName == "seals")
            {
                this.SealsIsland(island, theme);
                return true;
            }
            if (themeName == "ocean_lab")
            {
                this.OceanLabIsland(island, theme);
                return true;
            }
            if (themeName == "salt")
            {
                this.SaltIsland(island, theme);
                return true;
            }
            if (!(themeName == "sailing"))
            {
                return false;
            }
            this.SailingIsland(island, theme);
            return true;
        }
        /// <summary>
        /// Gives a point along the bearing, with the island's Coast value plus metres passed to
        /// Shape.PointAt as the distance from the centre.
        /// </summary>
        private static Vector3 OffCoast(ZenvovanCityBuilder.BuiltIsland island, float degrees, float metres)
        {
            return island.Shape.PointAt(island.Centre + island.Towards(degrees), island.Coast + metres);
        }
        /// <summary>
        /// Builds a rowing boat under a new group, scaled by length: the beam is 0.38 of the
        /// length, and a mast and sail are added only when mast is true.
        /// </summary>
        private void SmallBoat(Transform parent, string name, Vector3 at, Quaternion rotation, float length, Color colour, bool mast)
        {
            Transform boat = Shapes.Group(name, parent, at, new Quaternion?(rotation)).transform;
            Material paint = this._palette.Get(colour, false);
            Material wood = this._palette.Get(GreyboxPalette.Wood, false);
            float beam = length * 0.38f;
            // The hull is 0.8 of the length centred at -0.1 of it, so it spans -0.5L to 0.3L; the
            // bow piece is centred at that front end.
            Shapes.Solid(PrimitiveType.Cube, "Hull", boat, new Vector3(0f, 0.35f, -length * 0.1f), new Vector3(beam, 0.7f, length * 0.8f), paint, null);
            // beam × 0.7071 is beam / √2, so the square turned 45 degrees has a diagonal equal to
            // the beam. For example, length 5 gives a beam of 1.9 and a side of about 1.34.
            float bowSide = beam * 0.7071f;
            Shapes.Visual(PrimitiveType.Cube, "Bow", boat, new Vector3(0f, 0.35f, length * 0.3f), new Vector3(bowSide, 0.7f, bowSide), paint, new Quaternion?(Quaternion.Euler(0f, 45f, 0f)), false);
            Shapes.Visual(PrimitiveType.Cube, "Inside", boat, new Vector3(0f, 0.66f, -length * 0.1f), new Vector3(beam - 0.2f, 0.06f, length * 0.8f - 0.2f), wood, null, false);
            Shapes.Visual(PrimitiveType.Cube, "Thwart", boat, new Vector3(0f, 0.6f, 0f), new Vector3(beam - 0.1f, 0.08f, 0.3f), wood, null, false);
            // Without a mast the boat stops after the thwart, so the mast and sail are built only
            // on the true path.
            if (!mast)
            {
                return;
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Mast", boat, new Vector3(0f, 2.3f, length * 0.12f), new Vector3(0.1f, 2f, 0.1f), wood, null, false);
            Shapes.Visual(PrimitiveType.Cube, "Sail", boat, new Vector3(0f, 2.4f, -length * 0.12f), new Vector3(0.03f, 3f, length * 0.42f), this._palette.Get(GreyboxPalette.White, false), new Quaternion?(Quaternion.Euler(-8f, 0f, 0f)), false);
        }
        /// <summary>
        /// Places count gulls evenly around a circle under one group and spins the whole group
        /// about Y. For count 4 and radius 14, the angles are 0, 90, 180 and 270, the radii are 14,
        /// 17, 14 and 17, and the heights are 0, 1.5, 3 and 0.
        /// </summary>
        private void Gulls(Transform parent, Vector3 over, int count, float radius, float speed)
        {
            Transform flock = Shapes.Group("Gulls", parent, over, null).transform;
            Material white = this._palette.Get(GreyboxPalette.White, false);
            Material grey = this._palette.Get(new Color(0.6f, 0.62f, 0.66f), false);
            for (int i = 0; i < count; i++)
            {
                // count must be above zero; with 0 the loop body never runs, so the division is
                // never reached.
                float angle = (float)i * 360f / (float)count;
                Transform gull = Shapes.Group("Gull", flock, Quaternion.Euler(0f, angle, 0f) * new Vector3(radius + (float)(i % 2) * 3f, (float)(i % 3) * 1.5f, 0f), new Quaternion?(Quaternion.Euler(0f, angle, 0f))).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Body", gull, Vector3.zero, new Vector3(0.3f, 0.3f, 0.7f), white, null, true);
                for (int j = -1; j <= 1; j += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Wing", gull, new Vector3((float)j * 0.55f, 0.08f, 0f), new Vector3(0.9f, 0.04f, 0.35f), grey, new Quaternion?(Quaternion.Euler(0f, 0f, (float)j * -12f)), false);
                }
            }
            // A negative Y rate turns the flock the opposite way to a positive speed; every gull
            // turns with its parent group.
            flock.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, -speed, 0f);
        }
        /// <summary>
        /// Builds a pirate ship offshore, a treasure cave, a map board, a flag pole, shore cannons
        /// and barrels, then a gull flock over the centre. The ship and gulls record no footprint
        /// with island.Take; the cave, map, flag pole and each placed cannon and barrel do.
        /// </summary>
        private void PiratesIsland(ZenvovanCityBuilder.BuiltIsland island, Transform theme)
        {
            Material black = this._palette.Get(new Color(0.1f, 0.1f, 0.11f), false);
            Material white = this._palette.Get(GreyboxPalette.White, false);
            Material wood = this._palette.Get(new Color(0.4f, 0.26f, 0.15f), false);
            Material gold = this._palette.Get(new Color(1f, 0.82f, 0.25f), true);
            Vector3 shipAt = ZenvovanCityBuilder.OffCoast(island, 185f, 22f);
            // The ship's height is fixed at -0.6 rather than sampled from the ground, so the hull
            // sits partly below the waterline. It is placed 22 beyond the coast at bearing 185 and
            // points along bearing 95.
            Transform ship = Shapes.Group("PirateShip", theme, new Vector3(shipAt.x, -0.6f, shipAt.z), new Quaternion?(Quaternion.LookRotation(island.Towards(95f)))).transform;
            Material hullWood = this._palette.Get(new Color(0.36f, 0.22f, 0.13f), false);
            // The hull spans z -8.5 to 6.5. The bow side 4.24 is about 6 / √2, so the turned
            // square's diagonal matches the hull width of 6.
            Shapes.Solid(PrimitiveType.Cube, "Hull", ship, new Vector3(0f, 0.7f, -1f), new Vector3(6f, 3f, 15f), hullWood, null);
            Shapes.Visual(PrimitiveType.Cube, "Bow", ship, new Vector3(0f, 0.7f, 6.5f), new Vector3(4.24f, 3f, 4.24f), hullWood, new Quaternion?(Quaternion.Euler(0f, 45f, 0f)), false);
            Shapes.Visual(PrimitiveType.Cube, "Stripe", ship, new Vector3(0f, 1.6f, -1f), new Vector3(6.05f, 0.3f, 15.05f), this._palette.Get(new Color(0.85f, 0.7f, 0.3f), false), null, false);
            Shapes.Solid(PrimitiveType.Cube, "SternCastle", ship, new Vector3(0f, 3f, -6.6f), new Vector3(6f, 1.8f, 3.8f), hullWood, null);
            Shapes.Visual(PrimitiveType.Cube, "Deck", ship, new Vector3(0f, 2.22f, 0f), new Vector3(5.6f, 0.06f, 13f), wood, null, false);
            for (int i = -1; i <= 1; i += 2)
            {
                // cannonZ takes -4, -1.4, 1.2 and 3.8 (the next value, 6.4, exceeds 4), giving
                // four cannons per side. At x = ±3.1 they sit just outside the hull's half width
                // of 3, rolled 90 degrees to point sideways.
                for (float cannonZ = -4f; cannonZ <= 4f; cannonZ += 2.6f)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Cannon", ship, new Vector3((float)i * 3.1f, 1.1f, cannonZ), new Vector3(0.35f, 0.4f, 0.35f), black, new Quaternion?(Quaternion.Euler(0f, 0f, 90f)), false);
                }
            }
            foreach (ValueTuple<float, float> mast in new ValueTuple<float, float>[]
            {
                new ValueTuple<float, float>(4.5f, 9f),
                new ValueTuple<float, float>(-0.5f, 11f),
                new ValueTuple<float, float>(-5f, 8f)
            })
            {
                float mastZ = mast.Item1;
                float mastHeight = mast.Item2;
                // A cylinder's Y scale is half its height, so mastHeight / 2 gives a mast mastHeight tall,
                // centred at its mid-height.
                Shapes.Visual(PrimitiveType.Cylinder, "Mast", ship, new Vector3(0f, 2.2f + mastHeight / 2f, mastZ), new Vector3(0.35f, mastHeight / 2f, 0.35f), wood, null, false);
                // The deck top is near 2.2, so every height here is measured from there. For the
                // main mast, height 11 at z -0.5 puts the top at 13.2, the yard at 11.55 and the
                // sail between about 6.3 and 11.3.
                Shapes.Visual(PrimitiveType.Cube, "Yard", ship, new Vector3(0f, 2.2f + mastHeight * 0.85f, mastZ), new Vector3(5f, 0.15f, 0.15f), wood, null, false);
                Shapes.Visual(PrimitiveType.Cube, "Sail", ship, new Vector3(0f, 2.2f + mastHeight * 0.6f, mastZ + 0.15f), new Vector3(4.6f, mastHeight * 0.45f, 0.08f), black, null, false);
            }
            // The flag sits at height 14, above the tallest mast top of 13.2.
            Transform flag = Shapes.Group("JollyRoger", ship, new Vector3(0f, 14f, -1.2f), null).transform;
            this.JollyRoger(flag, black, white);
            Batching.Combine(ship.gameObject);
            Vector3 caveAt = island.At(160f, 0.42f);
            Transform cave = this.Facing(theme, "Cave", island, caveAt);
            cave.Rotate(0f, 180f, 0f);
            Material rock = this._palette.Get(new Color(0.55f, 0.5f, 0.42f), false);
            // The rock sphere sits behind the cave origin, and the flattened dark sphere at z 0.05
            // forms the mouth on its front face.
            Shapes.Solid(PrimitiveType.Sphere, "Rock", cave, new Vector3(0f, 1.6f, -3.2f), new Vector3(10f, 7f, 7f), rock, null);
            Shapes.Visual(PrimitiveType.Sphere, "Dark", cave, new Vector3(0f, 1.2f, 0.05f), new Vector3(3.6f, 4.2f, 1.2f), black, null, false);
            Transform chest = Shapes.Group("TreasureChest", cave, new Vector3(0.4f, 0f, 1.6f), new Quaternion?(Quaternion.Euler(0f, 15f, 0f))).transform;
            Shapes.Solid(PrimitiveType.Cube, "Box", chest, new Vector3(0f, 0.4f, 0f), new Vector3(1.4f, 0.8f, 0.9f), wood, null);
            // The lid is tipped -70 degrees about X so it stands propped open behind the box.
            Shapes.Visual(PrimitiveType.Cube, "Lid", chest, new Vector3(0f, 1.05f, -0.55f), new Vector3(1.44f, 0.12f, 0.9f), wood, new Quaternion?(Quaternion.Euler(-70f, 0f, 0f)), false);
            for (int j = -1; j <= 1; j += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Band", chest, new Vector3((float)j * 0.5f, 0.42f, 0f), new Vector3(0.1f, 0.84f, 0.94f), this._palette.Get(new Color(0.75f, 0.6f, 0.2f), false), null, false);
            }
            Shapes.Visual(PrimitiveType.Sphere, "Gold", chest, new Vector3(0f, 0.82f, 0f), new Vector3(1.25f, 0.35f, 0.8f), gold, null, false);
            Color[] gemColours = new Color[]
            {
                new Color(0.9f, 0.15f, 0.25f),
                new Color(0.2f, 0.75f, 0.35f),
                new Color(0.25f, 0.45f, 1f)
            };
            for (int k = 0; k < 3; k++)
            {
                // Gems sit at x -0.35, 0 and 0.35 and z 0, 0.1 and 0.2, each in its own colour
                // from gemColours.
                Shapes.Visual(PrimitiveType.Cube, "Gem", chest, new Vector3(-0.35f + (float)k * 0.35f, 1f, 0.1f * (float)k), Vector3.one * 0.16f, this._palette.Get(gemColours[k], true), new Quaternion?(Quaternion.Euler(30f, 45f, 0f)), false);
            }
            for (int l = 0; l < 6; l++)
            {
                // Six coins run from x -0.9 to 0.85 on the ground in front of the chest,
                // alternating between z 0.75 and 0.95.
                Shapes.Visual(PrimitiveType.Cylinder, "Coin", chest, new Vector3(-0.9f + (float)l * 0.35f, 0.02f, 0.75f + (float)(l % 2) * 0.2f), new Vector3(0.18f, 0.015f, 0.18f), gold, null, false);
            }
            Batching.Combine(cave.gameObject);
            // The radius of 6 covers the rock as well as the chest.
            island.Take(caveAt, 6f);
            Vector3 mapAt = island.At(50f, 0.6f);
            Transform map = this.Facing(theme, "TreasureMap", island, mapAt);
            map.Rotate(0f, 180f, 0f);
            Shapes.Solid(PrimitiveType.Cylinder, "Post", map, new Vector3(0f, 1f, 0f), new Vector3(0.18f, 1f, 0.18f), wood, null);
            // The layers step forward in z, parchment at 0.12, island at 0.16, dots at 0.18 and X
            // at 0.19, so each one sits in front of the one before.
            Shapes.Bevel("Parchment", map, new Vector3(0f, 1.75f, 0.12f), new Vector3(1.5f, 1.1f, 0.05f), 0.02f, this._palette.Get(new Color(0.93f, 0.85f, 0.62f), false), true, null);
            Material mapInk = this._palette.Get(new Color(0.45f, 0.3f, 0.18f), false);
            Shapes.Visual(PrimitiveType.Sphere, "Island", map, new Vector3(-0.1f, 1.7f, 0.16f), new Vector3(1f, 0.7f, 0.02f), this._palette.Get(new Color(0.6f, 0.75f, 0.4f), false), null, false);
            for (int m = 0; m < 5; m++)
            {
                // The five dots climb from (-0.45, 1.5) to (0.07, 1.74), a trail leading toward
                // the X at (0.25, 1.85).
                Shapes.Visual(PrimitiveType.Cube, "Dot", map, new Vector3(-0.45f + (float)m * 0.13f, 1.5f + (float)m * 0.06f, 0.18f), new Vector3(0.06f, 0.03f, 0.01f), mapInk, null, false);
            }
            Material red = this._palette.Get(new Color(0.85f, 0.1f, 0.1f), false);
            // Two thin bars turned +45 and -45 degrees about Z cross to form the X.
            for (int n = -1; n <= 1; n += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "X", map, new Vector3(0.25f, 1.85f, 0.19f), new Vector3(0.24f, 0.05f, 0.01f), red, new Quaternion?(Quaternion.Euler(0f, 0f, (float)n * 45f)), false);
            }
            Batching.Combine(map.gameObject);
            island.Take(mapAt, 1.5f);
            Vector3 poleAt = island.At(175f, 0.25f);
            Transform pole = Shapes.Group("FlagPole", theme, OnGround(poleAt), null).transform;
            // A cylinder scale Y of 3.5 gives height 7, so centring it at 3.5 puts the base on the
            // ground. The flag below sits near the top at 6.4, offset by about half its 1.6 width.
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", pole, new Vector3(0f, 3.5f, 0f), new Vector3(0.15f, 3.5f, 0.15f), wood, null);
            Transform poleFlag = Shapes.Group("Flag", pole, new Vector3(0.75f, 6.4f, 0f), new Quaternion?(Quaternion.Euler(0f, 90f, 0f))).transform;
            this.JollyRoger(poleFlag, black, white);
            island.Take(poleAt, 1.5f);
            // Cannons go at bearings -70, -95 and 215 near the rim at radius 0.9, and any spot
            // that is not free is skipped.
            foreach (float bearing in new float[]
            {
                -70f,
                -95f,
                215f
            })
            {
                Vector3 cannonAt = island.At(bearing, 0.9f);
                if (island.IsFree(cannonAt, 2f))
                {
                    Transform cannon = this.Facing(theme, "Cannon", island, cannonAt);
                    cannon.Rotate(0f, 180f, 0f);
                    Shapes.Solid(PrimitiveType.Cube, "Carriage", cannon, new Vector3(0f, 0.35f, 0f), new Vector3(1f, 0.5f, 1.6f), wood, null);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int end = -1; end <= 1; end += 2)
                        {
                            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", cannon, new Vector3((float)side * 0.55f, 0.3f, (float)end * 0.5f), new Vector3(0.6f, 0.06f, 0.6f), wood, new Quaternion?(Quaternion.Euler(0f, 0f, 90f)), false);
                        }
                    }
                    // The barrel is tilted 80 degrees about X so it points out nearly level from
                    // the carriage.
                    Shapes.Visual(PrimitiveType.Cylinder, "Barrel", cannon, new Vector3(0f, 0.85f, 0.4f), new Vector3(0.45f, 1.1f, 0.45f), black, new Quaternion?(Quaternion.Euler(80f, 0f, 0f)), true);
                    for (int ball = 0; ball < 3; ball++)
                    {
                        // Balls 0 and 1 sit side by side on the ground at x -0.9 and -0.56, and
                        // ball 2 is stacked between them at x -0.73, 0.28 higher. A scale of 0.34
                        // gives a radius of 0.17, which is why the lower balls are centred 0.17
                        // up.
                        Shapes.Visual(PrimitiveType.Sphere, "Ball", cannon, new Vector3(-0.9f + ((ball == 2) ? 0.17f : ((float)ball * 0.34f)), 0.17f + ((ball == 2) ? 0.28f : 0f), -0.6f), Vector3.one * 0.34f, black, null, true);
                    }
                    Batching.Combine(cannon.gameObject);
                    island.Take(cannonAt, 2f);
                }
            }
            for (int barrel = 0; barrel < 4; barrel++)
            {
                // Barrels are tried at bearings 140, 149, 158 and 167 at radius 0.62, and any
                // already covered, such as by the cave's footprint, are skipped.
                Vector3 barrelAt = island.At(140f + (float)barrel * 9f, 0.62f);
                if (island.IsFree(barrelAt, 0.8f))
                {
                    this.Barrel(theme, OnGround(barrelAt) + Vector3.up * 0.5f);
                    island.Take(barrelAt, 0.8f);
                }
            }
            // Four gulls circle at radius 14 (or 17 for the odd ones), 18 above the centre, at 16
            // degrees per second.
            this.Gulls(theme, island.Centre + Vector3.up * 18f, 4, 14f, 16f);
        }
        /// <summary>
        /// Draws the flag under an existing group: a black cloth, a white skull above centre and
        /// two bones crossed below it.
        /// </summary>
        private void JollyRoger(Transform flag, Material black, Material white)
        {
            Shapes.Visual(PrimitiveType.Cube, "Cloth", flag, Vector3.zero, new Vector3(1.6f, 1.1f, 0.04f), black, null, false);
            Shapes.Visual(PrimitiveType.Sphere, "Skull", flag, new Vector3(0f, 0.15f, 0f), new Vector3(0.42f, 0.42f, 0.08f), white, null, false);
            // i = -1 and 1 tilt the two bones to -30 and +30 degrees about Z, crossing them at the
            // same point.
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Bone", flag, new Vector3(0f, -0.25f, 0f), new Vector3(0.8f, 0.08f, 0.06f), white, new Quaternion?(Quaternion.Euler(0f, 0f, (float)i * 30f)), false);
            }
        }
    }
}
