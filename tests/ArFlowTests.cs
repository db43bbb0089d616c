/*
 * Runs end-to-end xUnit checks of the AR flow against one shared scene. Each test drives the app
 * by sending named messages through World.Send, stands in for the camera and code scanner through
 * Device, and advances frames with UnityPlayer. It then asserts on the native calls recorded after
 * a World.Mark, on ARSceneManager's scene state and on whether an ie's content is active. The
 * helpers are used in a fixed order: Load an ie, Rescan to restart scanning, trigger targets, then
 * check with Shown. The Scene collection keeps xUnit from running these tests in parallel with
 * others in that collection, which matters because they share static events and singletons.
 */
using System;
using System.Collections.Generic;
using DraveRix;
using EasyAR;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J5-J9: tracking, cloud hits, start-up preload, protected content and scene modes.</summary>
    [Collection("Scene")]
    public class ArFlowTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so World.Start runs before each one.
        /// </summary>
        public ArFlowTests()
        {
            World.Start();
        }

        /// <summary>Loads an ie as the native side preloads it and waits until the scene has it.</summary>
        private static void Load(string ieID)
        {
            // The handler ORs in each successful load event whose patterns include ieID, so a
            // later unrelated event cannot clear a load already seen.
            bool loaded = false;
            EventHandler<TargetManager.AddTargetEventArgs> onLoaded = (sender, e) =>
            {
                loaded |= e.Successed && e.ARPatterns != null && e.ARPatterns.Exists(p => p.IeID == ieID);
            };
            TargetManager.LoadedPatternEvent += onLoaded;
            try
            {
                World.Send("LoadSceneWithIeID", ieID);
                // The test fails here when FramesUntil returns false, that is, when loaded never
                // turned true within the 20 frames allowed.
                Assert.True(UnityPlayer.FramesUntil(() => loaded, 20));
            }
            finally
            {
                // Unsubscribed in finally because the event is static: a handler left behind would
                // outlive the call even after a failed wait.
                TargetManager.LoadedPatternEvent -= onLoaded;
            }
        }

        /// <summary>Scanning from a clean start: trackers restarted, so no target counts as seen.</summary>
        private static void Rescan()
        {
            // Standby then StartWorking, in that order: as J9 shows, this passes through Idle and
            // leaves the scene in Init.
            World.Send("SceneStandby");
            World.Send("SceneStartWorking");
        }

        /// <summary>Whether the built content of the ie is active in the scene.</summary>
        private static bool Shown(string ieID)
        {
            // Only the first controller whose pattern carries ieID is checked; no match at all
            // gives false.
            foreach (ImageTargetController controller in UnityEngine.Object.FindObjectsOfType<ImageTargetController>())
            {
                if (controller.Pattern.IeID == ieID)
                {
                    // Passing true also finds inactive children, so content that was built but
                    // hidden counts as not shown rather than being skipped.
                    SPPChapterBehaviour chapter = controller.GetComponentInChildren<SPPChapterBehaviour>(true);
                    return chapter != null && chapter.gameObject.activeInHierarchy;
                }
            }
            return false;
        }

        [Fact]
        public void J5_FoundShowsAndLostHidesOrKeepsContentUntrackedAsTheProjectAsks()
        {
            Load("1001");
            Load("1010");
            Rescan();

            // A fresh mark before each trigger means only calls caused by that step can satisfy
            // the checks after it.
            int mark = World.Mark();
            Assert.True(Device.Found("1001"));
            Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1001, True)"));
            // Find returns the first call starting with "arTarget", so this also proves that no
            // other arTarget call came before the found call.
            Assert.Equal("arTargetFoundMeta(1001)", World.CallsSince(mark).Find(c => c.StartsWith("arTarget")));
            Assert.True(Shown("1001"));
            mark = World.Mark();
            Assert.True(Device.Lost("1001"));
            Assert.Contains("arTargetLostMeta(1001)", World.CallsSince(mark));
            Assert.False(Shown("1001"));
            // A normal project's lost target returns the scene to Init, unlike 1010 below, which
            // leaves it in Untracking.
            Assert.Equal(ARSceneManager.SceneState.Init, ARSceneManager.Instance.SceneStatus);

            // 1010's project keeps its content on screen, untracked, when the target is lost.
            mark = World.Mark();
            Assert.True(Device.Found("1010"));
            Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1010, True)"));
            mark = World.Mark();
            Assert.True(Device.Lost("1010"));
            Assert.Equal("arTargetLostEnableUntrackingModeMeta(1010)", World.CallsSince(mark).Find(c => c.StartsWith("arTarget")));
            Assert.True(Shown("1010"));
            Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);
            // Brings the scene back from Untracking to Init before the unregistered-target check.
            World.Send("SceneStartWorking");

            // A target the app never registered is not found.
            mark = World.Mark();
            Assert.False(Device.Found("9999"));
            // Five frames give the app time to react, so a late arTarget call would still appear
            // in the check below.
            UnityPlayer.Frames(5);
            Assert.DoesNotContain(World.CallsSince(mark), c => c.StartsWith("arTarget"));
        }

        [Fact]
        public void J6_CloudHitLoadsTheIeAndOtherMetadataIsIgnored()
        {
            Rescan();
            // Device.Cloud accepts the text either way; what matters is that neither input, nor
            // the non-zero errorCode below, makes 1015 findable.
            Assert.True(Device.Cloud("not json"));
            Assert.True(Device.Cloud("{\"errorCode\":\"410012\",\"result\":{\"loadId\":\"1015\",\"loadType\":\"cloudScene\"}}"));
            // A one-frame wait is enough to show that 1015 did not load from the refused hit.
            Assert.False(UnityPlayer.FramesUntil(() => Device.Found("1015"), 1));

            Assert.True(Device.Cloud("{\"errorCode\":\"0\",\"result\":{\"loadId\":\"1015\",\"loadType\":\"cloudScene\"}}"));
            int mark = World.Mark();
            Assert.True(UnityPlayer.FramesUntil(() => Device.Found("1015"), 20));
            Assert.NotNull(World.WaitFor(mark, "arTargetFoundMeta(1015)"));
            // Losing the target again keeps the shared scene from being left tracking 1015 for
            // later tests.
            Device.Lost("1015");
        }

        [Fact]
        public void J7_StartUpPreloadsBuiltinIesAndThePoolsEarlierLoadsFilledInTheirOrder()
        {
            Load("1003");
            Load("1011");
            // The second argument is read as the pool's capacity, as the capacity-2 read below
            // relies on.
            RestrictedCache ies = new RestrictedCache(TargetManager.Cloud_Cache_Pool_Name, 10);
            Assert.Contains("1011", ies.ReadFromCache());
            // 1011 used after 1003, then an id the service no longer knows, left by an earlier run.
            ies.SaveInCache("1003");
            ies.SaveInCache("1011");
            ies.SaveInCache("9999");

            // The next two starts of the app: a TargetManager reads the saved pools and its built-in list.
            for (int start = 0; start < 2; start++)
            {
                List<string> loaded = new List<string>();
                EventHandler<TargetManager.AddTargetEventArgs> onLoaded = (sender, e) =>
                {
                    if (e.Successed)
                    {
                        e.ARPatterns.ForEach(p => loaded.Add(p.IeID));
                    }
                };
                TargetManager.LoadedPatternEvent += onLoaded;
                GameObject next = new GameObject("NextStartTargetManager");
                try
                {
                    TargetManager manager = next.AddComponent<TargetManager>();
                    // An empty id sits beside 1012; the wait below still needs 1012 to load.
                    manager.BuiltinIeIDList.AddRange(new[] { "1012", "" });
                    // Room for every pooled ie, so this start evicts none of the shared scene's content.
                    manager.MaxIeAmount = 100;
                    // The wait ends only once 1011 from the pool and built-in 1012 have both
                    // loaded and the unknown 9999 has left the pool.
                    Assert.True(UnityPlayer.FramesUntil(() => loaded.Contains("1011") && loaded.Contains("1012")
                        && !new RestrictedCache(TargetManager.Cloud_Cache_Pool_Name, 10).ReadFromCache().Contains("9999"), 20));
                }
                finally
                {
                    TargetManager.LoadedPatternEvent -= onLoaded;
                    UnityEngine.Object.Destroy(next);
                    // One frame runs after Destroy so that the next start begins without this
                    // manager in the scene.
                    UnityPlayer.Frames(1);
                }
                // The pool keeps its order: a pool with room for two drops all but 1003 and 1011.
                Assert.Equal(new[] { "1003", "1011" }, new RestrictedCache(TargetManager.Cloud_Cache_Pool_Name, 2).ReadFromCache());
            }
            // The built-in ie is loaded but never written into the cloud pool.
            Assert.DoesNotContain("1012", new RestrictedCache(TargetManager.Cloud_Cache_Pool_Name, 10).ReadFromCache());

            // The built-in ie reached the scene: the camera finds it.
            Rescan();
            int mark = World.Mark();
            Assert.True(Device.Found("1012"));
            Assert.NotNull(World.WaitFor(mark, "arTargetFoundMeta(1012)"));
            Device.Lost("1012");
        }

        [Fact]
        public void J8_ProtectedContentStaysLockedWhenTheLicenceServerRefuses()
        {
            Load("1001");
            int mark = World.Mark();
            // The wait matches only the start of the native call, since the text after the code is
            // not checked.
            World.Send("SubmitInvitationCode", "654321");
            Assert.NotNull(World.WaitFor(mark, "saveInviteNumber(654321, "));
            Rescan();
            mark = World.Mark();
            // Finding 1002 switches the scene to code scanning instead of showing content.
            Assert.True(Device.Found("1002"));
            Assert.NotNull(World.WaitFor(mark, "enterBarCodeScanMode()"));
            Assert.Equal(ARSceneManager.SceneState.BarCodeScanning, ARSceneManager.Instance.SceneStatus);
            try
            {
                // While scanning, other targets are ignored, and no code is read before the native
                // side enables scanning.
                Assert.True(Device.Found("1001"));
                // Rejected because the native side has not sent EnableBarCodeScan yet.
                Assert.False(Device.Scan("CODE-EARLY"));
                World.Send("EnableBarCodeScan");
                // Two frames let EnableBarCodeScan take effect before the scan.
                UnityPlayer.Frames(2);
                Assert.True(Device.Scan("CODE-1"));
                // The expected call carries the enum's integer value and an empty second argument.
                string failed = "productVerifyStateChanged(" + (int)ProductCertifyState.ProductCertifyFailed + ", )";
                Assert.Equal(failed, World.WaitFor(mark, failed));
                List<string> calls = World.CallsSince(mark);
                // Exactly one Certifying call must come before the Failed one.
                Assert.Single(calls, c => c.StartsWith("productVerifyStateChanged(" + (int)ProductCertifyState.ProductCertifying + ","));
                Assert.DoesNotContain("arTargetFoundMeta(1001)", calls);
                Assert.DoesNotContain(calls, c => c.StartsWith("unityBuildCompletedCallBack(1002"));
                Assert.Equal(ARSceneManager.SceneState.BarCodeScanning, ARSceneManager.Instance.SceneStatus);
                // The refusal leaves app 7001 without authorisation, so the content of 1002 stays
                // locked.
                Assert.False(ARContentAuthManager.CheckAuthWithAppID("7001"));
                Assert.False(Shown("1002"));
            }
            finally
            {
                // Quitting and losing both targets in finally returns the shared scene to Init
                // even when an assertion above failed.
                mark = World.Mark();
                World.Send("QuitBarCodeScanMode");
                Device.Lost("1001");
                Device.Lost("1002");
            }
            // The lost call carries an empty id after leaving scan mode.
            Assert.Contains("arTargetLostMeta()", World.CallsSince(mark));
            Assert.Equal(ARSceneManager.SceneState.Init, ARSceneManager.Instance.SceneStatus);
            Assert.False(Shown("1002"));
        }

        [Fact]
        public void J9_SceneModesStandbyPauseDismissResetBackgroundAndCamera()
        {
            Load("1001");
            Rescan();
            // Closing first gives StartCamera a camera to start, so the reported status comes from
            // this call.
            CameraDeviceBehaviour.Instance.Close();
            int mark = World.Mark();
            World.Send("StartCamera");
            Assert.NotNull(World.WaitFor(mark, "cameraDeviceStartStatus(True)"));

            World.Send("SceneStandby");
            Assert.Equal(ARSceneManager.SceneState.Idle, ARSceneManager.Instance.SceneStatus);
            // While Idle, a target the camera sees is not found.
            Assert.False(Device.Found("1001"));
            World.Send("SceneStartWorking");
            Assert.Equal(ARSceneManager.SceneState.Init, ARSceneManager.Instance.SceneStatus);
            World.Send("PausePreview");
            // Paused preview blocks finding too; only after ResumePreview does 1001 count as
            // found.
            Assert.False(Device.Found("1001"));
            World.Send("ResumePreview");
            mark = World.Mark();
            Assert.True(Device.Found("1001"));
            Assert.NotNull(World.WaitFor(mark, "arTargetFoundMeta(1001)"));

            // Nothing is shown untracked yet: dismiss and reset are ignored.
            int resets = 0;
            // Counts raises of the static reset event, and is removed in finally so that it does
            // not leak into other tests.
            EventHandler onReset = (sender, e) => resets++;
            ARSceneManager.ResetARContentEvent += onReset;
            try
            {
                mark = World.Mark();
                // With nothing shown untracked, neither message produces an arTarget call nor
                // raises the reset event.
                World.Send("DismissAR");
                World.Send("ResetContent");
                Assert.Empty(World.CallsSince(mark).FindAll(c => c.StartsWith("arTarget")));
                Assert.Equal(0, resets);

                // Showing the ie by id puts the scene into Untracking, and only now does
                // ResetContent raise the event, exactly once.
                World.Send("ShowARWithIeID", "1001");
                Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);
                World.Send("ResetContent");
                Assert.Equal(1, resets);
            }
            finally
            {
                ARSceneManager.ResetARContentEvent -= onReset;
            }
            World.Send("DisableCameraBackground");
            // The check reads only the first camera behaviour of ARBuilder.
            Assert.False(ARBuilder.Instance.ARCameraBehaviours[0].RenderReality);
            World.Send("EnableCameraBackground");
            Assert.True(ARBuilder.Instance.ARCameraBehaviours[0].RenderReality);
            mark = World.Mark();
            // Dismissing content that is shown untracked reports 1001 as lost and returns the
            // scene to Init.
            World.Send("DismissAR");
            Assert.Contains("arTargetLostMeta(1001)", World.CallsSince(mark));
            Assert.Equal(ARSceneManager.SceneState.Init, ARSceneManager.Instance.SceneStatus);
        }
    }
}
