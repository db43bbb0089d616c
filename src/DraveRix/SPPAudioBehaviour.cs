/*
 * Turns an audio node into an AudioSource on this GameObject and ties playback to the node's
 * visibility. Init picks the node's audio file, asks the shared audio manager for it and waits
 * until OnAudioReady clears isPreparing. OnAudioReady adds and sets up the AudioSource only when
 * loading succeeded. Show then plays or pauses it, and OnDestroy or Dispose hand the clip back to
 * the manager under the path it was loaded from.
 */
using System.Collections;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor audio widget behaviour.
    /// </summary>
    public class SPPAudioBehaviour : SPPNodeBehaviour
    {
        /// <summary>
        /// Set only after a successful load, so OnDestroy releases a clip only while this is
        /// non-null.
        /// </summary>
        private string audioPath;
        
        // Indicate whether the audio is playing repeatedly.
        private bool isLoop;
        
        // Indicate whether the audio is need to play while the target is tracking.
        private bool isAutoPlay;
        
        /// <summary>
        /// Shows or hides the node and its sub nodes through the base class. Activation plays only
        /// when autoplay is on and the clip isn't already playing; deactivation pauses. When
        /// loading failed, no AudioSource exists and sound is left alone.
        /// </summary>
        public override bool Show(bool active)
        {
            base.Show(active);
            if (audio != null)
            {
                if (active)
                {
                    if (isAutoPlay && !audio.isPlaying)
                    {
                        audio.Play();
                    }
                }
                else
                {
                    audio.Pause();
                }
            }
            return true;
        }

        public IEnumerator Init(SPPAudio_Ver0_0_1 sppAudio)
        {
            if (isPreparing)
            {
                yield break;
            }
            isPreparing = true;
            // Prefers the "highRes" resource and falls back to "lowRes"; the first file of the
            // chosen one becomes the request path.
            ResourceInfo_Ver0_0_1 resInfo = sppAudio.ResGroup.GetResourceInfo("highRes");
            if (resInfo == null)
            {
                resInfo = sppAudio.ResGroup.GetResourceInfo("lowRes");
            }
            string path = Utils.ComposePathForWWW(LocalFileManager.GetResourcePath(resInfo.Files[0]));
            // Copied before the request because OnAudioReady reads isLoop when it sets up the
            // AudioSource.
            isLoop = sppAudio.IsLoop;
            isAutoPlay = sppAudio.IsAutoPlay;
            AssetAudioManager.Instance.Request(path, OnAudioReady);
            while (isPreparing)
            {
                yield return 0;
            }
        }

        private void OnAudioReady(AssetsManagerBase.AssetReadyCallbackArgs args)
        {
            AssetAudioManager.AudioReadyCallbackArgs audioArgs = args as AssetAudioManager.AudioReadyCallbackArgs;
            if (audioArgs.IsSuccessed)
            {
                audioPath = audioArgs.Path;
                gameObject.AddComponent<AudioSource>();
                audio.playOnAwake = false;
                audio.clip = audioArgs.Clip;
                audio.loop = isLoop;
                isInitSuccessed = true;
            }
            else
            {
                if (Config.EnableDebugError()) { Debug.LogError("Audio node load audio failed : " + audioArgs.Path); }
            }
            isPreparing = false;
        }

        private void OnDestroy()
        {
            if (audioPath != null)
            {
                AssetAudioManager.Instance.Release(audioPath, OnAudioReady);
                // Forgotten, so Dispose followed by the destroy releases the clip only once.
                audioPath = null;
            }
        }

        public override void Dispose()
        {
            OnDestroy();
        }
    }
}
