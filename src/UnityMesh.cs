/*
 * Serializes a Mesh's vertex data, bone weights, bind poses and submeshes, and rebuilds a Mesh
 * from that JSON. With a null path every array is written inline as lists of dictionaries. With a
 * path, each array is written to its own file under path and only the generated file name is
 * stored. Each submesh keeps its topology as text along with its index list. fromJson reads every
 * array and every index list from files under path.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityMesh
{
        /// <summary>
        /// Only these topologies are matched by name when reading, and Triangles is the fallback.
        /// </summary>
        private static MeshTopology[] MESH_TOPOLOGIES = {
            MeshTopology.Lines, MeshTopology.LineStrip, MeshTopology.Points, MeshTopology.Quads
        };

        public static Dictionary<string, object> toDict(Mesh m, string path)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Mesh");

            // A null path selects the inline form, which uses the same keys as the file form.
            if (path == null) {
                dict.Add ("vertices", UnityVector3.toDictArray (m.vertices));
                dict.Add ("colors", UnityColor.toDictArray (m.colors));
                dict.Add ("normals", UnityVector3.toDictArray (m.normals));
                dict.Add ("uvs", UnityVector2.toDictArray (m.uv));
                dict.Add ("boneWeights", UnityBoneWeight.toDictArray (m.boneWeights));
                dict.Add ("bindposes", UnityMatrix4x4.toDictArray (m.bindposes));
            } else {
                dict.Add ("vertices", UnityVector3.toArray (m.vertices, path));
                dict.Add ("colors", UnityColor.toArray (m.colors, path));
                dict.Add ("normals", UnityVector3.toArray (m.normals, path));
                dict.Add ("uvs", UnityVector2.toArray (m.uv, path));
                dict.Add ("boneWeights", UnityBoneWeight.toArray (m.boneWeights, path));
                dict.Add ("bindposes", UnityMatrix4x4.toArray (m.bindposes, path));
            }

            var subMeshes = new List<Dictionary<string, object>> ();
            for (int i = 0; i < m.subMeshCount; i++) {
                Dictionary<string, object> sm = new Dictionary<string, object> ();
                // The enum name is stored, e.g. "Quads" or "Triangles", and meshTopologyFromString
                // parses it back.
                sm.Add ("topology", m.GetTopology (i).ToString ());

                if (path == null) {
                    sm.Add ("indices", m.GetIndices (i));
                } else {
                    string fileName = Utils.RandomString(3);
                    Utils.writeInts (m.GetIndices (i), path, fileName);
                    sm.Add ("indices", fileName);
                }

                subMeshes.Add (sm);
            }
            dict.Add ("subMeshes", subMeshes);

            return dict;
        }

        private static MeshTopology meshTopologyFromString(string topology)
        {
            foreach (MeshTopology t in MESH_TOPOLOGIES) {
                if (t.ToString () == topology) {
                    return t;
                }
            }
            // Any other string yields Triangles, whether it is "Triangles" itself or an unknown
            // name.
            return MeshTopology.Triangles;
        }

        public static Mesh fromJson(Variant jso, string path)
        {
            Mesh m = new Mesh ();
            // Vertices are assigned first because Unity checks the other per-vertex arrays against
            // the vertex count.
            m.vertices = UnityVector3.fromJsonArray (jso ["vertices"], path);
            m.colors = UnityColor.fromJsonArray (jso ["colors"], path);
            m.normals = UnityVector3.fromJsonArray (jso ["normals"], path);
            m.uv = UnityVector2.fromJsonArray (jso ["uvs"], path);
            m.boneWeights = UnityBoneWeight.fromJsonArray (jso ["boneWeights"], path);
            m.bindposes = UnityMatrix4x4.fromJsonArray (jso ["bindposes"], path);

            int subMeshIndex = 0;
            foreach (Variant sm in (ProxyArray)jso ["subMeshes"]) {
                MeshTopology t = meshTopologyFromString ((string)sm ["topology"]);
                Variant ids = sm ["indices"];
                // The indices value is taken as a file name, as toDict writes it when path is not
                // null.
                int[] indices = Utils.readInts (path, (string)ids);
                // subMeshCount is raised to hold this submesh before its indices are set.
                m.subMeshCount = subMeshIndex + 1;
                // The post-increment numbers the submeshes 0, 1, 2 and so on, in JSON order.
                m.SetIndices (indices, t, subMeshIndex++);
            }

            return m;
        }
}
