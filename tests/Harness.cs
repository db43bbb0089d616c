using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using cn.easyar.veldetor.plugin;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player's scene, built once for the test run (src's static events outlive a scene, as
    /// in the app), with the web service stand-in on a free loopback port behind http_proxy and
    /// a fresh persistent data folder. Tests of the scene share it one at a time.
    /// </summary>
    public static class World
    {
        private static readonly object s_Lock = new object();
        private static bool s_Started;
        private static Process s_Server;

        public static string ServerUrl { get; private set; }

        public static void Start()
        {
            lock (s_Lock)
            {
                if (s_Started)
                {
                    return;
                }
                s_Started = true;
                string data = Path.Combine(Path.GetTempPath(), "player-data-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(data);
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
                s_Server = StartServer(null, out string url);
                ServerUrl = url;
                Environment.SetEnvironmentVariable("http_proxy", url);
                AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                {
                    try { s_Server.Kill(); } catch (Exception) { }
                };
                Player.Scene.Build();
                UnityPlayer.Frames(5);
            }
        }

        /// <summary>Starts stubs/ContentServer with extra environment settings; returns its process and url.</summary>
        public static Process StartServer(IDictionary<string, string> env, out string url)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ContentServer")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string dll = Directory.GetFiles(Path.Combine(dir, "stubs", "ContentServer", "bin"), "ContentServer.dll", SearchOption.AllDirectories)[0];
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\"");
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.Environment["PORT"] = "0";
            info.Environment.Remove("http_proxy");
            if (env != null)
            {
                foreach (KeyValuePair<string, string> pair in env)
                {
                    info.Environment[pair.Key] = pair.Value;
                }
            }
            Process process = Process.Start(info);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                int at = line.IndexOf("http://127.0.0.1:", StringComparison.Ordinal);
                if (at >= 0)
                {
                    url = line.Substring(at).Trim();
                    return process;
                }
            }
            throw new InvalidOperationException("the web service stand-in did not start");
        }

        /// <summary>Where the native call log stands now.</summary>
        public static int Mark()
        {
            lock (UIPlugin.Calls)
            {
                return UIPlugin.Calls.Count;
            }
        }

        /// <summary>The native calls since mark, as "method(args)".</summary>
        public static List<string> CallsSince(int mark)
        {
            lock (UIPlugin.Calls)
            {
                return UIPlugin.Calls.GetRange(mark, UIPlugin.Calls.Count - mark);
            }
        }

        /// <summary>Sends a native message as UnitySendMessage does.</summary>
        public static void Send(string method, string arg = "")
        {
            UnityPlayer.SendMessage(Player.Scene.ReceiverName, method, arg);
        }

        /// <summary>
        /// ShowARWithIeID and waits until it is built, unless an object of that name (one of its
        /// nodes) is in the scene already; returns that object.
        /// </summary>
        public static GameObject ShowIe(string ieId, string objectName)
        {
            GameObject go = GameObject.Find(objectName);
            if (go == null)
            {
                int mark = Mark();
                Send("ShowARWithIeID", ieId);
                Assert.Equal("unityBuildCompletedCallBack(" + ieId + ", True)", WaitFor(mark, "unityBuildCompletedCallBack(" + ieId));
                go = GameObject.Find(objectName);
            }
            Assert.NotNull(go);
            return go;
        }

        /// <summary>Runs frames until a native call starting with prefix comes after mark; returns it, or null.</summary>
        public static string WaitFor(int mark, string prefix, double seconds = 20)
        {
            string found = null;
            UnityPlayer.FramesUntil(() =>
            {
                foreach (string call in CallsSince(mark))
                {
                    if (call.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        found = call;
                        return true;
                    }
                }
                return false;
            }, seconds);
            return found;
        }
    }

    [CollectionDefinition("Scene", DisableParallelization = true)]
    public class SceneCollection
    {
    }
}
