/*
 * Builds the decorative add-on parts for one vehicle and its prize part from fixed recipes. Each
 * recipe is picked by a "vehicle/part" key string and issues a fixed run of Cube, Cyl and Sphere
 * calls on the Kit, in the caller's colour plus the palette's dark, stone, white and wood colours.
 * Lit pieces take a glowing material fetched from _palette. Most recipes use fixed numbers, but
 * the car_delivery, car_van and car_sedan recipes scale with the length, width and height passed
 * in. Returns true when the key matched a recipe and false when it did not, with nothing built.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class VehicleBuilder
    {
        /// <summary>
        /// Keys are matched exactly and are case-sensitive. A null fit matches no case and falls
        /// through to return false. Mirrored pieces come from loops over -1 and +1 that multiply
        /// one of the first three numbers, so for example side * 0.14f gives -0.14 and 0.14.
        /// </summary>
        bool PrizePartThirdRing(Kit k, string fit, Color color, float length, float width, float height)
        {
            Color dk = GreyboxPalette.Dark, stone = GreyboxPalette.Stone, white = GreyboxPalette.White;
            switch (fit)
            {
                // Eight cylinders, four on each side. The second number climbs by 0.035 per step,
                // so c = 3 gives 0.135.
                case "skates/springs":
                    for (int side = -1; side <= 1; side += 2)
                        for (int c = 0; c < 4; c++) k.Cyl(color, side * 0.14f, 0.03f + c * 0.035f, -0.20f, 0.09f, 0.01f, 0.09f);
                    return true;
                case "trike/awning":
                case "tandem/awning":
                {
                    // Both awning keys share one body. The trike flag picks every constant.
                    bool trike = fit == "trike/awning";
                    // For the trike, cx = -0.5, xw = 0.6 and y0 = 1.4. For the tandem they are 0,
                    // 1.4 and 2.0.
                    float cx = trike ? -0.5f : 0f, xw = trike ? 0.6f : 1.4f, y0 = trike ? 1.4f : 2.0f;
                    // Four posts sit at cx ± xw / 2. Their second number is the midpoint between
                    // y0 and a base height (0.83 for the trike, 0.6 for the tandem), and their
                    // size is the gap between them. Trike: (1.4 + 0.83) / 2 = 1.115, size 0.57.
                    // Tandem: 1.3, size 1.4.
                    for (int s = -1; s <= 1; s += 2)
                        for (int e = -1; e <= 1; e += 2)
                            k.Cube(stone, s * 0.36f, (y0 + (trike ? 0.83f : 0.6f)) / 2f, cx + e * xw / 2f, 0.03f, y0 - (trike ? 0.83f : 0.6f), 0.03f);
                    // Five stripes, each 0.16 wide, step from -0.32 to 0.32 and tile 0.8. Even f
                    // is coloured, so both outer stripes take the caller's colour.
                    for (int f = 0; f < 5; f++)
                        k.Cube(f % 2 == 0 ? color : white, -0.32f + f * 0.16f, y0, cx, 0.16f, 0.04f, xw + 0.1f);
                    // One coloured strip hangs at each end, 0.05 beyond the posts and 0.05 below
                    // y0.
                    for (int e = -1; e <= 1; e += 2) k.Cube(color, 0f, y0 - 0.05f, cx + e * (xw / 2f + 0.05f), 0.8f, 0.1f, 0.01f);
                    return true;
                }
                case "bike/bell":
                    // Stem in stone, dome in colour, then a small tab with a trailing 30f
                    // argument.
                    k.Cube(stone, 0.2f, 0.97f, 0.52f, 0.03f, 0.04f, 0.03f);
                    k.Sphere(color, 0.2f, 1.02f, 0.52f, 0.09f, 0.07f, 0.09f);
                    k.Cube(color, 0.16f, 0.98f, 0.55f, 0.06f, 0.015f, 0.02f, 0f, 30f);
                    return true;
                case "bike/pedals":
                    // Dark crank disc with a trailing 90f argument, shared by both arms.
                    k.Cyl(dk, 0.05f, 0.30f, -0.05f, 0.2f, 0.01f, 0.2f, 0f, 0f, 90f);
                    // side multiplies both the first and the second number, so the arms point
                    // opposite ways. The pedal goes to (-0.13, 0.16) for side -1 and (0.13, 0.44)
                    // for side +1.
                    for (int side = -1; side <= 1; side += 2)
                    { k.Cube(stone, side * 0.07f, 0.30f + side * 0.07f, -0.05f, 0.02f, 0.16f, 0.03f);
                      k.Cube(color, side * 0.13f, 0.30f + side * 0.14f, -0.05f, 0.1f, 0.025f, 0.07f); }
                    return true;
                case "pedal_car/big_wheels":
                    // Four wheels from two axle signs times two side signs. Each wheel is a dark
                    // 0.5 cylinder plus a coloured 0.24 hub set 0.02 further out.
                    for (int ax = -1; ax <= 1; ax += 2)
                        for (int side = -1; side <= 1; side += 2)
                        { k.Cyl(dk, side * 0.5f, 0.25f, ax * 0.52f, 0.5f, 0.06f, 0.5f, 0f, 0f, 90f);
                          k.Cyl(color, side * 0.52f, 0.25f, ax * 0.52f, 0.24f, 0.05f, 0.24f, 0f, 0f, 90f); }
                    return true;
                case "pedal_car/rails":
                    // Six wooden sleepers run from -1.25 to 1.25 in steps of 0.5. The rails at
                    // ±0.46 are 3.0 long, so they span every sleeper.
                    for (int i = 0; i < 6; i++) k.Cube(GreyboxPalette.Wood, 0f, 0.01f, -1.25f + i * 0.5f, 1.2f, 0.03f, 0.12f);
                    for (int s = -1; s <= 1; s += 2) k.Cube(color, s * 0.46f, 0.04f, 0f, 0.05f, 0.04f, 3.0f);
                    return true;
                case "hover/lights":
                {
                    // One glowing material is fetched once and reused by all eleven lights in this
                    // recipe.
                    Material m = _palette.Get(color, glow: true);
                    // Five lights per side, from -0.7 to 0.7 in steps of 0.35.
                    for (int s = -1; s <= 1; s += 2)
                        for (int i = 0; i < 5; i++)
                            k.Sphere(m, s * 0.56f, 0.20f, -0.7f + i * 0.35f, 0.06f, 0.08f, 0.12f);
                    k.Cube(m, 0f, 0.20f, 0.98f, 0.6f, 0.06f, 0.02f);
                    return true;
                }
                case "hover/propeller":
                    // Three blades with trailing angles 30, 90 and 150 are spaced 60 apart, so
                    // their six tips are evenly spread.
                    for (int i = 0; i < 3; i++) k.Cube(color, 0f, 0.85f, -0.77f, 0.76f, 0.11f, 0.015f, 0f, 0f, i * 60f + 30f);
                    k.Sphere(color, 0f, 0.85f, -0.79f, 0.16f, 0.16f, 0.08f);
                    return true;
                case "quad/brushes":
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(stone, s * 0.3f, 0.3f, 0.85f, 0.04f, 0.04f, 0.4f, 30f, 0f, 0f);
                      k.Cyl(color, s * 0.35f, 0.08f, 1.0f, 0.45f, 0.03f, 0.45f);
                      k.Cyl(dk, s * 0.35f, 0.04f, 1.0f, 0.48f, 0.02f, 0.48f); }
                    return true;
                case "quad/big_box":
                    // The lid is the box colour darkened 25% towards black. It is 0.04 wider and
                    // deeper than the box and sits 0.26 up, just past the box's half-height of
                    // 0.25.
                    k.Cube(color, 0f, 0.85f, -0.6f, 0.8f, 0.5f, 0.5f);
                    k.Cube(Color.Lerp(color, Color.black, 0.25f), 0f, 0.85f + 0.26f, -0.6f, 0.84f, 0.03f, 0.54f);
                    return true;
                case "sidecar/big_box":
                    // The box centre is 0.9 high with a half-height of 0.21, so its top is at 1.11
                    // and the darker lid at 1.12 sits on it. The white label, 0.01 thick at
                    // -0.001, pokes 0.004 past the box face at 0.
                    k.Cube(color, 0.7f, 0.7f + 0.2f, -0.25f, 0.5f, 0.42f, 0.5f);
                    k.Cube(Color.Lerp(color, Color.black, 0.25f), 0.7f, 0.7f + 0.42f, -0.25f, 0.54f, 0.03f, 0.54f);
                    k.Cube(white, 0.7f, 0.7f + 0.2f, -0.25f + 0.249f, 0.25f, 0.12f, 0.01f);
                    return true;
                case "kart/bumpers":
                    // A coloured bar at each end (±0.92), each with two stone brackets at ±0.3,
                    // set 0.08 further in.
                    for (int e = -1; e <= 1; e += 2)
                    { k.Cube(color, 0f, 0.22f, e * 0.92f, 1.05f, 0.14f, 0.12f);
                      for (int s = -1; s <= 1; s += 2) k.Cube(stone, s * 0.3f, 0.22f, e * 0.84f, 0.04f, 0.04f, 0.12f); }
                    return true;
                case "carriage/gold_wheels":
                    // Per side: a coloured rim, a wooden disc, four spokes with trailing 0, 45, 90
                    // and 135, and a hub. Their first numbers grow from 0.58 to 0.6, so each layer
                    // sits further out on both sides.
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cyl(color, s * 0.58f, 0.45f, -0.1f, 0.95f, 0.02f, 0.95f, 0f, 0f, 90f);
                      k.Cyl(GreyboxPalette.Wood, s * 0.59f, 0.45f, -0.1f, 0.8f, 0.02f, 0.8f, 0f, 0f, 90f);
                      for (int sp = 0; sp < 4; sp++) k.Cube(color, s * 0.6f, 0.45f, -0.1f, 0.01f, 0.8f, 0.04f, sp * 45f);
                      k.Cyl(color, s * 0.6f, 0.45f, -0.1f, 0.18f, 0.03f, 0.18f, 0f, 0f, 90f); }
                    return true;
                case "carriage/lantern":
                {
                    // Per side: arm, base, glowing body and a cap with 45f in the second trailing
                    // slot, stacked upward from 1.0 to 1.3.
                    Material m = _palette.Get(color, glow: true);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(dk, s * 0.5f, 1.0f, 0.25f, 0.12f, 0.03f, 0.03f);
                      k.Cube(dk, s * 0.57f, 1.07f, 0.25f, 0.16f, 0.03f, 0.16f);
                      k.Cube(m, s * 0.57f, 1.18f, 0.25f, 0.12f, 0.18f, 0.12f);
                      k.Cube(dk, s * 0.57f, 1.3f, 0.25f, 0.18f, 0.05f, 0.18f, 0f, 45f); }
                    return true;
                }
                case "moto/stickers":
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Thin 0.005 decals at ±0.123. i / 2 picks the row and i % 2 the column.
                        // Colour also follows i % 2, so the four squares form one coloured column
                        // and one white column.
                        float xx = s * 0.123f;
                        for (int i = 0; i < 4; i++) k.Cube(i % 2 == 0 ? color : white, xx, 0.62f + (i / 2) * 0.06f, 0.2f + (i % 2) * 0.06f, 0.005f, 0.06f, 0.06f);
                        // Two extra coloured bars per side, set apart from the squares.
                        k.Cube(color, xx, 0.64f, -0.05f, 0.005f, 0.1f, 0.04f);
                        k.Cube(color, xx, 0.7f, -0.03f, 0.005f, 0.04f, 0.08f);
                    }
                    return true;
                case "car_delivery/awning":
                {
                    // Every piece is placed from the left edge at -width / 2, at negative second
                    // numbers. With length 4, the six stripes (each 0.4) run from -1.0 to 1.0. The
                    // two struts sit at ±1.08.
                    float x = -width / 2f;
                    k.Cube(dk, x - 0.03f, -0.08f, 0f, 0.1f, 0.1f, length * 0.6f);
                    for (int i = 0; i < 6; i++)
                        k.Cube(i % 2 == 0 ? color : white, x - 0.4f, -0.22f, -length * 0.25f + i * length * 0.1f, 0.75f, 0.03f, length * 0.1f, 0f, 0f, 20f);
                    for (int s = -1; s <= 1; s += 2) k.Cube(stone, x - 0.4f, -0.5f, s * length * 0.27f, 0.03f, 0.6f, 0.03f, 0f, 0f, -45f);
                    return true;
                }
                case "car_delivery/bins":
                {
                    // Yellow and blue are fixed, and only the third bin uses the caller's colour.
                    // With width 2, xx is -0.6, 0 and 0.6. Each lid is its bin's colour darkened
                    // 30%.
                    Color[] cs = { new Color(1f, 0.85f, 0.15f), new Color(0.2f, 0.45f, 0.85f), color };
                    for (int i = 0; i < 3; i++)
                    { float xx = (i - 1) * width * 0.3f;
                      k.Cube(cs[i], xx, 0.25f, -length * 0.25f, 0.4f, 0.5f, 0.4f);
                      k.Cube(Color.Lerp(cs[i], Color.black, 0.3f), xx, 0.25f + 0.27f, -length * 0.25f, 0.44f, 0.04f, 0.44f); }
                    return true;
                }
                case "car_van/glass_roof":
                    // A coloured frame, a glass panel from the Glass member with no glow, then two
                    // cross bars at ±0.07 × length.
                    k.Cube(color, 0f, 0.02f, 0f, width * 0.75f, 0.04f, length * 0.5f);
                    k.Cube(_palette.Get(Glass, glow: false), 0f, 0.05f, 0f, width * 0.65f, 0.03f, length * 0.42f);
                    for (int i = 0; i < 2; i++) k.Cube(color, 0f, 0.07f, -length * 0.07f + i * length * 0.14f, width * 0.65f, 0.02f, 0.03f);
                    return true;
                case "car_delivery/ladder":
                    // Dark round base near the rear, then two rails 0.9 × length long with a
                    // leading -3f trailing argument.
                    k.Cyl(dk, 0f, 0.05f, -length * 0.3f, 0.5f, 0.05f, 0.5f, 0f, 0f, 0f);
                    for (int s = -1; s <= 1; s += 2) k.Cube(color, s * 0.22f, 0.16f, 0f, 0.05f, 0.06f, length * 0.9f, -3f);
                    // 梯面横条
                    for (int i = 0; i < 8; i++) k.Cube(color, 0f, 0.16f + i * 0.004f, -length * 0.4f + i * length * 0.115f, 0.44f, 0.03f, 0.04f);
                    return true;
                case "car_delivery/beacons":
                {
                    // Dark bar at 0.25 × length, glowing cylinders at ±0.25 × width, and a glowing
                    // block between them.
                    Material b = _palette.Get(color, glow: true);
                    k.Cube(dk, 0f, 0.04f, length * 0.25f, width * 0.7f, 0.06f, 0.18f);
                    for (int s = -1; s <= 1; s += 2) k.Cyl(b, s * width * 0.25f, 0.14f, length * 0.25f, 0.16f, 0.07f, 0.16f);
                    k.Cube(b, 0f, 0.10f, length * 0.25f, width * 0.2f, 0.06f, 0.14f);
                    return true;
                }
                case "rocket/antenna":
                    // Mast, tilted dish and tilted arm (-60f), topped by a sphere in a fixed
                    // reddish glow rather than the caller's colour.
                    k.Cyl(color, 0f, 1.45f, -0.6f, 0.04f, 0.3f, 0.04f);
                    k.Cyl(color, 0f, 1.5f, -0.5f, 0.32f, 0.02f, 0.32f, -60f);
                    k.Cube(dk, 0f, 1.53f, -0.44f, 0.02f, 0.02f, 0.12f, -60f);
                    k.Sphere(_palette.Get(new Color(1f, 0.3f, 0.25f), glow: true), 0f, 1.78f, -0.6f, 0.07f, 0.07f, 0.07f);
                    return true;
                case "car_sedan/red_carpet":
                {
                    // y = -height + 0.01 puts the carpet just above a plane one height down. x
                    // starts 0.05 beyond half the width. With width 2 and height 1, x = 1.05 and y
                    // = -0.99. The carpet spans x to x + 1.6.
                    float y = -(height) + 0.01f, x = width / 2f + 0.05f;
                    Color rc = new Color(1f, 0.8f, 0.25f);
                    k.Cube(color, x + 0.8f, y, 0f, 1.6f, 0.02f, 0.8f);
                    for (int e = -1; e <= 1; e += 2)
                    { k.Cyl(rc, x + 1.4f, y + 0.35f, e * 0.5f, 0.06f, 0.35f, 0.06f);
                      k.Cyl(rc, x + 1.4f, y + 0.02f, e * 0.5f, 0.18f, 0.02f, 0.18f); }
                    k.Cube(rc, x + 1.4f, y + 0.62f, 0f, 0.03f, 0.03f, 1.0f);
                    return true;
                }
                case "car_sedan/wings":
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, s * (width / 2f + 0.55f), -height * 0.5f, -length * 0.05f, 1.1f, 0.05f, length * 0.32f, 0f, 0f, s * 6f);
                      k.Cube(Color.Lerp(color, Color.black, 0.25f), s * (width / 2f + 1.08f), -height * 0.5f + s * 0.05f, -length * 0.05f, 0.06f, 0.08f, length * 0.32f, 0f, 0f, s * 6f); }
                    // A single fin on the centre line at -0.42 × length.
                    k.Cube(color, 0f, 0.2f, -length * 0.42f, 0.05f, 0.4f, 0.4f);
                    return true;
                case "skates/poles":
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, s * 0.34f, 0.55f, 0f, 0.025f, 1.0f, 0.025f, 0f, 0f, s * -8f);
                      k.Cyl(dk, s * 0.27f, 0.08f, 0f, 0.1f, 0.01f, 0.1f);
                      k.Cube(dk, s * 0.41f, 1.03f, 0f, 0.05f, 0.14f, 0.05f, 0f, 0f, s * -8f); }
                    return true;
                case "catamaran/solar_awning":
                {
                    // Four stone posts at ±0.75 and -0.85 ± 0.35 hold a 1.7 × 0.8 panel.
                    for (int s = -1; s <= 1; s += 2)
                        for (int e = -1; e <= 1; e += 2)
                            k.Cube(stone, s * 0.75f, 1.05f, -0.85f + e * 0.35f, 0.04f, 0.5f, 0.04f);
                    k.Cube(color, 0f, 1.32f, -0.85f, 1.7f, 0.04f, 0.8f);
                    // Five stone lines from -0.68 to 0.68 in steps of 0.34, plus one crossing
                    // line, all 0.025 above the panel centre.
                    for (int j = 0; j < 5; j++) k.Cube(stone, -0.68f + j * 0.34f, 1.32f + 0.025f, -0.85f, 0.015f, 0.01f, 0.8f);
                    k.Cube(stone, 0f, 1.32f + 0.025f, -0.85f, 1.7f, 0.01f, 0.015f);
                    return true;
                }
                case "river_boat/pen":
                {
                    // Per side: two rails at 1.6 and 1.5, two end rails at -0.2 ± 0.7, and three
                    // posts at -0.85, -0.2 and 0.45 that match those ends.
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, s * 0.38f, 1.6f, -0.2f, 0.04f, 0.04f, 1.4f);
                      k.Cube(color, s * 0.38f, 1.5f, -0.2f, 0.04f, 0.04f, 1.4f);
                      k.Cube(color, 0f, 1.6f, -0.2f + s * 0.7f, 0.76f, 0.04f, 0.04f);
                      k.Cube(color, 0f, 1.5f, -0.2f + s * 0.7f, 0.76f, 0.04f, 0.04f);
                      for (int j = 0; j < 3; j++) k.Cube(color, s * 0.38f, 1.55f, -0.85f + j * 0.65f, 0.05f, 0.2f, 0.05f); }
                    // A white sphere with a smaller dark sphere in front, then four dark legs at
                    // ±0.1 and -0.3 ± 0.15.
                    k.Sphere(white, 0f, 1.62f, -0.3f, 0.36f, 0.30f, 0.5f);
                    k.Sphere(dk, 0f, 1.68f, -0.02f, 0.16f, 0.16f, 0.2f);
                    for (int se = -1; se <= 1; se += 2)
                        for (int sf = -1; sf <= 1; sf += 2)
                            k.Cube(dk, se * 0.1f, 1.5f, -0.3f + sf * 0.15f, 0.04f, 0.12f, 0.04f);
                    return true;
                }
                case "river_boat/awning":
                    // Six stone posts, three per side at -1.15, -0.15 and 0.85.
                    for (int s = -1; s <= 1; s += 2)
                        for (int j = 0; j < 3; j++)
                            k.Cube(stone, s * 0.48f, 1.75f, -1.15f + j * 1.0f, 0.03f, 0.6f, 0.03f);
                    // Six stripes 0.18 wide from -0.45 to 0.45. With an even count the last (f =
                    // 5) is white. The end strips at -0.15 ± 1.1 match the 2.2 length.
                    for (int f = 0; f < 6; f++)
                        k.Cube(f % 2 == 0 ? color : white, -0.45f + f * 0.18f, 2.06f, -0.15f, 0.18f, 0.03f, 2.2f);
                    for (int e = -1; e <= 1; e += 2) k.Cube(color, 0f, 2.0f, -0.15f + e * 1.1f, 1.08f, 0.1f, 0.01f);
                    return true;
                case "pedal_boat/basket":
                    // The lid is darkened 30%. Three strips darkened 20% sit at 1.145, just past
                    // the basket face at 0.95 + 0.19.
                    k.Cube(color, 0f, 0.95f, 0.95f, 0.55f, 0.3f, 0.38f);
                    k.Cube(Color.Lerp(color, Color.black, 0.3f), 0f, 1.11f, 0.95f, 0.58f, 0.03f, 0.41f);
                    for (int i = 0; i < 3; i++)
                        k.Cube(Color.Lerp(color, Color.black, 0.2f), 0f, 0.86f + i * 0.09f, 1.145f, 0.56f, 0.015f, 0.005f);
                    return true;
                case "speedboat/solar_panel":
                    // Four stone posts hold a 0.95 square panel.
                    for (int s = -1; s <= 1; s += 2)
                        for (int e = -1; e <= 1; e += 2)
                            k.Cube(stone, s * 0.4f, 1.15f, -0.45f + e * 0.4f, 0.03f, 0.4f, 0.03f);
                    k.Cube(color, 0f, 1.37f, -0.45f, 0.95f, 0.04f, 0.95f);
                    // j runs 1 to 3 only, so the grid lines fall at -0.235, 0 and 0.235 and skip
                    // the panel edges.
                    for (int j = 1; j < 4; j++)
                    { k.Cube(stone, -0.47f + j * 0.235f, 1.395f, -0.45f, 0.01f, 0.01f, 0.93f);
                      k.Cube(stone, 0f, 1.395f, -0.92f + j * 0.235f, 0.93f, 0.01f, 0.01f); }
                    return true;
                case "speedboat/blue_lights":
                {
                    // Two stone posts, a dark bar at 1.37, and two glowing blocks at ±0.25 on top.
                    Material b = _palette.Get(color, glow: true);
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(stone, s * 0.42f, 1.2f, 0.3f, 0.03f, 0.3f, 0.03f);
                    k.Cube(dk, 0f, 0.7f + 0.67f, 0.3f, 0.9f, 0.05f, 0.12f);
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(b, s * 0.25f, 1.44f, 0.3f, 0.3f, 0.09f, 0.11f);
                    return true;
                }
                case "speedboat/siren":
                    // Same frame shape as the lights. The left block glows in the caller's colour
                    // and the right one in a fixed red glow, with a white cylinder in front.
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(stone, s * 0.42f, 1.15f, 0.3f, 0.04f, 0.5f, 0.04f);
                    k.Cube(dk, 0f, 1.42f, 0.3f, 0.95f, 0.06f, 0.14f);
                    k.Cube(_palette.Get(color, glow: true), -0.2f, 1.5f, 0.3f, 0.36f, 0.1f, 0.12f);
                    k.Cube(_palette.Get(new Color(1f, 0.2f, 0.2f), glow: true), 0.2f, 1.5f, 0.3f, 0.36f, 0.1f, 0.12f);
                    k.Cyl(white, 0f, 1.5f, 0.4f, 0.12f, 0.04f, 0.12f, 90f);
                    return true;
                case "boat/sail":
                    // The mast centre is at 1.95 with size 1.0. The boom is offset 0.7 down and
                    // 0.55 back. The sail and its darker band share a leading -12f.
                    k.Cyl(stone, 0f, 1.95f, 0.6f, 0.06f, 1.0f, 0.06f);
                    k.Cube(stone, 0f, 1.95f - 0.7f, 0.6f - 0.55f, 0.05f, 0.05f, 1.1f);
                    k.Cube(color, 0f, 1.95f, 0.15f, 0.02f, 1.3f, 0.85f, -12f);
                    k.Cube(Color.Lerp(color, Color.black, 0.2f), 0f, 1.95f - 0.45f, 0.15f - 0.09f, 0.025f, 0.05f, 0.85f, -12f);
                    return true;
                case "sail_dinghy/crest_sail":
                    // The sail is 0.03 thick. The white shapes at ±0.02 and the coloured marks at
                    // ±0.026 sit just off each face. The lower white shape uses 29f instead of
                    // -16f.
                    k.Cube(color, 0f, 1.6f, -0.05f, 0.03f, 1.12f, 0.82f, -16f);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(white, s * 0.02f, 1.65f, -0.06f, 0.01f, 0.32f, 0.3f, -16f);
                      k.Cube(white, s * 0.02f, 1.47f, -0.1f, 0.01f, 0.2f, 0.2f, 29f);
                      k.Cube(color, s * 0.026f, 1.62f, -0.07f, 0.005f, 0.24f, 0.06f, -16f); }
                    return true;
                case "caravel/flag":
                    // Wooden pole. The white marks at ±0.012 lie just outside the 0.02-thick flag,
                    // so they show on both faces.
                    k.Cyl(GreyboxPalette.Wood, 0f, 3.2f, 0.55f, 0.04f, 0.2f, 0.04f);
                    k.Cube(color, 0f, 3.22f, 0.3f, 0.02f, 0.3f, 0.5f);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(white, s * 0.012f, 3.22f, 0.24f, 0.005f, 0.14f, 0.1f);
                      k.Cube(white, s * 0.012f, 3.22f, 0.36f, 0.005f, 0.14f, 0.1f); }
                    return true;
                case "speedboat/flag":
                    // The white stripe is 0.025 thick against the flag's 0.02, so it shows through
                    // on both faces.
                    k.Cyl(stone, 0f, 1.65f, -1.45f, 0.04f, 0.55f, 0.04f);
                    k.Cube(color, 0f, 2.0f, -1.45f - 0.24f, 0.02f, 0.32f, 0.48f);
                    k.Cube(white, 0f, 2.0f, -1.45f - 0.24f, 0.025f, 0.08f, 0.48f);
                    return true;
                case "speedboat/fog_horn":
                    // A stone post, then three cylinders with leading 90f placed 0.05, 0.21 and
                    // 0.24 forward. The dark 0.005 disc goes last, at the front of the flare.
                    k.Cyl(stone, 0.4f, 1.1f, 0.25f, 0.05f, 0.22f, 0.05f);
                    k.Cyl(color, 0.4f, 1.1f + 0.26f, 0.25f + 0.05f, 0.08f, 0.14f, 0.08f, 90f);
                    k.Cyl(color, 0.4f, 1.1f + 0.26f, 0.25f + 0.21f, 0.2f, 0.03f, 0.2f, 90f);
                    k.Cyl(dk, 0.4f, 1.1f + 0.26f, 0.25f + 0.24f, 0.14f, 0.005f, 0.14f, 90f);
                    return true;
                case "jet_ski/fog_lights":
                {
                    // Per side: a dark housing, then a glowing sphere 0.05 further forward.
                    Material b = _palette.Get(color, glow: true);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(dk, s * 0.2f, 0.78f, 1.08f, 0.18f, 0.14f, 0.08f);
                      k.Sphere(b, s * 0.2f, 0.78f, 1.08f + 0.05f, 0.14f, 0.11f, 0.05f); }
                    return true;
                }
                case "jetpack/folding_props":
                    // Per side: a stone arm, a dark hub at ±0.58, and two blades with 20f and 110f
                    // in the second trailing slot, so they sit 90 apart.
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(stone, s * 0.38f, 1.6f, -0.1f, 0.42f, 0.04f, 0.04f);
                      k.Cyl(dk, s * 0.58f, 1.65f, -0.1f, 0.07f, 0.05f, 0.07f);
                      for (int r = 0; r < 2; r++) k.Cube(color, s * 0.58f, 1.71f, -0.1f, 0.62f, 0.015f, 0.07f, 0f, r * 90f + 20f); }
                    return true;
                case "sledge/runners":
                    // The runners are 3.5 long, so they end at 1.75. The tip piece at 1.88 with
                    // -45f starts where they end.
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, s * 0.5f, 0.22f, 0f, 0.09f, 0.04f, 3.5f);
                      k.Cube(color, s * 0.5f, 0.38f, 1.88f, 0.09f, 0.04f, 0.5f, -45f); }
                    return true;
                case "submarine/fin":
                    // A flat plane at the rear, two fins with s * 25 in the second trailing slot,
                    // and two forward fins with s * -25 in the third, mirrored by side.
                    k.Cube(color, 0f, 0.95f, -2.15f, 1.4f, 0.05f, 0.45f);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, s * 0.5f, 0.95f, -2.3f, 0.5f, 0.05f, 0.3f, 0f, s * 25f);
                      k.Cube(color, s * 0.68f, 0.95f - 0.2f, 0.5f, 0.4f, 0.04f, 0.32f, 0f, 0f, s * -25f); }
                    return true;
                case "board/bindings":
                    // At ±0.22: a coloured base, a dark strap on top, and a coloured back plate
                    // 0.07 behind.
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(color, 0f, 0.2f, s * 0.22f, 0.24f, 0.06f, 0.15f);
                      k.Cube(dk, 0f, 0.245f, s * 0.22f, 0.26f, 0.02f, 0.05f);
                      k.Cube(color, 0f, 0.25f, s * 0.22f - 0.07f, 0.24f, 0.1f, 0.02f); }
                    return true;
                case "surfboard/handles":
                    // Two sides times three positions at z = -0.6, 0 and 0.6. Each bar gets two
                    // stand-offs at z ± 0.1.
                    for (int s = -1; s <= 1; s += 2)
                        for (int i = 0; i < 3; i++)
                        {
                            float z = -0.6f + i * 0.6f;
                            k.Cube(color, s * 0.31f, 0.53f, z, 0.03f, 0.03f, 0.22f);
                            for (int e = -1; e <= 1; e += 2) k.Cube(color, s * 0.29f, 0.51f, z + e * 0.1f, 0.05f, 0.03f, 0.03f);
                        }
                    return true;
                case "balance_rider/spring":
                    // Seven thin rings climb 0.06 each from 0.30 to 0.66 and shift 0.006 in the
                    // third number each step.
                    for (int i = 0; i < 7; i++)
                        k.Cyl(color, 0f, 0.30f + i * 0.06f, 0.12f + i * 0.006f, 0.16f, 0.012f, 0.16f);
                    return true;
                case "tram/viewing_car":
                    // A coloured floor at 2.6, a glass box, four corner posts at ±0.7 and ±0.55,
                    // and a roof at 3.18, the top of the 0.5 glass box centred at 2.9.
                    k.Cube(color, 0f, 2.6f, -1.3f, 1.5f, 0.1f, 1.2f);
                    k.Cube(_palette.Get(Glass, glow: false), 0f, 2.9f, -1.3f, 1.4f, 0.5f, 1.1f);
                    for (int s = -1; s <= 1; s += 2)
                        for (int e = -1; e <= 1; e += 2)
                            k.Cube(color, s * 0.7f, 2.9f, -1.3f + e * 0.55f, 0.05f, 0.5f, 0.05f);
                    k.Cube(color, 0f, 3.18f, -1.3f, 1.5f, 0.06f, 1.2f);
                    return true;
                case "rover/mesh_wheels":
                    // The inner loop uses e++, so e is -1, 0 and 1. That gives three wheels per
                    // side at -1.1, 0 and 1.1, six in all. Each has a rim, a dark disc and four
                    // spokes with trailing 0 to 135.
                    for (int s = -1; s <= 1; s += 2)
                        for (int e = -1; e <= 1; e++)
                        {
                            k.Cyl(color, s * 0.92f, 0.5f, e * 1.1f, 0.66f, 0.04f, 0.66f, 0f, 0f, 90f);
                            k.Cyl(dk, s * 0.95f, 0.5f, e * 1.1f, 0.5f, 0.02f, 0.5f, 0f, 0f, 90f);
                            for (int sp = 0; sp < 4; sp++)
                                k.Cube(color, s * 0.97f, 0.5f, e * 1.1f, 0.01f, 0.6f, 0.03f, sp * 45f);
                        }
                    return true;
                case "bus/school_sign":
                {
                    // One sign at each end (±1.96). A dark backing, then the coloured face pushed
                    // s * 0.006 outward so it faces away from the vehicle.
                    for (int s = -1; s <= 1; s += 2)
                    {
                        float sz = s * 1.96f;
                        k.Cube(dk, 0f, 2.1f, sz, 0.84f, 0.44f, 0.02f);
                        k.Cube(color, 0f, 2.1f, sz + s * 0.006f, 0.8f, 0.4f, 0.02f);
                        for (int e = -1; e <= 1; e += 2)
                        {
                            // Two dark sphere-and-bar pairs at ±0.1, set s * 0.015 further out
                            // than the face.
                            float ex = e * 0.10f;
                            k.Sphere(dk, ex, 2.22f, sz + s * 0.015f, 0.07f, 0.07f, 0.01f);
                            k.Cube(dk, ex, 2.08f, sz + s * 0.015f, 0.08f, 0.16f, 0.01f);
                        }
                    }
                    return true;
                }
                case "canoe/lanterns":
                {
                    Material m = _palette.Get(color, glow: true);
                    for (int s = -1; s <= 1; s += 2)
                    { k.Cube(dk, 0f, 1.1f, s * 1.0f, 0.04f, 0.7f, 0.04f);
                      k.Cube(dk, 0f, 1.1f + 0.37f, s * 1.0f, 0.2f, 0.03f, 0.2f);
                      k.Cube(m, 0f, 1.1f + 0.23f, s * 1.0f, 0.16f, 0.22f, 0.16f); }
                    k.Cube(dk, 0f, 1.1f + 0.32f, 0f, 0.01f, 0.01f, 2.0f);
                    for (int i = 0; i < 3; i++) k.Sphere(m, 0f, 1.1f + 0.23f, -0.5f + i * 0.5f, 0.1f, 0.13f, 0.1f);
                    return true;
                }
                case "hang_glider/tail":
                    // 6 面旗等间距沿尾梁排到末端，两色交替
                    for (int i = 0; i < 6; i++)
                    {
                        // Each step moves back 0.22 and drops 0.06, so i = 5 gives z = -2.15 and y
                        // = 1.44. The dark 0.24 piece centred 0.11 ahead spans to the previous
                        // flag. The flag tilt alternates +20 and -20.
                        float z = -1.05f - i * 0.22f;
                        float y = 1.74f - i * 0.06f;
                        k.Cube(dk, 0f, y + 0.03f, z + 0.11f, 0.01f, 0.01f, 0.24f, -15f);
                        k.Cube(i % 2 == 0 ? color : white, 0f, y, z, 0.18f, 0.02f, 0.08f, 0f, 0f, i % 2 == 0 ? 20f : -20f);
                    }
                    return true;
                case "studio_boat/camera_crane":
                    // A dark post, an arm with -15f, a dark head with a cylinder in front at 0.72,
                    // and a dark block at the other end of the arm at -1.05.
                    k.Cube(dk, 0.3f, 1.9f, -0.6f, 0.1f, 0.5f, 0.1f);
                    k.Cube(color, 0.3f, 2.2f, -0.25f, 0.07f, 0.07f, 1.7f, -15f);
                    k.Cube(dk, 0.3f, 2.38f, 0.55f, 0.2f, 0.16f, 0.28f);
                    k.Cyl(dk, 0.3f, 2.38f, 0.72f, 0.1f, 0.04f, 0.1f, 90f);
                    k.Cube(dk, 0.3f, 1.98f, -1.05f, 0.22f, 0.22f, 0.22f);
                    return true;
                case "felucca/new_sail":
                    // Sail and white stripe share 20f. The stripe's first number is 0.011 larger
                    // so it sits against one face.
                    k.Cube(color, 0.015f, 1.35f, -0.05f, 0.02f, 1.0f, 1.0f, 20f);
                    k.Cube(white, 0.026f, 1.35f, -0.05f, 0.005f, 0.12f, 1.0f, 20f);
                    return true;
            }
            // No recipe matched this key, so nothing was added to the Kit.
            return false;
        }
    }
}
