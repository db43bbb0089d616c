/*
 * Defines overridable video player controls whose defaults describe an absent player. Sizes,
 * length, position and download progress return zero. State queries and playback commands return
 * false, and the setters and both Open overloads do nothing.
 */
using System;
using UnityEngine;


namespace ZenbeRio
{
	public class AbstractRemoteVideoPlayerBehaviour : MonoBehaviour
	{
		public virtual void SetVideoWidget(string id, Action callback)
		{
		}

		public virtual void SetAutoPlay(bool auto)
		{
		}

		public virtual void SetLoop(bool loop)
		{
		}

		public virtual void SetVolume(float value)
		{
		}

		public virtual void SetFullscreen(bool fullscreen)
		{
		}

		public virtual int GetVideoWidth()
		{
			return 0;
		}

		public virtual int GetVideoHeight()
		{
			return 0;
		}

		public virtual int GetVideoLength()
		{
			return 0;
		}

		public virtual int GetCurrentPosition()
		{
			return 0;
		}

		public virtual bool IsDownloaded()
		{
			return false;
		}

		public virtual bool IsReady()
		{
			return false;
		}

		public virtual bool IsEnd()
		{
			return false;
		}

		public virtual bool Play()
		{
			return false;
		}

		public virtual bool Restart()
		{
			return false;
		}

		public virtual bool Pause()
		{
			return false;
		}

		public virtual bool Stop()
		{
			return false;
		}

		/// <summary>
		/// Unlike the other commands, SeekTo reports success by default, even though nothing is
		/// sought.
		/// </summary>
		public virtual bool SeekTo(int position)
		{
			return true;
		}

		public virtual int GetDownloadProgress()
		{
			return 0;
		}

		public virtual void Open()
		{
		}

		/// <summary>
		/// By default this overload never calls endCallback, so a caller waiting on it gets no
		/// call.
		/// </summary>
		public virtual void Open(string path, int autoPlay, int loop, int transparentType, int scaleMode, Action endCallback)
		{
		}
	}
}
