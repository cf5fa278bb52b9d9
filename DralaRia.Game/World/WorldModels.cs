using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DralaRia.Game.World
{
    public sealed class PlacedModel
    {
        private readonly Dictionary<string, Transform> _parts;

        public PlacedModel(Transform root, Dictionary<string, Transform> parts)
        {
            Root = root;
            _parts = parts;
        }

        public Transform Root { get; }

        public Transform Part(string name)
        {
            return _parts.TryGetValue(name, out var part) ? part : null;
        }

        public Renderer[] Renderers(string name)
        {
            var part = Part(name);
            // An unknown part gives an empty array rather than null, so callers can loop over the
            // result directly.
            return part == null ? new Renderer[0] : part.GetComponentsInChildren<Renderer>();
        }
    }

    /// <summary>Baked 3D models from the resources folder, placed in the world in place of greybox shapes.
    /// When a model is missing, Place returns null and the greybox stays.</summary>
    public static class ModelKit
    {
        private const string Folder = "ZenvovanModels/";
        private static readonly Dictionary<string, GameObject> Cache = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();

        public static bool Has(string id)
        {
            return Load(id) != null;
        }

        /// <summary>One model, dressed: its materials swapped for palette materials and its own colliders removed.</summary>
        public static PlacedModel Place(string id, Transform parent, GreyboxPalette palette,
            IReadOnlyDictionary<string, Material> roles = null)
        {
            var asset = Load(id);
            if (asset == null)
            {
                return null;
            }

            var root = Shapes.Group("Model", parent).transform;
            var pivot = Shapes.Group("Pivot", root).transform;
            var instance = Object.Instantiate(asset, pivot, false);
            instance.name = id;

            var parts = new Dictionary<string, Transform>();
            // When two parts share a name, only the first in traversal order is kept, so Part and
            // the marker lookups see that one.
            foreach (var transform in instance.GetComponentsInChildren<Transform>(true))
            {
                // Including inactive children lets markers and the LOD1 part be found even when
                // they are disabled.
                if (!parts.ContainsKey(transform.name))
                {
                    parts.Add(transform.name, transform);
                }
            }

            // The Origin marker becomes (0,0,0), the Front marker sets +z and the scale (its distance becomes one
            // unit), the Up marker sets +y.
            if (parts.TryGetValue("Origin", out var origin) && parts.TryGetValue("Front", out var front)
                && parts.TryGetValue("Up", out var up))
            {
                // Marker positions are read in the pivot's space before the pivot is rotated or
                // scaled, so o, f and u are unaffected by the changes made below.
                var o = pivot.InverseTransformPoint(origin.position);
                var f = pivot.InverseTransformPoint(front.position) - o;
                var u = pivot.InverseTransformPoint(up.position) - o;
                instance.transform.localPosition -= o;
                // LookRotation(f, u) turns +z toward f, so its inverse turns f onto +z. If f and u
                // are parallel, up is only approximate.
                pivot.localRotation = Quaternion.Inverse(Quaternion.LookRotation(f, u));
                // The scale makes the Front marker land one unit away, so a Front marker 4 units
                // from Origin gives a scale of 0.25. The floor of 0.0001 stops a division by zero
                // when Front sits on Origin.
                pivot.localScale = Vector3.one / Mathf.Max(0.0001f, f.magnitude);
            }

            // The textured material is made once, however many renderers want it.
            Material textured = null;
            foreach (var renderer in instance.GetComponentsInChildren<Renderer>(true))
            {
                var materials = renderer.sharedMaterials;
                for (var s = 0; s < materials.Length; s++)
                {
                    if (materials[s] == null)
                    {
                        continue;
                    }

                    var name = materials[s].name;
                    if (name.StartsWith("T_", StringComparison.Ordinal))
                    {
                        // Any T_ material on the model gets this one shared textured material. The
                        // id's colour texture is looked up once per model.
                        materials[s] = textured ?? (textured = palette.GetTextured(Colours(id)));
                    }
                    else if (name.StartsWith("R_", StringComparison.Ordinal))
                    {
                        // Role materials come from the caller; without a match the part is plain white.
                        materials[s] = Role(name, roles) ?? palette.Get(GreyboxPalette.White);
                    }
                    else if (TryColour(materials[s].name, out var colour, out var glow))
                    {
                        materials[s] = palette.Get(colour, glow);
                    }
                }

                renderer.sharedMaterials = materials;
            }

            foreach (var collider in instance.GetComponentsInChildren<Collider>(true))
            {
                // Destroy is deferred to the end of the frame, so the colliders still exist for
                // the rest of this frame.
                Object.Destroy(collider);
            }

            // A LOD1 part becomes the far level of an LOD group on the parent.
            if (parts.TryGetValue("LOD1", out var lod))
            {
                // The LOD group goes on the parent rather than the model root, so the parent must
                // not hold another model's LOD group. AddLods skips a parent that already has one.
                AddLods(parent, instance, lod);
            }

            return new PlacedModel(root, parts);
        }

        /// <summary>Adds a box collider to each mesh of a placed model, skipping anything under LOD1.</summary>
        public static void MakeSolid(PlacedModel placed, float minHeight = 0.12f)
        {
            if (placed == null)
            {
                return;
            }

            var far = placed.Part("LOD1");
            foreach (var filter in placed.Root.GetComponentsInChildren<MeshFilter>(true))
            {
                var mesh = filter.sharedMesh;
                if (mesh == null || (far != null && filter.transform.IsChildOf(far)))
                {
                    continue;
                }

                // Meshes whose height in the world is below minHeight get no collider.
                var b = mesh.bounds;
                var e = b.extents;
                var t = filter.transform;
                // This is the world height of the rotated box: each local half-extent adds its
                // world-y reach, and the sum is doubled. A level 1 x 0.05 x 1 mesh gives 0.1,
                // which is below the default 0.12, so it gets no collider.
                var worst = 2f * (Mathf.Abs(t.TransformVector(e.x, 0, 0).y) + Mathf.Abs(t.TransformVector(0, e.y, 0).y)
                    + Mathf.Abs(t.TransformVector(0, 0, e.z).y));
                if (worst < minHeight)
                {
                    continue;
                }

                var box = filter.gameObject.AddComponent<BoxCollider>();
                box.center = b.center;
                box.size = b.size;
            }
        }

        // Everything outside the far part is the near level. Skipped when the parent already has an LOD group.
        private static void AddLods(Transform parent, GameObject instance, Transform far)
        {
            if (parent == null || parent.GetComponent<LODGroup>() != null)
            {
                return;
            }

            var near = new List<Renderer>();
            foreach (var renderer in instance.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.transform.IsChildOf(far))
                {
                    near.Add(renderer);
                }
            }

            var group = parent.gameObject.AddComponent<LODGroup>();
            group.SetLODs(new[]
            {
                new LOD(0.15f, near.ToArray()),
                new LOD(0.008f, far.GetComponentsInChildren<Renderer>(true))
            });
            group.RecalculateBounds();
        }

        private static Material Role(string materialName, IReadOnlyDictionary<string, Material> roles)
        {
            if (roles == null)
            {
                return null;
            }

            var space = materialName.IndexOf(' ');
            // The role is the text after the two-character prefix, cut at the first space, so
            // "R_Door (Instance)" gives "Door". A space at index 2 or earlier is ignored, and the
            // rest of the name is used.
            var role = space > 2 ? materialName.Substring(2, space - 2) : materialName.Substring(2);
            return roles.TryGetValue(role, out var material) ? material : null;
        }

        private static Texture2D Colours(string id)
        {
            var path = id + "_colors";
            if (!Textures.TryGetValue(path, out var tex))
            {
                tex = Resources.Load<Texture2D>(Folder + path);
                // Missing textures are cached as null too, so later calls do not search the
                // resources folder again.
                Textures[path] = tex;
            }

            return tex;
        }

        /// <summary>Reads material names of the form P_RRGGBB (plain) or G_RRGGBB (glowing).</summary>
        public static bool TryColour(string name, out Color colour, out bool glow)
        {
            colour = Color.white;
            glow = false;
            // At least eight characters are needed: the prefix, the underscore and six hex digits.
            if (string.IsNullOrEmpty(name) || name.Length < 8 || name[1] != '_' || (name[0] != 'P' && name[0] != 'G'))
            {
                return false;
            }

            // Only the six characters after the prefix are parsed, so suffixes such as "
            // (Instance)" do not matter. Hex parsing accepts either letter case.
            if (!int.TryParse(name.Substring(2, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }

            colour = new Color((value >> 16 & 255) / 255f, (value >> 8 & 255) / 255f, (value & 255) / 255f);
            glow = name[0] == 'G';
            return true;
        }

        /// <summary>Moves a part to a new parent, keeping it where it is in the world.</summary>
        public static void Adopt(Transform part, Transform newParent)
        {
            if (part != null && newParent != null)
            {
                part.SetParent(newParent, true);
            }
        }

        private static GameObject Load(string id)
        {
            if (!Cache.TryGetValue(id, out var asset))
            {
                asset = Resources.Load<GameObject>(Folder + id);
                // A missing model is cached as null, so Has and Place stay cheap on repeated
                // misses.
                Cache[id] = asset;
            }

            return asset;
        }
    }
}
