// Stand-in for the Unity engine: Resources.Load (files in every folder named Resources under
// Application.dataPath), Resources.GetBuiltinResource (the engine's fonts) and TextAsset. Text files
// give TextAssets, .prefab files (the JSON form in PrefabJson.cs) give GameObject templates, .png/.jpg
// give Texture2D, .wav gives an AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is not part of the text.
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>The asset at path (no extension, '/' separated) of that type in any Resources folder; loaded once.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string relative = path.Replace('\\', '/').Trim('/');
            foreach (string dir in ResourceFolders())
            {
                string basePath = Path.Combine(dir, relative.Replace('/', Path.DirectorySeparatorChar));
                string folder = Path.GetDirectoryName(basePath);
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                string fileName = Path.GetFileName(basePath);
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (Path.GetFileNameWithoutExtension(file) != fileName || !systemTypeInstance.IsAssignableFrom(AssetType(file)))
                    {
                        continue;
                    }
                    Object asset;
                    lock (s_Cache)
                    {
                        if (s_Cache.TryGetValue(file, out asset) && asset != null)
                        {
                            return asset;
                        }
                    }
                    asset = LoadFile(file);
                    if (asset != null)
                    {
                        lock (s_Cache)
                        {
                            s_Cache[file] = asset;
                        }
                        return asset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// An asset built into the engine, loaded with it: here only its fonts ("Arial.ttf" and the
        /// like), one object per path; null for anything else.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Font) || string.IsNullOrEmpty(path) || !path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogError("The resource " + path + " could not be loaded from the resource file!");
                return null;
            }
            lock (s_Cache)
            {
                Object asset;
                if (!s_Cache.TryGetValue("builtin:" + path, out asset) || asset == null)
                {
                    asset = new Font(Path.GetFileNameWithoutExtension(path));
                    s_Cache["builtin:" + path] = asset;
                }
                return asset as T;
            }
        }

        /// <summary>Forgets a loaded asset; the next Load reads its file again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            lock (s_Cache)
            {
                foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Cache))
                {
                    if (ReferenceEquals(pair.Value, assetToUnload))
                    {
                        s_Cache.Remove(pair.Key);
                    }
                }
            }
        }

        private static List<string> ResourceFolders()
        {
            List<string> folders = new List<string>();
            string root = Application.dataPath;
            if (!Directory.Exists(root))
            {
                return folders;
            }
            if (Path.GetFileName(root) == "Resources")
            {
                folders.Add(root);
            }
            folders.AddRange(Directory.GetDirectories(root, "Resources", SearchOption.AllDirectories));
            folders.Sort(StringComparer.Ordinal);
            return folders;
        }

        private static Type AssetType(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (Array.IndexOf(s_TextExtensions, ext) >= 0)
            {
                return typeof(TextAsset);
            }
            if (Array.IndexOf(s_ImageExtensions, ext) >= 0)
            {
                return typeof(Texture2D);
            }
            if (ext == ".prefab")
            {
                return typeof(GameObject);
            }
            if (ext == ".wav")
            {
                return typeof(AudioClip);
            }
            return typeof(void);
        }

        private static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Type type = AssetType(file);
            try
            {
                if (type == typeof(TextAsset))
                {
                    return new TextAsset(name, File.ReadAllBytes(file));
                }
                if (type == typeof(GameObject))
                {
                    GameObject template = PrefabJson.Read(File.ReadAllText(file));
                    template.name = name;
                    return template;
                }
                if (type == typeof(Texture2D))
                {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.name = name;
                    tex.LoadImage(File.ReadAllBytes(file));
                    return tex;
                }
                if (type == typeof(AudioClip))
                {
                    return Wav.Decode(name, File.ReadAllBytes(file));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot load " + file + ": " + e.Message);
            }
            return null;
        }
    }
}
