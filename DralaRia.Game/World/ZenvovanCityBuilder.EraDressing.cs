/*
 * Supplies the per-theme tables and placement helpers that an era world is put together from.
 * Theme strings pick the sky values, time machine colours and water depth, and every table has a
 * fallback for themes it does not list. The time machine, the guide and the wandering folk are
 * spawned under the era's root transform, and EraGuide also stores a pose in _eraAnchors under the
 * world's location id. The dressing helpers build props from primitives, lathed meshes or art
 * pieces, all coloured through _palette. Trees come from a seeded random, so the same seed gives
 * the same layout, and each placed tree is handed to _wind.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the historic era worlds reached through the time machine.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Maps a theme to a tuple of sky colour, wall value and shaded count; the match is exact
        /// and case-sensitive, so "Egypt" falls to the default. Only the default branch reads
        /// ground, blending it 40% of the way toward a fixed colour and pairing it with 36 and 6.
        /// Themes that have water rects but no case here, such as prehistory, mainz_1455 and
        /// venice_1609, get that default, while memphis returns the same tuple as egypt.
        /// </summary>
        private static (Color sky, float wall, int shaded) EraSkyline(string theme, Color ground)
        {
            switch (theme)
            {
                case "egypt": return (new Color(0.90f, 0.74f, 0.45f), 14f, 5);
                case "greece": return (new Color(0.55f, 0.62f, 0.38f), 30f, 6);
                case "rome": return (new Color(0.62f, 0.60f, 0.42f), 22f, 6);
                case "medieval": return (new Color(0.30f, 0.50f, 0.30f), 34f, 6);
                case "al_andalus": return (new Color(0.62f, 0.50f, 0.38f), 40f, 5);
                case "palos_1492": return (new Color(0.75f, 0.68f, 0.45f), 12f, 6);
                case "industrial": return (new Color(0.42f, 0.48f, 0.36f), 20f, 6);
                case "syracuse": return (new Color(0.62f, 0.60f, 0.42f), 26f, 6);
                case "florence": return (new Color(0.45f, 0.55f, 0.35f), 30f, 6);
                case "alexandria": return (new Color(0.88f, 0.76f, 0.52f), 10f, 5);
                case "silk_road": return (new Color(0.62f, 0.50f, 0.42f), 46f, 5);
                case "south_pole": return (new Color(0.88f, 0.93f, 0.98f), 8f, 6);
                case "paris_1874": return (new Color(0.50f, 0.60f, 0.42f), 16f, 6);
                case "vienna_mozart": return (new Color(0.40f, 0.55f, 0.38f), 28f, 6);
                case "london_1851": return (new Color(0.42f, 0.55f, 0.38f), 14f, 6);
                case "dinosaurs": return (new Color(0.35f, 0.50f, 0.30f), 40f, 6);
                case "young_earth": return (new Color(0.25f, 0.22f, 0.24f), 44f, 5);
                case "madrid_1605": return (new Color(0.75f, 0.65f, 0.42f), 14f, 6);
                case "athens_1896": return (new Color(0.62f, 0.60f, 0.45f), 30f, 6);
                case "tenochtitlan": return (new Color(0.35f, 0.50f, 0.35f), 50f, 6);
                case "athens_agora": return (new Color(0.60f, 0.58f, 0.42f), 30f, 6);
                case "epidaurus": return (new Color(0.40f, 0.52f, 0.32f), 36f, 6);
                case "sardis": return (new Color(0.62f, 0.55f, 0.40f), 40f, 5);
                case "india_chess": return (new Color(0.42f, 0.55f, 0.32f), 24f, 6);
                case "segovia": return (new Color(0.55f, 0.58f, 0.60f), 52f, 5);
                case "ostia": return (new Color(0.55f, 0.60f, 0.40f), 12f, 6);
                case "toledo_1283": return (new Color(0.62f, 0.55f, 0.40f), 26f, 5);
                case "lyon_1804": return (new Color(0.40f, 0.55f, 0.35f), 30f, 6);
                case "cadiz_1812": return (new Color(0.75f, 0.70f, 0.50f), 8f, 6);
                case "vienna_1847": return (new Color(0.40f, 0.55f, 0.38f), 26f, 6);
                case "scutari_1854": return (new Color(0.50f, 0.58f, 0.38f), 22f, 6);
                case "london_1868": return (new Color(0.42f, 0.55f, 0.38f), 14f, 6);
                case "space_station": return (new Color(0.06f, 0.07f, 0.14f), 60f, 4);
                case "mars": return (new Color(0.62f, 0.32f, 0.20f), 34f, 5);
                case "medina_1504": return (new Color(0.68f, 0.62f, 0.42f), 14f, 6);
                case "chengdu_1024": return (new Color(0.30f, 0.50f, 0.35f), 46f, 5);
                case "strasbourg_1604": return (new Color(0.35f, 0.50f, 0.32f), 30f, 6);
                case "niepce_1826": return (new Color(0.42f, 0.55f, 0.32f), 20f, 6);
                case "salamanca_1254": return (new Color(0.66f, 0.60f, 0.42f), 14f, 6);
                case "glasgow_1765": return (new Color(0.38f, 0.50f, 0.36f), 28f, 6);
                case "memphis": return (new Color(0.90f, 0.74f, 0.45f), 14f, 5);
                case "moon_base": return (new Color(0.40f, 0.40f, 0.42f), 16f, 7);
                case "lyon_1894": return (new Color(0.40f, 0.55f, 0.35f), 26f, 6);
                default: return (Color.Lerp(ground, new Color(0.3f, 0.35f, 0.25f), 0.4f), 36f, 6);
            }
        }

        /// <summary>An invisible wall on the edge of an era world.</summary>
        private void EraWall(Transform root, Vector3 position, Vector3 size)
        {
            // The group carries only a collider and NoGrip and no renderer, so it collides without
            // being drawn. The box is centred on position, so size is its full extent: a size of
            // 400 along x reaches 200 to each side.
            GameObject wall = Shapes.Group("WorldBounds", root, position);
            wall.AddComponent<BoxCollider>().size = size;
            wall.AddComponent<NoGrip>();
        }

        private (TimeTravelShow show, TimeMachine console) EraTimeMachine(Transform root, EraWorld world)
        {
            // The machine goes at the fixed EraMachineAt point with no rotation, coloured by the
            // theme's style. The returned parts hold both the console object and the show that the
            // console is wired to next.
            TimeMachineParts parts = TimeMachineBuilder.Build(
                _palette, root, EraMachineAt, Quaternion.identity,
                EraMachineStyle(world.Theme));
            TimeMachine console = parts.Console.AddComponent<TimeMachine>();
            // The console id joins the world id, so a world id "rome" gives "time_machine.rome".
            // The home year and the same show built above are passed in, which ties this console
            // to this show.
            console.Init(_context, "time_machine." + world.Id, null, world.HomeYear, parts.Show);
            // The discovery area sits on the same EraMachineAt point as the machine, inside a 12
            // by 6 by 12 box. Its location key follows the same id pattern, for example
            // "location.time_machine_rome".
            Discovery(root, "location.time_machine_" + world.Id, "place.time_machine_era",
                EraMachineAt, new Vector3(12f, 6f, 12f));
            return (parts.Show, console);
        }

        /// <summary>
        /// Era machine finish, picked by the era's theme.
        /// </summary>
        private static TimeMachineStyle EraMachineStyle(string theme)
        {
            // These colours are shared by several branches below; warmFrame is used both as the
            // frame and as the console colour for the warm group and the default.
            Color warmPlatform = new Color(0.72f, 0.66f, 0.56f);
            Color warmFrame = new Color(0.55f, 0.36f, 0.20f);
            Color warmAccent = new Color(0.95f, 0.75f, 0.30f);
            // Themes are grouped into cases that share one look. Any theme not listed falls to the
            // default style, including tenochtitlan, madrid_1605 and athens_1896, which do have a
            // skyline case. Every call builds a new style object.
            switch (theme)
            {
                case "egypt":
                case "memphis":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.90f, 0.78f, 0.50f), Frame = new Color(0.2f, 0.45f, 0.7f),
                        Accent = warmAccent, Portal = new Color(1f, 0.85f, 0.4f),
                        Swirl = new Color(0.3f, 0.7f, 0.9f), Console = warmAccent
                    };
                case "greece":
                case "rome":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.92f, 0.90f, 0.86f), Frame = new Color(0.75f, 0.25f, 0.20f),
                        Accent = warmAccent, Portal = new Color(1f, 0.9f, 0.6f),
                        Swirl = new Color(0.85f, 0.35f, 0.30f), Console = new Color(0.92f, 0.90f, 0.86f)
                    };
                case "al_andalus":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.95f, 0.88f, 0.75f), Frame = new Color(0.75f, 0.25f, 0.18f),
                        Accent = new Color(0.15f, 0.55f, 0.5f), Portal = new Color(0.5f, 0.9f, 0.8f),
                        Swirl = new Color(1f, 0.6f, 0.3f), Console = warmAccent
                    };
                case "syracuse":
                case "alexandria":
                case "athens_agora":
                case "epidaurus":
                case "segovia":
                case "ostia":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.92f, 0.90f, 0.86f), Frame = new Color(0.2f, 0.45f, 0.7f),
                        Accent = warmAccent, Portal = new Color(1f, 0.9f, 0.6f),
                        Swirl = new Color(0.3f, 0.7f, 0.9f), Console = new Color(0.92f, 0.90f, 0.86f)
                    };
                case "south_pole":
                case "space_station":
                case "mars":
                case "moon_base":
                case "dinosaurs":
                case "young_earth":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.80f, 0.82f, 0.86f), Frame = new Color(0.3f, 0.35f, 0.45f),
                        Accent = new Color(0.95f, 0.6f, 0.2f), Portal = new Color(0.6f, 0.85f, 1f),
                        Swirl = new Color(1f, 1f, 1f), Console = new Color(0.95f, 0.6f, 0.2f)
                    };
                case "paris_1874":
                case "vienna_mozart":
                case "london_1851":
                case "vienna_1847":
                case "london_1868":
                case "lyon_1804":
                case "cadiz_1812":
                case "scutari_1854":
                case "niepce_1826":
                case "glasgow_1765":
                case "lyon_1894":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.62f, 0.60f, 0.58f), Frame = new Color(0.2f, 0.22f, 0.26f),
                        Accent = warmAccent, Portal = new Color(1f, 0.85f, 0.55f),
                        Swirl = new Color(0.85f, 0.5f, 0.7f), Console = warmAccent
                    };
                case "florence":
                case "silk_road":
                case "palos_1492":
                case "toledo_1283":
                case "medina_1504":
                case "salamanca_1254":
                case "strasbourg_1604":
                case "chengdu_1024":
                case "sardis":
                case "india_chess":
                case "medieval":
                    return new TimeMachineStyle
                    {
                        Platform = warmPlatform, Frame = warmFrame,
                        Accent = warmAccent, Portal = new Color(0.6f, 0.85f, 1f),
                        Swirl = new Color(1f, 0.85f, 0.4f), Console = warmFrame
                    };
                case "industrial":
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.40f, 0.38f, 0.38f), Frame = new Color(0.2f, 0.2f, 0.22f),
                        Accent = new Color(0.8f, 0.55f, 0.3f), Portal = new Color(1f, 0.7f, 0.35f),
                        Swirl = new Color(0.9f, 0.9f, 0.95f), Console = new Color(0.8f, 0.55f, 0.3f)
                    };
                default:
                    return new TimeMachineStyle
                    {
                        Platform = new Color(0.55f, 0.5f, 0.45f), Frame = warmFrame,
                        Accent = new Color(0.9f, 0.55f, 0.25f), Portal = new Color(1f, 0.7f, 0.35f),
                        Swirl = new Color(0.95f, 0.45f, 0.25f), Console = warmFrame
                    };
            }
        }

        /// <summary>
        /// The look of an era person, taken from the authored colours and gear.
        /// </summary>
        private NpcAppearance LookOf(SkillBuildingGiver person) => new NpcAppearance
        {
            Body = ColourOf(person.Body),
            Skin = ColourOf(person.Skin),
            Hair = ColourOf(person.Hair),
            Trousers = ColourOf(person.Trousers),
            Goggles = false,
            Height = person.Height,
            Hat = person.Hat,
            Glasses = person.Glasses,
            Neck = person.Neck
        };

        private void EraGuide(Transform root, EraWorld world)
        {
            // The guide stands at a fixed local point 0.02 above the root's ground and is
            // converted through root, so it follows the root's position and rotation.
            Vector3 spot = root.TransformPoint(new Vector3(4.5f, 0.02f, -64f));
            // The guide turns from its spot toward the EraArrivalAt point. The direction is passed
            // through Flat and then normalised before LookRotation uses it.
            Quaternion facing = Quaternion.LookRotation(
                Flat(root.TransformPoint(EraArrivalAt) - spot).normalized);
            NpcFactory.Create(_context, world.Guide.Id, world.Guide.NameKey, world.Guide.Dialogue,
                LookOf(world.Guide), root, spot, facing);

            // The pose is stored under world.LocationId. Its position is EraAnchorAt carried into
            // world space by root, and it takes the root's own rotation.
            _eraAnchors[world.LocationId] = new Pose(
                root.TransformPoint(EraAnchorAt), root.rotation);
        }

        private void EraFolk(Transform root, EraWorld world)
        {
            // Folk are placed by their index. EraFolkArea returns a centre and a half extent for
            // each theme and index, so the order of world.Folk decides where each person stands
            // and roams.
            for (int i = 0; i < world.Folk.Count; i++)
            {
                SkillBuildingGiver person = world.Folk[i];
                (Vector3 area, Vector2 half) = EraFolkArea(world.Theme, i);
                // The spawn point is lifted 0.02, the same offset the guide uses.
                Vector3 spot = root.TransformPoint(area + new Vector3(0f, 0.02f, 0f));
                // The starting yaw steps 83 degrees per index: 0, 83, 166, 249, 332, then 415,
                // which wraps to 55. Neighbouring folk therefore face different ways.
                NpcCharacter character = NpcFactory.Create(_context, person.Id, person.NameKey,
                    person.Dialogue, LookOf(person), root, spot, Quaternion.Euler(0f, i * 83f, 0f));

                AreaWanderer wander = character.gameObject.AddComponent<AreaWanderer>();
                // The spawn spot is also the wander centre, with half as its extents. The root's
                // yaw is passed along so the roaming area turns with the era world.
                wander.Init(character, spot, half, root.eulerAngles.y, 1f, null, 0.12f);
            }
        }

        // ----------------------------------------------------------------- era dressing

        /// <summary>
        /// A cone (code-built).
        /// </summary>
        private GameObject EraCone(Transform parent, string name, Vector3 position,
            float radius, float height, Color colour, int sides = 8, bool solid = true, float yaw = 0f)
        {
            // The mesh key holds only the side count, so cones with the same sides ask for the
            // same key. The mesh is a unit cone, and radius and height come from the holder's
            // scale below.
            Mesh mesh = LowPoly.Shape("EraCone" + sides, () =>
            {
                // The profile runs from the axis at the base out to radius 1, then up to the apex
                // at height 1 on the axis. Lathing it around the axis gives a unit cone with its
                // base on the holder's origin.
                var profile = new System.Collections.Generic.List<Vector2>();
                profile.Add(new Vector2(0f, 0f));
                profile.Add(new Vector2(1f, 0f));
                profile.Add(new Vector2(0f, 1f));
                return LowPoly.Lathe(profile, sides);
            });
            GameObject holder = Shapes.Group(name, parent, position, Quaternion.Euler(0f, yaw, 0f));
            // The scale stretches the unit cone. With radius 0.45 and height 1.1, as the flame
            // uses, the base is 0.9 across and the tip is 1.1 up.
            holder.transform.localScale = new Vector3(radius, height, radius);
            holder.AddComponent<MeshFilter>().sharedMesh = mesh;
            holder.AddComponent<MeshRenderer>().sharedMaterial = _palette.Get(colour);
            // The optional collider reuses the render mesh, marked convex. Cones built with solid
            // false, like the flame, get no collider at all.
            if (solid)
            {
                MeshCollider collider = holder.AddComponent<MeshCollider>();
                collider.sharedMesh = mesh;
                collider.convex = true;
            }
            return holder;
        }

        /// <summary>A block with a chamfered top.</summary>
        private GameObject EraBlock(Transform parent, string name, Vector3 position,
            Vector3 size, Color colour, float yaw = 0f, bool solid = true)
        {
            GameObject holder = Shapes.Group(name, parent, position, Quaternion.Euler(0f, yaw, 0f));
            // The bevelled box is centred at half its height, so the holder's origin sits at the
            // block's base. The bevel is the smaller of 0.08 and a fifth of the height: a block
            // 0.2 tall gets 0.04, and one 1 unit tall is capped at 0.08.
            Shapes.Bevel("Block", holder.transform, new Vector3(0f, size.y / 2f, 0f), size,
                Mathf.Min(0.08f, size.y * 0.2f), _palette.Get(colour), solid);
            return holder;
        }

        /// <summary>A turned column: shaft, and squat base and capital.</summary>
        private void EraColumn(Transform parent, Vector3 position, float height,
            float radius, Color colour)
        {
            Material body = _palette.Get(colour);
            // Unity's cylinder primitive is 2 units tall and 1 across, hence height/2 and
            // radius*2. The shaft is centred at half height so it stands on position. Only the
            // shaft is solid; the base and capital are visual only.
            Shapes.Solid(PrimitiveType.Cylinder, "Column", parent, position + Vector3.up * height / 2f,
                new Vector3(radius * 2f, height / 2f, radius * 2f), body);
            // Both slabs are 0.3 thick and centred 0.15 in from each end, so they sit flush with
            // the column's foot and top. The capital, at 2.7 radii, is slightly wider than the
            // base at 2.6.
            Shapes.Visual(PrimitiveType.Cube, "Base", parent, position + Vector3.up * 0.15f,
                new Vector3(radius * 2.6f, 0.3f, radius * 2.6f), body);
            Shapes.Visual(PrimitiveType.Cube, "Capital", parent, position + Vector3.up * (height - 0.15f),
                new Vector3(radius * 2.7f, 0.3f, radius * 2.7f), body);
        }

        /// <summary>A round hut — a walled disc with a conical roof and its own door.</summary>
        private void EraHut(Transform parent, Vector3 position, float radius, float yaw,
            Color wall, Color roof)
        {
            Transform hut = Shapes.Group("Hut", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            // The wall cylinder is scaled to 0.9 on y, which makes it 1.8 tall from the ground,
            // since the primitive is 2 units high.
            Shapes.Solid(PrimitiveType.Cylinder, "Wall", hut, new Vector3(0f, 0.9f, 0f),
                new Vector3(radius * 2f, 0.9f, radius * 2f), _palette.Get(wall));
            // The roof's base sits at 1.7, overlapping the 1.8 wall top by 0.1 so no gap shows.
            // With a radius of 2, the roof spreads to 2.5 and rises 3.
            EraCone(hut, "Roof", new Vector3(0f, 1.7f, 0f), radius * 1.25f, radius * 1.5f,
                roof, 9, true);
            // The door sits on the hut's local +z side, centred 0.02 inside the wall surface. At
            // 0.1 deep it sticks out of the curved wall, and it turns with the hut's yaw.
            Shapes.Visual(PrimitiveType.Cube, "Door", hut, new Vector3(0f, 0.75f, radius - 0.02f),
                new Vector3(0.9f, 1.5f, 0.1f), _palette.Get(GreyboxPalette.Dark));
            // Combining runs only after every part has been added, so the wall, roof and door are
            // all included.
            Batching.Combine(hut.gameObject);
        }

        /// <summary>
        /// A fire — a ring of stones, three crossed logs and a flame that flickers and glows.
        /// </summary>
        private void EraFire(Transform parent, Vector3 position)
        {
            Transform fire = Shapes.Group("Fire", parent, position).transform;
            // Eight stones stand every 45 degrees, 0.8 from the centre. Each is rotated by the
            // same angle it was placed with, so it faces the middle of the ring.
            for (int i = 0; i < 8; i++)
            {
                Quaternion angle = Quaternion.Euler(0f, i * 45f, 0f);
                Shapes.Solid(PrimitiveType.Cube, "Stone", fire, angle * new Vector3(0f, 0.15f, 0.8f),
                    new Vector3(0.35f, 0.3f, 0.3f), _palette.Get(new Color(0.5f, 0.48f, 0.46f)), angle);
            }
            for (int i = 0; i < 3; i++)
            {
                // The logs are tipped 90 degrees about x so they lie flat, and they are turned 0,
                // 60 and 120 degrees to cross at the centre.
                Shapes.Visual(PrimitiveType.Cylinder, "Log", fire, new Vector3(0f, 0.12f, 0f),
                    new Vector3(0.18f, 0.5f, 0.18f), _palette.Get(new Color(0.4f, 0.25f, 0.15f)),
                    Quaternion.Euler(90f, i * 60f, 0f));
            }

            // A low-sided cone that flickers and glows.
            GameObject flame = EraCone(fire, "Flame", new Vector3(0f, 0.15f, 0f),
                0.45f, 1.1f, new Color(1f, 0.55f, 0.15f), 5, false);
            // The cone's ordinary material is swapped for a glowing one of the same colour.
            flame.transform.GetComponent<MeshRenderer>().sharedMaterial =
                _palette.Get(new Color(1f, 0.55f, 0.15f), glow: true);
            // The Spinner spins the flame 90 degrees per second and bobs it 0.05 at speed 6.
            Spinner flicker = flame.AddComponent<Spinner>();
            flicker.degreesPerSecond = new Vector3(0f, 90f, 0f);
            flicker.bobAmplitude = 0.05f;
            flicker.bobSpeed = 6f;

            // A point light is parented to the fire group 1 unit above its centre, with a range of
            // 9, so it moves with the fire.
            Light heat = new GameObject("FireLight").AddComponent<Light>();
            heat.transform.SetParent(fire, false);
            heat.transform.localPosition = new Vector3(0f, 1.0f, 0f);
            heat.type = LightType.Point;
            heat.color = new Color(1f, 0.6f, 0.3f);
            heat.range = 9f;
            heat.intensity = 1.6f;
        }

        /// <summary>A scattered wood of low-poly trees, its spread taken from parameters.</summary>
        /// <param name='clear'>the cleared strip down the middle, for a railway bed, river or street to run through</param>
        private void EraTrees(Transform root, string group, int count, Vector3 centre,
            Vector2 half, int seed, float clear = 0f)
        {
            // The random is seeded, so the same seed, count and extents give the same trees. Every
            // tree uses the draws in a fixed order.
            var random = new System.Random(seed);
            for (int i = 0; i < count; i++)
            {
                // The tree's position is spread evenly within ±half of centre on x and z, kept on
                // the ground.
                Vector3 at = centre + new Vector3(((float)random.NextDouble() * 2f - 1f) * half.x, 0f,
                    ((float)random.NextDouble() * 2f - 1f) * half.y);
                // The clear strip is tested against at.x itself, not against the offset from
                // centre, so the strip runs around x = 0. With centre x 50 and half.x 20, trees
                // fall between 30 and 70, and a clear of 10 never drops one. A skipped tree has
                // used only two draws, so changing clear also changes the picks for later trees.
                // count is the number of attempts, not of trees placed.
                if (Mathf.Abs(at.x) < clear)
                {
                    continue;
                }
                // With no _art, or no pick for the group, nothing is spawned and no further draws
                // are used for that tree. The turn is 0 to 359 degrees and the scale runs from 0.8
                // to 1.2.
                string pick = _art?.Pick(group, random.Next(1000));
                ArtPiece placed = pick == null ? null : _art.Spawn(pick, root, at,
                    random.Next(360), ArtCollision.Tree, 0.8f + 0.4f * (float)random.NextDouble());
                // Only pieces that were actually spawned are handed to _wind.
                if (placed != null)
                {
                    _wind.Add(placed.Visual, 1.4f, 1.1f);
                }
            }
        }

        /// <summary>A board on two posts, its words turned into 3D letters.</summary>
        private void EraSign(Transform parent, Vector3 position, float yaw, string textKey,
            Color board, Color ink)
        {
            Transform sign = Shapes.Group("Sign", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            Material post = _palette.Get(new Color(0.45f, 0.3f, 0.18f));
            // The loop runs only for i = -1 and 1, giving posts at x = -1.7 and 1.7. Each post is
            // 2.2 tall from the ground.
            for (int i = -1; i <= 1; i += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "Post", sign, new Vector3(i * 1.7f, 1.1f, 0f),
                    new Vector3(0.16f, 1.1f, 0.16f), post);
            }
            // The board is 1 unit tall and centred at 2.3, so it spans 1.8 to 2.8 and overlaps the
            // post tops.
            Shapes.Bevel("Board", sign, new Vector3(0f, 2.3f, 0f), new Vector3(4.4f, 1f, 0.14f),
                0.05f, _palette.Get(board), true);
            // textKey is looked up in _context.Text, and the lookup's result is what both labels
            // show.
            string words = _context.Text.Get(textKey);
            // The board is 0.14 thick, so its faces are at z ±0.07. The labels at ±0.09 sit just
            // proud of each face, one facing each way, so the sign reads from both sides. Their
            // sides use the ink darkened 30% toward black.
            Shapes.ExtrudedLabel(words, sign, new Vector3(0f, 2.3f, 0.09f), 0.42f,
                ink, Color.Lerp(ink, Color.black, 0.3f), 0.03f, _context.Fonts.Heavy, facesPositiveZ: true);
            Shapes.ExtrudedLabel(words, sign, new Vector3(0f, 2.3f, -0.09f), 0.42f,
                ink, Color.Lerp(ink, Color.black, 0.3f), 0.03f, _context.Fonts.Heavy, facesPositiveZ: false);
        }

        /// <summary>The water areas of each era, as rects on the ground plane.</summary>
        private static IList<Rect> EraWaters(string theme) => theme switch
        {
            "egypt" => new[] { Rect.MinMaxRect(38f, -195f, 62f, 195f) },
            "rome" => new[] { Rect.MinMaxRect(-195f, 52f, 195f, 70f) },
            "al_andalus" => new[] { Rect.MinMaxRect(-195f, 70f, 195f, 84f) },
            "palos_1492" => new[] { Rect.MinMaxRect(-195f, -195f, -30f, 195f) },
            "industrial" => new[] { Rect.MinMaxRect(-195f, 60f, 195f, 68f) },
            "syracuse" => new[] { Rect.MinMaxRect(-195f, -195f, -40f, 195f) },
            "florence" => new[] { Rect.MinMaxRect(-195f, 55f, 195f, 72f) },
            "alexandria" => new[] { Rect.MinMaxRect(-195f, 60f, 195f, 195f) },
            "dinosaurs" => new[] { Rect.MinMaxRect(-195f, 44f, 195f, 60f) },
            "prehistory" => new[] { Rect.MinMaxRect(28f, -58f, 60f, -30f) },
            "young_earth" => new[] { Rect.MinMaxRect(60f, -195f, 195f, 195f) },
            "mainz_1455" => new[] { Rect.MinMaxRect(-195f, 75f, 195f, 95f) },
            "venice_1609" => new[] { Rect.MinMaxRect(-20f, -195f, -8f, 70f),
                                      Rect.MinMaxRect(-195f, 70f, 195f, 195f) },
            "tenochtitlan" => new[] { Rect.MinMaxRect(-195f, 20f, 45f, 28f),
                                          Rect.MinMaxRect(45f, -195f, 195f, 195f) },
            "paris_1874" => new[] { Rect.MinMaxRect(-195f, 70f, 195f, 86f) },
            "sardis" => new[] { Rect.MinMaxRect(30f, -195f, 44f, 195f) },
            "ostia" => new[] { Rect.MinMaxRect(-195f, 50f, 195f, 195f) },
            "toledo_1283" => new[] { Rect.MinMaxRect(-195f, 88f, 195f, 104f) },
            "lyon_1804" => new[] { Rect.MinMaxRect(-195f, 78f, 195f, 94f) },
            "cadiz_1812" => new[] { Rect.MinMaxRect(-195f, -195f, -45f, 195f),
                                       Rect.MinMaxRect(-45f, 85f, 195f, 195f) },
            "scutari_1854" => new[] { Rect.MinMaxRect(52f, -195f, 195f, 195f) },
            "london_1868" => new[] { Rect.MinMaxRect(62f, -195f, 195f, 195f) },
            "chengdu_1024" => new[] { Rect.MinMaxRect(-195f, 75f, 195f, 90f) },
            "strasbourg_1604" => new[] { Rect.MinMaxRect(-195f, 70f, 195f, 80f) },
            "salamanca_1254" => new[] { Rect.MinMaxRect(-195f, 82f, 195f, 96f) },
            "glasgow_1765" => new[] { Rect.MinMaxRect(-195f, 80f, 195f, 96f) },
            "memphis" => new[] { Rect.MinMaxRect(45f, -195f, 195f, 195f) },
            _ => new Rect[0]
        };

        /// <summary>
        /// Only three themes get a deeper value. Every other theme gets 0.6, whether it has water
        /// rects or not, and that includes themes with no water at all.
        /// </summary>
        private static float EraWaterDepthOf(string theme) => theme switch
        {
            "palos_1492" => 1.3f,
            "egypt" => 0.9f,
            "prehistory" => 0.9f,
            _ => 0.6f
        };
    }
}
