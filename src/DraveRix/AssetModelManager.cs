/*
 * Loads .spm models through UnityModel.importAsync and caches one hidden root GameObject per path,
 * on top of the reference counting and callback queue of AssetsManagerBase. Request there calls
 * LoadAsset. LoadAsset answers at once from the cache, starts a coroutine for an unknown path, or
 * waits when an import for that path is already running, because the queued callback fires when
 * that import calls LoadCompleted. UnloadAsset runs when the last reference is released: it
 * destroys the cached root and drops the record, and an import still in flight notices this when
 * it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    public class AssetModelManager : AssetsManagerBase
    {
        private class ModelInfo
        {
            public string Path;
            public GameObject Origin;
        }

        /// <summary>
        /// Set by Awake, so Instance is null until a component of this type has woken, and a later
        /// Awake replaces it.
        /// </summary>
        static AssetModelManager s_Instance = null;
        public static AssetModelManager Instance { get { return s_Instance; } }

        private static readonly string VeldeTor_Model_Extension = ".spm";

        /// <summary>
        /// Keyed by path; a record whose Origin is still null marks an import in progress.
        /// </summary>
        private Dictionary<string, ModelInfo> modelDict = new Dictionary<string, ModelInfo>();

        public class ModelReadyCallbackArgs : AssetReadyCallbackArgs
        {
            public GameObject ModelRoot;
        }

        private void Awake()
        {
            s_Instance = this;
        }

        protected override void LoadAsset(string path)
        {
            // With a record but no Origin yet, neither branch runs: the callback that Request
            // queued is invoked later by the running import.
            if(modelDict.ContainsKey(path) && modelDict[path].Origin != null)
            {
                ModelReadyCallbackArgs args = new ModelReadyCallbackArgs();
                args.IsSuccessed = true;
                args.Path = path;
                args.ModelRoot = modelDict[path].Origin;
                LoadCompleted(args, path);
            }else if(!modelDict.ContainsKey(path))
            {
                StartCoroutine(LoadAssetModel(path));
            }
        }

        protected override void UnloadAsset(string path)
        {
            if(modelDict.ContainsKey(path))
            {
                if(modelDict[path].Origin!=null)
                {
                    Destroy(modelDict[path].Origin);
                }
                // Removing the record tells a running import, through its identity check, to
                // discard its result.
                modelDict.Remove(path);
            }
        }

        IEnumerator LoadAssetModel(string path)
        {
            ModelInfo modelInfo = new ModelInfo();
            modelInfo.Path = path;
            // Registered before the import starts, so LoadAsset calls for the same path during the
            // import don't start a second one.
            modelDict.Add(path,modelInfo);

            // Compared in lower case, so a path ending in .SPM also matches.
            string modelExtension = System.IO.Path.GetExtension(path).ToLower();
            if(modelExtension.Equals(VeldeTor_Model_Extension))
            {
                UnityModel.UnityModelAsyncRequest request = UnityModel.importAsync(path);
                while(!request.isDone)
                {
                    // Polls once per frame until the import finishes.
                    yield return 0;
                }

                // Every requester released the path during the import, which dropped this record:
                // the imported object is destroyed rather than kept in the orphaned record.
                if (!modelDict.ContainsKey(path) || modelDict[path] != modelInfo)
                {
                    if (request.unityModelGameObject != null)
                    {
                        Destroy(request.unityModelGameObject);
                    }
                    yield break;
                }

                if(request.unityModelGameObject !=null)
                {
                    if (Config.EnableDebugLog())
                    {
                        Debug.Log(string.Format("[Unity] Load model successed : {0}", path));
                    }
                    modelInfo.Origin = request.unityModelGameObject;
                    // Hidden from the Hierarchy window; the root stays alive until UnloadAsset
                    // destroys it.
                    modelInfo.Origin.hideFlags = HideFlags.HideInHierarchy;

                    ModelReadyCallbackArgs args = new ModelReadyCallbackArgs();
                    args.IsSuccessed = true;
                    args.Path = path;
                    args.ModelRoot = modelInfo.Origin;
                    LoadCompleted(args, path);
                }else
                {
                    if (Config.EnableDebugError())
                    {
                        Debug.LogError(string.Format("[Unity] Load model failed : {0}", path));
                    }
                    // A failed load leaves IsSuccessed false and ModelRoot null, and drops its
                    // entry so a later request loads again.
                    modelDict.Remove(path);
                    ModelReadyCallbackArgs args = new ModelReadyCallbackArgs();
                    args.Path = path;
                    LoadCompleted(args, path);
                }
            }else
            {
                // Any other extension fails at once: the record is dropped and the args keep
                // IsSuccessed false.
                modelDict.Remove(path);
                ModelReadyCallbackArgs args = new ModelReadyCallbackArgs();
                args.Path = path;
                LoadCompleted(args, path);
            }
        }
    }
}
