// Stand-in for the native Android app that embeds the Unity player: the Java class
// cn.easyar.veldetor.plugin.UIPlugin whose static methods Unity calls (through AndroidJavaClass).
// Each call prints "native: method(args)" on stdout and is kept in Calls. Getters answer from
// environment settings; the file downloader really downloads (through http_proxy when set) into
// the app's file cache, persistentDataPath/SPFiles, where the app counts and clears its files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace cn.easyar.veldetor.plugin
{
    public static class UIPlugin
    {
        /// <summary>Every call Unity made, as printed ("method(arg, ...)"), oldest first.</summary>
        public static readonly List<string> Calls = new List<string>();

        // ---- tracking ----

        public static void arTargetFound() { Call("arTargetFound"); }
        public static void arTargetFoundMeta(string ieID) { Call("arTargetFoundMeta", ieID); }
        public static void arTargetLost() { Call("arTargetLost"); }
        public static void arTargetLostMeta(string ieID) { Call("arTargetLostMeta", ieID); }
        public static void arTargetLostEnableUntrackingMode() { Call("arTargetLostEnableUntrackingMode"); }
        public static void arTargetLostEnableUntrackingModeMeta(string ieID) { Call("arTargetLostEnableUntrackingModeMeta", ieID); }

        // ---- input, messages, other apps ----

        public static void sharePhotoDone() { Call("sharePhotoDone"); }
        public static void backKeyPressed() { Call("backKeyPressed"); }
        public static void backspaceKeyPressed() { Call("backspaceKeyPressed"); }
        public static void numberKeyPressed(string number) { Call("numberKeyPressed", number); }
        public static void showMessage(string message) { Call("showMessage", message); }
        public static void productVerifyStateChanged(string state, string info) { Call("productVerifyStateChanged", state, info); }
        public static void CaptureFailed(string msgCode) { Call("CaptureFailed", msgCode); }
        public static void openInAppBrowser(string url) { Call("openInAppBrowser", url); }
        public static void openOtherApp(string url, string downloadURL) { Call("openOtherApp", url, downloadURL); }
        public static void dialPhoneNumber(string phoneNumber) { Call("dialPhoneNumber", phoneNumber); }
        public static void hideNativeUI() { Call("hideNativeUI"); }
        public static void showNativeUI() { Call("showNativeUI"); }
        public static void enterBarCodeScanMode() { Call("enterBarCodeScanMode"); }
        public static void presentAlbum() { Call("presentAlbum"); }
        public static void savePhotoInformation(string path, string width, string height, string arName, string ieId, string meta) { Call("savePhotoInformation", path, width, height, arName, ieId, meta); }
        public static void saveInviteNumber(string inviteNum, string arName) { Call("saveInviteNumber", inviteNum, arName); }
        public static void showBundlePrompt(string tag, string ieID, string message) { Call("showBundlePrompt", tag, ieID, message); }
        public static void bundleShare(string tag, string title, string content, string thumbUrl, string message) { Call("bundleShare", tag, title, content, thumbUrl, message); }
        public static void curCameraDeviceType(string type) { Call("curCameraDeviceType", type); }
        public static void cameraDeviceStartStatus(bool isSuccessed) { Call("cameraDeviceStartStatus", isSuccessed); }
        public static void showCacheSize(string cacheSize) { Call("showCacheSize", cacheSize); }
        public static void eventClick(string eventID, string label, string attributes, string counter, string accumulation) { Call("eventClick", eventID, label, attributes, counter, accumulation); }
        public static void eventDuration(string eventID, string label, string attributes, string primaryKey, string timestamp, string durations) { Call("eventDuration", eventID, label, attributes, primaryKey, timestamp, durations); }
        public static void startNetworkStateJudgment() { Call("startNetworkStateJudgment"); }
        public static void updateNetworkStateJudgment() { Call("updateNetworkStateJudgment"); }
        public static void stopNetworkStateJudgment() { Call("stopNetworkStateJudgment"); }
        public static void unityDownLoadProgressCallBack(string ieID, string progress) { Call("unityDownLoadProgressCallBack", ieID, progress); }
        public static void unityDownLoadCompletedCallBack(string ieID, string isSuccessed) { Call("unityDownLoadCompletedCallBack", ieID, isSuccessed); }
        public static void unityBuildCompletedCallBack(string ieID, string isSuccessed) { Call("unityBuildCompletedCallBack", ieID, isSuccessed); }
        public static void unityPlayerLoaded() { Call("unityPlayerLoaded"); }

        // ---- getters: from environment settings ----

        /// <summary>NATIVE_CPU_CORES, else the processor count.</summary>
        public static int getCPUCores()
        {
            Call("getCPUCores");
            return SettingInt("NATIVE_CPU_CORES", Environment.ProcessorCount);
        }

        /// <summary>NATIVE_CPU_MAX_FREQ (kHz), else 0 (unknown).</summary>
        public static int getCPUMaxFreq()
        {
            Call("getCPUMaxFreq");
            return SettingInt("NATIVE_CPU_MAX_FREQ", 0);
        }

        public static string getPhoneModel()
        {
            Call("getPhoneModel");
            return Setting("NATIVE_PHONE_MODEL", "StandIn");
        }

        public static string getVersionName()
        {
            Call("getVersionName");
            return Setting("NATIVE_VERSION_NAME", "1.0.0");
        }

        public static string getVersionCode()
        {
            Call("getVersionCode");
            return Setting("NATIVE_VERSION_CODE", "1");
        }

        /// <summary>NATIVE_CHANNEL, else empty (the product channel).</summary>
        public static string getChannelName()
        {
            Call("getChannelName");
            return Setting("NATIVE_CHANNEL", string.Empty);
        }

        public static string getDeviceId()
        {
            Call("getDeviceId");
            return Setting("NATIVE_DEVICE_ID", "0000000000000000");
        }

        /// <summary>No translations here: the text of a key is the key.</summary>
        public static string getLocalText(string key)
        {
            Call("getLocalText", key);
            return key;
        }

        /// <summary>A new file path for a screen recording, under persistentDataPath/ScreenRecords.</summary>
        public static string getScreenRecordPath(string msg)
        {
            Call("getScreenRecordPath", msg);
            string dir = Path.Combine(Application.persistentDataPath, "ScreenRecords");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "record_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".mp4");
        }

        // ---- files of an ie, as Unity reports them ----

        private static readonly Dictionary<string, string> s_IeFiles = new Dictionary<string, string>();

        public static void nativeUpdataIeIdFiles(string ieID, string fileJson)
        {
            Call("nativeUpdataIeIdFiles", ieID, fileJson);
            lock (s_IeFiles)
            {
                s_IeFiles[ieID ?? string.Empty] = fileJson;
            }
        }

        /// <summary>The file list last given for the ie, else an empty JSON array.</summary>
        public static string nativeGetIeIdFilesArrayWithIeId(string ieID)
        {
            Call("nativeGetIeIdFilesArrayWithIeId", ieID);
            lock (s_IeFiles)
            {
                string json;
                return s_IeFiles.TryGetValue(ieID ?? string.Empty, out json) ? json : "[]";
            }
        }

        public static void unityUsingFileAdd(string fileID) { Call("unityUsingFileAdd", fileID); }
        public static void unityUsingFileDel(string fileID) { Call("unityUsingFileDel", fileID); }

        // ---- the file downloader ----
        // A file is kept where the app's LocalFileManager lays its files out: SPFiles/LocalTarget
        // (datasets) or SPFiles/ResourceFile (the rest), then <type><id>/<fileName>,
        // the type shortened to MDataset/EDataset for metaio/easyar datasets; "<path>.part" while
        // it downloads.
        // State of a file id: "1" downloading, "0" on disk, "-1" neither (also after a failure).

        private class Download
        {
            public string Path;
            public long Total;
            public long Received;
            public bool Running;
        }

        private static readonly Dictionary<string, Download> s_Downloads = new Dictionary<string, Download>();
        private static readonly object s_ClientLock = new object();
        private static HttpClient s_Client;
        private static string s_ClientProxy;

        /// <summary>
        /// Starts downloading the file described by json ({"id","url","fileName","size",...}) in the
        /// background, unless it is on disk or already downloading.
        /// </summary>
        public static void startDownloadFile(string json)
        {
            Call("startDownloadFile", json);
            string id, url, fileName, type;
            long size;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    JsonElement root = document.RootElement;
                    id = Field(root, "id");
                    url = Field(root, "url");
                    fileName = Field(root, "fileName");
                    type = Field(root, "type");
                    long.TryParse(Field(root, "size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out size);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[native] bad download request: " + e.Message);
                return;
            }
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("[native] download request without id or url: " + json);
                return;
            }

            Uri uri;
            if (string.IsNullOrEmpty(fileName) && Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                fileName = System.IO.Path.GetFileName(uri.AbsolutePath);
            }
            string path = System.IO.Path.Combine(IdDirectory(type, id), SafeName(string.IsNullOrEmpty(fileName) ? id : fileName));

            Download download;
            lock (s_Downloads)
            {
                if (s_Downloads.TryGetValue(id, out download) && download.Running)
                {
                    return;
                }
                download = new Download { Path = path, Total = size };
                s_Downloads[id] = download;
                if (File.Exists(path))
                {
                    return;
                }
                download.Running = true;
            }
            Task.Run(() => Fetch(url, download));
        }

        public static string searchFileState(string fileID)
        {
            Call("searchFileState", fileID);
            lock (s_Downloads)
            {
                Download download;
                if (fileID != null && s_Downloads.TryGetValue(fileID, out download) && download.Running)
                {
                    return "1";
                }
            }
            string path = KnownPath(fileID);
            return path != null && File.Exists(path) ? "0" : "-1";
        }

        /// <summary>The fraction downloaded, 0..1, as text.</summary>
        public static string getFileDownloadProgress(string fileID)
        {
            Call("getFileDownloadProgress", fileID);
            float progress = 0f;
            lock (s_Downloads)
            {
                Download download;
                if (fileID != null && s_Downloads.TryGetValue(fileID, out download) && download.Running)
                {
                    progress = download.Total > 0 ? Math.Min(1f, (float)download.Received / download.Total) : 0f;
                    return progress.ToString(CultureInfo.InvariantCulture);
                }
            }
            string path = KnownPath(fileID);
            progress = path != null && File.Exists(path) ? 1f : 0f;
            return progress.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The absolute path of the file (where it is or will be); empty when unknown.</summary>
        public static string getFilePath(string fileID)
        {
            Call("getFilePath", fileID);
            return KnownPath(fileID) ?? string.Empty;
        }

        private static void Fetch(string url, Download download)
        {
            string partPath = download.Path + ".part";
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(download.Path));
                using (HttpResponseMessage response = Client().GetAsync(url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    long? length = response.Content.Headers.ContentLength;
                    if (length.HasValue && length.Value > 0)
                    {
                        Interlocked.Exchange(ref download.Total, length.Value);
                    }
                    using (Stream input = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    using (FileStream output = File.Create(partPath))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            Interlocked.Add(ref download.Received, read);
                        }
                    }
                }
                File.Move(partPath, download.Path, true);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[native] download failed: " + url + " : " + e.Message);
                try
                {
                    File.Delete(partPath);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                lock (s_Downloads)
                {
                    download.Running = false;
                }
            }
        }

        // The path of a file id: from its download request, else a finished file found on disk.
        private static string KnownPath(string fileID)
        {
            if (string.IsNullOrEmpty(fileID))
            {
                return null;
            }
            lock (s_Downloads)
            {
                Download download;
                if (s_Downloads.TryGetValue(fileID, out download))
                {
                    return download.Path;
                }
            }
            foreach (string type in s_FileTypes)
            {
                string dir = IdDirectory(type, fileID);
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        if (!file.EndsWith(".part", StringComparison.Ordinal))
                        {
                            return file;
                        }
                    }
                }
            }
            return null;
        }

        private static readonly string[] s_FileTypes = { "dataset", "metaioDataset", "easyarDataset", "video", "model3d", "assetBundle", "image", "audio", "text", "button", "unknown" };

        private static string IdDirectory(string type, string id)
        {
            type = string.IsNullOrEmpty(type) ? "unknown" : type;
            bool dataset = type.EndsWith("dataset", StringComparison.OrdinalIgnoreCase);
            string shortType = string.Equals(type, "metaioDataset", StringComparison.OrdinalIgnoreCase) ? "MDataset"
                : string.Equals(type, "easyarDataset", StringComparison.OrdinalIgnoreCase) ? "EDataset" : type;
            return System.IO.Path.Combine(Application.persistentDataPath, "SPFiles", dataset ? "LocalTarget" : "ResourceFile", SafeName(shortType + id));
        }

        private static string SafeName(string name)
        {
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '\\')
                {
                    chars[i] = '_';
                }
            }
            string safe = new string(chars);
            return safe == "." || safe == ".." || safe.Length == 0 ? "_" + safe : safe;
        }

        private static string Field(JsonElement root, string name)
        {
            JsonElement value;
            if (!root.TryGetProperty(name, out value))
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ValueKind == JsonValueKind.Null ? null : value.GetRawText();
        }

        // One client per proxy setting (http_proxy, else HTTP_PROXY).
        private static HttpClient Client()
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy))
            {
                proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
            }
            if (string.IsNullOrEmpty(proxy))
            {
                proxy = null;
            }
            lock (s_ClientLock)
            {
                if (s_Client == null || s_ClientProxy != proxy)
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    if (proxy != null)
                    {
                        handler.Proxy = new WebProxy(proxy);
                        handler.UseProxy = true;
                    }
                    s_Client = new HttpClient(handler);
                    s_ClientProxy = proxy;
                }
                return s_Client;
            }
        }

        // ---- settings and the call log ----

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return value ?? fallback;
        }

        private static int SettingInt(string name, int fallback)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static void Call(string method, params object[] args)
        {
            string[] texts = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                texts[i] = Convert.ToString(args[i], CultureInfo.InvariantCulture);
            }
            string line = method + "(" + string.Join(", ", texts) + ")";
            lock (Calls)
            {
                Calls.Add(line);
                Console.Out.WriteLine("native: " + line);
                Console.Out.Flush();
            }
        }
    }
}
