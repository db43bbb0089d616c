// The app's scene, built in code as the Unity scene would hold it: every scene component that src
// expects to exist but never creates. The player and the tests call Build().
using DraveRix;
using SPVoiceAI;
using TalkingData;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Scene
    {
        /// <summary>The GameObject the native side sends its messages to.</summary>
        public const string ReceiverName = "NativeMessageReceiver";

        public static void Build()
        {
            GameObject mainCamera = new GameObject("Main Camera");
            // The MainCamera tag is what lets Camera.main return this camera.
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
            ScanLineImageEffect scanLine = mainCamera.AddComponent<ScanLineImageEffect>();
            // Each effect material is built from a shader looked up by name; Shader.Find returns
            // null when no shader has that name.
            scanLine.EdgeDetectMat = new Material(Shader.Find("DraveRix/EdgeDetect"));
            scanLine.BlurMat = new Material(Shader.Find("DraveRix/Blur"));
            scanLine.ScanLineMat = new Material(Shader.Find("DraveRix/ScanLine"));
            mainCamera.AddComponent<CameraBlur>();

            GameObject easyAR = new GameObject("EasyAR");
            easyAR.AddComponent<EasyARLauncher>();
            easyAR.AddComponent<EasyAR.ARCameraBaseBehaviour>();
            easyAR.AddComponent<CameraDeviceBehaviour>();
            new GameObject("ImageTracker").AddComponent<EasyAR.ImageTrackerBaseBehaviour>();
            new GameObject("TargetManager").AddComponent<TargetManager>();
            new GameObject("BarCodeScanner").AddComponent<BarCodeScanner>();

            GameObject managers = new GameObject("Managers");
            // Each AddComponent on this active object runs the component's Awake at once, so a
            // manager that sets a static instance in Awake has it before the next line runs.
            managers.AddComponent<NativeUIPlugin>();
            managers.AddComponent<WebServiceManager>();
            managers.AddComponent<DownloadManager>();
            managers.AddComponent<ARContentAuthManager>();
            managers.AddComponent<AssetAudioManager>();
            managers.AddComponent<AssetModelManager>();
            managers.AddComponent<AssetBundleManager>();
            managers.AddComponent<AssetTextureManager>();
            managers.AddComponent<ImageTargetManager>();
            managers.AddComponent<UntrackingModeManager>();
            managers.AddComponent<SPVoiceAIMainManager>();
            managers.AddComponent<GCManager>();
            managers.AddComponent<TalkingDataManager>();
            managers.AddComponent<ScreenshotManager>();
            managers.AddComponent<ScreenRecorderV2>();
            managers.AddComponent<Capture>();
            managers.AddComponent<VideoPlay>();
            managers.AddComponent<ARSceneManager>();
            // The ARKit manager is handed the ARKit camera behaviour, which is added to the main
            // camera, and the EasyAR object, so it holds both tracking setups.
            ARKitManager arKit = managers.AddComponent<ARKitManager>();
            arKit.ARKitPlane = mainCamera.AddComponent<UnityEngine.XR.iOS.UnityARCameraBehaviour>();
            arKit.EasyARPlane = easyAR;
            // This object's name must match ReceiverName, because Program sends every non-@ stdin
            // line to the object with that name.
            new GameObject(ReceiverName).AddComponent<NativeMessageReceiver>();

            GameObject loading = new GameObject("Loading");
            // Loading stays inactive while it is filled in. Components added to an inactive object
            // do not run Awake until it is activated below, so PercentScript wakes with its fields
            // already set.
            loading.SetActive(false);
            // The enter clip calls UFOEnterOver at its end, which plays the loop clip.
            AnimationClip enter = new AnimationClip { name = "UFOLoadingEnter", length = 0.5f };
            // An event whose time equals the clip's length fires at the clip's end, 0.5 s in.
            enter.AddEvent(new AnimationEvent { time = enter.length, functionName = "UFOEnterOver" });
            Animation ufo = loading.AddComponent<Animation>();
            ufo.AddClip(enter, enter.name);
            // The loop clip has WrapMode.Loop, so once started it repeats until stopped.
            ufo.AddClip(new AnimationClip { name = "UFOLoadingLoop", length = 1f, wrapMode = WrapMode.Loop }, "UFOLoadingLoop");
            PercentScript percent = loading.AddComponent<PercentScript>();
            percent.PercentageText = new GameObject("PercentageText").AddComponent<Text>();
            percent.UFOImage = new GameObject("UFOImage").AddComponent<RawImage>();
            percent.WaveImage1 = new GameObject("WaveImage1").AddComponent<RawImage>();
            percent.WaveImage2 = new GameObject("WaveImage2").AddComponent<RawImage>();
            percent.WaveImage3 = new GameObject("WaveImage3").AddComponent<RawImage>();
            foreach (Component part in new Component[] { percent.PercentageText, percent.UFOImage, percent.WaveImage1, percent.WaveImage2, percent.WaveImage3 })
            {
                // Parenting these parts under Loading makes them turn on and off with it.
                part.transform.SetParent(loading.transform);
            }
            loading.SetActive(true);

            GameObject videoQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            videoQuad.name = "VideoQuad";
            // Passing false keeps the local transform, and a local z of 5 puts the quad five units
            // ahead of the camera along its view direction.
            videoQuad.transform.SetParent(mainCamera.transform, false);
            videoQuad.transform.localPosition = new Vector3(0f, 0f, 5f);
        }
    }
}
