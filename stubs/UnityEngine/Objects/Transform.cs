// Stand-in for the Unity engine: Transform, a real parent/child hierarchy with local and world
// position, rotation and scale (the world matrix is cached until something above it moves).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        bool m_Dirty = true;
        /// <summary>Counts the moves of this transform and those above it (cached collider shapes compare it).</summary>
        internal int m_Version;
        bool m_InverseDirty = true;
        Matrix4x4 m_LocalToWorld;
        Matrix4x4 m_WorldToLocal;
        Quaternion m_WorldRotation;

        internal Transform() { }

        void SetDirty()
        {
            if (m_Dirty) return;
            m_Dirty = true;
            m_Version++;
            if (m_GameObject != null && m_GameObject.m_ColliderCount > 0) PhysicsWorld.MarkStale(m_GameObject);
            m_InverseDirty = true;
            for (int i = 0; i < m_Children.Count; i++) m_Children[i].SetDirty();
        }

        void Refresh()
        {
            if (!m_Dirty) return;
            Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
            if (m_Parent == null)
            {
                m_LocalToWorld = local;
                m_WorldRotation = m_LocalRotation;
            }
            else
            {
                m_Parent.Refresh();
                m_LocalToWorld = m_Parent.m_LocalToWorld * local;
                m_WorldRotation = m_Parent.m_WorldRotation * m_LocalRotation;
            }
            m_Dirty = false;
            m_InverseDirty = true;
        }

        internal Matrix4x4 localToWorldMatrix { get { Refresh(); return m_LocalToWorld; } }

        internal Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Refresh();
                if (m_InverseDirty) { m_WorldToLocal = m_LocalToWorld.inverse; m_InverseDirty = false; }
                return m_WorldToLocal;
            }
        }

        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; SetDirty(); Moved(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = Norm(value); SetDirty(); Moved(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; SetDirty(); Moved(); } }

        static Quaternion Norm(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 1e-6f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
        }

        void Moved() => PhysicsWorld.TransformMoved(this);

        public Vector3 position
        {
            get { Refresh(); return new Vector3(m_LocalToWorld.m03, m_LocalToWorld.m13, m_LocalToWorld.m23); }
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get { Refresh(); return m_WorldRotation; }
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 lossyScale
        {
            get
            {
                // The parent scales are multiplied axis by axis, ignoring rotation. Unity derives
                // lossyScale from the world matrix, so a rotated child under a non-uniformly
                // scaled parent gets a skewed scale there but not here.
                if (m_Parent == null) return m_LocalScale;
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// The parent can only be read here. Unity also lets it be assigned, which acts as
        /// SetParent with the world position kept.
        /// </summary>
        public Transform parent => m_Parent;

        internal Transform Root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;
        /// <summary>
        /// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException here.
        /// Unity throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>A child by name, or by a path of names such as "Scaled/Body/Visual".</summary>
        public Transform Find(string n)
        {
            Transform at = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in at.m_Children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            if (parent != null && parent.IsChildOf(this)) return;
            bool wasActive = m_GameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);

            if (worldPositionStays)
            {
                m_LocalPosition = parent == null ? worldPos : parent.worldToLocalMatrix.MultiplyPoint3x4(worldPos);
                m_LocalRotation = parent == null ? worldRot : Norm(Quaternion.Inverse(parent.rotation) * worldRot);
                if (parent != null)
                {
                    Vector3 ps = parent.lossyScale;
                    m_LocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                }
                else m_LocalScale = worldScale;
            }
            m_Dirty = false;
            SetDirty();
            Moved();
            bool nowActive = m_GameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.ActivationChanged(m_GameObject, nowActive);
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? a : a / b;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }
}
