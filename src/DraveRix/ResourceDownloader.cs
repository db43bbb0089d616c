/*
 * Collects resource groups, works out which of their files are missing on the device, requests
 * those from the download manager and tracks size-weighted progress and overall state. AddResource
 * builds up a group list that persists. Each Download call resets all per-run state, expands asset
 * bundle groups with the groups their config lists, picks one resource key per group type,
 * registers each file once by ID and queues the ones not yet present. The finish and progress
 * handlers then update the queue and per-file progress, from which DownloadStatus and
 * DownloadProgress are read.
 */
using DraveRix.MiniJSON;

using ZenbeRio;

using System;
using System.Collections.Generic;

using UnityEngine;


namespace DraveRix
{
    //------------------------------

    /// <summary>
    /// Resource download state.
    /// </summary>
    public enum ResourceDownloadState
    {
        Downloading,     // All resource is downloading.
        DownloadFailed,  // Download failed.
        SaveFailed,      // Save to device failed.
        AllDone          // All done.
    };

    /// <summary>
    /// Resource downloader.
    /// </summary>
    public class ResourceDownloader
    {
        /// <summary>
        /// Per-file record keyed by file ID; Size and Progress feed DownloadProgress, which reads
        /// Progress as a fraction of Size, and files already present get 1.
        /// </summary>
        public class FileInfoByID
        {
            public ResourceType Type;
            public Int32        Size;
            public Single       Progress;
            public Boolean      IsUpdate;
        }

        #region Fields

        /// <summary>
        /// Persists across Download calls; the other collections below are cleared at the start of
        /// each call.
        /// </summary>
        private List<ResourceGroup_Ver0_0_1>                   m_ResourceList    = new List<ResourceGroup_Ver0_0_1>();
        /// <summary>
        /// Files still awaiting a finish result; DownloadStatus reports Downloading while any
        /// remain.
        /// </summary>
        private List<RemoteFileInfo_Ver0_0_1>                  m_DownloadList    = new List<RemoteFileInfo_Ver0_0_1>();
        private List<String>                                   m_FilesList       = new List<String>();
        /// <summary>
        /// Local path of each registered file mapped to its last checked state; m_FilesList keeps
        /// the same paths in order.
        /// </summary>
        private Dictionary<String, FileState>                  m_FilesDic        = new Dictionary<String, FileState>();
        /// <summary>
        /// File IDs in registration order, each with its record in m_FilesInfo.
        /// </summary>
        private List<String>                                   m_FilesIDList     = new List<String>();
        private Dictionary<String, FileInfoByID>               m_FilesInfo       = new Dictionary<String, FileInfoByID>();
        /// <summary>
        /// Every finish result received this run, in arrival order.
        /// </summary>
        private List<DownloadManager.DownloadFinishArgs>       m_DownLoadResults = new List<DownloadManager.DownloadFinishArgs>();

        #endregion // Fields

        #region Public API

        public ResourceDownloadState DownloadStatus
        {
            get
            {
                // Failures are examined only once the queue is empty: one NetworkError or
                // FailInCheckout result makes the whole run failed, and any other result counts as
                // done. SaveFailed is never returned here.
                if (m_DownloadList.Count != 0)
                {
                    return ResourceDownloadState.Downloading;
                }
                foreach (var result in m_DownLoadResults)
                {
                    switch (result.Result)
                    {
                        case DownloadResult.Success:
                            break;                            
                        case DownloadResult.NetworkError:                   
                        case DownloadResult.FailInCheckout:                 
                            return ResourceDownloadState.DownloadFailed;                
                    }
                }
                return ResourceDownloadState.AllDone;
            }
        }

        /// <summary>
        /// Get downloading progress.
        /// </summary>
        public Int32 DownloadProgress
        {
            get
            {
                var curSize = 0;
                for(var i = 0; i < m_FilesIDList.Count; i++)
                {
                    // Each file's share is truncated separately: sizes 1000 and 3000 at progress
                    // 1.0 and 0.5 give 1000 + 1500 = 2500 of 4000, so the result is 62.
                    curSize += (Int32)(m_FilesInfo[m_FilesIDList[i]].Size * m_FilesInfo[m_FilesIDList[i]].Progress);
                }

                // Integer percent of TotalSize. With no size to weigh (before Download, no files,
                // or only zero-sized ones) it is 0, as the division would give NaN or infinity.
                if (TotalSize == 0)
                {
                    return 0;
                }
                return (Int32)((Single)curSize / TotalSize * 100.0f);       
            }
        }

        /// <summary>
        /// Get total size.
        /// </summary>
        public Int32 TotalSize { get; private set; }

        /// <summary>
        /// Add resource to download list.
        /// </summary>
        public void AddResource(ResourceGroup_Ver0_0_1 resourceGroup)
        {
            // Groups are unique by ID; a later group with an ID already listed is ignored, keeping
            // the first.
            if (m_ResourceList.FindIndex((resGroup) => { return resGroup.ID == resourceGroup.ID; }) != -1)
            {
                return;
            }
            m_ResourceList.Add(resourceGroup);
        }

        /// <summary>
        /// Download resource from download list.
        /// </summary>
        public void Download()
        {
            // Starting over on each call means progress, totals and results cover only this run,
            // while the group list keeps growing across calls.
            m_DownloadList.Clear();
            m_FilesDic.Clear();
            m_FilesList.Clear();
            m_FilesIDList.Clear();
            m_FilesInfo.Clear();
            m_DownLoadResults.Clear();

            TotalSize = 0;

            // Filter AssetBundle depedencys 
            var depedencysResList = new List<ResourceGroup_Ver0_0_1>();
            foreach(var resGroup in m_ResourceList)
            {
                if (resGroup.Type != ResourceType.AssetBundle)
                    continue;                

                var abConfigList = resGroup.GetResourceInfo(Utils.GetAssetBundlePlatformKey()).Config;   
                if (abConfigList == null)
                    continue;

                // Each config entry is parsed as an asset bundle config, and every group listed in
                // its resource info becomes a download candidate.
                foreach (var config in abConfigList as List<object>)
                {
                    var resConfig = new SPPABConfig();
                    resConfig.Parse(config as Dictionary<string, object>);
                    foreach (var resInfo in resConfig.ResourceInfoDict.Values)
                    {
                        foreach (var res in resInfo.Resources)
                        {
                            depedencysResList.Add(res);
                        }
                    }
                }
            }
            // Added after the loop because adding to m_ResourceList while iterating it would
            // throw. The added groups are not scanned for their own config in this call, but the
            // loop below runs over the whole list, so their files are still fetched.
            foreach (var res in depedencysResList)
            {
                AddResource(res);
            }

            foreach (var resGroup in m_ResourceList)
            {                
                // Each type maps to one resource key within the group, and isDataSet picks the
                // data set path over the general resource path for its files; Unknown, Text and
                // any other type are skipped.
                var resKey      = string.Empty;
                var isDataSet   = true;
                switch(resGroup.Type)
                {
                    case ResourceType.Unknown:
                        continue;

                    case ResourceType.DataSet:
                        resKey = "dataset";
                        isDataSet = true;
                        break;

                    case ResourceType.MetaioDataSet:
                        resKey = "metaioDataset";
                        isDataSet = true;
                        break;

                    case ResourceType.EasyARDataSet:
                        resKey = "easyarDataset";
                        isDataSet = true;
                        break;

                    case ResourceType.Video:
                        resKey = OptimalVideoResPicker.LowOrHigh();
                        ResourceInfo_Ver0_0_1 resTmp;
                        // If no entry exists for the preferred quality, the first other
                        // video-typed key is used, skipping "origin". If none is found, the group
                        // has no video to fetch and is skipped.
                        if ((resTmp = resGroup.GetResourceInfo(resKey)) == null)
                        {
                            resKey = null;
                            foreach(string key in resGroup.GetAllResourceKeys())
                            {
                                if (key == "origin")
                                {
                                    continue;
                                }
                                resTmp = resGroup.GetResourceInfo(key);
                                if (resTmp.Type == ResourceType.Video)
                                {
                                    resKey = key;
                                    break;
                                }
                            }                          
                        }
                        if (resKey == null)
                        {
                            continue;
                        }
                        isDataSet = false;
                        break;

                    case ResourceType.Model3D:
                        resKey = "sixzip";
                        isDataSet = false;
                        break;

                    case ResourceType.AssetBundle:
                        resKey = Utils.GetAssetBundlePlatformKey();
                        isDataSet = false;
                        break;

                    case ResourceType.Image:
                        resKey = "template";
                        isDataSet = false;
                        break;

                    case ResourceType.Audio:
                        // The same key the audio node plays: highRes, else lowRes.
                        resKey = resGroup.GetResourceInfo("highRes") != null ? "highRes" : "lowRes";
                        isDataSet = false;
                        break;

                    case ResourceType.Text:
                        continue;

                    default:
                        continue;
                }

                // Only the chosen key's files are fetched; other qualities or platforms in the
                // same group are left alone.
                var requiredFiles = resGroup.GetResourceInfo(resKey).Files;
                foreach (var requestedFile in requiredFiles)
                {
                    var key = isDataSet ? LocalFileManager.GetDataSetPath(requestedFile) : LocalFileManager.GetResourcePath(requestedFile);
                    // Files are unique by ID across all groups: the first group to list an ID sets
                    // its type and size.
                    if (m_FilesInfo.ContainsKey(requestedFile.ID))
                    {
                        continue;
                    }

                    // An empty path is never registered, and a path shared by several IDs is
                    // registered once, but each ID still counts below.
                    if (!String.IsNullOrEmpty(key) && !m_FilesList.Contains(key))
                    {
                        m_FilesList.Add(key);
                        m_FilesDic.Add(key, LocalFileManager.CheckFileStatus(key));
                    }

                    if (m_FilesDic.ContainsKey(key))
                    {
                        m_FilesDic[key] = LocalFileManager.CheckFileStatus(key);
                    }
                    m_FilesIDList.Add(requestedFile.ID);
                    // Progress starts at 0, and IsUpdate is copied from the native file's
                    // need-update flag.
                    m_FilesInfo.Add(requestedFile.ID, new FileInfoByID() { Type = resGroup.Type, Size = requestedFile.Size, IsUpdate = requestedFile.NativeFile.IsNeedUpdate });

                    // TotalSize includes files already on the device, which count as fully
                    // progressed, so a run with half the bytes present starts at 50.
                    TotalSize += requestedFile.Size;
                    // A file still being saved counts as complete and is not requested again; any
                    // other state queues the file once.
                    if (LocalFileManager.CheckFileStatus(key) == FileState.Exist || LocalFileManager.CheckFileStatus(key) == FileState.Saving)
                    {
                        m_FilesInfo[requestedFile.ID].Progress = 1.0f;
                    }
                    else
                    {
                        if (m_DownloadList.FindIndex((fileInfo) => { return fileInfo.ID == requestedFile.ID; }) == -1)
                        {
                            m_DownloadList.Add(requestedFile);
                        }
                    }
                }
            }            

            // Requests go out only after the queue is complete, and each finish result removes its
            // file from it.
            foreach (var fileInfo in m_DownloadList)
            {
                DownloadManager.Instance.RequestDownload(this, fileInfo, ResourceFinishHandler, ProgressHandler);
            }
        }

        #endregion // Public API

        #region Private Methods

        private void ResourceFinishHandler(DownloadManager.DownloadFinishArgs args)
        {
            // Recorded first so DownloadStatus can see failures once the queue empties.
            m_DownLoadResults.Add(args);
            switch (args.Result)
            {
                case DownloadResult.Success:
                    if (Config.EnableDebugLog())
                    {
                        Debug.Log("[Unity] Download success : " + args.FileInfo.URL);
                    }
                    var path = String.Empty;                    
                    path = args.FileInfo.NativeFile.FilePath;
                    break;

                case DownloadResult.NetworkError:
                    if (Config.EnableDebugError())
                    {
                        Debug.Log("[Unity] Download network error : " + args.FileInfo.URL);
                    }
                    // The user gets a message for each failed file, so several failures show
                    // several messages.
                    NativeUIPlugin.ShowMessage(UIMessage.DownloadResNetworkDown);
                    break;

                case DownloadResult.FailInCheckout:
                    if (Config.EnableDebugError())
                    {
                        Debug.Log("[Unity] Download fail in checkout : " + args.FileInfo.URL);
                    }
                    NativeUIPlugin.ShowMessage(UIMessage.DownloadResFailedInCheckout);
                    break;
            }

            // Removal is by URL, as DownloadManager joins the requests for one URL and answers
            // them all with the first requester's file. A result for a file that is not in the
            // list leaves the list unchanged.
            var index = m_DownloadList.FindIndex((fileInfo) => { return fileInfo.URL == args.FileInfo.URL; });
            if (index >= 0 && index < m_DownloadList.Count)
            {
                m_DownloadList.RemoveAt(m_DownloadList.FindIndex((fileInfo) => { return fileInfo.URL == args.FileInfo.URL; }));                
            }
        }
        
        private void ProgressHandler(DownloadManager.DownloadProgressArgs args)
        {            
            // The progress is for a URL, possibly under another requester's file ID: it goes to
            // this run's file of that URL.
            var file = m_DownloadList.Find((fileInfo) => { return fileInfo.URL == args.FileInfo.URL; });
            if (file != null)
            {
                // The finish handler leaves Progress as it is, so a finished file keeps the last
                // value reported here.
                m_FilesInfo[file.ID].Progress = args.Progress;
            }
        }

        #endregion // Private Methods
    }
}
