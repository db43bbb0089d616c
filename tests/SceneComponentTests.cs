/*
 * Drives scene components through the player's frame loop and checks what each one leaves behind:
 * a spline paint stroke with its caps, a timed basketball score with a saved top score, camera
 * image effects, and analytics, helper and launcher behaviour. Each test builds its own
 * GameObjects, advances time with UnityPlayer.Frames or FramesUntil, and asserts on component
 * state, child objects, material values or recorded plugin calls. Shared global state (time scale,
 * PlayerPrefs, mouse position, reachability) is changed only inside try blocks and put back in
 * finally. Objects are destroyed there too, followed by one frame so the deferred destroy
 * completes before the next test in the Scene collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DraveRix;
using TalkingData;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>J38-J41: scene components under the player's frame loop.</summary>
    [Collection("Scene")]
    public class SceneComponentTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so World.Start runs before every one of them.
        /// </summary>
        public SceneComponentTests()
        {
            World.Start();
        }

        /// <summary>
        /// Looks up a non-public instance field by name on the runtime type and casts its value; a
        /// name that matches no field makes GetField return null, and the call then throws.
        /// </summary>
        private static T Private<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Compares by distance rather than by exact equality, with a tolerance of 1e-3 units; the
        /// message shows both vectors when it fails.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void J38_PaintStrokeFollowsTheMouseAlongTheSplineAndIsUndoneAndCleared()
        {
            // A bundle holds the painter; the mouse (the first finger on a phone) draws on a plane
            // nearClipPlane + CameraSpacePosZOffset ahead of the main camera.
            GameObject canvas = new GameObject("PaintCanvas");
            // The curve component is assigned before the first frame, so the painter has it from
            // its first update.
            PaintLine paint = canvas.AddComponent<PaintLine>();
            paint.CurveBehavior = canvas.AddComponent<CurveImplementation>();
            UnityPlayer.Frames(1);
            Transform cam = Camera.main.transform;
            // Where a point lies as the camera sees it: 1.3 ahead, x to the right (1080 px wide
            // screen: 300 px are 0.23 units there).
            Func<LineRenderer, int, Vector3> seen = (line, i) => cam.InverseTransformPoint(line.GetPosition(i));
            // Both lambdas express points in camera-local coordinates, so expected and actual
            // points compare in the same frame; the z of 1.3 is the distance from the camera,
            // matching the drawing plane.
            Func<float, Vector3> onPlane = x => cam.InverseTransformPoint(Camera.main.ScreenToWorldPoint(new Vector3(x, 960f, 1.3f)));
            try
            {
                // The mouse is placed before StartPaint, so 240 px becomes the first control
                // point.
                Input.SetMousePosition(new Vector3(240f, 960f, 0f));
                paint.StartPaint();
                // Each 300 px move is more than DrawWidth / PaintSmoothDegree (0.2 units); the
                // 40 px jitter at the end is less and adds no point.
                foreach (float x in new float[] { 540f, 840f, 880f })
                {
                    Input.SetMousePosition(new Vector3(x, 960f, 0f));
                    // One frame per move lets the painter sample each mouse position in turn.
                    UnityPlayer.Frames(1);
                }
                paint.StopPaint();

                // One stroke yields three children in order: start cap, stroke line, end cap.
                Assert.Equal(3, canvas.transform.childCount);
                LineRenderer head = canvas.transform.GetChild(0).GetComponent<LineRenderer>();
                LineRenderer main = canvas.transform.GetChild(1).GetComponent<LineRenderer>();
                LineRenderer end = canvas.transform.GetChild(2).GetComponent<LineRenderer>();
                Assert.Equal("Stroke2", main.name);
                // Three control points, 10 curve points per segment, the last one left out.
                Assert.Equal(19, main.positionCount);
                // Trace: control points at 240, 540 and 840 px give two segments of 10 points, so
                // index 0 lies on 240 and index 10 on 540; 880 never becomes a point.
                AssertNear(onPlane(240f), seen(main, 0));
                AssertNear(onPlane(540f), seen(main, 10));
                for (int i = 1; i < main.positionCount; i++)
                {
                    Assert.True(seen(main, i).x > seen(main, i - 1).x);
                    // The stroke runs strictly rightward and stays on the horizontal line y = 0 of
                    // the plane 1.3 ahead.
                    AssertNear(new Vector3(seen(main, i).x, 0f, 1.3f), seen(main, i));
                }
                // Round caps of width 1 across both ends.
                Assert.True(head.enabled && end.enabled);
                // The start cap reaches half its width of 1, that is 0.5 units, to the left of the
                // first point.
                AssertNear(onPlane(240f) - new Vector3(0.5f, 0f, 0f), seen(head, 2));
                // The end cap begins at the stroke's last point (index 18 of 19) and reaches 0.5
                // units to the right.
                AssertNear(seen(main, 18), seen(end, 1));
                AssertNear(seen(main, 18) + new Vector3(0.5f, 0f, 0f), seen(end, 2));

                // A tap: an upright end cap only; undo removes it and leaves the first stroke.
                paint.StartPaint();
                UnityPlayer.Frames(1);
                paint.StopPaint();
                // The tap adds three more children, 3 to 6, and its end cap at index 5 has only
                // two positions.
                Assert.Equal(6, canvas.transform.childCount);
                Assert.Equal(2, canvas.transform.GetChild(5).GetComponent<LineRenderer>().positionCount);
                paint.ClearLastStroke();
                // Destroy is deferred until the end of the frame, so childCount is read only after
                // a frame has run.
                UnityPlayer.Frames(1);
                Assert.Equal(3, canvas.transform.childCount);
                // Undo removed only the newest stroke; the first stroke's line object is still the
                // same instance.
                Assert.Same(main, canvas.transform.GetChild(1).GetComponent<LineRenderer>());
                paint.ClearPaintedStrokes();
                paint.ClearLastStroke();
                UnityPlayer.Frames(1);
                // After both clear calls and a frame, no stroke objects remain under the canvas.
                Assert.Equal(0, canvas.transform.childCount);
            }
            finally
            {
                Object.Destroy(canvas);
                // The mouse is reset so a later test does not start from this test's last
                // position.
                Input.SetMousePosition(new Vector3(0f, 0f, 0f));
                UnityPlayer.Frames(1);
            }
        }

        /// <summary>
        /// Each display gets a Text that the test reads for the shown value and a PlayMakerFSM
        /// whose ReceivedEvents list records the events sent to it; the component T is added last,
        /// after both exist.
        /// </summary>
        private static T Display<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.AddComponent<Text>();
            go.AddComponent<PlayMakerFSM>();
            return go.AddComponent<T>();
        }

        [Fact]
        public void J39_BasketballGameScoresByDistanceForNinetySecondsAndKeepsTheTopScore()
        {
            const string topKey = "VeldeTorBasketballTopScore";
            // The saved top score is kept and replaced with 3, so the run can beat it, and it is
            // written back in finally.
            int savedTop = PlayerPrefs.GetInt(topKey, 0);
            PlayerPrefs.SetInt(topKey, 3);
            GameObject court = new GameObject("Basketball");
            BasketBallCtrl game = court.AddComponent<BasketBallCtrl>();
            game.timeUI = Display<RealTimeUI>("Time");
            game.curScoreUI = Display<RealNumberUI>("Score");
            game.topScoreUI = Display<RealNumberUI>("TopScore");
            // These are the live event lists, so they grow as the game sends events.
            List<string> timeEvents = game.timeUI.GetComponent<PlayMakerFSM>().ReceivedEvents;
            List<string> scoreEvents = game.curScoreUI.GetComponent<PlayMakerFSM>().ReceivedEvents;
            List<string> topEvents = game.topScoreUI.GetComponent<PlayMakerFSM>().ReceivedEvents;
            Text timeText = game.timeUI.GetComponent<Text>();
            Text scoreText = game.curScoreUI.GetComponent<Text>();
            Text topText = game.topScoreUI.GetComponent<Text>();
            GameObject[] balls = new GameObject[] { new GameObject("Ball0"), new GameObject("Ball1"), new GameObject("Ball2"), new GameObject("Ball3") };
            try
            {
                UnityPlayer.Frames(1);
                // After one frame the top display shows the stored value of 3.
                Assert.Equal("3", topText.text);

                // The first ball starts the game and does not score.
                game.BallIn(300f, balls[0]);
                // The opening ball sets the clock to 90 s, shown as 1:30, and shakes the time
                // display once.
                Assert.Equal("1:30", timeText.text);
                Assert.Equal(new[] { "Shake" }, timeEvents);
                game.BallIn(300f, balls[1]);
                game.BallIn(300f, balls[1]);   // the same ball again: no score
                game.BallIn(200f, balls[2]);
                game.BallIn(50f, balls[3]);
                // Three balls score, as the three score events show, for a total of 4; the
                // repeated ball adds neither points nor an event.
                Assert.Equal("4", scoreText.text);
                Assert.Equal(3, scoreEvents.Count);
                UnityPlayer.Frames(3);
                // Three frames at normal speed do not leave the first minute.
                Assert.StartsWith("1:", timeText.text);

                // The 90 s run on game time: a hundredfold time scale ends them in about a second.
                Time.timeScale = 100f;
                // The second time event marks the end; FramesUntil gives up after 10 s and returns
                // false.
                Assert.True(UnityPlayer.FramesUntil(() => timeEvents.Count == 2, 10));
                Assert.Equal("0:00", timeText.text);
                Assert.Equal("0", scoreText.text);
                Assert.Equal("4", topText.text);
                Assert.Equal(new[] { "Shake" }, topEvents);
                // At the end the score returns to 0; 4 beats the stored 3, so the top display
                // shakes and PlayerPrefs now holds 4.
                Assert.Equal(4, PlayerPrefs.GetInt(topKey, 0));
            }
            finally
            {
                // The time scale is reset first, so the cleanup frame runs at normal speed.
                Time.timeScale = 1f;
                PlayerPrefs.SetInt(topKey, savedTop);
                Object.Destroy(court);
                // The displays and balls are separate root objects, not children of the court, so
                // each one is destroyed on its own.
                Object.Destroy(game.timeUI.gameObject);
                Object.Destroy(game.curScoreUI.gameObject);
                Object.Destroy(game.topScoreUI.gameObject);
                foreach (GameObject ball in balls)
                {
                    Object.Destroy(ball);
                }
                UnityPlayer.Frames(1);
            }
        }

        [Fact]
        public void J40_CameraEffectsRunOnEachRenderedFrame()
        {
            // ARSceneManager switches the scan line of the main camera off in standby and on again.
            ScanLineImageEffect scanLine = ScanLineImageEffect.Instance;
            World.Send("SceneStandby");
            UnityPlayer.Frames(2);
            // In standby the scan line is disabled, and its fade value then stays fixed across
            // further frames.
            Assert.False(scanLine.enabled);
            float fade = scanLine.ScanLineMat.GetFloat("_FadeR_1");
            UnityPlayer.Frames(2);
            Assert.Equal(fade, scanLine.ScanLineMat.GetFloat("_FadeR_1"));
            World.Send("SceneStartWorking");
            UnityPlayer.Frames(3);
            Assert.True(scanLine.enabled);
            // Once working again, the fade moves, the screen width is passed to the shader and an
            // effect texture is bound.
            Assert.NotEqual(fade, scanLine.ScanLineMat.GetFloat("_FadeR_1"));
            Assert.Equal(Screen.width, scanLine.ScanLineMat.GetFloat("_Screen_W"));
            Assert.NotNull(scanLine.ScanLineMat.GetTexture("_EffectTex"));

            // A second camera with the other effects, in the order a scene would stack them.
            GameObject effects = new GameObject("EffectCamera");
            // The camera starts inactive so that every effect is attached before any of them
            // wakes; activating it at once starts them together.
            effects.SetActive(false);
            effects.AddComponent<Camera>();
            effects.AddComponent<PoseFilter>();
            CameraFilterPack_ProjectorSilhouetteProcess silhouette = effects.AddComponent<CameraFilterPack_ProjectorSilhouetteProcess>();
            silhouette.GaussianBlurShader = Shader.Find("DraveRix/GaussianBlur");
            NewBeautify beautify = effects.AddComponent<NewBeautify>();
            CameraEffectPoster poster = effects.AddComponent<CameraEffectPoster>();
            List<RenderTexture> posted = new List<RenderTexture>();
            // Every posted frame is collected, and the handler returns true for each one.
            poster.PostEvent = frame => { posted.Add(frame); return true; };
            try
            {
                effects.SetActive(true);
                UnityPlayer.Frames(1);
                effects.transform.position = new Vector3(10f, 0f, 0f);
                Quaternion turned = Quaternion.Euler(0f, 90f, 0f);
                effects.transform.rotation = turned;
                UnityPlayer.Frames(1);
                // The pose moves 0.8 of the way to each new pose.
                AssertNear(new Vector3(8f, 0f, 0f), effects.transform.position);
                Assert.True(Quaternion.Angle(Quaternion.Lerp(Quaternion.identity, turned, 0.8f), effects.transform.rotation) < 0.01f);
                // One posted frame per rendered frame, each at full screen width.
                Assert.Equal(2, posted.Count);
                Assert.Equal(Screen.width, posted[1].width);

                Material blur = Private<Material>(silhouette, "material");
                Assert.Equal(0.498f, blur.GetFloat("_Strength"));
                Assert.Equal(4f, blur.GetFloat("_blurSize"));
                // The blur runs on a half-width texture, with a strength of 0.498 and a blur size
                // of 4.
                Assert.Equal(Screen.width / 2, blur.GetTexture("_MainTex").width);
                Material last = Private<Material>(beautify, "mLastMat");
                Assert.Equal(Screen.height, last.GetTexture("_BilateralTex").height);

                // Without a shader the blur only copies; below 30 fps (3 s of game time in a few
                // frames) the beautify pass switches itself off.
                Time.timeScale = 100f;
                // At a hundredfold scale, six frames cover several seconds of game time, so the
                // measured rate falls below 30 fps.
                UnityPlayer.Frames(6);
                Time.timeScale = 1f;
                Assert.False(beautify.enableBeautiy);
                silhouette.GaussianBlurShader = null;
                silhouette.Strength = 0.1f;
                last.SetTexture("_BilateralTex", null);
                UnityPlayer.Frames(1);
                // Without a shader the material is not updated, so the new strength of 0.1 never
                // reaches it and 0.498 remains.
                Assert.Equal(0.498f, blur.GetFloat("_Strength"));
                Assert.Null(last.GetTexture("_BilateralTex"));
                // Trace: 2 frames before, 6 at high speed and 1 after give 9 posted frames.
                Assert.Equal(9, posted.Count);
            }
            finally
            {
                Time.timeScale = 1f;
                Object.Destroy(effects);
                UnityPlayer.Frames(1);
            }
        }

        [Fact]
        public void J41_HelpersAnalyticsAndTheLauncherDoTheirPartOnTheSceneLoop()
        {
            // The analytics sessions of the scene started with it, tagged with the channel.
            string channel = DraveRix.NativeUIPlugin.GetChannelName();
            // The scene's start already made these calls, each tagged with the channel name.
            Assert.Contains("StartWithAppKeyAndChannelId(YOUR_UMENG_APP_KEY, " + channel + ")", Umeng.Analytics.Calls);
            Assert.Contains("SessionStarted(YOUR_TALKINGDATA_APP_ID, " + channel + ")", TalkingDataPlugin.Calls);

            GameObject helpers = new GameObject("Helpers");
            GameObject doomed = new GameObject("Doomed");
            // The full-collection count is taken now, so a collection run by GCManager shows as an
            // increase.
            int collections = GC.CollectionCount(GC.MaxGeneration);
            try
            {
                // A second analytics object stops its session when it goes; 8 and 5 s of game time
                // pass at a twentyfold time scale.
                helpers.AddComponent<TalkingDataManager>();
                helpers.AddComponent<GCManager>();
                doomed.AddComponent<AutoDestroy>();
                Time.timeScale = 20f;
                UnityPlayer.Frames(1);
                // One frame at twentyfold speed is too short for AutoDestroy; the object still
                // exists.
                Assert.True(doomed);
                // A destroyed object compares as false, so the wait ends once AutoDestroy has
                // removed it, within 5 s.
                Assert.True(UnityPlayer.FramesUntil(() => !doomed, 5));
                Time.timeScale = 1f;
                Assert.True(GC.CollectionCount(GC.MaxGeneration) > collections);
                // Stops are counted before the helpers go, so the later count isolates the one
                // stop caused by destroying the TalkingDataManager.
                int stops = TalkingDataPlugin.Calls.FindAll(c => c == "SessionStoped()").Count;
                Object.Destroy(helpers);
                UnityPlayer.Frames(1);
                Assert.Equal(stops + 1, TalkingDataPlugin.Calls.FindAll(c => c == "SessionStoped()").Count);

                // The reachability helper is made on first use and reports what the device says.
                NativeNetworkReachability reachability = NativeNetworkReachability.Instance;
                // The instance is created once and reused, and it lives on a GameObject named
                // after its class.
                Assert.Same(reachability, NativeNetworkReachability.Instance);
                Assert.NotNull(GameObject.Find("NativeNetworkReachability"));
                Application.SetInternetReachability(NetworkReachability.NotReachable);
                Assert.Equal(NetworkReachability.NotReachable, reachability.GetCurrentNetworkStatus());
                // Reachability is set back to a connected state so later tests see a network.
                Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);

                // Pausing the app leaves the AR engine running: the cloud still answers.
                World.Send("SceneStartWorking");
                UnityPlayer.Frames(2);
                GameObject.Find("EasyAR").SendMessage("OnApplicationPause", true);
                // The mark limits WaitFor to messages after this point; the cloud request must
                // produce a network-state message within 2 s even while paused.
                int mark = World.Mark();
                Assert.True(EasyAR.Device.Cloud("{}"));
                Assert.NotNull(World.WaitFor(mark, "updateNetworkStateJudgment(", 2));
                GameObject.Find("EasyAR").SendMessage("OnApplicationPause", false);
            }
            finally
            {
                Time.timeScale = 1f;
                Object.Destroy(helpers);
                // Both objects are destroyed again in case an assertion failed before AutoDestroy
                // or the explicit destroy ran.
                Object.Destroy(doomed);
                UnityPlayer.Frames(1);
            }
        }
    }
}
