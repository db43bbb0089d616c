/*
 * Loads Unity asset bundles from file paths on request from the base manager, caches each one by
 * path, and reports one root GameObject per bundle through LoadCompleted. LoadAsset answers at
 * once from the cache when a bundle is ready, and otherwise starts the LoadAssetBundle coroutine.
 * That coroutine reads the file (unpacking it first through BundleUnpacker for one extension),
 * creates the bundle from memory and finds its root prefab. An entry is added to bundlesDict
 * before the first yield and gets its Bundle only on success, so a null Bundle marks a load still
 * under way. Each path that reports failure also removes the entry, so the path can be requested
 * again; UnloadAsset unloads the bundle together with its loaded objects and forgets the path.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BradaLia;

namespace DraveRix
{
    /// <summary>
    /// 资源包管理器，负责资源包的加载与卸载
    /// </summary>
    public class AssetBundleManager : AssetsManagerBase
    {
        /// <summary>
        /// Adds the root prefab to the base callback arguments; it is left null in every failure
        /// report.
        /// </summary>
        public class BundleReadyCallbackArgs : AssetReadyCallbackArgs
        {
            public GameObject RootPrefab;
        }

        /// <summary>
        /// Per-path cache entry. Data holds the raw or unpacked bundle bytes, while Bundle and
        /// Prefab are filled only after a successful load.
        /// </summary>
        private class BundleInfo
        {
            public string Path;
            public byte[] Data;
            public AssetBundle Bundle;
            public GameObject Prefab;
        }

        #region Private

        /// <summary>
        /// Set in Awake, so Instance is null until this component has woken, and the last instance
        /// to wake replaces any earlier one.
        /// </summary>
        private static AssetBundleManager s_Instance;

        private Dictionary<string, BundleInfo> bundlesDict = new Dictionary<string, BundleInfo>();

        /// <summary>
        /// Extensions are compared after ToLower, so ".AssetBundle" also matches. Only the VeldeTor
        /// extension goes through BundleUnpacker; the other two are read as plain bundle files.
        /// </summary>
        private static readonly string Standard_Bundle_Extension = ".assetsbundle";
        private static readonly string VeldeTor_Bundle_Extension = ".easyarbundle";
        private static readonly string SunTool_Bundle_Extension = ".assetbundle";

        #endregion

        #region Public Properties

        public static AssetBundleManager Instance { get { return s_Instance; } }

        #endregion

        #region Unitiy

        void Awake()
        {
            s_Instance = this;
        }

        #endregion

        #region Implements

        /// <summary>
        /// A ready bundle is reported synchronously from the cache. A path whose entry exists with
        /// a null Bundle is still loading, so nothing new is started and the running coroutine
        /// makes the report.
        /// </summary>
        protected override void LoadAsset(string path)
        {
            if (bundlesDict.ContainsKey(path) && bundlesDict[path].Bundle != null)
            {
                LoadCompleted(new BundleReadyCallbackArgs
                {
                    IsSuccessed = true,
                    Path = path,
                    RootPrefab = bundlesDict[path].Prefab
                }, path);
            }
            else if (!bundlesDict.ContainsKey(path))
            {
                StartCoroutine(LoadAssetBundle(path));
            }
        }

        /// <summary>
        /// Unload(true) also destroys objects already loaded from the bundle, so prefabs handed out
        /// earlier for this path are destroyed too.
        /// </summary>
        protected override void UnloadAsset(string path)
        {
            if (bundlesDict.ContainsKey(path))
            {
                if (bundlesDict[path].Bundle != null)
                {
                    bundlesDict[path].Bundle.Unload(true);
                }
                bundlesDict.Remove(path);
            }
        }

        #endregion

        IEnumerator LoadAssetBundle(string path)
        {
            BundleInfo bundleInfo = new BundleInfo { Path = path };
            // Added before the first yield so that LoadAsset sees the path as in progress. Add
            // would throw on a duplicate key, but LoadAsset starts this coroutine only when the
            // key is absent.
            bundlesDict.Add(path, bundleInfo);

            // GetExtension takes only the last extension with its dot, e.g.
            // "scene.data.AssetBundle" gives ".AssetBundle", lowered to ".assetbundle".
            string bundleExtension = Path.GetExtension(path).ToLower();
            if (bundleExtension.Equals(VeldeTor_Bundle_Extension))
            {
                //代表是私有包
                byte[] packedData;
                try
                {
                    packedData = File.ReadAllBytes(bundleInfo.Path);
                }
                catch (Exception e)
                {
                    // An unreadable file is reported as a failed load, and the entry is dropped.
                    Debug.LogError("[Unity] Read bundle data failed : " + e.ToString());
                    bundlesDict.Remove(path);
                    LoadCompleted(new BundleReadyCallbackArgs
                    {
                        Path = path,
                    }, path);
                    yield break;
                }
                // The unpack runs asynchronously and is polled once per frame.
                var unpackRequest = BundleUnpacker.UnpackAsyn(packedData);
                while (!unpackRequest.IsDone)
                {
                    yield return 0;
                }
                // Failed and Incompatible leave Data null, which sends the coroutine to the final
                // else branch below, where failure is reported.
                switch (unpackRequest.Result)
                {
                    case BundleUnpacker.UnpackBundleResult.Succesed:
                        bundleInfo.Data = unpackRequest.BundleData;
                        break;
                    case BundleUnpacker.UnpackBundleResult.Failed:
                        break;
                    case BundleUnpacker.UnpackBundleResult.Incompatible:
                        break;
                }
            }
            else if (bundleExtension.Equals(Standard_Bundle_Extension) || bundleExtension.Equals(SunTool_Bundle_Extension))
            {
                try
                {
                    // A read failure here is only logged; Data stays null and the failure is
                    // reported by the final else branch.
                    bundleInfo.Data = File.ReadAllBytes(bundleInfo.Path);
                }
                catch (Exception e)
                {
                    Debug.LogError("[Unity] Read bundle data failed : " + e.ToString());
                }
            }
            else
            {
                // An unknown extension also leaves Data null and ends in the failure report below.
                Debug.LogError("[Unity] Unknown bundle extension : " + bundleInfo.Path);
            }

            if (bundleInfo.Data != null)
            {
                // Creation from the in-memory bytes is asynchronous and polled once per frame.
                AssetBundleCreateRequest createRequest = AssetBundle.CreateFromMemory(bundleInfo.Data);
                while (!createRequest.isDone)
                {
                    yield return 0;
                }

                // assetsDict belongs to the base class. If it no longer holds the path after the
                // wait, the new bundle is unloaded and the coroutine ends without calling
                // LoadCompleted and without touching bundlesDict.
                if (!assetsDict.ContainsKey(path))
                {
                    if (createRequest.assetBundle != null)
                    {
                        createRequest.assetBundle.Unload(true);
                    }
                    yield break;
                }

                AssetBundle bundle = createRequest.assetBundle;
                GameObject rootPrefab = null;

                if (bundle != null)
                {
                    // The bundle's main asset is used when it is a GameObject; otherwise an asset
                    // named "root" is loaded as a GameObject.
                    rootPrefab = bundle.mainAsset as GameObject;
                    if (rootPrefab == null)
                    {
                        AssetBundleRequest request = bundle.LoadAsync("root", typeof(GameObject));
                        while (!request.isDone)
                        {
                            yield return 0;
                        }
                        // Same check after the second wait, since the path can leave assetsDict
                        // while the asset loads.
                        if (!assetsDict.ContainsKey(path))
                        {
                            bundle.Unload(true);
                            yield break;
                        }
                        rootPrefab = request.asset as GameObject;
                    }
                }
                else
                {
                    // IsSuccessed keeps its default in every failure report, and the entry is
                    // dropped so a later request loads again.
                    bundlesDict.Remove(path);
                    LoadCompleted(new BundleReadyCallbackArgs
                    {
                        Path = path,
                    }, path);
                    yield break;
                }

                // Unity's bool conversion is false for null and for destroyed objects. A bundle
                // with neither a GameObject main asset nor a "root" GameObject therefore ends in
                // the failure branch.
                if (rootPrefab)
                {
                    if (Config.EnableDebugLog())
                    {
                        Debug.Log("Load assetbundle success: " + path);
                    }

                    // Setting Bundle here is what LoadAsset later treats as ready.
                    bundleInfo.Bundle = bundle;
                    bundleInfo.Prefab = rootPrefab;

                    LoadCompleted(new BundleReadyCallbackArgs
                    {
                        IsSuccessed = true,
                        Path = path,
                        RootPrefab = rootPrefab
                    }, path);
                }
                else
                {
                    if (Config.EnableDebugError())
                    {
                        Debug.Log("Load assetbundle fail: " + path);
                    }

                    // The bundle is unloaded before the entry is dropped, so no bundle stays
                    // loaded without an entry to unload it through.
                    bundle.Unload(true);

                    bundlesDict.Remove(path);
                    LoadCompleted(new BundleReadyCallbackArgs
                    {
                        Path = path,
                    }, path);
                }
            }
            else
            {
                // Reached when the file could not be read, had an unknown extension or failed to
                // unpack.
                bundlesDict.Remove(path);
                LoadCompleted(new BundleReadyCallbackArgs
                {
                    Path = path,
                }, path);
            }
        }
    }
}
