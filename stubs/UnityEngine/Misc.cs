// Stand-in for the Unity engine: Debug (to stderr), Time, Screen, SystemInfo, QualitySettings, ParticleSystem,
// PlayerPrefs (a JSON file under persistentDataPath), the script attributes, ISerializationCallbackReceiver,
// and the UnityEngine.Serialization / .SceneManagement namespaces src names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Engine services backed by process state: Debug writes to stderr rather than Unity's player
    /// log, Time advances only through BeginFrame, and PlayerPrefs keeps one JSON file that it
    /// reloads whenever persistentDataPath changes.
    /// </summary>
    public static class Debug
    {
        private static readonly bool s_DebugBuild = Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") != "0";

        /// <summary>True unless the environment sets UNITY_DEBUG_BUILD=0 (a release build).</summary>
        public static bool isDebugBuild
        {
            get { return s_DebugBuild; }
        }

        public static void Log(object message)
        {
            Write(null, message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
        }

        private static void Write(string level, object message)
        {
            // stdout belongs to the native-side lines; every log goes to stderr.
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine(level == null ? text : level + text);
        }
    }

    public static class Time
    {
        public static int frameCount { get; private set; }

        /// <summary>Seconds of the last frame (wall clock, at most a third of a second), scaled by timeScale.</summary>
        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        public static float fixedTime
        {
            // Gives the frame time here; in Unity, fixedTime is the time the latest FixedUpdate
            // started, which can differ from time.
            get { return time; }
        }

        public static float timeScale { get; set; } = 1.0f;

        internal static void BeginFrame(float realDelta)
        {
            frameCount++;
            deltaTime = Math.Min(realDelta, 1.0f / 3.0f) * timeScale;
            time += deltaTime;
        }
    }

    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 until SetResolution; Unity reports the real screen or window size.
        /// </summary>
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored here; Unity applies it to the window.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope
        {
            // Always true here; in Unity the value depends on the device.
            get { return true; }
        }
    }

    public static class QualitySettings
    {
        public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;

        public static float shadowDistance { get; set; } = 150.0f;
    }

    /// <summary>Key/value settings kept in PlayerPrefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static string s_LoadedFrom;
        private static Dictionary<string, int> s_Ints = new Dictionary<string, int>();
        private static Dictionary<string, string> s_Strings = new Dictionary<string, string>();

        private class Store
        {
            public Dictionary<string, int> ints { get; set; }
            public Dictionary<string, string> strings { get; set; }
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static void EnsureLoaded()
        {
            string path = FilePath;
            if (s_LoadedFrom == path)
            {
                return;
            }
            s_LoadedFrom = path;
            s_Ints = new Dictionary<string, int>();
            s_Strings = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                Store store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
                if (store != null)
                {
                    s_Ints = store.ints ?? s_Ints;
                    s_Strings = store.strings ?? s_Strings;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
        }

        private static void Remove(string key)
        {
            s_Ints.Remove(key);
            s_Strings.Remove(key);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                int value;
                return s_Ints.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                Remove(key);
                s_Ints[key] = value;
                Save();
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                string value;
                return s_Strings.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                Remove(key);
                s_Strings[key] = value;
                Save();
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                return s_Ints.ContainsKey(key) || s_Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                EnsureLoaded();
                Remove(key);
                Save();
            }
        }

        /// <summary>Writes the file (every Set writes it, so nothing is lost on a kill).</summary>
        private static void Save()
        {
            Store store = new Store { ints = s_Ints, strings = s_Strings };
            File.WriteAllText(s_LoadedFrom, JsonSerializer.Serialize(store));
        }
    }

    /// <summary>Only declared by src (a field); no particles are simulated.</summary>
    public sealed class ParticleSystem : Component
    {
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    /// <summary>A private field Unity serializes (and Instantiate copies, and prefabs fill).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Only an editor hint; nothing reads it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped here; Unity's RangeAttribute keeps them in its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>AddComponent adds the named component type first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }
}
