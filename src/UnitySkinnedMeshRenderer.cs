/*
 * Serializes a SkinnedMeshRenderer's shared mesh, shared materials, skin quality and bones, with
 * the bones stored only as transform paths. fromJson adds the renderer with its mesh, materials
 * and quality but leaves bones unset. UnityModel.attachBones fills them once the hierarchy exists,
 * using the "bones" list of this same JSON.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnitySkinnedMeshRenderer
{
        private static SkinQuality[] SKIN_QUALITIES = { SkinQuality.Bone1, SkinQuality.Bone2, SkinQuality.Bone4 };

        public static Dictionary<string, object> toDict(SkinnedMeshRenderer smr, string path)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "SkinnedMeshRenderer");
            dict.Add ("mesh", UnityMesh.toDict (smr.sharedMesh, path));
            dict.Add ("materials", UnityMaterial.toDictArray (smr.sharedMaterials, path));
            dict.Add ("quality", smr.quality.ToString ());
            // Each path starts at the top of the bone's hierarchy, as built by
            // UnityTransform.getPath.
            dict.Add ("bones", UnityTransform.toDictArray (smr.bones));

            return dict;
        }

        private static SkinQuality SkinQualityFromString(string quality)
        {
            foreach (SkinQuality t in SKIN_QUALITIES) {
                if (quality == t.ToString()) {
                    return t;
                }
            }
            // Only Bone1, Bone2 and Bone4 are matched by name, and anything else becomes Auto.
            return SkinQuality.Auto;
        }

        public static SkinnedMeshRenderer fromJson(GameObject go, Variant jso, string path, ResourcesManager resMgr)
        {
            SkinnedMeshRenderer smr = go.AddComponent<SkinnedMeshRenderer> ();

            smr.sharedMesh = UnityMesh.fromJson (jso ["mesh"], path);
            smr.materials = UnityMaterial.fromJsonArray(jso["materials"], path, resMgr);
            smr.quality = SkinQualityFromString((string)jso ["quality"]);

            return smr;
        }
}
