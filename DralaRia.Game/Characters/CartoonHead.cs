/*
 * Builds a cartoon head out of Unity primitive meshes: a sphere skull, with eye, brow, cheek, nose
 * and mouth pieces parented under a separate face group. Every offset and size is tuned for a
 * skull of DesignRadius and multiplied by k = radius / DesignRadius, so faces on skulls of any
 * size keep the same proportions. Each feature position comes from OnSurface, which lifts a
 * front-facing x, y point onto the skull's +z hemisphere. Feature variants are chosen by plain
 * strings from FaceStyle. An unrecognised string falls to each switch's default, which still draws
 * a cheek or a smile but draws no nose.
 */
using DralaRia.Game.World;
using UnityEngine;
using static DralaRia.Game.World.Shapes;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// The shared face of every character: one smooth skull that reads the same front
    /// or back, with eye discs, a crescent brow and a curved smile laid on the surface.
    /// </summary>
    public static class CartoonHead
    {
        static readonly Color Cheeks = new Color(1f, .55f, .55f, 1);
        static readonly Color Blush = new Color(1f, .42f, .5f, 1);
        static readonly Color Tongue = new Color(1f, .45f, .55f, 1);
        /// <summary>
        /// Skull radius the feature offsets are tuned for. At this radius k is 1, and a skull of
        /// .62 gives k = 2, which doubles every offset and size.
        /// </summary>
        const float DesignRadius = .31f;
        /// <summary>
        /// Brow height in design units; Brow multiplies it by k like every other offset.
        /// </summary>
        public const float BrowY = .135f;

        public static Transform Create(Transform parent, Vector3 centre, float radius, Material skin,
            GreyboxPalette palette, bool cheeks = true, FaceStyle style = null)
        {
            Transform head = Group("HeadShape", parent, centre).transform;
            Visual(PrimitiveType.Sphere, "Skull", head, Vector3.zero, Vector3.one * radius * 2, skin);
            Transform face = Group("Face", head).transform;
            // With no style passed, the cheeks flag picks between the default rosy cheek and none.
            // When a style is passed, the flag is ignored.
            style ??= new FaceStyle { Cheeks = cheeks ? "rosy" : "none" };
            BuildFace(face, radius, palette, style);
            return head;
        }

        /// <summary>Eyes, brows and cheeks form as one facial unit, and scale with the skull.</summary>
        public static void BuildFace(Transform face, float radius, GreyboxPalette palette, FaceStyle style)
        {
            float k = radius / DesignRadius;
            Material white = palette.Get(GreyboxPalette.White);
            Material dark = palette.Get(GreyboxPalette.Dark);
            Material skin = palette.Get(style.Skin);
            // Runs once with side -1 and once with side +1, mirroring each paired feature across x
            // = 0.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 at = OnSurface(radius, side * .11f * k, .03f * k, -.01f * k);
                // A wink draws a happy arch on the +1 side and a round eye on the -1 side. Every
                // other shape is used for both eyes.
                string shape = style.Eyes == "wink" ? (side > 0 ? "happy" : "round") : style.Eyes;
                Eye(face, at, side, k, shape, style.EyeColor, white, dark, skin, palette);
                Cheek(face, radius, k, side, style.Cheeks, palette);
                // A null Brows colour leaves the face without brows.
                if (style.Brows != null) Brow(face, radius, k, side, palette.Get(style.Brows.Value));
            }
            // The nose material is the skin colour blended 12% toward black, which gives a
            // slightly darker shade of the skin.
            Nose(face, radius, k, style.Nose, palette.Get(style.Skin * .88f + Color.black * .12f));
            Mouth(face, radius, k, style.Mouth, white, dark, palette);
        }

        public static void BuildMouth(Transform group, float radius, string shape, GreyboxPalette palette)
            => Mouth(group, radius, radius / DesignRadius, shape, palette.Get(GreyboxPalette.White), palette.Get(GreyboxPalette.Dark), palette);

        /// <summary>
        /// Draws only the two closed arch eyes. Dark is passed for every material because the happy
        /// branch of Eye uses only dark and returns before the other materials are read.
        /// </summary>
        public static void BuildHappyEyes(Transform group, float radius, GreyboxPalette palette)
        {
            float k = radius / DesignRadius; Material dark = palette.Get(GreyboxPalette.Dark);
            for (int side = -1; side <= 1; side += 2)
                Eye(group, OnSurface(radius, side * .11f * k, .03f * k, -.01f * k), side, k, "happy", null, dark, dark, dark, palette);
        }

        static void Eye(Transform face, Vector3 eye, int side, float k, string shape, Color? iris,
            Material white, Material dark, Material skin, GreyboxPalette palette)
        {
            if (shape == "happy")
            {
                // ^ ^ : two little arch strokes that open downward.
                for (int s = -1; s <= 1; s += 2)
                    Visual(PrimitiveType.Capsule, "EyeArch", face, eye + new Vector3(s * .025f, 0, .02f) * k,
                        new Vector3(.025f, .035f, .025f) * k, dark, Quaternion.Euler(0, 0, s * 55));
                return;
            }
            // A baby's eyes are huge - the same idea as the enlarged head.
            float scale = shape == "big" ? 1.22f : 1f;
            // Glossy white ball with a coloured iris and dark pupil, and a glint for life.
            Visual(PrimitiveType.Sphere, "Eye", face, eye, new Vector3(.15f, .19f, .08f) * k * scale, white);
            // Iris and pupil shift .01 toward the face's centre line on both sides, because the
            // offset is side times -.01. They also sit .03 in front of the eye white.
            Vector3 pupilAt = eye + new Vector3(side * -.01f, -.005f, .03f) * k;
            // With an iris colour, the pupil shrinks and moves .012 further forward so it lies on
            // top of the iris. Without one, a dark pupil takes the iris size.
            if (iris != null)
            {
                Visual(PrimitiveType.Sphere, "Iris", face, pupilAt, new Vector3(.085f, .11f, .05f) * k * scale, palette.Get(iris.Value));
                Visual(PrimitiveType.Sphere, "Pupil", face, pupilAt + new Vector3(0, 0, .012f) * k, new Vector3(.045f, .06f, .035f) * k * scale, dark);
            }
            else Visual(PrimitiveType.Sphere, "Pupil", face, pupilAt, new Vector3(.085f, .11f, .05f) * k * scale, dark);
            // The big-eye factor scales the glint's offset but not its size.
            Visual(PrimitiveType.Sphere, "Glint", face, eye + new Vector3(side * -.01f + .02f, .03f, .055f) * k * scale,
                Vector3.one * .03f * k, white);
            // Sleepy: a skin disc over the top half of the white.
            if (shape == "sleepy")
                Visual(PrimitiveType.Sphere, "Lid", face, eye + new Vector3(0, .045f, .012f) * k,
                    new Vector3(.17f, .12f, .1f) * k, skin);
        }

        /// <summary>
        /// Derives a brow colour from the hair colour in HSV. Saturation rises by 10%, capped at 1.
        /// Brightness drops to 80%, capped at .75. So hair with v = 1 gives v = .75, and hair with
        /// v = .5 gives .4.
        /// </summary>
        public static Color BrowColour(Color hair)
        {
            Color.RGBToHSV(hair, out float h, out float s, out float v);
            return Color.HSVToRGB(h, Mathf.Min(1, s * 1.1f), Mathf.Min(v * .8f, .75f));
        }

        static void Brow(Transform face, float radius, float k, int side, Material material)
        {
            Vector3 at = OnSurface(radius, side * .11f * k, BrowY * k, -.006f * k);
            // LookRotation points the capsule's local z outward from the head centre, and the
            // 90-degree roll lays its long y axis sideways. The extra side * 6 degrees tilts the
            // two brows in mirror image, at 84 and 96 degrees.
            Quaternion lean = Quaternion.LookRotation((at).normalized, Vector3.up)
                * Quaternion.Euler(0, 0, 90 - side * 6);
            Visual(PrimitiveType.Capsule, "Brow", face, at, new Vector3(.032f, .05f, .02f) * k, material, lean);
        }

        static void Cheek(Transform face, float radius, float k, int side, string shape, GreyboxPalette palette)
        {
            switch (shape)
            {
                case "freckles":
                    Material freckle = palette.Get(new Color(.72f, .45f, .3f));
                    // Each of the three freckles steps .035 further out. The middle one sits .03
                    // lower, because i % 2 is 1 only for i = 1.
                    for (int i = 0; i < 3; i++)
                        Visual(PrimitiveType.Sphere, "Freckle", face,
                            OnSurface(radius, side * (.15f + i * .035f) * k, (-.07f - (i % 2) * .03f) * k, -.004f * k),
                            Vector3.one * .022f * k, freckle);
                    break;
                case "blush":
                    Visual(PrimitiveType.Sphere, "Cheek", face, OnSurface(radius, side * .19f * k, -.09f * k, -.01f * k),
                        new Vector3(.12f, .07f, .035f) * k, palette.Get(Blush));
                    break;
                case "none": break;
                // The default case covers null and "rosy" as well as any unknown string, and draws
                // the standard rosy cheek.
                default:
                    Visual(PrimitiveType.Sphere, "Cheek", face, OnSurface(radius, side * .19f * k, -.09f * k, -.012f * k),
                        new Vector3(.09f, .05f, .03f) * k, palette.Get(Cheeks));
                    break;
            }
        }

        static void Nose(Transform face, float radius, float k, string shape, Material material)
        {
            switch (shape)
            {
                case "button":
                    Visual(PrimitiveType.Sphere, "Nose", face, OnSurface(radius, 0, -.045f * k, .005f * k), Vector3.one * .055f * k, material);
                    return;
                case "round":
                    Visual(PrimitiveType.Sphere, "Nose", face, OnSurface(radius, 0, -.045f * k, .01f * k), Vector3.one * .09f * k, material);
                    return;
                case "long":
                    // The long nose has the largest positive inset and a deep z size, so it sticks
                    // out from the skull instead of sinking into it.
                    Visual(PrimitiveType.Sphere, "Nose", face, OnSurface(radius, 0, -.04f * k, .035f * k), new Vector3(.055f, .06f, .13f) * k, material);
                    return;
                // Null and unknown nose shapes draw nothing.
                default: return;
            }
        }

        static void Mouth(Transform face, float radius, float k, string shape, Material white, Material dark, GreyboxPalette palette)
        {
            // Grin, open, frown and small return early. Every other shape, including null and
            // "tongue", falls through to the five-dot smile below.
            switch (shape)
            {
                case "grin":
                    Visual(PrimitiveType.Sphere, "Grin", face, OnSurface(radius, 0, -.125f * k, -.012f * k), new Vector3(.17f, .07f, .04f) * k, dark);
                    Visual(PrimitiveType.Sphere, "Teeth", face, OnSurface(radius, 0, -.108f * k, -.004f * k), new Vector3(.13f, .025f, .03f) * k, white);
                    return;
                case "open":
                    Visual(PrimitiveType.Sphere, "Oh", face, OnSurface(radius, 0, -.125f * k, -.01f * k), new Vector3(.065f, .08f, .04f) * k, dark);
                    return;
                case "frown":
                    for (int i = -2; i <= 2; i++)
                    {
                        float x = i * .024f * k;
                        // Frown dots curve downward: y drops by x²·5/k. Because x already carries
                        // k, the drop grows linearly with k, so the arc keeps its shape at any
                        // size.
                        Visual(PrimitiveType.Sphere, "Smile", face, OnSurface(radius, x, -.135f * k - x * x * 5 / k, -.006f * k),
                            new Vector3(.03f, .022f, .02f) * k, dark);
                    }
                    return;
                case "small":
                    for (int i = -1; i <= 1; i++)
                        Visual(PrimitiveType.Sphere, "Smile", face, OnSurface(radius, i * .022f * k, -.125f * k + i * i * .006f * k, -.006f * k),
                            new Vector3(.03f, .022f, .02f) * k, dark);
                    return;
            }
            for (int i = -2; i <= 2; i++)
            {
                float x = i * .028f * k;
                // Smile dots curve upward. With k = 1, i = ±2 gives x = ±.056 and y = -.12 + .0188
                // ≈ -.101. The case i = ±1 gives y ≈ -.115, and the centre dot stays at -.12.
                Visual(PrimitiveType.Sphere, "Smile", face, OnSurface(radius, x, -.12f * k + x * x * 6 / k, -.006f * k),
                    new Vector3(.035f, .025f, .02f) * k, dark);
            }
            // The tongue is added below the smile, just off centre at x = .01.
            if (shape == "tongue")
                Visual(PrimitiveType.Sphere, "Tongue", face, OnSurface(radius, .01f * k, -.14f * k, -.004f * k),
                    new Vector3(.05f, .045f, .03f) * k, palette.Get(Tongue));
        }

        /// <summary>Head-local point on the skull, set back slightly so features root in the surface.</summary>
        public static Vector3 OnSurface(float radius, float x, float y, float inset)
        {
            // Solves x² + y² + z² = r² for the front z. The Max clamp gives z = 0 instead of NaN
            // for points outside the skull outline. With r = .31, x = .11 and y = .03, the root is
            // about .288, and an inset of -.01 sinks the point to .278 so the feature is partly
            // buried.
            float z = Mathf.Sqrt(Mathf.Max(0, radius * radius - x * x - y * y));
            return new Vector3(x, y, z + inset);
        }
    }
}
