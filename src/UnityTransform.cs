using System.Text;
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityTransform
{
        /// <summary>
        /// Builds a GameObject named from the JSON, recursively builds each child through
        /// UnityComponent.fromJson and parents it, then applies local position, rotation and scale.
        /// </summary>
        public static GameObject fromJson(Variant jso, string path, ref Dictionary<Variant, SkinnedMeshRenderer> smrs)
        {
            GameObject go = new GameObject ();
            go.transform.name = (string)jso ["name"];

            foreach (Variant child in (ProxyArray)jso ["children"]) {
                GameObject childObj = UnityComponent.fromJson (child, path, ref smrs);
                childObj.transform.SetParent (go.transform);
            }

            // Local values are set after the children are parented: at SetParent time this
            // transform is still identity, so each child's local values stay as loaded.
            go.transform.localPosition = UnityVector3.fromJson (jso ["localPosition"]);
            go.transform.localRotation = UnityQuaternion.fromJson (jso ["localRotation"]);
            go.transform.localScale = UnityVector3.fromJson (jso ["localScale"]);

            return go;
        }

        /// <summary>
        /// Prepends each ancestor's name, so Hand under Arm under Body gives "Body/Arm/Hand".
        /// attachBones then drops the first segment to search below the root.
        /// </summary>
        private static string getPath(Transform t)
        {
            StringBuilder sb = new StringBuilder ();
            sb.Insert (0, t.name);
            for (; t.parent != null; t = t.parent) {
                sb.Insert (0, "/");
                sb.Insert (0, t.parent.name);
            }

            return sb.ToString ();
        }

        public static Dictionary<string, object>[] toDictArray(Transform[] ts)
        {
            Dictionary<string, object>[] dicts = new Dictionary<string, object>[ts.Length];
            for (int i = 0; i < dicts.Length; i++) {
                Dictionary<string, object> dict = new Dictionary<string, object> ();
                dict.Add ("type", "Transform");
                dict.Add ("path", getPath(ts[i]));

                dicts [i] = dict;
            }
            return dicts;
        }
}
