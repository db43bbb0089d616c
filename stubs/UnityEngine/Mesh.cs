// Stand-in for the Unity engine: Mesh, BoneWeight, MeshTopology and the skinning enums. Plain data, no GPU upload.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh data kept in plain CPU arrays, each copied on get and set, so editing a returned array
    /// changes nothing until it is assigned back. Per-vertex arrays go through CheckPerVertex,
    /// which empties them on null or zero length and, on a length that differs from vertices, logs
    /// an error and keeps the old array. Indices are stored per submesh, and SetIndices logs and
    /// refuses a bad submesh, an index outside the vertex range, or a count that is not a multiple
    /// of 3, 4, 2 or 1 by topology.
    /// </summary>
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public enum BlendWeights
    {
        OneBone = 1,
        TwoBones = 2,
        FourBones = 4
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }

    public sealed class Mesh : Object
    {
        private class SubMesh
        {
            public int[] Indices = new int[0];
            public MeshTopology Topology = MeshTopology.Triangles;
        }

        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private List<SubMesh> m_SubMeshes = new List<SubMesh>();

        public Mesh()
        {
            name = "";
            m_SubMeshes.Add(new SubMesh());
        }

        internal override Object CloneAsset()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Uv = (Vector2[])m_Uv.Clone();
            m.m_Colors = (Color[])m_Colors.Clone();
            m.m_BoneWeights = (BoneWeight[])m_BoneWeights.Clone();
            m.m_Bindposes = (Matrix4x4[])m_Bindposes.Clone();
            m.m_SubMeshes.Clear();
            foreach (SubMesh sm in m_SubMeshes)
            {
                m.m_SubMeshes.Add(new SubMesh { Indices = (int[])sm.Indices.Clone(), Topology = sm.Topology });
            }
            return m;
        }

        // Arrays are copied in and out, as the engine does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = CheckPerVertex(value, "normals"); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = CheckPerVertex(value, "uv"); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = CheckPerVertex(value, "colors"); }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_BoneWeights.Clone(); }
            set { m_BoneWeights = CheckPerVertex(value, "boneWeights"); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_Bindposes.Clone(); }
            set { m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }
        }

        /// <summary>
        /// Per-vertex arrays must be empty or match the vertex count; a mismatch is reported and the
        /// old array kept, as the engine does.
        /// </summary>
        private T[] CheckPerVertex<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                switch (what)
                {
                    case "normals": return (T[])(object)m_Normals;
                    case "uv": return (T[])(object)m_Uv;
                    case "colors": return (T[])(object)m_Colors;
                    default: return (T[])(object)m_BoneWeights;
                }
            }
            return (T[])value.Clone();
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new SubMesh());
                }
                if (m_SubMeshes.Count > value)
                {
                    m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                }
            }
        }

        /// <summary>Setting makes a single triangle submesh.</summary>
        public int[] triangles
        {
            set
            {
                subMeshCount = 1;
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (indices == null)
            {
                indices = new int[0];
            }
            foreach (int i in indices)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " + per + ".");
                return;
            }
            m_SubMeshes[submesh].Indices = (int[])indices.Clone();
            m_SubMeshes[submesh].Topology = topology;
        }

        public int[] GetIndices(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed getting indices. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])m_SubMeshes[submesh].Indices.Clone();
        }

        public MeshTopology GetTopology(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed getting topology. Submesh index is out of bounds.");
                return MeshTopology.Triangles;
            }
            return m_SubMeshes[submesh].Topology;
        }
    }
}
