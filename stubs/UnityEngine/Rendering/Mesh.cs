// Stand-in for the Unity engine: Mesh. Vertices, normals, uvs and triangles are kept and
// bounds are computed for real (colliders and layout read them); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal List<Vector3> m_Vertices = new List<Vector3>();
        internal List<Vector3> m_Normals = new List<Vector3>();
        internal Vector4[] m_Tangents = new Vector4[0];
        internal Color[] m_Colors = new Color[0];
        internal readonly Dictionary<int, Vector4[]> m_Uvs = new Dictionary<int, Vector4[]>();
        internal List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        internal int m_Version;
        Bounds m_Bounds;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true in this stub, whereas Unity reports false for a mesh whose CPU-side data is
        /// not kept readable.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Count;
        public int vertexBufferCount => 1;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                m_Version++;
            }
        }

        public Vector3[] vertices
        {
            get => m_Vertices.ToArray();
            set { m_Vertices = new List<Vector3>(value ?? new Vector3[0]); m_Version++; }
        }

        public Vector3[] normals
        {
            get => m_Normals.ToArray();
            set => m_Normals = new List<Vector3>(value ?? new Vector3[0]);
        }

        /// <summary>
        /// Read-only here and filled only by RecalculateTangents, whereas Unity's tangents can also
        /// be assigned.
        /// </summary>
        public Vector4[] tangents => (Vector4[])m_Tangents.Clone();
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value ?? new Color[0]; }

        public Vector2[] uv
        {
            get
            {
                if (!m_Uvs.TryGetValue(0, out var uvs)) return new Vector2[0];
                return Array.ConvertAll(uvs, v => new Vector2(v.x, v.y));
            }
            set => m_Uvs[0] = Array.ConvertAll(value ?? new Vector2[0], v => new Vector4(v.x, v.y, 0f, 0f));
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var sub in m_SubMeshes) all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                // Indices are stored with no check against the vertex count, whereas Unity refuses
                // a triangle array that points past the last vertex and logs an error.
                m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
                m_Version++;
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = new List<Vector3>(inVertices); m_Version++; }
        public void SetNormals(List<Vector3> inNormals) => m_Normals = new List<Vector3>(inNormals);
        public void SetUVs(int channel, List<Vector2> uvs) => m_Uvs[channel] = uvs.ConvertAll(v => new Vector4(v.x, v.y, 0f, 0f)).ToArray();
        public void SetUVs(int channel, List<Vector3> uvs) => m_Uvs[channel] = uvs.ConvertAll(v => new Vector4(v.x, v.y, v.z, 0f)).ToArray();

        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = triangles.ToArray();
            m_Version++;
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].Length;
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        /// <summary>
        /// Adds 12 bytes for positions, 12 for normals, 16 for tangents and 8 per UV channel, so
        /// colors add nothing and three-component UVs still count as 8. Unity's stride follows
        /// every attribute at its real format.
        /// </summary>
        public int GetVertexBufferStride(int stream) => 12 + (m_Normals.Count > 0 ? 12 : 0) + (m_Tangents.Length > 0 ? 16 : 0) + m_Uvs.Count * 8;

        public bool HasVertexAttribute(VertexAttribute attr)
        {
            switch (attr)
            {
                case VertexAttribute.Position: return m_Vertices.Count > 0;
                case VertexAttribute.Normal: return m_Normals.Count > 0;
                case VertexAttribute.Tangent: return m_Tangents.Length > 0;
                case VertexAttribute.Color: return m_Colors.Length > 0;
                default:
                    int channel = attr - VertexAttribute.TexCoord0;
                    return channel >= 0 && m_Uvs.ContainsKey(channel);
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Count == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Count];
            foreach (var sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    normals[a] += n; normals[b] += n; normals[c] += n;
                }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = new List<Vector3>(normals);
        }

        /// <summary>
        /// Unity derives tangents from the UVs and triangles. This stub instead takes, for each
        /// vertex, a direction perpendicular to its normal (up stands in when the vertex has no
        /// normal) and fixes w at 1.
        /// </summary>
        public void RecalculateTangents()
        {
            var tangents = new Vector4[m_Vertices.Count];
            for (int i = 0; i < tangents.Length; i++)
            {
                Vector3 n = i < m_Normals.Count ? m_Normals[i] : Vector3.up;
                Vector3 t = Vector3.Cross(n, Math.Abs(n.y) < 0.99f ? Vector3.up : Vector3.forward).normalized;
                tangents[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
            m_Tangents = tangents;
        }

        internal Mesh Copy()
        {
            var copy = new Mesh
            {
                m_Vertices = new List<Vector3>(m_Vertices),
                m_Normals = new List<Vector3>(m_Normals),
                m_Tangents = (Vector4[])m_Tangents.Clone(),
                m_Colors = (Color[])m_Colors.Clone(),
                m_SubMeshes = m_SubMeshes.ConvertAll(s => (int[])s.Clone()),
                m_Bounds = m_Bounds,
                indexFormat = indexFormat,
            };
            foreach (var pair in m_Uvs) copy.m_Uvs[pair.Key] = (Vector4[])pair.Value.Clone();
            copy.name = name;
            return copy;
        }
    }
}
