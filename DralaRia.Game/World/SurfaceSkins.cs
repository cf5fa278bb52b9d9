/*
 * Replaces flat greybox materials under a root with tiled, textured versions chosen from each
 * piece's name words and colour. Dress walks the renderers and filters out unsuitable ones. For,
 * Split and Pick classify a piece into a Surface, and Skin and Uv build a mesh copy with
 * world-scaled box-projected UVs. Material makes a textured copy of the original material. Meshes
 * and materials are cached in static dictionaries so matching pieces share results. The scratch
 * lists are static and reused on every call, so these methods must not run concurrently or
 * re-enter one another.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    public static class SurfaceSkins
    {
        /// <summary>
        /// Material multiplies r, g and b of the greybox colour by this factor, so a 0.6 channel
        /// becomes 0.75 and any channel above 0.8 ends up above 1.
        /// </summary>
        public const float ShadeRange = 1.25f;
        /// <summary>
        /// A piece whose middle world-space extent is below this is left alone: a 5 x 0.2 x 3 slab
        /// has middle extent 3 and passes, while a 5 x 1 x 0.2 beam has 1 and is skipped.
        /// </summary>
        public const float MinSize = 1.2f;

        /// <summary>
        /// Resources path prefix; the entry from Files is appended to it.
        /// </summary>
        private const string Folder = "ZenvovanSurfaces/surface_";

        /// <summary>
        /// The enum value is used as an index into Files, Tile and _textures, so all three arrays
        /// must keep this order and length.
        /// </summary>
        public enum Surface { None, Plaster, Brick, Roof, Wood, Stone, Paving }

        /// <summary>
        /// Index 0 belongs to None and has no file, which is why Ready starts loading at 1.
        /// </summary>
        private static readonly string[] Files = { null, "plaster", "brick", "roof", "wood", "stone", "paving" };
        /// <summary>
        /// World units covered by one texture repeat for each surface; Uv divides positions by it,
        /// so a 6 m brick wall shows 6 / 3 = 2 repeats.
        /// </summary>
        private static readonly float[] Tile = { 1f, 3f, 2.6f, 2.4f, 2.4f, 3.2f, 3f };

        /// <summary>
        /// Words in a piece's own name that keep it untextured; they are matched through Has, so
        /// plurals such as "signs" or "flames" count too.
        /// </summary>
        private static readonly string[] Plain =
        {
            "water", "glass", "window", "sea", "sky", "light", "lamp", "glow", "sign", "label",
            "text", "screen", "hull", "wheel", "cab", "leaf", "leaves", "cloud", "flag", "sail",
            "rope", "hair", "face", "eye", "stripe", "line", "marking", "neon", "bulb", "beam",
            "ray", "portal", "fire", "flame", "smoke", "ice", "snow", "lava", "crystal", "aurora", "rainbow"
        };

        private static readonly Dictionary<(Material, Surface), Material> Materials = new Dictionary<(Material, Surface), Material>();
        /// <summary>
        /// Key is source mesh, lossy scale in hundredths as integers, surface and uphill, so pieces
        /// whose scales differ by less than 0.005 share one skinned mesh.
        /// </summary>
        private static readonly Dictionary<(Mesh, Vector3Int, Surface, int), Mesh> Meshes = new Dictionary<(Mesh, Vector3Int, Surface, int), Mesh>();
        /// <summary>
        /// Scratch buffers cleared and refilled by Skin, For and Dress instead of allocating new
        /// lists on each call.
        /// </summary>
        private static readonly List<Vector3> Vertices = new List<Vector3>();
        private static readonly List<Vector3> Normals = new List<Vector3>();
        private static readonly List<Vector2> Uvs = new List<Vector2>();
        private static readonly List<Material> Shared = new List<Material>();
        private static readonly List<string> Words = new List<string>();
        /// <summary>
        /// Null until the first Ready; after that it holds one slot per Surface, with null where a
        /// load failed.
        /// </summary>
        private static Texture2D[] _textures;

        public static void Dress(GameObject root)
        {
            // Does nothing when the root is null or the plaster texture could not be loaded;
            // inactive children are included by the true argument.
            if (root == null || !Ready()) return;
            using LoadTimes.Scope timing = LoadTimes.Measure("SurfaceSkins");
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                Dress(renderer);
            }
        }

        /// <summary>
        /// Loads the textures only once; the array is kept even when loads failed, so later calls
        /// never retry them.
        /// </summary>
        private static bool Ready()
        {
            if (_textures == null)
            {
                _textures = new Texture2D[Files.Length];
                for (int i = 1; i < Files.Length; i++)
                {
                    _textures[i] = Resources.Load<Texture2D>(Folder + Files[i]);
                }
            }

            // Only plaster decides readiness; a missing texture for another surface just skips
            // pieces of that kind in Dress.
            return _textures[1] != null;
        }

        private static void Dress(MeshRenderer renderer)
        {
            // Static-batched renderers are skipped because their geometry has already been merged
            // into a batch.
            if (renderer.isPartOfStaticBatch) return;

            renderer.GetSharedMaterials(Shared);
            // Only renderers with exactly one shared material are handled; multi-material pieces
            // stay as they are.
            if (Shared.Count != 1) return;

            Material plain = Shared[0];
            // Accepts only untextured, non-emissive, opaque materials named with the Greybox_
            // prefix; materials this class creates are named Skin_, so dressing the same root
            // twice leaves them alone.
            if (plain == null || !plain.name.StartsWith("Greybox_")
                || plain.mainTexture != null || plain.IsKeywordEnabled("_EMISSION") || plain.color.a < 0.99f) return;

            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            Mesh source = filter != null ? filter.sharedMesh : null;
            // Skin reads vertex data, which needs a CPU-readable mesh; TextMesh objects are
            // skipped.
            if (source == null || !source.isReadable || renderer.GetComponent<TextMesh>() != null) return;

            Transform piece = renderer.transform;
            Vector3 scale = piece.lossyScale;
            // Absolute values so mirrored pieces with negative scale still give positive sizes and
            // UV scales.
            scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            Vector3 size = Vector3.Scale(source.bounds.size, scale);
            if (Second(size) < MinSize) return;

            // World up expressed in the piece's local axes; it decides whether the piece slopes
            // and which way a roof climbs.
            Vector3 up = piece.InverseTransformDirection(Vector3.up);
            Surface surface = For(piece, plain.color, size, up);
            if (surface == Surface.None || _textures[(int)surface] == null) return;
            int uphill = Uphill(up, surface);

            (Mesh, Vector3Int, Surface, int) key = (source, new Vector3Int(
                Mathf.RoundToInt(scale.x * 100f),
                Mathf.RoundToInt(scale.y * 100f),
                Mathf.RoundToInt(scale.z * 100f)), surface, uphill);
            if (!Meshes.TryGetValue(key, out Mesh skinned))
            {
                skinned = Skin(source, scale, Tile[(int)surface], uphill);
                Meshes.Add(key, skinned);
            }

            // Only this filter gets the copy; other objects that share the source mesh keep the
            // original.
            filter.sharedMesh = skinned;
            renderer.sharedMaterial = Material(plain, surface);
        }

        /// <summary>
        /// The piece's own name is checked against Plain before the parent's words are added, so a
        /// Plain word in the parent does not block texturing. The piece counts as sloping when
        /// |up.y| &lt; 0.97, a tilt of about 14 degrees or more.
        /// </summary>
        public static Surface For(Transform piece, Color colour, Vector3 size, Vector3 up)
        {
            Words.Clear();
            Split(piece.name, Words);
            if (Has(Words, Plain)) return Surface.None;

            if (piece.parent != null)
            {
                Split(piece.parent.name, Words);
            }

            return Pick(Words, colour, size, Mathf.Abs(up.y) < 0.97f);
        }

        /// <summary>
        /// Splits on every non-letter and on each lowercase-to-uppercase change, lowercasing each
        /// word: "RoofTile_02" gives "roof" and "tile", and "Wall2Top" gives "wall" and "top". The
        /// loop runs one step past the end so the last word is flushed.
        /// </summary>
        public static void Split(string name, List<string> words)
        {
            int start = -1;
            for (int i = 0; i <= name.Length; i++)
            {
                bool letter = i < name.Length && char.IsLetter(name[i]);
                bool boundary = !letter || (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]));
                if (start >= 0 && boundary)
                {
                    words.Add(name.Substring(start, i - start).ToLowerInvariant());
                    start = -1;
                }

                if (letter && start < 0) start = i;
            }
        }

        /// <summary>
        /// Name rules are tried in a fixed order and the first match wins; colour only picks among
        /// the options a rule allows. For example, a "BrickWall" with saturation 0.1 and value 0.5
        /// reaches the wall rule, is stone-coloured and gets Stone. A piece with no matching word
        /// gets None when its middle extent is under 3, and Wood or Plaster otherwise.
        /// </summary>
        public static Surface Pick(List<string> names, Color colour, Vector3 size, bool sloping)
        {
            Color.RGBToHSV(colour, out float hue, out float saturation, out float value);
            // Hue runs from 0 to 1, so the timber band 0.03 to 0.12 is roughly orange to amber.
            bool timber = hue > 0.03f && hue < 0.12f && saturation > 0.35f && saturation < 0.85f && value > 0.25f && value < 0.85f;
            // The brick hue band wraps around red and overlaps timber between 0.03 and 0.045; at
            // the wall rule, brick is checked first.
            bool brick = (hue < 0.045f || hue > 0.96f) && saturation > 0.4f && saturation < 0.85f && value > 0.3f && value < 0.8f;
            bool stone = saturation < 0.15f && value > 0.3f && value < 0.85f;

            // Roof names give Roof only on a tilted piece; a flat roof gets Plaster.
            if (Has(names, "roof", "shingle")) return sloping ? Surface.Roof : Surface.Plaster;
            if (Has(names, "rock", "cliff", "boulder", "crag", "mountain", "hill")) return Surface.Plaster;
            if (Has(names, "plank", "deck", "pier", "jetty", "dock", "boardwalk", "timber", "log", "barn", "crate", "fence", "bridge")) return timber ? Surface.Wood : (stone ? Surface.Stone : Surface.Plaster);
            if (Has(names, "floor", "path", "plaza", "pavement", "square", "platform", "street", "sidewalk", "step", "terrace", "court")) return timber ? Surface.Wood : (saturation < 0.45f ? Surface.Paving : Surface.Plaster);
            if (Has(names, "stone", "castle", "fort", "rampart", "pyramid", "temple", "column", "arch", "aqueduct", "keep", "bastion")) return Surface.Stone;
            if (Has(names, "wall", "facade", "tower", "house", "building", "chimney", "block", "hall", "shell", "storey", "floors", "factory", "church", "station"))
            {
                return brick ? Surface.Brick : timber ? Surface.Wood : stone ? Surface.Stone : Surface.Plaster;
            }

            if (Second(size) < 3f) return Surface.None;
            return timber ? Surface.Wood : Surface.Plaster;
        }

        /// <summary>
        /// A name matches a word exactly, or as the word plus "s" ("houses" for "house"), or plus
        /// "es" ("arches" for "arch").
        /// </summary>
        private static bool Has(List<string> names, params string[] words)
        {
            foreach (string name in names)
            {
                foreach (string word in words)
                {
                    if (name == word || (name.Length == word.Length + 1 && name[name.Length - 1] == 's' && name.StartsWith(word))
                        || (name.Length == word.Length + 2 && name.EndsWith("es") && name.StartsWith(word)))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Three compare-and-swaps leave a ≥ b ≥ c and return the median: (0.2, 5, 3) becomes a =
        /// 5, b = 3, c = 0.2, so the result is 3.
        /// </summary>
        private static float Second(Vector3 size)
        {
            float a = size.x, b = size.y, c = size.z;
            if (a < b) { float temp = a; a = b; b = temp; }
            if (b < c) { float temp = b; b = c; c = temp; }
            if (a < b) { float temp = a; a = b; b = temp; }
            return b;
        }

        /// <summary>
        /// Returns 0 unless the surface is Roof and the piece is tilted. Otherwise the dominant
        /// horizontal axis of local up gives ±1 for x or ±2 for z: up (0.5, 0.8, 0.1) gives 1.
        /// </summary>
        public static int Uphill(Vector3 up, Surface surface)
        {
            if (surface != Surface.Roof || Mathf.Abs(up.y) > 0.97f) return 0;

            return Mathf.Abs(up.x) > Mathf.Abs(up.z) ? (up.x > 0f ? 1 : -1) : (up.z > 0f ? 2 : -2);
        }

        /// <summary>
        /// Box projection: the largest normal component chooses the plane. On top faces the uphill
        /// code turns the texture so v grows in the uphill direction (uphill 1 makes v = x, and -2
        /// makes v = -z). Side faces flip u by the sign of the normal and use height as v.
        /// </summary>
        public static Vector2 Uv(Vector3 point, Vector3 normal, float tile, int uphill)
        {
            // The point is already scaled to world size, so u is measured in texture repeats.
            Vector3 u = point / tile;
            float ax = Mathf.Abs(normal.x), ay = Mathf.Abs(normal.y), az = Mathf.Abs(normal.z);

            // On ties the top projection wins over the side ones.
            if (ay >= ax && ay >= az)
            {
                switch (uphill)
                {
                    case 1: return new Vector2(u.z, u.x);
                    case -1: return new Vector2(u.z, -u.x);
                    case 2: return new Vector2(u.x, u.z);
                    case -2: return new Vector2(u.x, -u.z);
                    default: return new Vector2(u.x, u.z);
                }
            }

            return ax >= az ? new Vector2(normal.x > 0f ? -u.z : u.z, u.y) : new Vector2(normal.z > 0f ? u.x : -u.x, u.y);
        }

        /// <summary>
        /// Copies the mesh and rewrites only UV channel 0; positions and normals are left
        /// unchanged.
        /// </summary>
        private static Mesh Skin(Mesh mesh, Vector3 scale, float tile, int uphill)
        {
            Mesh skin = Object.Instantiate(mesh);
            skin.name = mesh.name + " skin";

            Vertices.Clear();
            Normals.Clear();
            Uvs.Clear();
            mesh.GetVertices(Vertices);
            mesh.GetNormals(Normals);

            for (int i = 0; i < Vertices.Count; i++)
            {
                // Dividing normals by the scale keeps their direction right under non-uniform
                // scaling; the 0.0001 floor avoids dividing by zero, and a vertex without a normal
                // is treated as facing up.
                Vector3 normal = i < Normals.Count
                    ? Vector3.Scale(Normals[i], new Vector3(1f / Mathf.Max(scale.x, 0.0001f), 1f / Mathf.Max(scale.y, 0.0001f), 1f / Mathf.Max(scale.z, 0.0001f)))
                    : Vector3.up;
                Uvs.Add(Uv(Vector3.Scale(Vertices[i], scale), normal, tile, uphill));
            }

            skin.SetUVs(0, Uvs);
            return skin;
        }

        /// <summary>
        /// One material per original material and surface: a copy of the original with the surface
        /// texture, the colour brightened by ShadeRange and alpha forced to 1, passed to
        /// WorldToon.Adopt before it is cached.
        /// </summary>
        private static Material Material(Material plain, Surface surface)
        {
            if (Materials.TryGetValue((plain, surface), out Material existing)) return existing;

            Color color = plain.color;
            Material material = new Material(plain)
            {
                name = "Skin_" + surface + "_" + plain.name,
                mainTexture = _textures[(int)surface],
                color = new Color(color.r * ShadeRange, color.g * ShadeRange, color.b * ShadeRange, 1f)
            };
            WorldToon.Adopt(material);
            Materials.Add((plain, surface), material);
            return material;
        }
    }
}
