using System;
using System.Collections.Generic;

using TinyJSON;
using UnityEngine;

public class UnityVector2
{
        /// <summary>
        /// The inline form is one dictionary per vector holding x and y.
        /// </summary>
        public static Dictionary<string, object> toDict(Vector2 v)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Vector2");
            dict.Add ("x", v.x);
            dict.Add ("y", v.y);
            return dict;
        }

        public static Dictionary<string, object>[] toDictArray(Vector2[] vs)
        {
            Dictionary<string, object>[] dicts = new Dictionary<string, object>[vs.Length];
            for (int i = 0; i < dicts.Length; i++) {
                dicts [i] = toDict (vs [i]);
            }
            return dicts;
        }

        // Array (x, y, x, y)
        public static string toArray(Vector2[] vs, string path)
        {
            // Vector i's x sits at 2i and its y at 2i+1, so (1,2),(3,4) gives 1,2,3,4.
            float[] xy = new float[vs.Length * 2];
            for (int i = 0; i < vs.Length; i++) {
                xy [i * 2] = vs [i].x;
                xy[i * 2 + 1] = vs[i].y;
            }

            // The file is saved under path with a random three-character name, which the caller
            // stores in place of the data.
            string fileName = Utils.RandomString (3);
            Utils.writeFloats (xy, path, fileName);

            return fileName;
        }

        public static Vector2 fromJson (Variant jso)
        {
            return new Vector2 () {
                x = (float)jso ["x"],
                y = (float)jso ["y"]
            };
        }

        public static Vector2[] fromJsonArray (Variant jso, string path)
        {
            // The JSON value is the file name that toArray returned.
            string fileName = jso.Make<string> ();
            float[] xy = Utils.readFloats (path, fileName);
            // Integer division drops an odd trailing float, so five floats yield two vectors.
            Vector2[] vs = new Vector2[xy.Length / 2];

            for (int i = 0; i < vs.Length; i++) {
                // Because vs[i] is an array element, its fields are set in place.
                vs [i].x = xy [i * 2];
                vs [i].y = xy [i * 2 + 1];
            }

            return vs;
        }
}
