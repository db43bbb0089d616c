/*
 * Drives one image target's AR content through the ImageTargetState lifecycle. Init orients the
 * target, gathers every node's resource group into the downloader, adds the loading icon and
 * SPPBuilder components, and registers the image with the trackers. Show and StartDownLoad rely on
 * what Init sets, so it must run first. Show starts ShowContent, which starts DownLoadContent when
 * needed, waits on m_CurState, builds the content, binds middleware and shows the chapters. Hide,
 * DestroyContent and InvalidController undo this to different depths, and results reach the native
 * side through NativeUIPlugin.
 */
using EasyAR;
using WelsaBex;
using WelsaBex.Voice;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Forward path is Preparing, Ready, Downloading, Downloaded or DownloadError, Building,
    /// Loaded; DestroyContent steps a state back to Ready or Downloaded.
    /// </summary>
    public enum ImageTargetState
    {
        Preparing,
        PrepareError,
        Ready,
        Downloading,
        DownloadError,
        Downloaded,
        Building,
        Loaded,
    }

    public class ImageTargetController : ImageTargetBaseBehaviour
    {
        public class ProjectResourceDownloadCompletedEventArgs : EventArgs
        {
            public bool IsSuccessed;
            public ARPattern Pattern;
        }

        public class ProjectContentBuildCompletedEventArgs : EventArgs
        {
            public bool IsSuccessed;
            public ARPattern Pattern;
        }

        public event EventHandler<ProjectResourceDownloadCompletedEventArgs> ProjectResourcesDownloadCompletedEvent;

        public event EventHandler<ProjectContentBuildCompletedEventArgs> ProjectContentBuildCompletedEvent;

        /// <summary>
        /// ShowContent waits half of this (0.5 s) between the download finishing and the build
        /// starting.
        /// </summary>
        private const float Building_Tip_Delay_Time = 1.0f;

        private SPPBuilder m_SppBuilder;
        private ResourceDownloader m_ResDownloader = new ResourceDownloader();
        
        private GameObject[] m_RootGameObjects;

        private ARLoadingBehaviour m_LoadingIconBehaviour;

        /// <summary>
        /// Shared by DownLoadContent and ShowContent, which poll it each frame to hand over between
        /// download and build.
        /// </summary>
        private ImageTargetState m_CurState = ImageTargetState.Preparing;
        private bool m_IsContentShow;
        /// <summary>
        /// Cleared by DestroyContent and InvalidController, so a build that finishes afterwards
        /// throws its result away.
        /// </summary>
        private bool m_IsContentShouldBeLoaded;
        /// <summary>
        /// Set when InvalidController runs during a build. It turns Show, Hide and DestroyContent
        /// into no-ops and lets the build callback destroy the GameObject.
        /// </summary>
        private bool m_IsWaitForDestroy;

        public ARPattern Pattern;

        /// <summary>
        /// Goes true once ShowContent starts and false only after the build ends, so it spans
        /// download and build together.
        /// </summary>
        public bool IsDownloading;

        /// <summary>
        /// Filled by BindMiddlewareComponent; GetCurrentBundleMessage reads only its first entry.
        /// </summary>
        private List<SPMessageStorage> m_MessagesFromBundle = new List<SPMessageStorage>();

        void Awake()
        {
            base.Awake();
            GameObjectActiveControl = false;

            TargetFound += OnTargetFound;
            TargetLost += OnTargetLost;
            TargetLoad += OnTargetLoad;
            TargetUnload += OnTargetUnload;

        }

        public void Init(ARPattern pattern)
        {
            Pattern = pattern;
            // XY markers rotate the target -90 degrees about X; XZ and any other value keep the
            // identity rotation.
            switch (Pattern.ContentConfig.Project_Ver0_0_1.MarkerOrientation)
            {
                case MarkerOrientation.XZ:
                    transform.localRotation = Quaternion.identity;
                    break;
                case MarkerOrientation.XY:
                    transform.localRotation = Quaternion.Euler(-90f, 0, 0);
                    break;
                default:
                    transform.localRotation = Quaternion.identity;
                    break;
            }
            // The downloader's resource list is built only here, so DownLoadContent depends on
            // Init having run.
            CollectAllResourceInfo();

            m_LoadingIconBehaviour = gameObject.AddComponent<ARLoadingBehaviour>();
            m_SppBuilder = gameObject.AddComponent<SPPBuilder>();


            // Ready is set before the image setup, so even a failed setup leaves the content
            // downloadable.
            m_CurState = ImageTargetState.Ready;
            ActiveTargetOnStart = false;

            if (Pattern.FenvatoTarget != null && !Pattern.FenvatoTarget.IsValid)
            {
                // The result is stored on Pattern.FenvatoTarget, so a target already marked valid
                // skips setup.
                Pattern.FenvatoTarget.IsValid = SetupWithImage(Pattern.FenvatoTarget.Path, Pattern.FenvatoTarget.Storage, Pattern.Title, Pattern.FenvatoTarget.ImageSize);
                if (Pattern.FenvatoTarget.IsValid)
                {
                    if (Config.EnableDebugWarning())
                        Debug.Log(string.Format("this target{0} loaded successed", Pattern.IeID));
                    Pattern.ImageTarget = Target;
                    // Registers this behaviour with every non-null image tracker behaviour.
                    foreach (var trackerBeh in ARBuilder.Instance.ImageTrackerBehaviours)
                    {
                        if (trackerBeh)
                        {
                            trackerBeh.LoadImageTargetBehaviour(this);
                        }
                    }
                }
            }
            else
            {
                if (Config.EnableDebugWarning())
                    Debug.LogWarning(string.Format("this target{0} loaded failed", Pattern.IeID));
            }
        }

        public void Show(bool showUFO = true)
        {
            // Repeated Show calls are ignored until Hide or DestroyContent clears m_IsContentShow.
            if (m_IsWaitForDestroy || m_IsContentShow)
            {
                return;
            }
            m_IsContentShow = true;
            m_IsContentShouldBeLoaded = true;

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Show image target content : " + Pattern.IeID);
            }

            StartCoroutine(ShowContent(showUFO));
        }

        public void StartDownLoad()
        {
            StartCoroutine(DownLoadContent());
        }

        /// <summary>
        /// Only hides the icon and any built nodes. Coroutines keep running, and a build finishing
        /// later shows chapters with m_IsContentShow, which is now false.
        /// </summary>
        public void Hide()
        {
            if (m_IsWaitForDestroy||!m_IsContentShow)
            {
                return;
            }
            m_IsContentShow = false;

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Hide image target content : " + Pattern.IeID);
            }

            m_LoadingIconBehaviour.Show(false);
            if (m_SppBuilder.RootGameObjects != null)
            {
                foreach (var go in m_SppBuilder.RootGameObjects)
                {
                    go.GetComponent<SPPNodeBehaviour>().Show(false);
                }
            }
        }

        /// <summary>
        /// Returns the first collected message, or an empty string when there is none or its
        /// Message is null.
        /// </summary>
        public string GetCurrentBundleMessage()
        {
            if (m_MessagesFromBundle.Count > 0)
            {
                if (m_MessagesFromBundle[0].Message != null)
                {
                    return m_MessagesFromBundle[0].Message;
                }
            }
            return string.Empty;
        }

        public void DestroyContent()
        {
            if (m_IsWaitForDestroy)
            {
                return;
            }

            // Stopping coroutines also halts a running DownLoadContent, which is why the state
            // steps back below.
            StopAllCoroutines();
            m_IsContentShow = false;
            m_IsContentShouldBeLoaded = false;

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Destroy image target content : " + Pattern.IeID);
            }

            m_LoadingIconBehaviour.Show(false);
            //Destroy Content
            if (!m_SppBuilder.IsBuilding && m_SppBuilder.RootGameObjects != null)
            {
                foreach (var go in m_SppBuilder.RootGameObjects)
                {
                    go.GetComponent<SPPNodeBehaviour>().Show(false);
                    Destroy(go);
                }
                m_SppBuilder.Clear();
            }

            // Falls back to Downloaded once the download is done, so the next Show rebuilds without
            // downloading again; a download stopped here starts again on the next Show.
            if (m_CurState == ImageTargetState.Downloading)
            {
                m_CurState = ImageTargetState.Ready;
            }
            else if (m_CurState == ImageTargetState.Building || m_CurState == ImageTargetState.Loaded)
            {
                m_CurState = ImageTargetState.Downloaded;
            }
        }

        /// <summary>
        /// Tears down like DestroyContent but also destroys this GameObject. During a build,
        /// destruction is deferred through m_IsWaitForDestroy to the build completion callback.
        /// </summary>
        public void InvalidController()
        {
            StopAllCoroutines();
            m_IsContentShow = false;
            m_IsContentShouldBeLoaded = false;

            if (Config.EnableDebugLog())
            {
                Debug.Log("[Unity] Invalid image target controller : " + Pattern.IeID);
            }

            m_LoadingIconBehaviour.Show(false);
            //Destroy Content
            if (m_SppBuilder.IsBuilding)
            {
                m_IsWaitForDestroy = true;
                return;
            }

            if (m_SppBuilder.RootGameObjects != null)
            {
                foreach (var go in m_SppBuilder.RootGameObjects)
                {
                    go.GetComponent<SPPNodeBehaviour>().Show(false);
                    Destroy(go);
                }
                m_SppBuilder.Clear();
            }

            Destroy(gameObject);
        }

        private IEnumerator DownLoadContent()
        {
            // PrepareError is only logged; the method carries on checking the later states.
            if (m_CurState == ImageTargetState.PrepareError)
            {
                Debug.LogError("[Unity] CreateAR target failed");
            }
            if (m_CurState == ImageTargetState.Preparing)
            {
                // Waits frame by frame until Init sets Ready.
                while (m_CurState != ImageTargetState.Ready)
                {
                    yield return 0;
                }
            }
            // Already downloaded (or built): the native side is told at once that the download succeeded.
            if (m_CurState == ImageTargetState.Downloaded || m_CurState == ImageTargetState.Loaded)
            {
                NativeUIPlugin.UnityDownLoadCompletedCallBack(Pattern.IeID, "True");
            }
            // Only Ready or DownloadError starts a download; Downloading and Building fall through
            // and do nothing.
            if (m_CurState == ImageTargetState.DownloadError||m_CurState == ImageTargetState.Ready)
            {
                // The state changes before the first yield, so a caller that started this
                // coroutine sees Downloading as soon as StartCoroutine returns.
                m_CurState = ImageTargetState.Downloading;
                m_ResDownloader.Download();
                // If Download already reports AllDone, the else branch marks the content
                // Downloaded without waiting.
                if (m_ResDownloader.DownloadStatus != ResourceDownloadState.AllDone)
                {
                    while (m_ResDownloader.DownloadStatus == ResourceDownloadState.Downloading)
                    {
                        // Progress goes to the native side every frame as a string.
                        NativeUIPlugin.UnityDownLoadProgressCallBack(Pattern.IeID, "" + m_ResDownloader.DownloadProgress);
                        yield return 0;
                    }
                    bool downloadSuccessed = false;
                    switch (m_ResDownloader.DownloadStatus)
                    {
                        case ResourceDownloadState.Downloading:
                            if (Config.EnableDebugError())
                            {
                                Debug.LogError("[Unity] Download spp resources fail : Unknown error" + Pattern.IeID);
                            }
                            break;
                        case ResourceDownloadState.DownloadFailed:
                            if (Config.EnableDebugError())
                            {
                                Debug.LogError("[Unity] Download spp resources fail : Download fail" + Pattern.IeID);
                            }
                            break;
                        case ResourceDownloadState.SaveFailed:
                            if (Config.EnableDebugError())
                            {
                                Debug.LogError("[Unity] Download spp resources fail : Save fail" + Pattern.IeID);
                            }
                            break;
                        case ResourceDownloadState.AllDone:
                            if (Config.EnableDebugLog())
                            {
                                Debug.Log("[Unity] Download spp resources success : " + Pattern.IeID);
                            }
                            downloadSuccessed = true;
                            break;
                    }

                    // Listeners run before m_CurState changes, so during the event it still reads
                    // Downloading.
                    if (ProjectResourcesDownloadCompletedEvent != null)
                    {
                        ProjectResourcesDownloadCompletedEvent(this, new ProjectResourceDownloadCompletedEventArgs()
                        {
                            IsSuccessed = downloadSuccessed,
                            Pattern = Pattern
                        });
                    }
                    if (downloadSuccessed)
                    {
                        m_CurState = ImageTargetState.Downloaded;
                    }
                    else
                    {
                        m_CurState = ImageTargetState.DownloadError;
                    }

                    // bool.ToString sends "True" or "False".
                    NativeUIPlugin.UnityDownLoadCompletedCallBack(Pattern.IeID, "" + downloadSuccessed);
                }
                else
                {
                    m_CurState = ImageTargetState.Downloaded;

                    NativeUIPlugin.UnityDownLoadCompletedCallBack(Pattern.IeID, "True");
                }
            }
        }

        /// <summary>
        /// Because DownLoadContent sets Downloading before yielding, the check after StartDownLoad
        /// already sees the download in progress.
        /// </summary>
        private IEnumerator ShowContent(bool showUFO = true)
        {
            if (m_CurState == ImageTargetState.Ready || m_CurState == ImageTargetState.DownloadError)
            {                
                StartDownLoad();
            }
            IsDownloading = true;

            if (m_CurState == ImageTargetState.Downloading)
            {
                m_LoadingIconBehaviour.Show(showUFO);

                while (m_CurState == ImageTargetState.Downloading)
                {
                    // The percentage updates only while the content should be visible, so Hide
                    // keeps the icon from being refreshed.
                    if (m_IsContentShow)
                    {
                        m_LoadingIconBehaviour.SetPercentage(m_ResDownloader.DownloadProgress, false);
                    }
                    yield return 0;
                }
            }

            yield return new WaitForSeconds(Building_Tip_Delay_Time * 0.5f);
            // On failure the coroutine ends with IsDownloading still true and m_IsContentShow set.
            // A retry through Show therefore needs Hide or DestroyContent first.
            if (m_CurState == ImageTargetState.DownloadError)
            {
                yield break;
            }
            m_CurState = ImageTargetState.Building;

            // Starts true and is changed only by the callback, so reusing already built roots
            // counts as success.
            bool buildSuccessed = true;
            // Builds only when the builder is idle and empty. Content kept after Hide is reused
            // and simply shown again.
            if (!m_SppBuilder.IsBuilding && m_SppBuilder.RootGameObjects == null)
            {
                m_SppBuilder.Build(Pattern.ContentConfig, delegate (System.Object sender, SPPBuilder.SPPBuildCompletedEventArgs args)
                {
                    // The content was dropped during the build, so its roots are destroyed. A
                    // deferred InvalidController also takes effect here.
                    if (!m_IsContentShouldBeLoaded)
                    {
                        if (m_SppBuilder.RootGameObjects != null)
                        {
                            foreach (var obj in m_SppBuilder.RootGameObjects)
                            {
                                Destroy(obj);
                            }
                            m_SppBuilder.Clear();
                        }
                        if (m_IsWaitForDestroy)
                        {
                            Destroy(gameObject);
                        }
                        return;
                    }
                    buildSuccessed = args.IsSuccessed;

                    if (buildSuccessed)
                    {
                        foreach (var go in m_SppBuilder.RootGameObjects)
                        {
                            var chapterBehaviour = go.GetComponent<SPPChapterBehaviour>();
                            // Each chapter is placed under this target using the dataset's
                            // ExpectedSize.
                            chapterBehaviour.SetupUnderRoot(transform, Pattern.DatasetInfo.ExpectedSize);

                            BindMiddlewareComponent(go);
                        }
                    }
                });
            }
            while (m_SppBuilder.IsBuilding)
            {
                yield return 0;
            }

            m_LoadingIconBehaviour.Show(false);
            IsDownloading = false;
            // Loaded is set whether or not the build succeeded.
            m_CurState = ImageTargetState.Loaded;

            if (buildSuccessed)
            {
                foreach (var go in m_SppBuilder.RootGameObjects)
                {
                    var chapterBehaviour = go.GetComponent<SPPChapterBehaviour>();
                    // Chapters appear only if no Hide came during download or build.
                    chapterBehaviour.Show(m_IsContentShow);
                }
                if (m_IsContentShow && Pattern.ContentConfig.Project_Ver0_0_1.IsDebug)
                {
                    NativeUIPlugin.ShowMessage(UIMessage.ShowTestContent);
                }
            }

            if (ProjectContentBuildCompletedEvent != null)
            {
                ProjectContentBuildCompletedEvent(this, new ProjectContentBuildCompletedEventArgs()
                {
                    IsSuccessed = buildSuccessed,
                    Pattern = Pattern
                });
            }

            NativeUIPlugin.UnityBuildCompletedCallBack(Pattern.IeID, buildSuccessed.ToString());
            // Ends every coroutine on this behaviour, this one included.
            StopAllCoroutines();
        }

        IEnumerator WaitBuilding()
        {
            yield return new WaitForSeconds(Building_Tip_Delay_Time);
        }

        /// <summary>
        /// Searches children, inactive ones too, for serialized middleware data. For each known
        /// type it attaches the matching runtime behaviour and hands it to the data component's
        /// Init. Message storages are only collected, and unmatched types are ignored.
        /// </summary>
        private void BindMiddlewareComponent(GameObject go)
        {
            var targets = go.GetComponentsInChildren<VeldeTorSerializeBaseV2>(true);
            foreach (var target in targets)
            {
                switch (target)
                {
                    case SPAgent agent:
                        SPAgentBehaviour.InfoForSetup info = new SPAgentBehaviour.InfoForSetup();
                        // Marker size comes from the dataset width and height.
                        info.MarkerSize = new Vector2(Pattern.DatasetInfo.MarkerWidth, Pattern.DatasetInfo.MarkerHeight);
                        info.AppID = Pattern.ContentConfig.Project_Ver0_0_1.AuthAppID;
                        info.IeID = Pattern.IeID;
                        SPAgentBehaviour behaviour = agent.gameObject.AddComponent<SPAgentBehaviour>();
                        behaviour.Init(info);
                        agent.Init(behaviour);
                        break;
                    case SPMessageStorage message:
                        m_MessagesFromBundle.Add(message);
                        break;
                    case MarkerPicker picker:
                        MarkerPickerBehaviour pickerBehaviour = picker.gameObject.AddComponent<MarkerPickerBehaviour>();
                        picker.Init(pickerBehaviour);
                        break;
                    case NetworkTCP tcp:
                        TCPBehaviour tcpBehaviour = tcp.gameObject.AddComponent<TCPBehaviour>();
                        tcp.Init(tcpBehaviour);
                        break;
                    case NetworkUDP udp:
                        UDPBehaviour udpBehaviour = udp.gameObject.AddComponent<UDPBehaviour>();
                        udp.Init(udpBehaviour);
                        break;
                    case NetworkHTTP http:
                        HttpBehaviour httpBehaviour = http.gameObject.AddComponent<HttpBehaviour>();
                        http.Init(httpBehaviour);
                        break;

                    case VoiceCustom voice:
                        VoiceAIAgentBehaviour voiceBehaviour = voice.gameObject.AddComponent<VoiceAIAgentBehaviour>();
                        voice.Init(voiceBehaviour);
                        break;
                }
            }
        }

        public ImageTargetState GetImageTargetState()
        {
            return m_CurState;
        }

        void OnDestroy()
        {
            base.OnDestroy();
            // Unless the downloader reached AllDone, the native side is told the download failed
            // when this target is destroyed.
            if (m_ResDownloader.DownloadStatus != ResourceDownloadState.AllDone)
            {
                NativeUIPlugin.UnityDownLoadCompletedCallBack(Pattern.IeID, "False");
            }
        }

        private void OnTargetFound(TargetAbstractBehaviour behaviour)
        {
            if(Config.EnableDebugLog())
                Debug.Log("[Unity] Found: " + Target.Id);
        }

        private void OnTargetLost(TargetAbstractBehaviour behaviour)
        {
            if (Config.EnableDebugLog())
                Debug.Log("[Unity] Lost: " + Target.Id);
        }

        private void OnTargetLoad(ImageTargetBaseBehaviour targetBehaviour, ImageTrackerBaseBehaviour trackerBehaviour, bool status)
        {
            if (Config.EnableDebugLog())
                Debug.Log("[Unity] Load target (" + status + "): " + targetBehaviour.Target.Id + " -> " + targetBehaviour.Target.Name);
        }

        private void OnTargetUnload(ImageTargetBaseBehaviour targetBehaviour, ImageTrackerBaseBehaviour trackerBehaviour, bool status)
        {
            if (Config.EnableDebugLog())
                Debug.Log("[Unity] Unload target (" + status + "): " + targetBehaviour.Target.Id + " -> " + targetBehaviour.Target.Name);
        }

        /// <summary>
        /// Walks every chapter's nodes; CollectResourceInfo recurses into sub-nodes depth-first.
        /// </summary>
        private void CollectAllResourceInfo()
        {
            foreach (var chapter in Pattern.ContentConfig.Project_Ver0_0_1.Chapters)
            {
                foreach (var node in chapter.Nodes)
                {
                    CollectResourceInfo(node);
                }
            }
        }

        /// <summary>
        /// Text nodes need no resource. Unknown types are only warned about, and sub-nodes are
        /// still visited for every type.
        /// </summary>
        private void CollectResourceInfo(SPPNode_Ver0_0_1 node)
        {
            switch (node.Type)
            {
                case ResourceType.Video:
                    CollectSPPVideoResourceInfo(node as SPPVideo_Ver0_0_1);
                    break;
                case ResourceType.AssetBundle:
                    CollectSPPAssetBundleResourceInfo(node as SPPAssetBundle_Ver0_0_1);
                    break;
                case ResourceType.Image:
                    CollectSPPImageResourceInfo(node as SPPImage_Ver0_0_1);
                    break;
                case ResourceType.Audio:
                    CollectSPPAudioResourceInfo(node as SPPAudio_Ver0_0_1);
                    break;
                case ResourceType.Button:
                    CollectSPPButtonResourceInfo(node as SPPButton_Ver0_0_1);
                    break;
                case ResourceType.Text:
                    break;
                case ResourceType.Model3D:
                    CollectSPPModelResourceInfo(node as SPPModel_Ver0_0_1);
                    break;
                default:
                    if (Config.EnableDebugWarning())
                        Debug.LogWarning("[Unity] Unknown SPPNode type : " + node.Type);
                    break;
            }
            foreach (var subNode in node.SubNodes)
            {
                CollectResourceInfo(subNode);
            }
        }

        /// <summary>
        /// A button's only resource is its background image.
        /// </summary>
        private void CollectSPPButtonResourceInfo(SPPButton_Ver0_0_1 button)
        {
            CollectSPPImageResourceInfo(button.Background);
        }

        /// <summary>
        /// Accepts highRes, else lowRes. The whole resource group is queued, not just the entry
        /// found; with neither present the native side shows an error and nothing is queued.
        /// </summary>
        private void CollectSPPAudioResourceInfo(SPPAudio_Ver0_0_1 audio)
        {
            var res = audio.ResGroup.GetResourceInfo("highRes");
            if (res == null)
            {
                res = audio.ResGroup.GetResourceInfo("lowRes");
            }
            if (res != null)
            {
                m_ResDownloader.AddResource(audio.ResGroup);
            }
            else
            {
                NativeUIPlugin.ShowMessage(UIMessage.InvalidAudioRes);
            }
        }

        private void CollectSPPImageResourceInfo(SPPImage_Ver0_0_1 image)
        {
            // An image group is queued only if it has a "template" entry.
            var res = image.ResGroup.GetResourceInfo("template");
            if (res != null)
            {
                m_ResDownloader.AddResource(image.ResGroup);
            }
            else
            {
                NativeUIPlugin.ShowMessage(UIMessage.InvalidImageRes);
            }
        }

        private void CollectSPPVideoResourceInfo(SPPVideo_Ver0_0_1 video)
        {
            // A video group is queued only when an optimal video resource exists.
            var res = video.GetOptimalVideoResInfo();
            if (res != null)
            {
                m_ResDownloader.AddResource(video.ResGroup);
            }
            else
            {
                NativeUIPlugin.ShowMessage(UIMessage.InvalidVideoRes);
            }
        }

        private void CollectSPPAssetBundleResourceInfo(SPPAssetBundle_Ver0_0_1 assetBundle)
        {
            // Asset bundles must have an entry for the current platform key.
            var bundlePlatform = Utils.GetAssetBundlePlatformKey();
            var res = assetBundle.ResGroup.GetResourceInfo(bundlePlatform);
            if (res != null)
            {
                m_ResDownloader.AddResource(assetBundle.ResGroup);
            }
            else
            {
                NativeUIPlugin.ShowMessage(UIMessage.InvalidBundleRes);
            }
        }

        private void CollectSPPModelResourceInfo(SPPModel_Ver0_0_1 model)
        {
            // Models are looked up under this fixed key.
            var bundlePlatform = "sixzip";
            var res = model.ResGroup.GetResourceInfo(bundlePlatform);
            if (res != null)
            {
                m_ResDownloader.AddResource(model.ResGroup);
            }
            else
            {
                NativeUIPlugin.ShowMessage(UIMessage.InvalidModelRes);
            }
        }
    }
}
