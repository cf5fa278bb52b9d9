/*
 * Builds greybox prop models for a town prize set by placing coloured cubes, cylinders and spheres
 * through a Kit at fixed positions and sizes. Each builder makes one prop, and the argument order
 * it uses is colour, then x, y, z, then three sizes, sometimes followed by angles.
 * BuildThirdRingChapter2 picks a builder by model name and returns true when it handles the name;
 * any other name goes on to BuildThirdRingChapter3. Builders that need glowing or water materials
 * take a GreyboxPalette and get their colour through p.Get with a boolean flag. Wood, Dark, Paper,
 * Leaves, Metal and Velvet are colours of the partial class.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        /// <summary>
        /// Each front layer sits a little further along +z than the one below it. The board face
        /// ends at .03, the blue panel spans .03 to .04, and the icons start at .04.
        /// </summary>
        static void SafetyPoster(Kit k)
        {
            Color blue = new Color(0.2f, 0.4f, 0.75f);
            // The s loop runs exactly twice, with s = -1 and s = 1, so the part is mirrored across
            // x = 0. Most builders here use the same pattern.
            for (int s = -1; s <= 1; s += 2) { k.Solid(PrimitiveType.Cylinder, Dark, s * .6f, .8f, 0, .07f, .8f, .07f); }
            k.Solid(PrimitiveType.Cube, Wood, 0, 1.25f, 0, 1.4f, .95f, .06f);
            k.Cube(blue, 0, 1.25f, .035f, 1.3f, .85f, .01f);
            k.Cube(new Color(1, .82f, .2f), -.35f, 1.35f, .045f, .26f, .22f, .01f);
            k.Cube(Paper, -.35f, 1.53f, .045f, .16f, .14f, .008f);
            k.Cube(blue, -.35f, 1.52f, .05f, .09f, .1f, .008f);
            k.Cube(new Color(.35f, .75f, .4f), -.35f, 1f, .045f, .24f, .26f, .01f, 0f, 0f, 45f);
            // Each pass adds a green box and a paper bar, stepping down .22 per row, so the rows
            // sit at y = 1.48, 1.26 and 1.04.
            for (int n = 0; n < 3; n++)
            { k.Cube(new Color(.35f, .75f, .4f), .05f, 1.48f - n * .22f, .045f, .08f, .08f, .01f); k.Cube(Paper, .33f, 1.48f - n * .22f, .045f, .4f, .06f, .01f); }
        }
        /// <summary>
        /// The back wall is at z = -1 and the front at z = 1. The front panels at x = ±.75 are each
        /// .6 wide, which leaves a .9 gap from -.45 to .45.
        /// </summary>
        static void WoodenHut(Kit k)
        {
            Color wood = Color.Lerp(Wood, Color.white, .1f);
            k.Solid(PrimitiveType.Cube, wood, 0, .8f, -1, 2.2f, 1.6f, .12f);
            for (int s = -1; s <= 1; s += 2)
            {
                k.Solid(PrimitiveType.Cube, wood, s * 1.05f, .8f, 0, .12f, 1.6f, 2.1f);
                k.Solid(PrimitiveType.Cube, wood, s * .75f, .8f, 1, .6f, 1.6f, .12f);
                // The roof halves sit at x = ±.6 and take the angle s * -35. This gives each side
                // the opposite tilt.
                k.Cube(Color.Lerp(Wood, Color.black, .25f), s * .6f, 1.95f, 0, 1.45f, .1f, 2.4f, 0, 0, s * -35f);
            }
            // The four plank lines sit at y = .2, .6, 1.0 and 1.4, with z = -1.07 just behind the
            // back wall's rear face at -1.06.
            for (int n = 0; n < 4; n++) k.Cube(Color.Lerp(Wood, Color.black, .15f), 0, .2f + n * .4f, -1.07f, 2.24f, .04f, .02f);
            // This bar is .9 wide, which matches the gap between the two front panels.
            k.Cube(Color.Lerp(Wood, Color.black, .25f), 0, 1.6f, 1, .9f, .12f, .14f);
        }
        static void ChessTables(Kit k)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                float x = s * 1.1f;
                k.Solid(PrimitiveType.Cylinder, Dark, x, .36f, 0, .12f, .36f, .12f);
                k.Solid(PrimitiveType.Cube, Paper, x, .74f, 0, .8f, .04f, .8f);
                for (int n = 0; n < 16; n++)
                {
                    // Each n places one dark square in each of two rows, and the odd rows shift by
                    // .08. The 16 passes therefore give 32 squares on an 8 by 8 grid of .08 cells.
                    // Example: n = 5 gives gx = 1 and gz = 1, so the squares land at (x - .04,
                    // -.12) and (x - .12, -.04).
                    int gx = n % 4, gz = n / 4;
                    k.Cube(Dark, x - .28f + gx * .16f + (gz % 2) * .08f, .762f, -.28f + gz * .16f, .08f, .004f, .08f);
                    k.Cube(Dark, x - .28f + gx * .16f + ((gz + 1) % 2) * .08f, .762f, -.2f + gz * .16f, .08f, .004f, .08f);
                }
                for (int s2 = -1; s2 <= 1; s2 += 2) k.Solid(PrimitiveType.Cylinder, Wood, x, .22f, s2 * .7f, .36f, .22f, .36f);
            }
        }
        static void FruitTree(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Wood, 0, .8f, 0, .22f, .8f, .22f);
            k.Sphere(Leaves, 0, 2.1f, 0, 1.7f, 1.4f, 1.7f);
            k.Sphere(Color.Lerp(Leaves, Color.white, .12f), .35f, 2.5f, .2f, 1, .9f, 1);
            Color orange = new Color(1, .58f, .12f);
            // Nine oranges at 40° steps make a full circle of radius .78. The expression n % 3 *
            // .3 binds as (n % 3) * .3, so heights cycle through 1.8, 2.1 and 2.4. Example: n = 4
            // gives 160° and a height of 2.1.
            for (int n = 0; n < 9; n++)
            { float a = n * 40f * Mathf.Deg2Rad; k.Sphere(orange, Mathf.Sin(a) * .78f, 1.8f + n % 3 * .3f, Mathf.Cos(a) * .78f, .16f, .16f, .16f); }
            k.Cyl(Color.Lerp(Wood, Color.black, .3f), 0, .02f, 0, .9f, .02f, .9f);
        }
        static void WashBasins(Kit k)
        {
            Color sink = new Color(.85f, .93f, .97f);
            k.Solid(PrimitiveType.Cube, sink, 0, .4f, 0, 1.8f, .8f, .6f);
            k.Cube(Paper, 0, .82f, 0, 1.84f, .04f, .64f);
            k.Solid(PrimitiveType.Cube, sink, 0, 1.1f, -.28f, 1.8f, .6f, .06f);
            // Each pass adds a basin disc at x = ±.45, a vertical metal stem and a short spout
            // that reaches toward +z over the basin.
            for (int s = -1; s <= 1; s += 2)
            { k.Cyl(new Color(.55f, .7f, .8f), s * .45f, .835f, .05f, .45f, .01f, .36f); k.Cube(Metal, s * .45f, .95f, -.18f, .05f, .2f, .05f); k.Cube(Metal, s * .45f, 1.04f, -.1f, .05f, .05f, .18f); }
            k.Cube(new Color(.95f, .6f, .75f), 0, .87f, .1f, .14f, .06f, .1f);
        }
        static void FootballGoals(Kit k)
        {
            Color net = new Color(.88f, .9f, .92f);
            for (int s = -1; s <= 1; s += 2)
            {
                float x = s * 1.1f;
                for (int p = -1; p <= 1; p += 2) k.Solid(PrimitiveType.Cylinder, Paper, x + p * .8f, .6f, 0, .07f, .6f, .07f);
                // The bar is 1.67 wide, which equals the outer span of the posts: posts at ±.8
                // that are .07 wide reach ±.835.
                k.Cube(Paper, x, 1.2f, 0, 1.67f, .07f, .07f);
                // The back net leans -25 on its first angle, and its centre sits .6 behind the
                // goal line. The side nets fill the space behind each post.
                k.Cube(net, x, .6f, -.6f, 1.6f, 1.2f, .02f, -25f, 0, 0);
                for (int p = -1; p <= 1; p += 2) k.Cube(net, x + p * .8f, .6f, -.3f, .02f, 1.2f, .6f);
                // Five strands lie across the back net at offsets -.64, -.32, 0, .32 and .64, with
                // the same -25 tilt as the net.
                for (int n = 0; n < 5; n++) k.Cube(Metal, x - .64f + n * .32f, .6f, -.585f, .015f, 1.2f, .02f, -25f, 0, 0);
            }
        }
        static void BasketballHoop(Kit k)
        {
            Color orange = new Color(1, .5f, .1f);
            k.Solid(PrimitiveType.Cylinder, Dark, 0, 1.5f, -.5f, .14f, 1.5f, .14f);
            k.Cube(Dark, 0, 2.9f, -.3f, .1f, .1f, .5f);
            k.Cube(Paper, 0, 3.15f, -.05f, 1.2f, .8f, .05f);
            k.Cube(Dark, 0, 3.05f, -.02f, .5f, .4f, .01f); k.Cube(Paper, 0, 3.05f, -.015f, .44f, .34f, .01f);
            // The rim is built from 12 bars at 30° steps on a radius of .23 around (0, 2.9, .25),
            // and 12 × 30 = 360 closes the ring. Each bar also takes n * 30 + 90 as its second
            // angle.
            for (int n = 0; n < 12; n++) { float a = n * 30f * Mathf.Deg2Rad; k.Cube(orange, Mathf.Sin(a) * .23f, 2.9f, .25f + Mathf.Cos(a) * .23f, .12f, .025f, .025f, 0, n * 30f + 90f, 0); }
            k.Cyl(new Color(.92f, .92f, .92f), 0, 2.75f, .25f, .36f, .14f, .36f);
            // This short bar at z = 0 bridges the space between the backboard and the near edge of
            // the rim.
            k.Cube(orange, 0, 2.9f, 0, .04f, .025f, .06f);
        }
        static void RecyclingBins(Kit k)
        {
            Color[] c = { new Color(1, .85f, .15f), new Color(.2f, .45f, .85f), new Color(.25f, .6f, .3f), new Color(.5f, .33f, .2f), new Color(.55f, .57f, .6f) };
            // The formula (n - 2) * .82 centres the five bins on zero at -1.64, -.82, 0, .82 and
            // 1.64, and their .72 width leaves .10 gaps. The 2 is the middle index of five
            // entries. Each lid is .04 wider than its bin, and its colour is the bin colour
            // darkened by a quarter.
            for (int n = 0; n < c.Length; n++)
            { float x = (n - 2) * .82f; k.Solid(PrimitiveType.Cube, c[n], x, .55f, 0, .72f, 1.1f, .72f); k.Cube(Color.Lerp(c[n], Color.black, .25f), x, 1.13f, 0, .76f, .06f, .76f); k.Cube(Dark, x, 1f, .365f, .3f, .04f, .01f); }
        }
        static void BatteryBin(Kit k)
        {
            Color red = new Color(.85f, .2f, .2f);
            k.Solid(PrimitiveType.Cylinder, red, 0, .6f, 0, .5f, .6f, .5f);
            k.Cyl(Color.Lerp(red, Color.black, .3f), 0, 1.22f, 0, .54f, .03f, .54f);
            k.Cube(Dark, 0, 1.05f, .25f, .16f, .03f, .02f);
            k.Cube(new Color(.35f, .75f, .4f), 0, .65f, .25f, .14f, .28f, .02f);
            k.Cube(Paper, 0, .82f, .25f, .06f, .04f, .02f);
        }
        /// <summary>
        /// Six stripes .28 wide are spaced .5 apart from x = -1.25 to 1.25. Each is 6.4 long and
        /// lies at y = .06.
        /// </summary>
        static void ZebraCrossing(Kit k) { for (int n = 0; n < 6; n++)k.Cube(Paper, -1.25f + n * .5f, .06f, 0, .28f, .01f, 6.4f); }
        /// <summary>
        /// There are two posts at x = ±.9, each capped by two stacked dark discs over a flattened
        /// bulb. Only the bulb goes through p.Get with true.
        /// </summary>
        static void ShieldedLamps(Kit k, GreyboxPalette p)
        { for (int s = -1; s <= 1; s += 2) { k.Solid(PrimitiveType.Cylinder, Dark, s * .9f, 1.5f, 0, .1f, 1.5f, .1f); k.Cyl(Dark, s * .9f, 3.05f, 0, .6f, .06f, .6f); k.Cyl(Dark, s * .9f, 2.95f, 0, .62f, .05f, .62f); k.Sphere(p.Get(new Color(1, .85f, .55f), true), s * .9f, 2.85f, 0, .26f, .16f, .26f); } }
        static void SkyLoungers(Kit k)
        {
            Color stripe = new Color(.3f, .35f, .65f);
            // Each lounger has a seat and a backrest at -35, both with a stripe layer on top. Its
            // legs sit at z = .3 + p * .5, which is -.2 and .8.
            for (int s = -1; s <= 1; s += 2)
            { float x = s * .55f; k.Solid(PrimitiveType.Cube, Wood, x, .3f, .3f, .65f, .08f, 1.2f); k.Cube(stripe, x, .36f, .3f, .6f, .04f, 1.15f); k.Cube(Wood, x, .55f, -.48f, .65f, .08f, .7f, -35f); k.Cube(stripe, x, .6f, -.45f, .6f, .04f, .65f, -35f); for (int p = -1; p <= 1; p += 2) k.Cube(Dark, x, .13f, .3f + p * .5f, .6f, .26f, .06f); }
        }
        static void ShadowScreen(Kit k, GreyboxPalette p)
        {
            for (int s = -1; s <= 1; s += 2) k.Solid(PrimitiveType.Cube, Wood, s * .9f, .9f, 0, .1f, 1.8f, .1f);
            k.Cube(Wood, 0, 1.78f, 0, 1.9f, .1f, .1f);
            k.Cube(Wood, 0, .5f, 0, 1.9f, .1f, .1f);
            k.Cube(Paper, 0, 1.14f, 0, 1.7f, 1.2f, .02f);
            // The dark shapes at z = .015 stand just in front of the paper's front face at .01.
            // The two thin pieces lean 10 and -10 on their third angle.
            k.Cube(Dark, -.15f, 1.15f, .015f, .3f, .22f, .004f);
            k.Cube(Dark, -.1f, 1.32f, .015f, .06f, .18f, .004f, 0, 0, 10); k.Cube(Dark, -.22f, 1.32f, .015f, .06f, .18f, .004f, 0, 0, -10);
            k.Solid(PrimitiveType.Cylinder, Dark, 0, .5f, -1, .06f, .5f, .06f);
            // The glowing sphere is at z = -1, on the far side of the screen from the bench at z =
            // 1.3.
            k.Sphere(p.Get(new Color(1, .92f, .7f), true), 0, 1.1f, -1, .24f, .24f, .24f);
            k.Solid(PrimitiveType.Cube, Wood, 0, .22f, 1.3f, 1.4f, .08f, .36f);
            for (int s = -1; s <= 1; s += 2) k.Cube(Dark, s * .6f, .1f, 1.3f, .06f, .2f, .3f);
        }
        /// <summary>
        /// The switch compares names exactly and is case-sensitive, and a null name falls to
        /// default. The result of the next lookup is returned unchanged, so false comes only from
        /// further down the chain.
        /// </summary>
        static bool BuildThirdRingChapter2(string model, Kit k, GreyboxPalette palette)
        {
            switch (model)
            {
                case "theatre_lamps": TheatreLamps(k, palette); return true;
                case "flower_pots": FlowerPots(k); return true;
                case "bird_feeder": BirdFeeder(k); return true;
                case "small_fountain": SmallFountain(k, palette); return true;
                case "warning_box": WarningBox(k); return true;
                case "poem_bench": PoemBench(k); return true;
                case "checkers_table": CheckersTable(k); return true;
                case "paella_pan": PaellaPan(k); return true;
                case "long_jump_pit": LongJumpPit(k); return true;
                case "bike_lane": BikeLane(k); return true;
                case "outdoor_screen": OutdoorScreen(k); return true;
                case "quiet_cushions": QuietCushions(k); return true;
                default: return BuildThirdRingChapter3(model, k, palette);
            }
        }

        static void TheatreLamps(Kit k, GreyboxPalette p)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                float x = s * .8f;
                k.Solid(PrimitiveType.Cylinder, Dark, x, .1f, 0, .3f, .1f, .3f);
                k.Solid(PrimitiveType.Cylinder, Dark, x, 1.3f, 0, .09f, 1.3f, .09f);
                k.Cube(Dark, x, 2.62f, 0, .36f, .04f, .36f);
                k.Cube(p.Get(new Color(1, .85f, .5f), true), x, 2.8f, 0, .28f, .32f, .28f);
                // The cap gets 45 on its second angle, which turns it against the lamp cube below.
                k.Cube(Dark, x, 2.99f, 0, .4f, .06f, .4f, 0, 45, 0);
                k.Cube(Velvet, x, 1.9f, .05f, .2f, .1f, .04f);
            }
        }
        static void FlowerPots(Kit k)
        {
            Color pot = new Color(.78f, .42f, .25f);
            Color[] blossom = { new Color(.95f, .35f, .5f), new Color(1, .85f, .25f), new Color(.6f, .4f, .85f) };
            for (int n = 0; n < 3; n++)
            {
                // The pots sit at x = -.9, 0 and .9, and pot n takes blossom[n], so blossom needs
                // three entries. Five blossoms at 72° steps ring each pot on a radius of .15.
                float x = -.9f + n * .9f;
                k.Solid(PrimitiveType.Cylinder, pot, x, .25f, 0, .55f, .25f, .55f);
                k.Cyl(Color.Lerp(pot, Color.black, .15f), x, .5f, 0, .6f, .04f, .6f);
                k.Sphere(Leaves, x, .62f, 0, .5f, .3f, .5f);
                for (int p = 0; p < 5; p++) { float a = p * 72f * Mathf.Deg2Rad; k.Sphere(blossom[n], x + Mathf.Sin(a) * .15f, .76f, Mathf.Cos(a) * .15f, .12f, .1f, .12f); }
            }
        }
        static void BirdFeeder(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Wood, 0, .8f, 0, .1f, .8f, .1f);
            k.Cube(Color.Lerp(Wood, Color.white, .2f), 0, 1.7f, 0, .5f, .4f, .4f);
            // The two red roof halves sit at x = ±.16 and take the angle s * -35.
            for (int s = -1; s <= 1; s += 2) k.Cube(new Color(.75f, .25f, .2f), s * .16f, 2, 0, .4f, .04f, .5f, 0f, 0f, s * -35f);
            k.Cube(Dark, 0, 1.72f, .201f, .14f, .14f, .01f);
            k.Cube(Wood, 0, 1.5f, .25f, .5f, .04f, .16f);
            k.Cube(new Color(.85f, .75f, .45f), 0, 1.53f, .25f, .44f, .02f, .12f);
            k.Cyl(Wood, 0, 1.58f, .35f, .02f, .25f, .02f, 0, 0, 90);
            k.Sphere(new Color(.95f, .6f, .2f), .12f, 1.66f, .35f, .1f, .1f, .12f);
        }
        static void SmallFountain(Kit k, GreyboxPalette p)
        {
            k.Solid(PrimitiveType.Cylinder, GreyboxPalette.Stone, 0, .25f, 0, 1.6f, .25f, 1.6f);
            // The water disc and the sphere above differ only in the flag passed to p.Get.
            k.Cyl(p.Get(GreyboxPalette.Water, false), 0, .49f, 0, 1.4f, .02f, 1.4f);
            k.Cyl(GreyboxPalette.Stone, 0, .75f, 0, .22f, .3f, .22f);
            k.Cyl(GreyboxPalette.Stone, 0, 1.06f, 0, .6f, .04f, .6f);
            k.Sphere(p.Get(GreyboxPalette.Water, true), 0, 1.2f, 0, .14f, .24f, .14f);
        }
        static void WarningBox(Kit k)
        {
            Color blue = new Color(.2f, .4f, .8f);
            k.Solid(PrimitiveType.Cylinder, Dark, 0, .5f, 0, .08f, .5f, .08f);
            k.Solid(PrimitiveType.Cube, blue, 0, 1.25f, 0, .5f, .5f, .36f);
            k.Cube(Dark, 0, 1.38f, .181f, .3f, .04f, .01f);
            k.Cube(Paper, 0, 1.18f, .182f, .18f, .16f, .01f);
            // This square is turned 45 on its third angle, at z = .182, just past the box's front
            // face at .18.
            k.Cube(Paper, 0, 1.11f, .182f, .12f, .12f, .01f, 0, 0, 45);
            k.Cube(Color.Lerp(blue, Color.black, .3f), 0, 1.52f, 0, .54f, .04f, .4f);
        }
        static void PoemBench(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, .45f, 0, 1.8f, .08f, .5f);
            k.Cube(Wood, 0, .85f, -.22f, 1.8f, .4f, .06f, -8);
            for (int s = -1; s <= 1; s += 2) k.Cube(Dark, s * .8f, .22f, 0, .08f, .44f, .45f);
            Color[] books = { new Color(.2f, .35f, .7f), new Color(.75f, .2f, .3f), new Color(.2f, .55f, .35f) };
            for (int n = 0; n < 3; n++)
            {
                // The books share the backrest's -8 tilt and sit at z = -.185, just in front of
                // its face at -.19. Their widths are 1.3, 1.1 and .9, their heights .97, .86 and
                // .75, and their x values -.1, 0 and -.1.
                k.Cube(books[n], -.1f + (n % 2) * .1f, .97f - n * .11f, -.185f, 1.3f - n * .2f, .035f, .01f, -8);
            }
        }
        static void CheckersTable(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0, .36f, 0, .14f, .36f, .14f);
            k.Solid(PrimitiveType.Cube, Wood, 0, .74f, 0, .9f, .05f, .9f);
            k.Cube(Paper, 0, .768f, 0, .72f, .006f, .72f);
            for (int row = 0; row < 8; row++) for (int col = 0; col < 8; col++)
            {
                // Only cells where row + col is odd are drawn, giving 32 dark squares. The paper
                // base shows through the other cells.
                if ((row + col) % 2 == 0) continue;
                // The offset -.315 + col * .09 spreads eight .09 cells across the .72 paper,
                // placing col 0 at -.315 and col 7 at .315.
                float x = -.315f + col * .09f, z = -.315f + row * .09f;
                k.Cube(Dark, x, .772f, z, .09f, .004f, .09f);
                // Rows 0–1 get red pieces and rows 6–7 get dark ones, one on each drawn cell,
                // which makes 8 pieces per side.
                if (row < 2 || row > 5) k.Cyl(row < 2 ? new Color(.8f, .2f, .2f) : Dark, x, .785f, z, .07f, .01f, .07f);
            }
            for (int s = -1; s <= 1; s += 2) k.Solid(PrimitiveType.Cylinder, Wood, 0, .22f, s * .85f, .4f, .22f, .4f);
        }
        static void PaellaPan(Kit k)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0, .3f, 0, 1.6f, .3f, 1.6f);
            k.Cyl(Metal, 0, .66f, 0, 2.4f, .06f, 2.4f);
            k.Cyl(new Color(.98f, .78f, .25f), 0, .7f, 0, 2.2f, .03f, 2.2f);
            for (int s = -1; s <= 1; s += 2) k.Cube(Metal, s * 1.3f, .7f, 0, .3f, .04f, .2f);
            // Ten pieces sit at 36° steps: even n are red at radius .75 and odd n are green at
            // .45. Example: n = 3 gives 108°, green, at radius .45.
            for (int n = 0; n < 10; n++) { float a = n * 36f * Mathf.Deg2Rad, r = n % 2 == 0 ? .75f : .45f; k.Cube(n % 2 == 0 ? new Color(.8f, .2f, .15f) : new Color(.3f, .6f, .25f), Mathf.Sin(a) * r, .735f, Mathf.Cos(a) * r, .22f, .03f, .06f, 0, n * 36f); }
            // Four yellow pieces sit at 45°, 135°, 225° and 315° on a radius of .95, outside both
            // rings above.
            for (int n = 0; n < 4; n++) { float a = (n * 90f + 45f) * Mathf.Deg2Rad; k.Sphere(new Color(1, .92f, .35f), Mathf.Sin(a) * .95f, .74f, Mathf.Cos(a) * .95f, .16f, .06f, .1f); }
        }
        static void LongJumpPit(Kit k)
        {
            // The runway is centred at z = .25 and is 1.5 long, so it spans -.5 to 1.0. This ends
            // it at the paper board centred at -.55.
            k.Cube(new Color(.8f, .4f, .3f), 0, .03f, .25f, .8f, .04f, 1.5f);
            k.Cube(Paper, 0, .055f, -.55f, .8f, .02f, .14f);
            k.Solid(PrimitiveType.Cube, Wood, 0, .06f, -1.8f, 1, .12f, 2);
            k.Cube(new Color(.93f, .85f, .6f), 0, .125f, -1.8f, .86f, .02f, 1.86f);
            k.Cube(Wood, .2f, .15f, -2, .04f, .04f, 1);
            k.Cube(Dark, .2f, .15f, -1.5f, .3f, .05f, .05f);
        }
        static void BikeLane(Kit k)
        {
            k.Cube(new Color(.3f, .6f, .35f), 0, .06f, 0, 5, .01f, .8f);
            for (int s = -1; s <= 1; s += 2)
            {
                k.Cube(Paper, 0, .066f, s * .37f, 5, .01f, .05f);
                // Each wheel is a paper disc with a smaller green disc .002 above it, so only a
                // white ring shows. The wheels sit at x = -1.42 and -.98.
                k.Cyl(Paper, s * .22f - 1.2f, .066f, 0, .3f, .005f, .3f); k.Cyl(new Color(.3f, .6f, .35f), s * .22f - 1.2f, .068f, 0, .22f, .005f, .22f);
            }
            k.Cube(Paper, -1.2f, .067f, 0, .4f, .005f, .04f); k.Cube(Paper, -1.2f + .05f, .067f, .06f, .2f, .005f, .04f, 0, 50, 0);
            // Strokes at x = .6, .95 and 1.3 take the angles 35, 0 and -35 from the nested
            // conditional.
            for (int n = 0; n < 3; n++) k.Cube(Paper, .6f + n * .35f, .067f, 0, .25f, .005f, .06f, 0, n == 1 ? 0 : (n == 0 ? 35 : -35), 0);
        }
        static void OutdoorScreen(Kit k)
        {
            for (int s = -1; s <= 1; s += 2) k.Solid(PrimitiveType.Cube, Dark, s * 1.6f, 1.3f, 0, .12f, 2.6f, .12f);
            k.Cube(Dark, 0, 2.55f, 0, 3.3f, .12f, .12f);
            k.Cube(Paper, 0, 1.75f, .02f, 3, 1.5f, .02f);
            k.Cube(new Color(.55f, .75f, .95f), 0, 1.85f, .035f, 1.4f, .6f, .004f);
            for (int n = 0; n < 2; n++)
            {
                // The benches sit at z = 1.6 and 2.5 with seat heights of .4 and .5. Each leg is
                // centred at half the seat height and scaled to that height. Example: n = 1 gives
                // a seat at .5 and legs centred at .25.
                float z = 1.6f + n * .9f;
                k.Solid(PrimitiveType.Cube, Wood, 0, .4f + n * .1f, z, 2.4f, .08f, .4f);
                for (int s = -1; s <= 1; s += 2) k.Cube(Dark, s * 1.05f, (.4f + n * .1f) / 2, z, .08f, .4f + n * .1f, .36f);
            }
        }
        static void QuietCushions(Kit k)
        {
            k.Cyl(new Color(.55f, .75f, .7f), 0, .06f, 0, 2.2f, .01f, 2.2f);
            Color[] c = { new Color(.95f, .6f, .35f), new Color(.55f, .45f, .8f), new Color(1, .85f, .35f), new Color(.4f, .65f, .9f) };
            // Four cushions sit at 45°, 135°, 225° and 315° on a radius of .65, about ±.46 in x
            // and z, and c must hold four colours. Solid also takes the same angle as a trailing
            // value.
            for (int n = 0; n < 4; n++)
            { float a = (n * 90f + 45f) * Mathf.Deg2Rad; k.Solid(PrimitiveType.Cube, c[n], Mathf.Sin(a) * .65f, .16f, Mathf.Cos(a) * .65f, .6f, .2f, .6f, n * 90f + 45f); }
            k.Solid(PrimitiveType.Cylinder, Wood, 0, .45f, -1.25f, .06f, .45f, .06f);
            // The sign and its marks sit between z = -1.22 and -1.2, just in front of the post at
            // -1.25.
            k.Cube(Paper, 0, .95f, -1.22f, .4f, .3f, .03f);
            k.Cube(Dark, 0, .95f, -1.2f, .04f, .16f, .01f);
            k.Sphere(new Color(.95f, .75f, .6f), -.06f, .93f, -1.2f, .1f, .12f, .01f);
        }

    }
}
