/*
 * Builds the greybox body of a boat, aircraft or personal flyer from primitive parts. The result
 * depends on a kind string and a base colour. TrailerLoadChapter4 reads a few shared palette
 * tones, picks a recipe by exact kind match, and issues a fixed sequence of Solid, Cube, Sphere
 * and Cyl calls on the supplied Kit. Most recipes mirror parts across the centre line with the s =
 * -1, +1 loop. Every recipe returns true, and an unknown kind returns false without touching the
 * Kit.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Procedural builders for synced vehicles and aircraft (greybox style).</summary>
    public sealed partial class VehicleBuilder
    {
        /// <summary>
        /// Returns true after adding parts for a recognised kind and false otherwise. The
        /// comparison is an ordinal, case-sensitive string switch, so a null or differently cased
        /// kind falls through to false. Each kind except wingsuit passes at least one part through
        /// k.Solid with an explicit PrimitiveType. Every other part uses the Cube, Sphere and Cyl
        /// shorthands.
        /// </summary>
        private bool TrailerLoadChapter4(Kit k, string kind, Color color)
        {
            var dark = GreyboxPalette.Dark;
            var white = GreyboxPalette.White;
            var steel = GreyboxPalette.Stone;
            // Lerp at 0.5 takes the midpoint between the base colour and white, so a base of (1,
            // 0, 0) gives (1, 0.5, 0.5). Several kinds use this lighter tint for accents, sails
            // and wings so they track the vehicle colour.
            Color glassBright = Color.Lerp(color, Color.white, 0.5f);
            switch (kind)
            {
                case "speedboat":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.65f, -0.1f, 1.1f, 0.45f, 2.6f);
                    // A bow block turned 45 degrees about y presents a corner forward. Its 0.78
                    // side gives a diagonal of about 1.10, which matches the 1.1 hull width, so
                    // the point blends into the hull sides. river_boat and sail_dinghy use the
                    // same rule, for example 0.64 times root two is about 0.9.
                    k.Cube(color, 0f, 0.67f, 1.3f, 0.78f, 0.42f, 0.78f, ry: 45f);
                    k.Cube(white, 0f, 0.6f, -0.1f, 1.11f, 0.08f, 2.6f);
                    k.Cube(_palette.Get(Glass), 0f, 1.05f, 0.45f, 0.9f, 0.3f, 0.05f, rx: -30f);
                    // The loop runs only for s = -1 and s = 1, so s * 0.25 places two seats at x =
                    // -0.25 and x = 0.25. The same pattern produces mirrored pairs throughout the
                    // method.
                    for (int s = -1; s <= 1; s += 2) k.Cube(dark, s * 0.25f, 0.98f, -0.05f, 0.36f, 0.16f, 0.4f);
                    k.Cube(dark, 0f, 0.98f, -0.8f, 0.9f, 0.16f, 0.4f);
                    k.Cube(dark, 0f, 1f, -1.5f, 0.32f, 0.4f, 0.3f);
                    k.Cube(steel, 0f, 0.55f, -1.55f, 0.08f, 0.6f, 0.1f);
                    return true;
                case "studio_boat":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.6f, 0f, 1.2f, 0.4f, 2.8f);
                    k.Cube(GreyboxPalette.Wood, 0f, 0.81f, 0f, 1.1f, 0.03f, 2.7f);          // open deck
                    k.Cube(white, 0f, 1.2f, -0.4f, 1f, 0.75f, 1.4f);                        // cabin
                    k.Cube(color, 0f, 1.62f, -0.4f, 1.12f, 0.08f, 1.55f);                   // roof
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Side windows sit at x = ±0.505, just outside the cabin's half-width of
                        // 0.5, so they show on its surface.
                        k.Cube(_palette.Get(Glass), s * 0.505f, 1.25f, -0.4f, 0.01f, 0.4f, 1f);
                        // The ball colour array is rebuilt on each pass of the side loop. Both
                        // sides get the same three colours, in the same order from bow to stern.
                        var ball = new Color[] {new Color(1f, 0.3f, 0.3f), new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.6f, 1f)};
                        // The z offset of -0.85 + n * 0.4 spaces the three flattened discs at
                        // -0.85, -0.45 and -0.05 along each side.
                        for (int n = 0; n < 3; n++) k.Sphere(ball[n], s * 0.51f, 0.95f, -0.85f + n * 0.4f, 0.01f, 0.14f, 0.2f);
                    }
                    // The two legs lean at -12 and +12 degrees from z = 0.85 and z = 0.65, so they
                    // form an A-frame. The canvas below reuses the -12 tilt of the front leg.
                    k.Cube(GreyboxPalette.Wood, 0f, 1.25f, 0.85f, 0.05f, 0.85f, 0.05f, rx: -12f);   // easel legs
                    k.Cube(GreyboxPalette.Wood, 0f, 1.25f, 0.65f, 0.05f, 0.85f, 0.05f, rx: 12f);
                    k.Cube(white, 0f, 1.45f, 0.8f, 0.5f, 0.38f, 0.03f, rx: -12f);                 // canvas
                    k.Sphere(glassBright, 0.08f, 1.47f, 0.82f, 0.18f, 0.18f, 0.01f);
                    return true;
                case "river_boat":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.6f, 0f, 1.1f, 0.4f, 2.8f);
                    k.Cube(color, 0f, 0.62f, 1.45f, 0.78f, 0.38f, 0.6f, ry: 45f);
                    k.Cube(white, 0f, 1.1f, -0.15f, 0.95f, 0.6f, 2.1f);                     // cabin box
                    for (int s = -1; s <= 1; s += 2)
                        for (int n = 0; n < 5; n++) k.Cube(_palette.Get(Glass), s * 0.48f, 1.15f, -1f + n * 0.42f, 0.01f, 0.25f, 0.3f);
                    k.Cube(dark, 0f, 1.42f, -0.15f, 1f, 0.05f, 2.15f);                      // cabin roof ledge
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(steel, s * 0.48f, 1.6f, -0.15f, 0.03f, 0.03f, 2.1f);          // roof rails
                    // There are four rail posts per side, at z = -1.15, -0.49, 0.17 and 0.83, for
                    // eight in total. Their 0.18 height centred at 1.52 spans from the roof ledge
                    // up to the rails at 1.6.
                    for (int n = 0; n < 4; n++)
                        for (int s = -1; s <= 1; s += 2)
                            k.Cube(steel, s * 0.48f, 1.52f, -1.15f + n * 0.66f, 0.03f, 0.18f, 0.03f);
                    k.Cube(new Color(1f, 0.85f, 0.2f), 0f, 0.84f, 0f, 1.12f, 0.06f, 2.8f);  // hull stripe
                    return true;
                case "windsurf":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.46f, -0.1f, 0.62f, 0.08f, 2.3f);
                    // A sphere with the same width and thickness as the board continues it forward
                    // into a rounded nose.
                    k.Sphere(color, 0f, 0.46f, 1.05f, 0.62f, 0.08f, 0.7f);
                    k.Cube(white, 0f, 0.505f, -0.1f, 0.05f, 0.01f, 2.2f);                   // deck stripe
                    // The mast, the sail and the sail stripe share the -8 degree x tilt so that
                    // they lean together.
                    k.Cyl(steel, 0f, 1.6f, 0.2f, 0.05f, 1.1f, 0.05f, rx: -8f);            // mast
                    k.Cube(dark, 0f, 1.35f, -0.25f, 0.05f, 0.05f, 1.1f);
                    k.Cube(glassBright, 0f, 1.75f, -0.15f, 0.02f, 1.6f, 0.75f, rx: -8f);
                    k.Cube(color, 0f, 1.75f, -0.15f, 0.025f, 0.25f, 0.76f, rx: -8f);      // sail stripe
                    return true;
                case "sail_dinghy":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.6f, -0.1f, 0.9f, 0.36f, 2.3f);
                    k.Cube(color, 0f, 0.62f, 1.1f, 0.64f, 0.34f, 0.64f, ry: 45f);
                    k.Cube(white, 0f, 0.79f, -0.1f, 0.8f, 0.02f, 2.1f);                     // deck
                    k.Cyl(steel, 0f, 1.7f, 0.4f, 0.06f, 0.95f, 0.06f);                       // mast
                    k.Cube(steel, 0f, 0.95f, -0.2f, 0.05f, 0.05f, 1.2f);                    // boom
                    k.Cube(Sailcloth, 0f, 1.6f, -0.05f, 0.02f, 1.1f, 0.8f, rx: -16f);
                    k.Cube(dark, 0f, 0.5f, -1.3f, 0.04f, 0.4f, 0.2f);                        // rudder
                    return true;
                case "catamaran":
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Each hull is a separate Solid at x = ±0.75. The nose sphere is pushed to
                        // z = 1.2, past the hull end at 1.2, so it rounds the bow.
                        k.Solid(PrimitiveType.Cube, color, s * 0.75f, 0.6f, -0.1f, 0.36f, 0.34f, 2.6f);
                        k.Sphere(color, s * 0.75f, 0.6f, 1.2f, 0.36f, 0.34f, 0.5f);
                    }
                    k.Cube(dark, 0f, 0.78f, -0.1f, 1.2f, 0.02f, 1.6f);                       // trampoline
                    // The two cross beams sit at z = -0.9 and z = 0.7. Their 1.85 width reaches
                    // about 0.925 each side, which covers the hulls' outer edges at 0.75 + 0.18 =
                    // 0.93.
                    for (int s = -1; s <= 1; s += 2) k.Cube(steel, 0f, 0.8f, -0.1f + s * 0.8f, 1.85f, 0.06f, 0.08f);
                    k.Cyl(steel, 0f, 2f, 0.4f, 0.07f, 1.2f, 0.07f);                          // tall mast
                    k.Cube(steel, 0f, 0.95f, -0.25f, 0.05f, 0.05f, 1.3f);
                    k.Cube(Sailcloth, 0f, 1.85f, 0f, 0.02f, 1.5f, 0.85f, rx: -16f);
                    k.Cube(glassBright, 0.02f, 1.85f, 0f, 0.01f, 0.2f, 0.86f, rx: -16f);  // sail panel line
                    return true;
                case "glider":
                    k.Solid(PrimitiveType.Cube, white, 0f, 0.75f, 0f, 0.4f, 0.45f, 2.6f);   // fuselage
                    k.Sphere(white, 0f, 0.75f, 1.3f, 0.4f, 0.45f, 0.7f);                     // nose
                    k.Sphere(_palette.Get(Glass), 0f, 0.95f, 0.75f, 0.32f, 0.3f, 0.8f);       // canopy
                    k.Cube(white, 0f, 1.25f, -1.2f, 0.05f, 0.6f, 0.4f);                      // fin
                    k.Cube(color, 0f, 1.5f, -1.25f, 0.9f, 0.04f, 0.28f);                     // tailplane
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Mirrored pieces at x = ±0.75 each carry a colour band at the front, z =
                        // 1.3, and a wooden block lower down at y = 0.55.
                        k.Cube(white, s * 0.75f, 0.9f, 0f, 0.08f, 0.5f, 2.8f);
                        k.Cube(color, s * 0.75f, 0.9f, 1.3f, 0.09f, 0.5f, 0.2f);
                        k.Cube(GreyboxPalette.Wood, s * 0.75f, 0.55f, 0f, 0.3f, 0.2f, 0.15f);
                    }
                    return true;
                case "light_plane":
                case "seaplane":
                    // The two plane kinds share one recipe. A seaplane lifts the whole body by
                    // 0.1, with y0 at 0.95 instead of 0.85, to clear its floats, and it moves the
                    // wing from y0 + 0.1 up to y0 + 0.72.
                    bool sea = kind == "seaplane";
                    float y0 = sea ? 0.95f : 0.85f;
                    k.Solid(PrimitiveType.Cube, color, 0f, y0 + 0.3f, 0.1f, 0.55f, 0.55f, 1.6f);
                    k.Cube(color, 0f, y0 + 0.35f, -0.9f, 0.35f, 0.35f, 0.9f, rx: 8f);
                    k.Cube(_palette.Get(Glass), 0f, y0 + 0.6f, 0.35f, 0.5f, 0.24f, 0.5f);
                    k.Cube(white, 0f, sea ? y0 + 0.72f : y0 + 0.1f, 0.3f, 2.6f, 0.06f, 0.55f);  // wing
                    for (int s = -1; s <= 1; s += 2)
                        k.Cube(color, s * 1.2f, sea ? y0 + 0.75f : y0 + 0.13f, 0.3f, 0.2f, 0.01f, 0.56f);
                    k.Cube(white, 0f, y0 + 0.4f, -1.3f, 1f, 0.04f, 0.35f);                      // tailplane
                    k.Cube(color, 0f, y0 + 0.65f, -1.3f, 0.04f, 0.5f, 0.35f);                   // fin
                    k.Cyl(dark, 0f, y0 + 0.3f, 0.95f, 0.16f, 0.06f, 0.16f, rx: 90f);         // propeller
                    k.Cube(dark, 0f, y0 + 0.3f, 1f, 0.08f, 0.9f, 0.04f);
                    if (sea)
                    {
                        for (int s = -1; s <= 1; s += 2)
                        {
                            // The floats use absolute heights rather than y0, since the body is
                            // already raised for the seaplane. The struts' z rotation flips sign
                            // with s, so the left and right pairs lean in mirror image.
                            k.Cube(white, s * 0.45f, 0.55f, 0.1f, 0.24f, 0.22f, 2.2f);
                            k.Cube(steel, s * 0.3f, 0.78f, 0.4f, 0.04f, 0.35f, 0.04f, 0f, 0f, s * 30f);   // float struts
                            k.Cube(steel, s * 0.3f, 0.78f, -0.3f, 0.04f, 0.35f, 0.04f, 0f, 0f, s * 30f);
                        }
                    }
                    else
                    {
                        for (int s = -1; s <= 1; s += 2)
                        {
                            k.Cube(steel, s * 0.35f, 0.65f, 0.3f, 0.04f, 0.4f, 0.04f, 0f, 0f, s * 25f);   // gear struts
                            // Each wheel is a cylinder rotated 90 degrees about z so it stands on
                            // edge, one per side at x = ±0.45.
                            k.Cyl(dark, s * 0.45f, 0.52f, 0.3f, 0.24f, 0.05f, 0.24f, 0f, 0f, 90f);        // wheels
                        }
                    }
                    return true;
                case "helicopter":
                    k.Solid(PrimitiveType.Sphere, color, 0f, 1f, 0.4f, 1.1f, 1f, 1.4f);                  // cabin
                    k.Sphere(_palette.Get(Glass), 0f, 1.1f, 0.85f, 0.8f, 0.6f, 0.6f);                   // cockpit glass
                    k.Cube(color, 0f, 1.1f, -0.75f, 0.2f, 0.2f, 1.4f);                                  // tail boom
                    k.Cube(color, 0f, 1.35f, -1.4f, 0.05f, 0.45f, 0.3f);                                // fin
                    k.Cyl(dark, 0.06f, 1.35f, -1.4f, 0.45f, 0.02f, 0.06f, 0f, 0f, 90f);                 // tail rotor
                    k.Cyl(dark, 0f, 1.58f, 0.35f, 0.12f, 0.1f, 0.12f);                                  // rotor hub
                    // Two flat crossed blades, 3 long in z and 2.4 long in x, share the hub height
                    // of 1.68 and form a plus-shaped rotor.
                    k.Cube(dark, 0f, 1.68f, 0.35f, 0.12f, 0.02f, 3f);                                   // rotor blades
                    k.Cube(dark, 0f, 1.68f, 0.35f, 2.4f, 0.02f, 0.12f);
                    for (int s = -1; s <= 1; s += 2)
                    {
                        k.Cube(steel, s * 0.45f, 0.48f, 0.4f, 0.06f, 0.06f, 1.5f);                      // skids
                        k.Cube(steel, s * 0.35f, 0.6f, 0.4f, 0.04f, 0.25f, 0.04f, 0f, 0f, s * 20f);     // skid strut
                    }
                    return true;
                case "jetpack":
                    k.Cube(steel, 0f, 0.5f, 0f, 0.7f, 0.2f, 0.7f);                          // canister
                    k.Cube(steel, 0f, 1f, -0.25f, 0.06f, 0.9f, 0.06f);                       // handle
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Each tank is a Solid cylinder capped by a sphere of the same 0.26 width.
                        // A nozzle sits under each tank at y 0.74.
                        k.Solid(PrimitiveType.Cylinder, color, s * 0.17f, 1.15f, -0.1f, 0.26f, 0.35f, 0.26f);   // tanks
                        k.Sphere(color, s * 0.17f, 1.5f, -0.1f, 0.26f, 0.2f, 0.26f);
                        k.Cyl(dark, s * 0.17f, 0.74f, -0.1f, 0.18f, 0.08f, 0.18f);          // nozzles
                        k.Cube(dark, s * 0.12f, 1.2f, 0.06f, 0.06f, 0.6f, 0.03f);            // straps
                    }
                    k.Cube(glassBright, 0f, 1.2f, -0.1f, 0.12f, 0.5f, 0.2f);
                    k.Cube(dark, 0f, 1.05f, 0.06f, 0.5f, 0.06f, 0.03f);
                    return true;
                case "balloon":
                    k.Solid(PrimitiveType.Cube, GreyboxPalette.Wood, 0f, 0.8f, 0.7f, 0.9f, 0.8f, 0.9f);
                    k.Cube(new Color(0.55f, 0.33f, 0.16f), 0f, 1.2f, 0.7f, 0.95f, 0.06f, 0.95f);
                    for (int s = -1; s <= 1; s += 2)
                        for (int n = -1; n <= 1; n += 2)
                            k.Cube(steel, s * 0.4f, 1.55f, 0.7f + n * 0.4f, 0.03f, 0.7f, 0.03f);
                    k.Cube(steel, 0f, 1.9f, 0.7f, 0.5f, 0.2f, 0.5f);
                    // The burner colour comes through the palette with glow enabled, unlike the
                    // other parts, which use plain colours or Glass.
                    k.Cyl(_palette.Get(new Color(1f, 0.6f, 0.2f), glow: true), 0f, 1.78f, 0.7f, 0.16f, 0.04f, 0.16f);
                    var bday = new Color[] {color, new Color(1f, 0.85f, 0.2f), glassBright, new Color(0.3f, 0.6f, 1f)};
                    // Four stacked layers rise by 0.18 each, at y = 0.6, 0.78, 0.96 and 1.14. They
                    // shrink by 0.12 each time, from 1 to 0.64 wide and from 1.3 to 0.94 deep. All
                    // of them sit at z = -0.65, in front of the basket at 0.7.
                    for (int n = 0; n < 4; n++) k.Sphere(bday[n], 0f, 0.6f + n * 0.18f, -0.65f, 1f - n * 0.12f, 0.24f, 1.3f - n * 0.12f);
                    return true;
                case "wingsuit":
                    k.Cube(GreyboxPalette.Wood, 0f, 0.45f, 0f, 1.9f, 0.06f, 2f);             // deck board
                    k.Cube(color, 0f, 0.52f, 0.1f, 0.34f, 0.08f, 0.8f);                      // body
                    k.Sphere(dark, 0f, 0.56f, 0.7f, 0.26f, 0.12f, 0.3f);                       // head
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // The y rotation of s * -10 sweeps each wing panel and its wingtip in
                        // mirror image. The tips at x = ±0.86 follow the same sweep so they stay
                        // aligned with the panels.
                        k.Cube(color, s * 0.5f, 0.5f, 0.25f, 0.7f, 0.03f, 0.55f, ry: s * -10f);
                        k.Cube(glassBright, s * 0.86f, 0.51f, 0.38f, 0.1f, 0.03f, 0.4f, ry: s * -10f); // wingtip
                        k.Cube(color, s * 0.12f, 0.52f, -0.55f, 0.12f, 0.08f, 0.6f);            // leg
                    }
                    k.Cube(color, 0f, 0.5f, -0.55f, 0.36f, 0.03f, 0.55f);                      // tail
                    return true;
                case "biplane":
                    k.Solid(PrimitiveType.Cube, color, 0f, 1.05f, 0.1f, 0.5f, 0.5f, 1.6f);
                    k.Cube(color, 0f, 1.1f, -0.9f, 0.3f, 0.3f, 0.9f, rx: 8f);
                    k.Cube(dark, 0f, 1.33f, -0.1f, 0.32f, 0.06f, 0.36f);                         // cockpit
                    // The two wing layers sit at y = 0.95 and y = 1.6.
                    for (int n = 0; n < 2; n++) k.Cube(glassBright, 0f, 0.95f + n * 0.65f, 0.4f, 2.6f, 0.05f, 0.5f);  // wings
                    for (int s = -1; s <= 1; s += 2)
                        for (int n = -1; n <= 1; n += 2)
                            k.Cube(GreyboxPalette.Wood, s * 0.9f, 1.27f, 0.4f + n * 0.18f, 0.03f, 0.62f, 0.03f);  // struts
                    k.Cube(glassBright, 0f, 1.15f, -1.3f, 0.9f, 0.04f, 0.3f);                    // tailplane
                    k.Cube(color, 0f, 1.38f, -1.3f, 0.04f, 0.45f, 0.3f);                         // fin
                    k.Cyl(dark, 0f, 1.05f, 0.95f, 0.16f, 0.06f, 0.16f, rx: 90f);
                    k.Cube(GreyboxPalette.Wood, 0f, 1.05f, 1f, 0.08f, 0.9f, 0.04f);
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // The landing gear mirrors the light-plane pattern, with struts tilted s *
                        // 25 and on-edge wheels at x = ±0.42. It sits slightly further out and
                        // uses larger 0.32 wheels.
                        k.Cube(steel, s * 0.3f, 0.7f, 0.4f, 0.04f, 0.4f, 0.04f, 0f, 0f, s * 25f);
                        k.Cyl(dark, s * 0.42f, 0.58f, 0.4f, 0.32f, 0.05f, 0.32f, 0f, 0f, 90f);
                    }
                    return true;
            }
            // Reached only when no case matched, before any part has been added.
            return false;
        }
    }
}
