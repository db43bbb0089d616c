using System.IO;
using System.Text;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Persistent string store. Values shared among apps are files under
    /// persistentDataPath/InfoCache, one per key; the others are kept in PlayerPrefs. A key holds
    /// one value in one of the two stores.
    /// </summary>
    public static class InfoCache
    {
        private const string Shared_Folder_Name = "InfoCache";
        private const string Private_Key_Pref = "InfoCache_";

        /// <summary>
        /// Returns null when the key has no value in the chosen store.
        /// </summary>
        public static string ReadInfo(string key, bool shareAmongMaterApp)
        {
            if (shareAmongMaterApp)
            {
                string path = GetSharedFilePath(key);
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
            }
            return PlayerPrefs.HasKey(Private_Key_Pref + key) ? PlayerPrefs.GetString(Private_Key_Pref + key) : null;
        }

        public static void SaveInfo(string key, string value, bool shareAmongMaterApp)
        {
            DeleteInfo(key);
            if (shareAmongMaterApp)
            {
                string path = GetSharedFilePath(key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, value, Encoding.UTF8);
            }
            else
            {
                PlayerPrefs.SetString(Private_Key_Pref + key, value);
            }
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Info saved : " + key);
            }
        }

        /// <summary>
        /// Removes the key from both stores.
        /// </summary>
        public static void DeleteInfo(string key)
        {
            string path = GetSharedFilePath(key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (PlayerPrefs.HasKey(Private_Key_Pref + key))
            {
                PlayerPrefs.DeleteKey(Private_Key_Pref + key);
            }
        }

        private static string GetSharedFilePath(string key)
        {
            // Keys may hold any character, so the file name is the hex of the key's UTF-8 bytes.
            StringBuilder fileName = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(key))
            {
                fileName.Append(b.ToString("x2"));
            }
            return Path.Combine(Path.Combine(Application.persistentDataPath, Shared_Folder_Name), fileName.ToString());
        }
    }
}
