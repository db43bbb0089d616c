/*
 * Runs the AR scene of the app: it turns messages from the native UI and target load, unload,
 * found and lost events into changes of tracking, cloud recognition, the scan-line effect and the
 * AR content on show, and it reports each step back through NativeUIPlugin. Scene and ie requests
 * go to TargetManager. OnLoadedPatterns matches their results back by request ID through
 * m_RequestingSceneDict and m_RequestIeIDs, which coroutines poll once per frame. SetupScene is
 * the shared reset: it records the flags that ResumePreview reapplies, stops every coroutine,
 * recentres the main camera and can hide the shown patterns. The static entry points all act on
 * the Instance singleton. Content that needs authorisation goes through a barcode certification
 * loop before it is shown.
 */
using EasyAR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Umeng;

namespace DraveRix
{
    public class ARSceneManager : MonoBehaviour
    {
        /// <summary>
        /// Pending scene loads by request ID. A null value means the result has not arrived yet, a
        /// list means it loaded, and a missing key means it failed or was cleared. SetupScene
        /// clears the whole map.
        /// </summary>
        private Dictionary<uint, List<ARPattern>> m_RequestingSceneDict = new Dictionary<uint, List<ARPattern>>();
        /// <summary>
        /// Patterns on show right now. Only the keys are read and every value stored is true.
        /// Several methods take the first key as "the" current pattern.
        /// </summary>
        private Dictionary<ARPattern, bool> m_ShowingPatternsDict = new Dictionary<ARPattern, bool>();
        /// <summary>
        /// Every pattern from a successful load. It is kept until an unload removes all entries
        /// with the same IeID, and ShowARWithIeID searches it.
        /// </summary>
        private Dictionary<ARPattern, bool> m_AllLoadedPatternsDict = new Dictionary<ARPattern, bool>();
        /// <summary>
        /// Set by PausePreview and cleared at the end of ResumePreview. While it is set, target
        /// found and lost events are ignored.
        /// </summary>
        private bool m_IsPausePreview;
        /// <summary>
        /// Gate for OnProductCertifying. EnableBarCodeScanMode sets it, and only during
        /// BarCodeScanning; every SetupScene resets it to false.
        /// </summary>
        private bool m_EnableBarCodeScan;
        //保存ieID信息
        private Dictionary<uint, string> m_RequestIeIDs = new Dictionary<uint, string>();
        //如果没加载AR,在下载完成后加载并且请求显示AR
        private string m_LoadAndShowIeID = string.Empty;

        /// <summary>
        /// Assign through SceneStatus rather than this field, so that listeners are told of the
        /// change.
        /// </summary>
        private SceneState m_SceneStatus = SceneState.Init;

        /// <summary>
        /// Idle follows StandBy, Init waits for a target, Found means a target is tracked,
        /// Untracking shows content with no target, BarCodeScanning covers certification, and ARKit
        /// means the ARKit SDK has been selected.
        /// </summary>
        public enum SceneState
        {
            Idle,
            Init,
            Found,
            Untracking,
            BarCodeScanning,
			ARKit,
        }

        public class ARSceneStatusChangedEventArgs : EventArgs
        {
            public SceneState Status;
        }

        public SceneState SceneStatus
        {
            get { return m_SceneStatus; }
            // The event fires on every assignment, even when the new value equals the old one.
            set
            {
                m_SceneStatus = value;
                if (ARSceneStatusChangedEvent != null)
                {
                    ARSceneStatusChangedEvent(this, new ARSceneManager.ARSceneStatusChangedEventArgs { Status = m_SceneStatus });
                }
            }
        }
        /// <summary>
        /// These hold the last values passed to SetupScene so that ResumePreview can restore the
        /// same setup after a pause. They start as true, and the direct calls in Start do not
        /// change them.
        /// </summary>
        private bool m_IsTrackActive = true;
        private bool m_IsCloudActive = true;
        private bool m_IsScanLineActive = true;

        /// <summary>
        /// Static events, so handlers are attached to the class and not to one instance.
        /// </summary>
        public static event EventHandler<ARSceneStatusChangedEventArgs> ARSceneStatusChangedEvent;

        public static event EventHandler ResetARContentEvent;

        public class ChangeCameraEventArgs : EventArgs
        {
            public CameraDeviceBaseBehaviour.DeviceType Device;
        }

        public static event EventHandler<ChangeCameraEventArgs> ChangeCameraEvent;

        private List<ImageTrackerBaseBehaviour> m_Trackers;
        private ARKitManager m_ARKit;

        /// <summary>
        /// Fetched from ARBuilder on first use and cached from then on.
        /// </summary>
        private List<ImageTrackerBaseBehaviour> Trackers
        {
            get
            {
                if (m_Trackers == null)
                {
                    m_Trackers = ARBuilder.Instance.ImageTrackerBehaviours;
                }
                return m_Trackers;
            }
        }

        private static ARSceneManager s_Instance;
        /// <summary>
        /// Awake normally sets the field. The scene search only covers calls made before that, and
        /// the result stays null when no ARSceneManager exists.
        /// </summary>
        public static ARSceneManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<ARSceneManager>();
                }
                return s_Instance;
            }
        }

        void Awake()
        {
            s_Instance = this;
        }

        void Start()
        {
            Umeng.Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", NativeUIPlugin.GetChannelName());
            Shader.WarmupAllShaders();

            TargetManager.LoadedPatternEvent += OnLoadedPatterns;
            TargetManager.UnloadedPatternEvent += OnUnloadedPattern;
            ImageTargetManager.TargetFoundEvent += OnTargetFound;
            ImageTargetManager.TargetLostEvent += OnTargetLost;
            TargetManager.AppVersion = NativeUIPlugin.GetVersionName();

            // Sends the cache size to the native side once at startup. QueryCacheSizeEvent sends
            // it again on request.
            GetCacheSize ();

            // Each native message is forwarded to the matching static entry point. The handlers
            // are anonymous, so they cannot be detached later.
            NativeMessageReceiver.PausePreviewEvent += delegate(object sender, EventArgs args)
            {
                PausePreview();
            };
            NativeMessageReceiver.ResumePreviewEvent += delegate(object sender, EventArgs args)
            {
                ResumePreview();
            };
            NativeMessageReceiver.SubmitInvitationCodeEvent += delegate (object sender, NativeMessageReceiver.SubmitInvitationCodeEventArgs args)
            {
                LoadScene(args.InvitationCode);
            };
            NativeMessageReceiver.ShowARImmediatelyEvent += delegate (object sender, NativeMessageReceiver.ShowARImmediatelyEventArgs args)
            {
                LoadSceneAndShow(args.InvitationCode);
            };
            NativeMessageReceiver.ResetARContentEvent += delegate(object sender, EventArgs args)
            {
                ResetARContent();
            };
            NativeMessageReceiver.DismissARContentEvent += delegate(object sender, EventArgs args)
            {
                DismissAR();
            };
            NativeMessageReceiver.TakePhotoEvent += delegate(object sender, EventArgs args)
            {
                CaptureScreenshot();
            };
            NativeMessageReceiver.EnableBarCodeScanEvent += delegate(object sender, EventArgs args)
            {
                EnableBarCodeScanMode();
            };
            NativeMessageReceiver.QuitBarCodeScanModeEvent += delegate(object sender, EventArgs args)
            {
                QuitBarCodeScaneMode();
            };
            NativeMessageReceiver.StopCaptureEvent += delegate(object sender, EventArgs args)
            {
                StopScreenRecording();
            };
            NativeMessageReceiver.ChangeCameraEvent += delegate(object sender, EventArgs args)
            {
                ChangeCamera();
            };
            NativeMessageReceiver.QueryCacheSizeEvent += delegate(object sender, EventArgs args)
            {
                GetCacheSize();
            };
            NativeMessageReceiver.ClearCacheEvent += delegate(object sender, EventArgs args)
            {
                ClearCache();
            };
            NativeMessageReceiver.SceneStandbyEvent += delegate(object sender, EventArgs args)
            {
                StandBy();
            };
            NativeMessageReceiver.SceneStartWorkingEvent += delegate(object sender, EventArgs args)
            {
                StartWorking();
            };
            NativeMessageReceiver.EnableCameraBackgroundEvent += delegate(object sender, EventArgs args)
            {
                EnableRenderReality();
            };
            NativeMessageReceiver.DisableCameraBackgroundEvent += delegate(object sender, EventArgs args)
            {
                DisableRenderReality();
            };

			NativeMessageReceiver.UsingSDKEvent += delegate(object sender, NativeMessageReceiver.UsingSDKEventArgs args) {
				SDKSwitch (args.SDK);
			};

            // The flag arrives as a string, and only the exact text "false" loads the ie without
            // showing it. Any other value, such as "False" or an empty string, shows the AR.
            NativeMessageReceiver.SubmitIeIDEvent += delegate(object sender, NativeMessageReceiver.SubmitIeIDEventArgs args)
            {
                if (args.IsShowAR == "false")
                {
                    LoadSceneWithIeID(args.IeID);
                }
                else
                {
                    ShowARWithIeID(args.IeID);
                }
            };
            NativeMessageReceiver.StartCaptureEvent += delegate(object sender, NativeMessageReceiver.StartCaptureEventArgs args)
            {
                StartScreenRecording(args.IsWithWaterMarker);
            };
			
			NativeMessageReceiver.StartCaptureEventNew += delegate(object sender, NativeMessageReceiver.StartCaptureEventArgs args)
            {
                StartScreenRecordingNew(args.IsWithWaterMarker);
            };

			NativeMessageReceiver.StopCaptureEventNew += delegate(object sender, EventArgs args)
			{
				StopScreenRecordingNew();
			};

			NativeMessageReceiver.PauseCaptureEventNew += delegate(object sender, EventArgs args)
			{
				PauseCaptureEventNew();
			};

			NativeMessageReceiver.ResumeCaptureEventNew += delegate(object sender, EventArgs args)
			{
				ResumeCaptureEventNew();
			};
			// ARKitManager reports its instance through this event. Until it does, m_ARKit stays
			// null, and ARKitRun, ARKitPause and SetARKitPanel then do nothing.
			ARKitManager.StartEvent += GetARkit;
			// Start ends with tracking, cloud recognition and the scan line all off, so nothing is
			// recognised until StartWorking or another SetupScene call turns them on.
			foreach (var tracker in Trackers)
			{
				tracker.StopTrack();
			}
			TargetManager.SetCloudRecognizerActive(false);
				ScanLineImageEffect.Instance.ScanLineOff();
			}

        void Update()
        {
            // Escape takes priority when it and Backspace are both pressed in the same frame.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                NativeUIPlugin.BackKeyPressed();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                NativeUIPlugin.BackspaceKeyPressed();
            }
            KeyCode[] keys = 
                {KeyCode.Alpha0, KeyCode.Alpha1,KeyCode.Alpha2,KeyCode.Alpha3,KeyCode.Alpha4,
                    KeyCode.Alpha5,KeyCode.Alpha6,KeyCode.Alpha7,KeyCode.Alpha8,KeyCode.Alpha9};
            // The array index equals the digit on the key, so pressing Alpha7 sends 7. Several
            // digits pressed in one frame each send a call.
            for (int i = 0; i < keys.Length; i++)
            {
                if (Input.GetKeyDown(keys[i]))
                {
                    NativeUIPlugin.NumberKeyPressed(i);
                }
            }
        }

        /// <summary>
        /// Called when TargetManager finishes a load. On failure it drops the scene request, which
        /// makes the waiting coroutine take its failure path, and for ie requests it reports the
        /// failure to the native side. On success it records the patterns, marks ie loads for
        /// download on create, hands the list to the waiting scene coroutine, registers the
        /// targets, and finally shows any ie that ShowARWithIeID was waiting for.
        /// </summary>
        void OnLoadedPatterns(object sender, TargetManager.AddTargetEventArgs e)
        {
            if (!e.Successed)
            {
                if (m_RequestingSceneDict.ContainsKey(e.RequestID))
                {
                    m_RequestingSceneDict.Remove(e.RequestID);
                }
                if (m_RequestIeIDs.ContainsKey(e.RequestID))
                {
                    // e.Successed is false on this path, so bool.ToString sends "False".
                    NativeUIPlugin.UnityDownLoadCompletedCallBack(m_RequestIeIDs[e.RequestID], e.Successed.ToString());
                    m_RequestIeIDs.Remove(e.RequestID);
                }
                return;
            }
            foreach (var pattern in e.ARPatterns)
            {
                m_AllLoadedPatternsDict[pattern] = true;
            }
            if (m_RequestIeIDs.ContainsKey(e.RequestID))
            {
                m_RequestIeIDs.Remove(e.RequestID);
                // This flag is set before AddTarget is called, so AddTarget sees it.
                e.IsNeedDownloadOnCreate = true;
            }
            if (m_RequestingSceneDict.ContainsKey(e.RequestID))
            {
                // Only request IDs that are still registered receive the list. A request already
                // cleared by SetupScene stays unanswered, even though its patterns are still
                // registered below.
                m_RequestingSceneDict[e.RequestID] = e.ARPatterns;
            }
            ImageTargetManager.AddTarget(e);
            foreach (var pattern in e.ARPatterns)
            {
                // The field is cleared before the call. ShowARWithIeID now finds the pattern in
                // m_AllLoadedPatternsDict and shows it, and a second matching pattern in this loop
                // cannot trigger another show.
                if (pattern.IeID == m_LoadAndShowIeID)
                {
                    m_LoadAndShowIeID = string.Empty;
                    ShowARWithIeID(pattern.IeID);
                }
            }
        }

        void OnUnloadedPattern(object sender, TargetManager.RemoveTargetEventArgs e)
        {
            // For each pattern being unloaded, it is taken off the shown set and all loaded
            // entries sharing its IeID are dropped.
            foreach (var pattern in e.ARPatterns)
            {
                if (m_ShowingPatternsDict.ContainsKey(pattern))
                {
                    m_ShowingPatternsDict.Remove(pattern);
                    // When the last shown pattern goes, the scene returns to scanning with
                    // recognition and the scan line on, and the native side is told the target was
                    // lost.
                    if (m_ShowingPatternsDict.Count == 0)
                    {
                        SetupScene(true, true, true, true);
                        SceneStatus = SceneState.Init;
                        NativeUIPlugin.ARTargetLost(pattern.IeID);
                    }
                }
                // Every loaded object of this ie goes, not only this one: loading a scene again
                // brings new objects for the same ie.
                foreach (var loadedPattern in new List<ARPattern>(m_AllLoadedPatternsDict.Keys))
                {
                    if (loadedPattern.IeID == pattern.IeID)
                    {
                        m_AllLoadedPatternsDict.Remove(loadedPattern);
                    }
                }
            }
            // ImageTargetManager removes the targets only after this class has finished its own
            // bookkeeping.
            ImageTargetManager.RemoveTarget(e.ARPatterns);
        }

        /// <summary>
        /// Ignored while the preview is paused, during barcode scanning and in Idle.
        /// </summary>
        void OnTargetFound(object sender, ImageTargetManager.TargetFoundEventArgs e)
        {
            if (m_IsPausePreview || SceneStatus == SceneState.BarCodeScanning || SceneStatus == SceneState.Idle)
            {
                return;
            }
            // Keeps tracking on, turns cloud recognition and the scan line off, and leaves the
            // shown patterns in place so OnFound can tell whether this one was already on screen.
            // It also stops any earlier found, lost or load coroutine.
            SetupScene(true, false, false, false);
            StartCoroutine(OnFound(e.Pattern));
        }

        /// <summary>
        /// Handles only patterns currently on show. TrackingDisable stops tracking and keeps the
        /// content in untracking mode. A TargetLostDisplay of false resets to scanning. Otherwise
        /// the content stays in untracking mode while tracking stays on, so the target can be found
        /// again.
        /// </summary>
        void OnTargetLost(object sender, ImageTargetManager.TargetLostEventArgs e)
        {
            if (m_IsPausePreview || SceneStatus == SceneState.BarCodeScanning || SceneStatus == SceneState.Idle)
            {
                return;
            }

            if (!m_ShowingPatternsDict.ContainsKey(e.Pattern))
            {
                return;
            }
            if (e.Pattern.ContentConfig.Project_Ver0_0_1.TrackingDisable)
            {
                SetupScene(false, false, false, false);
                StartCoroutine(OnLost(e.Pattern));
            }
            else
            {
                // With no display after the target is lost, this matches the reset in
                // OnUnloadedPattern, and the native UI is shown again as well.
                if (!e.Pattern.ContentConfig.Project_Ver0_0_1.TargetLostDisplay)
                {
                    SetupScene(true, true, true, true);
                    SceneStatus = SceneState.Init;
                    NativeUIPlugin.ARTargetLost(e.Pattern.IeID);
                    NativeUIPlugin.ShowNativeUI();
                }
                else
                {
                    SetupScene(true, false, false, false);
                    StartCoroutine(OnLost(e.Pattern));
                }
            }
        }

        /// <summary>
        /// Common reset used before almost every change of mode. The three enable flags are stored
        /// for ResumePreview, and hidePatterns decides whether the content on show is removed.
        /// </summary>
        void SetupScene(bool enableTrack, bool enableCloudRecognize, bool enableScanLine, bool hidePatterns)
        {
            m_IsTrackActive = enableTrack;
            m_IsCloudActive = enableCloudRecognize;
            m_IsScanLineActive = enableScanLine;
            // Ends any show, load or certification coroutine on this component, so a newer request
            // replaces an older one.
            StopAllCoroutines();
            // Needs a camera tagged MainCamera. Resetting it stops untracking content from keeping
            // the previous camera pose.
            Camera.main.transform.position = Vector3.zero;
            Camera.main.transform.rotation = Quaternion.identity;
            // Pending scene requests are dropped, so results that arrive later are registered as
            // targets but no coroutine waits for them.
            m_RequestingSceneDict.Clear();
            if (hidePatterns)
            {
                foreach (var pattern in m_ShowingPatternsDict.Keys)
                {
                    ImageTargetManager.HidePattern(pattern);
                }
                m_ShowingPatternsDict.Clear();
            }
            m_EnableBarCodeScan = false;
            foreach (var tracker in Trackers)
            {
                if (enableTrack)
                {
                    tracker.StartTrack();                    
                }
                else
                {
                    tracker.StopTrack();
                }
            }
          
            TargetManager.SetCloudRecognizerActive(enableCloudRecognize);
            // Untracking mode is always switched off here. OnLost, OnLoadSceneAndShow and
            // ShowARWithIeID switch it back on after they call this.
            UntrackingModeManager.Instance.DisableUntrackingMode();
            if (enableScanLine)
            {
                ScanLineImageEffect.Instance.ScanLineOn();
            }
            else
            {
                ScanLineImageEffect.Instance.ScanLineOff();
            }
        }

        /// <summary>
        /// Hides every shown pattern except the found one and notes whether the found one was
        /// already shown. The native UI is opened only when the pattern is newly shown. If
        /// certification takes over inside ShowPatterns, its StopAllCoroutines ends this coroutine
        /// and the steps after the yield do not run.
        /// </summary>
        private IEnumerator OnFound(ARPattern pattern)
        {
            bool contain = false;
            foreach (var showingPattern in m_ShowingPatternsDict.Keys)
            {
                if (showingPattern != pattern )
                {
                    ImageTargetManager.HidePattern(showingPattern);
                }
                else
                {
                    contain = true;
                }
            }
            m_ShowingPatternsDict.Clear();

            SceneStatus = SceneState.Found;
            NativeUIPlugin.ARTargetFound(pattern.IeID);
            if (!contain)
            {
                NativeUIPlugin.ShowNativeUI();
            }

            List<ARPattern> patterns = new List<ARPattern>() { pattern };
            yield return StartCoroutine(ShowPatterns(patterns));

            // An empty set here means ImageTargetManager refused to show the pattern, so the scene
            // goes back to Init.
            if (m_ShowingPatternsDict.Count == 0)
            {
                SceneStatus = SceneState.Init;
                NativeUIPlugin.ARTargetLost(pattern.IeID);
            }

            TargetManager.UpdateIe(pattern.IeID);
        }

        /// <summary>
        /// Same hiding and check as OnFound, but it enters Untracking. Once the content is up, it
        /// hands that content's controller to untracking mode.
        /// </summary>
        private IEnumerator OnLost(ARPattern pattern)
        {
            bool contain = false; 
            foreach (var showingPattern in m_ShowingPatternsDict.Keys)
            {
                if (showingPattern != pattern )
                {
                    ImageTargetManager.HidePattern(showingPattern);
                }
                else
                {
                    contain = true;
                }
            }
            m_ShowingPatternsDict.Clear();
            
            SceneStatus = SceneState.Untracking;
            NativeUIPlugin.ARTargetLostEnableUntrackingMode(pattern.IeID);
            if (!contain)
            {
                NativeUIPlugin.ShowNativeUI();
            }

            List<ARPattern> patterns = new List<ARPattern>() { pattern };
            yield return StartCoroutine(ShowPatterns(patterns));

            UntrackingModeManager.Instance.EnableUntrackingMode(ImageTargetManager.GetControllerWithPattern(pattern), true);
        }

        /// <summary>
        /// Asks for a scene config and waits until OnLoadedPatterns either fills in the entry or
        /// removes it. On success it joins the pattern titles with "_" and saves them against the
        /// scene ID. For example, titles "A" and "B" give "A_B".
        /// </summary>
        private IEnumerator OnLoadScene(string sceneID)
        {
            SceneStatus = SceneState.Init;
            NativeUIPlugin.ShowMessage(UIMessage.RequestSceneConfig);

            uint requestID = TargetManager.LoadScene(sceneID, true);
            // Registering a null entry lets OnLoadedPatterns know that this request is being
            // waited for, because it only fills IDs that already exist.
            m_RequestingSceneDict[requestID] = null;
            while (m_RequestingSceneDict.ContainsKey(requestID) && m_RequestingSceneDict[requestID] == null)
            {
                // yield return 0 resumes the coroutine on the next frame.
                yield return 0;
            }
            if (!m_RequestingSceneDict.ContainsKey(requestID) || m_RequestingSceneDict[requestID] == null)
            {
                NativeUIPlugin.ShowMessage(UIMessage.RequestSceneConfigFailedA);
                yield break;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var pattern in s_Instance.m_RequestingSceneDict[requestID])
            {
                sb.Append(string.Format("{0}_", pattern.Title));
            }
            // Removes the trailing underscore. An empty list leaves the string empty.
            if (sb.Length != 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            m_RequestingSceneDict.Remove(requestID);
            NativeUIPlugin.ShowMessage(UIMessage.RequestSceneConfigSuccessed);
            NativeUIPlugin.SaveInviteNumber(sceneID, sb.ToString());
        }

        /// <summary>
        /// Waits the same way as OnLoadScene. It then enters Untracking around the first loaded
        /// pattern. When isShow is false, nothing is drawn, but untracking mode is still enabled on
        /// that pattern's controller.
        /// </summary>
        private IEnumerator OnLoadSceneAndShow(uint requestID, bool isShow = true)
        {
            m_RequestingSceneDict[requestID] = null;
            while (m_RequestingSceneDict.ContainsKey(requestID) && m_RequestingSceneDict[requestID] == null)
            {
                yield return 0;
            }

            if (!m_RequestingSceneDict.ContainsKey(requestID) || m_RequestingSceneDict[requestID] == null)
            {
                NativeUIPlugin.ShowMessage(UIMessage.ReqeustSceneConfigFailedB);
                yield break;
            }
            SceneStatus = SceneState.Untracking;
            // The native side gets only the first pattern's IeID, even when the scene holds
            // several.
            NativeUIPlugin.ARTargetLostEnableUntrackingMode(m_RequestingSceneDict[requestID][0].IeID);
            if (isShow)
            {
                NativeUIPlugin.ShowNativeUI();
                yield return StartCoroutine(ShowPatterns(m_RequestingSceneDict[requestID]));
            }
            UntrackingModeManager.Instance.EnableUntrackingMode(ImageTargetManager.GetControllerWithPattern(m_RequestingSceneDict[requestID][0]), true);
            m_RequestingSceneDict.Remove(requestID);
        }

        /// <summary>
        /// If certify is on, the first pattern that is not authorised diverts everything to
        /// certification. Otherwise each pattern is shown, and only those ImageTargetManager
        /// accepts are recorded. If any pattern has TrackingDisable set, all trackers stop.
        /// </summary>
        private IEnumerator ShowPatterns(List<ARPattern> patterns, bool certify = true)
        {
            if (certify)
            {
                ARPattern uncertifiedPattern = CheckContentAuth(patterns);
                if (uncertifiedPattern != null)
                {
                    // Stops the calling OnFound, OnLost or OnLoadSceneAndShow too, so none of
                    // their steps after ShowPatterns run.
                    StopAllCoroutines();
                    StartCoroutine(OnProductCertifying(uncertifiedPattern));
                    yield break;
                }
            }

            bool disableTracking = false;
            foreach (var pattern in patterns)
            {
                if (pattern.ContentConfig.Project_Ver0_0_1.TrackingDisable)
                {
                    disableTracking = true;
                }
                if (ImageTargetManager.ShowPattern(pattern, true))
                {
                    m_ShowingPatternsDict[pattern] = true;
                }
            }
            if (disableTracking)
            {
                foreach (var tracker in Trackers)
                {
                    tracker.StopTrack();
                }
            }
        }

        /// <summary>
        /// Returns the first pattern whose auth flag is on and whose app ID is not yet authorised.
        /// It returns null when all pass or the list is empty.
        /// </summary>
        private ARPattern CheckContentAuth(List<ARPattern> patterns)
        {
            foreach (var pattern in patterns)
            {
                if (pattern.ContentConfig.Project_Ver0_0_1.AuthEnable &&
                    !ARContentAuthManager.CheckAuthWithAppID(pattern.ContentConfig.Project_Ver0_0_1.AuthAppID))
                {
                    return pattern;
                }
            }
            return null;
        }

        /// <summary>
        /// Enters barcode mode and waits for the native side to allow scanning. It then repeats:
        /// read a code, send it for certification, and wait for the result. Success saves the
        /// authorisation, reports the remaining count and ends. Every other result is reported, and
        /// the loop tries again after two seconds.
        /// </summary>
        private IEnumerator OnProductCertifying(ARPattern pattern)
        {
            StartCoroutine(OnBarCodeScanning());
            NativeUIPlugin.EnterBarCodeScanMode();
            while (!m_EnableBarCodeScan)
            {
                yield return 0;
            }
            while (true)
            {
                BarCodeScanner.ScanRequest scanCodeRequest = BarCodeScanner.GetScanCode();
                while (!scanCodeRequest.IsDone)
                {
                    yield return 0;
                }
                NativeUIPlugin.ProductCertifyStatusChanged(ProductCertifyState.ProductCertifying, string.Empty);
                var certifyRequest = ARContentAuthManager.ProductCertify(pattern.ContentConfig.Project_Ver0_0_1.AuthAppID, scanCodeRequest.Code);
                while (certifyRequest.Status == ProductCertifyState.ProductCertifying)
                {
                    yield return 0;
                }
                switch (certifyRequest.Status)
                {
                    case ProductCertifyState.ProductCertifySuccessed:
                        ARContentAuthManager.UpdateAuthSetting(certifyRequest.AppID, true);
                        // The counts arrive as strings. A TotalCount of "10" and a UsedCount of
                        // "3" report "7". int.Parse throws if either is not a number.
                        string remainCount = (int.Parse(certifyRequest.TotalCount) - int.Parse(certifyRequest.UsedCount)).ToString();
                        NativeUIPlugin.ProductCertifyStatusChanged(ProductCertifyState.ProductCertifySuccessed, remainCount);
                        yield break;
                    case ProductCertifyState.ProductCertifyFailed:
                        NativeUIPlugin.ProductCertifyStatusChanged(ProductCertifyState.ProductCertifyFailed, string.Empty);
                        break;
                    case ProductCertifyState.ProductCertifyRestricted:
                        NativeUIPlugin.ProductCertifyStatusChanged(ProductCertifyState.ProductCertifyRestricted, certifyRequest.TotalCount);
                        break;
                    case ProductCertifyState.ProductCertifyNetworkDown:
                        NativeUIPlugin.ProductCertifyStatusChanged(ProductCertifyState.ProductCertifyNetworkDown, string.Empty);
                        break;
                    default:
                        break;
                }
                // Waits before the next scan so the same code is not read again at once.
                yield return new WaitForSeconds(2);
            }
        }

        /// <summary>
        /// Holds BarCodeScanning until something else changes the status, then resets to normal
        /// scanning.
        /// </summary>
        private IEnumerator OnBarCodeScanning()
        {
            SceneStatus = SceneState.BarCodeScanning;
            while (SceneStatus == SceneState.BarCodeScanning)
            {
                yield return 0;
            }
            SetupScene(true, true, true, true);
        }

        private IEnumerator OnStandBy()
        {
            SceneStatus = SceneState.Idle;
            yield break;
        }

        private IEnumerator OnStartWorking()
        {
            SceneStatus = SceneState.Init;
            yield break;
        }

        //external public interface

        public static void StandBy()
        {
            // SetupScene stops all coroutines, so the status coroutine must start after it. The
            // first step of OnStandBy runs inside StartCoroutine, so Idle is set at once.
            Instance.SetupScene(false, false, false, true);
            Instance.StartCoroutine(Instance.OnStandBy());
        }

        public static void StartWorking()
        {
            // Turns tracking, cloud recognition and the scan line back on, hides content and
            // returns to Init, the usual way out of Idle.
            Instance.SetupScene(true, true, true, true);
            Instance.StartCoroutine(Instance.OnStartWorking());
        }

        public static void LoadScene(string sceneID)
        {
            // Requests are ignored while certification holds the scene in BarCodeScanning.
            if (Instance.SceneStatus == SceneState.BarCodeScanning)
            {
                return;
            }
            Instance.StartCoroutine(Instance.OnLoadScene(sceneID));
        }

        public static void LoadSceneWithIeID(string ieID)
        {
            if (Instance.SceneStatus == SceneState.BarCodeScanning)
            {
                return;
            }

            // A second request for an ie that is still loading is dropped. OnLoadedPatterns
            // removes the entry once the result arrives.
            if (Instance.m_RequestIeIDs.ContainsValue(ieID))
            {
                return;
            }

            uint requestID = TargetManager.LoadIe(ieID, true);
            Instance.m_RequestIeIDs[requestID] = ieID;
        }

        public static void LoadSceneAndShow(string sceneID)
        {
            if (Instance.SceneStatus == SceneState.BarCodeScanning)
            {
                return;
            }
            // Hides the current content and turns all recognition off before the load, so nothing
            // is found while the scene downloads.
            Instance.SetupScene(false, false, false, true);
            uint requestID = TargetManager.LoadScene(sceneID, true);
            Instance.StartCoroutine(Instance.OnLoadSceneAndShow(requestID));
        }
        public static void EnableBarCodeScanMode()
        {
            // Only takes effect while certification is waiting in BarCodeScanning.
            if (Instance.SceneStatus != SceneState.BarCodeScanning)
            {
                return;
            }
            Instance.m_EnableBarCodeScan = true;
        }

        public static void QuitBarCodeScaneMode()
        {
            if (Instance.SceneStatus != SceneState.BarCodeScanning)
            {
                return;
            }
            Instance.m_EnableBarCodeScan = false;
            // This SetupScene also stops the certification and scanning coroutines.
            Instance.SetupScene(true, true, true, true);
            Instance.SceneStatus = SceneState.Init;
            NativeUIPlugin.ARTargetLost(string.Empty);
        }

        public static void DismissAR()
        {
            // Only content shown without tracking, in Untracking or ARKit, can be dismissed.
            if (Instance.SceneStatus != SceneState.Untracking&&Instance.SceneStatus!=SceneState.ARKit)
            {
                return;
            }
            string ieID = string.Empty;
            // Takes the IeID of the first shown pattern, or an empty string when none is shown.
            // The native side is told before SetupScene hides the patterns.
            foreach (var key in Instance.m_ShowingPatternsDict.Keys)
            {
                ieID = key.IeID;
                break;
            }
            Instance.SceneStatus = SceneState.Init;
            NativeUIPlugin.ARTargetLost(ieID);
            Instance.SetupScene(true, true, true, true);
        }

        public static void ResetARContent()
        {
            if (Instance.SceneStatus != SceneState.Untracking&&Instance.SceneStatus!=SceneState.ARKit)
            {
                return;
            }
            // Repositions untracking content, then lets listeners reset their own content state.
            UntrackingModeManager.Instance.ResetPosition();
            if (ResetARContentEvent != null)
            {
                ResetARContentEvent(Instance, null);
            }
        }

        public static void PausePreview()
        {
            Instance.m_IsPausePreview = true;
            // Trackers and flags are left as they are. ResumePreview reapplies them.
            EasyAR.Engine.Pause();
        }

        /// <summary>
        /// Restores the tracker, cloud and scan-line setup from the last SetupScene, then clears
        /// the pause flag and resumes the engine.
        /// </summary>
        public static void ResumePreview()
        {
            foreach (var tracker in Instance.Trackers)
            {
                if (Instance.m_IsTrackActive)
                {
                    tracker.StartTrack();
                }
                else
                {
                    tracker.StopTrack();
                }
            }
            TargetManager.SetCloudRecognizerActive(Instance.m_IsCloudActive);
            if (Instance.m_IsScanLineActive)
            {
                ScanLineImageEffect.Instance.ScanLineOn();
            }
            else
            {
                ScanLineImageEffect.Instance.ScanLineOff();
            }
            Instance.m_IsPausePreview = false;
            EasyAR.Engine.Resume();
        }
        
        public static void StartScreenRecording(bool IsWithWaterMarker = true)
        {
            // Fails with code 10008 when nothing is shown, because the recording needs a pattern's
            // title and IeID.
            if (Instance.m_ShowingPatternsDict.Count == 0)
            {
                NativeUIPlugin.StartScreenRecordFailed(10008.ToString());
                return;
            }
            var e = Instance.m_ShowingPatternsDict.Keys.GetEnumerator();
            e.MoveNext();
            var pattern = e.Current;
            string bundleMsg = ImageTargetManager.GetControllerWithPattern(pattern).GetCurrentBundleMessage();
            
            if (ScreenRecorderV2.Instance != null)
            {
                // The watermark argument is passed inverted, so IsWithWaterMarker true becomes
                // false here.
                ScreenRecorderV2.Instance.StartRecord(pattern.Title, pattern.IeID, !IsWithWaterMarker, bundleMsg);
            }
        }

        public static void StopScreenRecording()
        {
            if (ScreenRecorderV2.Instance != null)
            {
                ScreenRecorderV2.Instance.StopRecord();
            }
        }
		
		/// <summary>
		/// Same checks as StartScreenRecording, but it uses Capture with a file path taken from the
		/// native side.
		/// </summary>
		public static void StartScreenRecordingNew(bool IsWithWaterMarker = true)
        {
            if (Instance.m_ShowingPatternsDict.Count == 0)
            {
                NativeUIPlugin.StartScreenRecordFailed(10008.ToString());
                return;
            }
            var e = Instance.m_ShowingPatternsDict.Keys.GetEnumerator();
            e.MoveNext();
            var pattern = e.Current;
            string bundleMsg = ImageTargetManager.GetControllerWithPattern(pattern).GetCurrentBundleMessage();
            
			if (Capture.Instance != null)
			{
				string path = NativeUIPlugin.GetScreenRecordPath(string.Empty);	
				Capture.Instance.StartCapturing(path, pattern.Title, pattern.IeID, !IsWithWaterMarker, bundleMsg);
			}
        }

        public static void StopScreenRecordingNew()
        {
			if (Capture.Instance != null)
			{
				Capture.Instance.StopCapturing ();
			}
        }


		public static void PauseCaptureEventNew()
		{
			if (Capture.Instance != null)
			{
				Capture.Instance.pause();
			}
		}

		public static void ResumeCaptureEventNew()
		{
			if (Capture.Instance != null)
			{
				Capture.Instance.resume();
			}
		}
			

        public static void CaptureScreenshot()
        {
            // The callback fills in the first shown pattern's details, or empty strings when
            // nothing is shown.
            ScreenshotManager.Instance.CaptureScreenshot((path, width, height) =>
                {
                    ARPattern pattern = null;
                    var e = Instance.m_ShowingPatternsDict.Keys.GetEnumerator();
                    if (e.MoveNext())
                    {
                        pattern = e.Current;
                    }
                    string bundleMsg = pattern != null ? ImageTargetManager.GetControllerWithPattern(pattern).GetCurrentBundleMessage() : string.Empty;

                    NativeUIPlugin.SavePhotoInformation(path, width.ToString(), height.ToString(), pattern != null ? pattern.Title : string.Empty, pattern != null ? pattern.IeID : string.Empty, bundleMsg);
                });
        }

        public static void ChangeCamera()
        {
            // Any camera type other than Front switches to Front, and Front switches to Back. The
            // other components get false for front and true for back.
            if (CameraDeviceBehaviour.Instance.CameraDeviceType != CameraDeviceBaseBehaviour.DeviceType.Front)
            {
                CameraDeviceBehaviour.Instance.ChangeCameraDevice(CameraDeviceBaseBehaviour.DeviceType.Front);
                UntrackingModeManager.Instance.ChangeCamera(false);
                PercentScript.Instance.ChangeCamera(false);
                NativeUIPlugin.SendCurCameraDeviceType(false);
            }
            else
            {
                CameraDeviceBehaviour.Instance.ChangeCameraDevice(CameraDeviceBaseBehaviour.DeviceType.Back);
                UntrackingModeManager.Instance.ChangeCamera(true);
                PercentScript.Instance.ChangeCamera(true);
                NativeUIPlugin.SendCurCameraDeviceType(true);
            }
            if (ChangeCameraEvent != null)
            {
                ChangeCameraEvent(null, new ChangeCameraEventArgs { Device = CameraDeviceBehaviour.Instance.CameraDeviceType != CameraDeviceBaseBehaviour.DeviceType.Front ? CameraDeviceBaseBehaviour.DeviceType.Front : CameraDeviceBaseBehaviour.DeviceType.Back });
            }
        }

        public static void PresentAlbum()
        {
            NativeUIPlugin.SendPresentAlbum();
        }

        public static void GetCacheSize()
        {
            // The native side receives the total size of the local cache.
            NativeUIPlugin.SendCacheSize(LocalFileManager.GetTotalSizeOfCache());
        }
        public static void ClearCache()
        {
            // Clears the targets before the local files they may use.
            TargetManager.ClearTargetsAndCache();
            LocalFileManager.ClearLocalCache();
        }

        public static void EnableRenderReality()
        {
            // Turns the camera image drawing on for every AR camera.
            foreach (var cameraBehaviour in ARBuilder.Instance.ARCameraBehaviours)
            {
                cameraBehaviour.RenderReality = true;
            }
        }

        public static void DisableRenderReality()
        {
            foreach (var cameraBehaviour in ARBuilder.Instance.ARCameraBehaviours)
            {
                cameraBehaviour.RenderReality = false;
            }
        }

        public static void ShowBundleMessage(string tag, string message)
        {
            // Null tag or message values become empty strings. The IeID comes from the first shown
            // pattern, or is empty when none is shown.
            if (Instance != null)
            {
                ARPattern pattern = null;
                string ieID = null;

                var e = Instance.m_ShowingPatternsDict.Keys.GetEnumerator();
                if (e.MoveNext())
                {
                    pattern = e.Current;
                }

                if (tag == null)
                {
                    tag = string.Empty;
                }

                if (message == null)
                {
                    message = string.Empty;
                }

                if (pattern == null)
                {
                    ieID = string.Empty;
                }
                else
                {
                    ieID = pattern.IeID;
                }

                if (ieID == null)
                {
                    ieID = string.Empty;
                }
                NativeUIPlugin.ShowBundlePrompt(tag, ieID, message);
            }
        }
		
		void GetARkit (object s,ARKitManager.ARkitEvenArgs e)
		{
			// Stores the ARKit manager reported through StartEvent.
			m_ARKit = e.Instance;
		}

		#region ARKitEditor  / ARKit
		
		/// <summary>
		/// Pauses EasyAR and the gyro before ARKit runs, so only one engine drives the pose, then
		/// switches untracking mode to ARKit.
		/// </summary>
		private void EnableARkit()
		{
			EasyAR.Engine.Pause ();
			Input.gyro.enabled = false;
			Instance.m_ARKit.Run ();
			UntrackingModeManager.Instance.Change2ARkitMode ();
			Instance.SceneStatus = SceneState.ARKit;
		}

		private void DisableARkit()
		{
			// Reverses EnableARkit in the opposite order and returns to Untracking.
			Input.gyro.enabled = true;
			UntrackingModeManager.Instance.Change2UntrackMode ();
			Instance.m_ARKit.Pause ();
			EasyAR.Engine.Resume ();
			Instance.SceneStatus = SceneState.Untracking;
		}

		public void ARKitRun()
		{
			if (m_ARKit != null)
			{
				m_ARKit.Run ();
			}
		}

		public void ARKitPause()
		{
			if (m_ARKit != null)
			{
				m_ARKit.Pause ();
			}
		}

		public void SetARKitPanel(GameObject prefab)
		{
			if (m_ARKit != null)
			{
				m_ARKit.SetPlanePrefab(prefab);
			}
		}

		#endregion
		/// <summary>
        /// 通过IeID显示AR
        /// </summary>
        /// <param name="IeID">请求的AR的IeId</param>
        public static void ShowARWithIeID(string IeID)
        {
            // If a loaded pattern has this IeID (the last match wins when several do), the scene
            // switches to untracking and shows it at once. Otherwise it asks for the ie and stores
            // its IeID, and OnLoadedPatterns calls back here once the ie has loaded.
            ARPattern showingPattern = null;
            //查找加载完成了的集合中是否有可AR展示的Pattern
            foreach (var pattern in s_Instance.m_AllLoadedPatternsDict)
            {
                if (pattern.Key.IeID == IeID)
                {
                    showingPattern = pattern.Key;
                }
            }
            if (showingPattern != null)
            {
                // The native side is told before SetupScene hides the previous content.
                s_Instance.SceneStatus = SceneState.Untracking;
                NativeUIPlugin.ARTargetLostEnableUntrackingMode(IeID);
                NativeUIPlugin.ShowNativeUI();
                Instance.SetupScene(false, false, false, true);
                // SetupScene has just cleared the shown set, so Add cannot hit a duplicate key.
                Instance.m_ShowingPatternsDict.Add(showingPattern, true);
                // Shows without the loading icon (showUFO false).
                ImageTargetManager.ShowPattern(showingPattern, false);
                UntrackingModeManager.Instance.EnableUntrackingMode(ImageTargetManager.GetControllerWithPattern(showingPattern), true);
            }
            else
            {
                //如果没有则下载AR下载完成并可AR展示
                LoadSceneWithIeID(IeID);
                // Set even when LoadSceneWithIeID dropped the call because this ie was already
                // loading. That earlier load then triggers the show.
                s_Instance.m_LoadAndShowIeID = IeID;
            }
        }
		/// <summary>
		/// 定义调用AR引擎时的切换状态
		/// </summary>
		/// <param name="sdk">接受一个SDK字符串</param>
		private void SDKSwitch(string sdk)
		{
			// Only "ARKitSDK" turns ARKit on. "EasyARSDK" and any unknown name both switch back to
			// EasyAR.
			switch (sdk) {
			case "ARKitSDK":
				EnableARkit ();
				break;
			case "EasyARSDK":
				DisableARkit ();
				break;
			default:
				DisableARkit ();
				break;
			}
		}
    }
}
