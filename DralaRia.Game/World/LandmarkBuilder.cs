using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the neighbourhood's landmark buildings from bevelled shapes: walls on a plinth with a base band,
    /// a cornice and corner posts, a gable or flat roof, a sign lit by little lamps, windows on every wall with
    /// awnings on the ground floor and flower boxes above, an optional panelled front door with lamps and
    /// planters, and roof equipment.
    ///
    /// Authored kit pieces replace the procedural door and windows where the project has them. Everything
    /// static in the details is combined into one mesh per building.
    /// </summary>
    public sealed class LandmarkBuilder
    {
        /// <summary>
        /// A small offset used to push faces just off the surface they rest on, and as a near-zero
        /// bevel on thin pieces.
        /// </summary>
        const float Skin = 0.02f;
        /// <summary>
        /// The luminance limit for sign lettering, applied in Readable.
        /// </summary>
        const float SignLetterLuminance = 0.3f;
        readonly GreyboxPalette _palette;
        readonly Font _signFont;

        public LandmarkBuilder(GreyboxPalette palette, Font signFont)
        {
            _palette = palette;
            _signFont = signFont;
        }

        public Transform Build(Transform parent, Vector3 position, Quaternion rotation, LandmarkStyle style, string signText)
        {
            var building = Shapes.Group(style.Name, parent, position, rotation).transform;
            var size = style.Size;
            // The walls are centred on the building origin, so the front face sits at half the
            // depth along +z.
            float front = size.z / 2f;

            var trim = _palette.Get(style.Trim);
            var trimDeep = _palette.Get(Color.Lerp(style.Trim, Color.black, 0.25f));

            Shapes.Bevel("Plinth", building, Vector3.zero, new Vector3(size.x + 1f, 0.3f, size.z + 1f), 0.12f,
                _palette.Get(Color.Lerp(style.Trim, Color.white, 0.65f)));

            Shapes.Bevel("Walls", building, new Vector3(0f, size.y / 2f, 0f), size, 0.3f, _palette.Get(style.Wall));

            Shapes.Bevel("BaseBand", building, new Vector3(0f, 0.35f, 0f),
                new Vector3(size.x + 0.24f, 0.7f, size.z + 0.24f), 0.15f, trimDeep, solid: false);
            Shapes.Bevel("Cornice", building, new Vector3(0f, size.y - 0.2f, 0f),
                new Vector3(size.x + 0.4f, 0.45f, size.z + 0.4f), 0.18f, trim, solid: false);

            // Clean corner posts standing proud of the wall, so the building reads as built rather than extruded.
            for (int cx = -1; cx <= 1; cx += 2)
            {
                for (int cz = -1; cz <= 1; cz += 2)
                {
                    Shapes.Bevel("Corner", building,
                        new Vector3(cx * (size.x / 2f - 0.25f), size.y / 2f, cz * (size.z / 2f - 0.25f)),
                        new Vector3(0.8f, size.y - 0.2f, 0.8f), 0.25f, trim, solid: false);
                }
            }

            Roof(building, style);

            // Sign first, so the windows can be seated clear of it.
            float signY = size.y - 1.4f;
            // Leaves at least a metre of wall at each side of the sign, and never makes it wider
            // than 8 m.
            float signWidth = Mathf.Min(size.x - 2f, 8f);
            // SignForward pushes the sign out from the front face.
            Sign(building, signText, new Vector3(0f, signY, front + style.SignForward), signWidth, style);

            var details = Shapes.Group("Details", building, Vector3.zero).transform;

            // WindowRows above zero overrides the default. Otherwise there is one row per full 3 m
            // of wall above the first metre, with at least one row. For a 10 m tall building:
            // floor(9 / 3) = 3 rows, at y 1.9, 4.9 and 7.9.
            int rows = style.WindowRows > 0 ? style.WindowRows : Mathf.Max(1, Mathf.FloorToInt((size.y - 1f) / 3f));
            var glass = style.Lit ? _palette.NightGlass : _palette.Get(new Color(0.24f, 0.26f, 0.34f));
            var frame = _palette.Get(GreyboxPalette.White);

            // Material roles handed to the ModelKit, so an authored door or window is tinted with this
            // building's own glass, frame and trim colours. With nothing authored, every call falls back
            // to the procedural shape.
            var kitRoles = new Dictionary<string, Material>
            {
                { "frame", frame }, { "glass", glass }, { "trim", trim }, { "wall", _palette.Get(style.Wall) },
                { "accent", _palette.Get(Color.Lerp(style.Accent, Color.black, 0.2f)) },
                { "roof", _palette.Get(style.Roof) },
            };

            // The door is built on the building itself, not under details.
            if (style.Door) Door(building, style, front, kitRoles);

            for (int row = 0; row < rows; row++)
            {
                float y = 1.9f + row * 3f;

                foreach (float x in Columns(size.x))
                {
                    // The ground row skips the 4.4 m band centred on the door, so no window or
                    // awning overlaps the door, its lamps or its canopy.
                    if (style.Door && row == 0 && Mathf.Abs(x) < 2.2f) continue;
                    // Skips any window within 1.5 m of the sign's height whose centre lies under
                    // the sign or within 0.9 m of its ends. signY and signWidth must be set before
                    // this loop runs.
                    if (Mathf.Abs(y - signY) < 1.5f && Mathf.Abs(x) < signWidth / 2f + 0.9f) continue;
                    // KeepClear is tested in wall coordinates, with x along the front and y as the
                    // row height.
                    if (style.KeepClear.Contains(new Vector2(x, y))) continue;

                    Window(details, new Vector3(x, y, front), Quaternion.identity, frame, glass, trim, kitRoles);

                    // The ground row gets awnings and the upper rows get flower boxes, never both.
                    // The seed mixes the row and column so neighbouring boxes start at different
                    // colours.
                    if (row == 0) Awning(details, new Vector3(x, y, front), style);
                    else FlowerBox(details, new Vector3(x, y, front), row * 7 + Mathf.RoundToInt(x));
                }

                // The back wall and the side walls, which would otherwise read as blank billboards.
                foreach (float z in Columns(size.x))
                {
                    Window(details, new Vector3(-z, y, -front), Quaternion.Euler(0, 180f, 0), frame, glass, trim, kitRoles);
                    // A different row multiplier from the front keeps the back's flower colours
                    // from matching the front's.
                    if (row > 0) FlowerBox(details, new Vector3(-z, y, -front), Quaternion.Euler(0, 180f, 0), row * 5 + Mathf.RoundToInt(z));
                }

                foreach (float z in Columns(size.z))
                {
                    // The side walls get windows only, with no awnings or flower boxes.
                    Window(details, new Vector3(size.x / 2f, y, z), Quaternion.Euler(0, 90f, 0), frame, glass, trim, kitRoles);
                    Window(details, new Vector3(-size.x / 2f, y, z), Quaternion.Euler(0, -90f, 0), frame, glass, trim, kitRoles);
                }
            }

            FrontDetails(details, style, front);
            RoofDetails(details, style);

            // Combining runs once every detail, including the front and roof pieces, has been
            // parented under details.
            Batching.Combine(details.gameObject);

            return building;
        }

        void Roof(Transform building, LandmarkStyle style)
        {
            var size = style.Size;
            var roof = _palette.Get(style.Roof);

            if (style.RoofShape == RoofShape.Gable)
            {
                // A cube turned 45 degrees about x has a diagonal of span * sqrt 2, which equals
                // size.z + 1.2. The roof therefore overhangs 0.6 m at front and back, and its
                // ridge sits (size.z + 1.2) / 2 above the wall top. For size.z = 10 that is a span
                // of about 7.92 and a ridge 5.6 m up.
                float span = (size.z + 1.2f) / Mathf.Sqrt(2f);
                Shapes.Bevel("Roof", building, new Vector3(0f, size.y, 0f),
                    new Vector3(size.x - 0.05f, span, span), 0.35f, roof, solid: true,
                    localRotation: Quaternion.Euler(45f, 0f, 0f));

                // Chimney above the ridge.
                Shapes.Bevel("Chimney", building, new Vector3(size.x * 0.3f, size.y + size.z * 0.4f, -size.z * 0.15f),
                    new Vector3(1f, 2.2f, 1f), 0.2f, _palette.Get(Color.Lerp(style.Trim, Color.black, 0.25f)));
                return;
            }

            Shapes.Bevel("Roof", building, new Vector3(0f, size.y + 0.35f, 0f),
                new Vector3(size.x + 1f, 0.7f, size.z + 1f), 0.3f, roof);
            Shapes.Bevel("RoofCap", building, new Vector3(0f, size.y + 0.85f, 0f),
                new Vector3(size.x * 0.55f, 0.5f, size.z * 0.55f), 0.2f,
                _palette.Get(Color.Lerp(style.Roof, Color.white, 0.2f)));
        }

        void Door(Transform building, LandmarkStyle style, float front, Dictionary<string, Material> roles)
        {
            var frame = _palette.Get(style.Accent);
            var t = Shapes.Group("FrontDoor", building, new Vector3(0f, 0f, front)).transform;

            // An authored door replaces the procedural one; without it the empty group is discarded.
            // The canopy is built either way.
            if (ModelKit.Place("bk_door", t, _palette, roles) != null)
            {
                Shapes.Bevel("Canopy", building, new Vector3(0f, 3.4f, front + 0.7f),
                    new Vector3(3.4f, 0.28f, 1.5f), 0.12f, frame);
                return;
            }
            // Unity's Destroy is deferred to the end of the frame, so the empty group still exists
            // for the rest of this build.
            UnityEngine.Object.Destroy(t.gameObject);

            Shapes.Bevel("DoorFrame", building, new Vector3(0f, 1.6f, front + Skin), new Vector3(2.5f, 3.2f, 0.3f),
                0.12f, _palette.Get(style.Trim), solid: false);
            Shapes.Bevel("Door", building, new Vector3(0f, 1.35f, front + 0.06f), new Vector3(1.8f, 2.7f, 0.3f),
                0.1f, _palette.Get(Color.Lerp(style.Accent, Color.black, 0.35f)), solid: false);
            Shapes.Visual(PrimitiveType.Sphere, "Knob", building, new Vector3(0.6f, 1.3f, front + 0.25f),
                Vector3.one * 0.18f, _palette.Get(new Color(1f, 0.85f, 0.35f)));
            Shapes.Bevel("Canopy", building, new Vector3(0f, 3.4f, front + 0.7f),
                new Vector3(3.4f, 0.28f, 1.5f), 0.12f, frame);
        }

        /// <summary>The colour for sign lettering, which must read as letterforms against the light board,
        /// so its luminance is capped. The panel beside it stays the style's own colour.</summary>
        static Color Readable(Color colour)
        {
            // Relative luminance using the Rec. 709 channel weights.
            float l = 0.2126f * colour.r + 0.7152f * colour.g + 0.0722f * colour.b;
            if (l <= SignLetterLuminance) return colour;
            // Scales all three channels equally, so the hue is kept and only the brightness drops
            // to the cap. Pure white (l = 1) becomes 0.3 grey. Alpha is left as it is.
            float s = SignLetterLuminance / l;
            return new Color(colour.r * s, colour.g * s, colour.b * s, colour.a);
        }

        void Sign(Transform building, string text, Vector3 position, float width, LandmarkStyle style)
        {
            Shapes.Bevel("SignBorder", building, position + new Vector3(0, 0, 0.04f),
                new Vector3(width + 0.4f, 1.7f, 0.3f), 0.3f, _palette.Get(style.Accent), solid: false);
            Shapes.Bevel("SignBoard", building, position + new Vector3(0, 0, 0.08f),
                new Vector3(width, 1.35f, 0.3f), 0.22f, _palette.Get(GreyboxPalette.White), solid: false);
            var letters = Readable(Color.Lerp(style.Trim, Color.black, 0.1f));
            // The extruded wordmark in the sign font.
            Shapes.ExtrudedLabel(text, building, position + new Vector3(0, 0, 0.37f), 1.0f, letters,
                Color.Lerp(letters, Color.black, 0.5f), 0.13f, _signFont, facesPositiveZ: true);

            // Lamp arms lighting the sign from above, their bulbs lit at night.
            float armY = position.y + 0.85f + 0.25f;
            var lampLit = _palette.NightLamp;
            var iron = _palette.Get(GreyboxPalette.Dark);
            for (int side = -1; side <= 1; side += 2)
            {
                // The two lamps sit at 30 percent of the board width either side of centre, so
                // they scale with the sign.
                float x = side * width * 0.3f;
                Shapes.Bevel("SignLampArm", building, new Vector3(x, armY, position.z + 0.35f),
                    new Vector3(0.08f, 0.08f, 0.6f), Skin, iron, solid: false);
                Shapes.Bevel("SignLampHead", building, new Vector3(x, armY - 0.06f, position.z + 0.68f),
                    new Vector3(0.36f, 0.14f, 0.22f), 0.04f, iron, solid: false);
                Shapes.Bevel("SignLampBulb", building, new Vector3(x, armY - 0.14f, position.z + 0.68f),
                    new Vector3(0.28f, 0.04f, 0.16f), 0.01f, lampLit, solid: false);
            }
        }

        void FlowerBox(Transform details, Vector3 window, int seed)
            => FlowerBox(details, window, Quaternion.identity, seed);

        void FlowerBox(Transform details, Vector3 window, Quaternion facing, int seed)
        {
            var t = Shapes.Group("FlowerBox", details, window, facing).transform;
            var localPos = new Vector3(0f, -0.95f, 0.32f);

            // Seated just below the window, against the wall.
            Shapes.Bevel("FlowerBox", t, localPos, new Vector3(1.5f, 0.28f, 0.34f), 0.05f,
                _palette.Get(new Color(0.7f, 0.42f, 0.24f)));

            // Plants along it, so the box reads as flowers rather than a redundant sill.
            var leaf = _palette.Get(new Color(0.30f, 0.66f, 0.30f));
            for (int i = 0; i < 5; i++)
            {
                float fx = -0.56f + i * 0.28f;
                Shapes.Visual(PrimitiveType.Sphere, "Leaves", t, localPos + new Vector3(fx, 0.17f, 0f),
                    new Vector3(0.3f, 0.2f, 0.26f), leaf);
                // C# % keeps the sign of the seed, and the seed goes negative on the left half of
                // the wall because RoundToInt(x) is negative there. Adding the length and taking
                // the modulo again keeps the index between 0 and Length - 1.
                var bloomTint = FlowerColours[((seed + i * 3) % FlowerColours.Length + FlowerColours.Length) % FlowerColours.Length];
                Shapes.Visual(PrimitiveType.Sphere, "Flower", t, localPos + new Vector3(fx + 0.05f, 0.28f, 0.05f),
                    Vector3.one * 0.13f, _palette.Get(bloomTint));
            }
        }

        void Awning(Transform details, Vector3 window, LandmarkStyle style)
        {
            // A striped awning tilted out over the window, with a scalloped edge, hidden when the camera comes close.
            var t = Shapes.Group("Awning", details, window + new Vector3(0f, 0.95f, 0.45f),
                Quaternion.Euler(25f, 0f, 0f)).transform;
            // Reach is the distance at which NearCameraHide hides the awning.
            t.gameObject.AddComponent<DralaRia.Game.Cameras.NearCameraHide>().Reach = 1.3f;
            var stripeA = _palette.Get(style.Accent);
            var stripeB = _palette.Get(GreyboxPalette.White);
            for (int i = 0; i < 5; i++)
            {
                // Five 0.36 m stripes cover 1.8 m centred on the window, alternating accent and
                // white starting with accent.
                Shapes.Visual(PrimitiveType.Cube, "Stripe", t, new Vector3(-0.72f + i * 0.36f, 0, 0),
                    new Vector3(0.36f, 0.05f, 0.9f), i % 2 == 0 ? stripeA : stripeB);
            }
            for (int i = 0; i < 5; i++)
            {
                // The scallops follow the same spacing and colour order, hanging at the outer edge
                // of the 0.9 m deep stripes.
                Shapes.Visual(PrimitiveType.Sphere, "Scallop", t, new Vector3(-0.72f + i * 0.36f, -0.06f, 0.44f),
                    new Vector3(0.34f, 0.18f, 0.06f), i % 2 == 0 ? stripeA : stripeB);
            }
        }

        /// <summary>
        /// Street-level furniture: the front door's lamps and pots, the hedges along the forecourt,
        /// and the drainpipes down the corners. The hedges stay clear of the door and of kept-clear areas.
        /// </summary>
        void FrontDetails(Transform details, LandmarkStyle style, float front)
        {
            var size = style.Size;
            var dark = _palette.Get(GreyboxPalette.Dark);
            var leaf = _palette.Get(new Color(0.28f, 0.62f, 0.30f));

            if (style.Door)
            {
                var lampLit = _palette.NightLamp;
                var pot = _palette.Get(new Color(0.78f, 0.4f, 0.25f));

                // Two wall lamps either side of the door, their brackets reaching out from the wall.
                for (int side = -1; side <= 1; side += 2)
                {
                    // 1.65 m puts the lamps inside the 2.2 m door gap that windows already keep
                    // clear.
                    float lx = side * 1.65f;
                    Shapes.Bevel("LampBracket", details, new Vector3(lx, 2.55f, front + 0.12f),
                        new Vector3(0.12f, 0.12f, 0.24f), 0.03f, dark, solid: false);
                    Shapes.Bevel("LampCap", details, new Vector3(lx, 2.78f, front + 0.27f),
                        new Vector3(0.3f, 0.06f, 0.3f), Skin, dark, solid: false);
                    Shapes.Visual(PrimitiveType.Sphere, "LampGlobe", details, new Vector3(lx, 2.6f, front + 0.27f),
                        new Vector3(0.24f, 0.3f, 0.24f), lampLit);

                    // Pot flanking the door either side, with a shrub filling it.
                    Shapes.Visual(PrimitiveType.Cylinder, "Pot", details, new Vector3(side * 1.75f, 0.4f, front + 0.5f),
                        new Vector3(0.42f, 0.25f, 0.42f), pot);
                    Shapes.Visual(PrimitiveType.Sphere, "Shrub", details, new Vector3(side * 1.75f, 0.9f, front + 0.5f),
                        new Vector3(0.55f, 0.6f, 0.55f), leaf);
                }
            }

            // Low hedges along the forecourt, kept off the door line so the entrance stays readable.
            for (int side = -1; side <= 1 && style.Door; side += 2)
            {
                // Hedges run 0.75 m apart from 2.4 m out, just past the pots at 1.75, to 1.1 m
                // short of the corner. On narrow buildings the range can be empty.
                for (float x = 2.4f; x < size.x / 2f - 1.1f; x += 0.75f)
                {
                    // Hedges are tested against KeepClear at a fixed height of 0.5, so only a
                    // clear zone covering the ground row stops them.
                    if (style.KeepClear.Contains(new Vector2(side * x, 0.5f))) continue;
                    Shapes.Visual(PrimitiveType.Sphere, "Hedge", details, new Vector3(side * x, 0.42f, front + 0.38f),
                        new Vector3(0.8f, 0.62f, 0.55f), leaf);
                }
            }

            // Drainpipes running the full height of the corners.
            var pipe = _palette.Get(Color.Lerp(style.Trim, Color.black, 0.15f));
            for (int side = -1; side <= 1; side += 2)
            {
                // The pipe stands 0.14 m outside the side wall and 1.1 m back from the front
                // corner.
                float x = side * (size.x / 2f + 0.14f);
                float z = front - 1.1f;
                // Unity's cylinder primitive is 2 units tall, so a y scale of half the height
                // spans from the ground up to size.y - 0.4.
                Shapes.Visual(PrimitiveType.Cylinder, "Drainpipe", details, new Vector3(x, (size.y - 0.4f) / 2f, z),
                    new Vector3(0.14f, (size.y - 0.4f) / 2f, 0.14f), pipe);
                Shapes.Bevel("Hopper", details, new Vector3(x, size.y - 0.5f, z),
                    new Vector3(0.28f, 0.28f, 0.28f), 0.04f, pipe, solid: false);
            }
        }

        /// <summary>Placeholder roof equipment so the silhouette does not read as empty.</summary>
        void RoofDetails(Transform details, LandmarkStyle style)
        {
            var size = style.Size;
            if (style.RoofShape == RoofShape.Gable)
            {
                // A plain ridge cap along the apex, so the gable reads as a roof rather than two faces.
                float ridge = size.y + (size.z + 1.2f) / 2f - 0.05f;
                Shapes.Bevel("RidgeCap", details, new Vector3(0, ridge, 0), new Vector3(size.x - 0.2f, 0.22f, 0.36f),
                    0.08f, _palette.Get(Color.Lerp(style.Roof, Color.black, 0.25f)), solid: false);
                return;
            }

            // The top of the flat roof slab, which stands 0.7 m above the walls.
            float topY = size.y + 0.7f;
            var unit = _palette.Get(new Color(0.8f, 0.83f, 0.88f));
            var vent = _palette.Get(new Color(0.45f, 0.48f, 0.55f));

            for (int side = -1; side <= 1; side += 2)
            {
                // The units sit 1.3 m in from each side and 1.2 m in from the back edge, away from
                // the sign at the front.
                var pos = new Vector3(side * (size.x / 2f - 1.3f), topY + 0.35f, -size.z / 2f + 1.2f);
                Shapes.Bevel("AirCon", details, pos, new Vector3(1.1f, 0.7f, 0.8f), 0.08f, unit, solid: false);
                Shapes.Visual(PrimitiveType.Cylinder, "Fan", details, pos + new Vector3(0, 0.36f, 0),
                    new Vector3(0.6f, Skin, 0.6f), vent);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Vent", details,
                new Vector3(size.x / 2f - 2.6f, topY + 0.4f, -size.z / 2f + 0.9f),
                new Vector3(0.22f, 0.4f, 0.22f), vent);
            Shapes.Visual(PrimitiveType.Cylinder, "VentCap", details,
                new Vector3(size.x / 2f - 2.6f, topY + 0.85f, -size.z / 2f + 0.9f),
                new Vector3(0.36f, 0.05f, 0.36f), vent);
        }

        void Window(Transform building, Vector3 wallPoint, Quaternion facing,
            Material frame, Material glass, Material sill, Dictionary<string, Material> roles)
        {
            var t = Shapes.Group("Window", building, wallPoint, facing).transform;

            // An authored window, when the project has one, replaces the procedural pane entirely.
            if (ModelKit.Place("bk_window", t, _palette, roles) != null) return;

            // The frame stands Skin proud of the wall. The glass sits a little deeper, so the
            // frame reads as a border around it.
            Shapes.Bevel("Frame", t, new Vector3(0f, 0f, Skin), new Vector3(1.5f, 1.4f, 0.2f),
                0.1f, frame, solid: false);
            Shapes.Bevel("Glass", t, new Vector3(0f, 0f, 0.05f), new Vector3(1.15f, 1.05f, 0.2f),
                0.08f, glass, solid: false);
            // The sill takes the trim material passed in and hangs below the frame, 0.78 m down
            // from the window centre.
            Shapes.Bevel("Sill", t, new Vector3(0f, -0.78f, 0.12f), new Vector3(1.8f, 0.16f, 0.4f),
                0.06f, sill, solid: false);
        }

        static readonly Color[] FlowerColours =
        {
            new Color(1f, 0.35f, 0.45f), new Color(1f, 0.85f, 0.2f),
            new Color(0.65f, 0.45f, 1f), new Color(1f, 0.55f, 0.15f), GreyboxPalette.White,
        };

        /// <summary>Window centres spread evenly along a wall, about 2.8 metres apart or more.</summary>
        static float[] Columns(float length)
        {
            // Window count is the number of whole 2.8 m bays in the wall less 0.8 m kept clear at
            // each end, never fewer than one. For a 10 m wall: floor(8.4 / 2.8) = 3 bays of 2.8 m,
            // giving centres at -2.8, 0 and 2.8.
            int count = Mathf.Max(1, Mathf.FloorToInt((length - 1.6f) / 2.8f));
            float start = -length / 2f + 0.8f;
            float step = (length - 1.6f) / count;
            var xs = new float[count];
            // Each centre sits in the middle of its bay. With a single bay the start and the half
            // step cancel out, so the one window always lands at 0, even on walls shorter than 1.6
            // m.
            for (int i = 0; i < count; i++) xs[i] = start + step * (i + 0.5f);
            return xs;
        }
    }
}
