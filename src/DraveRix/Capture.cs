using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VideoEncoder;

namespace DraveRix
{
    /// <summary>
    /// Records the screen into a movie file through the device's encoder: at the end of each frame,
    /// at most Frame_Rate times a second, the screen is read and handed over as a PNG. Paused time
    /// is left out of the movie.
    /// </summary>
    public class Capture : MonoBehaviour
    {
        private const int Frame_Rate = 30;

        /// <summary>
        /// Sent to the native side when the movie file cannot be started.
        /// </summary>
        private const string Capture_Start_Failed_Code = "10009";

        private MovieEncoder m_Encoder;
        private System.Diagnostics.Stopwatch m_RecordClock = new System.Diagnostics.Stopwatch();
        private Texture2D m_Frame;

        private static Capture s_Instance;
        public static Capture Instance
        {
            get
            {
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        /// <summary>
        /// Starts a movie at path; a recording already running is finished first. The title, ie
        /// ID, bundle message and watermark choice are stored with the movie.
        /// </summary>
        public void StartCapturing(string path, string title, string ieID, bool noWatermark, string bundleMsg)
        {
            StopCapturing();

            Dictionary<string, string> info = new Dictionary<string, string>();
            info["title"] = title;
            info["ieID"] = ieID;
            info["watermark"] = (!noWatermark).ToString();
            info["bundleMessage"] = bundleMsg;
            try
            {
                m_Encoder = new MovieEncoder(path, Screen.width, Screen.height, Frame_Rate, ScreenRecorderV2.VideoQuality, info);
            }
            catch (Exception e)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] Start capturing failed : " + path + "\n" + e.ToString());
                }
                NativeUIPlugin.StartScreenRecordFailed(Capture_Start_Failed_Code);
                return;
            }

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Start capturing : " + path);
            }
            m_RecordClock.Reset();
            m_RecordClock.Start();
            StartCoroutine(RecordFrames(m_Encoder));
        }

        public void StopCapturing()
        {
            if (m_Encoder == null)
            {
                return;
            }
            m_RecordClock.Stop();
            m_Encoder.Finish();
            if (Config.EnableDebugLog())
            {
                Debug.Log(string.Format("[Unity] Stop capturing : {0} frames in {1}", m_Encoder.FrameCount, m_Encoder.Path));
            }
            m_Encoder = null;
        }

        public void pause()
        {
            m_RecordClock.Stop();
        }

        public void resume()
        {
            if (m_Encoder != null)
            {
                m_RecordClock.Start();
            }
        }

        private IEnumerator RecordFrames(MovieEncoder encoder)
        {
            long nextFrameTime = 0;
            while (true)
            {
                yield return new WaitForEndOfFrame();
                // A stop, or a newer recording, ends this one.
                if (encoder != m_Encoder)
                {
                    yield break;
                }
                long time = m_RecordClock.ElapsedMilliseconds;
                if (!m_RecordClock.IsRunning || time < nextFrameTime)
                {
                    continue;
                }
                nextFrameTime = time + 1000 / Frame_Rate;

                if (m_Frame == null || m_Frame.width != Screen.width || m_Frame.height != Screen.height)
                {
                    if (m_Frame != null)
                    {
                        Destroy(m_Frame);
                    }
                    m_Frame = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                }
                m_Frame.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
                m_Frame.Apply();
                encoder.AddFrame(m_Frame.EncodeToPNG(), time);
            }
        }

        void OnDestroy()
        {
            StopCapturing();
            if (m_Frame != null)
            {
                Destroy(m_Frame);
            }
        }
    }
}
