/*
 * Adapts a sibling SPVideoPlayer to the remote video player interface. It converts integer flags
 * to booleans, forwards playback calls, and turns the player's end-of-video event into the
 * optional callback passed to Open. RequireComponent keeps the player present on the same
 * GameObject, and the Player property finds it lazily and caches it.
 */
using UnityEngine;
using System;
using ZenbeRio;

namespace DraveRix
{
    [RequireComponent(typeof(SPVideoPlayer))]
    public class TemplateVideoBehaviour : AbstractRemoteVideoPlayerBehaviour 
    {
        private SPVideoPlayer m_Player;

        private Action m_VideoEndCallback;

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

        public override void Open(string path, int autoPlay, int loop, int transparentType, int scaleMode, Action endCallback = null)
        {
            m_VideoEndCallback = endCallback;

            // Removing before adding keeps a single subscription, so calling Open again does not
            // fire the end callback twice.
            Player.VideoReachEndEvent -= Player_VideoReachEndEvent;
            Player.VideoReachEndEvent += Player_VideoReachEndEvent;

            // Any value above zero enables auto-play or looping. The player is initialised, then
            // closed and reopened so the new path takes effect even if a video was already open.
            Player.Init(path, autoPlay > 0, loop > 0, transparentType, scaleMode);
            Player.Close();
            Player.Open();
        }

        void Player_VideoReachEndEvent (object sender, EventArgs e)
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

        /// <summary>
        /// The seek result is ignored. Only the outcome of Play is returned.
        /// </summary>
        public override bool Restart()
        {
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
        public override bool IsReady()
        {
            return Player.IsReady;
        }
        public override bool IsEnd()
        {
            return Player.IsEnd;
        }
    }
}
