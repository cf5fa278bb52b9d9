using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// The chibi character shared by the player and every NPC: large head with huge eyes and a
    /// two-segment leg rig.
    /// </summary>
    public static class CharacterBody
    {
        /// <summary>
        /// Bean torso dimensions shared by Build, Shape and FitClothes; BeanBottom and BeanTop are
        /// the build defaults that Shape falls back to and divides by.
        /// </summary>
        const float BeanBase = 0.3f, BeanHeight = 0.85f, BeanBottom = 0.35f, BeanTop = 0.27f;
        const float ShoulderY = 0.97f, ShoulderX = 0.24f, HipX = 0.14f;
        const float HeadY = 1.05f, HeadLift = 0.27f, HeadRadius = 0.31f;

        static readonly Color BeltColour = new Color(0.32f, 0.2f, 0.13f), BuckleColour = new Color(1f, 0.8f, 0.3f);

        /// <summary>
        /// Builds a chibi character: a BeanBody torso (wide base, narrowing pear taper), an out-of-proportion
        /// head, shoulder-to-hip arms and two-segment legs.
        /// </summary>
        public static CharacterRig Build(Transform parent, CharacterColors colors, GreyboxPalette palette, FaceStyle face = null)
        {
            var rig = new CharacterRig { HeadRadius = HeadRadius };
            var visual = Shapes.Group("Visual", parent, Vector3.zero).transform;
            rig.Visual = visual;

            var sleeve = palette.Get(colors.Shirt);
            var skin = palette.Get(colors.Skin);
            var white = palette.Get(GreyboxPalette.White);
            rig.LeftLeg = Leg(rig, "LegL", visual, -HipX, palette.Get(colors.Trousers), palette.Get(colors.Shoes), white);
            rig.RightLeg = Leg(rig, "LegR", visual, HipX, palette.Get(colors.Trousers), palette.Get(colors.Shoes), white);

            // Legs are built before the torso and clothes; head and arms come after.
            rig.Torso = BeanBody.Create("Body", visual, BeanBase, BeanHeight, BeanBottom, BeanTop, 1f, sleeve, skin).GetComponent<Renderer>();

            // Back anchor (backpack daub) and neck joint; Shape() re-seats the back.
            float backOffset = BeanBody.RadiusAt(0.45f, BeanHeight, BeanBottom, BeanTop);
            rig.Back = Shapes.Group("Back", visual, new Vector3(0f, BeanBottom + 0.40f, -backOffset)).transform;
            rig.Neck = Shapes.Group("Neck", visual, new Vector3(0f, 1f, 0f)).transform;

            if (colors.Backpack.HasValue) Backpack(rig.Back, palette.Get(colors.Backpack.Value));
            Clothes(rig, visual, palette.Get(TrimOf(colors.Shirt)), palette);

            var head = Shapes.Group("Head", visual, new Vector3(0f, HeadY, 0f)).transform;
            var headParts = CartoonHead.Create(head, new Vector3(0f, HeadLift, 0f), HeadRadius, skin, palette,
                style: face ?? new FaceStyle { Skin = colors.Skin });
            // Only the skull joins rig.Skin; face parts keep their own materials.
            rig.Skin.Add(headParts.Find("Skull").GetComponent<Renderer>());
            rig.Face = headParts.Find("Face");
            rig.Head = head;
            // Head pivots at HeadY but the skull sits HeadLift above it; HeadCentre marks the
            // actual sphere centre.
            rig.HeadCentre = Shapes.Group("HeadCentre", head, new Vector3(0f, HeadLift, 0f)).transform;

            rig.LeftArm = Arm(rig, "ArmL", visual, -ShoulderX, sleeve, skin);
            rig.RightArm = Arm(rig, "ArmR", visual, ShoulderX, sleeve, skin);
            var trim = palette.Get(TrimOf(colors.Shirt));
            // Visible cuff rings at the sleeve ends — defines the arm length.
            foreach (var arm in new[] { rig.LeftArm, rig.RightArm })
                rig.Trim.Add(Shapes.Visual(PrimitiveType.Cylinder, "Cuff", arm, new Vector3(0f, -0.355f, 0f),
                    new Vector3(0.175f, 0.025f, 0.175f), trim, null, true).GetComponent<Renderer>());
            return rig;
        }

        /// <summary>Same trim the base shirt uses: a darker shade of the shirt colour.</summary>
        public static Color TrimOf(Color shirt) => Color.Lerp(shirt, Color.black, 0.18f);

        /// <summary>
        /// Belt, chest pocket and shirt collar — fitted onto the torso by FitClothes along
        /// the taper instead of being floated at fixed heights, so they read as worn rather than weightless.
        /// </summary>
        static void Clothes(CharacterRig rig, Transform visual, Material trim, GreyboxPalette palette)
        {
            rig.Belt = Shapes.Group("Belt", visual, Vector3.zero).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Strap", rig.Belt, Vector3.zero, new Vector3(2f, 0.025f, 2f),
                palette.Get(BeltColour), null, true);
            Shapes.Visual(PrimitiveType.Cube, "Buckle", rig.Belt, new Vector3(0f, 0f, 1f),
                new Vector3(0.12f, 0.07f, 0.04f), palette.Get(BuckleColour));
            rig.Pocket = Shapes.Group("Pocket", visual, Vector3.zero).transform;
            rig.Trim.Add(Shapes.Visual(PrimitiveType.Cube, "PocketFace", rig.Pocket, Vector3.zero,
                new Vector3(0.1f, 0.1f, 0.02f), trim).GetComponent<Renderer>());

            rig.CollarL = Shapes.Group("CollarL", visual, Vector3.zero).transform;
            rig.CollarR = Shapes.Group("CollarR", visual, Vector3.zero).transform;
            rig.Trim.Add(Shapes.Visual(PrimitiveType.Cube, "Collar", rig.CollarL, Vector3.zero,
                new Vector3(0.11f, 0.07f, 0.02f), trim).GetComponent<Renderer>());
            rig.Trim.Add(Shapes.Visual(PrimitiveType.Cube, "Collar", rig.CollarR, Vector3.zero,
                new Vector3(0.11f, 0.07f, 0.02f), trim).GetComponent<Renderer>());

            FitClothes(rig, BeanBottom, BeanTop, 1f);
        }

        /// <summary>Re-seats belt, pocket and collar onto the bean torso for given full bottom/top radii.</summary>
        static void FitClothes(CharacterRig rig, float bottom, float top, float depth)
        {
            // Only bodies built with Clothes have a belt, pocket and collars; bail out before
            // touching the null pocket or collars.
            if (rig.Belt == null) return;
            const float beltY = 0.2f;
            const float pocketY = 0.5f;
            const float collarY = 0.66f;

            float beltR = BeanBody.RadiusAt(beltY, BeanHeight, bottom, top) + 0.008f;
            rig.Belt.localPosition = new Vector3(0f, BeanBase + beltY, 0f);
            // The strap cylinder is built at 2 units wide, so a scale of beltR sets its diameter
            // to 2·beltR, wrapping the torso with 0.008 of clearance.
            rig.Belt.localScale = new Vector3(beltR, 1f, beltR * depth);
            var buckle = rig.Belt.Find("Buckle");
            // Buckle is a child of the scaled belt; dividing by the belt scale keeps its world
            // size fixed at 0.12 × 0.04 whatever the body shape.
            if (buckle != null) buckle.localScale = new Vector3(0.12f / beltR, 0.07f, 0.04f / (beltR * depth));

            float pocketR = BeanBody.RadiusAt(pocketY, BeanHeight, bottom, top) * depth;
            float pocketX = -0.10f;
            rig.Pocket.localPosition = new Vector3(pocketX, BeanBase + pocketY,
                Mathf.Sqrt(Mathf.Max(0f, pocketR * pocketR - 0.01f)));
            rig.Pocket.localRotation = Quaternion.Euler(-8f, -20f, 0f);

            float collarR = BeanBody.RadiusAt(collarY, BeanHeight, bottom, top) * depth;
            // Same surface fit for collars at x ≈ ±0.055 (0.055² ≈ 0.003); the extra 0.005 keeps
            // them just proud of the skin.
            float collarZ = Mathf.Sqrt(Mathf.Max(0f, collarR * collarR - 0.003f));
            for (int side = -1; side <= 1; side += 2)
            {
                var collar = side < 0 ? rig.CollarL : rig.CollarR;
                collar.localPosition = new Vector3(side * 0.055f, BeanBase + collarY, collarZ + 0.005f);
                collar.localRotation = Quaternion.Euler(-35f, side * 20f, side * 30f);
            }
        }

        /// <summary>
        /// Re-shapes an already-built body: "slim" narrows it, "athletic" broadens the shoulders, "sturdy" widens the base.
        /// A null or unknown body leaves the build's default.
        /// </summary>
        public static void Shape(CharacterRig rig, string body)
        {
            float bottom, top, depth, sc;
            switch (body)
            {
                case "slim": bottom = 0.235f; top = 0.235f; depth = 0.9f; sc = 0.78f; break;
                case "athletic": bottom = 0.27f; top = 0.32f; depth = 0.92f; sc = 1.2f; break;
                case "sturdy": bottom = 0.41f; top = 0.3f; depth = 1.1f; sc = 1.12f; break;
                default: bottom = BeanBottom; top = BeanTop; depth = 1f; sc = 1f; break; // fallback = build defaults
            }
            if (rig.Torso != null)
            {
                // The torso mesh keeps depth 1; depth is applied as transform z-scale instead, so
                // FitClothes and the back anchor multiply radii by depth to match.
                BeanBody.Reshape(rig.Torso.gameObject, BeanHeight, bottom, top, 1f);
                rig.Torso.transform.localScale = new Vector3(1f, 1f, depth);
            }
            // Shoulders follow the top radius: athletic top 0.32 gives sx ≈ 1.19, moving the
            // shoulder from 0.24 to about 0.284; slim top 0.235 pulls it in to about 0.209.
            float sx = top / BeanTop;
            var armScale = new Vector3(sc, 1f, sc);
            if (rig.LeftArm != null)
            {
                rig.LeftArm.localPosition = new Vector3(-ShoulderX * sx, ShoulderY, 0f);
                rig.LeftArm.localScale = armScale;
            }
            if (rig.RightArm != null)
            {
                rig.RightArm.localPosition = new Vector3(ShoulderX * sx, ShoulderY, 0f);
                rig.RightArm.localScale = armScale;
            }
            // Legs: spread wider with the torso's base (damped) and thicken with the arms' scale.
            float limbSX = Mathf.Lerp(1f, bottom / BeanBottom, 0.6f);
            foreach (var leg in new[] { rig.LeftLeg, rig.RightLeg })
            {
                if (leg.Hip == null) continue;
                // Sign of the current x keeps each leg on its own side, so repeated Shape calls
                // rescale from HipX instead of compounding.
                float hx = Mathf.Sign(leg.Hip.localPosition.x) * HipX * limbSX;
                leg.Hip.localPosition = new Vector3(hx, leg.Hip.localPosition.y, leg.Hip.localPosition.z);
                leg.Hip.localScale = armScale;
            }
            FitClothes(rig, bottom, top, depth);
            // Back anchor must be re-seated after a reshape or the backpack would float off or
            // sink into a wider or slimmer back.
            if (rig.Back != null) rig.Back.localPosition = new Vector3(0f, BeanBase + 0.45f, -BeanBody.RadiusAt(0.45f, BeanHeight, bottom, top) * depth);
        }

        /// <summary>
        /// Backpack daub strapped on the torso's centreline back.
        /// </summary>
        public static GameObject Backpack(Transform back, Material material)
        {
            return Shapes.Visual(PrimitiveType.Cube, "Backpack", back, new Vector3(0f, 0f, -0.04f),
                new Vector3(0.4f, 0.44f, 0.18f), material);
        }

        // Chibi: arm pivot at the shoulder (shoulder ball -> upper arm -> cuff -> sleeve-end hand).
        static Transform Arm(CharacterRig rig, string name, Transform visual, float x, Material sleeve, Material skin)
        {
            var arm = Shapes.Group(name, visual, new Vector3(x, ShoulderY, 0f)).transform;
            const float mid = -0.2f, hand = -0.43f;
            // Shoulder ball covering the joint between torso and arm.
            rig.Sleeves.Add(Shapes.Visual(PrimitiveType.Sphere, "Shoulder", arm, Vector3.zero,
                Vector3.one * 0.19f, sleeve, null, true).GetComponent<Renderer>());
            // Upper arm.
            rig.Sleeves.Add(Shapes.Visual(PrimitiveType.Capsule, "Arm", arm, new Vector3(0f, mid, 0f),
                new Vector3(0.16f, 0.22f, 0.16f), sleeve, null, true).GetComponent<Renderer>());
            // Hand: a plain sphere at the sleeve end, with a small angled thumb. No fingers.
            rig.Skin.Add(Shapes.Visual(PrimitiveType.Sphere, "Hand", arm, new Vector3(0f, hand, 0f),
                new Vector3(0.15f, 0.17f, HipX), skin, null, true).GetComponent<Renderer>());
            // Thumb goes on the inner side of each hand: the left arm (x < 0) gets positive side.
            float side = -Mathf.Sign(x);
            rig.Skin.Add(Shapes.Visual(PrimitiveType.Capsule, "Thumb", arm, new Vector3(side * 0.035f, -0.4f, 0.065f),
                new Vector3(0.065f, 0.05f, 0.065f), skin, Quaternion.Euler(50f, 0f, side * -30f), true).GetComponent<Renderer>());
            return arm;
        }

        // Chibi leg: pivot at the hip. thigh -> knee -> shin -> ankle -> footwear daub.
        static LegRig Leg(CharacterRig rig, string name, Transform visual, float x, Material trousers, Material shoes, Material sole = null)
        {
            // Hip at 0.4, knee 0.15 below, ankle 0.15 below that: the foot lands near ground level
            // relative to the visual root.
            var hip = Shapes.Group(name, visual, new Vector3(x, 0.4f, 0f)).transform;
            rig.Trousers.Add(Shapes.Visual(PrimitiveType.Capsule, "Thigh", hip, new Vector3(0f, -0.08f, 0f),
                new Vector3(0.17f, 0.1f, 0.17f), trousers, null, true).GetComponent<Renderer>());
            var knee = Shapes.Group("Knee", hip, new Vector3(0f, -0.15f, 0f)).transform;
            rig.Trousers.Add(Shapes.Visual(PrimitiveType.Capsule, "Shin", knee, new Vector3(0f, -0.07f, 0f),
                new Vector3(0.15f, 0.09f, 0.15f), trousers, null, true).GetComponent<Renderer>());
            var ankle = Shapes.Group("Ankle", knee, new Vector3(0f, -0.15f, 0f)).transform;
            // Foot: a rounded ball, not a box.
            rig.Shoes.Add(Shapes.Visual(PrimitiveType.Sphere, "Foot", ankle, new Vector3(0f, -0.02f, 0.05f),
                new Vector3(0.2f, 0.15f, 0.3f), shoes, null, true).GetComponent<Renderer>());
            // Sole: the same rounded scale, compressed and pushed down — a flat pad meeting the shoe.
            Shapes.Visual(PrimitiveType.Sphere, "Sole", ankle, new Vector3(0f, -0.075f, 0.055f),
                new Vector3(0.215f, 0.06f, 0.32f), sole ?? shoes, null, true);
            // Toe reinforcement at the front.
            Shapes.Visual(PrimitiveType.Sphere, "ToeCap", ankle, new Vector3(0f, -0.045f, 0.16f),
                new Vector3(0.15f, 0.08f, 0.1f), sole ?? shoes, null, true);
            // Shoelaces: two small capsules lying across the front.
            for (int i = 0; i < 2; i++)
                Shapes.Visual(PrimitiveType.Capsule, "Lace", ankle, new Vector3(0f, 0.05f, 0.04f + i * 0.045f),
                    new Vector3(0.02f, 0.045f, 0.02f), sole ?? shoes, Quaternion.Euler(-20f, 0f, 90f), true);
            return new LegRig(hip, knee, ankle);
        }
    }
}
