/*
 * Converts Color values to JSON dictionaries and back, and colour arrays to a float side file and
 * back. toArray returns the side file's random name, and fromJsonArray reads the colours back from
 * that name under the same path.
 */
using System.Collections.Generic;

using TinyJSON;
using UnityEngine;

public class UnityColor
{
    public static Dictionary<string, object> toDict(Color c)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("type", "Color");
        // Stored as floats, the range Color itself uses; fromJson reads these same four keys back.
        dict.Add("r", c.r);
        dict.Add("g", c.g);
        dict.Add("b", c.b);
        dict.Add("a", c.a);
        return dict;
    }

    public static Dictionary<string, object>[] toDictArray(Color[] cs)
    {
        Dictionary<string, object>[] dicts = new Dictionary<string, object>[cs.Length];
        for (int i = 0; i < dicts.Length; i++)
        {
            dicts[i] = toDict(cs[i]);
        }
        return dicts;
    }

    /// <summary>
    /// Writes the colours interleaved (r0, g0, b0, a0, r1, ...) to a float side file and returns
    /// its name.
    /// </summary>
    public static string toArray(Color[] cs, string path)
    {
        float[] rgba = new float[cs.Length * 4];
        for (int i = 0; i < cs.Length; i++)
        {
            rgba[i * 4] = cs[i].r;
            rgba[i * 4 + 1] = cs[i].g;
            rgba[i * 4 + 2] = cs[i].b;
            rgba[i * 4 + 3] = cs[i].a;
        }

        string fileName = Utils.RandomString(3);
        Utils.writeFloats(rgba, path, fileName);

        return fileName;
    }

    public static Color fromJson(Variant jso)
    {
        // Expects the keys written by toDict; the "type" tag is not checked.
        return new Color((float)jso["r"], (float)jso["g"], (float)jso["b"], (float)jso["a"]);
    }

    public static Color[] fromJsonArray(Variant jso, string path)
    {
        // The JSON value is the side-file name toArray returned.
        string fileName = jso.Make<string>();
        float[] rgba = Utils.readFloats(path, fileName);
        // Four floats per colour; 10 floats give 2 colours and the last 2 floats are ignored.
        Color[] cs = new Color[rgba.Length / 4];

        for (int i = 0; i < cs.Length; i++)
        {
            cs[i] = new Color(rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2], rgba[i * 4 + 3]);
        }

        return cs;
    }
}
