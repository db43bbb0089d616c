/*
 * Unity component that exposes the text, image, audio and video resource tables held by an
 * SPPAssetBundleBehaviour on itself or a parent. On enable it starts a coroutine that retries the
 * parent lookup once per frame until it succeeds. IsReady stays false until that behaviour exists
 * and reports its resources ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZenbeRio;

namespace DraveRix
{
    public class TemplateResourcesManager : AbstractTemplateBehaviour 
    {
        private SPPAssetBundleBehaviour m_AssetBundleBehaviour;

        /// <summary>
        /// Check this before calling the resource getters: they dereference the behaviour directly
        /// and throw while it is still null.
        /// </summary>
        public override bool IsReady()
        {
            if (m_AssetBundleBehaviour == null)
                return false;

            return m_AssetBundleBehaviour.ResourcesReady;
        }

        private void OnEnable()
        {
            if (m_AssetBundleBehaviour == null)
            {
                StartCoroutine(GetABBehaviour());
            }
        }

        /// <summary>
        /// Keeps retrying each frame, since the parent may not have the component yet when this one
        /// is enabled. It stops once one is found.
        /// </summary>
        private IEnumerator GetABBehaviour()
        {
            while (m_AssetBundleBehaviour == null)
            {
                m_AssetBundleBehaviour = GetComponentInParent<SPPAssetBundleBehaviour>();
                yield return 0;
            }
        }

        public override Dictionary<string, List<string>> GetTextResources()
        {
            return m_AssetBundleBehaviour.TextResDict;
        }

        public override Dictionary<string, List<Texture2D>> GetImageResources()
        {
            return m_AssetBundleBehaviour.ImageResDict;
        }

        public override Dictionary<string, List<AudioClip>> GetAudioResources()
        {
            return m_AssetBundleBehaviour.AudioClipResDict;
        }

        public override Dictionary<string, List<string>> GetVideoResources()
        {
            return m_AssetBundleBehaviour.VideoResPathDict;
        }

    }
}
