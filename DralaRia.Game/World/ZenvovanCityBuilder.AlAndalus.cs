/*
 * Builds the static scenery for two districts, Al-Andalus and the port of Palos, as child objects
 * under a caller-supplied theme transform, using the shared Shapes and Era* builders with
 * materials from _palette. AlAndalusWorld places a mosque, a turning noria with its piers, an arch
 * aqueduct, a souk of stalls, the Alhambra on its hill and tree groves; PalosWorld places a wharf,
 * ships, quayside props, houses and two churches. Most coordinates are local to the theme or to a
 * group made from it, and a composite group is passed to Batching.Combine only once all of its
 * children exist. Art prefabs (_art), wind sway (_wind) and boats (_vehicles) come from other
 * members this partial class shares.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds one market stall in its own group, turned by yaw, so every offset below is local
        /// to the stall. The board is 3 wide and 1.4 deep at height 0.9, and the awning colour
        /// alternates with Whitewash across the slats.
        /// </summary>
        private void StreetStall(Transform theme, Vector3 position, float yaw, Color awning)
        {
            Transform stall = Shapes.Group("Stall", theme, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            Shapes.Bevel("Board", stall, new Vector3(0f, 0.9f, 0f), new Vector3(3f, 0.12f, 1.4f),
                0.03f, _palette.Get(Timber));
            // Four corner posts at x ±1.45 and z ±0.8 sit just inside the board's ±1.5 by ±0.7
            // edge. A Unity cylinder is 2 units tall at scale 1, so a y scale of 1.25 centred at
            // 1.25 spans 0 to 2.5, just under the awning at 2.55.
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", stall,
                        new Vector3(x * 1.45f, 1.25f, z * 0.8f), new Vector3(0.1f, 1.25f, 0.1f),
                        _palette.Get(Timber));
                }
            }

            // Five slats at x -1.2, -0.6, 0, 0.6 and 1.2, each 0.6 wide, abut to cover -1.5 to
            // 1.5, the board's full width. Slats 0, 2 and 4 take the awning colour and slats 1 and
            // 3 take Whitewash.
            for (int slat = 0; slat < 5; slat++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Awning", stall,
                    new Vector3(-1.2f + slat * 0.6f, 2.55f, 0f), new Vector3(0.6f, 0.08f, 2f),
                    _palette.Get(slat % 2 == 0 ? awning : Whitewash),
                    Quaternion.Euler(-10f, 0f, 0f));
            }

            Color[] palette =
            {
                new(0.85f, 0.2f, 0.15f),
                new(0.5f, 0.75f, 0.2f),
                new(1f, 0.6f, 0.1f)
            };
            // Six fruit spheres run from x -1.1 to 1.1 in steps of 0.44 and alternate between z 0
            // and 0.2. The three colours cycle, so k = 4 takes palette[1].
            for (int k = 0; k < 6; k++)
            {
                EraProp(stall, PrimitiveType.Sphere,
                    new Vector3(-1.1f + k * 0.44f, 1.15f, 0.2f * (k % 2)),
                    Vector3.one * 0.3f, palette[k % palette.Length], 0.3f, "prop.fruit");
            }
        }

        /// <summary>
        /// Lays out a cloister around a square garden: granite wings on the north, west and south,
        /// a column gallery on each of the four sides with the east side's middle column left out,
        /// and a scribe's desk inside the north gallery.
        /// </summary>
        private void Monastery(Transform theme, Vector3 centre)
        {
            Transform m = Shapes.Group("Monastery", theme, centre).transform;
            EraBlock(m, "WingNorth", new Vector3(0f, 0f, 15f), new Vector3(36f, 7f, 6f), Granite, 0f, true);
            EraBlock(m, "WingWest", new Vector3(-15f, 0f, 0f), new Vector3(6f, 7f, 24f), Granite, 0f, true);
            EraBlock(m, "WingSouth", new Vector3(0f, 0f, -15f), new Vector3(36f, 7f, 6f), Granite, 0f, true);
            // Each turn of 90° about y swings the local point (along, 0, 9) round the square. Wing
            // 0 lands on z = +9 (north), wing 1 on x = +9 (east), wing 2 on z = -9 (south) and
            // wing 3 on x = -9 (west).
            for (int wing = 0; wing < 4; wing++)
            {
                Quaternion turn = Quaternion.Euler(0f, wing * 90f, 0f);
                for (int col = 0; col <= 6; col++)
                {
                    // Seven columns per side at -9, -6, -3, 0, 3, 6 and 9. Only along = 0 passes
                    // the |along| < 2 test, so the east side gets six columns and a gap where the
                    // middle one would stand.
                    float along = -9f + col * 18f / 6f;
                    if (wing == 1 && Mathf.Abs(along) < 2f)
                    {
                        continue; // the open east side keeps its gateway
                    }

                    EraColumn(m, turn * new Vector3(along, 0f, 9f), 3f, 0.25f,
                        Color.Lerp(Granite, Color.white, 0.2f));
                }

                // Only the position is rotated and no rotation is passed, so the slab is not
                // turned. Its 24-long axis is therefore switched by hand, along x for the north
                // and south wings and along z for the east and west ones.
                Shapes.Visual(PrimitiveType.Cube, "GalleryRoof", m,
                    turn * new Vector3(0f, 3.25f, 10.5f),
                    wing % 2 == 0 ? new Vector3(24f, 0.3f, 3.4f) : new Vector3(3.4f, 0.3f, 24f),
                    _palette.Get(RoofTile));
            }

            // At 17.6 square the garden spans ±8.8, just inside the column ring at ±9. The four
            // bushes stand at its ±6.5 corners.
            Shapes.Visual(PrimitiveType.Cube, "Garden", m, new Vector3(0f, 0.02f, 0f),
                new Vector3(17.6f, 0.04f, 17.6f), _palette.Get(new Color(0.45f, 0.68f, 0.35f)));
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Bush", m, new Vector3(x * 6.5f, 0.5f, z * 6.5f),
                        new Vector3(1.6f, 1.1f, 1.6f), _palette.Get(new Color(0.3f, 0.55f, 0.28f)));
                }
            }

            // The desk is turned 180° and set at z 10.6, under the north gallery roof at 10.5. Its
            // top is tilted by -20° about x as a sloped writing surface.
            Transform desk = Shapes.Group("Desk", m, new Vector3(-4f, 0f, 10.6f),
                Quaternion.Euler(0f, 180f, 0f)).transform;
            Shapes.Solid(PrimitiveType.Cube, "Leg", desk, new Vector3(0f, 0.5f, 0f),
                new Vector3(0.2f, 1f, 0.2f), _palette.Get(Timber));
            Shapes.Bevel("Top", desk, new Vector3(0f, 1.05f, 0f), new Vector3(1.1f, 0.06f, 0.8f),
                0.02f, _palette.Get(Timber), localRotation: Quaternion.Euler(-20f, 0f, 0f));
            // The two pages sit at x ±0.22 and share the top's -20° tilt. Their z roll is folio ×
            // -4, so the left page gets +4° and the right page -4°.
            for (int folio = -1; folio <= 1; folio += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Page", desk,
                    new Vector3(folio * 0.22f, 1.11f, 0f), new Vector3(0.4f, 0.02f, 0.55f),
                    _palette.Get(new Color(0.98f, 0.95f, 0.85f)), Quaternion.Euler(-20f, 0f, folio * -4f));
            }

            Shapes.Visual(PrimitiveType.Cylinder, "Inkwell", desk, new Vector3(0.48f, 1.2f, 0.25f),
                new Vector3(0.08f, 0.05f, 0.08f), _palette.Get(GreyboxPalette.Dark));
            Batching.Combine(m.gameObject);
        }

        // ------------------------------------------------------------------
        // Second grid block — Al-Andalus: the mosque, a noria and aqueduct,
        // a souk of stalls, the Alhambra and groves of trees.
        // ------------------------------------------------------------------
        private void AlAndalusWorld(Transform theme)
        {
            // The mosque, its minaret marking the district.
            Mosque(theme, new Vector3(-32f, 0f, 4f));
            // The noria — a waterwheel feeding the aqueduct.
            Vector3 hub = new(-10f, 4.8f, 75f);
            // The group's origin is the hub itself, 4.8 up, so anything that spins the group turns
            // the wheel about its axle.
            Transform wheel = Shapes.Group("Noria", theme, hub).transform;
            Material oak = _palette.Get(new Color(0.48f, 0.3f, 0.18f));
            // A 90° roll about z lays the cylinder's axis along world x, so the rim and hub stand
            // upright in the y–z plane. A rim scale of 10.4 gives a radius of 5.2.
            Shapes.Visual(PrimitiveType.Cylinder, "Rim", wheel, Vector3.zero,
                new Vector3(10.4f, 0.25f, 10.4f), oak, Quaternion.Euler(0f, 0f, 90f));
            Shapes.Visual(PrimitiveType.Cylinder, "Hub", wheel, Vector3.zero,
                new Vector3(1f, 0.6f, 1f), oak, Quaternion.Euler(0f, 0f, 90f));
            // Each spoke is one 10-long bar through the hub. Eight bars at 22.5° steps, from 0° to
            // 157.5°, give sixteen arms spaced 22.5° apart.
            for (int spoke = 0; spoke < 8; spoke++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, Vector3.zero,
                    new Vector3(0.2f, 10f, 0.25f), oak, Quaternion.Euler(spoke * 22.5f, 0f, 0f));
            }
            // Sixteen buckets at 22.5° steps cover the full 360°. Each is placed at radius 5.1,
            // just inside the 5.2 rim, and rotated by the same angle so it stays tangent to the
            // wheel.
            for (int bucket = 0; bucket < 16; bucket++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Bucket", wheel,
                    Quaternion.Euler(bucket * 22.5f, 0f, 0f) * new Vector3(0f, 5.1f, 0f),
                    new Vector3(0.7f, 0.4f, 0.5f),
                    _palette.Get(new Color(0.75f, 0.45f, 0.3f)), Quaternion.Euler(bucket * 22.5f, 0f, 0f));
            }
            // The rotation is set on x, the axis the rim and hub were turned onto, so the wheel
            // turns in its own plane.
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(-18f, 0f, 0f);
            // Piers from the harbour to the hub
            for (int x = -1; x <= 1; x += 2)
            {
                // Two piers at x -11.2 and -8.8 straddle the hub's x of -10 at the same z of 75.
                EraBlock(theme, "WheelPier", new Vector3(-10f + x * 1.2f, -0.6f, 75f),
                    new Vector3(0.8f, 5.6f, 1.2f), Granite, 0f, solid: true);
            }

            // Córdoba arch aqueduct carrying water out over the lagoon
            Transform aq = Shapes.Group("Aqueduct", theme, Vector3.zero).transform;
            Color stone = new(0.82f, 0.72f, 0.58f);
            // Six piers at z 68, 63, 58, 53, 48 and 43 run from beside the noria out along the
            // line x = -10.
            for (int pier = 0; pier < 6; pier++)
            {
                EraBlock(aq, "Pier", new Vector3(-10f, 0f, 68f - pier * 5f), new Vector3(1.6f, 9f, 1.4f), stone, 0f, solid: true);
            }

            // The channel is centred at z 55.5 and 27 long, so it spans 42 to 69 and covers the
            // piers, including their 1.4 depth (42.3 to 68.7). Its y of 9 equals the piers'
            // height.
            EraBlock(aq, "Channel", new Vector3(-10f, 9f, 55.5f), new Vector3(1.8f, 1.2f, 27f), stone,
                0f, solid: true);
            // The channel's top is at 9 + 1.2 = 10.2. A water slab 0.05 thick at 10.12 sits just
            // below that rim.
            Shapes.Visual(PrimitiveType.Cube, "Water", aq, new Vector3(-10f, 10.12f, 55.5f),
                new Vector3(1f, 0.05f, 27f), _palette.Get(new Color(0.3f, 0.6f, 0.8f)));
            Batching.Combine(aq.gameObject);

            // The souk — an alley of stalls, each with a coloured awning and a
            // small row of spice cones beside its counter.
            {
                Color[] awnings = { new(0.85f, 0.55f, 0.15f), new(0.2f, 0.55f, 0.5f), new(0.75f, 0.2f, 0.25f) };
                // Even stalls go on the east side (x 19, yaw -90) and odd stalls on the west (x
                // 1.5, yaw 90), so each pair faces across the alley. Integer division pairs them
                // along z: stall 5 is west at z -36 + 2 × 9 = -18 and takes awning colour 5 % 3 =
                // 2.
                for (int stall = 0; stall < 8; stall++)
                {
                    bool east = stall % 2 == 0;
                    StreetStall(theme, new Vector3(east ? 19f : 1.5f, 0f, -36f + (stall / 2) * 9f),
                        east ? -90f : 90f, awnings[stall % awnings.Length]);
                    Color[] spice = { new(0.9f, 0.7f, 0.1f), new(0.75f, 0.2f, 0.1f), new(0.55f, 0.35f, 0.2f) };
                    for (int heap = 0; heap < 3; heap++)
                    {
                        // The three spice cones sit 1.3 beyond the stall's x, away from the alley
                        // (20.3 on the east, 0.2 on the west), at z one unit before, level with
                        // and one unit after the stall's own z.
                        EraCone(theme, "Spice",
                            new Vector3((east ? 19f : 1.5f) + (east ? 1.3f : -1.3f), 0f,
                                -36f + (stall / 2) * 9f - 1f + heap),
                            0.35f, 0.45f, spice[heap], 6, false, 0f);
                    }
                }
            }

            // Alhambra, in a walled garden ON the Sabika hill — the walls
            // stand on the slab itself with a tower at each corner.
            Alhambra(theme, new Vector3(70f, 0f, 0f));

            // A palm promenade.
            EraTrees(theme, "palms", 12, new Vector3(-80f, 0f, 60f), new Vector2(25f, 6f), 1201, 0f);
            // ...and a grove of trees.
            EraTrees(theme, "trees", 10, new Vector3(-90f, 0f, -50f), new Vector2(18f, 40f), 1202, 0f);
        }

        /// <summary>
        /// Builds a walled court and prayer hall. The north wall is at z 34 and the south wall at
        /// -32, and the side walls at x ±26 are 66 long about z 1, so they span exactly -32 to 34
        /// and meet both.
        /// </summary>
        private void Mosque(Transform theme, Vector3 centre)
        {
            Transform m = Shapes.Group("Mosque", theme, centre).transform;
            Color wall = new(0.86f, 0.74f, 0.55f);
            // Walls wrap the court; the south wall leaves a gate in its middle.
            EraBlock(m, "WallNorth", new Vector3(0f, 0f, 34f), new Vector3(53.4f, 9f, 1.4f), wall, 0f, solid: true);
            for (int side = -1; side <= 1; side += 2)
            {
                EraBlock(m, "WallSide", new Vector3(side * 26f, 0f, 1f), new Vector3(1.4f, 9f, 66f), wall, 0f, solid: true);
                // Each south half is centred at x ±14.25 and is 23.5 wide, so it spans 2.5 to 26.
                // That leaves a 5-wide gate between -2.5 and 2.5 and closes against the side walls
                // at ±26.
                EraBlock(m, "WallSouth", new Vector3(side * 28.5f / 2f, 0f, -32f), new Vector3(23.5f, 7f, 1.4f), wall, 0f, solid: true);
                for (int b = 0; b < 8; b++)
                {
                    // Eight buttresses per side, at z -28 + b × 8.5 (from -28 to 31.5), are set at
                    // x ±26.9, outside the side walls' 25.3 to 26.7 thickness.
                    EraBlock(m, "Buttress", new Vector3(side * 26.9f, 0f, -28f + b * 8.5f),
                        new Vector3(0.8f, 8f, 1.6f), wall, 0f, solid: true);
                }
            }

            // The prayer hall: rows of columns under two tiers of arches, each
            // of alternating red and cream voussoir stones, batched into one mesh.
            Material stripeRed = _palette.Get(new Color(0.75f, 0.25f, 0.18f));
            Material stripeCream = _palette.Get(new Color(0.96f, 0.9f, 0.78f));
            Transform arches = Shapes.Group("Arches", m, Vector3.zero).transform;
            // Nine naves are spaced 46/8 = 5.75 apart, from x -23 to 23. Six rows per nave sit at
            // z 5.5, 11, …, 33.
            for (int nave = 0; nave < 9; nave++)
            {
                float along = -23f + nave * (46f / 8f);
                for (int row = 0; row < 6; row++)
                {
                    float across = 5.5f + row * 5.5f;
                    EraColumn(arches, new Vector3(along, 0f, across), 4f, 0.3f,
                        new Color(0.45f, 0.5f, 0.55f));
                    // No arch over the last pier — it frames the mihrab.
                    if (row == 5)
                    {
                        continue;
                    }

                    for (int tier = 0; tier < 2; tier++)
                    {
                        float radius = 2.5f;
                        // The arch springs halfway to the next row (across + 2.75) with radius
                        // 2.5. Rotating (0, 0, -r) by angle θ about x gives the offset (0, r·sinθ,
                        // -r·cosθ), so θ = 0 lands at across + 0.25, 90° at the crown and 180° at
                        // across + 5.25, just short of the next column at across + 5.5.
                        Vector3 spring = new(along, 4f + tier * 2.6f, across + 2.75f);
                        // The lower tier's angles run from -20° to 200° in 27.5° steps. Its end
                        // stones dip r·sin20° ≈ 0.86 below the spring line, which gives the
                        // horseshoe its inturned feet, and the whole tier is lifted by 0.5. The
                        // upper tier springs at 6.6 and steps 22.5° from 0° to 180°. Even stones
                        // are red, so each arch has five red stones and four cream.
                        for (int s = 0; s <= 8; s++)
                        {
                            // The lower tier is a horseshoe, the upper a round arch.
                            float angle = tier == 0 ? -20f + s * (220f / 8f) : s * (180f / 8f);
                            Vector3 stone = spring +
                                            Quaternion.Euler(angle, 0f, 0f) * new Vector3(0f, 0f, -radius) +
                                            (tier == 0 ? Vector3.up * 0.5f : Vector3.zero);
                            Shapes.Visual(PrimitiveType.Cube, "Voussoir", arches, stone,
                                new Vector3(0.5f, 0.45f, 0.9f),
                                s % 2 == 0 ? stripeRed : stripeCream,
                                Quaternion.Euler(angle, 0f, 0f));
                        }
                    }
                }
            }

            // Nine naves × five arched rows × two tiers × nine stones makes 810 voussoirs under
            // this one group, all of them created before it is combined.
            Batching.Combine(arches.gameObject);

            // The hall's roof, the mihrab niche and the court.
            EraBlock(m, "HallRoof", new Vector3(0f, 9.4f, 19f), new Vector3(52f, 0.6f, 30f),
                new Color(0.78f, 0.4f, 0.28f), 0f, solid: true);
            // The side walls' inner faces are at x ±25.3 and the north wall's inner face at z
            // 33.3. The 0.1-thick mihrab at z 33.25 spans 33.2 to 33.3, flush against that face.
            Shapes.Visual(PrimitiveType.Cube, "Mihrab", m, new Vector3(0f, 2.5f, 33.25f),
                new Vector3(2.4f, 5f, 0.1f), _palette.Get(new Color(0.85f, 0.65f, 0.25f)));
            // The court spans x ±25.3 and z -31.3 to 3.3, which matches the inner faces of the
            // side walls and the south wall (-32 + 0.7).
            Shapes.Visual(PrimitiveType.Cube, "Court", m, new Vector3(0f, 0.02f, -14f),
                new Vector3(50.6f, 0.04f, 34.6f), _palette.Get(new Color(0.85f, 0.75f, 0.6f)));
            // The court's basin with a fountain jet, and a water channel to each side.
            Vector3 basin = new(0f, 0f, -12f);
            // A y scale of 0.35 gives a 0.7-tall basin from 0 to 0.7, so the water at 0.66 sits
            // just under its rim. The jet, scaled 0.6, spans 0.6 to 1.8.
            Shapes.Solid(PrimitiveType.Cylinder, "Basin", m, basin + Vector3.up * 0.35f,
                new Vector3(4f, 0.35f, 4f), _palette.Get(Marble));
            Shapes.Visual(PrimitiveType.Cylinder, "Water", m, basin + Vector3.up * 0.66f,
                new Vector3(3.5f, 0.02f, 3.5f), _palette.Get(new Color(0.3f, 0.6f, 0.8f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Jet", m, basin + Vector3.up * 1.2f,
                new Vector3(0.2f, 0.6f, 0.2f), _palette.Get(new Color(0.75f, 0.9f, 1f), true));
            for (int side = -1; side <= 1; side += 2)
            {
                // Each channel is centred 12 from the basin and is 20 long, so it runs from x 2
                // (the radius of the 4-wide basin) out to x 22.
                Shapes.Visual(PrimitiveType.Cube, "Channel", m, new Vector3(side * 12f, 0.05f, -12f),
                    new Vector3(20f, 0.06f, 0.4f), _palette.Get(new Color(0.3f, 0.6f, 0.8f)));
            }

            // Orange trees planted in rows across the court, each hung with fruit.
            for (int nave = -2; nave <= 2; nave++)
            {
                // The continue sits in the inner loop, so nave 0 runs its three iterations with
                // nothing placed. That leaves trees in four columns at x ±9 and ±18 and rows at z
                // -26, -17 and -8.
                for (int tree = 0; tree < 3; tree++)
                {
                    if (nave == 0)
                    {
                        continue; // the pool's lane keeps clear
                    }

                    Vector3 at = new(nave * 9f, 0f, -26f + tree * 9f);
                    // If _art is null, prefab is null and neither a tree nor its fruit is placed.
                    // The pick index ranges from 18 (nave -2, tree 0) to 72, and the +40 keeps it
                    // positive for the negative naves.
                    string prefab = _art?.Pick("trees", nave * 11 + tree * 5 + 40);
                    ArtPiece piece = prefab != null ? _art.Spawn(prefab, m, at,
                        nave * 50f + tree * 30f, ArtCollision.Tree, 0.55f) : null;
                    if (piece != null)
                    {
                        // Only trees that were actually spawned are registered for wind and hung
                        // with oranges.
                        _wind.Add(piece.Visual, 1.4f, 1.1f);
                        for (int fruit = 0; fruit < 4; fruit++)
                        {
                            // Four oranges at 90° steps round the trunk, with each tree's set
                            // offset by a further tree × 20°, hang 1 unit out, alternating between
                            // heights 2.4 and 2.9.
                            Shapes.Visual(PrimitiveType.Sphere, "Orange", m,
                                at + Quaternion.Euler(0f, fruit * 90f + tree * 20f, 0f) *
                                new Vector3(0f, 2.4f + (fruit % 2) * 0.5f, 1f), Vector3.one * 0.22f,
                                _palette.Get(new Color(1f, 0.55f, 0.1f)));
                        }
                    }
                }
            }

            // The minaret at the court's corner, with a lantern on top.
            Vector3 minaret = new(21f, 0f, -28f);
            // The 20-high tower carries a 3-cube lantern from y 20 to 23, and the cap starts at
            // 23, so the three pieces stack without gaps.
            EraBlock(m, "Minaret", minaret, new Vector3(4.5f, 20f, 4.5f), wall, 0f, solid: true);
            EraBlock(m, "Lantern", minaret + Vector3.up * 20f, new Vector3(3f, 3f, 3f), wall, 0f, solid: true);
            // A cone cap on the lantern, and a window in each of its four faces.
            EraCone(m, "Cap", minaret + Vector3.up * 23f, 2f, 2f,
                new Color(0.85f, 0.65f, 0.25f), 8, false, 0f);
            for (int side = 0; side < 4; side++)
            {
                // The offset (0, 21.5, 1.52) is turned in 90° steps, so each window lands 0.02
                // proud of one of the lantern's four faces (half-width 1.5) at its mid-height,
                // turned to match that face.
                Shapes.Visual(PrimitiveType.Cube, "Window", m,
                    minaret + Quaternion.Euler(0f, side * 90f, 0f) * new Vector3(0f, 21.5f, 1.52f),
                    new Vector3(0.8f, 1.4f, 0.05f), _palette.Get(GreyboxPalette.Dark),
                    Quaternion.Euler(0f, side * 90f, 0f));
            }
        }

        /// <summary>
        /// Raises a hill 10 high and builds the palace group on its top, so every y of 0 below
        /// stands on the hill's surface.
        /// </summary>
        private void Alhambra(Transform theme, Vector3 hillAt)
        {
            EraHill(theme, "Sabika", hillAt, 46f, 10f, new Color(0.55f, 0.48f, 0.32f));
            Transform villa = Shapes.Group("Alhambra", theme, hillAt + Vector3.up * 10f).transform;
            Color wall = new(0.72f, 0.36f, 0.24f);
            // A square enceinte rising straight off the slab (so the walls
            // SEAT on the hill rather than floating above it), with a tower at
            // each corner.
            for (int wing = 0; wing < 4; wing++)
            {
                Quaternion turn = Quaternion.Euler(0f, wing * 90f, 0f);
                // With turn = 270°, the point (x, 0, 8.5) maps to (-8.5, 0, x), so wing 3 is the
                // west wall.
                if (wing == 3) // the gate side keeps the gate in its middle
                {
                    for (int half = -1; half <= 1; half += 2)
                    {
                        // Each half is 6 wide, centred at ±5.5, so it spans 2.5 to 8.5 and leaves
                        // a 5-wide gate in the middle. Unlike the monastery roofs, walls here pass
                        // wing × 90 as a yaw, so their 17 or 6 length follows the side.
                        EraBlock(villa, "Wall", turn * new Vector3(half * 5.5f, 0f, 8.5f),
                            new Vector3(6f, 5f, 1.2f), wall, wing * 90f, solid: true);
                    }
                }
                else
                {
                    EraBlock(villa, "Wall", turn * new Vector3(0f, 0f, 8.5f),
                        new Vector3(17f, 5f, 1.2f), wall, wing * 90f, solid: true);
                }

                // Corner towers at turn × (8.5, 0, 8.5) land on all four corners and need no yaw
                // because they are square. Wing 2 puts one at (-8.5, -8.5), where the 5-wide,
                // 12-high Vela then encloses it.
                EraBlock(villa, "Tower", turn * new Vector3(8.5f, 0f, 8.5f),
                    new Vector3(3.6f, 8f, 3.6f), wall, 0f, solid: true);
            }

            // The Vela tower, rising over the walls.
            EraBlock(villa, "Vela", new Vector3(-8.5f, 0f, -8.5f), new Vector3(5f, 12f, 5f),
                wall, 0f, solid: true);
            // Restoration scaffolding by the site — twin poles.
            for (int pole = -1; pole <= 1; pole += 2)
            {
                // The poles at x -11.5 and -5.5, z -11.5, flank the Vela's outer side. Scaled 8
                // and centred at 8, each spans 0 to 16, taller than the Vela's 12.
                Shapes.Solid(PrimitiveType.Cylinder, "Scaffold", villa,
                    new Vector3(-8.5f + pole * 3f, 8f, -11.5f), new Vector3(0.16f, 8f, 0.16f),
                    _palette.Get(Timber));
            }

            // The garden axis — pool between hedges, a fountain basin at its
            // head and the arcaded gallery.
            Shapes.Visual(PrimitiveType.Cube, "Pool", villa, new Vector3(0f, 0.04f, 0f),
                new Vector3(2.4f, 0.06f, 9f), _palette.Get(new Color(0.3f, 0.6f, 0.8f)));
            for (int hedge = -1; hedge <= 1; hedge += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Hedge", villa, new Vector3(hedge * 2.2f, 0.5f, 0f),
                    new Vector3(0.8f, 1f, 9f), _palette.Get(new Color(0.25f, 0.5f, 0.25f)));
            }

            // The pool is 9 long and spans z ±4.5, so the fountain at z 5.6 stands just past its
            // end, at the head of the axis between the ±2.2 hedges.
            Shapes.Solid(PrimitiveType.Cylinder, "Fountain", villa, new Vector3(0f, 0.4f, 5.6f),
                new Vector3(2f, 0.4f, 2f), _palette.Get(Marble));
            // Five columns at x -4, -2, 0, 2 and 4 carry a 10-wide gallery slab at y 3.15, just
            // above their height of 3.
            for (int col = 0; col < 5; col++)
            {
                EraColumn(villa, new Vector3(-4f + col * 2f, 0f, -6f), 3f, 0.15f, Marble);
            }

            Shapes.Visual(PrimitiveType.Cube, "Gallery", villa, new Vector3(0f, 3.15f, -6f),
                new Vector3(10f, 0.3f, 1.4f), _palette.Get(wall));
            Batching.Combine(villa.gameObject);
        }

        // ------------------------------------------------------------------
        // Third grid block — the Palos de la Frontera: pier, ships, quayside, church.
        // ------------------------------------------------------------------
        private void PalosWorld(Transform theme)
        {
            // The wharf
            Transform wharf = Shapes.Group("Pier", theme, new Vector3(-30f, 0f, 0f)).transform;
            // The deck is centred at local x -18 and is 36 long, so it spans local -36 to 0, which
            // is world x -66 to -30.
            Shapes.Bevel("Deck", wharf, new Vector3(-18f, 0.4f, 0f), new Vector3(36f, 0.2f, 5f),
                0.04f, _palette.Get(Timber));
            // The float loop gives post = 3, 7, …, 35, nine stations with a post on each side at z
            // ±2.3, eighteen in all, inside the deck's ±2.5 width.
            for (float post = 3f; post < 36f; post += 4f)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", wharf,
                        new Vector3(-post, -0.1f, side * 2.3f), new Vector3(0.3f, 0.8f, 0.3f),
                        _palette.Get(new Color(0.4f, 0.27f, 0.16f)));
                }
            }

            Batching.Combine(wharf.gameObject);

            // Two moored ships, and the caravel as a vehicle.
            Ship(theme, new Vector3(-50f, 0f, -9f), 24f, 7.5f, 3, true, 1f);
            Ship(theme, new Vector3(-46f, 0f, 8.5f), 18f, 6f, 3, false, -1f);
            // The caravel stands at x -72.75, beyond the wharf's end at -66, turned -90°.
            _vehicles.Boat(theme, VehicleBuilder.BoatKind.Caravel, new Vector3(-72.75f, 0f, 0f), -90f,
                EraWaterSurface, new Vector3(0f, -1.4f, -3.9f));
            for (int k = 0; k < 8; k++)
            {
                // Eight barrels in two rows of four: k % 4 steps x from -24 to -21, and k / 4
                // selects z -6 or -4.9.
                Barrel(theme, new Vector3(-24f + (k % 4) * 1f, 0.45f, -6f + (k / 4) * 1.1f));
            }

            for (int crate = 0; crate < 4; crate++)
            {
                // Four crates at x -24, -22.7, -21.4 and -20.1 stand on the far side of the quay
                // at z 6.
                IslandProp(Shapes.Solid(PrimitiveType.Cube, "Crate", theme,
                    new Vector3(-24f + crate * 1.3f, 0.45f, 6f), Vector3.one * 0.9f,
                    _palette.Get(new Color(0.7f, 0.52f, 0.32f))), 8f, 0.05f, "prop.crate");
            }

            for (int coil = 0; coil < 3; coil++)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Rope", theme,
                    new Vector3(-20f, 0.15f, -2f + coil * 1.5f), new Vector3(1f, 0.15f, 1f),
                    _palette.Get(new Color(0.75f, 0.65f, 0.45f)));
            }
            // Whitewashed houses line the street either side of the quay, each
            // row turned to face it.
            for (int house = 0; house < 10; house++)
            {
                bool west = house % 2 == 0;
                // Houses alternate sides: even ones at z 14, turned 180°, and odd ones at z -14,
                // so each row faces the street between them. Integer division pairs them at x 4,
                // 15, 26, 37 and 48, and the height cycles through 3.2, 3.8 and 4.4.
                Vector3 lot = new(4f + (house / 2) * 11f, 0f, west ? 14f : -14f);
                // Cottage is given a world position and a world rotation, converted through
                // theme.TransformPoint and theme.rotation, rather than the local offsets the other
                // helpers take with the theme as parent.
                Cottage(theme, theme.TransformPoint(lot),
                    theme.rotation * Quaternion.Euler(0f, west ? 180f : 0f, 0f),
                    new Vector3(8f, 3.2f + (house % 3) * 0.6f, 6f),
                    Whitewash, RoofTile);
            }

            // The church of San Jorge, with its tower and spire
            Transform church = Shapes.Group("SanJorge", theme, new Vector3(36f, 0f, 46f)).transform;
            EraBlock(church, "Nave", Vector3.zero, new Vector3(10f, 9f, 22f),
                new Color(0.9f, 0.8f, 0.62f), 0f, solid: true);
            // The two slabs sit 2.6 either side of the ridge and are rolled ∓26° about z: slope -1
            // tilts +26° and slope +1 tilts -26°, so they lean inward to meet over the 10-wide
            // nave.
            for (int slope = -1; slope <= 1; slope += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Roof", church,
                    new Vector3(slope * 2.6f, 10.2f, 0f), new Vector3(6.2f, 0.3f, 22.4f),
                    _palette.Get(RoofTile), Quaternion.Euler(0f, 0f, slope * -26f));
            }

            EraBlock(church, "Tower", new Vector3(3.5f, 0f, -12f), new Vector3(4f, 17f, 4f),
                new Color(0.9f, 0.8f, 0.62f), 0f, solid: true);
            EraCone(church, "Spire", new Vector3(3.5f, 17f, -12f), 2.9f, 4f, RoofTile, 4, false, 45f);
            // The nave is 22 long, so its end face is at z -11. The door at -11.03 sits just
            // outside it, and at x -1 it stays clear of the tower, which spans x 1.5 to 5.5.
            Shapes.Visual(PrimitiveType.Cube, "Door", church, new Vector3(-1f, 1.8f, -11.03f),
                new Vector3(2.2f, 3.6f, 0.06f), _palette.Get(GreyboxPalette.Dark));
            Batching.Combine(church.gameObject);

            // La Rábida: a cloister, its church and a belfry with a bell.
            Transform cloister = Shapes.Group("LaRabida", theme, new Vector3(64f, 0f, -44f),
                Quaternion.Euler(0f, -20f, 0f)).transform;
            // The whole group is turned -20°. The church, 5 wide at x -10, spans -12.5 to -7.5 and
            // overlaps the 16-wide cloister (-8 to 8) by 0.5.
            EraBlock(cloister, "Cloister", Vector3.zero, new Vector3(16f, 6f, 12f), Whitewash, 0f, solid: true);
            EraBlock(cloister, "Church", new Vector3(-10f, 0f, 0f), new Vector3(5f, 8f, 14f),
                Whitewash, 0f, solid: true);
            // The belfry starts at y 8, the church's height, so it sits on its roof. The bell at z
            // -5.55 hangs just off the belfry's front face at -5.5.
            EraBlock(cloister, "Belfry", new Vector3(-10f, 8f, -5f), new Vector3(2.4f, 3f, 1f),
                Whitewash, 0f, solid: true);
            Shapes.Visual(PrimitiveType.Cylinder, "Bell", cloister, new Vector3(-10f, 9.3f, -5.55f),
                new Vector3(0.7f, 0.4f, 0.7f), _palette.Get(new Color(0.8f, 0.6f, 0.3f)));
            Shapes.Visual(PrimitiveType.Cube, "Roof", cloister, new Vector3(0f, 6.15f, 0f),
                new Vector3(16.4f, 0.3f, 12.4f), _palette.Get(RoofTile));
            // The combine comes after the roof so that every piece of the friary is already under
            // the group.
            Batching.Combine(cloister.gameObject);
            EraTrees(theme, "pines", 20, new Vector3(80f, 0f, 40f), new Vector2(28f, 60f), 1301, 0f);
            EraTrees(theme, "palms", 6, new Vector3(0f, 0f, -40f), new Vector2(20f, 12f), 1302, 0f);
        }
    }
}
