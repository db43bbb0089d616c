/*
 * Loads image files into textures with WWW and reports each result through the inherited
 * LoadCompleted. m_TexturesDict holds one entry per path, and its Tex stays null while that path's
 * coroutine runs. When the download ends, the coroutine checks the inherited assetsDict to see
 * whether the path is still wanted before it decodes anything. A failed download or decode removes
 * the entry, so the next request for that path starts a new download.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Loads image files (WWW urls) into textures, shared by path and destroyed when the last user
    /// releases them.
    /// </summary>
    public class AssetTextureManager : AssetsManagerBase
    {
        /// <summary>
        /// Set by Awake, so Instance is null before the component wakes and points to the most
        /// recently awoken one.
        /// </summary>
        private static AssetTextureManager s_Instance;
        private Dictionary<string, TextureInfo> m_TexturesDict = new Dictionary<string, TextureInfo>();

        public static AssetTextureManager Instance
        {
            get
            {
                return s_Instance;
            }
        }

        private void Awake()
        {
            s_Instance = this;
        }

        protected override void LoadAsset(string path)
        {
            // A loaded texture is handed back at once; an entry with no texture is still loading,
            // and its LoadCompleted answers this request too.
            if (m_TexturesDict.ContainsKey(path) && m_TexturesDict[path].Tex != null)
            {
                LoadCompleted(new TextureReadyCallbackArgs
                {
                    IsSuccessed = true,
                    Path = path,
                    Tex = m_TexturesDict[path].Tex
                }, path);
            }
            else if (!m_TexturesDict.ContainsKey(path))
            {
                // StartCoroutine runs the coroutine up to its first yield at once, so the entry is
                // added before this call returns and a second request in the same frame starts no
                // second download.
                StartCoroutine(LoadTextureFromFile(path));
            }
        }

        protected override void UnloadAsset(string path)
        {
            if (m_TexturesDict.ContainsKey(path))
            {
                if (m_TexturesDict[path].Tex != null)
                {
                    // DestroyImmediate frees the texture during this call rather than at the end
                    // of the frame.
                    DestroyImmediate(m_TexturesDict[path].Tex);
                }
                m_TexturesDict.Remove(path);
            }
        }

        private IEnumerator LoadTextureFromFile(string path)
        {
            using (WWW www = new WWW(path))
            {
                TextureInfo info = new TextureInfo();
                m_TexturesDict.Add(path, info);
                yield return www;

                // Every user released the path while it loaded: nothing is kept.
                if (!assetsDict.ContainsKey(path))
                {
                    m_TexturesDict.Remove(path);
                    yield break;
                }

                Texture2D tex = null;
                if (www.error == null)
                {
                    // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                    // decoded image.
                    tex = new Texture2D(2, 2);
                    if (!tex.LoadImage(www.bytes))
                    {
                        DestroyImmediate(tex);
                        tex = null;
                    }
                }

                if (tex != null)
                {
                    info.Tex = tex;
                    LoadCompleted(new TextureReadyCallbackArgs
                    {
                        IsSuccessed = true,
                        Path = path,
                        Tex = tex
                    }, path);
                }
                else
                {
                    if (Config.EnableDebugError())
                    {
                        Debug.LogError("[Unity] Load texture failed : " + path + " " + www.error);
                    }
                    // The failed entry is dropped so a later request loads again.
                    m_TexturesDict.Remove(path);
                    // A failed result carries only the path: IsSuccessed stays false and Tex stays
                    // null.
                    LoadCompleted(new TextureReadyCallbackArgs
                    {
                        Path = path
                    }, path);
                }
            }
        }

        public class TextureReadyCallbackArgs : AssetReadyCallbackArgs
        {
            public Texture Tex;
        }

        private class TextureInfo
        {
            public Texture2D Tex;
        }
    }
}
