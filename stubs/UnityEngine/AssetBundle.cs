// Stand-in for the Unity engine: AssetBundle. A bundle's bytes are the stand-in's prefab JSON (UTF-8,
// the form in PrefabJson.cs); its root GameObject is the main asset, a template outside the scene.
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private GameObject m_Root;

        private AssetBundle()
        {
        }

        /// <summary>Reads the bundle at once; the request is already done (null assetBundle for bad data).</summary>
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            try
            {
                AssetBundle bundle = new AssetBundle();
                bundle.m_Root = PrefabJson.Read(Encoding.UTF8.GetString(binary));
                bundle.name = bundle.m_Root.name;
                request.assetBundle = bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("AssetBundle: the data is not a bundle: " + e.Message);
            }
            return request;
        }

        public Object mainAsset
        {
            get { return m_Root; }
        }

        /// <summary>The asset of that name (the root, the only asset here) if it is of that type.</summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            if (m_Root != null && string.Equals(m_Root.name, name, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(m_Root))
            {
                request.asset = m_Root;
            }
            return request;
        }

        /// <summary>Frees the bundle; with true its loaded assets are destroyed too (copies in the scene stay).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                UnityPlayer.DestroyNow(m_Root);
            }
            m_Root = null;
            UnityPlayer.DestroyNow(this);
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
