/*
 * Converts Matrix4x4 values to and from 16 floats in column-major order. A single matrix goes
 * inline as a "values" list in a dictionary, and an array of matrices is packed into one float
 * file whose generated name is stored in its place. All writers and readers walk columns in the
 * outer loop and rows in the inner loop, so element [row, col] sits at index col*4 + row.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityMatrix4x4
{
        public static Dictionary<string, object> toDict(Matrix4x4 m)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Matrix4x4");

            List<float> vals = new List<float> ();
            for (int col = 0; col < 4; col++) {
                for (int row = 0; row < 4; row++) {
                    vals.Add (m [row, col]);
                }
            }
            dict.Add ("values", vals);
            return dict;
        }

        public static Dictionary<string, object>[] toDictArray(Matrix4x4[] ms)
        {
            Dictionary<string, object>[] dicts = new Dictionary<string, object>[ms.Length];
            for (int i = 0; i < dicts.Length; i++) {
                dicts [i] = toDict (ms [i]);
            }
            return dicts;
        }

        public static string toArray(Matrix4x4[] ms, string path)
        {
            // The matrices lie back to back at sixteen floats each, so with two matrices there are
            // 32 floats and the second starts at index 16.
            float[] matrices = new float[ms.Length * 16];
            int index = 0;
            for (int i = 0; i < ms.Length; i++) {
                for (int col = 0; col < 4; col++) {
                    for (int row = 0; row < 4; row++) {
                        matrices [index++] = ms [i] [row, col];
                    }
                }
            }

            // The file is written under path with a three-character random name, and that name is
            // returned as the JSON value.
            string fileName = Utils.RandomString (3);
            Utils.writeFloats (matrices, path, fileName);

            return fileName;
        }

        public static Matrix4x4 fromJson(Variant jso)
        {
            Matrix4x4 m = new Matrix4x4 ();
            int index = 0;
            foreach (Variant val in (ProxyArray)jso ["values"]) {
                // Here index/4 is the column and index%4 the row, so value 5 goes to m[1,1] and
                // value 4 to m[0,1], matching the column-major order of toDict.
                int row = index % 4;
                int col = index / 4;
                m [row, col] = (float)val;

                index++;
            }
            return m;
        }

        public static Matrix4x4[] fromJsonArray(Variant jso, string path)
        {
            string fileName = jso.Make<string> ();
            float[] matrices = Utils.readFloats (path, fileName);
            // Integer division means any trailing floats short of a full matrix are dropped.
            Matrix4x4[] ms = new Matrix4x4[matrices.Length / 16];

            int index = 0;
            for(int i = 0; i < ms.Length; i++) {
                for (int col = 0; col < 4; col++) {
                    for (int row = 0; row < 4; row++) {
                        // Writing through ms[i] changes the array element itself, because an array
                        // element of a struct type is a variable.
                        ms [i] [row, col] = matrices [index++];
                    }
                }
            }

            return ms;
        }
}
