using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Placeholder geometry: primitives now, authored models later. Every other class builds from
    /// these helpers, so swapping the look is a one-class change.
    /// </summary>
    public static class Shapes
    {
        /// <summary>
        /// The resource path of the shader 3D lettering draws with, which ignores the depth buffer.
        /// </summary>
        const string TextShaderResource = "ZenvovanShaders/Text3D";

        static Shader _textShader;
        static bool _textShaderLoaded;
        /// <summary>The built-in font, loaded once.</summary>
        static Font _font;

        /// <summary>A child of the parent, placed and rotated but otherwise empty.</summary>
        public static GameObject Group(string name, Transform parent, Vector3 localPosition = default, Quaternion? localRotation = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localRotation = localRotation ?? Quaternion.identity;
            return go;
        }

        /// <summary>
        /// A primitive scaled to a size, with the right collider already in place.
        /// </summary>
        /// <param name="type">Sphere, capsule, cylinder, cube or plane.</param>
        /// <param name="name">GameObject name.</param>
        /// <param name="parent">Transform to parent the new object under.</param>
        /// <param name="localPosition">Local position relative to parent.</param>
        /// <param name="scale">Local scale.</param>
        /// <param name="material">Material to assign to the renderer.</param>
        /// <param name="localRotation">Local rotation, default identity.</param>
        /// <returns>The created GameObject.</returns>
        public static GameObject Solid(PrimitiveType type, string name, Transform parent, Vector3 localPosition, Vector3 scale, Material material, Quaternion? localRotation = null)
        {
            var go = Create(type, name, parent, localPosition, scale, material, localRotation);
            // Only capsules and stretched spheres change their collider; every other type keeps
            // the primitive collider.
            FitCollider(go, type, scale);
            return go;
        }

        static GameObject Create(PrimitiveType type, string name, Transform parent, Vector3 localPosition, Vector3 scale, Material material, Quaternion? localRotation, bool smooth = false)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localRotation = localRotation ?? Quaternion.identity;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = material;
            // Unless asked to stay smooth, primitives use one shared low-poly mesh per type.
            var mesh = smooth ? null : LowPoly.For(type);
            if (mesh != null) go.GetComponent<MeshFilter>().sharedMesh = mesh;
            return go;
        }

        static void FitCollider(GameObject go, PrimitiveType type, Vector3 scale)
        {
            // Capsules, non-uniformly scaled spheres and cylinders flatter than they are wide
            // (whose capsule collider would swell into a ball as wide as them) get a convex mesh
            // collider that matches the mesh rather than the default primitive collider.
            bool ellipsoid = type == PrimitiveType.Sphere
                && (!Mathf.Approximately(scale.x, scale.y) || !Mathf.Approximately(scale.y, scale.z));
            bool disc = type == PrimitiveType.Cylinder && 2f * scale.y < Mathf.Max(scale.x, scale.z);
            if (type != PrimitiveType.Capsule && !ellipsoid && !disc) return;

            // Timed, since a convex mesh is built per instance.
            using (LoadTimes.Measure("Shapes.ConvexCollider"))
            {
                // DestroyImmediate so the old collider is gone before the mesh collider is added
                // on the same object.
                Object.DestroyImmediate(go.GetComponent<Collider>());
                var mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
                mc.convex = true;
            }
        }

        /// <summary>
        /// A primitive scaled to a size, with its collider removed (for what is never hit).
        /// </summary>
        /// <param name="smooth">A rounded cylinder or sphere kept rounded (a cup, the figures)
        /// instead of the shared faceted mesh.</param>
        public static GameObject Visual(PrimitiveType type, string name, Transform parent, Vector3 localPosition, Vector3 scale, Material material, Quaternion? localRotation = null, bool smooth = false)
        {
            var go = Create(type, name, parent, localPosition, scale, material, localRotation, smooth);
            Object.DestroyImmediate(go.GetComponent<Collider>());
            return go;
        }

        /// <summary>A box with its edges and corners rounded by <paramref name="bevel"/>,
        /// optionally with a box collider of the same size.</summary>
        /// <param name="solid">Whether to add a collider: corners the character walks against
        /// want one; a decorative panel does not.</param>
        public static GameObject Bevel(string name, Transform parent, Vector3 localPosition, Vector3 size, float bevel, Material material, bool solid = true, Quaternion? localRotation = null)
        {
            var go = Group(name, parent, localPosition, localRotation);
            go.AddComponent<MeshFilter>().sharedMesh = BevelBox.Get(size, bevel);
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            // The bevelled mesh is given by this full size, so the box collider matches it without
            // any bevel.
            if (solid) go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        // --- 3D lettering ---------------------------------------------------

        /// <summary>A centred text label facing along +Z or -Z.</summary>
        public static TextMesh Label(string text, Transform parent, Vector3 localPosition,
                                     float size, Color color, bool facesPositiveZ = true, Font font = null)
        {
            var go = new GameObject("Label_" + text);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            // TextMesh glyphs read from their local −Z side, so facing +Z needs a half turn.
            go.transform.localRotation = facesPositiveZ ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;

            var mesh = go.AddComponent<TextMesh>();
            font = font != null ? font : BuiltinFont();
            mesh.font = font;
            mesh.text = text;
            mesh.fontSize = 64;
            // A size of 1 gives a character size of 0.1 at font size 64.
            mesh.characterSize = size / 10f;
            mesh.anchor = TextAnchor.MiddleCenter;
            mesh.alignment = TextAlignment.Center;
            mesh.color = color;

            // The built-in font can come back null; the TextMesh then keeps its default material.
            if (font != null)
                go.GetComponent<MeshRenderer>().sharedMaterial = TextMaterial(font);
            return mesh;
        }

        /// <summary>
        /// The material a 3D label draws with: the font's own atlas, in a shader that ignores the
        /// depth buffer, so a label still reads with a wall in front of it. Falls back to the
        /// font's own material when the shader is missing.
        /// </summary>
        static Material TextMaterial(Font font)
        {
            // A cached material that has been destroyed is rebuilt and the cache entry replaced.
            if (TextMaterials.TryGetValue(font, out var cached) && cached != null) return cached;
            if (!_textShaderLoaded)
            {
                // The load is tried once; when the shader is missing every later call goes
                // straight to the font's own material.
                _textShaderLoaded = true;
                _textShader = Resources.Load<Shader>(TextShaderResource);
                if (_textShader == null)
                    Debug.LogWarning("Missing Resources/ZenvovanShaders/Text3D.shader: 3D text will show through walls.");
                else
                    Font.textureRebuilt += OnFontTextureRebuilt;
            }
            if (_textShader == null) return font.material;

            // One material per font, shared by every label in that font.
            var material = new Material(_textShader) { name = "Text3D_" + font.name, mainTexture = font.material.mainTexture };
            TextMaterials[font] = material;
            return material;
        }

        static void OnFontTextureRebuilt(Font font)
        {
            if (TextMaterials.TryGetValue(font, out var material) && material != null)
                material.mainTexture = font.material.mainTexture;
        }

        /// <summary>
        /// Raised lettering: ten copies of the same glyphs, each its own colour, stepped
        /// back along the direction the text faces. From a head-on view the copies pile up and
        /// read as one emblem; from any other angle they fan out and show the thickness. A real
        /// extruded mesh rather than a shader trick, so it survives every renderer the project
        /// targets.
        /// </summary>
        /// <param name="face">Colour of the front copy.</param>
        /// <param name="side">Colour every back copy blends towards (a little darker).</param>
        /// <param name="depth">World metres of relief between the front and the back.</param>
        /// <param name="font">The lettering's font; the built-in one when null.</param>
        public static Transform ExtrudedLabel(string text, Transform parent, Vector3 localPosition,
                                              float size, Color face, Color side, float depth, Font font = null,
                                              bool facesPositiveZ = true)
        {
            var root = Group("Lettering_" + text, parent, localPosition).transform;
            float dir = facesPositiveZ ? -1f : 1f; // local Z; the copies step away from the reader

            const int layers = 10;
            // Built back to front, so the front copy (i = 0) is created last.
            for (int i = layers - 1; i >= 0; i--)
            {
                float t = i / (layers - 1f);
                // Back copies darken from side at the first back layer towards 30% black at the
                // last; with ten layers, i = 9 gives t = 1.
                Color colour = i == 0 ? face : Color.Lerp(side, Color.Lerp(side, Color.black, 0.3f), t);
                var mesh = Label(text, root, new Vector3(0f, 0f, dir * depth * t), size, colour, facesPositiveZ, font);

                // Only the front copy takes hits; the back copies go on layer 20.
                if (i > 0 && mesh != null) mesh.gameObject.layer = 20;
            }

            return root;
        }

        /// <summary>Unity's built-in legacy runtime font, loaded once.</summary>
        /// <returns>The legacy runtime font.</returns>
        public static Font BuiltinFont()
        {
            if (_font != null) return _font;
            _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            return _font;
        }

        static readonly Dictionary<Font, Material> TextMaterials = new Dictionary<Font, Material>();
    }
}
