/*
 * Registers image patterns by their IeID, creating one controller GameObject per pattern, and lets
 * static callers show, hide or look up that controller. Start subscribes to each EasyAR camera's
 * found and lost callbacks, maps the EasyAR target back to a registered pattern, and raises the
 * static found and lost events. Download and build completions from each controller are relayed as
 * static events that also carry the controller's GameObject. ShowPattern keeps a
 * least-recently-shown list, so no more than MaxARContentNumberInTheScene patterns keep built
 * content. Every static method goes through Instance, so an ImageTargetManager must exist in the
 * scene before any of them is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
	public class ImageTargetManager : MonoBehaviour
	{
		public static event EventHandler<TargetFoundEventArgs> TargetFoundEvent;
		public static event EventHandler<TargetLostEventArgs> TargetLostEvent;
		public static event EventHandler<ProjectResourcesDownloadCompletedEventArgs> ProjectResourcesDownloadCompletedEvent;
		public static event EventHandler<ProjectContentBuildCompletedEventArgs> ProjectContentBuildCompletedEvent;

		private static ImageTargetManager s_Instance;
		public static ImageTargetManager Instance
		{
			get
			{
				// Falls back to a scene search when Awake has not yet run; if no manager exists
				// this stays null and the static methods below fail on it.
				if (s_Instance == null)
					s_Instance = FindObjectOfType<ImageTargetManager>();
				return s_Instance;
			}
		}

		/// <summary>
		/// Upper bound on patterns whose content stays alive; ShowPattern destroys the oldest
		/// beyond this count.
		/// </summary>
		public int MaxARContentNumberInTheScene = 2;

		/// <summary>
		/// One entry per IeID; AddTarget never replaces an existing entry.
		/// </summary>
		private Dictionary<string, PatternGroup> m_TrackableIDPatternGroupDict = new Dictionary<string, PatternGroup>();
		/// <summary>
		/// IeIDs in show order, oldest first and most recent last, each at most once; every entry
		/// must also be a key in the dictionary, because ShowPattern looks evicted IDs up there.
		/// </summary>
		private List<string> m_ContentCacheList = new List<string>();

		void Awake()
		{
			s_Instance = this;
		}

		void Start()
		{
			foreach (EasyAR.ARCameraBaseBehaviour arCameraBaseBehaviour in EasyAR.ARBuilder.Instance.ARCameraBehaviours) 
			{
				arCameraBaseBehaviour.TargetFound += OnTargetFound;
				arCameraBaseBehaviour.TargetLost += OnTargetLost;
			}
		}

		/// <summary>
		/// 添加扫描目标到ImageTargetManager
		/// </summary>
		/// <param name="t">图片扫描包解析类</param>
		public static void AddTarget(TargetManager.AddTargetEventArgs t)
		{
			foreach(ARPattern pattern in t.ARPatterns)
			{
				// A new IeID gets a controller; a known IeID keeps its original pattern and
				// controller and, if asked, only restarts the download.
				if (!Instance.m_TrackableIDPatternGroupDict.ContainsKey(pattern.IeID))
				{
					Instance.m_TrackableIDPatternGroupDict[pattern.IeID] = new PatternGroup()
					{
						Pattern = pattern,
						Controller = Instance.CreateController(pattern, t.IsNeedDownloadOnCreate)
					};

					if (Config.EnableDebugLog())
						Debug.Log(string.Format("[Unity] Add target  and create controller : {0}", pattern.IeID));
				}
				else
				{
					if(t.IsNeedDownloadOnCreate)
						Instance.m_TrackableIDPatternGroupDict[pattern.IeID].Controller.StartDownLoad();
				}
			}
		}

		/// <summary>
		/// 从ImageTargetManager移除扫描目标
		/// </summary>
		/// <param name="patterns">图片扫描包解析类</param>
		public static void RemoveTarget(List<ARPattern> patterns)
		{
			foreach(ARPattern pattern in patterns)
			{
				if (Instance.m_TrackableIDPatternGroupDict.ContainsKey(pattern.IeID)) 
				{
					// The controller is invalidated before the entry is dropped, and the ID also
					// leaves the cache list so ShowPattern's eviction never looks up a missing
					// key.
					Instance.m_TrackableIDPatternGroupDict[pattern.IeID].Controller.InvalidController();
					Instance.m_TrackableIDPatternGroupDict.Remove(pattern.IeID);

					if (Instance.m_ContentCacheList.Contains(pattern.IeID)) 
						Instance.m_ContentCacheList.Remove(pattern.IeID); 
				
					if (Config.EnableDebugLog())
						Debug.Log(string.Format("[Unity] Remove target {0} and destroy controller : {1}", pattern.ImageTarget != null ? pattern.ImageTarget.Id : 0, pattern.IeID));
				}
			}
		}

		/// <summary>
		/// 显示图片扫描包对应的控制器
		/// </summary>
		/// <param name="pattern">图片扫描包解析类</param>
		public static bool ShowPattern(ARPattern pattern, bool showUFO = true)
		{
			if (Instance.m_TrackableIDPatternGroupDict.ContainsKey(pattern.IeID))
			{
				// Removing before adding moves the ID to the end without duplicating it. With a
				// cap of 2 and list [A,B]: showing B gives [A,B]; showing C gives [A,B,C], then
				// A's content is destroyed, leaving [B,C].
				if (Instance.m_ContentCacheList.Contains(pattern.IeID)) 
					Instance.m_ContentCacheList.Remove(pattern.IeID); 
				Instance.m_ContentCacheList.Add (pattern.IeID);

				// The ID just added is last, so with a cap of at least 1 it is never evicted here.
				while(Instance.m_ContentCacheList.Count > Instance.MaxARContentNumberInTheScene)
				{
					Instance.m_TrackableIDPatternGroupDict[Instance.m_ContentCacheList[0]].Controller.DestroyContent();

					if (Config.EnableDebugLog())
						Debug.Log(string.Format("[Unity] Destory ar content : {0}", Instance.m_ContentCacheList[0]));

					Instance.m_ContentCacheList.RemoveAt(0);
				}

				Instance.m_TrackableIDPatternGroupDict[pattern.IeID].Controller.Show(showUFO);
				if (Config.EnableDebugLog())
					Debug.Log(string.Format("[Unity] Show pattern content : {0}", pattern.IeID));
				return true;
			}
			else
			{
				if (Config.EnableDebugError())
					Debug.LogError(string.Format("[Unity] Show pattern but can't found controller : {0}", pattern.IeID));
				// An unknown IeID leaves the cache list unchanged.
				return false;
			}
		}

		/// <summary>
		/// 隐藏图片扫描包对应的控制器
		/// </summary>
		/// <param name="pattern">图片扫描包解析类</param>
		public static bool HidePattern(ARPattern pattern)
		{
			if (Instance.m_TrackableIDPatternGroupDict.ContainsKey(pattern.IeID))
			{
				// Hiding leaves the ID in the cache list, so hidden content still counts toward
				// the cap until it is evicted or removed.
				Instance.m_TrackableIDPatternGroupDict[pattern.IeID].Controller.Hide();
				if (Config.EnableDebugLog())
					Debug.Log(string.Format("[Unity] Hide pattern content : {0}", pattern.IeID));
				return true;
			}
			else
			{
				if (Config.EnableDebugError())
					Debug.LogError(string.Format("[Unity] Hide pattern but can't found controller : {0}", pattern.IeID));
				return false;
			}
		}

		/// <summary>
		/// 查找对应图片扫描包的扫描控制器
		/// </summary>
		public static ImageTargetController GetControllerWithPattern(ARPattern pattern) 
		{
			if (Instance.m_TrackableIDPatternGroupDict.ContainsKey(pattern.IeID))
				return Instance.m_TrackableIDPatternGroupDict[pattern.IeID].Controller;
			
			// Returns null for a pattern that was never added or has been removed.
			return null;
		}


		private ImageTargetController CreateController(ARPattern pattern, bool isDownloadOnCreate = false)
		{
			GameObject controller = new GameObject (pattern.IeID);
			ImageTargetController imageTargetController = controller.AddComponent<ImageTargetController> ();
			imageTargetController.Init (pattern);
			// Handlers are attached before the optional download starts, so a completion raised
			// from StartDownLoad already has a subscriber.
			imageTargetController.ProjectResourcesDownloadCompletedEvent += OnProjectResourcesDownloadCompleted;
			imageTargetController.ProjectContentBuildCompletedEvent += OnProjectContentBuildCompleted;
			
			if (isDownloadOnCreate)
				imageTargetController.StartDownLoad ();

			return imageTargetController;
		}

		private void OnProjectResourcesDownloadCompleted(object sender, ImageTargetController.ProjectResourceDownloadCompletedEventArgs e)
		{
			// The controller is found by indexing the dictionary, so the pattern must still be
			// registered when the completion arrives.
			if (ProjectResourcesDownloadCompletedEvent != null) 
				ProjectResourcesDownloadCompletedEvent (this, new ProjectResourcesDownloadCompletedEventArgs () 
					{
						IsSuccessed = e.IsSuccessed,
						Pattern = e.Pattern,
						TargetObject = Instance.m_TrackableIDPatternGroupDict[e.Pattern.IeID].Controller.gameObject
					});
		}
			
		private void OnProjectContentBuildCompleted(object sender, ImageTargetController.ProjectContentBuildCompletedEventArgs e)
		{
			// Same relay as the download completion; here the object goes in the args' TargetOject
			// field.
			if (ProjectContentBuildCompletedEvent != null) 
				ProjectContentBuildCompletedEvent (this, new ProjectContentBuildCompletedEventArgs () 
					{
						IsSuccessed = e.IsSuccessed,
						Pattern = e.Pattern,
						TargetOject = Instance.m_TrackableIDPatternGroupDict[e.Pattern.IeID].Controller.gameObject
					});
		}


		private void OnTargetFound(EasyAR.ARCameraBaseBehaviour arCameraBaseBehaviour, EasyAR.TargetAbstractBehaviour targetBehaviour, EasyAR.Target target)
		{
			string uID = null;

			// Maps the EasyAR target back to an IeID by image target Id, skipping patterns whose target
			// failed to set up; if several patterns share that Id, the last one enumerated wins.
			// Targets not registered here raise no event.
			foreach(KeyValuePair<string, PatternGroup> keyValue in m_TrackableIDPatternGroupDict) 
			{
				if (keyValue.Value.Pattern.ImageTarget != null && keyValue.Value.Pattern.ImageTarget.Id == target.Id)
					uID = keyValue.Key;
			}
			if (TargetFoundEvent != null && !string.IsNullOrEmpty(uID))
			{
				TargetFoundEvent(this, new TargetFoundEventArgs() 
					{ 
						Pattern = m_TrackableIDPatternGroupDict[uID].Pattern,
						TargetObject = m_TrackableIDPatternGroupDict[uID].Controller.gameObject
					});
			}
		}

		/// <summary>
		/// Uses the same Id-to-IeID mapping as OnTargetFound.
		/// </summary>
		private void OnTargetLost(EasyAR.ARCameraBaseBehaviour arCameraBaseBehaviour, EasyAR.TargetAbstractBehaviour targetBehaviour, EasyAR.Target target)
		{
			string uID = null;

			foreach(KeyValuePair<string, PatternGroup> keyValue in m_TrackableIDPatternGroupDict) 
			{
				if (keyValue.Value.Pattern.ImageTarget != null && keyValue.Value.Pattern.ImageTarget.Id == target.Id)
					uID = keyValue.Key;
			}
			if (TargetLostEvent != null && !string.IsNullOrEmpty(uID))
			{
				TargetLostEvent(this, new TargetLostEventArgs() 
					{ 
						Pattern = m_TrackableIDPatternGroupDict[uID].Pattern,
						TargetObject = m_TrackableIDPatternGroupDict[uID].Controller.gameObject
					});
			}
		}

		/// <summary>
		/// Pairs a registered pattern with the controller created for it.
		/// </summary>
		private class PatternGroup
		{
			public ARPattern Pattern;
			public ImageTargetController Controller;
		}


		public class TargetFoundEventArgs : EventArgs
		{
			public ARPattern Pattern;
			public GameObject TargetObject;
		}

		public class TargetLostEventArgs : EventArgs
		{
			public ARPattern Pattern;
			public GameObject TargetObject;
		}

		public class ProjectResourcesDownloadCompletedEventArgs : EventArgs
		{
			public bool IsSuccessed;
			public ARPattern Pattern;
			public GameObject TargetObject;
		}

		/// <summary>
		/// The GameObject is carried in TargetOject.
		/// </summary>
		public class ProjectContentBuildCompletedEventArgs : EventArgs
		{
			public bool IsSuccessed;
			public ARPattern Pattern;
			public GameObject TargetOject;
		}
	}
}
