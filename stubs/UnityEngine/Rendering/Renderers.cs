// Stand-in for the Unity engine: renderers, mesh filters and LOD groups. They hold what is set
// and give real world bounds; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        internal Material[] m_Materials = new Material[0];
        bool m_Enabled = true;
        Bounds? m_LocalBounds;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool isPartOfStaticBatch { get; internal set; }
        /// <summary>
        /// Unity's isVisible is true only when some camera actually renders the object. Since
        /// nothing is drawn here, it only combines enabled, forceRenderingOff and whether the
        /// object is active in the hierarchy.
        /// </summary>
        public bool isVisible => m_Enabled && !forceRenderingOff && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length <= 1) m_Materials = new[] { value };
                else m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>The renderer's own copies of its materials, made on first use as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (!m_OwnMaterials)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]);
                    m_OwnMaterials = true;
                }
                return (Material[])m_Materials.Clone();
            }
        }
        bool m_OwnMaterials;

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_Materials);
        }

        public Bounds localBounds
        {
            get => m_LocalBounds ?? MeshBounds();
            set => m_LocalBounds = value;
        }

        internal virtual Bounds MeshBounds()
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>The world-space box around the mesh.</summary>
        public Bounds bounds => WorldBounds(localBounds, transform.localToWorldMatrix);

        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 ay = m.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            var ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        internal override Bounds MeshBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public float fadeTransitionWidth;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_Lods = new LOD[0];

        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;

        public LOD[] GetLODs() => (LOD[])m_Lods.Clone();
        public void SetLODs(LOD[] lods) => m_Lods = (LOD[])lods.Clone();

        /// <summary>Fits the reference point and size to the renderers of every level.</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            var all = new Bounds();
            foreach (var lod in m_Lods)
                if (lod.renderers != null)
                    foreach (var r in lod.renderers)
                    {
                        if (r == null) continue;
                        if (!any) { all = r.bounds; any = true; }
                        else all.Encapsulate(r.bounds);
                    }
            if (!any) return;
            localReferencePoint = transform.InverseTransformPoint(all.center);
            // The size is in the group's own units.
            Vector3 scale = transform.lossyScale;
            float largest = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            size = Math.Max(all.size.x, Math.Max(all.size.y, all.size.z)) / (largest > 0f ? largest : 1f);
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Only marks each MeshRenderer that has a mesh as part of a batch. Unity also merges those
        /// meshes into combined meshes, which this stub never builds.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot)
        {
            foreach (var r in staticBatchRoot.GetComponentsInChildren<MeshRenderer>())
                if (r.GetComponent<MeshFilter>()?.sharedMesh != null) r.isPartOfStaticBatch = true;
        }
    }
}
