using System.IO;
using System.Text;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Persistent string store shared among apps: one file per key under
    /// persistentDataPath/InfoCache.
    /// </summary>
    public static class InfoCache
    {
        private const string Folder_Name = "InfoCache";

        /// <summary>
        /// Returns null when the key has no value.
        /// </summary>
        public static string ReadInfo(string key, bool shareAmongMaterApp)
        {
            string path = GetFilePath(key);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        public static void SaveInfo(string key, string value, bool shareAmongMaterApp)
        {
            string path = GetFilePath(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, value, Encoding.UTF8);
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Info saved : " + key);
            }
        }

        public static void DeleteInfo(string key)
        {
            string path = GetFilePath(key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static string GetFilePath(string key)
        {
            // Keys may hold any character, so the file name is the hex of the key's UTF-8 bytes.
            StringBuilder fileName = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(key))
            {
                fileName.Append(b.ToString("x2"));
            }
            return Path.Combine(Path.Combine(Application.persistentDataPath, Folder_Name), fileName.ToString());
        }
    }
}
