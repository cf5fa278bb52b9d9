using System.Collections.Generic;
using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Cel-shaded materials for characters, built on one shader (Resources/ZenvovanShaders/KawaiiToon):
    /// new toon materials, conversion of existing ones, the kawaii atlas setup, the outline pass
    /// switched by graphics quality, and smoothed outline normals baked into a UV channel.
    /// </summary>
    public static class ToonLook
    {
        /// <summary>
        /// Loaded as a resource so the shader is kept in builds; Shader.Find is only the editor
        /// fallback.
        /// </summary>
        public const string ShaderResource = "ZenvovanShaders/KawaiiToon";

        public static Shader Shader
        {
            get
            {
                // Cached after the first successful load. A null result is retried on every
                // access.
                if (_shader == null) _shader = Resources.Load<Shader>(ShaderResource);
                if (_shader == null) _shader = Shader.Find("DralaRia/KawaiiToon");  // editor, pre-import
                return _shader;
            }
        }

        private static Shader _shader;

        /// <summary>Outlines are drawn at every graphics level except Low.</summary>
        public static bool Outlines(GraphicsLevel level) => level != GraphicsLevel.Low;

        /// <summary>
        /// A ready toon material. Use this rather than hand-tuning properties - a misspelt
        /// property name would bind to nothing and fail silently.
        /// </summary>
        public static Material Make(Color baseColor, Color shadeColor,
            Texture baseMap = null, bool face = false)
        {
            var material = new Material(Shader)
            {
                name = "Toon " + ColorUtility.ToHtmlStringRGB(baseColor),
            };
            material.SetColor("_BaseColor", baseColor);
            material.SetColor("_ShadeColor", shadeColor);
            if (baseMap != null) material.SetTexture("_BaseMap", baseMap);
            SetFace(material, face);
            // Every material made here is tracked in Made, so ApplyQuality can reach it later.
            return Register(material);
        }

        /// <summary>
        /// Re-skin an existing material as cel-shaded, copying both its texture and its colour.
        /// </summary>
        /// <param name="linearColours">When true, the copied colour is passed through Color.gamma
        /// before it is set.</param>
        public static Material Convert(Material source, bool face, bool linearColours = false)
        {
            var material = new Material(Shader)
            {
                name = (source != null ? source.name : "Toon") + " (toon)",
            };
            if (source != null)
            {
                // The main texture is either _BaseMap or _MainTex, depending on the source shader.
                Texture texture = Texture(source, "_BaseMap") ?? Texture(source, "_MainTex");
                if (texture != null) material.SetTexture("_BaseMap", texture);
                // The base colour comes from the source: _BaseColor, else _Color, else white.
                Color baseColor = source.HasProperty("_BaseColor")
                    ? source.GetColor("_BaseColor")
                    : source.HasProperty("_Color") ? source.GetColor("_Color") : Color.white;
                // Color.gamma converts linear to gamma space. Use this when the source colours
                // were authored linear.
                material.SetColor("_BaseColor", linearColours ? baseColor.gamma : baseColor);
            }
            SetFace(material, face);
            return Register(material);
        }

        /// <summary>
        /// Convert every mesh renderer under an avatar to toon materials, sharing one converted
        /// material per source material, and optionally give the meshes smoothed outline normals.
        /// </summary>
        public static void Apply(GameObject root, bool smoothOutlines = true,
            System.Func<Material, bool> isFace = null, bool linearColours = false)
        {
            if (root == null) return;
            isFace = isFace ?? LooksLikeFace;
            // One converted material per source keeps batching and sharing intact. Converting per
            // slot would multiply materials.
            var converted = new Dictionary<Material, Material>();
            // Materials on meshes that got no bake of their own keep reading their usual normals.
            var notBaked = new HashSet<Material>();

            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // Other renderer types, such as particles and lines, keep their own materials.
                if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;

                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material source = materials[i];
                    if (source == null) continue;
                    if (!converted.TryGetValue(source, out Material material))
                    {
                        // The face test runs once per source material, on its original name.
                        converted[source] = material = Convert(source, isFace(source), linearColours);
                    }
                    materials[i] = material;
                }
                renderer.sharedMaterials = materials;

                if (smoothOutlines)
                {
                    Mesh outlineMesh = null;
                    if (renderer is SkinnedMeshRenderer skinned && skinned.sharedMesh != null)
                        skinned.sharedMesh = outlineMesh = OutlineReady(skinned.sharedMesh);
                    else if (renderer.TryGetComponent(out MeshFilter filter) && filter.sharedMesh != null)
                        filter.sharedMesh = outlineMesh = OutlineReady(filter.sharedMesh);
                    if (outlineMesh == null || !Baked.ContainsValue(outlineMesh)
                        || !outlineMesh.HasVertexAttribute(VertexAttribute.TexCoord3))
                        foreach (Material material in materials)
                            if (material != null) notBaked.Add(material);
                }
            }

            // Tell the converted materials to read the baked smoothed normals.
            if (smoothOutlines) UseSmoothOutlineNormals(root);
            foreach (Material material in notBaked)
                material.SetFloat("_OutlineSmoothNormals", 0f);
        }

        /// <summary>
        /// An authored cel look: converts the avatar, then equips every toon material with the
        /// given albedo and shade atlases (second UV set) and the face picture on face materials.
        /// </summary>
        public static void ApplyKawaii(GameObject root, Texture albedo, Texture shade,
            Texture face, Texture faceInShadow = null)
        {
            Apply(root, smoothOutlines: true);
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    // The shader check skips materials this class did not convert, and any
                    // untouched ones.
                    if (material == null || material.shader != Shader) continue;
                    material.SetTexture("_BaseMap", albedo);
                    material.SetTexture("_ShadeMap", shade);
                    material.SetFloat("_UseShadeMap", shade != null ? 1f : 0f);
                    material.SetFloat("_UVSet", 1f);
                    material.SetFloat("_UseVertexColor", 1f);
                    // The atlases carry the colours, so the tints stay neutral.
                    material.SetColor("_BaseColor", Color.white);
                    material.SetColor("_ShadeColor", Color.white);
                    // _FaceLight is 1 or 0 as set by SetFace, so 0.5 splits the two cases.
                    if (material.GetFloat("_FaceLight") > 0.5f)
                        SetFacePicture(material, face, faceInShadow);
                }
            }
        }

        public static bool LooksLikeFace(Material material)
        {
            string name = material.name.ToLowerInvariant();
            return name.Contains("face") || name.Contains("head") || name.Contains("cara");
        }

        public static void SetFace(Material material, bool face)
        {
            material.SetFloat("_FaceLight", face ? 1f : 0f);
            material.SetFloat("_ShadeThreshold", face ? 0.4f : 0.5f);
        }

        /// <summary>
        /// Paint the face picture (and an optional shaded version) onto a converted face material.
        /// </summary>
        public static void SetFacePicture(Material material, Texture face, Texture faceInShadow = null)
        {
            material.SetTexture("_DecalMap", face);
            material.SetFloat("_UseDecal", face != null ? 1f : 0f);
            material.SetTexture("_DecalShadeMap", faceInShadow);
            material.SetFloat("_UseDecalShadeMap", faceInShadow != null ? 1f : 0f);
        }

        /// <summary>Enable or disable the outline pass on a material.</summary>
        public static void SetOutline(Material material, bool on)
        {
            if (material != null)
                material.SetShaderPassEnabled(OutlinePass, on);
        }

        // The outline pass's LightMode tag.
        public const string OutlinePass = "SRPDefaultUnlit";

        /// <summary>Apply the graphics-quality outline setting to EVERY toon material, now.</summary>
        public static void ApplyQuality(GraphicsLevel level)
        {
            bool on = Outlines(level);
            // Destroyed materials compare equal to null in Unity and are pruned here, so the list
            // doesn't keep growing.
            Made.RemoveAll(material => material == null);   // a dead reference outlives a quality change
            foreach (Material material in Made)
                SetOutline(material, on);
        }

        /// <summary>
        /// Gives the mesh smoothed outline normals, via a cached COPY - never the source mesh.
        /// Meshes that already use the channel or are not readable keep their own normals.
        /// </summary>
        public static Mesh OutlineReady(Mesh source)
        {
            // The cached != null check rebuilds the copy if it was destroyed.
            if (Baked.TryGetValue(source, out Mesh cached) && cached != null) return cached;
            // Channel 3 is where the bake writes. A mesh that already fills it keeps its data, and
            // a non-readable mesh can't be read on the CPU.
            if (source.HasVertexAttribute(VertexAttribute.TexCoord3) || !source.isReadable)
                return source;

            // The copy means shared assets on disk or on other objects are never altered.
            Mesh mesh = Object.Instantiate(source);
            mesh.name = source.name;
            BakeOutlineNormals(mesh);
            Baked[source] = mesh;
            return mesh;
        }

        /// <summary>
        /// Recalculate normals vertex-by-vertex would hard-split at every seam, so positions are
        /// welded first and the normals summed over the welded set.
        /// </summary>
        public static void BakeOutlineNormals(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            if (vertices.Length == 0 || normals.Length != vertices.Length) return;

            // The smoothed normals are stored relative to the tangent frame, so tangents are
            // needed. Without them, RecalculateTangents needs UVs.
            if (mesh.tangents.Length != vertices.Length)
            {
                if (mesh.uv.Length == vertices.Length) mesh.RecalculateTangents();
                else return;   // without tangents there is no basis to store the normals in
            }

            Vector4[] sourceTangents = mesh.tangents;

            // Spatial weld: round onto a grid fine enough to merge only coincident vertices.
            var weld = new Dictionary<Vector3Int, Vector3>();
            for (int i = 0; i < vertices.Length; i++)
            {
                // The grid step is 0.0001 units. Vertices closer than about half that merge, and
                // so do vertices across rounding boundaries that fall in the same cell.
                Vector3Int key = Key(vertices[i]);
                weld.TryGetValue(key, out Vector3 sum);
                // Raw normals are summed, not averaged. Equal and opposite normals cancel, and the
                // fallback below then keeps the vertex's own normal.
                weld[key] = sum + normals[i];
            }

            var smoothed = new List<Vector3>(vertices.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 welded = weld[Key(vertices[i])];
                Vector3 smooth = welded.sqrMagnitude > 1e-8f ? welded.normalized : normals[i];
                // The smoothed normal is stored in the vertex's tangent space.
                Vector3 normal = normals[i];
                Vector3 tangent = sourceTangents[i];
                // The tangent's w sign gives the handedness, so mirrored UV islands get a correct
                // bitangent.
                Vector3 bitangent = Vector3.Cross(normal, tangent) * (sourceTangents[i].w >= 0f ? 1f : -1f);
                smoothed.Add(new Vector3(Vector3.Dot(smooth, tangent), Vector3.Dot(smooth, bitangent), Vector3.Dot(smooth, normal)));
            }
            mesh.SetUVs(3, smoothed);
        }

        /// <summary>
        /// Turn the baked normals on or off for every toon material under the avatar, in ONE place.
        /// </summary>
        public static void UseSmoothOutlineNormals(GameObject root, bool on = true)
        {
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
                foreach (Material material in renderer.sharedMaterials)
                    if (material != null && material.shader == Shader)
                        material.SetFloat("_OutlineSmoothNormals", on ? 1f : 0f);
        }

        private static Vector3Int Key(Vector3 p) => new Vector3Int(
            Mathf.RoundToInt(p.x * 10000f), Mathf.RoundToInt(p.y * 10000f), Mathf.RoundToInt(p.z * 10000f));

        private static Material Register(Material material)
        {
            Made.Add(material);
            SetOutline(material, Outlines(GraphicsQuality.Level));
            return material;
        }

        private static Texture Texture(Material material, string property) =>
            material.HasProperty(property) ? material.GetTexture(property) : null;

        private static readonly List<Material> Made = new List<Material>();

        // Keyed by the SOURCE mesh: an instanced avatar converts every copy of it.
        private static readonly Dictionary<Mesh, Mesh> Baked = new Dictionary<Mesh, Mesh>();
    }
}
