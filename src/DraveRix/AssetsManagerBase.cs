/*
 * Counts references to assets by path and queues the callbacks waiting for each one. Loading and
 * unloading are left to subclasses through LoadAsset and UnloadAsset. Request registers a caller
 * and then calls LoadAsset, a subclass reports back through LoadCompleted, which fires and then
 * clears the queued callbacks, and Release unloads once the count reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    public class AssetsManagerBase : MonoBehaviour
    {
        public delegate void AssetReadyCallback(AssetReadyCallbackArgs args);

        protected class AssetInfo
        {
            /// <summary>
            /// Number of Request calls not yet matched by a Release for this path.
            /// </summary>
            public int ReferenceCount;
            public string AssetPath;
            /// <summary>
            /// Multicast delegate of callbacks still waiting; it is cleared after each completion,
            /// so each queued callback fires once.
            /// </summary>
            public AssetReadyCallback Callbacks;
        }

        public class AssetReadyCallbackArgs : EventArgs
        {
            public bool IsSuccessed;
            public string Path;
        }

        protected Dictionary<string, AssetInfo> assetsDict = new Dictionary<string, AssetInfo>();

        public void Request(string path, AssetReadyCallback callback)
        {
            if (!assetsDict.ContainsKey(path))
            {
                AssetInfo info = new AssetInfo();
                info.ReferenceCount = 1;
                info.AssetPath = path;
                info.Callbacks = callback;

                assetsDict.Add(path, info);
            }
            else
            {
                AssetInfo info = assetsDict[path];
                info.ReferenceCount++;
                info.Callbacks += callback;
            }

            // Called even when the path is already known, so the subclass can answer the new
            // callback, for example from a cache.
            LoadAsset(path);
        }

        public void Release(string path, AssetReadyCallback callback)
        {
            if (assetsDict.ContainsKey(path))
            {
                AssetInfo info = assetsDict[path];
                info.ReferenceCount--;
                info.Callbacks -= callback;
                // E.g. two Requests then two Releases: the count goes 2, 1, 0 and only the second
                // Release unloads.
                if (info.ReferenceCount <= 0)
                {
                    UnloadAsset(path);
                    info.Callbacks = null;
                    assetsDict.Remove(path);
                }
            }
            else
            {
                Debug.Log("[unity] Can't found asset in memory : " + path);
            }
        }

        protected void LoadCompleted(AssetReadyCallbackArgs readyArgs, string path)
        {
            // A load that finishes after its path was fully released is ignored.
            if (!assetsDict.ContainsKey(path))
            {
                return;
            }

            AssetInfo info = assetsDict[path];
            if (info.Callbacks != null)
            {
                info.Callbacks(readyArgs);
            }

            info.Callbacks = null;
        }

        protected virtual void LoadAsset(string path)
        {
            // Reports success at once, with Path left unset.
            AssetReadyCallbackArgs args = new AssetReadyCallbackArgs();
            args.IsSuccessed = true;
            LoadCompleted(args, path);
        }

        protected virtual void UnloadAsset(string path)
        {

        }
    }
}
