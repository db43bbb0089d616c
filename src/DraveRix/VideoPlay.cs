using System.Globalization;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Plays a local video full screen on a quad of the scene (named by the caller) through the
    /// AR video player.
    /// </summary>
    public class VideoPlay : MonoBehaviour
    {
        private SPVideoPlayer m_Player;
        private float m_Volume = 1f;

        private static VideoPlay s_Instance;
        public static VideoPlay Instance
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
        /// Opens the file at path on the active GameObject named quadName and plays it once from
        /// the start; a video already playing is closed first.
        /// </summary>
        public void StartPlay(string path, string quadName)
        {
            StopPlay();

            GameObject quad = GameObject.Find(quadName);
            if (quad == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("[Unity] Can't found video quad : " + quadName);
                }
                return;
            }
            m_Player = quad.GetComponent<SPVideoPlayer>();
            if (m_Player == null)
            {
                m_Player = quad.AddComponent<SPVideoPlayer>();
            }
            // Opaque video, auto play, no loop, default scaling.
            m_Player.Init(path, true, false, 0, 0);
            m_Player.Volume = m_Volume;
            m_Player.Open();
            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Start play video : " + path);
            }
        }

        public void StopPlay()
        {
            if (m_Player == null)
            {
                return;
            }
            m_Player.Stop();
            m_Player.Close();
            m_Player = null;
        }

        /// <summary>
        /// Takes the volume as text, e.g. "0.5"; it also applies to later videos.
        /// </summary>
        public void SetPlayerVolume(string value)
        {
            m_Volume = float.Parse(value, CultureInfo.InvariantCulture);
            if (m_Player != null)
            {
                m_Player.Volume = m_Volume;
            }
        }
    }
}
