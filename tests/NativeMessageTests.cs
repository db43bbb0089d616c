/*
 * Drives the app with World.Send messages named after native-side calls, then checks the outgoing
 * native calls recorded since a World.Mark. Between steps it runs frames with UnityPlayer.Frames
 * and polls with World.WaitFor or FramesUntil. The tests share one scene through the "Scene"
 * collection, which xUnit runs one test at a time, so the tests that show ie 1001 call Reset at
 * their start and end. Photos, movies and cache sizes are checked against the files actually
 * written, or against the stub content server's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DraveRix;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J10-J19: photo, recording, camera, cache, keys, blur, video, bundle agent, SDK switch, other messages.</summary>
    [Collection("Scene")]
    public class NativeMessageTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so World.Start runs before each one, while
        /// the scene itself is shared through the collection.
        /// </summary>
        public NativeMessageTests()
        {
            World.Start();
        }

        // Nothing shown, scanning again (as SceneStartWorking leaves the scene).
        private static void Reset()
        {
            World.Send("SceneStartWorking");
            UnityPlayer.Frames(1);
        }

        // Shows ie 1001 without tracking (loads it first if needed).
        private static void Show1001()
        {
            // The mark is taken before sending, so only calls made after it can satisfy the wait,
            // and an untracking call left from an earlier show is not taken for this one.
            int mark = World.Mark();
            World.Send("ShowARWithIeID", "1001");
            Assert.NotNull(World.WaitFor(mark, "arTargetLostEnableUntrackingModeMeta(1001)"));
        }

        /// <summary>
        /// Takes the text between the first '(' and the last character, the closing ')', and splits
        /// it on ", ". For example, "f(a, b, )" has open 1 and length 9, so Substring(2, 6) is "a,
        /// b, " and the split gives "a", "b" and "". Empty arguments keep their place, and an
        /// argument that itself contains ", " would become two.
        /// </summary>
        private static string[] Args(string call)
        {
            int open = call.IndexOf('(');
            return call.Substring(open + 1, call.Length - open - 2).Split(", ");
        }

        [Fact]
        public void J10_TakePhotoWritesAPngWithAndWithoutContent()
        {
            Reset();
            int mark = World.Mark();
            World.Send("TakePhoto");
            string[] args = Args(World.WaitFor(mark, "savePhotoInformation("));
            // With nothing shown, the call carries the path first, then 1080 by 1920 and three
            // empty content fields.
            Assert.Equal(new[] { "1080", "1920", "", "", "" }, new[] { args[1], args[2], args[3], args[4], args[5] });
            byte[] png = File.ReadAllBytes(args[0]);
            // Only the first four bytes of the PNG signature are checked, which shows that the
            // path names a real PNG file.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });

            Show1001();
            mark = World.Mark();
            World.Send("TakePhoto");
            args = Args(World.WaitFor(mark, "savePhotoInformation("));
            // With ie 1001 shown, fields 3 and 4 carry its name and ie ID, and field 5 is not
            // checked.
            Assert.Equal(new[] { "Sample picture", "1001" }, new[] { args[3], args[4] });
            Assert.True(File.Exists(args[0]));
            Reset();
        }

        [Fact]
        public void J11_RecordingWritesMoviesAndFailsWithNothingShown()
        {
            Reset();
            int mark = World.Mark();
            World.Send("StartCapture");
            World.Send("StartCaptureNew");
            World.Send("StopCapture");
            World.Send("StopCaptureNew");
            // With nothing shown, each Start message reports CaptureFailed(10008) and neither Stop
            // message makes any call, so exactly two calls are recorded.
            Assert.Equal(new List<string> { "CaptureFailed(10008)", "CaptureFailed(10008)" }, World.CallsSince(mark));

            Show1001();
            // The quality sent here ends up in the header of the next movie.
            World.Send("RecordingVideoQuality", "high");
            mark = World.Mark();
            World.Send("StartUnWatermarkCapture");
            UnityPlayer.Frames(10);
            World.Send("StopCapture");
            // Starting a recording asks the native side for getScreenRecordPath(), and the movie
            // is then found by LatestMovie.
            Assert.Contains("getScreenRecordPath()", World.CallsSince(mark));
            string movie = LatestMovie();
            Assert.Contains("\"quality\":\"high\"", Header(movie));
            // StartUnWatermarkCapture writes watermark False, while StartCaptureNew below writes
            // True.
            Assert.Contains("\"watermark\":\"False\"", Header(movie));

            World.Send("StartCaptureNew");
            UnityPlayer.Frames(10);
            string movieNew = LatestMovie();
            Assert.NotEqual(movie, movieNew);
            World.Send("PauseCaptureNew");
            UnityPlayer.Frames(2);
            // Two frames pass after the pause before the length is sampled; if the length then
            // grows over twenty more frames, recording did not stop.
            long paused = new FileInfo(movieNew).Length;
            UnityPlayer.Frames(20);
            Assert.Equal(paused, new FileInfo(movieNew).Length);
            World.Send("ResumeCaptureNew");
            UnityPlayer.Frames(20);
            World.Send("StopCaptureNew");
            // Resuming writes into the same file, so its length passes the paused length.
            Assert.True(new FileInfo(movieNew).Length > paused);
            Assert.Contains("\"watermark\":\"True\"", Header(movieNew));
            World.Send("RecordingVideoQuality", "");
            Reset();
        }

        /// <summary>
        /// Returns the full path with the greatest ordinal name, or null for an empty folder. All
        /// paths share the folder prefix, so the comparison is decided in the file name:
        /// "..._101500_200" beats "..._101500_050".
        /// </summary>
        private static string LatestMovie()
        {
            string dir = Path.Combine(Application.persistentDataPath, "ScreenRecords");
            string latest = null;
            foreach (string file in Directory.GetFiles(dir))
            {
                // Named by start time (record_yyyyMMdd_HHmmss_fff), so the greatest name is the newest.
                if (latest == null || string.CompareOrdinal(file, latest) > 0)
                {
                    latest = file;
                }
            }
            return latest;
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite so the movie can be read even while another
        /// handle may still have it open for writing. The first line must read MPNG1. The second
        /// line, which holds the quality and watermark settings as quoted pairs, is returned.
        /// </summary>
        private static string Header(string movie)
        {
            using (StreamReader reader = new StreamReader(new FileStream(movie, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
            {
                Assert.Equal("MPNG1", reader.ReadLine());
                return reader.ReadLine();
            }
        }

        [Fact]
        public void J12_ChangeCameraRestartsTheOtherCameraAndATapWhileSwitchingIsDropped()
        {
            // Collects the device named by every ChangeCameraEvent. The handler is removed in
            // finally so that a failed assert does not leave it on the static event for later
            // tests.
            List<EasyAR.CameraDeviceBaseBehaviour.DeviceType> reported = new List<EasyAR.CameraDeviceBaseBehaviour.DeviceType>();
            EventHandler<ARSceneManager.ChangeCameraEventArgs> onChange = (sender, e) => reported.Add(e.Device);
            ARSceneManager.ChangeCameraEvent += onChange;
            try
            {
                CameraDeviceBehaviour camera = CameraDeviceBehaviour.Instance;
                Assert.Equal(EasyAR.CameraDeviceBaseBehaviour.DeviceType.Back, camera.CameraDeviceType);
                int mark = World.Mark();
                World.Send("ChangeCamera");
                World.Send("ChangeCamera");
                // Both messages answer before any frame runs, and both name NotBack: the second
                // one arrives while the first switch is still under way.
                Assert.Equal(new List<string> { "curCameraDeviceType(NotBack)", "curCameraDeviceType(NotBack)" }, World.CallsSince(mark));
                Assert.NotNull(World.WaitFor(mark, "cameraDeviceStartStatus(True)", 5));
                UnityPlayer.Frames(120);
                // 120 more frames show that the dropped second message never started another
                // switch, since only one successful start is recorded.
                Assert.Single(World.CallsSince(mark).FindAll(c => c == "cameraDeviceStartStatus(True)"));
                Assert.Equal(EasyAR.CameraDeviceBaseBehaviour.DeviceType.Front, camera.CameraDeviceType);

                mark = World.Mark();
                World.Send("ChangeCamera");
                Assert.Equal(new List<string> { "curCameraDeviceType(Back)" }, World.CallsSince(mark));
                Assert.NotNull(World.WaitFor(mark, "cameraDeviceStartStatus(True)", 5));
                Assert.Equal(EasyAR.CameraDeviceBaseBehaviour.DeviceType.Back, camera.CameraDeviceType);
                // The event fired for all three messages, the dropped one included, and each time
                // named the device being switched to.
                Assert.Equal(new[] { EasyAR.CameraDeviceBaseBehaviour.DeviceType.Front, EasyAR.CameraDeviceBaseBehaviour.DeviceType.Front, EasyAR.CameraDeviceBaseBehaviour.DeviceType.Back }, reported);
            }
            finally
            {
                ARSceneManager.ChangeCameraEvent -= onChange;
            }
        }

        [Fact]
        public void J13_CacheSizeCountsTheDownloadsAndClearCacheEmptiesItAlsoAfterAReloadedScene()
        {
            Reset();
            // The scene is loaded by invitation code twice, so the cache clear below runs after a
            // reloaded scene.
            for (int i = 0; i < 2; i++)
            {
                int load = World.Mark();
                World.Send("SubmitInvitationCode", "123456");
                Assert.NotNull(World.WaitFor(load, "saveInviteNumber(123456"));
            }
            UnityPlayer.Frames(50);
            int mark = World.Mark();
            World.Send("ClearCache");
            World.Send("GetCacheSize");
            Assert.Equal("showCacheSize(0)", World.WaitFor(mark, "showCacheSize("));

            mark = World.Mark();
            World.Send("ShowARWithIeID", "1001");
            Assert.Equal("unityDownLoadCompletedCallBack(1001, True)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1001"));
            mark = World.Mark();
            World.Send("GetCacheSize");
            // After ie 1001 is downloaded, the reported size is exactly the byte count of its two
            // files on the stub content server.
            long expected = new FileInfo(ContentFile("marker-1001.png")).Length + new FileInfo(ContentFile("image-1001.png")).Length;
            Assert.Equal("showCacheSize(" + expected + ")", World.WaitFor(mark, "showCacheSize("));

            mark = World.Mark();
            World.Send("ClearCache");
            World.Send("GetCacheSize");
            Assert.Equal("showCacheSize(0)", World.WaitFor(mark, "showCacheSize("));
            Reset();
        }

        /// <summary>
        /// Walks up from the test binary folder until it reaches a folder holding
        /// stubs/ContentServer, then builds the path of a served file. TrimEnd is needed because
        /// BaseDirectory ends with a separator: GetDirectoryName of "/r/bin/" gives "/r/bin", while
        /// the trimmed "/r/bin" gives "/r".
        /// </summary>
        private static string ContentFile(string name)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ContentServer")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(dir, "stubs", "ContentServer", "content", "files", name);
        }

        [Fact]
        public void J14_KeysReachTheNativeSideAndTwoKeysAtOnceSendOnlyBack()
        {
            // Each key is sent in its own frame. Only KeyPressed calls are compared, so any other
            // calls made in the meantime do not matter.
            int mark = World.Mark();
            Player.Program.Run("@key Escape");
            UnityPlayer.Frames(1);
            Player.Program.Run("@key Backspace");
            UnityPlayer.Frames(1);
            Player.Program.Run("@key 3");
            UnityPlayer.Frames(3);
            Assert.Equal(new List<string> { "backKeyPressed()", "backspaceKeyPressed()", "numberKeyPressed(3)" }, World.CallsSince(mark).FindAll(c => c.Contains("KeyPressed(")));

            mark = World.Mark();
            Player.Program.Run("@key Escape");
            Player.Program.Run("@key Backspace");
            UnityPlayer.Frames(2);
            // When Escape and Backspace arrive in the same frame, only backKeyPressed() is
            // reported and the backspace is not.
            Assert.Equal(new List<string> { "backKeyPressed()" }, World.CallsSince(mark).FindAll(c => c.Contains("KeyPressed(")));
        }

        [Fact]
        public void J15_CameraBlurFadesInAndOutAndACloseMidFadeEndsClear()
        {
            CameraBlur blur = CameraBlur.Instance;
            World.Send("OpenCameraBlur");
            // Opening fades blurLevel up to 8 and closing fades it back to 0, each within three
            // frames.
            Assert.True(UnityPlayer.FramesUntil(() => blur.blurLevel == 8, 3));
            World.Send("CloseCameraBlur");
            Assert.True(UnityPlayer.FramesUntil(() => blur.blurLevel == 0, 3));

            World.Send("OpenCameraBlur");
            UnityPlayer.Frames(3);
            World.Send("CloseCameraBlur");
            // A close sent three frames into the opening fade must still leave blurLevel at 0 once
            // 80 frames have run.
            UnityPlayer.Frames(80);
            Assert.Equal(0, blur.blurLevel);

            // A blur camera that goes away stops hearing the messages.
            Func<int> listeners = () => ((Delegate)typeof(NativeMessageReceiver).GetField("OpenCameraBlurEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).GetInvocationList().Length;
            int before = listeners();
            GameObject other = new GameObject("OtherBlurCamera");
            other.AddComponent<Camera>();
            other.AddComponent<CameraBlur>();
            UnityPlayer.Frames(1);
            Assert.Equal(before + 1, listeners());
            UnityEngine.Object.Destroy(other);
            UnityPlayer.Frames(1);
            // Unity carries out Destroy at the end of the frame, so one frame is run before the
            // count is checked against its old value.
            Assert.Equal(before, listeners());
        }

        [Fact]
        public void J16_VideoPlaysOnTheQuadAndAMissingFileDoesNot()
        {
            // A unique temp file of three bytes with an .mp4 name is all the player here needs to
            // report ready right after StartPlayVideo.
            string path = Path.Combine(Path.GetTempPath(), "hb-video-" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            try
            {
                World.Send("StartPlayVideo", path);
                SPVideoPlayer player = GameObject.Find("VideoQuad").GetComponent<SPVideoPlayer>();
                Assert.True(player.IsReady);
                World.Send("SetPlayerVolume", "0.5");
                Assert.Equal(0.5f, player.Volume);
                UnityPlayer.Frames(10);
                // After ten frames the play position has moved past 0, and stopping makes Duration
                // report 0.
                Assert.True(player.CurPosition() > 0);
                World.Send("StopPlayVideo");
                Assert.Equal(0, player.Duration());

                World.Send("StartPlayVideo", path + ".missing");
                // A path with no file behind it leaves the player not ready, with zero duration.
                Assert.False(player.IsReady);
                Assert.Equal(0, player.Duration());
                World.Send("StopPlayVideo");
                World.Send("SetPlayerVolume", "1");
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void J17_BundleAgentGetsNativeStateAndItsActionsReachTheApp()
        {
            Reset();
            // Bound as ImageTargetController.BindMiddlewareComponent binds a bundle's SPAgent.
            GameObject bundle = new GameObject("hb-agent");
            WelsaBex.SPAgent agentMark = bundle.AddComponent<WelsaBex.SPAgent>();
            GameObject paint = new GameObject("hb-paint");
            PlayMakerFSM painter = paint.AddComponent<PlayMakerFSM>();
            SPAgentBehaviour agent = bundle.AddComponent<SPAgentBehaviour>();
            // An ie ID built from ticks differs on every run, so no loading record exists for it
            // yet.
            string ieID = "9" + DateTime.UtcNow.Ticks;
            agent.Init(new SPAgentBehaviour.InfoForSetup { MarkerSize = new Vector2(64f, 48f), IeID = ieID, AppID = "0" });
            agentMark.Init(agent);
            agent.setPaintObjectTransform(paint.transform);
            try
            {
                World.Send("SetBrushColor", "#FF0000");
                World.Send("SetBrushWidth", "3");
                World.Send("ClearPaint");
                World.Send("BundleShareCallback", "successed");
                // "#FF0000" becomes Color(1, 0, 0, 1), "3" becomes width 3, ClearPaint reaches the
                // paint FSM as a single event, and "successed" sets ShareSuccess.
                Assert.Equal(new Color(1f, 0f, 0f, 1f), agent.BrushColor);
                Assert.Equal(3f, agent.BrushWidth);
                Assert.Equal(new List<string> { "ClearPaint" }, painter.ReceivedEvents);
                Assert.True(agent.ShareSuccess);
                Assert.Equal(ZenbeRio.SceneState.Init, agent.SceneStatus);
                // The first read records the load; the next one reads the record.
                Assert.NotEqual(agent.SeriesBeenLoadedBefore, agent.SeriesBeenLoadedBefore);
                // The record is stored under Save_IeID_Prefix plus the ie ID, with the ie ID as
                // its value.
                Assert.Equal(ieID, InfoCache.ReadInfo(LoadingRecord.Save_IeID_Prefix + ieID, true));

                int mark = World.Mark();
                agent.ShareTag = "t";
                agent.ShareTitle = "title";
                agent.ShareContent = "content";
                agent.ShareThumbUrl = "thumb";
                agent.ShareUrl = "url";
                agent.ShareBundleMessageTmpl();
                agent.Tag = "tag";
                agent.Message = "hi";
                agent.ShowBundleMessageTmpl();
                agent.DialPhoneNumberImpl("123");
                agent.OpenURLImpl("http://example.org");
                agent.HideUIImpl();
                agent.ShowUIImpl();
                agent.PresentAlbumImpl();
                agent.JumpToOtherAppWithLastThreeSplitImpl("app|#|dl|#|");
                agent.SendClickEventWithLastThreeSplitImpl("e|#|l|#|a|#|1|#|0|#|");
                agent.SendDurationEventWithLastThreeSplitImpl("e;;;l;;;a;;;k;;;5;;;2;;;");
                agent.SendClickEventWithLastThreeSplitImpl("e|#|l|#|");
                agent.StartCaptureImpl();
                agent.StopCaptureImpl();
                // Each call maps to at most one native call. The split strings use "|#|" or ";;;"
                // with a trailing separator. The click with only two fields sends nothing, and
                // StopCaptureImpl adds nothing after the failed start.
                Assert.Equal(new List<string>
                {
                    "bundleShare(t, title, content, thumb, url)", "showBundlePrompt(tag, , hi)", "dialPhoneNumber(123)",
                    "openInAppBrowser(http://example.org)", "hideNativeUI()", "showNativeUI()", "presentAlbum()",
                    "openOtherApp(app, dl)", "eventClick(e, l, a, 1, 0)", "eventDuration(e, l, a, k, 5, 2)", "CaptureFailed(10008)"
                }, World.CallsSince(mark));
                // ShareSuccess, which the share callback above set to true, is false after these
                // calls.
                Assert.False(agent.ShareSuccess);

                mark = World.Mark();
                agent.TakePhotoImpl();
                // With nothing shown, the photo carries the same default size and empty content
                // fields as in J10.
                Assert.EndsWith(", 1080, 1920, , , )", World.WaitFor(mark, "savePhotoInformation("));

                Show1001();
                Assert.Equal(ZenbeRio.SceneState.Untracking, agent.SceneStatus);
                agent.ResetARContentImpl();
                // ResetARContentImpl sets ResetARFlag to 1 while ie 1001 is shown untracked.
                Assert.Equal(1u, agent.ResetARFlag);
                mark = World.Mark();
                agent.DismissARContentImpl();
                Assert.Contains("arTargetLostMeta(1001)", World.CallsSince(mark));
                Assert.Equal(ZenbeRio.SceneState.Init, agent.SceneStatus);

                mark = World.Mark();
                agent.ChangeCameraImpl();
                // Each switch updates CameraDeivce at once. Waiting for a successful start keeps
                // the second switch from arriving while the first is still under way, where it
                // would be dropped as in J12.
                Assert.Equal("Front", agent.CameraDeivce);
                Assert.NotNull(World.WaitFor(mark, "cameraDeviceStartStatus(True)", 5));
                mark = World.Mark();
                agent.ChangeCameraImpl();
                Assert.Equal("Back", agent.CameraDeivce);
                Assert.NotNull(World.WaitFor(mark, "cameraDeviceStartStatus(True)", 5));
            }
            finally
            {
                UnityEngine.Object.Destroy(bundle);
                UnityEngine.Object.Destroy(paint);
                // Destroy takes effect at the end of the frame, so one frame runs before Reset.
                UnityPlayer.Frames(1);
                Reset();
            }
        }

        [Fact]
        public void J18_SdkSwitchGoesToARKitAndBackEvenWithNothingShown()
        {
            Reset();
            Show1001();
            World.Send("UsingSDK", "ARKitSDK");
            // Switching to ARKit while content is shown sets the ARKit state and turns the gyro
            // off; switching back restores Untracking and the gyro.
            Assert.Equal(ARSceneManager.SceneState.ARKit, ARSceneManager.Instance.SceneStatus);
            Assert.False(Input.gyro.enabled);
            World.Send("UsingSDK", "EasyARSDK");
            Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);
            Assert.True(Input.gyro.enabled);

            Reset();
            World.Send("UsingSDK", "ARKitSDK");
            Assert.Equal(ARSceneManager.SceneState.ARKit, ARSceneManager.Instance.SceneStatus);
            World.Send("UsingSDK", "EasyARSDK");
            // With nothing shown, switching back from ARKit also gives Untracking, not Init.
            Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);
            Reset();
        }

        [Fact]
        public void J19_CommonMessageIsLoggedAndToggleFlashDoesNothing()
        {
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            int mark = World.Mark();
            // Console.Error is swapped for a StringWriter to capture the log, and it is put back
            // in finally so that a failed send does not leave later output redirected.
            Console.SetError(log);
            try
            {
                World.Send("CommonMessage", "hello");
                World.Send("ToggleFlash");
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Contains("Got Message from native side : hello", log.ToString());
            // Neither message produces a native call.
            Assert.Empty(World.CallsSince(mark));
        }
    }
}
