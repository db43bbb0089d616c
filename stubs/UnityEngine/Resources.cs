// Stand-in for the Unity engine: Resources.Load (files in every folder named Resources under
// Application.dataPath), Resources.GetBuiltinResource (the engine's fonts) and TextAsset. Text files
// (.txt, .json) give TextAssets, .prefab files (the JSON form in PrefabJson.cs) give GameObject templates.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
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
        private static Object Load(string path, Type type)
        {
            foreach (string dir in ResourceFolders())
            {
                string basePath = Path.Combine(dir, path);
                string folder = Path.GetDirectoryName(basePath);
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                string fileName = Path.GetFileName(basePath);
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (Path.GetFileNameWithoutExtension(file) != fileName || !type.IsAssignableFrom(AssetType(file)))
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

        /// <summary>An asset built into the engine: here only its fonts ("Arial.ttf"), one object per path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            lock (s_Cache)
            {
                Object asset;
                if (!s_Cache.TryGetValue("builtin:" + path, out asset))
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
            List<string> folders = new List<string>(Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories));
            folders.Sort(StringComparer.Ordinal);
            return folders;
        }

        private static Type AssetType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt":
                case ".json":
                    return typeof(TextAsset);
                case ".prefab":
                    return typeof(GameObject);
                // Any other extension, images and audio included, maps to no asset type here, so
                // such files never load, whereas Unity's Resources.Load also loads textures, audio
                // clips and other asset types.
                default:
                    return typeof(void);
            }
        }

        private static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            try
            {
                if (AssetType(file) == typeof(TextAsset))
                {
                    return new TextAsset(name, File.ReadAllText(file));
                }
                GameObject template = PrefabJson.Read(File.ReadAllText(file));
                template.name = name;
                return template;
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot load " + file + ": " + e.Message);
                return null;
            }
        }
    }
}
