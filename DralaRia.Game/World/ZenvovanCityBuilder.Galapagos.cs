/*
 * Builds themed island decoration out of primitive shapes: a scalable stone statue, and the
 * Galapagos, Madagascar and Outback island dressings with their animal models. Each static prop
 * follows the same pattern: pick a point with island.At, skip it when island.IsFree reports the
 * spot taken, create a parent with Facing or Shapes.Group, add the parts under it, merge them with
 * Batching.Combine, then reserve the spot with island.Take so later placements avoid it. Moving
 * animals are handed to WanderingBeast together with a model-building method (GiantTortoise,
 * Lemur, Kangaroo) that adds parts to a given transform and returns a Vector3. Materials come from
 * _palette keyed by colour, and the windmill fan is the only part given a runtime Spinner
 * component here.
 */
using DralaRia.Content;
using DralaRia.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Behaviour = UnityEngine.Behaviour;
namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Every offset and size is multiplied by scale, so the whole statue grows uniformly about
        /// its base point at. The body is centred 1.2 units up with a height of 2.4, which puts its
        /// bottom at at. The loop over side = -1 and +1 mirrors eyes, ears and arms across the
        /// centre line.
        /// </summary>
        private void Moai(Transform parent, Vector3 at, float scale, bool hat, Color tuff)
        {
            Material rock = _palette.Get(tuff);
            // A darker shade of the same stone, 45% of the way to black, for the carved details.
            Material carved = _palette.Get(Color.Lerp(tuff, Color.black, 0.45f));
            Shapes.Solid(PrimitiveType.Cube, "Body", parent, at + new Vector3(0f, 1.2f, 0f) * scale,
                new Vector3(1.5f, 2.4f, 1f) * scale, rock);
            Shapes.Solid(PrimitiveType.Cube, "Head", parent, at + new Vector3(0f, 3.3f, 0.05f) * scale,
                new Vector3(1.25f, 1.9f, 1.05f) * scale, rock);
            Shapes.Visual(PrimitiveType.Cube, "Brow", parent, at + new Vector3(0f, 3.75f, 0.6f) * scale,
                new Vector3(1.2f, 0.3f, 0.25f) * scale, rock);
            Shapes.Visual(PrimitiveType.Cube, "Nose", parent, at + new Vector3(0f, 3.25f, 0.65f) * scale,
                new Vector3(0.32f, 0.85f, 0.32f) * scale, rock);
            Shapes.Visual(PrimitiveType.Cube, "Lips", parent, at + new Vector3(0f, 2.65f, 0.58f) * scale,
                new Vector3(0.6f, 0.12f, 0.1f) * scale, carved);
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Eye", parent, at + new Vector3(side * 0.32f, 3.5f, 0.55f) * scale,
                    new Vector3(0.3f, 0.18f, 0.05f) * scale, carved);
                Shapes.Visual(PrimitiveType.Cube, "Ear", parent, at + new Vector3(side * 0.66f, 3.3f, 0.05f) * scale,
                    new Vector3(0.1f, 1.1f, 0.35f) * scale, rock);
                Shapes.Visual(PrimitiveType.Cube, "Arm", parent, at + new Vector3(side * 0.77f, 1.4f, 0.1f) * scale,
                    new Vector3(0.08f, 1.6f, 0.3f) * scale, carved);
            }
            // The hat is centred at 4.6, just above the head, whose centre is 3.3 and whose height
            // is 1.9, so the head's top is at 4.25.
            if (hat)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Pukao", parent, at + new Vector3(0f, 4.6f, -0.05f) * scale,
                    new Vector3(1.1f, 0.35f, 1.1f) * scale, _palette.Get(new Color(0.62f, 0.28f, 0.2f)));
            }
        }

        // --- Galapagos (show-don't-tell) ------------------------------------------------------------

        private void GalapagosIsland(BuiltIsland island, Transform theme)
        {
            Material stone = _palette.Get(new Color(0.15f, 0.14f, 0.15f));

            // Giant tortoises wandering the long clear stretch before the lava fields.
            for (int t = 0; t < 5; t++)
            {
                // Start points step along the island by SprintLength from 140; all five tortoises
                // get the same second point and Vector2, so only the starts differ.
                WanderingBeast(theme, "GiantTortoise", island.At(140f + t * SprintLength, 0.4f),
                    island.At(180f, 0.35f), new Vector2(10f, 8f), 0.25f, 0f, GiantTortoise);
            }

            // Static colour: marine iguanas on the lava rocks, the boobies by the shore.
            // Pure ornament — no motion script.
            Material lava = _palette.Get(new Color(0.22f, 0.22f, 0.2f));
            Material salt = _palette.Get(new Color(0.55f, 0.35f, 0.25f));
            // Six candidate rocks at 165, 177 … 225. Any whose 1.8 radius is already taken is
            // skipped, so fewer than six may appear.
            for (int r = 0; r < 6; r++)
            {
                Vector3 at = island.At(165f + r * 12f, 0.9f);
                if (!island.IsFree(at, 1.8f)) continue;
                Transform rock = Facing(theme, "LavaRock", island, at);
                Shapes.Solid(PrimitiveType.Sphere, "Rock", rock, new Vector3(0f, 0.2f, 0f), new Vector3(2.6f, 1f, 2f), stone);
                // The iguana group sits 0.72 above the rock's origin, on top of the flattened
                // sphere, and each one is turned r * 60 degrees so the six face different ways.
                Transform iguana = Shapes.Group("MarineIguana", rock, new Vector3(0f, 0.72f, 0f),
                    Quaternion.Euler(0f, r * 60f, 0f)).transform;
                Shapes.Visual(PrimitiveType.Capsule, "Body", iguana, new Vector3(0f, 0f, 0f),
                    new Vector3(0.25f, 0.4f, 0.2f), lava, Quaternion.Euler(90f, 0f, 0f), smooth: true);
                Shapes.Visual(PrimitiveType.Sphere, "Head", iguana, new Vector3(0f, 0.04f, 0.45f),
                    new Vector3(0.18f, 0.15f, 0.22f), lava, smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Tail", iguana, new Vector3(0f, -0.04f, -0.7f),
                    new Vector3(0.1f, 0.06f, 0.7f), lava);
                Shapes.Visual(PrimitiveType.Cube, "Crest", iguana, new Vector3(0f, 0.12f, 0.1f),
                    new Vector3(0.03f, 0.08f, 0.5f), salt);
                // Combine runs after every part is parented, so the iguana is merged together with
                // its rock; parts added later would not be included.
                Batching.Combine(rock.gameObject);
                island.Take(at, 1.8f);
            }
            // Boobies at 60, 76, 92 and 108, each spun b * 70 degrees so they do not all look the
            // same way. Their parts are not passed to Batching.Combine.
            for (int b = 0; b < 4; b++)
            {
                Vector3 at = island.At(60f + b * 16f, 0.55f);
                if (!island.IsFree(at, 0.8f)) continue;
                Transform booby = Facing(theme, "BlueFootedBooby", island, at);
                booby.Rotate(0f, b * 70f, 0f);
                Shapes.Visual(PrimitiveType.Sphere, "Body", booby, new Vector3(0f, 0.45f, 0f),
                    new Vector3(0.35f, 0.45f, 0.4f), _palette.Get(new Color(0.55f, 0.42f, 0.3f)), smooth: true);
                Shapes.Visual(PrimitiveType.Sphere, "Breast", booby, new Vector3(0f, 0.45f, 0.1f),
                    new Vector3(0.3f, 0.38f, 0.3f), _palette.Get(GreyboxPalette.White), smooth: true);
                Shapes.Visual(PrimitiveType.Sphere, "Head", booby, new Vector3(0f, 0.82f, 0.08f),
                    Vector3.one * 0.2f, _palette.Get(new Color(0.85f, 0.82f, 0.75f)), smooth: true);
                Shapes.Visual(PrimitiveType.Cube, "Beak", booby, new Vector3(0f, 0.8f, 0.24f),
                    new Vector3(0.05f, 0.05f, 0.18f), _palette.Get(new Color(0.45f, 0.55f, 0.65f)));
                // f = -1 and +1 mirror the bright blue feet either side of the centre line.
                for (int f = -1; f <= 1; f += 2)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Foot", booby, new Vector3(f * 0.09f, 0.03f, 0.06f),
                        new Vector3(0.12f, 0.05f, 0.2f), _palette.Get(new Color(0.15f, 0.65f, 0.95f)));
                }
                island.Take(at, 0.8f);
            }

            // Prickly pear — green paddles on a short trunk.
            for (int p = 0; p < 4; p++)
            {
                Vector3 at = island.At(210f + p * 25f, 0.55f);
                if (!island.IsFree(at, 1.5f)) continue;
                Transform cactus = Facing(theme, "PricklyPear", island, at);
                Material paddle = _palette.Get(new Color(0.35f, 0.55f, 0.3f));
                Shapes.Solid(PrimitiveType.Cylinder, "Trunk", cactus, new Vector3(0f, 1f, 0f),
                    new Vector3(0.35f, 1f, 0.35f), _palette.Get(new Color(0.5f, 0.42f, 0.32f)));
                // Five pads fan out across x from -0.7 to 0.7, alternate between heights 2.2 and
                // 2.7 by c % 2, and roll from -30 to +30 degrees with (c - 2) * 15, so the outer
                // pads lean away from the trunk.
                for (int c = 0; c < 5; c++)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Pad", cactus,
                        new Vector3((c - 2) * 0.35f, 2.2f + (c % 2) * 0.5f, 0f),
                        new Vector3(0.6f, 0.75f, 0.15f), paddle,
                        Quaternion.Euler(0f, c * 35f, (c - 2) * 15f), smooth: true);
                }
                Batching.Combine(cactus.gameObject);
                island.Take(at, 1.5f);
            }
        }

        Vector3 GiantTortoise(Transform model)
        {
            Material shell = _palette.Get(new Color(0.3f, 0.27f, 0.22f));
            Material skin = _palette.Get(new Color(0.42f, 0.4f, 0.35f));
            Shapes.Visual(PrimitiveType.Sphere, "Shell", model, new Vector3(0f, 0.75f, 0f),
                new Vector3(1.4f, 1f, 1.7f), shell, smooth: true);
            Shapes.Visual(PrimitiveType.Cylinder, "Neck", model, new Vector3(0f, 0.75f, 0.95f),
                new Vector3(0.22f, 0.3f, 0.22f), skin, Quaternion.Euler(60f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.95f, 1.2f),
                new Vector3(0.26f, 0.22f, 0.32f), skin, smooth: true);
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Leg", model, new Vector3(sx * 0.5f, 0.22f, sz * 0.55f),
                        new Vector3(0.3f, 0.22f, 0.3f), skin);
                }
            }
            // The value goes back through the delegate to WanderingBeast; x matches the shell's
            // 1.4 width.
            return new Vector3(1.4f, 1.25f, 2f);
        }


        // --- Madagascar (show-don't-tell) ----------------------------------------------------------

        // The geotourism site: the Avenue of the Baobabs — eight trees along one road is the image.

        void MadagascarIsland(BuiltIsland island, Transform theme)
        {
            // The avenue group sits at the island centre and is turned to face
            // island.Towards(150f), so the road and the tree positions derived from it share that
            // heading.
            Transform avenue = Shapes.Group("Avenue", theme, OnGround(island.Centre),
                Quaternion.LookRotation(island.Towards(150f))).transform;
            Shapes.Visual(PrimitiveType.Cube, "Road", avenue, new Vector3(0f, 0.03f, 0f),
                new Vector3(4f, 0.04f, 52f), _palette.Get(new Color(0.72f, 0.42f, 0.28f)));
            Batching.Combine(avenue.gameObject);
            Material bark = _palette.Get(new Color(0.6f, 0.48f, 0.4f));
            Material crown = _palette.Get(new Color(0.35f, 0.5f, 0.25f));
            // Profile points run from (1, 0) to (0, 1): the second component climbs from 0 to 1
            // while the first swells to 1.1, tapers to 0.5 and ends at 0.
            Vector2[] profile =
            {
                new Vector2(1f, 0f), new Vector2(1.1f, 0.25f), new Vector2(0.95f, 0.6f),
                new Vector2(0.65f, 0.9f), new Vector2(0.5f, 1f), new Vector2(0f, 1f)
            };
            for (int i = 0; i < 8; i++)
            {
                // Even i goes on the left (-1) and odd i on the right (+1).
                float side = i % 2 == 0 ? -1f : 1f;
                // Integer division pairs the trees: i/2 gives 0, 0, 1, 1, 2, 2, 3, 3, so along is
                // -20, -20, -8, -8, 4, 4, 16, 16.
                float along = -20f + (i / 2) * 12f;
                // side * 2 staggers each pair along the road. For example, i = 0 lands at local
                // (-5.5, 0, -22) and i = 1 at (5.5, 0, -18). TransformPoint turns this into a
                // world position along the rotated avenue, even though the tree itself is parented
                // to theme.
                Vector3 at = avenue.TransformPoint(new Vector3(side * 5.5f, 0f, along + side * 2f));
                if (!island.IsFree(at, 2.5f)) continue;
                // Heights cycle through 9, 10.5 and 12 by i % 3, so neighbouring trees differ.
                float height = 9f + (i % 3) * 1.5f;
                Transform tree = Shapes.Group("Baobab", theme, OnGround(at),
                    Quaternion.Euler(0f, i * 47f, 0f)).transform;
                Lathed(tree, "Trunk", Vector3.zero, "Baobab", profile, 8, new Vector3(1.3f, height, 1.3f), bark);
                for (int b = 0; b < 5; b++)
                {
                    // Five directions 72 degrees apart. Each branch starts 0.7 out from the trunk
                    // axis, tilted 50 degrees outward, and its leaf clump sits farther out at 1.5
                    // and 0.7 higher.
                    Quaternion dir = Quaternion.Euler(0f, b * 72f, 0f);
                    Shapes.Visual(PrimitiveType.Cylinder, "Branch", tree,
                        new Vector3(0f, height + 0.4f, 0f) + dir * new Vector3(0f, 0f, 0.7f),
                        new Vector3(0.18f, 0.9f, 0.18f), bark, dir * Quaternion.Euler(50f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Sphere, "Leaves", tree,
                        new Vector3(0f, height + 1.1f, 0f) + dir * new Vector3(0f, 0f, 1.5f),
                        new Vector3(1.4f, 0.6f, 1.4f), crown, smooth: true);
                }
                Batching.Combine(tree.gameObject);
                island.Take(at, 2.5f);
            }
            // Reserves the road's centre line after the trees, in nine 2.5-radius spots at z =
            // -24, -18 … 24, so later placements keep off the road without blocking the tree
            // checks above.
            for (float z = -24f; z <= 24f; z += 6f)
            {
                island.Take(avenue.TransformPoint(new Vector3(0f, 0f, z)), 2.5f);
            }
            // Lemurs — the signature animal.
            for (int l = 0; l < 6; l++)
            {
                // Six lemurs start at 60, 90 … 210, all sharing the same second point.
                WanderingBeast(theme, "Lemur", island.At(60f + l * 30f, 0.5f), island.At(200f, 0.4f),
                    new Vector2(10f, 8f), 1f, 0.25f, Lemur);
            }
        }

        Vector3 Lemur(Transform model)
        {
            Material grey = _palette.Get(new Color(0.6f, 0.58f, 0.56f));
            Material cream = _palette.Get(GreyboxPalette.White);
            Material dark = _palette.Get(new Color(0.08f, 0.08f, 0.08f));
            Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.35f, 0f),
                new Vector3(0.28f, 0.3f, 0.28f), grey, Quaternion.Euler(70f, 0f, 0f), smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.55f, 0.32f),
                new Vector3(0.2f, 0.18f, 0.24f), cream, smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Snout", model, new Vector3(0f, 0.52f, 0.45f),
                new Vector3(0.08f, 0.07f, 0.1f), dark, smooth: true);
            for (int e = -1; e <= 1; e += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "EyePatch", model, new Vector3(e * 0.06f, 0.58f, 0.42f),
                    Vector3.one * 0.06f, dark);
            }
            // The famous ringed tail — banded, longer than the body.
            for (int band = 0; band < 10; band++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Tail", model, new Vector3(0f, 0.3f + band * 0.09f, -0.35f - band * 0.02f),
                    new Vector3(0.09f, 0.045f, 0.09f), band % 2 == 0 ? dark : cream);
            }
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Leg", model, new Vector3(sx * 0.1f, 0.1f, sz * 0.12f),
                        new Vector3(0.06f, 0.1f, 0.06f), grey);
                }
            }
            // y of 1.2 reaches above the top tail band at 1.11, which is the model's highest part.
            return new Vector3(0.35f, 1.2f, 0.9f);
        }


        // --- Outback (show-don't-tell) -------------------------------------------------------------

        // The geotourism site: Uluru itself, one great red rock in a flat plain.

        void OutbackIsland(BuiltIsland island, Transform theme)
        {
            Vector3 at = island.At(200f, 0.2f);
            // The extra 90-degree turn after Facing swings the rock's long 24-unit axis across the
            // facing direction.
            Transform rock = Facing(theme, "RedRock", island, at);
            rock.Rotate(0f, 90f, 0f);
            Color ochre = new Color(0.72f, 0.33f, 0.18f);
            // Centred on the rock's origin, so the lower half of the ellipsoid is below the
            // placement point.
            Shapes.Solid(PrimitiveType.Sphere, "Rock", rock, new Vector3(0f, 0f, 0f),
                new Vector3(24f, 16f, 11f), _palette.Get(ochre));
            // Vertical weathering grooves down the face — Uluru's striations, long-shot ornament.
            for (int s = 0; s < 6; s++)
            {
                // Six grooves at x = -8, -4.8, -1.6, 1.6, 4.8 and 8. The z term pulls the outer
                // ones back to follow the curved face: s = 0 gives 5.35 - 2.5 * 0.2 = 4.85, and s
                // = 2 or 3 gives 5.25.
                Shapes.Visual(PrimitiveType.Cube, "Groove", rock, new Vector3(-8f + s * 3.2f, 3.5f, 5.35f - Mathf.Abs(s - 2.5f) * 0.2f),
                    new Vector3(0.25f, 6f, 0.2f), _palette.Get(Color.Lerp(ochre, Color.black, 0.3f)),
                    Quaternion.Euler(-15f, 0f, 0f));
            }
            Batching.Combine(rock.gameObject);
            // 12.5 is just over half the rock's 24-unit length. Because the rock is reserved
            // before the eucalypts, any tree spot inside it fails IsFree and is skipped.
            island.Take(at, 12.5f);
            // Kangaroos.
            for (int k = 0; k < 6; k++)
            {
                // Six kangaroos start at 40, 85 … 265.
                WanderingBeast(theme, "Kangaroo", island.At(40f + k * 45f, 0.55f),
                    island.At(230f, 0.5f), new Vector2(10f, 8f), 2f, 0.45f, Kangaroo);
            }
            // Eucalypts — spread-topped, pale-trunked.
            for (int e = 0; e < 7; e++)
            {
                Vector3 tp = island.At(60f + e * 40f, 0.66f);
                if (!island.IsFree(tp, 2.5f)) continue;
                Transform tree = Facing(theme, "Eucalyptus", island, tp);
                Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0f, 2.5f, 0f),
                    new Vector3(0.4f, 2.5f, 0.4f), _palette.Get(new Color(0.88f, 0.86f, 0.8f)));
                for (int b = 0; b < 3; b++)
                {
                    // Three crowns at x = -1.1, 0 and 1.1; the middle one (b = 1) is raised 0.6
                    // and pushed 0.6 forward, which breaks the row into a spread top.
                    Shapes.Visual(PrimitiveType.Sphere, "Crown", tree,
                        new Vector3((b - 1) * 1.1f, 5.2f + (b % 2) * 0.6f, (b % 2) * 0.6f),
                        new Vector3(2.4f, 1.6f, 2.2f), _palette.Get(new Color(0.48f, 0.58f, 0.48f)),
                        smooth: true);
                }
                Batching.Combine(tree.gameObject);
                island.Take(tp, 2.5f);
            }
            // The windmill water pump, its fan slowly turning.
            Vector3 w = island.At(-100f, 0.55f);
            Transform mill = Facing(theme, "WaterPump", island, w);
            Material metal = _palette.Get(new Color(0.55f, 0.55f, 0.58f));
            for (int lx = -1; lx <= 1; lx += 2)
            {
                for (int lz = -1; lz <= 1; lz += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Leg", mill, new Vector3(lx * 0.6f, 3.5f, lz * 0.6f),
                        new Vector3(0.12f, 7.1f, 0.12f), metal,
                        Quaternion.Euler(lz * -4.5f, 0f, lx * 4.5f));
                }
            }
            Transform fan = Shapes.Group("Fan", mill, new Vector3(0f, 7.3f, 0.4f)).transform;
            for (int v = 0; v < 12; v++)
            {
                // Each vane is offset 0.9 along the same rotation it is given, so all twelve, 30
                // degrees apart, radiate from the hub at the fan origin.
                Shapes.Visual(PrimitiveType.Cube, "Vane", fan, Quaternion.Euler(0f, 0f, v * 30f) * new Vector3(0f, 0.9f, 0f),
                    new Vector3(0.3f, 1.4f, 0.03f), metal, Quaternion.Euler(0f, 0f, v * 30f));
            }
            // The rotation is about the fan's local z, the axis the vanes were laid out around, so
            // they turn in their own plane.
            fan.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 60f);
            Shapes.Solid(PrimitiveType.Cylinder, "Trough", mill, new Vector3(1.8f, 0.4f, 1.5f),
                new Vector3(2.6f, 0.4f, 1f), metal);
            // A 3-unit radius covers the tower and the trough set 1.8 and 1.5 out from it.
            island.Take(w, 3f);
        }

        Vector3 Kangaroo(Transform model)
        {
            Material fur = _palette.Get(new Color(0.68f, 0.45f, 0.3f));
            Material dark = _palette.Get(new Color(0.2f, 0.12f, 0.08f));
            Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.85f, 0f),
                new Vector3(0.45f, 0.55f, 0.45f), fur, Quaternion.Euler(25f, 0f, 0f), smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 1.5f, 0.3f),
                new Vector3(0.24f, 0.24f, 0.36f), fur, smooth: true);
            for (int e = -1; e <= 1; e += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Ear", model, new Vector3(e * 0.08f, 1.72f, 0.22f),
                    new Vector3(0.06f, 0.2f, 0.04f), fur);
                // The same e loop places both ears, both long feet and both eyes in mirrored
                // pairs.
                Shapes.Visual(PrimitiveType.Cube, "Foot", model, new Vector3(e * 0.15f, 0.06f, 0.15f),
                    new Vector3(0.12f, 0.1f, 0.55f), fur);
                Shapes.Visual(PrimitiveType.Sphere, "Eye", model, new Vector3(e * 0.08f, 1.55f, 0.46f),
                    Vector3.one * 0.05f, dark);
            }
            // Tilted -70 degrees about x so the tail trails back and down behind the body at z =
            // -0.6.
            Shapes.Visual(PrimitiveType.Cylinder, "Tail", model, new Vector3(0f, 0.35f, -0.6f),
                new Vector3(0.14f, 0.55f, 0.14f), fur, Quaternion.Euler(-70f, 0f, 0f));
            // z of 1.3 spans roughly from the tail behind the body to the head in front.
            return new Vector3(0.6f, 1.8f, 1.3f);
        }
    }
}
