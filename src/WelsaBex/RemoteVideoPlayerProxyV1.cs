/*
 * Manages one remote video player. Awake loads a player prefab from Resources, parents it and
 * keeps its behaviour; the playback methods and read-only properties then forward to that player,
 * falling back to no-ops and to 0, -1 or false when none exists. Static entry points start
 * coroutines that post form data to a remote service to upload the file at VideoPath, create or
 * update the widget, or query its stored settings back into the public fields. The IsUploading,
 * IsUpdating and IsQuerying flags mark work in progress. SaveFields and ReadFields persist the
 * same settings under fixed keys, and the fields Awake reads must already hold their values when
 * it runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using DraveRix.MiniJSON;
using ZenbeRio;

/**
 * One Component named RemoteVideoPlayerProxyV1 can create only one video
 * */
namespace WelsaBex {
    public class RemoteVideoPlayerProxyV1 : VeldeTorSerializeBase {
        [System.NonSerialized]
        public string VideoWidgetId = string.Empty;
        [System.NonSerialized]
        public string VideoWidgetUuid = string.Empty;
        [System.NonSerialized]
        public string VideoWidgetName = string.Empty;
        [System.NonSerialized]
        public int Priority = 10000;
        [System.NonSerialized]
        public string VideoResourceGroupId = string.Empty;
        [System.NonSerialized]
        public string VideoResourceGroupUuid = string.Empty;
        [System.NonSerialized]
        public string VideoPath = string.Empty;
        [System.NonSerialized]
        public int ScaleMode = 0;
        [System.NonSerialized]
        public bool AutoPlay = true;
        [System.NonSerialized]
        public int LoopCount = 1;
        [System.NonSerialized]
        public int TransparentType = 0;
        [System.NonSerialized]
        public Color Chroma;
        [System.NonSerialized]
        public float Thresh1 = 0f;
        [System.NonSerialized]
        public float Thresh2 = 0f;
        [System.NonSerialized]
        public bool FullScreen = false;
        [System.NonSerialized]
        public int FullScreenDelay = 120;
        [System.NonSerialized]
        public bool IsTemplateVideo = false;
        [System.NonSerialized]
        public Transform VideoParent;
        [System.NonSerialized]
        public Component CallbackCom;

        /// <summary>
        /// This stays null when Awake returns early for a missing widget id, which is why every
        /// forwarder and property checks it first.
        /// </summary>
        private AbstractRemoteVideoPlayerBehaviour RemoteVideo;
        private bool isLoaded = false;

        /// <summary>
        /// A percentage from 0 to 100, sampled once per frame while the upload request runs.
        /// </summary>
        public int UploadProgress { get; private set; }
        public bool IsUpdating { get; private set; }
        public bool IsUploading { get; private set; }
        public bool IsQuerying { get; private set; }
        public int DownloadProgress {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.GetDownloadProgress();
                }
                return 0;
            }
        }
        public bool IsDownloaded {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.IsDownloaded();
                }
                return false;
            }
        }
        public bool IsReady {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.IsReady();
                }
                return false;
            }
        }
        public bool IsEnd {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.IsEnd();
                }
                return false;
            }
        }
        /// <summary>
        /// Here and in the three properties below, -1 means there is no player, which keeps it
        /// distinct from a real value of 0.
        /// </summary>
        public int VideoCurrentPosition {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.GetCurrentPosition();
                }
                return -1;
            }
        }
        public int VideoHeight {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.GetVideoHeight();
                }
                return -1;
            }
        }
        public int VideoWidth {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.GetVideoWidth();
                }
                return -1;
            }
        }
        public int VideoLength {
            get {
                if (RemoteVideo != null) {
                    return RemoteVideo.GetVideoLength();
                }
                return -1;
            }
        }

        /// <summary>
        /// The playback controls below do nothing until Awake has created the player.
        /// </summary>
        public void SeekTo(int position){
            if (RemoteVideo != null) {
                RemoteVideo.SeekTo(position);
            }
        }
        public void Play () {
            if (RemoteVideo != null) {
                RemoteVideo.Play();
            }
        }
        public void Restart () {
            if (RemoteVideo != null) {
                RemoteVideo.Restart();
            }
        }
        public void Pause () {
            if (RemoteVideo != null) {
                RemoteVideo.Pause();
            }
        }
        public void Stop () {
            if (RemoteVideo != null) {
                RemoteVideo.Stop();
            }
        }

        /// <summary>
        /// This runs only when a player exists and isLoaded is false. Open receives AutoPlay as 1
        /// or 0, plus the loop count, transparency and scale mode, and OnVideoEnd is registered as
        /// the end callback.
        /// </summary>
        public void LoadVideo (string path) {
            if (RemoteVideo != null && !isLoaded) {
                RemoteVideo.Open(path, AutoPlay? 1: 0, LoopCount, TransparentType, ScaleMode, OnVideoEnd);
            } else {
                Debug.LogError("Video component is null");
            }
        }

        /**
         * private methods
         **/
        private void OnVideoEnd () {
            // DontRequireReceiver stops SendMessage from reporting an error when nothing on
            // CallbackCom's object handles SendEvent. With no CallbackCom set, the end event is
            // simply dropped.
            if (CallbackCom != null) {
                CallbackCom.SendMessage("SendEvent", "RemoteProxyVideoEnd", SendMessageOptions.DontRequireReceiver);
            }
        }
        void Awake () {
            // A non-template video cannot be bound without an id, so Awake stops here and
            // RemoteVideo stays null, which leaves the whole proxy inert.
            if (!IsTemplateVideo && VideoWidgetId == string.Empty) {
                UnityEngine.Debug.LogError("Widget Id is empty");
                return;
            }
            Object videoWidget = null;
            // Template videos and self-downloading widgets are loaded from two different prefabs.
            if (IsTemplateVideo) {
                 videoWidget = Resources.Load("TemplateVideo");
            } else {
                videoWidget = Resources.Load("SelfDownloadVideoWidget");
            }
            GameObject newVideo = Instantiate(videoWidget) as GameObject;
            RemoteVideo = newVideo.GetComponent<AbstractRemoteVideoPlayerBehaviour>();
            // The player goes under VideoParent when that is set, otherwise under this object. The
            // next lines then reset its local transform to the parent's origin, with no rotation
            // and zero scale.
            RemoteVideo.gameObject.transform.parent = VideoParent != null? VideoParent: gameObject.transform;
            RemoteVideo.gameObject.transform.localScale = Vector3.zero;
            RemoteVideo.gameObject.transform.localPosition = Vector3.zero;
            RemoteVideo.gameObject.transform.localRotation = Quaternion.identity;
            // Only non-template players are bound to the widget id, given the end callback and
            // activated here; a template player keeps the active state of its prefab.
            if (!IsTemplateVideo) {
                RemoteVideo.SetVideoWidget(VideoWidgetId, OnVideoEnd);
                RemoteVideo.gameObject.SetActive(true);
            }


        }

        /// <summary>
        /// These keys must match the ones in ReadFields, which treats only the exact text "True" as
        /// true for AutoPlay, FullScreen and IsTemplateVideo.
        /// </summary>
        public override void SaveFields () {
            base.SaveFields();
            this.AddSerializeVariable("VideoWidgetId", this.VideoWidgetId);
            this.AddSerializeVariable("VideoWidgetUuid", this.VideoWidgetUuid);
            this.AddSerializeVariable("VideoWidgetName", this.VideoWidgetName);
            this.AddSerializeVariable("Priority", this.Priority);
            this.AddSerializeVariable("VideoResourceGroupId", this.VideoResourceGroupId);
            this.AddSerializeVariable("VideoResourceGroupUuid", this.VideoResourceGroupUuid);
            this.AddSerializeVariable("VideoPath", this.VideoPath);
            this.AddSerializeVariable("ScaleMode", this.ScaleMode);
            this.AddSerializeVariable("AutoPlay", this.AutoPlay);
            this.AddSerializeVariable("LoopCount", this.LoopCount);
            this.AddSerializeVariable("TransparentType", this.TransparentType);
            this.AddSerializeVariable("FullScreen", this.FullScreen);
            this.AddSerializeVariable("FullScreenDelay", this.FullScreenDelay);
            this.AddSerializeVariable("IsTemplateVideo", this.IsTemplateVideo);
            this.AddSerializeComponent("VideoParent", this.VideoParent);
            this.AddSerializeComponent("CallbackCom", this.CallbackCom);
        }

        public override void ReadFields () {
            base.ReadFields();
            this.VideoWidgetId = this.GetSerializeVariable("VideoWidgetId");
            this.VideoWidgetUuid = this.GetSerializeVariable("VideoWidgetUuid");
            this.VideoWidgetName = this.GetSerializeVariable("VideoWidgetName");
            // When a stored number fails to parse, TryParse writes 0. Priority, ScaleMode,
            // LoopCount, TransparentType and FullScreenDelay then become 0 instead of keeping
            // their initial values, such as 10000 or 120.
            int.TryParse(this.GetSerializeVariable("Priority"), out this.Priority);
            this.VideoResourceGroupId = this.GetSerializeVariable("VideoResourceGroupId");
            this.VideoResourceGroupUuid = this.GetSerializeVariable("VideoResourceGroupUuid");
            this.VideoPath = this.GetSerializeVariable("VideoPath");
            int.TryParse(this.GetSerializeVariable("ScaleMode"), out this.ScaleMode);
            // Any text other than exactly "True" gives false, so AutoPlay can become false even
            // though it starts as true.
            this.AutoPlay = this.GetSerializeVariable("AutoPlay") == "True" ? true : false ;
            int.TryParse(this.GetSerializeVariable("LoopCount"), out this.LoopCount);
            int.TryParse(this.GetSerializeVariable("TransparentType"), out this.TransparentType);
            this.FullScreen = this.GetSerializeVariable("FullScreen") == "True" ? true : false;
            int.TryParse(this.GetSerializeVariable("FullScreenDelay"), out this.FullScreenDelay);
            this.IsTemplateVideo = this.GetSerializeVariable("IsTemplateVideo") == "True" ? true : false;
            // A stored component that is not a Transform gives a null VideoParent, and Awake then
            // parents the player under this object.
            this.VideoParent = this.GetSerializeComponent("VideoParent") as Transform;
            this.CallbackCom = this.GetSerializeComponent("CallbackCom");
        }

        /// <summary>
        /// Progress is reset and IsUploading raised before the coroutine starts, so a caller
        /// polling the flags sees the upload as busy at once. After the file is sent, createNewOne
        /// chooses between creating a new widget and updating the existing one.
        /// </summary>
        public static void StartUpload (RemoteVideoPlayerProxyV1 video, bool createNewOne) {
            video.UploadProgress = 0;
            video.IsUploading = true;
            video.StartCoroutine(video.OnUploadNewVideo(createNewOne));
        }

        /// <summary>
        /// Each of these entry points sets its flag before starting the coroutine, and the
        /// coroutine clears the flag when its request finishes.
        /// </summary>
        public static void QueryWidgetInfo (RemoteVideoPlayerProxyV1 video) {
            video.IsQuerying = true;
            video.StartCoroutine(video.OnQueryWidgetInfo());
        }

        public static void UpdateWidget (RemoteVideoPlayerProxyV1 video) {
            video.IsUpdating = true;
            video.StartCoroutine(video.OnUpdateWidget());
        }

        private IEnumerator OnUploadNewVideo (bool createNewOne) {
            // When there is no file at VideoPath, all network work is skipped and only IsUploading
            // is cleared.
            if (File.Exists(VideoPath)) {
                FileStream fs = new FileStream(VideoPath, FileMode.Open);
                BinaryReader br = new BinaryReader(fs);
                // The whole file is read into memory in one call, and the cast limits it to
                // lengths that fit in an int.
                byte[] data = br.ReadBytes((int)fs.Length);
                br.Close();
                fs.Close();
                var form = new WWWForm();
                form.AddField("userId", "30");
                form.AddField("character", "resolution");
                form.AddField("characterSubType", "lowRes");
                form.AddField("res", string.Empty);
                form.AddBinaryData("res", data, Path.GetFileName(VideoPath));
                using (var www = new WWW("http://res.videoservice.example/index.php/ResourceUploadApi/UploadVideo", form)) {

                    // Progress is sampled every frame until the request is done; for example, an
                    // uploadProgress of 0.425 is stored as 42 after truncation.
                    while (!www.isDone) {
                        this.UploadProgress = (int)(www.uploadProgress * 100);
                        yield return new WaitForEndOfFrame();
                    }

                    if (www.error == null) {
                        var args = Json.Deserialize(www.text) as Dictionary<string, object>;
                        // The service reports success as errorCode "0". The returned resource
                        // group id and uuid are stored so the widget requests below can refer to
                        // the uploaded file.
                        if (args["errorCode"].ToString() == "0") {
                            var result = args["result"] as Dictionary<string, object>;
                            VideoResourceGroupId = result["resourceGroupId"].ToString();
                            VideoResourceGroupUuid = result["resourceGroupUuid"].ToString();
                            // Yielding on the nested coroutines makes this one wait for them, so
                            // IsUploading stays true until the widget has been created and
                            // queried, or updated.
                            if (createNewOne) {
                                yield return StartCoroutine(OnCreateWidget());
                                yield return StartCoroutine(OnQueryWidgetInfo());
                            } else {
                                yield return StartCoroutine(OnUpdateWidget());
                            }
                        } else {
                            Debug.LogError(args["errorCode"].ToString());
                        }
                    } else {
                        Debug.LogError(www.error);
                    }
                }
            }
            this.IsUploading = false;
            yield return 0;
        }

        /// <summary>
        /// This stores the id and uuid returned for the new widget, and because the upload path
        /// runs it before the query, the query uses the new id. It sets no progress flag of its
        /// own.
        /// </summary>
        private IEnumerator OnCreateWidget () {
            var form = new WWWForm();
            form.AddField("userId", "30");
            form.AddField("resourceGroupId", VideoResourceGroupId);
            form.AddField("resourceGroupUuid", VideoResourceGroupUuid);
            using (var www = new WWW("http://console.videoservice.example/service/index.php/VeldeTorToolApi/CreateVideoWidget", form)) {
            
                yield return www;

                if (www.error == null) {
                    var args = Json.Deserialize(www.text) as Dictionary<string, object>;
                    if (args["errorCode"].ToString() == "0") {
                        var result = args["result"] as Dictionary<string, object>;
                        this.VideoWidgetId = result["id"].ToString();
                        this.VideoWidgetUuid = result["uuid"].ToString();
                    } else {
                        Debug.LogError(args["errorCode"].ToString());
                    }
                } else {
                    Debug.LogError(www.error);
                }
            }
            yield return 0;
        }

        private IEnumerator OnUpdateWidget () {
            var form = new WWWForm();
            form.AddField("userId", "30");
            form.AddField("id", VideoWidgetId);
            form.AddField("name", VideoWidgetName);
            form.AddField("priority", Priority);
            // InvariantCulture fixes the decimal point, so 1.5 is sent as "1.5" even where the
            // locale would write "1,5".
            form.AddField("positionX", this.transform.localPosition.x.ToString(CultureInfo.InvariantCulture));
            form.AddField("positionY", this.transform.localPosition.y.ToString(CultureInfo.InvariantCulture));
            form.AddField("positionZ", this.transform.localPosition.z.ToString(CultureInfo.InvariantCulture));
            form.AddField("scaleX", this.transform.localScale.x.ToString(CultureInfo.InvariantCulture));
            form.AddField("scaleY", this.transform.localScale.y.ToString(CultureInfo.InvariantCulture));
            form.AddField("scaleZ", this.transform.localScale.z.ToString(CultureInfo.InvariantCulture));
            // Rotation is sent as Euler angles in degrees, taken from the local rotation as Unity
            // reports them, in the range 0 to 360.
            form.AddField("rotationX", this.transform.localRotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture));
            form.AddField("rotationY", this.transform.localRotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture));
            form.AddField("rotationZ", this.transform.localRotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture));
            form.AddField("autoScale", ScaleMode.ToString());
            // Bools are sent as "1" or "0", the same encoding that OnQueryWidgetInfo reads back.
            form.AddField("autoPlay", AutoPlay? "1" : "0");
            form.AddField("loopCount", LoopCount.ToString());
            form.AddField("fullScreenEnable", FullScreen? "1" : "0");
            form.AddField("fullScreenDelay", FullScreenDelay.ToString());
            form.AddField("resourceGroupId", VideoResourceGroupId);
            form.AddField("resourceGroupUuid", VideoResourceGroupUuid);
            using (var www = new WWW("http://console.videoservice.example/service/index.php/VeldeTorToolApi/UpdateVideoWidget", form)) {
            
                yield return www;
            
                if (www.error == null) {
                    var args = Json.Deserialize(www.text) as Dictionary<string, object>;
                    if (args["errorCode"].ToString() == "0") {
                        // Success needs both errorCode "0" and a result of "Success"; any other
                        // reply is only logged, and no field changes.
                        if (args["result"].ToString() != "Success") {
                            Debug.LogError("Update video widget fail.");
                        }
                    } else {
                        Debug.LogError(args["errorCode"].ToString());
                    }
                } else {
                    Debug.LogError(www.error);
                }
            }
            // IsUpdating is cleared on every path that reaches this point, including request and
            // service errors.
            this.IsUpdating = false;
            yield return 0;
        }

        private IEnumerator OnQueryWidgetInfo () {
            var form = new WWWForm();
            // Only the widget id is sent. The reply overwrites the resource group, name, priority,
            // scale, autoplay, loop and full-screen fields.
            form.AddField("id", VideoWidgetId);
            using (var www = new WWW("http://console.videoservice.example/service/index.php/VeldeTorToolApi/queryVideoWidget", form)) {
            
                yield return www;
            
                if (www.error == null) {
                    var args = Json.Deserialize(www.text) as Dictionary<string, object>;
                    if (args["errorCode"].ToString() == "0") {
                        var result = args["result"] as Dictionary<string, object>;
                        var resourceGroup = result["resourceGroup"] as Dictionary<string, object>;
                        VideoResourceGroupId = resourceGroup["id"].ToString();
                        VideoResourceGroupUuid = resourceGroup["uuid"].ToString();
                        VideoWidgetName = result["name"].ToString();
                        // Unlike the TryParse used in ReadFields, int.Parse throws on text that is
                        // not a number.
                        Priority = int.Parse(result["priority"].ToString());
                        ScaleMode = int.Parse(result["autoScale"].ToString());
                        AutoPlay = result["autoPlay"].ToString() == "1" ? true : false;
                        LoopCount = int.Parse(result["loopCount"].ToString());
                        var fullScreenInfo = result["fullScreenInfo"] as Dictionary<string, object>;
                        FullScreen = fullScreenInfo["enable"].ToString() == "1" ? true : false;
                        FullScreenDelay = int.Parse(fullScreenInfo["delay"].ToString());
                    } else {
                        Debug.LogError(args["errorCode"].ToString());
                    }
                } else {
                    Debug.LogError(www.error);
                }
            }
            // When this runs from the upload path, it clears IsQuerying even though that path
            // never set it.
            this.IsQuerying = false;
            yield return 0;
        }
    }
}
