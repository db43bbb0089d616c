/*
 * Converts Vector3 values to JSON dictionaries and back, and vector arrays to a float side file
 * and back. The side file's random name, returned by toArray, is what fromJsonArray later expects
 * as its JSON value, together with the same path.
 */
using System.Collections.Generic;

using TinyJSON;
using UnityEngine;

public class UnityVector3
{
    public static Dictionary<string, object> toDict(Vector3 v)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("type", "Vector3");
        dict.Add("x", v.x);
        dict.Add("y", v.y);
        dict.Add("z", v.z);
        return dict;
    }

    public static Dictionary<string, object>[] toDictArray(Vector3[] vs)
    {
        Dictionary<string, object>[] dicts = new Dictionary<string, object>[vs.Length];
        for (int i = 0; i < dicts.Length; i++)
        {
            dicts[i] = toDict(vs[i]);
        }
        return dicts;
    }

    /// <summary>
    /// Writes the vectors interleaved (x0, y0, z0, x1, ...) to a float side file and returns its
    /// name.
    /// </summary>
    public static string toArray(Vector3[] vs, string path)
    {
        float[] xyz = new float[vs.Length * 3];
        for (int i = 0; i < vs.Length; i++)
        {
            xyz[i * 3] = vs[i].x;
            xyz[i * 3 + 1] = vs[i].y;
            xyz[i * 3 + 2] = vs[i].z;
        }

        string fileName = Utils.RandomString(3);
        Utils.writeFloats(xyz, path, fileName);

        return fileName;
    }

    public static Vector3 fromJson(Variant jso)
    {
        // Reads the x, y, z keys written by toDict; the "type" tag is not checked.
        return new Vector3((float)jso["x"], (float)jso["y"], (float)jso["z"]);
    }

    public static Vector3[] fromJsonArray(Variant jso, string path)
    {
        // The JSON value is the side-file name toArray returned.
        string fileName = jso.Make<string>();
        float[] xyz = Utils.readFloats(path, fileName);
        // Three floats per vector; 10 floats give 3 vectors and the extra float is ignored.
        Vector3[] vs = new Vector3[xyz.Length / 3];

        for (int i = 0; i < vs.Length; i++)
        {
            vs[i] = new Vector3(xyz[i * 3], xyz[i * 3 + 1], xyz[i * 3 + 2]);
        }

        return vs;
    }
}
