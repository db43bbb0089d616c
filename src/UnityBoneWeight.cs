/*
 * Converts BoneWeight arrays in two ways. toDictArray builds one tagged dictionary per weight for
 * JSON. toArray packs the weights into a float side file under path and returns its random name.
 * fromJsonArray takes that name from a JSON value, reads the same file under path and rebuilds the
 * weights, so the two are inverses when given the same directory.
 */
using System.Collections.Generic;

using TinyJSON;
using UnityEngine;

public class UnityBoneWeight
{
    /// <summary>
    /// One dictionary per element, tagged "type" = "BoneWeight", holding the four bone indices and
    /// four weights; an empty input gives an empty array.
    /// </summary>
    public static Dictionary<string, object>[] toDictArray(BoneWeight[] bws)
    {
        Dictionary<string, object>[] dicts = new Dictionary<string, object>[bws.Length];
        for (int i = 0; i < dicts.Length; i++)
        {
            BoneWeight bw = bws[i];
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("type", "BoneWeight");
            dict.Add("boneIndex0", bw.boneIndex0);
            dict.Add("boneIndex1", bw.boneIndex1);
            dict.Add("boneIndex2", bw.boneIndex2);
            dict.Add("boneIndex3", bw.boneIndex3);
            dict.Add("weight0", bw.weight0);
            dict.Add("weight1", bw.weight1);
            dict.Add("weight2", bw.weight2);
            dict.Add("weight3", bw.weight3);
            dicts[i] = dict;
        }
        return dicts;
    }

    /// <summary>
    /// Writes 8 floats per weight (boneIndex0..3, then weight0..3) to a float side file and returns
    /// its name; bone indices are whole numbers, which floats hold exactly.
    /// </summary>
    public static string toArray(BoneWeight[] bws, string path)
    {
        float[] values = new float[bws.Length * 8];
        for (int i = 0; i < bws.Length; i++)
        {
            values[i * 8] = bws[i].boneIndex0;
            values[i * 8 + 1] = bws[i].boneIndex1;
            values[i * 8 + 2] = bws[i].boneIndex2;
            values[i * 8 + 3] = bws[i].boneIndex3;
            values[i * 8 + 4] = bws[i].weight0;
            values[i * 8 + 5] = bws[i].weight1;
            values[i * 8 + 6] = bws[i].weight2;
            values[i * 8 + 7] = bws[i].weight3;
        }

        string fileName = Utils.RandomString(3);
        Utils.writeFloats(values, path, fileName);

        return fileName;
    }

    public static BoneWeight[] fromJsonArray(Variant jso, string path)
    {
        // The JSON value holds only the side-file name that toArray returned.
        string fileName = jso.Make<string>();
        float[] values = Utils.readFloats(path, fileName);
        // Integer division drops a trailing partial record; 17 floats give 2 weights.
        BoneWeight[] bws = new BoneWeight[values.Length / 8];

        for (int i = 0; i < bws.Length; i++)
        {
            BoneWeight bw = new BoneWeight();
            // The cast back to int restores the index written by toArray.
            bw.boneIndex0 = (int)values[i * 8];
            bw.boneIndex1 = (int)values[i * 8 + 1];
            bw.boneIndex2 = (int)values[i * 8 + 2];
            bw.boneIndex3 = (int)values[i * 8 + 3];
            bw.weight0 = values[i * 8 + 4];
            bw.weight1 = values[i * 8 + 5];
            bw.weight2 = values[i * 8 + 6];
            bw.weight3 = values[i * 8 + 7];
            bws[i] = bw;
        }

        return bws;
    }
}
