/*
 * Loads AR image targets (ARPattern objects) for a scene ID or an ie ID, keeps a bounded set of
 * them alive, and reports results through the static LoadedPatternEvent and UnloadedPatternEvent.
 * LoadScene, LoadIe and UpdateIe hand out a request ID at once and start a coroutine that does the
 * work. The coroutine takes the config from InfoCache or the web service, downloads the dataset
 * files, builds the patterns and fires one loaded event carrying that request ID. Per-ID state
 * lives in shared dictionaries: the pattern, its PatternState, the in-flight request, and the
 * in-progress state that StopAllRequest rolls back. Cloud recognition results come back through
 * OnCloudUpdate, which starts a load for an unknown ie or a timestamp check for a working one. On
 * Start, builtin IDs load first, then the IDs remembered in the restricted caches.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;
using EasyAR;

namespace DraveRix
{
    /// <summary>
    /// Server, Key, Secret, StartDetect, StopDetect and the CloudUpdate and WorkStart events are
    /// used here without being declared, so they come from the cloud recognizer base behaviour.
    /// </summary>
    public class TargetManager : CloudRecognizerBaseBehaviour
    {
        /// <summary>
        /// Names of the two RestrictedCache pools built in Awake. The first, sized by
        /// MaxLocalCache, holds scene IDs. The second, sized by MaxIeAmount, holds ie IDs.
        /// </summary>
        public const string Local_Cache_Pool_Name = "VeldeTorLocalCache";
        public const string Cloud_Cache_Pool_Name = "VeldeTorCloudCache";

        /// <summary>
        /// Prefixes joined directly to a scene or ie ID, with no separator, to form the InfoCache
        /// key under which a fetched config JSON is saved.
        /// </summary>
        public const string Scene_Config_Save_Key_Pref = "SPSceneConfig";
        public const string Ie_Config_Save_Key_Pref = "SPIeConfig";

        /// <summary>
        /// Upper bound for m_IePoolList, enforced by AddIePatternToPoolWithQuantityRestriction, and
        /// also the capacity of the ie RestrictedCache. The cache reads it only once, in Awake, so
        /// a later change does not resize the cache.
        /// </summary>
        public int MaxIeAmount = 10;
        /// <summary>
        /// Ie IDs in load order, oldest first. Adding an ID again moves it to the end, so eviction
        /// starts from the least recently loaded ie.
        /// </summary>
        private List<string> m_IePoolList = new List<string>();

        /// <summary>
        /// Capacity of the scene-ID RestrictedCache, read once in Awake.
        /// </summary>
        public int MaxLocalCache = 1;
        private RestrictedCache m_SceneCache;
        private RestrictedCache m_IeCache;

        /// <summary>
        /// IDs loaded on every Start. They are never written to the restricted caches, so they
        /// never take one of the limited cache slots.
        /// </summary>
        public List<string> BuiltinSceneIDList = new List<string>();
        public List<string> BuiltinIeIDList = new List<string>();

        /// <summary>
        /// Every pattern built so far, keyed by ie ID. The update check compares the Timestamp
        /// stored here, and eviction and ClearTargetsAndCache send unload events for these entries.
        /// </summary>
        private Dictionary<string, ARPattern> m_IeIDPatternDict = new Dictionary<string, ARPattern>();
        /// <summary>
        /// Lifecycle state of each known ie; a missing key means the ie is not loaded. Loads,
        /// update checks, cloud results and pool eviction all branch on this value.
        /// </summary>
        private Dictionary<string, PatternState> m_IeIDStatusDict = new Dictionary<string, PatternState>();

        /// <summary>
        /// In-flight requests keyed by ID, each mapped to the request ID returned to the caller. A
        /// second call for the same ID gets that request ID back instead of starting another
        /// coroutine. Every exit path must remove its entry, or the ID could never be requested
        /// again.
        /// </summary>
        private Dictionary<string, uint> m_SceneRequestDict = new Dictionary<string, uint>();
        private Dictionary<string, uint> m_IeRequestDict = new Dictionary<string, uint>();
        /// <summary>
        /// Ies whose state is mid-transition, together with that state. StopAllRequest reads it to
        /// restore m_IeIDStatusDict after it kills the coroutines.
        /// </summary>
        private Dictionary<string, PatternState> m_ProcessingIeDict = new Dictionary<string, PatternState>();

        /// <summary>
        /// Preparing means the dataset is being downloaded. Checking means a loaded ie is having
        /// its timestamp compared with the server. Working means ready, and it is the only state
        /// that pool eviction removes.
        /// </summary>
        private enum PatternState
        {
            Preparing,
            Updating,
            Working,
            Checking
        }

        /// <summary>
        /// The values are the result codes of the config APIs. ParseSceneConfigFromJson compares
        /// each one, as a decimal string, with the code the parser returns.
        /// </summary>
        private enum RequestConfigResult
        {
            Available = 0,
            Unknown = 1,
            SceneIDNotExist = 410011,
            IeNotExist = 410012,
            IeProcessing = 410013,
            IeError = 410014,
            IeUnpublish = 410015,
        }

        private static TargetManager s_Instance;
        /// <summary>
        /// Looks the behaviour up in the scene if nothing has set s_Instance yet; Awake later
        /// overwrites it with the running instance. Every static entry point goes through this, so
        /// a TargetManager must exist in the scene.
        /// </summary>
        public static TargetManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<TargetManager>();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Payload of LoadedPatternEvent. RequestID matches the value returned by LoadScene, LoadIe
        /// or UpdateIe. Every failure in this class sends null ARPatterns; a success may carry an
        /// empty list.
        /// </summary>
        public class AddTargetEventArgs : EventArgs
        {
            public uint RequestID;
            public bool Successed;

            /// <summary>
            /// networkError is sent when the update check cannot reach the server. needUpdate is
            /// sent when the server timestamp differs and the old pattern has been dropped. Other
            /// results use none.
            /// </summary>
            public enum LoadPatternState
            {
                none,
                completed,
                networkError,
                needUpdate
            }

            public LoadPatternState status = LoadPatternState.none;
            public bool IsNeedDownloadOnCreate;
            public List<ARPattern> ARPatterns;
        }

        public class RemoveTargetEventArgs : EventArgs
        {
            public List<ARPattern> ARPatterns;
        }

        /// <summary>
        /// Subscribers attach to the static event, not to an instance. An exception from one
        /// handler is caught and logged by the send helper, and the remaining handlers of that
        /// multicast call are skipped.
        /// </summary>
        public static event EventHandler<AddTargetEventArgs> LoadedPatternEvent;

        public static event EventHandler<RemoveTargetEventArgs> UnloadedPatternEvent;

        /// <summary>
        /// Passed into both the scene and the ie query URLs, so set it before the first load; Start
        /// already loads builtin and cached IDs.
        /// </summary>
        public static string AppVersion { get; set; }


        /// <summary>
        /// Runs before Start, which reads the two caches created here.
        /// </summary>
        private void Awake()
        {
            // Claims the singleton directly, so Instance needs no scene search once this has run.
            s_Instance = this;
            m_SceneCache = new RestrictedCache(Local_Cache_Pool_Name, MaxLocalCache);
            m_IeCache = new RestrictedCache(Cloud_Cache_Pool_Name, MaxIeAmount);

            // Picks the cloud server, key and secret from the inspector fields for the current
            // environment. An environment not listed here leaves the base values unchanged.
            switch (Config.CurrentAppEnvironment)
            {
                case Config.AppEnvironment.Product:
                    Server = RegularCloudUrl;
                    Key = RegularCloudKey;
                    Secret = RegularCloudSecret;
                    break;
                case Config.AppEnvironment.PreviewRelease:
                    Server = PreviewCloudUrl;
                    Key = PreviewCloudKey;
                    Secret = PreviewCloudSecret;
                    break;
                case Config.AppEnvironment.Test:
                    Server = TestCloudUrl;
                    Key = TestCloudKey;
                    Secret = TestCloudSecret;
                    break;
            }

            CloudUpdate += OnCloudUpdate;
            WorkStart += OnWorkStart;
        }

        /// <summary>
        /// Builtin IDs are requested before cached ones, so an ID found in both lists is
        /// deduplicated by the request dictionaries and loads once.
        /// </summary>
        private void Start()
        {
            // This Start hides the base method, so the base recognizer start-up is called
            // explicitly.
            base.Start();

            LoadIeFromBuiltinList();
            LoadSceneAndIeFromCache();
        }

        /// <summary>
        /// Only the Untracking scene state stops cloud detection and every image tracker; the other
        /// states leave tracking as it is.
        /// </summary>
        private void OnWorkStart(DeviceUserAbstractBehaviour cloud, DeviceAbstractBehaviour camera)
        {
            UnityEngine.Debug.Log("cloud start to work!");

            switch (ARSceneManager.Instance.SceneStatus)
            {
                case ARSceneManager.SceneState.Idle:
                    break;
                case ARSceneManager.SceneState.Init:
                    break;
                case ARSceneManager.SceneState.Found:
                    break;
                case ARSceneManager.SceneState.Untracking:
                    StopDetect();
                    foreach (ImageTrackerBaseBehaviour tracker in ARBuilder.Instance.ImageTrackerBehaviours)
                    {
                        tracker.StopTrack();
                    }
                    break;
                case ARSceneManager.SceneState.BarCodeScanning:
                    //in BarCode Scanning State, we don't have to stop image track.
                    break;
            }
            
        }

        /// <summary>
        /// One counter shared by scene, ie and update requests, so request IDs stay distinct across
        /// all three kinds until the uint wraps.
        /// </summary>
        private static uint s_RequestID = 0;

        /// <summary>
        /// Example: with the counter at 7, LoadScene("a") stores 7, starts the coroutine, returns 7
        /// and leaves the counter at 8. Another LoadScene("a") made before the first finishes
        /// returns 7 and starts nothing, and its useCache argument is ignored.
        /// </summary>
        public static uint LoadScene(string sceneID, bool useCache = true)
        {
            if (Instance.m_SceneRequestDict.ContainsKey(sceneID))
            {
                return Instance.m_SceneRequestDict[sceneID];
            }

            Instance.m_SceneRequestDict.Add(sceneID, s_RequestID);
            Instance.StartCoroutine(Instance.LoadSceneWithSceneID(sceneID, s_RequestID, useCache));
            // The post-increment returns the stored ID and then advances the counter for the next
            // request.
            return s_RequestID++;
        }

        /// <summary>
        /// Resolves the config cache-first, downloads its datasets and fires one LoadedPatternEvent
        /// for requestID. Each exit path removes sceneID from m_SceneRequestDict, unless
        /// StopAllRequest has already stopped the coroutine and cleared the dictionary.
        /// </summary>
        private IEnumerator LoadSceneWithSceneID(string sceneID, uint requestID, bool useCache)
        {
            bool hadCache = false;
            ARDeviceSceneConfig sceneConfig = null;
            string configJson = null;
            RequestConfigResult requestResult;

            //check cache
            if (useCache)
            {
                // A saved config that fails to parse is deleted, so this load and later ones go to
                // the network.
                configJson = InfoCache.ReadInfo(GenSceneConfigSaveKey(sceneID), shareAmongMaterApp: true);
                if (!string.IsNullOrEmpty(configJson))
                {
                    ParseSceneConfigFromJson(configJson, out requestResult, out sceneConfig);
                }

                if (sceneConfig == null)
                {
                    InfoCache.DeleteInfo(GenSceneConfigSaveKey(sceneID));
                }
                else
                {
                    // Remembers the cache hit, so a network refresh runs after the cached content
                    // has been reported.
                    hadCache = true;
                }
            }

            if (sceneConfig == null)
            {
                bool requestSceneConfigCompleted = false;
                string requestSceneConfigError = null;
                string requestSceneConfigText = null;
                byte[] requestSceneConfigBytes = null;
                // The callback only copies the response and sets a flag; the loop below polls that
                // flag once per frame.
                WebServiceManager.Instance.WebRequest(WebAPI.ComposeSceneQueryURL(sceneID, ServerLocation.Mainland.ToString(), AppVersion), null, delegate (object sender, EventArgs args)
                {
                    WebServiceManager.WebRespondEventArgs eventArgs = args as WebServiceManager.WebRespondEventArgs;
                    requestSceneConfigError = eventArgs.Error;
                    requestSceneConfigText = eventArgs.Text;
                    requestSceneConfigBytes = eventArgs.Bytes;
                    requestSceneConfigCompleted = true;
                }, 10f);

                while (!requestSceneConfigCompleted)
                {
                    yield return 0;
                }

                // A transport error fails the request and leaves any saved config untouched.
                if (requestSceneConfigError != null)
                {
                    SendLoadedPatternsEvent(requestID, false, null);
                    m_SceneRequestDict.Remove(sceneID);
                    yield break;
                }


                // When the encrypted query API is in use, the JSON is taken from the raw bytes;
                // otherwise it is the response text.
                configJson = GetConfigJsonFromWebResponse(requestSceneConfigText, requestSceneConfigBytes);
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Scene {0} config json :\n{1}", sceneID, configJson));
                }

                ParseSceneConfigFromJson(configJson, out requestResult, out sceneConfig);
                // Only a missing scene or an unrecognised code wipes the saved config and the
                // remembered ID. The processing, error and unpublished codes fail this request but
                // keep both.
                if (requestResult == RequestConfigResult.SceneIDNotExist || requestResult == RequestConfigResult.Unknown)
                {
                    InfoCache.DeleteInfo(GenSceneConfigSaveKey(sceneID));
                    m_SceneCache.RemoveFromCache(sceneID);
                }

                if (requestResult != RequestConfigResult.Available || sceneConfig == null)
                {
                    SendLoadedPatternsEvent(requestID, false, null);
                    m_SceneRequestDict.Remove(sceneID);
                    yield break;
                }

                // The config is saved only after the server reported Available, so the cache holds
                // only usable configs.
                InfoCache.SaveInfo(GenSceneConfigSaveKey(sceneID), configJson, shareAmongMaterApp: true);
            }


            // Builtin scenes are loaded on every Start anyway, so only other IDs take a slot in
            // the restricted cache.
            if (!BuiltinSceneIDList.Contains(sceneID))
            {
                m_SceneCache.SaveInCache(sceneID);
            }
            if (Config.EnableDebugLog())
            {
                UnityEngine.Debug.Log(string.Format("[Unity] Parse scene {0} config successed.", sceneID));
            }

            bool prepareSuccessed = true;
            
            List<ARPattern> patterns = null;
            // Waits for the nested coroutine. Its handler has run by the time this resumes, so
            // patterns is set: an empty list on failure or when there are no datasets.
            yield return StartCoroutine(PreparingDatasetFilesAndPatterns(sceneConfig, (isSuccessed, resultPatterns) =>
            {
                prepareSuccessed = isSuccessed;
                patterns = resultPatterns;
            }));

            // This must run while the new patterns are still Preparing. Eviction removes only
            // Working entries, so the patterns just loaded cannot push themselves out; they become
            // Working in the loop below.
            AddIePatternToPoolWithQuantityRestriction(patterns);
            foreach (ARPattern pattern in patterns)
            {
                // On failure the list is empty, so the states the preparation removed stay
                // removed.
                m_IeIDStatusDict[pattern.IeID] = PatternState.Working;
                m_ProcessingIeDict.Remove(pattern.IeID);
            }



            if (prepareSuccessed)
            {
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Load scene {0} successed.", sceneID));
                }
                SendLoadedPatternsEvent(requestID, true, patterns);
            }
            else
            {
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Load scene {0} failed.", sceneID));
                }
                SendLoadedPatternsEvent(requestID, false, null);
            }
            // The entry is removed before the refresh below, so that call is not deduplicated back
            // onto this request.
            m_SceneRequestDict.Remove(sceneID);

            if (hadCache)
            {
                // Fetches the scene again from the network, skipping the cache, to pick up server
                // changes after the cached content was shown. The refresh event carries a fresh
                // request ID that no caller was given.
                LoadScene(sceneID, false);
            }
        }

        /// <summary>
        /// Follows the same deduplication and request-ID rules as LoadScene. A repeat call while
        /// one is in flight returns the first ID, even when that request came from UpdateIe.
        /// </summary>
        public static uint LoadIe(string ieID, bool useCache = true)
        {
            if (Instance.m_IeRequestDict.ContainsKey(ieID))
            {
                return Instance.m_IeRequestDict[ieID];
            }

            Instance.m_IeRequestDict.Add(ieID, s_RequestID);
            Instance.StartCoroutine(Instance.LoadOrUpdateIeWithIeID(ieID, s_RequestID, justUpdate:false, useCache:useCache));
            return s_RequestID++;
        }

        /// <summary>
        /// Starts only a timestamp check. Without a Working pattern for the ID, the coroutine
        /// reports failure at once, because justUpdate rules out a fresh load.
        /// </summary>
        public static uint UpdateIe(string ieID)
        {
            if (Instance.m_IeRequestDict.ContainsKey(ieID))
            {
                return Instance.m_IeRequestDict[ieID];
            }

            Instance.m_IeRequestDict.Add(ieID, s_RequestID);
            Instance.StartCoroutine(Instance.LoadOrUpdateIeWithIeID(ieID, s_RequestID, justUpdate:true, useCache:false));
            return s_RequestID++;
        }

        private IEnumerator CheckUpdateWithIeID(string ieID, uint requestID)
        {
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// An ie that is already Working gets a timestamp check against the server. Any other ie,
        /// when justUpdate is false, loads like a scene but without the second refresh pass that
        /// LoadScene runs after a cache hit.
        /// </summary>
        private IEnumerator LoadOrUpdateIeWithIeID(string ieID, uint requestID, bool justUpdate, bool useCache)
        {
            // Checking is recorded in both dictionaries so that StopAllRequest can put the ie back
            // to Working.
            if (m_IeIDStatusDict.ContainsKey(ieID) && m_IeIDStatusDict[ieID] == PatternState.Working)
            {
                m_IeIDStatusDict[ieID] = PatternState.Checking;
                m_ProcessingIeDict[ieID] = PatternState.Checking;

                bool requestTimestampCompleted = false;
                string requestTimestampError = null;
                string requestTimestampText = null;
                WebServiceManager.Instance.WebRequest(WebAPI.ComposeCheckIeUpdate(ieID), null, delegate (object sender, EventArgs args)
                {
                    WebServiceManager.WebRespondEventArgs eventArgs = args as WebServiceManager.WebRespondEventArgs;
                    requestTimestampError = eventArgs.Error;
                    requestTimestampText = eventArgs.Text;
                    requestTimestampCompleted = true;
                }, 10f);

                while (!requestTimestampCompleted)
                {
                    yield return 0;
                }

                // The failure is reported as networkError. If nothing else changed the state in
                // the meantime, the request ends and the pattern goes back to Working.
                if (requestTimestampError != null)
                {
                    SendLoadedPatternsEvent(requestID, false, null, AddTargetEventArgs.LoadPatternState.networkError);
                    //Have update error, should continue to use
                    if (m_IeIDStatusDict.ContainsKey(ieID) && m_IeIDStatusDict[ieID] == PatternState.Checking)
                    {
                        m_IeRequestDict.Remove(ieID);
                        m_ProcessingIeDict.Remove(ieID);
                        m_IeIDStatusDict[ieID] = PatternState.Working;
                    }
                    yield break;
                }
                
                // Another coroutine, such as a scene load preparing the same ie, may have changed
                // the state during the wait; in that case this check is abandoned.
                if (!m_IeIDStatusDict.ContainsKey(ieID) || m_IeIDStatusDict[ieID] != PatternState.Checking)
                {
                    SendLoadedPatternsEvent(requestID, false, null);
                    yield break;
                }

                var ieUpdateInfo = MiniJSON.Json.Deserialize(requestTimestampText) as Dictionary<string, object>;
                // The code is parsed and cast to RequestConfigResult, so any code not listed in
                // the switch falls to default.
                switch ((RequestConfigResult)(int.Parse(ieUpdateInfo["errorCode"] as string)))
                {
                    case RequestConfigResult.Available:
                        var result = ieUpdateInfo["result"] as Dictionary<string, object>;
                        // Timestamps are compared as strings. A match means the loaded pattern is
                        // current, and it is reported again as a success.
                        if (m_IeIDPatternDict[ieID].Timestamp == result["ieTimestamp"].ToString())
                        {
                            List<ARPattern> arPatterns = new List<ARPattern>();
                            arPatterns.Add(m_IeIDPatternDict[ieID]);
                            SendLoadedPatternsEvent(requestID, true, arPatterns);
                            m_IeIDStatusDict[ieID] = PatternState.Working;
                            m_ProcessingIeDict.Remove(ieID);
                            m_IeRequestDict.Remove(ieID);
                        }
                        else
                        {
                            // On a timestamp mismatch the old pattern is unloaded and forgotten
                            // and its saved config deleted. A later LoadIe then finds no cached
                            // config and fetches the new one from the network.
                            SendUnloadedPatternEvent(m_IeIDPatternDict[ieID]);
                            SendLoadedPatternsEvent(requestID, false, null, AddTargetEventArgs.LoadPatternState.needUpdate);
                            m_IeIDPatternDict.Remove(ieID);
                            m_IeIDStatusDict.Remove(ieID);
                            InfoCache.DeleteInfo(GenIeConfigSaveKey(ieID));
                            m_ProcessingIeDict.Remove(ieID);
                            m_IeRequestDict.Remove(ieID);
                        }

                        break;
                    case RequestConfigResult.IeNotExist:
                        // The ie no longer exists on the server, so it is unloaded and forgotten
                        // the same way but reported as a plain failure.
                        SendUnloadedPatternEvent(m_IeIDPatternDict[ieID]);
                        SendLoadedPatternsEvent(requestID, false, null);

                        m_IeIDPatternDict.Remove(ieID);
                        m_IeIDStatusDict.Remove(ieID);
                        InfoCache.DeleteInfo(GenIeConfigSaveKey(ieID));
                        m_ProcessingIeDict.Remove(ieID);
                        m_IeRequestDict.Remove(ieID);
                        break;
                    default:
                        // Any other code keeps the current pattern in use and only fails this
                        // request.
                        SendLoadedPatternsEvent(requestID, false, null);
                        m_ProcessingIeDict.Remove(ieID);
                        m_IeIDStatusDict[ieID] = PatternState.Working;
                        m_IeRequestDict.Remove(ieID);
                        break;
                }

                yield break;
            }

            // A state other than Working means another coroutine is handling this ie, so the
            // request fails rather than racing it. An update request for an unknown ie also ends
            // here.
            if (m_IeIDStatusDict.ContainsKey(ieID) || justUpdate)
            {
                SendLoadedPatternsEvent(requestID, false, null);
                m_IeRequestDict.Remove(ieID);
                yield break;
            }

            ARDeviceSceneConfig sceneConfig = null;
            string configJson = null;
            RequestConfigResult requestResult;

            //check cache
            if (useCache)
            {
                // Follows the same cache-first rule as scenes: a saved config that fails to parse
                // is deleted.
                configJson = InfoCache.ReadInfo(GenIeConfigSaveKey(ieID), shareAmongMaterApp: true);
                if (!string.IsNullOrEmpty(configJson))
                {
                    ParseSceneConfigFromJson(configJson, out requestResult, out sceneConfig);
                }

                if (sceneConfig == null)
                {
                    InfoCache.DeleteInfo(GenIeConfigSaveKey(ieID));
                }
            }




            if (sceneConfig == null)
            {
                bool requestIeConfigCompleted = false;
                string requestIeConfigError = null;
                string requestIeConfigText = null;
                byte[] requestIeConfigBytes = null;
                WebServiceManager.Instance.WebRequest(WebAPI.ComposeIeQueryURL(ieID, AppVersion), null, delegate (object sender, EventArgs args)
                {
                    WebServiceManager.WebRespondEventArgs eventArgs = args as WebServiceManager.WebRespondEventArgs;
                    requestIeConfigError = eventArgs.Error;
                    requestIeConfigText = eventArgs.Text;
                    requestIeConfigBytes = eventArgs.Bytes;
                    requestIeConfigCompleted = true;
                }, 10f);

                while (!requestIeConfigCompleted)
                {
                    yield return 0;
                }

                if (requestIeConfigError != null)
                {
                    SendLoadedPatternsEvent(requestID, false, null);
                    m_IeRequestDict.Remove(ieID);
                    yield break;
                }

                configJson = GetConfigJsonFromWebResponse(requestIeConfigText, requestIeConfigBytes);
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Ie {0} config json :\n{1}", ieID, configJson));
                }

                ParseSceneConfigFromJson(configJson, out requestResult, out sceneConfig);
                // As with scenes, only a missing ie or an unrecognised code forgets the saved
                // config and the cache entry.
                if (requestResult == RequestConfigResult.IeNotExist || requestResult == RequestConfigResult.Unknown)
                {
                    InfoCache.DeleteInfo(GenIeConfigSaveKey(ieID));
                    m_IeCache.RemoveFromCache(ieID);
                }

                if (requestResult != RequestConfigResult.Available || sceneConfig == null)
                {
                    SendLoadedPatternsEvent(requestID, false, null);
                    m_IeRequestDict.Remove(ieID);
                    yield break;
                }

                InfoCache.SaveInfo(GenIeConfigSaveKey(ieID), configJson, shareAmongMaterApp: true);

            }


            if (!justUpdate && !BuiltinIeIDList.Contains(ieID))
            {
                m_IeCache.SaveInCache(ieID);
            }

            if (Config.EnableDebugLog())
            {
                UnityEngine.Debug.Log(string.Format("[Unity] Parse ie {0} config successed.", ieID));
            }
            bool prepareSuccessed = true;
            
            List<ARPattern> patterns = null;
            yield return StartCoroutine(PreparingDatasetFilesAndPatterns(sceneConfig, (isSuccessed, resultPatterns) =>
            {
                prepareSuccessed = isSuccessed;
                patterns = resultPatterns;
            }));
            // The pool is updated before the patterns become Working, for the same reason as in
            // LoadSceneWithSceneID.
            AddIePatternToPoolWithQuantityRestriction(patterns);
            foreach (ARPattern pattern in patterns)
            {
                m_IeIDStatusDict[pattern.IeID] = PatternState.Working;
                m_ProcessingIeDict.Remove(pattern.IeID);
            }

            if (prepareSuccessed)
            {
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Load ie {0} successed.", ieID));
                }
                SendLoadedPatternsEvent(requestID, true, patterns);
            }
            else
            {
                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Load ie {0} failed.", ieID));
                }
                SendLoadedPatternsEvent(requestID, false, null);
            }
            m_IeRequestDict.Remove(ieID);
        }

        /// <summary>
        /// Both scene and ie responses pass through here; Config.IsUseEncyptedSceneQueryAPI chooses
        /// between bytes and text.
        /// </summary>
        private string GetConfigJsonFromWebResponse(string requestSceneConfigText, byte[] requestSceneConfigBytes)
        {
            if (Config.IsUseEncyptedSceneQueryAPI)
            {
                return SceneQueryAnalyses.AnalysesConfigData(requestSceneConfigBytes);
            }
            else
            {
                return requestSceneConfigText;
            }
        }

        /// <summary>
        /// The code "0" stays Available. Example: "410012" gives IeNotExist and shows its message,
        /// while "123" or a null code gives Unknown with no message. sceneConfig comes from the
        /// parser whatever the code is, so callers check both outputs.
        /// </summary>
        private void ParseSceneConfigFromJson(string configJson, out RequestConfigResult requestResult, out ARDeviceSceneConfig sceneConfig)
        {
            string resultCode;
            sceneConfig = SceneQueryAnalyses.ParseSceneConfig(configJson, out resultCode);
            requestResult = RequestConfigResult.Available;
            if (resultCode == ((int)RequestConfigResult.SceneIDNotExist).ToString())
            {
                requestResult = RequestConfigResult.SceneIDNotExist;
                NativeUIPlugin.ShowMessage(UIMessage.CantFindARContentA);
            }
            else if (resultCode == ((int)RequestConfigResult.IeNotExist).ToString())
            {
                requestResult = RequestConfigResult.IeNotExist;
                NativeUIPlugin.ShowMessage(UIMessage.CantFindARContentB);
            }
            else if (resultCode == ((int)RequestConfigResult.IeProcessing).ToString())
            {
                requestResult = RequestConfigResult.IeProcessing;
                NativeUIPlugin.ShowMessage(UIMessage.ARContentIsProcessing);
            }
            else if (resultCode == ((int)RequestConfigResult.IeError).ToString())
            {
                requestResult = RequestConfigResult.IeError;
                NativeUIPlugin.ShowMessage(UIMessage.ARContentWithError);
            }
            else if (resultCode == ((int)RequestConfigResult.IeUnpublish).ToString())
            {
                requestResult = RequestConfigResult.IeUnpublish;
                NativeUIPlugin.ShowMessage(UIMessage.ARContentIsUnpublished);
            }
            else if (resultCode != ((int)RequestConfigResult.Available).ToString())
            {
                requestResult = RequestConfigResult.Unknown;
            }
        }

        /// <summary>
        /// Registers every dataset in the config as Preparing, downloads them all in one batch, and
        /// then calls resultHandler once. With no dataset list it reports success with an empty list.
        /// </summary>
        private IEnumerator PreparingDatasetFilesAndPatterns(ARDeviceSceneConfig sceneConfig, Action<bool, List<ARPattern>> resultHandler)
        {
            //Parsing Ie Info
            if (sceneConfig.ARDataSetConfigs != null)
            {
                // One downloader serves every dataset in the config, so the outcome is
                // all-or-nothing.
                ResourceDownloader resourceDownloader = new ResourceDownloader();

                List<ARPattern> patterns = new List<ARPattern>();
                
                foreach (var datasetConfig in sceneConfig.ARDataSetConfigs)
                {
                    // A dataset parsed without its optional group has no image target: skipped.
                    if (datasetConfig.DataSetGroup == null)
                    {
                        continue;
                    }
                    if (Config.EnableDebugLog())
                    {
                        UnityEngine.Debug.Log(string.Format("[Unity] Parsing ie with ieID {0}", datasetConfig.IeID));
                    }

                    // The resource is queued before the duplicate check below, so a repeated ie ID
                    // is queued twice while only the later pattern is kept.
                    resourceDownloader.AddResource(datasetConfig.DataSetGroup);

                    // The pattern is built before its files are downloaded; its path and image
                    // target are set again afterwards.
                    ARPattern pattern = ParsePatternInfo(datasetConfig);

                    // Within one config, a later dataset with the same ie ID replaces the earlier
                    // pattern.
                    var duplicateDataset = patterns.Find(ptn=>ptn.IeID == datasetConfig.IeID);
                    if (duplicateDataset != null)
                    {
                        patterns.Remove(duplicateDataset);
                    }
                    patterns.Add(pattern);

                    // Shared state is written now, so other requests see the ie as Preparing and
                    // LoadOrUpdateIeWithIeID refuses to load it in parallel.
                    m_IeIDPatternDict[pattern.IeID] = pattern;
                    m_IeIDStatusDict[pattern.IeID] = PatternState.Preparing;
                    m_ProcessingIeDict[pattern.IeID] = PatternState.Preparing;
                }
                

                
                // Results are handed over only on completion.
                resourceDownloader.Download();
                // Polls once per frame until the downloader leaves the Downloading state.
                while (resourceDownloader.DownloadStatus == ResourceDownloadState.Downloading)
                {
                    yield return 0;
                }
                // Any final status other than AllDone counts as failure.
                bool successed = resourceDownloader.DownloadStatus == ResourceDownloadState.AllDone;

                // The native side names a dataset's path once it holds the file, so each pattern's
                // path and image target are set again after the download.
                foreach (var datasetConfig in sceneConfig.ARDataSetConfigs)
                {
                    if (datasetConfig.DataSetGroup == null)
                    {
                        continue;
                    }
                    // The first loop added a pattern for every dataset that has a group, and the
                    // list is not cleared until below, so this lookup finds one.
                    ARPattern pattern = patterns.Find(ptn => ptn.IeID == datasetConfig.IeID);
                    // Uses the first file of the dataset resource, the same file ParsePatternInfo
                    // uses.
                    pattern.DatasetInfo.DatasetPath = LocalFileManager.GetDataSetPath(datasetConfig.DataSetGroup.GetResourceInfo(ResourceTypeHelper.TypeToString(ResourceType.EasyARDataSet, true)).Files[0]);
                    pattern.InitSPImageTarget();
                }

                if (Config.EnableDebugLog())
                {
                    UnityEngine.Debug.Log(string.Format("[Unity] Download prepare {0}%,result: {1}", resourceDownloader.DownloadProgress, resourceDownloader.DownloadStatus));
                }

                if (!successed)
                {
                    // A failed download forgets its half-prepared ies, as StopAllRequest does, so a
                    // later request starts them afresh; the handler receives an empty list.
                    foreach (ARPattern pattern in patterns)
                    {
                        m_IeIDStatusDict.Remove(pattern.IeID);
                        m_ProcessingIeDict.Remove(pattern.IeID);
                    }
                    patterns.Clear();
                }

                // The handler is called exactly once; with a null handler the outcome is not
                // reported.
                if (resultHandler != null)
                {
                    resultHandler(successed, patterns);
                }

            }
            else
            {
                if (resultHandler != null)
                {
                    // A config with no datasets counts as a success with nothing to add.
                    resultHandler(true, new List<ARPattern>());
                }
            }
        }

        /// <summary>
        /// Builds one pattern from the first entry of the dataset resource's config list, then
        /// copies the ie ID, timestamp, title and watermark flag from the dataset config.
        /// </summary>
        private ARPattern ParsePatternInfo(ARDeviceDataSetConfig datasetConfig)
        {
            ARPattern pattern = new ARPattern();
            ResourceInfo_Ver0_0_1 resourceInfo = datasetConfig.DataSetGroup.GetResourceInfo(ResourceTypeHelper.TypeToString(ResourceType.EasyARDataSet, true));
            
            //Generate DatasetInfo
            var jsonListContent = resourceInfo.Config as List<object>;
            Dictionary<string, object> datasetJsonData = jsonListContent[0] as Dictionary<string, object>;
            DatasetInfo datasetInfo = new DatasetInfo();
            // physicalSize values are used as given, and ExpectedSize is the larger side; for
            // example, 0.2 by 0.3 gives 0.3.
            if (datasetJsonData.ContainsKey("physicalSize"))
            {
                Dictionary<string, object> sizeDict = datasetJsonData["physicalSize"] as Dictionary<string, object>;
                datasetInfo.MarkerWidth = Convert.ToSingle(sizeDict["width"], CultureInfo.InvariantCulture);
                datasetInfo.MarkerHeight = Convert.ToSingle(sizeDict["height"], CultureInfo.InvariantCulture);
                datasetInfo.ExpectedSize = Mathf.Max(datasetInfo.MarkerWidth, datasetInfo.MarkerHeight);
            }
            else
            {
                // The pixel size fixes only the aspect ratio. Width is set to 100 and height is
                // scaled to match, so 800 by 600 pixels gives 100 by 75, with ExpectedSize 100.
                Dictionary<string, object> sizeDict = datasetJsonData["size"] as Dictionary<string, object>;
                float actualPicWidth = Convert.ToSingle(sizeDict["width"], CultureInfo.InvariantCulture);
                float actualPicHeight = Convert.ToSingle(sizeDict["height"], CultureInfo.InvariantCulture);

                datasetInfo.MarkerHeight = actualPicHeight / actualPicWidth * 100f;
                datasetInfo.MarkerWidth = 100f;

                datasetInfo.ExpectedSize = 100f;
            }


            datasetInfo.DatasetPath = LocalFileManager.GetDataSetPath(resourceInfo.Files[0]);
            pattern.DatasetInfo = datasetInfo;


            // Looks up the content config by the target name. If nothing matches, each name from
            // GetAllTargetNames is tried in turn, and the config for the last name is kept,
            // whatever it is.
            pattern.ContentConfig = datasetConfig.GetTargetConfig(datasetJsonData["name"].ToString());
            if (pattern.ContentConfig == null)
            {
                foreach (var item in datasetConfig.GetAllTargetNames())
                {
                    pattern.ContentConfig = datasetConfig.GetTargetConfig(item as string);
                }
            }

            pattern.IeID = datasetConfig.IeID;
            pattern.Timestamp = datasetConfig.IeTimestamp;
            pattern.Title = datasetConfig.Title;
            pattern.WatermarkDisable = datasetConfig.WatermarkDisable;

            // Called again after the download, once the dataset path is final.
            pattern.InitSPImageTarget();


            return pattern;
        }

        /// <summary>
        /// Moves each pattern's ID to the end of the pool. If the pool then exceeds MaxIeAmount, it
        /// walks from the oldest entry: Working entries are unloaded and forgotten, entries in
        /// another state are skipped, and entries with no state are dropped without an event.
        /// Example: with MaxIeAmount 2 and pool [a Working, b Preparing, c Preparing], the overflow
        /// is 1, so a is unloaded and the pool becomes [b, c].
        /// </summary>
        private void AddIePatternToPoolWithQuantityRestriction(List<ARPattern> patterns)
        {
            foreach (ARPattern pattern in patterns)
            {
                if (m_IePoolList.Contains(pattern.IeID))
                {
                    m_IePoolList.Remove(pattern.IeID);
                }

                m_IePoolList.Add(pattern.IeID);

                // Recomputed after each added pattern; zero or less means nothing is evicted. If
                // every older entry is busy, the walk stops at the end and the pool stays over the
                // limit.
                int overflowAmount = m_IePoolList.Count - MaxIeAmount;
                int index = 0;
                while (overflowAmount > 0 && index < m_IePoolList.Count)
                {
                    //pass ie in scene
                    if (m_IeIDStatusDict.ContainsKey(m_IePoolList[index]) && m_IeIDStatusDict[m_IePoolList[index]] == PatternState.Working)
                    {
                        SendUnloadedPatternEvent(m_IeIDPatternDict[m_IePoolList[index]]);
                        m_IeIDPatternDict.Remove(m_IePoolList[index]);
                        m_IeIDStatusDict.Remove(m_IePoolList[index]);
                        // The index is not advanced, because the next entry has shifted into this
                        // slot.
                        m_IePoolList.RemoveAt(index);
                        --overflowAmount;
                    }
                    else if (m_IeIDStatusDict.ContainsKey(m_IePoolList[index]))
                    {
                        index++;
                    }
                    else
                    {
                        m_IePoolList.RemoveAt(index);
                        --overflowAmount;
                    }
                    
                }
            }
            
        }

        /// <summary>
        /// The native UI is notified of every response, including non-detections. Each detected
        /// target's metadata is Base64 of a JSON object naming an ID and a type. Only CloudScene
        /// results start work: unknown IDs are loaded with the cache allowed, Working IDs get a
        /// timestamp check, and IDs in flight or in another state are ignored.
        /// </summary>
        private void OnCloudUpdate(CloudRecognizerBaseBehaviour recognizerBehaviour, Status status, List<ImageTarget> targets)
        {
            NativeUIPlugin.SendCloudRespond();
            if (status != Status.Detected)
            {
                return;
            }

            foreach (var target in targets)
            {
                try
                {
                    byte[] data = System.Convert.FromBase64String(target.MetaData);
                    string jsonResult = System.Text.Encoding.Default.GetString(data);
                    if (Config.EnableDebugLog())
                    {
                        UnityEngine.Debug.Log(string.Format("[Unity] Receive cloud search :\n{0}", jsonResult));
                    }

                    var searchResultJson = MiniJSON.Json.Deserialize(jsonResult) as Dictionary<string, object>;
                    
                    // errorCode is compared through ToString, so both a numeric 0 and the string
                    // "0" match.
                    if (searchResultJson.ContainsKey("errorCode") && searchResultJson["errorCode"].ToString() == "0")
                    {
                        var result = searchResultJson["result"] as Dictionary<string, object>;
                        string ieID = result["loadId"] as string;
                        SceneType resourceType = SceneTypeHelper.StringToSceneType(result["loadType"] as string);

                        if (resourceType == SceneType.CloudScene)
                        {
                           if (m_IeRequestDict.ContainsKey(ieID))
                            {
                                //requesting

                            }
                            else if (!m_IeIDStatusDict.ContainsKey(ieID))
                            {
                                LoadIe(ieID, true);
                            }
                            else if (m_IeIDStatusDict[ieID] == PatternState.Working)
                            {
                                UpdateIe(ieID);
                            }
                        }
                        
                    }

                    // Each target is disposed on both the normal and the exception path.
                    target.Dispose();
                }
                catch (Exception e)
                {
                    // A malformed entry is logged and skipped, and the remaining targets are still
                    // processed.
                    target.Dispose();
                    if (Config.EnableDebugError())
                    {
                        UnityEngine.Debug.LogError("[Unity] Received cloud config error : " + e.ToString());
                    }
                }
            }

        }

        /// <summary>
        /// Handler exceptions are logged rather than rethrown, so the calling coroutine still runs
        /// its cleanup, such as removing the request entry.
        /// </summary>
        private void SendLoadedPatternsEvent(uint requestID, bool successed, List<ARPattern> arPatterns, TargetManager.AddTargetEventArgs.LoadPatternState status = TargetManager.AddTargetEventArgs.LoadPatternState.none)
        {
            if (LoadedPatternEvent != null)
            {
                try
                {
                    LoadedPatternEvent(this, new AddTargetEventArgs()
                    {
                        RequestID = requestID,
                        Successed = successed,
                        status = status,
                        ARPatterns = arPatterns
                    });
                }
                catch (Exception e)
                {
                    if (Config.EnableDebugError())
                    {
                        UnityEngine.Debug.LogError(string.Format("[Unity] Send loaded pattern event error, request id {0}, result {1} :\n{2}",
                       requestID, successed, e.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single pattern in a one-item list for RemoveTargetEventArgs.
        /// </summary>
        private void SendUnloadedPatternEvent(ARPattern pattern)
        {
            if (UnloadedPatternEvent != null)
            {
                try
                {
                    UnloadedPatternEvent(this, new RemoveTargetEventArgs()
                    {
                        ARPatterns = new List<ARPattern>() { pattern }
                    });
                }
                catch(Exception e)
                {
                    if (Config.EnableDebugError())
                    {
                        UnityEngine.Debug.LogError(string.Format("[Unity] Send unloaded pattern event error, ie {0} :\n{1}",
                        pattern.IeID, e.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Cancels every pending load. Coroutines stop first, so none of them changes the
        /// dictionaries while they are walked and cleared. In-progress states are then reverted:
        /// Preparing ies are forgotten, and Checking or Updating ones return to Working. Finally,
        /// every pending scene and ie request gets a failure event.
        /// </summary>
        public static void StopAllRequest()
        {
            if (Config.EnableDebugLog())
            {
                UnityEngine.Debug.Log(string.Format("[Unity] Stop target request : {0}", Instance.m_ProcessingIeDict.Count));
            }
            // This also stops any other coroutine running on this behaviour, not only the load
            // coroutines.
            Instance.StopAllCoroutines();
            foreach (var pair in Instance.m_ProcessingIeDict)
            {
                switch (pair.Value)
                {
                    case PatternState.Preparing:
                        Instance.m_IeIDStatusDict.Remove(pair.Key);
                        break;
                    case PatternState.Updating:
                        Instance.m_IeIDStatusDict[pair.Key] = PatternState.Working;
                        break;
                    case PatternState.Checking:
                        Instance.m_IeIDStatusDict[pair.Key] = PatternState.Working;
                        break;
                    case PatternState.Working:
                    default:
                        break;
                }
            }

            Instance.m_ProcessingIeDict.Clear();
            

            foreach (var loadEventID in Instance.m_SceneRequestDict.Values)
            {
                Instance.SendLoadedPatternsEvent(loadEventID, false, null);
            }
            Instance.m_SceneRequestDict.Clear();

            foreach (var loadEventID in Instance.m_IeRequestDict.Values)
            {
                Instance.SendLoadedPatternsEvent(loadEventID, false, null);
            }
            Instance.m_IeRequestDict.Clear();
        }

        /// <summary>
        /// Null or empty IDs are skipped; IDs already in flight are deduplicated by LoadScene and
        /// LoadIe.
        /// </summary>
        public static void LoadIeFromBuiltinList()
        {
            foreach (string sceneID in Instance.BuiltinSceneIDList)
            {
                if (!string.IsNullOrEmpty(sceneID))
                {
                    LoadScene(sceneID);
                }
            }

            foreach (string ieID in Instance.BuiltinIeIDList)
            {
                if (!string.IsNullOrEmpty(ieID))
                {
                    LoadIe(ieID);
                }
            }
        }

        public static void LoadSceneAndIeFromCache()
        {
            // Iterates an array taken first. A load with a cached config reaches SaveInCache
            // before its first yield, so it writes to the cache during this loop.
            foreach (string sceneID in Instance.m_SceneCache.ReadFromCache().ToArray())
            {
                LoadScene(sceneID);
            }

            foreach (string ieID in Instance.m_IeCache.ReadFromCache().ToArray())
            {
                LoadIe(ieID);
            }
        }

        /// <summary>
        /// Per-environment cloud settings; Awake applies only the set for the current environment.
        /// </summary>
        public string RegularCloudUrl;
        public string RegularCloudKey;
        public string RegularCloudSecret;

        public string PreviewCloudUrl;
        public string PreviewCloudKey;
        public string PreviewCloudSecret;

        public string TestCloudUrl;
        public string TestCloudKey;
        public string TestCloudSecret;

        private string GenSceneConfigSaveKey(string sceneID)
        {
            return Scene_Config_Save_Key_Pref + sceneID;
        }

        private string GenIeConfigSaveKey(string ieID)
        {
            return Ie_Config_Save_Key_Pref + ieID;
        }

        /// <summary>
        /// Starts or stops cloud detection and tells the native UI. Image trackers are left alone,
        /// unlike in OnWorkStart.
        /// </summary>
        public static void SetCloudRecognizerActive(bool active)
        {
            if (active)
            {
                Instance.StartDetect();
                NativeUIPlugin.SendCloudStart();
            }
            else
            {
                Instance.StopDetect();
                NativeUIPlugin.SendCloudStop();
            }
            if (Config.EnableDebugLog())
            {
                UnityEngine.Debug.Log(string.Format("[Unity] {0} cloud recognizer.", active ? "Start" : "Stop"));
            }
        }

        public static void ClearTargetsAndCache()
        {
            // Runs first so that no coroutine adds patterns back after the dictionaries are
            // cleared.
            StopAllRequest();
            Instance.m_SceneCache.ClearCache();
            Instance.m_IeCache.ClearCache();
            // Each known pattern is unloaded and its saved ie config deleted, so later loads go to
            // the network.
            foreach (var pattern in Instance.m_IeIDPatternDict.Values)
            {
                Instance.SendUnloadedPatternEvent(pattern);
                InfoCache.DeleteInfo(s_Instance.GenIeConfigSaveKey(pattern.IeID));
            }
            Instance.m_IeIDPatternDict.Clear();
            Instance.m_IeIDStatusDict.Clear();
        }
    }
}
