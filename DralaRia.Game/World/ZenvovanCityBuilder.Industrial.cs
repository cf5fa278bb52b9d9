/*
 * Builds an industrial-era scene out of primitive shapes: sailing ships, a steam railway with a
 * shuttling locomotive, factories and chimneys, a beam engine, a mine headframe, a narrowboat, a
 * printing press and an open-fronted workshop. IndustrialWorld lays out the railway scene, calling
 * Factory and Locomotion and the shared EraBlock, EraCone, EraProp, EraSign, EraTrees and Cottage
 * helpers; Ship, EraPress and EraWorkshop are not called from here. Every builder creates a named
 * group, adds parts at group-local offsets, and gets its materials from the shared _palette by
 * colour. Where Batching.Combine is used, it is called after all of that group's parts exist.
 */
using DralaRia.Core;
using DralaRia.Content;
using DralaRia.Learning;
using DralaRia.Missions;
using DralaRia.Dialogue;
using DralaRia.MiniGames;
using DralaRia.Stats;
using DralaRia.Feedback;
using DralaRia.Progression;
using DralaRia.Online;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds a wooden ship under a new group at position: hull, bow, stripe, castles, rails,
        /// masts with square sails, an optional red cross on each sail, an optional gangplank and a
        /// masthead flag. A masts value of 3 gives a three-master and any other value gives two
        /// masts. plankSide picks the side that gets the gangplank (-1 or +1 along z); 0 means no
        /// gangplank.
        /// </summary>
        void Ship(Transform theme, Vector3 position, float length, float beam,
            int masts, bool crosses, float plankSide = 0f)
        {
            Transform hull = Shapes.Group("Ship", theme, position).transform;

            // Warm wood with chamfered corners, not a plain box.
            Color timber = new Color(0.45f, 0.28f, 0.16f);
            Shapes.Bevel("Hull", hull, new Vector3(0f, 0.7f, 0f),
                new Vector3(length, TubeHeight, beam), 0.3f, _palette.Get(timber));
            // The 45° yaw turns the bow block's corner forward, and the length / 2 + 1.2 offset
            // pushes it past the end of the hull.
            Shapes.Bevel("Bow", hull, new Vector3(length / 2f + 1.2f, 1.2f, 0f),
                new Vector3(3f, 2.4f, beam * 0.55f), 0.3f, _palette.Get(timber),
                true, Quaternion.Euler(0f, 45f, 0f));
            // The stripe is 0.04 longer and wider than the hull, so it stands just proud of the
            // hull faces instead of sharing them.
            Shapes.Visual(PrimitiveType.Cube, "Stripe", hull, new Vector3(0f, 1.8f, 0f),
                new Vector3(length + 0.04f, 0.3f, beam + 0.04f),
                _palette.Get(new Color(0.85f, 0.7f, 0.25f)));

            // Stern castle and forecastle.
            EraBlock(hull, "SternCastle",
                new Vector3(-length / 2f + 2.5f, 2.4f, 0f),
                new Vector3(5f, 2f, beam), Color.Lerp(timber, Color.white, 0.1f));
            EraBlock(hull, "ForeCastle",
                new Vector3(length / 2f - 2f, 2.4f, 0f),
                new Vector3(3.5f, 1.4f, beam * 0.9f), Color.Lerp(timber, Color.white, 0.1f));

            // Twin plank rails, broken wherever the gangplank is deployed.
            Material railMat = _palette.Get(new Color(0.35f, 0.22f, 0.12f));
            for (int z = -1; z <= 1; z += 2)
            {
                // The cast truncates plankSide, so only a value whose integer part is -1 or +1
                // matches one of the two rail sides.
                bool gap = plankSide != 0f && z == (int)plankSide;
                if (!gap)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Rail", hull,
                        new Vector3(0f, 2.85f, z * (beam / 2f - 0.1f)),
                        new Vector3(length - 9f, 0.9f, 0.15f), railMat);
                }
                else
                {
                    // The split rail is two segments of length / 2 - 4.8. Their centres sit at s *
                    // (length / 4 + 0.9) - 0.25, which puts the inner ends at 3.05 and -3.55
                    // whatever the length. This leaves a 6.6-wide gap around x = 0, where the
                    // gangplank lands. For length 30 the segments are 10.2 long, centred at 8.15
                    // and -8.65.
                    for (int s = -1; s <= 1; s += 2)
                    {
                        Shapes.Solid(PrimitiveType.Cube, "Rail", hull,
                            new Vector3(s * (length / 4f + 0.9f) - 0.25f, 2.85f,
                                z * (beam / 2f - 0.1f)),
                            new Vector3(length / 2f - 4.8f, 0.9f, 0.15f), railMat);
                    }
                }
            }

            // Gangplank up from the quay wall.
            if (plankSide != 0f)
            {
                const float deckHeight = 0.55f;
                // The quay end is given in hull-local space: -position.z brings z back to the
                // theme's z = 0 line (the middle of the 5-wide wharf), then it steps 2.4 back
                // toward the ship, 0.1 inside the wharf's near edge, at deck height 0.55.
                Vector3 from = new Vector3(0f, deckHeight, -position.z - plankSide * 2.4f);
                // The deck end sits at y 2.45, 0.3 inside the hull side that plankSide points to.
                // Both ends are at x = 0, inside the rail gap.
                Vector3 to = new Vector3(0f, 2.45f, plankSide * (beam / 2f - 0.3f));
                Vector3 run = to - from;
                // The plank is centred between its two ends, and LookRotation points its local z
                // along run, so the long 0.6-padded axis spans the slope. For example, with
                // position.z 8, plankSide -1 and beam 8: from = (0, 0.55, -5.6) and to = (0, 2.45,
                // -3.7). The run is about 2.69 long, so the plank is about 3.29.
                Shapes.Bevel("Gangplank", hull, (to + from) / 2f,
                    new Vector3(1.4f, 0.12f, run.magnitude + 0.6f), 0.03f,
                    _palette.Get(Timber), true, Quaternion.LookRotation(run.normalized));
            }

            // Yardarm step and masts - a cog or a three-master.
            float[] mastX = masts == 3 ? new[] { 0.05f, 0.32f, -0.3f } : new[] { 0.12f, -0.2f };
            // The two arrays are read in parallel. Index 0 is the tallest mast in both layouts (15
            // or 11), and the flag at the end is placed on that mast. mastX values are fractions
            // of length: for length 30, the three-master's masts stand at x 1.5, 9.6 and -9.
            float[] mastH = masts == 3 ? new[] { 15f, 11f, 9f } : new[] { 11f, 8f };
            for (int i = 0; i < mastX.Length; i++)
            {
                float mx = mastX[i] * length;
                float mh = mastH[i];
                // A Unity cylinder primitive is 2 units tall at y scale 1. A y scale of mh / 2
                // therefore gives height mh, and centring it at 2.4 + mh / 2 puts its base at 2.4.
                Shapes.Solid(PrimitiveType.Cylinder, "Mast", hull,
                    new Vector3(mx, 2.4f + mh / 2f, 0f),
                    new Vector3(0.4f, mh / 2f, 0.4f), _palette.Get(Timber));

                // Square-rigged: a yard across the mast and a bowed sail hanging from it.
                float yardHeight = 2.4f + mh * 0.85f;
                float sailDrop = mh * 0.45f;
                // Only the first (main) mast gets a sail 1.3 times the beam; the yard is always 1
                // wider than its sail.
                float sailBeam = beam * (i == 0 ? 1.3f : 1f);
                Shapes.Visual(PrimitiveType.Cube, "Yard", hull,
                    new Vector3(mx, yardHeight, 0f),
                    new Vector3(0.2f, 0.2f, sailBeam + 1f), _palette.Get(Timber));
                // The sail hangs sailDrop (45% of mast height) below a yard set at 85% of mast
                // height. It is centred half a drop down, offset 0.25 forward of the mast and
                // tilted 4° about z to look bowed.
                Shapes.Visual(PrimitiveType.Cube, "Sail", hull,
                    new Vector3(mx + 0.25f, yardHeight - sailDrop / 2f, 0f),
                    new Vector3(0.06f, sailDrop, sailBeam),
                    _palette.Get(Sailcloth), Quaternion.Euler(0f, 0f, 4f));

                if (crosses)
                {
                    Material red = _palette.Get(new Color(0.8f, 0.12f, 0.12f));
                    // The cross bars sit at +0.31, just in front of the sail's front face at
                    // +0.28, and use the same 4° tilt so they lie flat on the sail. The vertical
                    // bar is centred on the sail. The horizontal bar sits at 0.45 of the drop,
                    // slightly above the sail's centre.
                    Shapes.Visual(PrimitiveType.Cube, "CrossV", hull,
                        new Vector3(mx + 0.31f, yardHeight - sailDrop / 2f, 0f),
                        new Vector3(0.02f, sailDrop * 0.8f, sailBeam * 0.14f), red,
                        Quaternion.Euler(0f, 0f, 4f));
                    Shapes.Visual(PrimitiveType.Cube, "CrossH", hull,
                        new Vector3(mx + 0.31f, yardHeight - sailDrop * 0.45f, 0f),
                        new Vector3(0.02f, sailDrop * 0.14f, sailBeam * 0.7f), red,
                        Quaternion.Euler(0f, 0f, 4f));
                }
            }

            // Colour flag at the main masthead, so heading is obvious at a glance.
            Shapes.Visual(PrimitiveType.Cube, "Flag", hull,
                new Vector3(mastX[0] * length, 2.4f + mastH[0] + 0.7f, 0.6f),
                new Vector3(0.04f, 0.9f, 1.4f), _palette.Get(new Color(0.95f, 0.8f, 0.2f)));

            // Runs after every hull part, including the gangplank and sails, has been added under
            // the group.
            Batching.Combine(hull.gameObject);
        }

        // ------------------------------------------------------ railway scene

        void IndustrialWorld(Transform theme)
        {
            // ------------------------------------------------ steam railway

            // Track bed and plateway run south of the station, edge to edge.
            Transform track = Shapes.Group("Railway", theme).transform;
            // This steel material is reused for the rails and later for the flywheel, bed and
            // winding wheel.
            Material steel = _palette.Get(new Color(0.3f, 0.3f, 0.32f));
            for (int r = -1; r <= 1; r += 2)
            {
                // The two rails are 1.44 apart (PitchLength ± 0.72) and span x -108 to 108. The
                // locomotive's wheels use the same ±0.72 offset.
                Shapes.Visual(PrimitiveType.Cube, "Rail", track,
                    new Vector3(0f, 0.2f, PitchLength + r * 0.72f),
                    new Vector3(216f, 0.12f, 0.1f), steel);
            }
            // Sleepers are spaced every 1.2 along the same 216-unit run as the rails, each 2.3
            // wide so it reaches past both rails.
            for (float x = -108f; x <= 108f; x += 1.2f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Sleeper", track,
                    new Vector3(x, 0.07f, PitchLength),
                    new Vector3(0.35f, 0.14f, 2.3f), _palette.Get(new Color(0.4f, 0.3f, 0.22f)));
            }
            Shapes.Visual(PrimitiveType.Cube, "Ballast", track, new Vector3(0f, 0.02f, PitchLength),
                new Vector3(216f, 0.04f, 3f), _palette.Get(new Color(0.5f, 0.48f, 0.45f)));
            // Combined only after the rails, sleepers and ballast are all under the Railway group.
            Batching.Combine(track.gameObject);

            // A station platform on each side at the edges, clear of the locos.
            for (int s = -1; s <= 1; s += 2)
            {
                // Platforms stand at x ±86, one at each end of the line.
                Vector3 plat = new Vector3(s * 86f, 0f, 16.6f);
                EraBlock(theme, "Platform", plat,
                    new Vector3(22f, 0.6f, TubeHeight), new Color(0.6f, 0.58f, 0.55f));
                // Cottage is given a world point via theme.TransformPoint plus the theme's
                // rotation, unlike EraBlock, which takes the local position directly. The cottage
                // stands on the 0.6-high platform top, 5 toward -z.
                Cottage(theme, theme.TransformPoint(plat + new Vector3(0f, 0.6f, -5f)),
                    theme.rotation, new Vector3(9f, 3.4f, 5f),
                    Brick, Slate);
                // s * -8 shifts each sign toward the middle of the line: x -78 on the Stockton
                // platform and x 78 on the Darlington one.
                EraSign(theme, plat + new Vector3(s * -8f, 0.6f, 0f), 0f, s < 0 ? "era.industrial.stockton" : "era.industrial.darlington",
                    Whitewash, new Color(0.15f, 0.2f, 0.35f));
            }

            // A steam loco shuttling along the line.
            Locomotion(theme, PitchLength);

            // Factories and chimneys flank the yard away from the station.
            Factory(theme, new Vector3(-40f, 0f, 44f), new Vector3(40f, 8f, 14f));
            // Both factories share z 44 and depth 14. Their widths 40 and 30 give 8 and 6 sawtooth
            // bays.
            Factory(theme, new Vector3(34f, 0f, 44f), new Vector3(30f, 9f, 14f));

            // Each tuple is (x, height). The chimney cylinder's y scale of h / 2 makes it h tall
            // with its base on the ground. The lip caps it at h, and the smoke group starts 0.5
            // above the lip.
            foreach (var (cx, h) in new[] { (-64f, 28f), (54f, 24f), (-18f, 20f) })
            {
                Vector3 cp = new Vector3(cx, 0f, 50f);
                Shapes.Solid(PrimitiveType.Cylinder, "Chimney", theme, cp + Vector3.up * h / 2f,
                    new Vector3(2.6f, h / 2f, 2.6f), _palette.Get(Brick));
                Shapes.Visual(PrimitiveType.Cylinder, "Lip", theme, cp + Vector3.up * h,
                    new Vector3(3f, 0.3f, 3f), _palette.Get(Coal));
                Shapes.Group("Smoke", theme, cp + Vector3.up * (h + 0.5f))
                    .AddComponent<SmokePuffs>().Init(8, 16f, 3f, 1.2f,
                        _palette.Get(new Color(0.42f, 0.42f, 0.44f)));
            }

            // Active Newcomen beam engine over one of the early coal shafts.
            Transform engine = Shapes.Group("SteamEngine", theme,
                new Vector3(-10f, 0f, 34f)).transform;
            // Engine house shelters the machinery.
            EraBlock(engine, "House", new Vector3(-3f, 0f, 0f),
                new Vector3(5f, 6f, 5f), Brick);
            // Flywheel and bed are steel-toned.
            Transform wheel = Shapes.Group("Flywheel", engine,
                new Vector3(1.5f, 3.4f, 0f)).transform;
            // Rotating the rim 90° about z lays its axis along x, the same axis the Spinner later
            // turns about.
            Shapes.Visual(PrimitiveType.Cylinder, "Rim", wheel, Vector3.zero,
                new Vector3(6f, 0.3f, 6f), steel, Quaternion.Euler(0f, 0f, 90f));
            // Each spoke spans the full 5.8 diameter. Six of them at 30° steps (0–150°) therefore
            // give twelve arms evenly round the rim.
            for (int s = 0; s < 6; s++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, Vector3.zero,
                    new Vector3(0.25f, 5.8f, 0.3f), steel,
                    Quaternion.Euler(s * 30f, 0f, 0f));
            }
            // The flywheel turns on its Spinner drive.
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(60f, 0f, 0f);
            // The flywheel group is not combined, so its rim and spokes stay a separate transform
            // that can turn.
            Shapes.Solid(PrimitiveType.Cube, "Bed", engine,
                new Vector3(1.5f, 0.2f, 0f), new Vector3(1.4f, 0.4f, 4f), steel);
            // A terrace of workers' cottages.
            for (int b = 0; b < 8; b++)
            {
                // Cottages sit at x -74, -67.8, … -30.6. They are 6 wide on a 6.2 pitch, leaving
                // 0.2 between neighbours.
                Vector3 cot = new Vector3(-74f + b * 6.2f, 0f, -30f);
                // b % 3 cycles the brick colour through 0, 8% and 16% toward Coal, so the terrace
                // repeats three shades.
                Cottage(theme, theme.TransformPoint(cot), theme.rotation,
                    new Vector3(6f, 4f, 6f),
                    Color.Lerp(Brick, Coal, (b % 3) * 0.08f),
                    Slate);
                // Placed by adding to the local cot offset and parented to theme, so it follows
                // the cottage it belongs to.
                Shapes.Solid(PrimitiveType.Cube, "Chimney", theme,
                    cot + new Vector3(2.2f, 5.6f, -1f), new Vector3(0.7f, 1.6f, 0.7f),
                    _palette.Get(Brick));
            }

            // Mineshaft headframe, winding wheel spinning over the shaft.
            Transform mine = Shapes.Group("Mine", theme,
                new Vector3(70f, 0f, -28f)).transform;
            // The two legs at x ±2.2 get mirrored 10° tilts about z (l * -10).
            for (int l = -1; l <= 1; l += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Leg", mine,
                    new Vector3(l * 2.2f, 6f, 0f), new Vector3(0.4f, 6.2f, 0.4f), _palette.Get(Timber),
                    Quaternion.Euler(0f, 0f, l * -10f));
            }
            // The wheel group at height 12 stays separate from the mine parts so its Spinner can
            // turn it.
            Transform wind = Shapes.Group("WindingWheel", mine,
                new Vector3(0f, 12f, 0f)).transform;
            // Rotating 90° about x lays the wheel's axis along z, matching the z-axis spin set
            // below.
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", wind, Vector3.zero,
                new Vector3(3.4f, 0.2f, 3.4f), steel, Quaternion.Euler(90f, 0f, 0f));
            // Four full-width spokes at 45° steps give eight arms round the wheel.
            for (int s = 0; s < 4; s++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wind, Vector3.zero,
                    new Vector3(3.2f, 0.18f, 0.2f), steel,
                    Quaternion.Euler(0f, 0f, s * 45f));
            }
            // A continuously spinning winding wheel.
            wind.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 45f);
            EraBlock(mine, "Shaft", Vector3.zero,
                new Vector3(4f, 0.8f, 4f), Coal);
            // Heaps of raw coal by the shaft.
            for (int h = 0; h < 3; h++)
            {
                // Three heaps at x -10, -5 and 0 along z 10, each turned a further 30° so they
                // don't look identical.
                EraCone(mine, "CoalHeap", new Vector3(-10f + h * 5f, 0f, 10f),
                    3.2f, 2.6f, Coal, 7, true, h * 30f);
            }
            // Loose lumps of coal beside the heaps.
            for (int lump = 0; lump < 6; lump++)
            {
                // lump % 3 and integer lump / 3 lay six lumps in a 3 × 2 grid: x 8, 8.7 and 9.4,
                // in two rows at z 6 and 6.7.
                EraProp(mine, PrimitiveType.Cube,
                    new Vector3(8f + lump % 3 * 0.7f, 0.3f, 6f + lump / 3 * 0.7f),
                    Vector3.one * 0.5f, Coal, 2f, "prop.coal");
            }

            // A narrowboat moored in the dock, bobbing gently.
            Transform boat = Shapes.Group("Narrowboat", theme,
                new Vector3(20f, -0.25f, 64f)).transform;
            // The boat group sits at y -0.25, so the hull's bottom is below the theme's ground
            // level.
            Shapes.Bevel("Hull", boat, Vector3.zero,
                new Vector3(16f, 1.2f, 2.2f), 0.2f, _palette.Get(new Color(0.2f, 0.4f, 0.3f)), false);
            Shapes.Bevel("Cabin", boat, new Vector3(-4f, 1f, 0f),
                new Vector3(5f, 1.2f, 1.8f), 0.1f, _palette.Get(new Color(0.85f, 0.25f, 0.2f)), false);
            EraCone(boat, "Coal", new Vector3(3f, 0.6f, 0f), 1f, 0.7f,
                Coal, 6, false, 0f);
            // Rotation is set to zero and bobAmplitude to 0.05, so this Spinner is used only for
            // the bob.
            Spinner boatBob = boat.gameObject.AddComponent<Spinner>();
            boatBob.degreesPerSecond = Vector3.zero;
            boatBob.bobAmplitude = 0.05f;
            // Old trees along the line's verges and dockside.
            EraTrees(theme, "trees", 14, new Vector3(-90f, 0f, -70f),
                new Vector2(20f, 30f), 1401, 0f);
            // Both calls pass the "trees" name and a y of 0 and differ in count, centre, area and
            // the 1401 / 1402 values.
            EraTrees(theme, "trees", 12, new Vector3(0f, 0f, 96f),
                new Vector2(90f, 12f), 1402, 0f);
        }



        /// <summary>
        /// Builds a brick hall at centre with a sawtooth roof, a glass strip per bay, two rows of
        /// windows and a door on the -z face. The bay count is size.x / 5 rounded, and the bay
        /// width fills size.x exactly: 40 gives 8 bays of 5, while 33 gives 7 bays of about 4.71.
        /// </summary>
        void Factory(Transform theme, Vector3 centre, Vector3 size)
        {
            Transform f = Shapes.Group("Factory", theme, centre).transform;
            EraBlock(f, "Walls", Vector3.zero, size, Brick);

            int bays = Mathf.RoundToInt(size.x / 5f);
            float bayW = size.x / bays;
            for (int i = 0; i < bays; i++)
            {
                // Bay centres are spaced one bay width apart, starting half a bay in from the -x
                // end.
                float bx = -size.x / 2f + (i + 0.5f) * bayW;
                // Each roof panel is tilted 22° about z and made 5% wider than its bay, so
                // neighbouring panels overlap instead of leaving a seam.
                Shapes.Visual(PrimitiveType.Cube, "Roof", f,
                    new Vector3(bx, size.y + 1.1f, 0f),
                    new Vector3(bayW * 1.05f, 0.25f, size.z),
                    _palette.Get(Slate),
                    Quaternion.Euler(0f, 0f, 22f));
                // Glass north-light on each sawtooth's steep face.
                Shapes.Visual(PrimitiveType.Cube, "Glass", f,
                    new Vector3(bx + bayW * 0.46f, size.y + 1.1f, 0f),
                    new Vector3(0.08f, 2f, size.z - 0.4f),
                    _palette.Get(new Color(0.75f, 0.85f, 0.9f)));
            }
            for (int s = 0; s < 2; s++)
            {
                // Two rows at y 2 and 5, each with twice as many windows as there are bays, spaced
                // evenly across the full width.
                for (int w = 0; w < bays * 2; w++)
                {
                    // The -0.02 offset puts the window just in front of the -z wall face so the
                    // two don't overlap.
                    Shapes.Visual(PrimitiveType.Cube, "Window", f,
                        new Vector3(-size.x / 2f + (w + 0.5f) * size.x / (bays * 2f),
                            2f + s * 3f, -size.z / 2f - 0.02f),
                        new Vector3(1.2f, 1.8f, 0.05f), _palette.Get(new Color(1f, 0.85f, 0.5f), true));
                }
            }
            Shapes.Visual(PrimitiveType.Cube, "Door", f, new Vector3(0f, 1.6f, -size.z / 2f - 0.02f),
                new Vector3(3f, 3.2f, 0.05f), _palette.Get(GreyboxPalette.Dark));
            // Combined only after roof, glass, windows and door have been added.
            Batching.Combine(f.gameObject);
        }

        /// <summary>Steam locomotive with a tender and three coal wagons,
        /// shuttling back and forth along the track.</summary>
        void Locomotion(Transform theme, float trackZ)
        {
            // The whole train is one group at the theme origin, built along x with the engine at
            // the front (+x) and the wagons trailing toward -x.
            Transform loco = Shapes.Group("Locomotion", theme).transform;
            Material iron = _palette.Get(new Color(0.22f, 0.22f, 0.24f));
            Material livery = _palette.Get(new Color(0.2f, 0.42f, 0.3f));
            Material trim = _palette.Get(new Color(0.9f, 0.7f, 0.3f));
            List<Transform> wheels = new List<Transform>();

            // Frame, boiler, chimney, cylinders and beams.
            Shapes.Visual(PrimitiveType.Cube, "Frame", loco, new Vector3(0f, 0.75f, 0f),
                new Vector3(5f, 0.3f, 1.9f), iron);
            // The boiler is laid along x by the 90° z rotation: 4.8 long and 1.6 across. The
            // chimney's top at 5.6 sits just under the smoke group at 5.8.
            Shapes.Visual(PrimitiveType.Cylinder, "Boiler", loco, new Vector3(0f, 1.8f, 0f),
                new Vector3(1.6f, 2.4f, 1.6f), livery, Quaternion.Euler(0f, 0f, 90f));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", loco, new Vector3(1.2f, 1.8f, 0f),
                new Vector3(1.65f, 0.05f, 1.65f), trim, Quaternion.Euler(0f, 0f, 90f));
            Shapes.Visual(PrimitiveType.Cylinder, "Chimney", loco, new Vector3(2f, 4f, 0f),
                new Vector3(0.5f, 1.6f, 0.5f), iron);
            for (int c = -1; c <= 1; c += 2)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Cylinder", loco, new Vector3(c * 1f, 3f, 0f),
                    new Vector3(0.45f, 0.5f, 0.45f), trim);
                Shapes.Visual(PrimitiveType.Cube, "Beam", loco, new Vector3(0f, 3.6f, c * 0.5f),
                    new Vector3(2.4f, 0.12f, 0.12f), iron);
            }
            Shapes.Group("Smoke", loco, new Vector3(2f, 5.8f, 0f))
                .AddComponent<SmokePuffs>().Init(6, 6f, 1.2f, 1.4f,
                    _palette.Get(new Color(0.85f, 0.85f, 0.88f)));

            // Tender with a water barrel behind the engine.
            Shapes.Visual(PrimitiveType.Cube, "TenderFrame", loco, new Vector3(-4.2f, 0.75f, 0f),
                new Vector3(3f, 0.3f, 1.9f), iron);
            Shapes.Visual(PrimitiveType.Cylinder, "WaterBarrel", loco, new Vector3(-4.2f, 1.7f, 0f),
                new Vector3(1.4f, 1.2f, 1.4f), _palette.Get(Timber), Quaternion.Euler(0f, 0f, 90f));

            // Coal wagons trailing the tender.
            for (int w = 0; w < 3; w++)
            {
                // Wagon centres at -8.4, -12.6 and -16.8 are spaced 4.2 apart, behind the tender
                // at -4.2.
                float wx = -8.4f - w * 4.2f;
                Shapes.Visual(PrimitiveType.Cube, "WagonFrame", loco,
                    new Vector3(wx, 0.75f, 0f), new Vector3(3.4f, 0.3f, 1.9f), iron);
                Shapes.Bevel("Wagon", loco, new Vector3(wx, 1.45f, 0f),
                    new Vector3(3.2f, 1.1f, 1.9f), 0.05f, _palette.Get(Timber), false);
                EraCone(loco, "Coal", new Vector3(wx, 2f, 0f), 1.1f, 0.6f,
                    Coal, 6, false, 0f);
            }

            // Wheels under the engine, the tender and the wagons.
            foreach (float wx in new[] { 1.4f, -1.4f, -3.4f, -5f, -7.4f, -9.4f, -11.6f, -13.6f, -15.8f, -17.8f })
            {
                for (int s = -1; s <= 1; s += 2)
                {
                    // Each wheel is its own group at the rail offset ±0.72, collected into the
                    // wheels list instead of merged with the body.
                    Transform w = Shapes.Group("Wheel", loco, new Vector3(wx, 0.6f, s * 0.72f)).transform;
                    Shapes.Visual(PrimitiveType.Cylinder, "Disc", w, Vector3.zero,
                        new Vector3(1.1f, 0.06f, 1.1f), iron, Quaternion.Euler(90f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "Spoke", w, Vector3.zero,
                        new Vector3(0.9f, 0.12f, 0.08f), trim);
                    wheels.Add(w);
                }
            }
            // One box covers the whole train: x from -18.7 to 2.3 and y from 0.3 to 2.9.
            BoxCollider col = loco.gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(-8.2f, 1.6f, 0f);
            col.size = new Vector3(21f, 2.6f, 2f);
            loco.gameObject.AddComponent<Rigidbody>();
            TrackShuttle shuttle = loco.gameObject.AddComponent<TrackShuttle>();
            // Wheels must be assigned before Init; Init receives the two ends of the run as world
            // points at x -72 and x 88 on the track's z.
            shuttle.Wheels = wheels.ToArray();
            shuttle.Init(theme.TransformPoint(new Vector3(-72f, 0.05f, trackZ)),
                theme.TransformPoint(new Vector3(88f, 0.05f, trackZ)), 4f, 6f, 0.55f);
        }

        /// <summary>
        /// Builds a wooden screw press under a group turned by yaw about y: two posts, a head beam,
        /// screw, iron bar, platen and bed, with a sheet of paper on the bed.
        /// </summary>
        void EraPress(Transform parent, Vector3 position, float yaw = 0f)
        {
            Transform press = Shapes.Group("Press", parent, position,
                Quaternion.Euler(0f, yaw, 0f)).transform;
            Material wood = _palette.Get(Timber);
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Post", press,
                    new Vector3(i * 0.8f, 1.3f, 0f), new Vector3(0.25f, 2.6f, 0.4f), wood);
            }
            Shapes.Visual(PrimitiveType.Cube, "Head", press, new Vector3(0f, 2.5f, 0f),
                new Vector3(1.9f, 0.3f, 0.45f), wood);
            Shapes.Visual(PrimitiveType.Cylinder, "Screw", press, new Vector3(0f, 1.95f, 0f),
                new Vector3(0.22f, 0.4f, 0.22f), _palette.Get(new Color(0.4f, 0.28f, 0.16f)));
            Shapes.Visual(PrimitiveType.Cube, "Bar", press, new Vector3(0.5f, 1.9f, 0.1f),
                new Vector3(1f, 0.08f, 0.08f), _palette.Get(Iron), Quaternion.Euler(0f, -25f, 0f));
            // The platen's underside at 1.375 sits above the bed top at 1.025, leaving the gap the
            // sheet lies in.
            Shapes.Visual(PrimitiveType.Cube, "Platen", press, new Vector3(0f, 1.45f, 0f),
                new Vector3(1.1f, 0.15f, 0.8f), wood);
            Shapes.Solid(PrimitiveType.Cube, "Bed", press, new Vector3(0f, 0.95f, 0.3f),
                new Vector3(1.3f, 0.15f, 1.8f), wood);
            // A damp sheet protruding from the gap, ready to come back dry.
            Shapes.Visual(PrimitiveType.Cube, "Sheet", press, new Vector3(0f, 1.04f, 0.6f),
                new Vector3(0.6f, 0.02f, 0.8f), _palette.Get(Ivory));
            Batching.Combine(press.gameObject);
        }

        /// <summary>
        /// Builds an open-fronted shed from EraBlock pieces directly under parent: a back wall at
        /// +z, two side walls and a roof; the -z side is left open. size.x is the width and size.y
        /// the depth.
        /// </summary>
        void EraWorkshop(Transform parent, Vector3 centre, Vector2 size, float height,
            Color walls, Color roof)
        {
            EraBlock(parent, "BackWall", centre + new Vector3(0f, 0f, size.y / 2f),
                new Vector3(size.x, height, 0.6f), walls);
            for (int i = -1; i <= 1; i += 2)
            {
                // The side walls are size.y + 0.6 deep, so they reach the back wall's outer face
                // and close the corners.
                EraBlock(parent, "SideWall", centre + new Vector3(i * size.x / 2f, 0f, 0f),
                    new Vector3(0.6f, height, size.y + 0.6f), walls);
            }
            // The roof is placed at y = height and overhangs the walls by 0.7 on every side.
            EraBlock(parent, "Roof", centre + new Vector3(0f, height, 0f),
                new Vector3(size.x + 1.4f, 0.4f, size.y + 1.4f), roof, solid: false);
        }
    }
}
