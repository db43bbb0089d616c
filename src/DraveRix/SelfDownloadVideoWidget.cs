/*
 * Plays a remote video widget after fetching its configuration and video file. SetVideoWidget
 * stores the widget ID and end callback and starts PrepareVideo, which queries the web API, caches
 * the returned config, downloads the video through a ResourceDownloader and then initialises and
 * opens the SPVideoPlayer. If the query fails, the cached config and an already saved file are
 * used instead. The playback methods forward to the SPVideoPlayer on this object, and OnEnable
 * starts preparation again while a set-up widget is not yet ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DraveRix.MiniJSON;

using ZenbeRio;

using UnityEngine;

namespace DraveRix
{
    [RequireComponent(typeof(SPVideoPlayer))]
    public class SelfDownloadVideoWidget : AbstractRemoteVideoPlayerBehaviour
    {
        /// <summary>
        /// Prefix of the InfoCache key under which each widget's config JSON is saved, one key per
        /// widget ID.
        /// </summary>
        public const string Video_Widget_Config_Save_Pref = "VeldeTorVWC";

        private string m_SppVideoID;
        private SPPVideo_Ver0_0_1 m_SppVideo;

        /// <summary>
        /// m_IsSetup marks that an ID was given; m_IsInited marks that the player was set up, and
        /// is what IsDownloaded reports.
        /// </summary>
        private bool m_IsSetup = false;
        private bool m_IsInited = false;

        /// <summary>
        /// Percent shown by GetDownloadProgress, written by PrepareVideo in each phase.
        /// </summary>
        private int m_DownloadProgress;
        private ResourceDownloader m_ResourceDownloader;

        private SPVideoPlayer m_Player;
        private SPVideoPlayer Player
        {
            get
            {
                if (m_Player == null)
                {
                    m_Player = GetComponent<SPVideoPlayer>();
                }
                return m_Player;
            }
        }

        private Action m_VideoEndCallback;

        public override void SetVideoWidget(string id, Action endCallback)
        {
            m_SppVideoID = id;
            m_VideoEndCallback = endCallback;
            m_IsSetup = true;

            // Removing first keeps a repeated call from subscribing the handler twice and firing
            // the callback twice.
            Player.VideoReachEndEvent -= Player_VideoReachEndEvent;
            Player.VideoReachEndEvent += Player_VideoReachEndEvent;

            // A new call starts another preparation without stopping one already running.
            StartCoroutine(PrepareVideo());
        }

        private void Player_VideoReachEndEvent(object sender, EventArgs e)
        {
            if (m_VideoEndCallback != null)
            {
                m_VideoEndCallback();
            }
        }

        public override void SetAutoPlay(bool auto)
        {
            Player.EnableAutoPlay = auto;
        }

        public override void SetLoop(bool loop)
        {
            Player.EnableLoop = loop;
        }

        public override void SetVolume(float value)
        {
            Player.Volume = value;
        }

        public override void SetFullscreen(bool fullscreen)
        {
            // No impl.
        }

        public override int GetVideoWidth()
        {
            return Player.Width();
        }

        public override int GetVideoHeight()
        {
            return Player.Height();
        }

        public override int GetVideoLength()
        {
            return Player.Duration();
        }

        public override int GetCurrentPosition()
        {
            return Player.CurPosition();
        }

        public override bool Play()
        {
            return Player.Play();
        }

        public override bool Restart()
        {
            // Seeks to the start, then plays; only the Play result is returned.
            Player.Seek(0);
            return Player.Play();
        }

        public override bool Pause()
        {
            return Player.Pause();
        }

        public override bool Stop()
        {
            return Player.Stop();
        }

        public override bool SeekTo(int position)
        {
            return Player.Seek(position);
        }

        public override int GetDownloadProgress()
        {
            return m_DownloadProgress;
        }

        /// <summary>
        /// True only once the player has been set up from a completed download or a saved file.
        /// </summary>
        public override bool IsDownloaded()
        {
            return m_IsInited;
        }        

        public override bool IsReady()
        {
            return Player.IsReady;
        }

        public override bool IsEnd()
        {
            return m_Player.IsEnd;
        }

        public override void Open()
        {
            Player.Open();
        }

        private void OnEnable()
        {
            // Coroutines stop when the object is deactivated, so enabling again a set-up widget
            // that has not finished preparing restarts the preparation.
            if (!m_IsInited && m_IsSetup)
            {                
                StartCoroutine(PrepareVideo());
            }
        }

        private void SetupVideo()
        {
            Player.Init(m_SppVideo);
            // Close before Open so a player already showing an earlier video reopens with the new
            // config.
            Player.Close();
            Player.Open();
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] SelfDownloadVideoWidget " + m_SppVideoID + " setup completed.");
            }
        }

        private IEnumerator PrepareVideo()
        {
            var form = new WWWForm();
            form.AddField("id", m_SppVideoID);

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Query video widget : " + m_SppVideoID);
            }
            using (var www = new WWW(WebAPI.ComposeVideoWidgetQueryURL(), form))
            {
                while (!www.isDone)
                {
                    // During the query, progress follows the request's own progress scaled to 0 to
                    // 100.
                    m_DownloadProgress = (int)(www.progress * 100);
                    yield return new WaitForEndOfFrame();
                }

                if (www.error == null)
                {
                    if (Config.EnableDebugLog())
                    {
                        Debug.Log("[Unity] Query result :\n" + www.text);
                    }

                    var data = Json.Deserialize(www.text) as Dictionary<string, object>;
                    // An errorCode of "0" means success; any other code is only logged, leaving
                    // the widget uninitialised.
                    if (data["errorCode"].ToString() == "0")
                    {
                        // Set to 100 for the finished query; the download loop below then
                        // overwrites it with the file percent, which may be lower.
                        m_DownloadProgress = 100;
                        if (Config.EnableDebugLog())
                        {
                            Debug.Log("[Unity] Query video widget " + m_SppVideoID + " info completed.");
                        }

                        var result = data["result"] as Dictionary<string, object>;
                        m_SppVideo = (SPPVideo_Ver0_0_1)SPPVideo_Ver0_0_1.Parse(result);

                        var resInfo = m_SppVideo.GetOptimalVideoResInfo();
                        if (resInfo != null)
                        {                            
                            // The config is cached before downloading so a later run without
                            // network can rebuild the widget from it.
                            InfoCache.SaveInfo(GenVideoWidgetConfigSaveKey(m_SppVideoID), Json.Serialize(m_SppVideo.ToDict()), true);

                            // The downloader is reused across preparations; AddResource ignores
                            // the group if its ID was added before, and each Download call
                            // recounts from scratch.
                            if (m_ResourceDownloader == null)
                            {
                                m_ResourceDownloader = new ResourceDownloader();
                            }

                            m_ResourceDownloader.AddResource(m_SppVideo.ResGroup);
                            m_ResourceDownloader.Download();

                            // Polled once per frame, since yield return 0 waits a frame.
                            while (m_ResourceDownloader.DownloadStatus == ResourceDownloadState.Downloading)
                            {
                                m_DownloadProgress = m_ResourceDownloader.DownloadProgress;
                                yield return 0;
                            }
                            m_DownloadProgress = m_ResourceDownloader.DownloadProgress;

                            // Only AllDone sets up the player; a failed download leaves m_IsInited
                            // false, so a later enable tries again.
                            switch (m_ResourceDownloader.DownloadStatus)
                            {
                                case ResourceDownloadState.Downloading:
                                    break;

                                case ResourceDownloadState.DownloadFailed:
                                    break;

                                case ResourceDownloadState.SaveFailed:
                                    break;

                                case ResourceDownloadState.AllDone:
                                    SetupVideo();
                                    m_IsInited = true;
                                    break;
                            }
                        }
                        else
                        {
                            NativeUIPlugin.ShowMessage(UIMessage.CantFindValidVideoResA);
                        }
                    }
                    else
                    {
                        if (Config.EnableDebugError())
                        {
                            Debug.LogError(data["errorCode"].ToString() + "\n" + data["errorMessage"].ToString());
                        }
                    }
                }
                else
                {
                    if (Config.EnableDebugError())
                    {
                        Debug.LogError(www.error);
                    }

                    // Try to load cached video
                    var cachedConfig = Json.Deserialize(InfoCache.ReadInfo(GenVideoWidgetConfigSaveKey(m_SppVideoID), true)) as Dictionary<string, object>;
                    // If the cached text does not yield a dictionary, m_SppVideo stays null and
                    // the user is told no config was found.
                    m_SppVideo = cachedConfig == null ? null : (SPPVideo_Ver0_0_1)SPPVideo_Ver0_0_1.Parse(cachedConfig);
                    if (m_SppVideo != null)
                    {
                        var resInfo = m_SppVideo.GetOptimalVideoResInfo();                        
                        if (resInfo != null && resInfo.Files.Count != 0)
                        {                            
                            // Only the first file of the optimal resolution is checked, and it
                            // must already be fully saved, as Saving does not count here.
                            var videoFilePath = LocalFileManager.GetResourcePath(resInfo.Files[0]);
                            if (LocalFileManager.CheckFileStatus(videoFilePath) == FileState.Exist)
                            {
                                SetupVideo();
                                m_IsInited = true;
                            }
                        }
                        else
                        {
                            NativeUIPlugin.ShowMessage(UIMessage.CantFindValidVideoResB);
                        }
                    }
                    else
                    {
                        NativeUIPlugin.ShowMessage(UIMessage.CantFindValidVideoResConfig);
                    }
                }
            }

            yield return 0;
        }

        private static String GenVideoWidgetConfigSaveKey(String widgetID)
        {
            return Video_Widget_Config_Save_Pref + widgetID;
        }
    }
}
