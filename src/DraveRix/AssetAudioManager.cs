/*
 * Loads audio clips from a path via WWW, caches one entry per path, and reports each result
 * through the base class's LoadCompleted. LoadAsset either answers from the cache or starts the
 * LoadAudioFromFile coroutine, and UnloadAsset destroys the cached clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
	public class AssetAudioManager : AssetsManagerBase
	{
		/// <summary>
		/// Set in Awake, so Instance is null until this component has awoken.
		/// </summary>
		private static AssetAudioManager s_Instance;
		private Dictionary<string, AudioInfo> audiosDict = new Dictionary<string, AudioInfo>();

		public static AssetAudioManager Instance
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
			// An entry whose clip is still null means a download is running, so that request gets
			// no call of its own here.
			if (audiosDict.ContainsKey(path) && audiosDict[path].Clip!=null) {
				LoadCompleted (new AudioReadyCallbackArgs {
					IsSuccessed = true, 
					Path = path, 
					Clip = audiosDict[path].Clip
				}, path);
			} else if(!audiosDict.ContainsKey(path)){
				StartCoroutine (LoadAudioFromFile (path));
			}
		}

		protected override void UnloadAsset(string path)
		{
			if (audiosDict.ContainsKey (path)) {
				if (audiosDict [path].Clip != null) {
					DestroyImmediate (audiosDict [path].Clip);
				}
				audiosDict.Remove (path);
			}
		}

		IEnumerator LoadAudioFromFile(string path){
			using (WWW www = new WWW(path)) {
				AudioInfo info = new AudioInfo { Path = path };
				// Added before yielding so repeat requests during the download start no second
				// one.
				audiosDict.Add (path, info);
				yield return www;
				// Stops without reporting if the base no longer tracks this path.
				if (!assetsDict.ContainsKey (path)) {
					yield break;
				}
				if (www.error == null) {
					info.Clip = www.GetAudioClip(false, true);
					LoadCompleted (new AudioReadyCallbackArgs {
						IsSuccessed = true, 
						Path = path, 
						Clip = info.Clip
					}, path);
				} else {
					// Removing the entry lets a later LoadAsset retry, and IsSuccessed is left
					// unset.
					if (audiosDict.ContainsKey (path)) {
						audiosDict.Remove (path);
					}
					LoadCompleted(new AudioReadyCallbackArgs {
						Path = path
					}, path);
				}

			}
		}

		public class AudioReadyCallbackArgs : AssetReadyCallbackArgs{
			public AudioClip Clip;
		}

		private class AudioInfo{
			public string Path;
			public AudioClip Clip;
		}
	}
}
