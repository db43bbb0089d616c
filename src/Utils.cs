using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// File helpers of the model package: model.json and its side files. Floats and ints are stored
/// as little-endian 4-byte values, one after another; bytes are stored as they are.
/// </summary>
public class Utils
{
    private const string Random_Chars = "abcdefghijklmnopqrstuvwxyz0123456789";

    private static readonly Random s_Random = new Random();
    private static readonly HashSet<string> s_GivenStrings = new HashSet<string>();

    /// <summary>
    /// A random name of lower-case letters and digits; a name is not given twice in one run, so
    /// side files never overwrite each other.
    /// </summary>
    public static string RandomString(int length)
    {
        while (true)
        {
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = Random_Chars[s_Random.Next(Random_Chars.Length)];
            }
            string str = new string(chars);
            if (s_GivenStrings.Add(str))
            {
                return str;
            }
        }
    }

    public static string readText(string path, string fileName)
    {
        return File.ReadAllText(Path.Combine(path, fileName), Encoding.UTF8);
    }

    public static void writeBytes(byte[] data, string path, string fileName)
    {
        File.WriteAllBytes(Path.Combine(path, fileName), data);
    }

    public static byte[] readBytes(string path, string fileName)
    {
        return File.ReadAllBytes(Path.Combine(path, fileName));
    }

    public static void writeFloats(float[] data, string path, string fileName)
    {
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(path, fileName))))
        {
            foreach (float f in data)
            {
                writer.Write(f);
            }
        }
    }

    public static float[] readFloats(string path, string fileName)
    {
        byte[] bytes = readBytes(path, fileName);
        float[] data = new float[bytes.Length / 4];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = BitConverter.ToSingle(bytes, i * 4);
        }
        return data;
    }

    public static void writeInts(int[] data, string path, string fileName)
    {
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(path, fileName))))
        {
            foreach (int n in data)
            {
                writer.Write(n);
            }
        }
    }

    public static int[] readInts(string path, string fileName)
    {
        byte[] bytes = readBytes(path, fileName);
        int[] data = new int[bytes.Length / 4];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = BitConverter.ToInt32(bytes, i * 4);
        }
        return data;
    }
}
