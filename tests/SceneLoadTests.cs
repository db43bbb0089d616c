/*
 * Checks how ies are loaded and shown through native messages: by invitation code, by code shown
 * at once, and by ie ID, either loaded only or loaded and shown. Unknown codes and IDs are covered
 * too. Each step marks the call log, sends a message and waits for the expected outgoing call, so
 * calls from earlier steps cannot satisfy it. The scene is shared with the other tests of the
 * "Scene" collection.
 */
using System;
using System.Collections.Generic;
using DraveRix;
using Xunit;

namespace Tests
{
    /// <summary>J1-J4: scenes and ies loaded through native messages.</summary>
    [Collection("Scene")]
    public class SceneLoadTests
    {
        public SceneLoadTests()
        {
            World.Start();
        }

        [Fact]
        public void J1_InvitationCodeLoadsTheSceneAndAnUnknownCodeIsReported()
        {
            int mark = World.Mark();
            World.Send("SubmitInvitationCode", "123456");
            // A known code saves the invite with its scene name and shows message 1.
            Assert.Equal("saveInviteNumber(123456, Sample picture)", World.WaitFor(mark, "saveInviteNumber("));
            Assert.Contains("showMessage(1)", World.CallsSince(mark));

            // A scene whose first dataset has no group (no marker) loads its other ie.
            mark = World.Mark();
            World.Send("SubmitInvitationCode", "102700");
            Assert.Equal("saveInviteNumber(102700, Second scene, second ie)", World.WaitFor(mark, "saveInviteNumber("));

            mark = World.Mark();
            World.Send("SubmitInvitationCode", "999");
            Assert.NotNull(World.WaitFor(mark, "showMessage(2)"));
            // An unknown code shows message 2 and never saves an invite.
            Assert.DoesNotContain(World.CallsSince(mark), c => c.StartsWith("saveInviteNumber("));
        }

        [Fact]
        public void J2_ShowARImmediatelyShowsTheSceneUntrackedAndAnUnknownCodeIsReported()
        {
            int mark = World.Mark();
            World.Send("ShowARImmediately", "123456");
            Assert.NotNull(World.WaitFor(mark, "arTargetLostEnableUntrackingModeMeta(1001)"));
            // The ie is reported as shown untracked and as built, and DismissAR closes it before
            // the next case.
            Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1001, True)"));
            Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);
            World.Send("DismissAR");

            mark = World.Mark();
            World.Send("ShowARImmediately", "999");
            Assert.NotNull(World.WaitFor(mark, "showMessage(" + (int)UIMessage.ReqeustSceneConfigFailedB + ")"));
            // An unknown code fails with the scene config message and is never shown.
            Assert.DoesNotContain(World.CallsSince(mark), c => c.StartsWith("arTargetLostEnableUntrackingMode"));
        }

        [Fact]
        public void J3_LoadSceneWithIeIDReportsProgressThenCompletionOnceEvenWhenAskedTwice()
        {
            int mark = World.Mark();
            World.Send("LoadSceneWithIeID", "1013");
            World.Send("LoadSceneWithIeID", "1013");
            string done = World.WaitFor(mark, "unityDownLoadCompletedCallBack(1013, ");
            // Ten more frames after completion give a second completion from the repeated message
            // time to appear before the count is taken.
            UnityEngine.UnityPlayer.Frames(10);
            List<string> calls = World.CallsSince(mark);
            Assert.Equal("unityDownLoadCompletedCallBack(1013, True)", done);
            Assert.Single(calls, c => c.StartsWith("unityDownLoadCompletedCallBack(1013, "));
            int progress = calls.FindIndex(c => c.StartsWith("unityDownLoadProgressCallBack(1013, "));
            // FindIndex gives -1 when no progress was reported, which the range rejects; progress
            // must also come before completion.
            Assert.InRange(progress, 0, calls.IndexOf(done));

            // Newer content on the service: the next load finds it outdated and drops it, and
            // the one after loads it afresh.
            foreach (ImageTargetController controller in UnityEngine.Object.FindObjectsOfType<ImageTargetController>())
            {
                if (controller.Pattern.IeID == "1013")
                {
                    controller.Pattern.Timestamp = "1400000000000";
                }
            }
            mark = World.Mark();
            World.Send("LoadSceneWithIeID", "1013");
            // The outdated load reports False, and the load after it reports True.
            Assert.Equal("unityDownLoadCompletedCallBack(1013, False)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1013, "));
            mark = World.Mark();
            World.Send("LoadSceneWithIeID", "1013");
            Assert.Equal("unityDownLoadCompletedCallBack(1013, True)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1013, "));
        }

        [Fact]
        public void J4_ShowARWithIeIDLoadsThenShowsOnceAndAnUnknownIeFails()
        {
            int mark = World.Mark();
            World.Send("ShowARWithIeID", "1014");
            Assert.NotNull(World.WaitFor(mark, "arTargetLostEnableUntrackingModeMeta(1014)"));
            Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1014, True)"));
            Assert.Equal(ARSceneManager.SceneState.Untracking, ARSceneManager.Instance.SceneStatus);

            // Found later, the ie stays tracked: its update check must not show it untracked again.
            World.Send("DismissAR");
            bool updated = false;
            EventHandler<TargetManager.AddTargetEventArgs> onLoaded = (sender, e) =>
            {
                // The flag turns true once a loaded-pattern event lists ie 1014, which marks that
                // its update check has finished.
                updated |= e.ARPatterns != null && e.ARPatterns.Exists(p => p.IeID == "1014");
            };
            TargetManager.LoadedPatternEvent += onLoaded;
            try
            {
                mark = World.Mark();
                Assert.True(EasyAR.Device.Found("1014"));
                Assert.True(UnityEngine.UnityPlayer.FramesUntil(() => updated, 20));
                // After the update, arTargetFoundMeta(1014) is the only target call reported, and
                // the state stays Found rather than going back to untracked.
                Assert.Equal(new List<string> { "arTargetFoundMeta(1014)" }, World.CallsSince(mark).FindAll(c => c.StartsWith("arTarget")));
                Assert.Equal(ARSceneManager.SceneState.Found, ARSceneManager.Instance.SceneStatus);
            }
            finally
            {
                TargetManager.LoadedPatternEvent -= onLoaded;
                // Cleanup loses the target and starts scanning again, even if an assert failed.
                EasyAR.Device.Lost("1014");
                World.Send("SceneStartWorking");
            }

            mark = World.Mark();
            World.Send("ShowARWithIeID", "9999");
            Assert.Equal("unityDownLoadCompletedCallBack(9999, False)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(9999, "));
            // An unknown ie fails its download and is never shown untracked.
            Assert.DoesNotContain(World.CallsSince(mark), c => c.StartsWith("arTargetLostEnableUntrackingMode"));
        }
    }
}
