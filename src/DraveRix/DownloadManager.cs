/*
 * Queues file downloads requested by URL and reports their progress and outcome to the callers
 * registered for each URL. RequestDownload files each request under its URL in m_DownloadTasks and
 * puts the file on one of two queues: data sets in arrival order, other resources newest first.
 * Two coroutines started in Awake drain those queues one file at a time each, so a data set and a
 * resource can download at the same time. NativeFileDownloading drives the native file's state
 * until the file exists, verifies it against a hash and then MD5, calls the finish callbacks and
 * drops the URL's entry so a later request starts afresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    public class DownloadManager : MonoBehaviour
    {
        /// <summary>
        /// Attempt budget for both download paths: the native path gives up on the sixth time it
        /// finds the file idle, and the WWW path gives up after its fifth failed request.
        /// </summary>
        private const int Download_Retry_Times = 5;

        private static DownloadManager s_Instance;
        /// <summary>
        /// Returns the instance that last ran Awake; before that it returns null, and an error is
        /// logged if debug errors are enabled.
        /// </summary>
        public static DownloadManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    if (Config.EnableDebugError()) { Debug.LogError("[Unity] Can't found DownloadManager"); }
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// One caller's interest in a URL; several callers can share a URL and are told apart by
        /// Sender reference.
        /// </summary>
        private class DownloadTask
        {
            public object Sender;
            public Action<DownloadFinishArgs> FinishCallback;
            public Action<DownloadProgressArgs> ProgressCallback;
        }

        public class DownloadProgressArgs
        {
            public RemoteFileInfo_Ver0_0_1 FileInfo;
            public float Progress;
        }

        public class DownloadFinishArgs
        {
            public RemoteFileInfo_Ver0_0_1 FileInfo;
            public byte[] Data;
            public DownloadResult Result;
        }

        /// <summary>
        /// Callers per URL. An entry lives from the first request until that URL's download
        /// finishes or fails, and the running download reads the list live, so callers added
        /// mid-download still get callbacks.
        /// </summary>
        private Dictionary<string, List<DownloadTask>> m_DownloadTasks = new Dictionary<string, List<DownloadTask>>();

        /// <summary>
        /// Data-set queue, served from the front in request order.
        /// </summary>
        private List<RemoteFileInfo_Ver0_0_1> m_DownloadDataSetOrderList = new List<RemoteFileInfo_Ver0_0_1>();
        /// <summary>
        /// Resource queue; the front is served next, and new requests are inserted there, so the
        /// newest request runs first.
        /// </summary>
        private List<RemoteFileInfo_Ver0_0_1> m_DownloadResourceOrderList = new List<RemoteFileInfo_Ver0_0_1>();
        /// <summary>
        /// URL of the resource now being fetched, or empty when idle; RequestDownload uses it to
        /// leave the in-flight file alone.
        /// </summary>
        private string m_CurDownload;

        /// <summary>
        /// Sets the singleton and starts both queue workers, each an endless loop.
        /// </summary>
        void Awake()
        {
            s_Instance = this;

            StartCoroutine(DownloadDataSet());
            StartCoroutine(DownloadResource());
        }


        /// <summary>
        /// Registers a caller for a file and schedules the file if its URL is not yet known. A
        /// sender already registered for the URL keeps its first callbacks, and the new ones are
        /// ignored.
        /// </summary>
        public void RequestDownload(object sender, RemoteFileInfo_Ver0_0_1 fileInfo, Action<DownloadFinishArgs> finishCallback, Action<DownloadProgressArgs> progressCallback)
        {
            if (m_DownloadTasks.ContainsKey(fileInfo.URL))
            {
                bool isNewSender = true;
                for (int i = 0; i < m_DownloadTasks[fileInfo.URL].Count; ++i)
                {
                    if (m_DownloadTasks[fileInfo.URL][i].Sender == sender) { isNewSender = false; break; }
                }
                if (isNewSender)
                {
                    DownloadTask dt = new DownloadTask();
                    dt.Sender = sender;
                    dt.FinishCallback = finishCallback;
                    dt.ProgressCallback = progressCallback;
                    m_DownloadTasks[fileInfo.URL].Add(dt);
                }

                // Moves a queued resource to the front when it is asked for again. Example: the
                // queue [A, B, C] and a second request for C give index 2, so the queue becomes
                // [C, A, B]. Index 0 needs no move, -1 means it is not queued, and the in-flight
                // URL and data sets are not moved.
                if (fileInfo.URL != m_CurDownload && fileInfo.Type != ResourceType.DataSet && fileInfo.Type != ResourceType.MetaioDataSet)
                {
                    int findIndex = m_DownloadResourceOrderList.FindIndex(0, m_DownloadResourceOrderList.Count, (file) => { return file.URL == fileInfo.URL; });
                    if (findIndex != 0 && findIndex != -1)
                    {
                        m_DownloadResourceOrderList.RemoveAt(findIndex);
                        // The entry put back is the fileInfo passed now, not the one queued
                        // earlier.
                        m_DownloadResourceOrderList.Insert(0, fileInfo);
                    }
                }
            }
            else
            {
                DownloadTask dt = new DownloadTask();
                dt.Sender = sender;
                dt.FinishCallback = finishCallback;
                dt.ProgressCallback = progressCallback;
                List<DownloadTask> tasks = new List<DownloadTask>();
                tasks.Add(dt);
                m_DownloadTasks.Add(fileInfo.URL, tasks);

                // Non-data-set types jump the queue; the two data-set types wait their turn at the
                // back of theirs.
                if (fileInfo.Type != ResourceType.DataSet && fileInfo.Type != ResourceType.MetaioDataSet)
                {
                    m_DownloadResourceOrderList.Insert(0, fileInfo);
                }
                else
                {
                    m_DownloadDataSetOrderList.Add(fileInfo);
                }
            }
        }

        /// <summary>
        /// Starts a native download at once, outside both queues. The URL needs an entry from
        /// RequestDownload first, because NativeFileDownloading looks it up by key and throws
        /// otherwise.
        /// </summary>
        public void StartDownloadSPFile(RemoteFileInfo_Ver0_0_1 fileInfo)
        {
            StartCoroutine(NativeFileDownloading(fileInfo));
        }

        /// <summary>
        /// Serves data sets one at a time: it checks every frame while the queue is empty and waits
        /// for each download coroutine to end before taking the next.
        /// </summary>
        IEnumerator DownloadDataSet()
        {
            while (true)
            {
                if (m_DownloadDataSetOrderList.Count == 0)
                {
                    yield return 0;
                    continue;
                }

                RemoteFileInfo_Ver0_0_1 fileInfo = m_DownloadDataSetOrderList[0];
                m_DownloadDataSetOrderList.RemoveAt(0);
                yield return StartCoroutine(NativeFileDownloading(fileInfo));
            }
        }

        IEnumerator DownloadResource()
        {
            while (true)
            {
                if (m_DownloadResourceOrderList.Count == 0)
                {
                    yield return 0;
                    continue;
                }
                // Set before the file leaves the queue so RequestDownload treats it as in flight,
                // and cleared once the download coroutine ends.
                m_CurDownload = m_DownloadResourceOrderList[0].URL;
                RemoteFileInfo_Ver0_0_1 fileInfo = m_DownloadResourceOrderList[0];
                m_DownloadResourceOrderList.RemoveAt(0);
                yield return StartCoroutine(NativeFileDownloading(fileInfo));
                m_CurDownload = string.Empty;
            }
        }

        /// <summary>
        /// Polls the native file every frame until it exists, then verifies it and reports.
        /// isDownloading is -1 before the first poll, 0 while waiting and 1 once the file exists; a
        /// state not listed in the switch leaves it unchanged, and polling goes on.
        /// </summary>
        IEnumerator NativeFileDownloading(RemoteFileInfo_Ver0_0_1 fileInfo)
        {
            int retry = Download_Retry_Times;
            yield return 0;

            // Same list object as the dictionary entry, so callers added later are included.
            List<DownloadTask> tasks = m_DownloadTasks[fileInfo.URL];

            DownloadProgressArgs progressArgs = new DownloadProgressArgs();
            progressArgs.FileInfo = fileInfo;

            int isDownloading = -1;
            DateTime startTime = DateTime.Now;
            while (isDownloading < 1)
            {
                switch (fileInfo.NativeFile.FileStatus)
                {
                    case SPNativeFileManager.NativeFileState.none:
                        // Each time the file is found idle, the download is started again and one
                        // attempt is used up. With 5 attempts, retry goes 4, 3, 2, 1, 0, and the
                        // sixth idle poll takes it to -1, which reports NetworkError to each
                        // caller with a Sender and removes the URL entry.
                        fileInfo.NativeFile.StartDownloadFile();

                        retry--;
                        if (retry < 0)
                        {
                            DownloadFinishArgs finishArgs = new DownloadFinishArgs();
                            finishArgs.FileInfo = fileInfo;
                            finishArgs.Result = DownloadResult.NetworkError;
                            for (int i = 0; i < tasks.Count; ++i)
                            {
                                if (tasks[i].Sender != null && tasks[i].FinishCallback != null)
                                {
                                    tasks[i].FinishCallback(finishArgs);
                                }
                            }
                            m_DownloadTasks.Remove(fileInfo.URL);
                            yield break;
                        }
                        isDownloading = 0;
                        break;
                    case SPNativeFileManager.NativeFileState.exist:
                        // The file exists: report full progress and leave the loop after this
                        // frame's callbacks.
                        progressArgs.Progress = 1f;
                        isDownloading = 1;
                        break;
                    case SPNativeFileManager.NativeFileState.dwonloading:
                        progressArgs.Progress = Convert.ToSingle(fileInfo.NativeFile.GetFileDownloadProgress());
                        isDownloading = 0;
                        break;
                }

                // Progress goes to every caller each frame, including the final 1. An exception
                // from a callback is logged and skips the remaining callbacks in that pass, but
                // polling continues.
                try
                {
                    for (int i = 0; i < tasks.Count; ++i)
                    {
                        if (tasks[i].ProgressCallback != null)
                        {
                            tasks[i].ProgressCallback(progressArgs);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[unity] convert string to float error : " + e);
                }

                yield return 0;
            }

            //check data
            bool checkDataRight = false;
            // The hash check runs first, and MD5 runs only if the hash does not match; a match on
            // either counts as success. Each check is awaited one frame at a time.
            if (!checkDataRight)
            {
                var check = LandeVik.DataCheck.CheckAsync(fileInfo.NativeFile.FilePath, fileInfo.Hash, LandeVik.DataCheck.CheckType.QiniuHash);
                while (!check.IsDone) { yield return 0; }
                checkDataRight = check.Result == LandeVik.DataCheck.CheckResult.Same;
            }
            if (!checkDataRight)
            {
                var check = LandeVik.DataCheck.CheckAsync(fileInfo.NativeFile.FilePath, fileInfo.MD5, LandeVik.DataCheck.CheckType.MD5);
                while (!check.IsDone) { yield return 0; }
                checkDataRight = check.Result == LandeVik.DataCheck.CheckResult.Same;
            }

            // Data stays null on this path, and the file is at fileInfo.NativeFile.FilePath. Only
            // callers with a non-null Sender get the finish callback.
            DownloadFinishArgs _finishArgs = new DownloadFinishArgs();
            _finishArgs.FileInfo = fileInfo;
            _finishArgs.Result = checkDataRight ? DownloadResult.Sucessful : DownloadResult.ResourceIncomplete;

            {
                for (int i = 0; i < tasks.Count; ++i)
                {
                    if (tasks[i].Sender != null && tasks[i].FinishCallback != null)
                    {
                        tasks[i].FinishCallback(_finishArgs);
                    }
                }
            }

            if (Config.EnableDebugLog())
            {
                // A tick is 100 ns, so Ticks * 0.0001 gives milliseconds: 2.5 s is 25,000,000
                // ticks and is logged as 2500.
                Debug.Log(string.Format("[Unity] Download finish : {0}\nCost time : {1}ms", fileInfo.URL, (DateTime.Now - startTime).Ticks * 0.0001f));
            }
            // Dropping the entry lets a later request for this URL register afresh and queue the
            // file again.
            m_DownloadTasks.Remove(fileInfo.URL);
        }

        /// <summary>
        /// Fetches the URL with WWW and passes the bytes in Data. The loop test decrements retry,
        /// so there are five requests: after a failure the body sees 4, 3, 2 or 1 and tries again,
        /// and on the fifth it sees 0 and reports NetworkError.
        /// </summary>
        IEnumerator OnDownloading(RemoteFileInfo_Ver0_0_1 fileInfo)
        {
            int retry = Download_Retry_Times;
            List<DownloadTask> tasks = m_DownloadTasks[fileInfo.URL];

            while (retry-- > 0)
            {
                DateTime startTime = DateTime.Now;

                WWW www = new WWW(fileInfo.URL);
                www.threadPriority = ThreadPriority.BelowNormal;

                DownloadProgressArgs progressArgs = new DownloadProgressArgs();
                progressArgs.FileInfo = fileInfo;
                while (!www.isDone)
                {
                    progressArgs.Progress = www.progress;
                    for (int i = 0; i < tasks.Count; ++i)
                    {
                        if (tasks[i].ProgressCallback != null)
                        {
                            tasks[i].ProgressCallback(progressArgs);
                        }
                    }
                    yield return 0;
                }
                if (Config.EnableDebugLog())
                {
                    Debug.Log(string.Format("[Unity] Download finish : {0}\nCost time : {1}ms", fileInfo.URL, (DateTime.Now - startTime).Ticks * 0.0001f));
                }

                // A null error means success: progress is pushed to 1, then the bytes are checked
                // the same way as on the native path.
                if (www.error == null)
                {
                    progressArgs.Progress = 1f;
                    for (int i = 0; i < tasks.Count; ++i)
                    {
                        if (tasks[i].ProgressCallback != null)
                        {
                            tasks[i].ProgressCallback(progressArgs);
                        }
                    }

                    //check data
                    bool checkDataRight = false;
                    if (!checkDataRight)
                    {
                        var check = LandeVik.DataCheck.CheckAsync(www.bytes, fileInfo.Hash, LandeVik.DataCheck.CheckType.QiniuHash);
                        while (!check.IsDone) { yield return 0; }
                        checkDataRight = check.Result == LandeVik.DataCheck.CheckResult.Same;
                    }
                    if (!checkDataRight)
                    {
                        var check = LandeVik.DataCheck.CheckAsync(www.bytes, fileInfo.MD5, LandeVik.DataCheck.CheckType.MD5);
                        while (!check.IsDone) { yield return 0; }
                        checkDataRight = check.Result == LandeVik.DataCheck.CheckResult.Same;
                    }

                    DownloadFinishArgs finishArgs = new DownloadFinishArgs();
                    finishArgs.FileInfo = fileInfo;
                    finishArgs.Data = www.bytes;
                    finishArgs.Result = checkDataRight ? DownloadResult.Sucessful : DownloadResult.ResourceIncomplete;

                    {
                        for (int i = 0; i < tasks.Count; ++i)
                        {
                            if (tasks[i].Sender != null && tasks[i].FinishCallback != null)
                            {
                                tasks[i].FinishCallback(finishArgs);
                            }
                        }
                    }

                    // Makes the next loop test fail (-1 > 0), so no further attempt is made.
                    retry = -1;
                }
                else
                {
                    // Attempts are left: dispose of this request and loop to a new one, skipping
                    // the dispose and frame wait below.
                    if (retry > 0) { www.Dispose(); continue; }

                    if (Config.EnableDebugError()) { Debug.LogError(www.error); }
                    DownloadFinishArgs finishArgs = new DownloadFinishArgs();
                    finishArgs.FileInfo = fileInfo;
                    finishArgs.Data = www.bytes;
                    finishArgs.Result = DownloadResult.NetworkError;
                    for (int i = 0; i < tasks.Count; ++i)
                    {
                        if (tasks[i].Sender != null && tasks[i].FinishCallback != null)
                        {
                            tasks[i].FinishCallback(finishArgs);
                        }
                    }
                }

                www.Dispose();
                yield return 0;
            }

            // Removes the URL entry after success or final failure.
            m_DownloadTasks.Remove(fileInfo.URL);
        }
    }
}
