/*
 * Loads one asset bundle for an AR node, places its root prefab under this object, then loads the
 * video, image, audio and text resources listed in its config into dictionaries keyed by resource
 * id. Init runs as a coroutine and sets PrepareReady when it ends, whether or not loading worked.
 * ResourcesReady is set separately, through a counter that LoadResource fills and each loader
 * decrements. OnDestroy and Dispose return the bundle and the image and audio paths acquired
 * through the managers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;


namespace DraveRix{
	public class SPPAssetBundleBehaviour : SPPNodeBehaviour
	{
		public SPPAssetBundle_Ver0_0_1 SppAssetBundle;
		public MonoBehaviour InitRootBehaviour;
		public string BundlePath;
		public GameObject BundleRoot;

		/// <summary>
		/// Video entries hold only file paths, while the image, audio and text dictionaries hold
		/// loaded data. Image and audio lists grow in the order their callbacks arrive.
		/// </summary>
		public Dictionary<string, List<string>> VideoResPathDict = new Dictionary<string, List<string>> ();
		public Dictionary<string, List<AudioClip>> AudioClipResDict = new Dictionary<string, List<AudioClip>> ();
		public Dictionary<string, List<Texture2D>> ImageResDict = new Dictionary<string, List<Texture2D>>();
		public Dictionary<string, List<string>> TextResDict = new Dictionary<string, List<string>>();

		private SPPABConfig assetBundleConfig;
		/// <summary>
		/// The number of resources still pending. Reaching zero sets ResourcesReady.
		/// </summary>
		private int resourceReadyCount = 0;
		/// <summary>
		/// Paths acquired from the audio and texture managers, each recorded once so that OnDestroy
		/// knows what to release.
		/// </summary>
		private List<string> audioClipResPathList = new List<string> ();
		private List<string> imageResPathList = new List<string> ();

		public bool ResourcesReady = false;
		public bool PrepareReady = false;

		private void Awake()
		{      
		}

		public IEnumerator Init(MonoBehaviour initRootBehaviour, SPPAssetBundle_Ver0_0_1 sppAssetBundle)
		{ 
			// isPreparing is inherited state and stays true for the whole coroutine.
			isPreparing = true;
			var resKey = Utils.GetAssetBundlePlatformKey();
			var bundleResInfo = sppAssetBundle.ResGroup.GetResourceInfo (resKey);
			if (bundleResInfo != null) 
			{ 
				// Only the first file of the platform-specific resource is used as the bundle
				// path.
				BundlePath = LocalFileManager.GetResourcePath(bundleResInfo.Files [0]);
				AssetBundleManager.BundleReadyCallbackArgs readyArgs = null;
				AssetBundleManager.Instance.Request (BundlePath, delegate(AssetsManagerBase.AssetReadyCallbackArgs args) 
					{
						readyArgs = args as AssetBundleManager.BundleReadyCallbackArgs;
					});
				// The request reports through a callback, so the coroutine checks once per frame
				// until the callback has set readyArgs.
				while (readyArgs == null) {
					yield return 0;
				}
				if (readyArgs.IsSuccessed) {
					GameObject go = null;
					try {
						// Any exception while instantiating or parenting destroys the partial
						// object and leaves isInitSuccessed unset, so no resources are loaded.
						go = GameObject.Instantiate (readyArgs.RootPrefab) as GameObject;
						// Zero local position, identity rotation and unit scale make the prefab
						// sit exactly on this node.
						go.transform.SetParent (this.transform);
						go.transform.localPosition = Vector3.zero;
						go.transform.localRotation = Quaternion.identity;
						go.transform.localScale = Vector3.one;
						BundleRoot = go;
						// Keeps the path the manager reported, which OnDestroy later passes to
						// Release.
						BundlePath = readyArgs.Path;
						this.isInitSuccessed = true;
					} catch (Exception) {
						if (go != null) 
						{
							GameObject.Destroy (go);                                  
						}
					}
					if (this.isInitSuccessed) 
					{                              
						if (sppAssetBundle.ABConfig == null) 
						{
							// Without a config there is nothing more to load, so resources count
							// as ready at once.
							ResourcesReady = true;
						} 
						else 
						{                                        
							assetBundleConfig = sppAssetBundle.ABConfig;
							// Loading runs on the caller's MonoBehaviour, and Init waits for it
							// before setting PrepareReady.
							yield return initRootBehaviour.StartCoroutine (this.LoadResource ());
						}
					} 
				}
			}
			// Reached on every path, including a missing platform resource or a failed load.
			// PrepareReady only means Init has ended.
			PrepareReady = true;
			isPreparing = false;
		}
			
		public override bool Show(bool active)
		{
			base.Show (active);
			if (BundleRoot != null) {
				BundleRoot.SetActive (active);
			}
			// Returns true whatever base.Show returned.
			return true;
		}
			
		void OnDestroy()
		{
			// Releases the bundle, then each texture and audio path, each recorded once. They are
			// forgotten after, so Dispose followed by the destroy releases them only once.
			if (BundlePath != null && AssetBundleManager.Instance != null) 
			{
				AssetBundleManager.Instance.Release (BundlePath, null);
			}
			BundlePath = null;

			foreach(var path in imageResPathList)
			{
				AssetTextureManager.Instance.Release (path, null);
			}
			imageResPathList.Clear ();

			foreach (var path in audioClipResPathList) 
			{
				AssetAudioManager.Instance.Release (path, null);
			}
			audioClipResPathList.Clear ();
		}

        public override void Dispose()
        {
            OnDestroy();
        }

        private IEnumerator LoadResource()
		{
			// Reset before counting. If the config lists no items, the count stays zero and no
			// loader runs, so this method never sets ResourcesReady.
			resourceReadyCount = 0;
			// Every item is counted before any load starts; the callbacks count down against the total.
			foreach (var infoItem in assetBundleConfig.ResourceInfoDict)
			{
				resourceReadyCount += infoItem.Value.Resources.Count;
			}
			foreach (var infoItem in assetBundleConfig.ResourceInfoDict)
			{                                      
				foreach (var resGroup in infoItem.Value.Resources) 
				{	
					string loadPath = null;
					switch (infoItem.Value.ResourcesType)
					{
						case ResourceType.Video:
							// Video uses the entry chosen by OptimalVideoResPicker.LowOrHigh();
							// only its path is stored.
							loadPath = LocalFileManager.GetResourcePath(resGroup.GetResourceInfo(OptimalVideoResPicker.LowOrHigh()).Files[0]);
							LoadVideo(loadPath, infoItem.Key);
							break;
						case ResourceType.Model3D:
							// Model3D items are not loaded here. They only count down, so the
							// total can still reach zero.
							DecreseResourceReadyCount ();
							break;
						case ResourceType.Image:
							// Images use the "template" entry, and ComposePathForWWW rewrites the
							// path before the texture manager loads it.
							loadPath = LocalFileManager.GetResourcePath(resGroup.GetResourceInfo("template").Files[0]);
							loadPath = Utils.ComposePathForWWW(loadPath);
							LoadImage(loadPath, infoItem.Key);
							break;
						case ResourceType.Audio:
							// The key the downloader fetched for audio: highRes, else lowRes.
							loadPath = LocalFileManager.GetResourcePath((resGroup.GetResourceInfo("highRes") ?? resGroup.GetResourceInfo("lowRes")).Files[0]);
							loadPath = Utils.ComposePathForWWW(loadPath);
							LoadAudio(loadPath, infoItem.Key);
							break;
						case ResourceType.Text:
							LoadText(resGroup, infoItem.Key);
							break;
					}
					// One item is dispatched per frame. Image and audio loads may still be running
					// when this loop ends.
					yield return 0;
				}
			}
		}
			
		private void LoadVideo(string resPath,string resComId)
		{
			if (!VideoResPathDict.ContainsKey (resComId)) 
			{
				List<string> paths = new List<string> ();
				paths.Add (resPath);
				VideoResPathDict.Add (resComId, paths);
			} 
			else 
			{
				VideoResPathDict [resComId].Add (resPath);
			}         
			// Video, text and Model3D count down at once; images and audio count down later, from
			// their callbacks. Example: 2 images and 1 text give a total of 3. The text drops it
			// to 2 during the loop, and ResourcesReady is set only when the second image callback
			// brings it to 0.
			DecreseResourceReadyCount ();
		}
			
		private void LoadImage(string resPath, string resComId)
		{
			AssetTextureManager.Instance.Request(resPath, delegate(AssetsManagerBase.AssetReadyCallbackArgs args) {
                // The callback can arrive after this component is destroyed. Unity's null check
                // catches that, and the texture it acquired is given back.
                if (this == null)
                {
                    if (args.IsSuccessed)
                    {
                        AssetTextureManager.Instance.Release(args.Path, null);
                    }
                    return;
                }
				if (args.IsSuccessed) {
					var _args = args as AssetTextureManager.TextureReadyCallbackArgs;	               
					if (!ImageResDict.ContainsKey (resComId)) {
						var list = new List<Texture2D> ();
						list.Add (_args.Tex as Texture2D);
						ImageResDict.Add (resComId, list);
					} else {
						ImageResDict [resComId].Add (_args.Tex as Texture2D);
					}					               
					// The path is recorded once, so OnDestroy releases it once.
					if (imageResPathList.Exists (delegate(string path) {
						return path == _args.Path;
					}) == false) {
						imageResPathList.Add (_args.Path);
					}
				} 
				// Decremented even when the request failed, so ResourcesReady means every load
				// finished, not that every load succeeded. The audio loader does the same.
				DecreseResourceReadyCount ();
			});
		}

		private void LoadAudio(string resPath, string resComId)
		{
			AssetAudioManager.Instance.Request(resPath, delegate(AssetsManagerBase.AssetReadyCallbackArgs args) {
                if (this == null)
                {
                    if (args.IsSuccessed)
                    {
                        AssetAudioManager.Instance.Release(args.Path, null);
                    }
                    return;
                }

				if (args.IsSuccessed) {
					var _args = args as AssetAudioManager.AudioReadyCallbackArgs;	               
					if (!AudioClipResDict.ContainsKey (resComId)) {
						var list = new List<AudioClip> ();
						list.Add (_args.Clip);
						AudioClipResDict.Add (resComId, list);
					} else {
						AudioClipResDict [resComId].Add (_args.Clip);
					}
					if (audioClipResPathList.Exists (delegate(string path) {
						return path == _args.Path;
					}) == false) {
						audioClipResPathList.Add (_args.Path);
					}
				} 
				DecreseResourceReadyCount ();
			});
		}

		private void LoadText(ResourceGroup_Ver0_0_1 resGroup,string resComId)
        {
          
			if (!TextResDict.ContainsKey (resComId)) {
				var list = new List<string> ();
				// The text comes straight from the group's "text" entry; nothing is loaded from
				// disk.
				list.Add (resGroup.GetResourceInfo ("text").Text);
				TextResDict.Add (resComId, list);
			} else {
				TextResDict [resComId].Add (resGroup.GetResourceInfo ("text").Text);
			}
			DecreseResourceReadyCount ();
		}

		private void DecreseResourceReadyCount()
		{
			resourceReadyCount --;
			// Checks for exactly zero, so ResourcesReady is set only on the last decrement.
			if (resourceReadyCount == 0) {                              
				ResourcesReady = true;
			}
		}
	}
}
