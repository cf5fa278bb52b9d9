// Stand-in for the Unity engine: colliders. Each one knows its world-space shape, which the
// physics queries and the simple integrator in PhysicsWorld test against.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        /// <summary>The nearest Rigidbody on this game object or above it.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    var body = t.m_GameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds => Shape.Of(this).Bounds;

        /// <summary>The point of the collider nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => Shape.Of(this).Closest(position, out _);

        internal override void OnAttached() => PhysicsWorld.Add(this);
        internal override void OnDestroyed() => PhysicsWorld.Remove(this);

        /// <summary>A copy keeps the original's sizes and gets a shape of its own.</summary>
        internal override void OnCopied()
        {
            m_Shape = null;
            m_InCells = false;
            m_InLarge = false;
            PhysicsWorld.Add(this);
        }

        internal Shape m_Shape;
        internal int m_ShapeVersion;
        internal (int, int, int, int) m_Cells;
        internal bool m_InCells, m_InLarge;
        internal int m_QueryStamp;

        internal bool Live => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public sealed class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set { m_Center = value; Shape.Changed(this); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Shape.Changed(this); } }

        internal override void OnAttached()
        {
            // A new box fits the mesh that is there, as Unity's does.
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { m_Center = mesh.bounds.center; m_Size = mesh.bounds.size; }
            base.OnAttached();
        }
    }

    public sealed class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set { m_Center = value; Shape.Changed(this); } }
        public float radius { get => m_Radius; set { m_Radius = value; Shape.Changed(this); } }

        internal override void OnAttached()
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null)
            {
                m_Center = mesh.bounds.center;
                Vector3 e = mesh.bounds.extents;
                m_Radius = Math.Max(e.x, Math.Max(e.y, e.z));
            }
            base.OnAttached();
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f, m_Height = 2f;
        int m_Direction = 1;
        public Vector3 center { get => m_Center; set { m_Center = value; Shape.Changed(this); } }
        public float radius { get => m_Radius; set { m_Radius = value; Shape.Changed(this); } }
        public float height { get => m_Height; set { m_Height = value; Shape.Changed(this); } }
        /// <summary>The axis the capsule runs along: 0 x, 1 y, 2 z.</summary>
        public int direction { get => m_Direction; set { m_Direction = value; Shape.Changed(this); } }

        internal override void OnAttached()
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null)
            {
                Vector3 size = mesh.bounds.size;
                m_Center = mesh.bounds.center;
                m_Height = size.y;
                m_Radius = Math.Max(size.x, size.z) * 0.5f;
            }
            base.OnAttached();
        }
    }

    public sealed class MeshCollider : Collider
    {
        Mesh m_Mesh;
        bool m_Convex;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; Shape.Changed(this); } }
        public bool convex { get => m_Convex; set { m_Convex = value; Shape.Changed(this); } }

        internal override void OnAttached()
        {
            m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
            base.OnAttached();
        }
    }

    public sealed class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
    }

    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct LayerMask
    {
        static readonly string[] Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only the built-in layer names are known here: any other layer, 3 and 6 to 31 included,
        /// gives an empty string, unlike Unity, which returns the names set in the project's layer
        /// settings.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < Builtin.Length ? Builtin[layer] : "";
    }
}
