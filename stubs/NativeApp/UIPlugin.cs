// Stand-in for the native Android app that embeds the Unity player: the Java class
// cn.easyar.veldetor.plugin.UIPlugin whose static methods Unity calls (through AndroidJavaClass).
// Each call prints "native: method(args)" on stdout and is kept in Calls. Getters answer from
// environment settings; the file downloader really downloads (through http_proxy when set) into
// the app's file cache, persistentDataPath/SPFiles, where the app counts and clears its files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

        public static string getVersionName()
        {
            Call("getVersionName");
            return Setting("NATIVE_VERSION_NAME", "1.0.0");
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
                s_IeFiles[ieID] = fileJson;
            }
        }

        /// <summary>The file list last given for the ie, else an empty JSON array.</summary>
        public static string nativeGetIeIdFilesArrayWithIeId(string ieID)
        {
            Call("nativeGetIeIdFilesArrayWithIeId", ieID);
            lock (s_IeFiles)
            {
                string json;
                return s_IeFiles.TryGetValue(ieID, out json) ? json : "[]";
            }
        }

        public static void unityUsingFileAdd(string fileID) { Call("unityUsingFileAdd", fileID); }
        public static void unityUsingFileDel(string fileID) { Call("unityUsingFileDel", fileID); }

        // ---- the file downloader ----
        // A file is kept where the app's LocalFileManager lays its files out: SPFiles/LocalTarget
        // (datasets) or SPFiles/ResourceFile (the rest), then <type><id>/<fileName>,
        // the type shortened to MDataset/EDataset for metaio/easyar datasets; "<path>.part" while
        // it downloads. Files are known by the download requests of this run: a file already on
        // disk is found when its download is asked for.
        // State of a file id: "1" downloading, "0" on disk, "-1" neither (also after a failure).

        private class Download
        {
            public string Path;
            public long Total;
            public long Received;
            public bool Running;
        }

        private static readonly Dictionary<string, Download> s_Downloads = new Dictionary<string, Download>();

        /// <summary>
        /// Starts downloading the file described by json (the web service's file entry: "id",
        /// "type", "url", "fileName", "size", ... as text) in the background, unless it is on disk
        /// or already downloading.
        /// </summary>
        public static void startDownloadFile(string json)
        {
            Call("startDownloadFile", json);
            string id, url, path;
            long size;
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                id = root.GetProperty("id").GetString();
                url = root.GetProperty("url").GetString();
                path = System.IO.Path.Combine(IdDirectory(root.GetProperty("type").GetString(), id), root.GetProperty("fileName").GetString());
                size = long.Parse(root.GetProperty("size").GetString(), CultureInfo.InvariantCulture);
            }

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
            Download download = Find(fileID);
            if (download == null)
            {
                return "-1";
            }
            lock (s_Downloads)
            {
                if (download.Running)
                {
                    return "1";
                }
            }
            return File.Exists(download.Path) ? "0" : "-1";
        }

        /// <summary>The fraction downloaded, 0..1, as text.</summary>
        public static string getFileDownloadProgress(string fileID)
        {
            Call("getFileDownloadProgress", fileID);
            Download download = Find(fileID);
            float progress = 0f;
            if (download != null && File.Exists(download.Path))
            {
                progress = 1f;
            }
            else if (download != null && download.Total > 0)
            {
                progress = Math.Min(1f, (float)Interlocked.Read(ref download.Received) / Interlocked.Read(ref download.Total));
            }
            return progress.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The absolute path of the file (where it is or will be); empty when unknown.</summary>
        public static string getFilePath(string fileID)
        {
            Call("getFilePath", fileID);
            Download download = Find(fileID);
            return download != null ? download.Path : string.Empty;
        }

        private static void Fetch(string url, Download download)
        {
            string partPath = download.Path + ".part";
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(download.Path));
                using (HttpResponseMessage response = WWW.Client().GetAsync(url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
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

        // The download asked for that file id in this run, or null.
        private static Download Find(string fileID)
        {
            lock (s_Downloads)
            {
                Download download;
                return s_Downloads.TryGetValue(fileID, out download) ? download : null;
            }
        }

        private static string IdDirectory(string type, string id)
        {
            bool dataset = type.EndsWith("dataset", StringComparison.OrdinalIgnoreCase);
            string shortType = type == "metaioDataset" ? "MDataset" : type == "easyarDataset" ? "EDataset" : type;
            return System.IO.Path.Combine(Application.persistentDataPath, "SPFiles", dataset ? "LocalTarget" : "ResourceFile", shortType + id);
        }

        // ---- settings and the call log ----

        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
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
