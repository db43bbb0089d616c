/*
 * Wraps one natively managed file, identified by FileID and described by FileJson, and forwards
 * each operation to NativeUIPlugin. Path and state are not stored. Each read of FilePath or
 * FileStatus makes a fresh Java call, so values can change between reads and each read costs a
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DraveRix
{
    /// <summary>
    /// 原生文件管理
    /// </summary>
    public class SPNativeFileManager
    {
        public string FileID{ get; private set;}
        public string FileJson{ get; private set;}
        public string FilePath{ get { return NativeUIPlugin.GetFilePath(FileID);}}
        public NativeFileState FileStatus { get { return GetFileState();}}

        public bool IsNeedUpdate = false;
        private static Dictionary<string, int> hm;

        public SPNativeFileManager(string fileID, string fileJson)
        {
            FileID = fileID;
            FileJson = fileJson;
        }

        NativeFileState GetFileState()
        {
            // Maps the native state text: "-1" gives none, "0" exist, "1" dwonloading. Any other
            // text, including null from a failed call, also gives none.
            string state = NativeUIPlugin.SearchFileState(FileID);
            switch (state)
            {
                case "-1":
                    return NativeFileState.none;
                case "0":
                    return NativeFileState.exist;
                case "1":
                    return NativeFileState.dwonloading;
                default:
                    return NativeFileState.none;
            }
        }

        public void StartDownloadFile()
        {
            // Starting a download sends the whole FileJson, not just FileID.
            NativeUIPlugin.StartDownloadFile(FileJson);
        }

        /// <summary>
        /// 文件下载进度
        /// </summary>
        /// <returns>The file download progress.</returns>
        public string GetFileDownloadProgress()
        {
            return NativeUIPlugin.GetFileDownloadProgress(FileID);
        }

        public void UnityUseThisFile()
        {
            NativeUIPlugin.UnityUsingFileAdd(FileID);
        }

        public void UnityNotUseThisFile()
        {
            NativeUIPlugin.UnityUsingFileDel(FileID);
        }

        public enum NativeFileState
        {
            none,
            exist,
            dwonloading
        }
    }

}
