/*
 * Builds the 3D looks for the hat cosmetics by stacking Unity primitives under an anchor transform
 * the caller passes in, with each part's material fetched from a GreyboxPalette by color. Each hat
 * method is a self-contained builder. It first asks the palette for the materials it needs. It
 * then calls Shapes.Visual for each part, and Shapes.Group for pivots that let several parts tilt
 * together. The shared colors are static read-only fields, so every build reads the same values.
 * Headlamp is the only builder here that also creates a real Light component, so it adds lighting
 * to the scene as well as shapes.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using DralaRia.Game.World;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// 3D look for each cosmetic, built procedurally from primitives.
    /// </summary>
    public static partial class CosmeticLooks
    {
        /// <summary>
        /// CapColor and HelmetColor are public, unlike the other colors. HelmetColor is the shell
        /// color used by Headlamp, so changing it changes that hat.
        /// </summary>
        public static readonly Color CapColor = new Color(0.25f, 0.42f, 0.85f);
        public static readonly Color HelmetColor = new Color(1f, 0.8f, 0.15f);

        private static readonly Color Straw = new Color(0.93f, 0.82f, 0.52f);
        private static readonly Color Felt = new Color(0.12f, 0.12f, 0.14f);
        private static readonly Color Leather = new Color(0.50f, 0.32f, 0.18f);
        private static readonly Color Navy = new Color(0.12f, 0.18f, 0.38f);
        private static readonly Color HiVis = new Color(1f, 0.55f, 0.1f);
        private static readonly Color Brass = new Color(0.95f, 0.72f, 0.25f);
        private static readonly Color Coral = new Color(1f, 0.42f, 0.38f);
        private static readonly Color GadgetSky = new Color(0.4f, 0.75f, 1f);
        private static readonly Color Violet = new Color(0.62f, 0.38f, 0.95f);
        private static readonly Color Ink = new Color(0.16f, 0.16f, 0.2f);
        private static readonly Color Cream = new Color(0.98f, 0.96f, 0.9f);

        /// <summary>
        /// Seven bands, ordered red through violet. The field is readonly but the array is not, so
        /// writing an element would change the bands for every reader.
        /// </summary>
        private static readonly Color[] RainbowBands =
        {
            new Color(0.9f, 0.2f, 0.2f),
            new Color(1f, 0.55f, 0.1f),
            new Color(1f, 0.9f, 0.2f),
            new Color(0.3f, 0.8f, 0.3f),
            new Color(0.2f, 0.5f, 1f),
            new Color(0.3f, 0.25f, 0.75f),
            new Color(0.6f, 0.3f, 0.9f),
        };

        private static readonly Color Garnet = new Color(0.55f, 0.1f, 0.15f);
        private static readonly Color Lemon = new Color(1f, 0.88f, 0.25f);
        private static readonly Color Coin = new Color(1f, 0.78f, 0.2f);
        private static readonly Color Grass = new Color(0.3f, 0.62f, 0.32f);
        private static readonly Color Sky = new Color(0.3f, 0.55f, 0.9f);
        private static readonly Color Denim = new Color(0.25f, 0.4f, 0.7f);
        private static readonly Color Chalk = new Color(0.97f, 0.97f, 0.97f);
        private static readonly Color Tomato = new Color(0.85f, 0.22f, 0.2f);
        private static readonly Color Leaf = new Color(0.35f, 0.7f, 0.3f);
        private static readonly Color Night = new Color(0.1f, 0.12f, 0.3f);
        private static readonly Color Linen = new Color(0.93f, 0.89f, 0.78f);
        private static readonly Color Saffron = new Color(0.95f, 0.62f, 0.2f);
        private static readonly Color Purple = new Color(0.45f, 0.2f, 0.55f);
        private static readonly Color Wool = new Color(0.6f, 0.5f, 0.4f);
        private static readonly Color Moss = new Color(0.3f, 0.45f, 0.25f);
        private static readonly Color Sea = new Color(0.1f, 0.45f, 0.65f);
        private static readonly Color Neoprene = new Color(0.15f, 0.15f, 0.17f);
        private static readonly Color Steel = new Color(0.7f, 0.72f, 0.75f);

        // ----- Hats ---------------------------------------------------------

        private static void Pilot(Transform anchor, GreyboxPalette palette)
        {
            // The helmet sphere is flattened vertically (0.6 against 0.74) to read as a shell. A
            // red stripe runs along the top, and a dark visor is tipped -25 degrees about X over
            // the front.
            Material cloth = palette.Get(GreyboxPalette.White);
            Shapes.Visual(PrimitiveType.Sphere, "Helmet", anchor, new Vector3(0f, 0.08f, -0.02f), new Vector3(0.74f, 0.6f, 0.74f), cloth);
            Shapes.Visual(PrimitiveType.Cube, "Stripe", anchor, new Vector3(0f, 0.32f, -0.04f), new Vector3(0.08f, 0.05f, 0.56f), palette.Get(new Color(0.9f, 0.15f, 0.15f)));
            Shapes.Visual(PrimitiveType.Sphere, "Visor", anchor, new Vector3(0f, 0.22f, 0.22f), new Vector3(0.5f, 0.16f, 0.24f), palette.Get(new Color(0.15f, 0.2f, 0.3f)), Quaternion.Euler(-25f, 0f, 0f));
            // side takes only the values -1 and then 1, so exactly two ear cups are built, at x =
            // -0.35 and x = +0.35. The 90 degree roll about Z lays each cylinder's axis along X,
            // so its flat face points outward.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "EarCup", anchor, new Vector3(side * 0.35f, -0.02f, -0.02f), new Vector3(0.16f, 0.04f, 0.16f), palette.Get(new Color(0.2f, 0.2f, 0.26f)), Quaternion.Euler(0f, 0f, 90f));
            }
        }

        /// <summary>
        /// Crown and Top share one material so they read as a single cap. Top is wider (0.72
        /// against 0.62) and tipped back 6 degrees.
        /// </summary>
        private static void Police(Transform anchor, GreyboxPalette palette)
        {
            Material solid = palette.Get(new Color(0.12f, 0.17f, 0.36f));
            Shapes.Visual(PrimitiveType.Cylinder, "Crown", anchor, new Vector3(0f, 0.24f, 0f), new Vector3(0.62f, 0.07f, 0.62f), solid);
            Shapes.Visual(PrimitiveType.Cylinder, "Top", anchor, new Vector3(0f, 0.33f, 0.02f), new Vector3(0.72f, 0.03f, 0.72f), solid, Quaternion.Euler(-6f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", anchor, new Vector3(0f, 0.2f, 0f), new Vector3(0.63f, 0.03f, 0.63f), palette.Get(GreyboxPalette.Dark));
            Shapes.Visual(PrimitiveType.Cube, "Visor", anchor, new Vector3(0f, 0.17f, 0.30f), new Vector3(0.38f, 0.025f, 0.18f), palette.Get(GreyboxPalette.Dark), Quaternion.Euler(-15f, 0f, 0f));
            // The 45 degree turn about Z turns the square badge into a diamond, and the -5 degrees
            // about X leans it back slightly.
            Shapes.Visual(PrimitiveType.Cube, "Badge", anchor, new Vector3(0f, 0.27f, 0.31f), new Vector3(0.08f, 0.09f, 0.02f), palette.Get(new Color(1f, 0.82f, 0.25f), true), Quaternion.Euler(-5f, 0f, 45f));
        }

        /// <summary>
        /// Uses the same helmet sphere as Headlamp (scale 0.7, 0.46, 0.7 at y 0.13) but with a
        /// slightly wider brim and a darker orange ridge. Unity's default cylinder is two units
        /// tall, so a Y scale of 0.018 gives a brim 0.036 thick.
        /// </summary>
        private static void HardHat(Transform anchor, GreyboxPalette palette)
        {
            Material solid = palette.Get(new Color(1f, 0.55f, 0.1f));
            Shapes.Visual(PrimitiveType.Sphere, "Helmet", anchor, new Vector3(0f, 0.13f, 0f), new Vector3(0.7f, 0.46f, 0.7f), solid);
            Shapes.Visual(PrimitiveType.Cylinder, "Brim", anchor, new Vector3(0f, 0.07f, 0.03f), new Vector3(0.82f, 0.018f, 0.84f), solid);
            Shapes.Visual(PrimitiveType.Cube, "Ridge", anchor, new Vector3(0f, 0.34f, -0.02f), new Vector3(0.08f, 0.06f, 0.52f), palette.Get(new Color(0.95f, 0.45f, 0.05f)));
        }

        private static void GoldenLoupe(Transform anchor, GreyboxPalette palette)
        {
            Material glow = palette.Get(new Color(1f, 0.8f, 0.22f), true);
            Material strap = palette.Get(new Color(0.55f, 0.32f, 0.12f));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", anchor, new Vector3(0f, 0.17f, 0f), new Vector3(0.66f, 0.035f, 0.66f), strap);
            // Arm is parented to the LoupeArm group, so the 28 degree tilt swings it about the
            // group's origin rather than its own center.
            Transform arm = Shapes.Group("LoupeArm", anchor, new Vector3(0.12f, 0.18f, 0.30f), Quaternion.Euler(28f, 0f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Arm", arm, new Vector3(0f, -0.05f, 0.02f), new Vector3(0.03f, 0.12f, 0.03f), glow);
            // Lens hangs from the anchor rather than from the arm, so moving the arm does not
            // carry the lens with it. The 90 degree turn about X maps the cylinders' local Y onto
            // forward Z, so their faces point ahead.
            Transform lens = Shapes.Group("Lens", anchor, new Vector3(0.12f, 0.03f, 0.35f), Quaternion.Euler(90f, 0f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Rim", lens, Vector3.zero, new Vector3(0.20f, 0.025f, 0.20f), glow);
            // Because of that turn, the 0.004 Y offset pushes the glass slightly in front of the
            // rim. The smaller radius (0.16 against 0.20) leaves a ring of rim visible around it.
            Shapes.Visual(PrimitiveType.Cylinder, "Glass", lens, new Vector3(0f, 0.004f, 0f), new Vector3(0.16f, 0.022f, 0.16f), palette.Get(new Color(0.75f, 0.92f, 1f), true));
            Shapes.Visual(PrimitiveType.Sphere, "Bug", anchor, new Vector3(-0.16f, 0.2f, 0.29f), new Vector3(0.08f, 0.05f, 0.1f), glow);
        }

        private static void IdeaBulb(Transform anchor, GreyboxPalette palette)
        {
            Material wire = palette.Get(new Color(0.7f, 0.72f, 0.78f));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", anchor, new Vector3(0f, 0.17f, 0f), new Vector3(0.66f, 0.035f, 0.66f), palette.Get(new Color(0.25f, 0.55f, 0.95f)));
            // a springy wire coil from the band up to the bulb
            for (int i = 0; i < 4; i++)
            {
                // i from 0 to 3 places the coils at y 0.33, 0.38, 0.43 and 0.48. The socket at
                // 0.55 and the bulb at 0.66 then continue the stack upward from the band at 0.17.
                Shapes.Visual(PrimitiveType.Cylinder, "Spring" + i, anchor, new Vector3(0f, 0.33f + i * 0.05f, -0.02f), new Vector3(0.07f, 0.01f, 0.07f), wire);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Socket", anchor, new Vector3(0f, 0.55f, -0.02f), new Vector3(0.09f, 0.04f, 0.09f), wire);
            Shapes.Visual(PrimitiveType.Sphere, "Bulb", anchor, new Vector3(0f, 0.66f, -0.02f), new Vector3(0.18f, 0.2f, 0.18f), palette.Get(new Color(1f, 0.93f, 0.45f), true));
        }

        private static void Headlamp(Transform anchor, GreyboxPalette palette)
        {
            Material shell = palette.Get(HelmetColor);
            Material dark = palette.Get(GreyboxPalette.Dark);
            Shapes.Visual(PrimitiveType.Sphere, "Helmet", anchor, new Vector3(0f, 0.13f, 0f), new Vector3(0.7f, 0.46f, 0.7f), shell);
            Shapes.Visual(PrimitiveType.Cylinder, "Brim", anchor, new Vector3(0f, 0.07f, 0.02f), new Vector3(0.80f, 0.018f, 0.80f), shell);
            Shapes.Visual(PrimitiveType.Cube, "Ridge", anchor, new Vector3(0f, 0.33f, -0.02f), new Vector3(0.07f, 0.06f, 0.5f), palette.Get(new Color(0.95f, 0.62f, 0.1f)));

            // The Lamp group tilts up by 15 degrees. Housing and Lens each add a 90 degree turn
            // about X so their flat faces point along the group's forward axis, with the lens 0.05
            // ahead of the housing.
            Transform lamp = Shapes.Group("Lamp", anchor, new Vector3(0f, 0.24f, 0.31f), Quaternion.Euler(-15f, 0f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Housing", lamp, Vector3.zero, new Vector3(0.18f, 0.05f, 0.18f), dark, Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Lens", lamp, new Vector3(0f, 0f, 0.05f), new Vector3(0.13f, 0.012f, 0.13f), palette.Get(new Color(1f, 0.97f, 0.75f), true), Quaternion.Euler(90f, 0f, 0f));

            GameObject beamGo = new GameObject("Beam");
            Light beam = beamGo.AddComponent<Light>();
            // Passing false makes the beam keep its local transform, so the local position and
            // rotation set next are measured from the lamp. That places the beam at z 0.08, just
            // ahead of the lens at 0.05.
            beamGo.transform.SetParent(lamp, false);
            beamGo.transform.localPosition = new Vector3(0f, 0f, 0.08f);
            // A positive X rotation pitches the forward axis down by 25 degrees. Combined with the
            // lamp's -15, the beam ends up aimed about 10 degrees below the anchor's forward
            // direction.
            beamGo.transform.localRotation = Quaternion.Euler(25f, 0f, 0f);
            // A spot light reaching 16 units with a 55 degree cone. It casts no shadows.
            beam.type = LightType.Spot;
            beam.color = new Color(1f, 0.93f, 0.72f);
            beam.range = 16f;
            beam.spotAngle = 55f;
            beam.intensity = 4f;
            beam.shadows = LightShadows.None;
        }
    }
}
