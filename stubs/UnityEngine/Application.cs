// Stand-in for the Unity engine: Application (paths, platform, language, reachability), RuntimePlatform,
// SystemLanguage, NetworkReachability and the legacy Network.player address.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android
    }

    public enum SystemLanguage
    {
        ChineseSimplified,
        ChineseTraditional,
        English,
        Japanese,
        Korean,
        Unknown
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string s_DataPath;

        /// <summary>
        /// The folder that plays Unity's Assets folder: UNITY_DATA_PATH, else the `src` folder found
        /// walking up from the binaries or the working directory (its Resources folders are searched).
        /// </summary>
        public static string dataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (!string.IsNullOrEmpty(env))
                {
                    return Path.GetFullPath(env);
                }
                if (s_DataPath == null)
                {
                    s_DataPath = FindSrc(AppContext.BaseDirectory) ?? FindSrc(Directory.GetCurrentDirectory())
                        ?? Path.GetFullPath(Directory.GetCurrentDirectory());
                }
                return s_DataPath;
            }
        }

        private static string FindSrc(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else ./data; created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                string path = Path.GetFullPath(string.IsNullOrEmpty(env) ? "data" : env);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            // Always Android in this stub, whatever the host runs; Unity reports the platform the
            // player actually runs on.
            get { return RuntimePlatform.Android; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                string name = culture.Name;
                if (name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                {
                    return name.Contains("TW") || name.Contains("HK") || name.Contains("Hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                // Only these languages are told apart here, so any other culture, French or German
                // for example, gives Unknown, whereas Unity has its own value for each; the
                // invariant culture ("iv") counts as English.
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "en":
                    case "iv":
                        return SystemLanguage.English;
                    case "ja":
                        return SystemLanguage.Japanese;
                    case "ko":
                        return SystemLanguage.Korean;
                    default:
                        return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>
        /// Unity asks the device each time, whereas this stub keeps a value that starts as
        /// local-area reachability and changes only through SetInternetReachability.
        /// </summary>
        private static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static NetworkReachability internetReachability
        {
            get { return s_Reachability; }
        }

        /// <summary>For the player: the network state the device reports.</summary>
        public static void SetInternetReachability(NetworkReachability reachability)
        {
            s_Reachability = reachability;
        }
    }

    public struct NetworkPlayer
    {
        public string ipAddress
        {
            get
            {
                try
                {
                    foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                        {
                            return address.ToString();
                        }
                    }
                }
                catch (SocketException)
                {
                }
                return "127.0.0.1";
            }
        }
    }

    public static class Network
    {
        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(); }
        }
    }
}
