using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    /// <summary>Where cheap things go instead of properly drawn ones: several
    /// cameras may each draw the whole set of props, so anything too small
    /// to make out must cost nothing.
    ///
    /// Two layers, because one distance is either missing somewhere near, or
    /// drawn everywhere far. Detail is whatever is under half a metre, Small
    /// whatever is under two metres; each camera culls them at its own
    /// distance. Larger things stay drawn.</summary>
    public static class RenderBudget
    {
        public const int DetailLayer = 20;
        public const float DetailDistance = 80f;

        /// <summary>Everything between 0.5 and 2 metres.</summary>
        public const int SmallLayer = 21;

        const float SmallBelow = 2f;

        /// <summary>
        /// Inside the small range, meshes under this size lose their shadow.
        /// </summary>
        const float NoShadowBelow = 0.9f;

        /// <summary>Under this size a mesh without a collider goes onto the
        /// detail layer.</summary>
        const float DetailBelow = 0.5f;

        /// <summary>Still meshes smaller than this fade out by their size on
        /// screen.</summary>
        const float FadeBelow = 10f;

        /// <summary>The largest screen height a faded mesh is hidden below.</summary>
        const float HiddenBelowScreen = 0.025f;

        /// <summary>Nothing on the culled layers disappears closer than this.</summary>
        public const float AlwaysDrawnWithin = 30f;

        /// <summary>The view height per metre of distance with a 60-degree
        /// vertical field of view: two times tan 30°.</summary>
        const float ViewHeightPerMetre = 1.15470f;

        /// <summary>Shadows under anything flatter than this near the ground
        /// are invisible.</summary>
        const float FlatBelow = 0.3f;

        /// <summary>How far the detail layer is drawn at a quality level.</summary>
        public static float DetailDistanceFor(GraphicsLevel level) =>
            level == GraphicsLevel.Low ? 50f : DetailDistance;

        /// <summary>How far the small layer is drawn at a quality level.</summary>
        public static float SmallDistance(GraphicsLevel level) =>
            level switch
            {
                GraphicsLevel.Medium => 150f,
                GraphicsLevel.Low => 100f,
                _ => 220f,
            };

        /// <summary>The LOD bias per quality level.</summary>
        public static float LodBias(GraphicsLevel level) =>
            level switch
            {
                GraphicsLevel.Medium => 1.5f,
                GraphicsLevel.Low => 1f,
                _ => 2f,
            };

        static float LowestLodBias => LodBias(GraphicsLevel.Low);

        /// <summary>Drops the shadows of flat meshes near the ground, fades
        /// out small still meshes that are under no LOD group, and sorts the
        /// small meshes onto the culled layers. Returns how many renderers
        /// were changed.
        ///
        /// A mesh counts as still when neither it nor any parent up to the
        /// root carries a rigidbody, an animator or a script of the game's
        /// own.</summary>
        public static int Trim(Transform root)
        {
            var cut = 0;
            var still = new Dictionary<Transform, bool>();
            var tiny = new List<MeshRenderer>();

            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Only meshes that are active and currently cast shadows are checked for flatness.
                if (r.gameObject.activeInHierarchy && r.shadowCastingMode == ShadowCastingMode.On)
                {
                    var b = r.bounds;
                    // Under 0.3 tall with its bottom between -1 and 0.5 counts as lying on the
                    // ground.
                    if (b.size.y < FlatBelow && b.min.y < DetailBelow && b.min.y > -1f)
                    {
                        r.shadowCastingMode = ShadowCastingMode.Off;
                        cut++;
                    }
                }

                // Anything already under an LOD group keeps its own levels.
                if (r.GetComponentInParent<LODGroup>(true) == null && IsStill(r.transform, root, still))
                    tiny.Add(r);
            }

            // The groups are added only after the walk, so a new one does not
            // hide the renderers under it from the check above.
            foreach (var r in tiny)
            {
                if (HideWhenTiny(r)) cut++;
            }

            // A renderer changed by both passes is counted twice.
            return cut + TrimSmall(root);
        }

        /// <summary>Gives a small mesh a one-level LOD group sized to the mesh
        /// itself, so it disappears once it takes up too little of the screen.</summary>
        static bool HideWhenTiny(MeshRenderer renderer)
        {
            Vector3 center, size;
            // A statically batched renderer has no usable mesh, so its world bounds stand in,
            // brought back to local space for the centre.
            if (renderer.isPartOfStaticBatch)
            {
                if (!renderer.gameObject.activeInHierarchy) return false;
                var bounds = renderer.bounds;
                center = renderer.transform.InverseTransformPoint(bounds.center);
                size = bounds.size;
            }
            else
            {
                var filter = renderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return false;
                var bounds = filter.sharedMesh.bounds;
                center = bounds.center;
                size = Vector3.Scale(bounds.size, renderer.transform.lossyScale);
            }

            var extent = Mathf.Max(Mathf.Abs(size.x), Mathf.Max(Mathf.Abs(size.y), Mathf.Abs(size.z)));
            // Degenerate meshes and anything 10 metres or more are left alone.
            if (extent <= 0.01f || extent >= FadeBelow) return false;

            var scale = renderer.transform.lossyScale;
            var largestScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            // A zero scale would divide the group size by zero.
            if (largestScale <= 0f) return false;

            var group = renderer.gameObject.AddComponent<LODGroup>();
            var cutoff = Mathf.Min(HiddenBelowScreen,
                extent * LowestLodBias / (AlwaysDrawnWithin * ViewHeightPerMetre));
            group.SetLODs(new[] { new LOD(cutoff, new Renderer[] { renderer }) });
            group.localReferencePoint = center;
            // The group size is in local units, so the world extent is divided back by the scale.
            group.size = extent / largestScale;
            return true;
        }

        /// <summary>Nothing in it speaks to a rigidbody, an animator or a
        /// script of DralaRia's own, up to the root.</summary>
        static bool IsStill(Transform t, Transform root, System.Collections.Generic.Dictionary<Transform, bool> still)
        {
            if (t == null || t == root) return true;
            // Caches per transform, so siblings sharing parents walk each parent only once.
            if (still != null && still.TryGetValue(t, out var known)) return known;

            var ok = t.GetComponent<Rigidbody>() == null
                && t.GetComponent<Animator>() == null;
            if (ok)
            {
                foreach (var script in t.GetComponents<MonoBehaviour>())
                {
                    // A component whose script is missing reads as null and is skipped; a type
                    // without a namespace counts as outside the game.
                    if (script != null && (script.GetType().Namespace ?? "").StartsWith("DralaRia"))
                    {
                        ok = false;
                        break;
                    }
                }
            }

            ok = ok && IsStill(t.parent, root, still);
            if (still != null) still[t] = ok;
            return ok;
        }

        /// <summary>Meshes under two metres: no shadow under 0.9 metres, and
        /// onto the detail or small layer when they have no layer and no
        /// collider of their own.</summary>
        static int TrimSmall(Transform root)
        {
            var cut = 0;

            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                // A statically batched renderer no longer uses its filter's
                // mesh, so its world bounds tell how big it is.
                Vector3 size;
                if (r.isPartOfStaticBatch)
                {
                    if (!r.gameObject.activeInHierarchy) continue;
                    size = r.bounds.size;
                }
                else
                {
                    var f = r.GetComponent<MeshFilter>();
                    if (f == null || f.sharedMesh == null) continue;
                    size = Vector3.Scale(f.sharedMesh.bounds.size, r.transform.lossyScale);
                    // Negative scale would give negative sizes; the absolute values keep the size
                    // comparison right.
                    size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                }
                var m = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
                if (m >= SmallBelow) continue;

                var shadow = false;
                if (m < NoShadowBelow && r.shadowCastingMode == ShadowCastingMode.On)
                {
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    shadow = true;
                }

                // Only meshes still on the default layer without a collider move, so deliberately
                // layered or collidable parts keep their layer.
                if (r.gameObject.layer == 0 && r.GetComponent<Collider>() == null)
                {
                    r.gameObject.layer = m < DetailBelow ? DetailLayer : SmallLayer;
                    // Named shadow, but it marks any change to this renderer for the count.
                    shadow = true;
                }

                if (shadow) cut++;
            }

            return cut;
        }

        /// <summary>Culling distances for the two layers at the current quality
        /// level, never closer than AlwaysDrawnWithin, measured spherically so
        /// turning the camera does not change what is drawn.</summary>
        public static void ConfigureCamera(Camera camera)
        {
            var level = GraphicsQuality.Level;
            // Unity reads 32 layer distances; a zero leaves that layer at the far clip plane.
            var distances = new float[32];
            // A split screen draws less far; DynamicDetail pulls it in
            // further still while the frame rate drops.
            var area = (GraphicsQuality.Split ? 0.6f : 1f) * GraphicsQuality.DynamicDetail;
            // The floor of 30 keeps the distance from dropping below what the LOD cutoffs assume.
            distances[DetailLayer] = Mathf.Max(AlwaysDrawnWithin, DetailDistanceFor(level) * area);
            distances[SmallLayer] = Mathf.Max(AlwaysDrawnWithin, SmallDistance(level) * area);
            camera.layerCullDistances = distances;
            // Spherical culling measures straight distance, so a prop at the screen edge is not
            // cut sooner than one in the middle.
            camera.layerCullSpherical = true;
        }
    }
}
