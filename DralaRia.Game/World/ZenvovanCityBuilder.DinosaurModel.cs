/*
 * Builds greybox dinosaur models and dresses two era worlds out of primitives: DinosaurModel lays
 * out a body, tail, legs and eyes under a model transform and returns a fixed pair of floats for
 * each kind. The Young Earth and Medieval methods place scenery under a theme transform. Materials
 * come from the shared _palette, and the cone helpers take raw colours instead. The Young Earth
 * scatter draws from one seeded System.Random, so its layout comes out the same on every run.
 * Cathedral and the medieval keep are each merged by Batching.Combine once every one of their
 * parts has been placed.
 */
using DralaRia.Content;
using DralaRia.Dialogue.Runtime;
using DralaRia.MiniGames.Runtime;
using DralaRia.Missions.Runtime;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Branches on kind; any value other than Tyrannosaurus, Triceratops or Edmontosaurus falls
        /// through to the default spiked, club-tailed body. Every part is placed under model, so
        /// positions are local to it, and each branch returns its own constant pair.
        /// </summary>
        private System.ValueTuple<float, float> DinosaurModel(Transform model, Dinosaur kind)
        {
            switch (kind)
            {
                case Dinosaur.Tyrannosaurus:
                {
                    // Shapes.Visual takes the palette material, but the tail goes through EraCone,
                    // which takes a Color. That is why the tail call repeats this colour literal,
                    // and the two must be edited together.
                    var skin = _palette.Get(new Color(0.45f, 0.5f, 0.28f));
                    var belly = _palette.Get(new Color(0.75f, 0.7f, 0.5f));
                    Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 4f, 0f),
                        new Vector3(2.4f, 2.6f, 5.0f), skin);
                    Shapes.Visual(PrimitiveType.Sphere, "Belly", model, new Vector3(0f, 3.4f, 0.4f),
                        new Vector3(1.9f, 1.8f, 3.6f), belly);
                    // The root sits at z -2.0, inside the rump of a body stretched 5 along z, so
                    // the tail cone grows out of the body instead of floating behind it.
                    DinosaurTail(model, new Vector3(0f, 4.2f, -2.0f), 1.1f, 6.5f, -6f, new Color(0.45f, 0.5f, 0.28f));
                    // Neck and head - no horns, just size.
                    Shapes.Visual(PrimitiveType.Cube, "Neck", model, new Vector3(0f, 5.2f, 2.4f),
                        new Vector3(1.2f, 1.6f, 1.6f), skin, Quaternion.Euler(-30f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "Head", model, new Vector3(0f, 6.0f, 3.8f),
                        new Vector3(1.4f, 1.3f, 2.6f), skin);
                    Shapes.Visual(PrimitiveType.Cube, "Jaw", model, new Vector3(0f, 5.2f, 3.9f),
                        new Vector3(1.2f, 0.4f, 2.3f), belly, Quaternion.Euler(8f, 0f, 0f));
                    // 0.71 is just over half of the head's 1.4 width, so the eyes sit at the
                    // head's sides.
                    DinosaurEyes(model, new Vector3(0f, 6.4f, 4.3f), 0.71f);
                    // Two legs, with a foot each.
                    for (var side = -1; side <= 1; side += 2)
                    {
                        // side takes only -1 and 1, mirroring each limb across x.
                        Shapes.Visual(PrimitiveType.Cylinder, "Thigh", model,
                            new Vector3(side * 1.1f, 2.6f, -0.4f), new Vector3(1f, 1.2f, 1.2f), skin);
                        Shapes.Visual(PrimitiveType.Cylinder, "Shin", model,
                            new Vector3(side * 1.1f, 0.9f, 0f), new Vector3(0.55f, 0.9f, 0.55f), skin);
                        Shapes.Visual(PrimitiveType.Cube, "Foot", model,
                            new Vector3(side * 1.1f, 0.15f, 0.5f), new Vector3(0.8f, 0.3f, 1.4f), skin);
                        // tiny arms, held out in front of the chest.
                        Shapes.Visual(PrimitiveType.Cube, "Arm", model,
                            new Vector3(side * 0.9f, 4.2f, 2f), new Vector3(0.18f, 0.18f, 0.7f), skin,
                            Quaternion.Euler(40f, 0f, 0f));
                    }
                    // The constants here are specific to this kind and differ per branch.
                    return (11f, 6.8f);
                }

                case Dinosaur.Triceratops:
                {
                    // Three horns, one big frill, and four legs.
                    var skin = _palette.Get(new Color(0.85f, 0.55f, 0.3f));
                    // This is kept as a raw Color because it only feeds EraCone.
                    var horn = new Color(0.95f, 0.9f, 0.75f);
                    Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 2.4f, 0f),
                        new Vector3(3f, 2.6f, 5.4f), skin);
                    // A droop of 10 gives the cone an angle of -80° through DinosaurTail, while
                    // the Tyrannosaurus's -6 gives -96°, so the two tails tilt opposite ways from
                    // level.
                    DinosaurTail(model, new Vector3(0f, 2.4f, -2.4f), 0.8f, 3.5f, 10f, new Color(0.85f, 0.55f, 0.3f));
                    // This gives four legs at x ±1.2, with the front pair at z 1.9 and the back
                    // pair at z -1.6, each one unit across because thickness is doubled.
                    DinosaurLegs(model, 1.2f, 1.9f, 1.6f, 0.5f, skin);
                    Shapes.Visual(PrimitiveType.Cube, "Head", model, new Vector3(0f, 2.1f, 3.4f),
                        new Vector3(1.5f, 1.3f, 1.9f), skin);
                    Shapes.Visual(PrimitiveType.Cube, "Beak", model, new Vector3(0f, 1.7f, 4.5f),
                        new Vector3(0.7f, 0.7f, 0.8f), _palette.Get(new Color(0.4f, 0.3f, 0.25f)), Quaternion.Euler(20f, 0f, 0f));
                    // The cylinder is flattened to a 0.12-thick disc and tipped 70° about x so
                    // that it stands up behind the head.
                    Shapes.Visual(PrimitiveType.Cylinder, "Frill", model, new Vector3(0f, 3.1f, 2.4f),
                        new Vector3(3.2f, 0.12f, 3f), _palette.Get(new Color(0.8f, 0.3f, 0.25f)), Quaternion.Euler(70f, 0f, 0f));
                    // horns as cones, not cylinders: horns taper to a closed point.
                    for (var side = -1; side <= 1; side += 2)
                        EraCone(model, "BrowHorn", new Vector3(side * 0.45f, 2.7f, 3.8f),
                            0.18f, 1.3f, horn, 6).transform.localRotation = Quaternion.Euler(55f, 0f, 0f);
                    // Assigning localRotation after EraCone returns replaces any rotation it set;
                    // 35° tips this horn less than the brow horns' 55°.
                    EraCone(model, "NoseHorn", new Vector3(0f, 2f, 4.6f),
                        0.15f, 0.5f, horn, 6).transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
                    // 0.76 is just past half of the head's 1.5 width.
                    DinosaurEyes(model, new Vector3(0f, 2.4f, 3.9f), 0.76f);
                    return (8f, 4f);
                }

                case Dinosaur.Edmontosaurus:
                {
                    // A flat duck bill and a stripe running the length of its back.
                    var skin = _palette.Get(new Color(0.35f, 0.6f, 0.45f));
                    var ridge = _palette.Get(new Color(0.25f, 0.42f, 0.35f));
                    Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 3f, 0f),
                        new Vector3(2.2f, 2.4f, 5f), skin);
                    Shapes.Visual(PrimitiveType.Cube, "Stripe", model, new Vector3(0f, 4.1f, 0f),
                        new Vector3(0.5f, 0.3f, 4f), ridge);
                    DinosaurTail(model, new Vector3(0f, 3.1f, -2.2f), 0.9f, 5f, -2f, new Color(0.35f, 0.6f, 0.45f));
                    // Legs are spread ±0.9 across, at z 1.4 in front and z -2.3 behind, 1.2 thick.
                    DinosaurLegs(model, 0.9f, 1.4f, 2.3f, 0.6f, skin);
                    Shapes.Visual(PrimitiveType.Cube, "Neck", model, new Vector3(0f, 3.8f, 2.6f),
                        new Vector3(0.8f, 0.9f, 2f), skin, Quaternion.Euler(-35f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "Head", model, new Vector3(0f, 4.5f, 3.7f),
                        new Vector3(0.9f, 0.8f, 1.4f), skin);
                    Shapes.Visual(PrimitiveType.Cube, "DuckBill", model, new Vector3(0f, 4.3f, 4.6f),
                        new Vector3(1f, 0.3f, 0.9f), _palette.Get(new Color(0.85f, 0.75f, 0.45f)));
                    // 0.46 is just past half of the 0.9-wide head.
                    DinosaurEyes(model, new Vector3(0f, 4.7f, 3.9f), 0.46f);
                    return (10f, 5f);
                }

                // Any unnamed Dinosaur value also lands here.
                default:
                {
                    // An ankylosaurus: a low wide body, back and sides planted
                    // with spikes, and a club on the end of its tail.
                    var skin = _palette.Get(new Color(0.45f, 0.5f, 0.6f));
                    // The raw colour feeds the spike cones directly, and it feeds the club through
                    // _palette.Get.
                    var spike = new Color(0.62f, 0.55f, 0.42f);
                    Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 1.6f, 0f),
                        new Vector3(3.2f, 1.6f, 5f), skin);
                    // A 3×3 grid gives nine four-sided spikes at x -0.9, 0, 0.9 and z -1.4, 0,
                    // 1.4. The 45° yaw turns each square base diagonally.
                    for (var across = -1; across <= 1; across++)
                        for (var along = -1; along <= 1; along++)
                            EraCone(model, "Spike", new Vector3(across * 0.9f, 2.25f, along * 1.4f),
                                0.28f, 0.6f, spike, 4, yaw: 45f);
                    // The roll is -side*90, so side -1 gets +90° and side 1 gets -90°, turning
                    // each cone out to its own side. This overwrites any rotation EraCone set.
                    for (var side = -1; side <= 1; side += 2)
                        EraCone(model, "SideSpike", new Vector3(side * 1.6f, 1.4f, 0f),
                            0.22f, 0.7f, spike, 4).transform.localRotation
                            = Quaternion.Euler(0f, 0f, -side * 90f);
                    // A droop of 0 lays the tail level; a length of 4 from z -2.2 reaches about z
                    // -6.2, where the club is centred at z -6.
                    DinosaurTail(model, new Vector3(0f, 1.6f, -2.2f), 0.6f, 4f, 0f, new Color(0.45f, 0.5f, 0.6f));
                    Shapes.Visual(PrimitiveType.Sphere, "Club", model, new Vector3(0f, 1.5f, -6f),
                        new Vector3(1.1f, 0.7f, 0.9f), _palette.Get(spike));
                    // Legs here are short and thick: 0.9 thick, at x ±1.2, z 1.5 and z -0.9.
                    DinosaurLegs(model, 1.2f, 1.5f, 0.9f, 0.45f, skin);
                    Shapes.Visual(PrimitiveType.Cube, "Head", model, new Vector3(0f, 1.4f, 2.9f),
                        new Vector3(1.3f, 0.8f, 1.1f), skin);
                    DinosaurEyes(model, new Vector3(0f, 1.6f, 3.2f), 0.66f);
                    // This is the lowest and shortest pair of the four kinds.
                    return (7f, 2.6f);
                }
            }
        }

        /// <summary>
        /// A tail tapering to a POINT: a cone hung off the rump and tilted out
        /// behind, drooping by `droop` degrees.
        /// </summary>
        private void DinosaurTail(Transform model, Vector3 root, float radius,
            float length, float droop, Color colour)
        {
            // With a droop of 0 the angle is -90°, which lays the cone out behind, as the summary
            // says. Droop is added directly to that angle, so -6 gives -96° and 10 gives -80°.
            EraCone(model, "Tail", root, radius, length, colour)
                .transform.localRotation = Quaternion.Euler(-90f + droop, 0f, 0f);
        }

        /// <summary>
        /// Places four legs: across steps ±1 to give x ±side, and along 0 puts a leg at z front
        /// while along 1 puts one at z -back. Thickness is doubled because a unit cylinder is one
        /// unit across, so thickness acts as the radius. A y scale of 0.75 centred at 0.75 spans 0
        /// to 1.5 on Unity's two-unit-tall cylinder, standing each leg on the ground.
        /// </summary>
        private void DinosaurLegs(Transform model, float side, float front,
            float back, float thickness, Material skin)
        {
            for (var across = -1; across <= 1; across += 2)
                for (var along = 0; along < 2; along++)
                    Shapes.Visual(PrimitiveType.Cylinder, "Leg", model,
                        new Vector3(across * side, 0.75f, along == 0 ? front : -back),
                        new Vector3(thickness * 2f, 0.75f, thickness * 2f), skin);
        }

        /// <summary>
        /// The whites sit at ±halfWidth from middle. Each pupil sits 0.1 further out and 0.05
        /// forward, so it shows on the outer face of its 0.3-wide eye.
        /// </summary>
        private void DinosaurEyes(Transform model, Vector3 middle, float halfWidth)
        {
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Eye", model,
                    middle + new Vector3(side * halfWidth, 0f, 0f),
                    Vector3.one * 0.3f, _palette.Get(Color.white));
                Shapes.Visual(PrimitiveType.Sphere, "Pupil", model,
                    middle + new Vector3(side * (halfWidth + 0.1f), 0f, 0.05f),
                    Vector3.one * 0.16f, _palette.Get(GreyboxPalette.Dark));
            }
        }

        /// <summary>
        /// Young Earth world dressing - basalt, molten light, steam, and a moon.
        /// </summary>
        private void YoungEarthWorld(Transform theme)
        {
            // The raw colour serves EraCone and EraHill, which take Colors rather than materials.
            var basalt = new Color(0.22f, 0.2f, 0.22f);
            var magma = new Color(1f, 0.42f, 0.1f);

            // A few volcanic edifices, each with a fiery crater lip, lava
            // running down it, and smoke coming off the top.
            var volcanoes = new[]
            {
                new Vector3(-60f, 0f, 55f), new Vector3(-15f, 0f, 98f),
                new Vector3(28f, 0f, 70f)
            };
            // This array is read by the same index as volcanoes, so the two arrays must stay the
            // same length and order.
            var scales = new[] { 30f, 36f, 22f };
            for (var index = 0; index < volcanoes.Length; index++)
            {
                var foot = volcanoes[index];
                var scale = scales[index];
                // The height is scale*1.1; for example, 36 gives 39.6. The Lerp weight is
                // index*0.3, giving 0, 0.3 and 0.6, so later volcanoes shift further toward the
                // reddish brown.
                EraHill(theme, "Volcano", foot, scale, scale * 1.1f,
                    Color.Lerp(basalt, new Color(0.35f, 0.25f, 0.22f), index * 0.3f));

                // A glowing crater lip at the summit.
                Shapes.Visual(PrimitiveType.Cylinder, "Crater", theme, foot + Vector3.up * (scale * 1.1f + 0.05f),
                    new Vector3(scale * 0.5f, 0.1f, scale * 0.5f), _palette.Get(magma, glow: true));

                // Smoke rising off the summit - thick slow puffs.
                Shapes.Group("Smoke", theme, foot + Vector3.up * (scale * 1.1f + 1f)).AddComponent<SmokePuffs>()
                    .Init(7, 26f, 4f + index, 1f, _palette.Get(new Color(0.35f, 0.33f, 0.35f)));

                // Lava runs down three flanks: a glowing ribbon from the
                // summit to the foot, whose tip pools on the ground.
                //
                // It is a ribbon laid ON the slope, not a cylinder standing
                // on it, so it offers nobody a corner to stand on.
                for (var flank = 0; flank < 3; flank++)
                {
                    // The yaw is 150 + flank*40 + index*25. Volcano 0 gets flanks at 150°, 190°
                    // and 230°, and volcano 1 gets 175°, 215° and 255°, so the runs are staggered
                    // from one volcano to the next.
                    var rotation = Quaternion.Euler(0f, 150f + flank * 40f + index * 25f, 0f);
                    // This is built only from constants, so it is the same for every flank: the
                    // angle whose tangent is 1.1/0.7, about 57.5°.
                    var slope = Mathf.Atan2(1.1f, 0.7f) * Mathf.Rad2Deg;
                    // The ribbon's centre sits halfway up the height plus 0.25, at 0.65*scale out
                    // along the yawed z. For scale 30, that is y 16.75 and 19.5 out.
                    var down = foot + rotation * new Vector3(0f, scale * 1.1f * 0.5f + 0.25f, scale * 0.65f);
                    Shapes.Visual(PrimitiveType.Cube, "LavaFlow", theme, down,
                        new Vector3(1.6f, 0.3f, scale * 1.3f), _palette.Get(magma, glow: true),
                        rotation * Quaternion.Euler(slope, 0f, 0f));
                    // The pool sits 1.08*scale out, 32.4 for scale 30, and just above the ground
                    // at y 0.04.
                    var pool = foot + rotation * new Vector3(0f, 0.04f, scale * 1.08f);
                    Shapes.Visual(PrimitiveType.Cylinder, "LavaPool", theme, pool,
                        new Vector3(5f, 0.04f, 5f), _palette.Get(magma, glow: true));
                }
            }

            // Fissures with venting steam - where the world is still splitting.
            var crack = new System.Random(4000);
            // crack is shared by the fissures and the boulders that follow. Adding or removing a
            // draw here moves every boulder placed after it.
            for (var index = 0; index < 10; index++)
            {
                // Fissures fall in x -40 to 50 and z -40 to 30. Arguments are evaluated left to
                // right, so the draws go x, then z, then yaw.
                var spot = new Vector3(-40f + (float)crack.NextDouble() * 90f, 0f,
                    -40f + (float)crack.NextDouble() * 70f);
                // Next(180) gives a whole-degree yaw from 0 to 179; a line has the same look half
                // a turn round, so this covers every direction.
                Shapes.Visual(PrimitiveType.Cube, "Crack", theme, spot + Vector3.up * 0.02f,
                    new Vector3(0.4f, 0.03f, 4f), _palette.Get(magma, glow: true),
                    Quaternion.Euler(0f, crack.Next(180), 0f));
                // Each fissure gets its own steam group at ground level.
                Shapes.Group("Steam", theme, spot).AddComponent<SmokePuffs>()
                    .Init(4, 6f, 1.2f, 1.2f, _palette.Get(new Color(0.9f, 0.9f, 0.92f)));
            }

            // Scattered basalt boulders.
            for (var index = 0; index < 26; index++)
            {
                // This spans x -100 to 100 and z -50 to 100.
                var spot = new Vector3(((float)crack.NextDouble() * 2f - 1f) * 100f, 0f,
                    -50f + (float)crack.NextDouble() * 150f);
                // A rejected spot is not replaced, so fewer than 26 boulders can appear. Its size
                // and yaw draws are also skipped, which changes what later iterations draw.
                if (Mathf.Abs(spot.x) < 12f && spot.z < -40f) continue;
                // Spots past x 56 are dropped in the same way.
                if (spot.x > 56f) continue;
                // Radius and height each run from 1 to 3, with five sides and a whole-degree yaw
                // from 0 to 359.
                EraCone(theme, "Boulder", spot, 1f + (float)crack.NextDouble() * 2f,
                    1f + (float)crack.NextDouble() * 2f, basalt, 5, solid: true, yaw: crack.Next(360));
            }

            // Loose dark basalt props.
            for (var index = 0; index < 8; index++)
                EraProp(theme, PrimitiveType.Sphere, new Vector3(-20f + index * 5f, 0.3f, -24f + (index % 2) * 3f),
                    Vector3.one * 0.5f, new Color(0.15f, 0.14f, 0.16f), 3f, "prop.basalt");

            // A wall of sea steam off the east horizon.
            for (var along = -50f; along <= 100f; along += 25f)
                Shapes.Group("SeaSteam", theme, new Vector3(75f, 0f, along)).AddComponent<SmokePuffs>()
                    .Init(5, 10f, 3f, 0.8f, _palette.Get(new Color(0.85f, 0.88f, 0.9f)));

            // A pale moon out beyond the far world, with its seas on its face.
            var moon = Shapes.Visual(PrimitiveType.Sphere, "Moon", theme, new Vector3(-90f, 140f, FarWorldHalf),
                Vector3.one * 110f, _palette.Get(new Color(0.85f, 0.82f, 0.78f), glow: true));
            // The seas are parented to the moon, so their positions are in its local space. They
            // sit 0.42 out, rotated by index: index 0 at (-60°, 0°) and index 1 at (-20°, 70°).
            // Their sizes grow from 0.15 to 0.27 and are then multiplied by the moon's 110.
            for (var index = 0; index < 5; index++)
            {
                // With its negative z, each sea starts on the moon's side facing back toward the
                // world.
                Shapes.Visual(PrimitiveType.Sphere, "MoonSea", moon.transform,
                    Quaternion.Euler(index * 40f - 60f, index * 70f, 0f) * new Vector3(0f, 0f, -0.42f),
                    Vector3.one * (0.15f + index * 0.03f), _palette.Get(new Color(0.6f, 0.58f, 0.56f), glow: true));
            }
        }

        /// <summary>
        /// Medieval world dressing - a square with a market cross, a cathedral,
        /// market stalls, a monastery and a castle on a hill.
        /// </summary>
        private void MedievalWorld(Transform theme)
        {
            // The way in - broad and open, at ground level.
            Shapes.Visual(PrimitiveType.Cube, "Way", theme, new Vector3(0f, 0.015f, -36f),
                new Vector3(5f, 0.03f, 50f), _palette.Get(new Color(0.62f, 0.5f, 0.36f)));

            // The square.
            Shapes.Visual(PrimitiveType.Cube, "Square", theme, new Vector3(0f, 0.02f, 4f + 0f),
                new Vector3(44f, 0.04f, 32f), _palette.Get(Granite));
            // The market cross - a step, a shaft, its arms and a top.
            var crossHouse = Shapes.Group("StoneCross", theme, new Vector3(7f, 0f, -42f));
            // Every cross part is placed under this group's transform, so the offsets that follow
            // are relative to (7, 0, -42).
            var crossParent = crossHouse.transform;
            // Only the step and the shaft go through Shapes.Solid; the arms and the top use
            // Visual.
            Shapes.Solid(PrimitiveType.Cube, "Step", crossParent, new Vector3(0f, 0.25f, 0f),
                new Vector3(1.8f, 0.5f, 1.8f), _palette.Get(Granite));
            Shapes.Solid(PrimitiveType.Cylinder, "Shaft", crossParent, new Vector3(0f, 2.3f, 0f),
                new Vector3(0.4f, 1.8f, 0.4f), _palette.Get(Granite));
            Shapes.Visual(PrimitiveType.Cube, "Arms", crossParent, new Vector3(0f, 3.8f, 0f),
                new Vector3(1.4f, 0.3f, 0.3f), _palette.Get(Granite));
            Shapes.Visual(PrimitiveType.Cube, "Top", crossParent, new Vector3(0f, 4.3f, 0f),
                new Vector3(0.3f, 0.8f, 0.3f), _palette.Get(Granite));

            // The cathedral's front is at z 22, and Cathedral lays its nave out from there toward
            // +z.
            Cathedral(theme, new Vector3(0f, 0f, 22f));

            // The market: two rows of stalls with red, blue or yellow wraps
            // over them, turned in to face each other.
            var wraps = new[] { new Color(0.85f, 0.2f, 0.2f), new Color(0.2f, 0.45f, 0.8f),
                new Color(0.95f, 0.75f, 0.2f) };
            // Even indices go to x -19 and odd ones to x 19, in rows at z -6, 3 and 12. The yaw of
            // side*-90 gives +90° on the left and -90° on the right, so the rows face each other.
            // The wraps are index%3, giving red, yellow, blue on the left and blue, red, yellow on
            // the right.
            for (var index = 0; index < 6; index++)
            {
                var side = index % 2 == 0 ? -1f : 1f;
                var spot = new Vector3(side * 19f, 0f, -6f + (index / 2) * 9f);
                StreetStall(theme, spot, side * -90f, wraps[index % 3]);
            }

            // The monastery.
            Monastery(theme, new Vector3(-56f, 0f, 10f));

            // The castle group is raised by the same 9 passed to EraHill as the hill's height, so
            // the keep sits on the summit.
            var keepHill = new Vector3(66f, 0f, 70f);
            EraHill(theme, "CastleHill", keepHill, 30f, 9f, new Color(0.42f, 0.58f, 0.32f));
            var keep = Shapes.Group("Castle", theme, keepHill + Vector3.up * 9f).transform;
            // The keep is 8 wide and 13 tall at the group's origin; the merlons, door and flag
            // below are placed against these sizes.
            EraBlock(keep, "Keep", Vector3.zero, new Vector3(8f, 13f, 8f), Granite, 0f, solid: true);
            // Four merlons at ±3.3 sit inside the 4-unit half width, at y 13.5 on top of the
            // 13-tall keep.
            for (var xPost = -1; xPost <= 1; xPost += 2)
                for (var zPost = -1; zPost <= 1; zPost += 2)
                    Shapes.Visual(PrimitiveType.Cube, "Merlon", keep,
                        new Vector3(xPost * 3.3f, 13.5f, zPost * 3.3f),
                        new Vector3(1.2f, 1f, 1.2f), _palette.Get(Granite));
            // z -4.02 sets the door just in front of the keep's face at -4, so the two never share
            // a plane.
            Shapes.Visual(PrimitiveType.Cube, "Door", keep, new Vector3(0f, 1.3f, -4.02f),
                new Vector3(1.6f, 2.6f, 0.05f), _palette.Get(GreyboxPalette.Dark));
                        // A two-unit cylinder scaled 2.5 in y and centred at 16 runs from 13.5 to
                        // 18.5, starting on the keep's roof.
                        Shapes.Visual(PrimitiveType.Cylinder, "FlagPole", keep,
                new Vector3(0f, 16f, 0f), new Vector3(0.12f, 2.5f, 0.12f),
                _palette.Get(GreyboxPalette.Dark));
            // The offset of 0.9 is half the flag's 1.8 width, so its inner edge meets the pole.
            Shapes.Visual(PrimitiveType.Cube, "Flag", keep,
                new Vector3(0.9f, 17.6f, 0f), new Vector3(1.8f, 1f, 0.04f),
                _palette.Get(new Color(0.8f, 0.15f, 0.2f)));
            // This runs after every keep part is placed; anything added under keep after this
            // point is outside this call.
            Batching.Combine(keep.gameObject);
            // Each stand of trees gets its own seed: 1101, 1102 and 1103.
            EraTrees(theme, "trees", 18, new Vector3(-90f, 0f, 50f), new Vector2(20f, 50f), 1101, 0f);
            // A pine wood.
            EraTrees(theme, "pines", 14, new Vector3(80f, 0f, -40f), new Vector2(25f, 40f), 1102, 0f);
            EraTrees(theme, "trees", 10, new Vector3(-80f, 0f, -70f), new Vector2(25f, 20f), 1103, 0f);
        }

        /// <summary>
        /// The cathedral - nave, aisles, transept, a round apse, and twin west
        /// towers of different heights, both still in their timber scaffolding.
        /// </summary>
        private void Cathedral(Transform theme, Vector3 front)
        {
            // All the cathedral's parts are placed under this group, so their positions are
            // relative to front.
            var cathedral = Shapes.Group("Cathedral", theme, front).transform;

            // Nave, with the aisles kept LOW beside it.
            EraBlock(cathedral, "Nave", new Vector3(0f, 0f, 20f), new Vector3(14f, 15f, 40f), Granite, 0f, solid: true);
            // Aisles at x ±10, 6 wide, span 7 to 13, which puts them flush against the 14-wide
            // nave.
            for (var side = -1; side <= 1; side += 2)
                EraBlock(cathedral, "Aisle", new Vector3(side * 10f, 0f, 22f),
                    new Vector3(6f, 9f, 36f), Color.Lerp(Granite, Color.white, 0.08f), 0f, solid: true);

            // Transepts either side.
            EraBlock(cathedral, "Transept", new Vector3(0f, 0f, 26f),
                new Vector3(36f, 13f, 9f), Granite, 0f, solid: true);

            // Eastern end: a round apse with a cone for a roof.
            Shapes.Solid(PrimitiveType.Cylinder, "Apse", cathedral, new Vector3(0f, 5f, 40f),
                new Vector3(12f, 5f, 12f), _palette.Get(Granite));
            // The apse is a two-unit cylinder scaled 5 and centred at 5, so it tops out at 10,
            // where this roof starts. The roof's 6.6 radius overhangs the 6-unit wall by 0.6.
            EraCone(cathedral, "ApseRoof", new Vector3(0f, 10f, 40f), 6.6f, 3f, RoofTile, 9);

            // Twin tile-roofed ridges over the nave.
            for (var side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "Roof", cathedral,
                    new Vector3(side * 3.4f, 16.6f, 20f), new Vector3(8.2f, 0.3f, 40.4f),
                    _palette.Get(RoofTile), Quaternion.Euler(0f, 0f, side * -24f));

            // Portal: dark doorway, stepped archivolts, a rose window over it.
            var darkStone = _palette.Get(new Color(0.18f, 0.15f, 0.14f));
            // The nave is placed at z 20 and is 40 deep, so if its footprint is centred its front
            // face is at z 0. The portal at -0.03 sits just in front of that face.
            Shapes.Visual(PrimitiveType.Cube, "Portal", cathedral, new Vector3(0f, 2.6f, -0.03f),
                new Vector3(4f, 5.2f, 0.06f), darkStone);
            // A 90° turn about x stands the flat disc upright, centred at the doorway's 5.2 top,
            // to round it off.
            Shapes.Visual(PrimitiveType.Cylinder, "PortalArch", cathedral, new Vector3(0f, 5.2f, -0.03f),
                new Vector3(4f, 0.03f, 4f), darkStone, Quaternion.Euler(90f, 0f, 0f));
            // The bands grow 4.8, 5.6 and 6.4 wide, step forward to z -0.06, -0.08 and -0.10, and
            // blend 0.2, 0.3 and 0.4 toward white.
            for (var band = 0; band < 3; band++)
                Shapes.Visual(PrimitiveType.Cylinder, "Archivolt", cathedral,
                    new Vector3(0f, 5.2f, -0.06f - band * 0.02f),
                    new Vector3(4.8f + band * 0.8f, 0.02f, 4.8f + band * 0.8f),
                    _palette.Get(Color.Lerp(Granite, Color.white, 0.2f + band * 0.1f)),
                    Quaternion.Euler(90f, 0f, 0f));
            // The rose window is placed at 10.5, well above the portal and its bands.
            Shapes.Visual(PrimitiveType.Cylinder, "Rose", cathedral, new Vector3(0f, 10.5f, -0.05f),
                new Vector3(3f, 0.04f, 3f), _palette.Get(new Color(0.35f, 0.5f, 0.85f), glow: true),
                Quaternion.Euler(90f, 0f, 0f));

            // Windows down both side walls.
            for (var side = -1; side <= 1; side += 2)
                for (var bay = 0; bay < 5; bay++)
                    Shapes.Visual(PrimitiveType.Cube, "Window", cathedral,
                        new Vector3(side * 13.03f, 5f, 6f + bay * 6f), new Vector3(0.06f, 2.2f, 1f), darkStone);

            // The twin west towers - one taller than the other, each standing
            // in a scaffold of timber with planks across its front.
            for (var side = -1; side <= 1; side += 2)
            {
                // The left tower (side -1) is 18 tall and the right one is 12.
                var tower = new Vector3(side * 10.5f, 0f, 0f);
                EraBlock(cathedral, "Tower", tower, new Vector3(6f, side < 0 ? 18f : 12f, 6f), Granite, 0f, solid: true);
                // This repeats the height choice made in the tower's EraBlock call; the two must
                // stay equal or the scaffold will not fit the tower.
                var top = side < 0 ? 18f : 12f;
                // Four poles stand at ±3.6, 0.6 outside the tower's 3-unit half width. A half
                // height of (top+4)/2, centred at the same value, runs each pole from the ground
                // to 4 above the tower's top.
                for (var x = -1; x <= 1; x += 2)
                    for (var z = -1; z <= 1; z += 2)
                        Shapes.Solid(PrimitiveType.Cylinder, "Scaffold", cathedral,
                            tower + new Vector3(x * 3.6f, (top + 4f) / 2f, z * 3.6f),
                            new Vector3(0.18f, (top + 4f) / 2f, 0.18f), _palette.Get(Timber));
                // Planks are placed every 4 units from 4 while below top+3: the 18-tall tower gets
                // 4, 8, 12, 16 and 20, and the 12-tall tower gets 4, 8 and 12.
                for (var height = 4f; height < top + 3f; height += 4f)
                    Shapes.Visual(PrimitiveType.Cube, "Plank", cathedral, tower + new Vector3(0f, height, -3.6f),
                        new Vector3(7.4f, 0.12f, 0.8f), _palette.Get(Timber));
            }

            // The builders' stone blocks, stacked by the towers.
            for (var block = 0; block < 7; block++)
                EraBlock(theme, "Block", front + new Vector3(16f + (block % 3) * 1.6f, (block / 3) * 0.9f, -4f + (block % 2) * 1.2f),
                    new Vector3(1.4f, 0.9f, 1f), Granite, block * 7f, solid: true);

            // The builders' blocks were placed under theme rather than the cathedral group, so
            // this call does not combine them with the cathedral.
            Batching.Combine(cathedral.gameObject);
        }
    }
}
