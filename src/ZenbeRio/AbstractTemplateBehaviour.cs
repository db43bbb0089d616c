/*
 * Base template component that reports itself ready and by default offers no text, image, audio or
 * video resources. Each getter returns null rather than an empty dictionary, so callers have to
 * check for null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractTemplateBehaviour : MonoBehaviour
	{
		public virtual bool IsReady()
		{
			return true;
		}

		public virtual Dictionary<string, List<string>> GetTextResources()
		{
			return null;
		}

		public virtual Dictionary<string, List<Texture2D>> GetImageResources()
		{
			return null;
		}

		public virtual Dictionary<string, List<AudioClip>> GetAudioResources()
		{
			return null;
		}

		public virtual Dictionary<string, List<string>> GetVideoResources()
		{
			return null;
		}
	}
}
