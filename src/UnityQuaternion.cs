/*
 * Converts a Quaternion to and from a dictionary of its raw x, y, z and w components.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityQuaternion
{
        public static Dictionary<string, object> toDict(Quaternion q)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Quaternion");
            dict.Add ("x", q.x);
            dict.Add ("y", q.y);
            dict.Add ("z", q.z);
            dict.Add ("w", q.w);
            return dict;
        }

        public static Quaternion fromJson(Variant jso)
        {
            // The components are set exactly as read, with no normalizing.
            return new Quaternion () {
                x = (float)jso ["x"],
                y = (float)jso ["y"],
                z = (float)jso ["z"],
                w = (float)jso ["w"]
            };
        }
}
