/*
 * Serializes a MeshFilter as its shared mesh plus the shared materials of the renderer on the same
 * object. On import it adds both a MeshFilter and a MeshRenderer to the given GameObject.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityMeshFilter
{
        public static Dictionary<string, object> toDict(MeshFilter mf, string path)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "MeshFilter");
            dict.Add ("mesh", UnityMesh.toDict (mf.sharedMesh, path));
            dict.Add ("materials", UnityMaterial.toDictArray (mf.renderer.sharedMaterials, path));
            return dict;
        }

        public static void fromJson(GameObject go, Variant jso, string path, ResourcesManager resMgr)
        {
            var mf = go.AddComponent<MeshFilter> ();
            mf.mesh = UnityMesh.fromJson (jso ["mesh"], path);

            var r = go.AddComponent<MeshRenderer> ();
            // The materials are set on the renderer added just above.
            r.materials = UnityMaterial.fromJsonArray(jso["materials"], path, resMgr);
        }
}
