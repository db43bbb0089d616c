/*
 * Manages a file cache under the app's persistent data folder. It tracks a state per path (Exist,
 * Saving, Error), writes files on background threads, and can measure or wipe the cache. The
 * singleton is created lazily and builds its folder tree on first use, and each public method goes
 * through it. SaveFile claims a path by marking it Saving under a lock on the singleton, then
 * hands the bytes to a thread running SaveRunner, which takes the same lock to record Exist or
 * Error. CheckFileStatus reads that state and falls back to the disk only for unknown paths.
 */
using LitJson;
using LandeVik;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
namespace DraveRix
{
    public class LocalFileManager
    {
        public class FileInfoArgs
        {
            public string Path;
            public byte[] Data;
        }

        private const string SP_Root_Dir = "SPFiles";
        private const string Data_Set_Dir = "LocalTarget";
        private const string Resource_Dir = "ResourceFile";

        private string m_RootFullPath;
        private string m_DataSetPathRoot;
        private string m_ResourcePathRoot;

        /// <summary>
        /// This class writes only Exist, Saving and Error; a missing key means the state is not
        /// known yet.
        /// </summary>
        private Dictionary<string, FileState> m_FilesStatusDict = new Dictionary<string, FileState>();

        private static LocalFileManager s_Instance;
        private static LocalFileManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    // InitPathRoot runs here, creating SPFiles and its LocalTarget and
                    // ResourceFile subfolders if they are absent.
                    s_Instance = new LocalFileManager();
                    s_Instance.InitPathRoot();
                }
                return s_Instance;
            }
        }

        public static FileState CheckFileStatus(string filePath)
        {
            // The same lock as the save threads, which write their result into the dictionary.
            lock (Instance)
            {
                if (Instance.m_FilesStatusDict.ContainsKey(filePath))
                {
                    return Instance.m_FilesStatusDict[filePath];
                }
                else
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        Instance.m_FilesStatusDict.Add(filePath, FileState.Exist);
                        return FileState.Exist;
                    }
                    else
                    {
                        // NoFound is not cached, so a file written by other means is seen on the
                        // next check.
                        return FileState.NoFound;
                    }
                }
            }
        }

        public static FileState SaveFile(string filePath, byte[] data, bool forceOverride = false)
        {
            lock (Instance)
            {
                bool hasKey = Instance.m_FilesStatusDict.ContainsKey(filePath);
                // Decided under the lock, so two callers saving the same path at once start only
                // one writer thread.
                if (hasKey && Instance.m_FilesStatusDict[filePath] == FileState.Saving)
                {
                    return FileState.Saving;
                }
                else if (hasKey && Instance.m_FilesStatusDict[filePath] == FileState.Error)
                {
                    // A failed earlier save is retried.
                    Instance.m_FilesStatusDict[filePath] = FileState.Saving;
                }
                else if (forceOverride && hasKey && Instance.m_FilesStatusDict[filePath] == FileState.Exist)
                {
                    Instance.m_FilesStatusDict[filePath] = FileState.Saving;
                }
                else if(!hasKey)
                {
                    // An unknown path is written without checking the disk, so a file already
                    // there is overwritten.
                    Instance.m_FilesStatusDict.Add(filePath,FileState.Saving);
                }
                else
                {
                    // Reached, for example, for an Exist entry when forceOverride is false:
                    // nothing is written.
                    return FileState.Exist;
                }
            }

            FileInfoArgs args = new FileInfoArgs();
            args.Path = filePath;
            args.Data = data;

            // Started outside the lock; SaveRunner locks the same instance to publish its result.
            Thread saveToFileThread = new Thread(Instance.SaveRunner);
            saveToFileThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            saveToFileThread.Start(args);

            return FileState.Saving;            
        }

        private void SaveRunner(object args)
        {
            FileInfoArgs fileInfo = args as FileInfoArgs;
            Debug.Log("Start save file : " + fileInfo.Path);
            string fileDirPath = System.IO.Path.GetDirectoryName(fileInfo.Path);
            try
            {
                System.DateTime sTime = System.DateTime.Now;
                if (!System.IO.Directory.Exists(fileDirPath))
                {
                    System.IO.Directory.CreateDirectory(fileDirPath);
                }
                System.IO.File.WriteAllBytes(fileInfo.Path, fileInfo.Data);
                // this is the singleton, so this is the same lock SaveFile and CheckFileStatus
                // take.
                lock (this)
                {
                    m_FilesStatusDict[fileInfo.Path] = FileState.Exist;
                }
                // A tick is 100 ns, so ticks times 0.0001 gives milliseconds: 25,000 ticks print
                // as 2.5ms.
                Debug.Log("Save completed : " + fileInfo.Path +"\nCost time : "+(System.DateTime.Now-sTime).Ticks*0.0001f+"ms");
            }
            catch (Exception e)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Save file error : " + e.ToString());
                }
                lock (this)
                {
                    // Error lets the next SaveFile for this path try again.
                    m_FilesStatusDict[fileInfo.Path] = FileState.Error;
                }
            }
        }

        public static long GetTotalSizeOfCache()
        {
            return GetTotalFilesSizeInDir(Instance.m_RootFullPath,true);
        }

        private static long GetTotalFilesSizeInDir(string dirPath, bool resursive)
        {
            long totalSizeInByte = 0;
            // Sums file lengths in bytes, recursing into subfolders when asked; a missing folder
            // makes GetFiles throw.
            string[] files = System.IO.Directory.GetFiles(dirPath);
            foreach(string s in files)
            {
                System.IO.FileInfo info = new System.IO.FileInfo(s);
                totalSizeInByte += info.Length;
            }

            if (resursive)
            {
                string[] dirs = System.IO.Directory.GetDirectories(dirPath);
                foreach(string s in dirs)
                {
                    totalSizeInByte += GetTotalFilesSizeInDir(s, true);
                }
            }

            return totalSizeInByte;
        }

        public static void ClearLocalCache()
        {
            // Deletes the whole tree, the SPFiles folder included, before the state is reset.
            DeleteFilesAndDirectory(Instance.m_RootFullPath,true);

            lock (Instance)
            {
                Instance.m_FilesStatusDict.Clear();
            }

            // Recreates the folder tree so later saves and size queries find it.
            Instance.InitPathRoot();
        }

        private static void DeleteFilesAndDirectory(string path,bool recursive)
        {
            string[] files = System.IO.Directory.GetFiles(path);
            foreach(string f in files)
            {
                // Files still being written are skipped; their folder then stays non-empty, so its
                // Directory.Delete below fails and is only logged.
                if (Instance.m_FilesStatusDict.ContainsKey(f)
                    && Instance.m_FilesStatusDict[f] == FileState.Saving)
                {
                    continue;
                }

                try
                {
                    System.IO.File.Delete(f);
                }
                catch(Exception e)
                {
                    if (Config.EnableDebugError())
                    {
                        Debug.LogError(string.Format("[Unity] Can't delete file : {0}\n{1}", f, e.ToString()));
                    }
                }

            }

            if (recursive)
            {
                string[] dirs = System.IO.Directory.GetDirectories(path);
                foreach(string d in dirs)
                {
                    DeleteFilesAndDirectory(d, true);
                }
            }

            try
            {
                // Non-recursive delete: it succeeds only if the loops above emptied the folder.
                System.IO.Directory.Delete(path);
            }
            catch(Exception e)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError(string.Format("[Unity] Can't delete directory : {0}\n{1}", path, e.ToString()));
                }
            }
        }

        private void InitPathRoot()
        {
            m_RootFullPath = System.IO.Path.Combine(Application.persistentDataPath, SP_Root_Dir);
            if (!System.IO.Directory.Exists(m_RootFullPath))
            {
                System.IO.Directory.CreateDirectory(m_RootFullPath);
            }

            m_DataSetPathRoot = System.IO.Path.Combine(m_RootFullPath, Data_Set_Dir);
            m_ResourcePathRoot = System.IO.Path.Combine(m_RootFullPath, Resource_Dir);
            if (!System.IO.Directory.Exists(m_DataSetPathRoot))
            {
                System.IO.Directory.CreateDirectory(m_DataSetPathRoot);
            }

            if(!System.IO.Directory.Exists(m_ResourcePathRoot))
            {
                System.IO.Directory.CreateDirectory(m_ResourcePathRoot);
            }
        }

        public static string GetDataSetPath(RemoteFileInfo_Ver0_0_1 fileInfo=null)
        {
            // GetDataSetPath and GetResourcePath both return the native file's own path and ignore
            // the root folders; an empty string means there is no native file.
            if (fileInfo != null && fileInfo.NativeFile != null)
            {
                return fileInfo.NativeFile.FilePath;
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetResourcePath(RemoteFileInfo_Ver0_0_1 fileInfo=null)
        {
            if (fileInfo != null && fileInfo.NativeFile != null)
            {
                return fileInfo.NativeFile.FilePath;
            }
            else
            {
                return string.Empty;
            }
        }

        private static string GetPath(string rootPath, RemoteFileInfo_Ver0_0_1 fileInfo)
        {
            
            if (fileInfo != null)
            {
                // No separator goes between the type string and the ID: for type string X, ID 42
                // and a URL ending in a.bin, it joins the root with X42/a.bin.
                return System.IO.Path.Combine(rootPath , ResourceTypeHelper.TypeToString(fileInfo.Type,false) 
                                                        + fileInfo.ID + "/" + System.IO.Path.GetFileName(fileInfo.URL));
            }
            else
            {
                return rootPath;
            }
        }
    }
}
