/*
 * Converts a Unity animation Keyframe to a dictionary of its time, value and in and out tangents,
 * and back again; fromJson reads the same four keys and ignores the "type" tag.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityKeyframe
{

        public static Dictionary<string, object> toDict(Keyframe k)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Keyframe");
            dict.Add ("inTangent", k.inTangent);
            dict.Add ("outTangent", k.outTangent);
            dict.Add ("time", k.time);
            dict.Add ("value", k.value);
            return dict;
        }

        /// <summary>
        /// Each of the four keys must be present and numeric, since each is cast straight from its
        /// Variant.
        /// </summary>
        public static Keyframe fromJson(Variant jso)
        {
            return new Keyframe () {
                inTangent = (float)jso ["inTangent"],
                outTangent = (float)jso ["outTangent"],
                time = (float)jso ["time"],
                value = (float)jso ["value"]
            };
        }
}
