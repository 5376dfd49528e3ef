// Stand-in for the Unity engine's Mesh and CombineInstance (UnityEngine); no engine on this machine.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
    }

    // Holds its vertex data and sub-mesh triangles; nothing is drawn.
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector4[] m_tangents = new Vector4[0];
        Vector2[] m_uv = new Vector2[0];
        Color[] m_colors = new Color[0];
        List<int[]> m_subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_tangents.Clone(); }
            set { m_tangents = (Vector4[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = (Color[])value.Clone(); }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_colors.Length];
                for (int i = 0; i < m_colors.Length; i++)
                {
                    Color c = m_colors[i];
                    result[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
                }
                return result;
            }
            set
            {
                m_colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                    m_colors[i] = value[i];
            }
        }

        static byte ToByte(float f)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
        }

        // All sub-meshes' triangles; setting them makes a single sub-mesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_subMeshes)
                    all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                // Nothing is checked here, so any indices are stored. Unity rejects a triangle
                // array whose length is not a multiple of three, or whose indices point past the
                // vertex array, and logs an error.
                m_subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount { get { return m_subMeshes.Count; } }

        public Bounds bounds { get; set; }

        void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            for (int i = 1; i < m_vertices.Length; i++)
                b.Encapsulate(m_vertices[i]);
            bounds = b;
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_tangents = new Vector4[0];
            m_uv = new Vector2[0];
            m_colors = new Color[0];
            m_subMeshes = new List<int[]> { new int[0] };
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        // Appends each instance's mesh and keeps the chosen sub-mesh's triangles, as one sub-mesh or one each.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // useMatrices is ignored here, and vertices and normals are appended exactly as each
            // source mesh holds them. Unity, when useMatrices is true, moves each instance's data
            // by that instance's transform matrix.
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Vector2> uv = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int[]> subMeshes = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                    continue;
                int offset = vertices.Count;
                vertices.AddRange(m.m_vertices);
                normals.AddRange(m.m_normals);
                tangents.AddRange(m.m_tangents);
                uv.AddRange(m.m_uv);
                colors.AddRange(m.m_colors);
                int[] source = ci.subMeshIndex < m.m_subMeshes.Count ? m.m_subMeshes[ci.subMeshIndex] : new int[0];
                int[] shifted = new int[source.Length];
                for (int i = 0; i < source.Length; i++)
                    shifted[i] = source[i] + offset;
                if (mergeSubMeshes)
                    merged.AddRange(shifted);
                else
                    subMeshes.Add(shifted);
            }
            if (mergeSubMeshes || subMeshes.Count == 0)
                subMeshes = new List<int[]> { merged.ToArray() };
            m_vertices = vertices.ToArray();
            m_normals = normals.ToArray();
            m_tangents = tangents.ToArray();
            m_uv = uv.ToArray();
            m_colors = colors.ToArray();
            m_subMeshes = subMeshes;
            RecalculateBounds();
        }
    }
}
