/*
 * Serializes a Material's shader name, a fixed set of colors and its 2D textures with their offset
 * and scale into a dictionary, and rebuilds materials from such JSON. Both directions walk the
 * same two name arrays, so a property written by toDict is read back under the same key. Textures
 * go through UnityTexture, which handles the image data under path and hands each loaded texture
 * to the ResourcesManager.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityMaterial
{
        private static string[] COLOR_NAMES = { "_Color", "_SpecColor", "_EmissionColor" };
        private static string[] TEXTURE_NAMES = { "_MainTex", "_BumpMap" };

        public static Dictionary<string, object> toDict(Material m, string path)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Material");
            dict.Add ("shader", m.shader.name);

            foreach (string propName in COLOR_NAMES) {
                if (m.HasProperty (propName)) {
                    dict.Add (propName, UnityColor.toDict (m.GetColor (propName)));
                }
            }

            foreach (string propName in TEXTURE_NAMES) {
                if (m.HasProperty (propName)) {
                    Texture tex = m.GetTexture (propName);
                    // Only Texture2D values are written, with their offset and scale stored under
                    // the property name plus "Offset" or "Scale", e.g. "_MainTexScale".
                    if (tex != null && tex as Texture2D != null) {
                        dict.Add (propName, UnityTexture.toDict (tex, path));
                        dict.Add (propName + "Offset", UnityVector2.toDict (m.GetTextureOffset (propName)));
                        dict.Add (propName + "Scale", UnityVector2.toDict (m.GetTextureScale (propName)));
                    }
                }
            }

            return dict;
        }

        public static Dictionary<string, object>[] toDictArray(Material[] ms, string path)
        {
            Dictionary<string, object>[] dicts = new Dictionary<string, object>[ms.Length];
            for (int i = 0; i < dicts.Length; i++) {
                dicts [i] = toDict (ms [i], path);
            }
            return dicts;
        }

        private static Material fromJson(Variant jso, string path, ResourcesManager resMgr)
        {
            // The shader is looked up by the name that toDict saved.
            Material mtl = new Material (Shader.Find ((string)jso ["shader"]));
            foreach (string propName in COLOR_NAMES) {
                try {
                    Color color = UnityColor.fromJson (jso [propName]);
                    mtl.SetColor (propName, color);
                } catch (KeyNotFoundException) {
                    continue;
                }
            }

            foreach (string propName in TEXTURE_NAMES) {
                try {
                    // The texture is set before its offset and scale, so if only those two keys
                    // are missing the texture still stays on the material.
                    mtl.SetTexture (propName, UnityTexture.fromJson (jso [propName], path, resMgr));
                    mtl.SetTextureOffset (propName, UnityVector2.fromJson (jso [propName + "Offset"]));
                    mtl.SetTextureScale (propName, UnityVector2.fromJson (jso [propName + "Scale"]));
                } catch (KeyNotFoundException) {
                    continue;
                }
            }

            return mtl;
        }

        public static Material[] fromJsonArray(Variant jso, string path, ResourcesManager resMgr)
        {
            var mtls = new List<Material> ();
            // The JSON must be an array, and the materials keep its order, which is the slot order
            // written by toDictArray.
            foreach (Variant item in (ProxyArray)jso) {
                mtls.Add (fromJson (item, path, resMgr));
            }
            return mtls.ToArray ();
        }
}
