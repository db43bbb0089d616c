using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using cn.easyar.veldetor.plugin;
using DraveRix;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J20 (download and check), J21 (image, text, video, audio and button nodes), J23 (loading indicator).</summary>
    [Collection("Scene")]
    public class ContentTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, but World.Start returns at once after its
        /// first call, so the scene is built only once.
        /// </summary>
        public ContentTests()
        {
            World.Start();
        }

        /// <summary>
        /// Walks up from the test binaries' folder until it finds stubs/ContentServer, then returns
        /// a path under its content folder; the test uses this to read the server's source files
        /// for a byte-for-byte comparison.
        /// </summary>
        private static string Content(string path)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ContentServer")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(dir, "stubs", "ContentServer", "content", path);
        }

        [Fact]
        public void J20_ProjectFilesAreDownloadedAndCheckedAndAWrongHashFailsTheDownload()
        {
            // ie 1022 shares 1021's marker (its dataset) and has a picture of its own. From a server
            // whose hashes are wrong, the marker fails its check and the request is answered False.
            // A video group with no file but the original has nothing to fetch; the run goes on.
            ResourceGroup_Ver0_0_1 video = new ResourceGroup_Ver0_0_1();
            video.Parse("{\"type\":\"video\",\"id\":\"902001\",\"timestamp\":\"1\",\"resources\":{\"origin\":{\"type\":\"video\",\"id\":\"902002\",\"timestamp\":\"1\",\"files\":[]}}}");
            ResourceDownloader downloader = new ResourceDownloader();
            downloader.AddResource(video);
            downloader.Download();
            // This is asserted straight after Download with no frames run, so a group with nothing
            // to fetch has to finish at once.
            Assert.Equal(ResourceDownloadState.AllDone, downloader.DownloadStatus);

            // Two runs asking for one URL under their own file IDs (two ies sharing a file) share
            // one download, and both end.
            ResourceDownloader[] runs = { new ResourceDownloader(), new ResourceDownloader() };
            // The ids are built by appending i: for i = 1 the group is 902011, the template 902021
            // and the file 902031 with uuid shared-902031, while fileName and url stay the same
            // for both runs.
            for (int i = 0; i < 2; i++)
            {
                ResourceGroup_Ver0_0_1 image = new ResourceGroup_Ver0_0_1();
                image.Parse("{\"type\":\"image\",\"id\":\"90201" + i + "\",\"timestamp\":\"1\",\"resources\":{\"template\":{\"type\":\"image\",\"id\":\"90202" + i
                    + "\",\"timestamp\":\"1\",\"files\":[{\"type\":\"image\",\"uuid\":\"shared-90203" + i + "\",\"id\":\"90203" + i + "\",\"fileName\":\"image-1002.png\",\"size\":\"1475\","
                    + "\"md5\":\"e33ea519b77f14e45047b84216c88802\",\"hash\":\"FoIhf7zm1ezvOI1tUPfKT4IgeDPE\",\"url\":\"http://console.arservice.example/content/files/image-1002.png\",\"timestamp\":\"1\"}]}}}");
                runs[i].AddResource(image);
                runs[i].Download();
            }
            // FramesUntil runs frames for up to 20 seconds and returns false if the condition is
            // still unmet, which fails the assertion.
            Assert.True(UnityPlayer.FramesUntil(() => runs[1].DownloadStatus != ResourceDownloadState.Downloading, 20));
            Assert.Equal(ResourceDownloadState.AllDone, runs[1].DownloadStatus);
            Assert.Equal(100, runs[1].DownloadProgress);

            // A second server with CONTENT_WRONG_HASH set, on its own url; the default server
            // keeps running next to it.
            Process server = World.StartServer(new Dictionary<string, string> { { "CONTENT_WRONG_HASH", "1" } }, out string url);
            try
            {
                Environment.SetEnvironmentVariable("http_proxy", url);
                int mark = World.Mark();
                World.Send("LoadSceneWithIeID", "1022");
                // The prefix leaves out the result, so a True callback shows up as a mismatch in
                // this assertion rather than as a null from a timeout.
                Assert.Equal("unityDownLoadCompletedCallBack(1022, False)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1022"));
                // showMessage carries the enum's integer value, so the expected text is built from
                // the cast.
                Assert.Contains("showMessage(" + (int)UIMessage.DownloadResFailedInCheckout + ")", World.CallsSince(mark));

                Environment.SetEnvironmentVariable("http_proxy", World.ServerUrl);
                mark = World.Mark();
                World.Send("LoadSceneWithIeID", "1021");
                Assert.Equal("unityDownLoadCompletedCallBack(1021, True)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1021"));
                List<int> progress = new List<int>();
                foreach (string call in World.CallsSince(mark))
                {
                    // The anchored pattern takes only progress calls for 1021 and captures the
                    // whole-number percentage.
                    Match match = Regex.Match(call, @"^unityDownLoadProgressCallBack\(1021, (\d+)\)$");
                    if (match.Success)
                    {
                        progress.Add(int.Parse(match.Groups[1].Value));
                    }
                }
                Assert.NotEmpty(progress);
                // FindAll keeps only values from 0 to 100, so the two lists are equal only if
                // every reported percentage is in that range.
                Assert.Equal(progress, progress.FindAll(p => p >= 0 && p <= 100));
                // The file stored under this id must match the server's source file byte for byte.
                Assert.Equal(File.ReadAllBytes(Content("files/image-1021.png")), File.ReadAllBytes(UIPlugin.getFilePath("402111")));
                Assert.Equal(File.ReadAllBytes(Content("files/audio-1021.wav")), File.ReadAllBytes(UIPlugin.getFilePath("402121")));

                // 1022 asked for again, its marker now on disk: only its picture is fetched, and
                // it fails the check.
                Environment.SetEnvironmentVariable("http_proxy", url);
                mark = World.Mark();
                World.Send("LoadSceneWithIeID", "1022");
                Assert.Equal("unityDownLoadCompletedCallBack(1022, False)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1022"));
                Assert.Contains("showMessage(" + (int)UIMessage.DownloadResFailedInCheckout + ")", World.CallsSince(mark));

                // Its content torn down while the download stands failed, 1022 downloads again
                // when it is shown.
                Environment.SetEnvironmentVariable("http_proxy", World.ServerUrl);
                // Tears down 1022's content through its target controller while its last download
                // is still recorded as failed.
                GameObject.Find("1022").GetComponent<ImageTargetController>().DestroyContent();
                mark = World.Mark();
                World.Send("ShowARWithIeID", "1022");
                Assert.Equal("unityDownLoadCompletedCallBack(1022, True)", World.WaitFor(mark, "unityDownLoadCompletedCallBack(1022"));
                // WaitFor returns null if the build callback with True does not appear within its
                // time limit.
                Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1022, True)"));
                // Dismissing at the end leaves the shared scene without AR shown for the next
                // test.
                World.Send("DismissAR");
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", World.ServerUrl);
                server.Kill();
            }
        }

        [Fact]
        public void J21_EachNodeTypeIsBuiltShownHiddenAndReleasedAndABrokenImageFailsAlone()
        {
            int mark = World.Mark();
            World.Send("ShowARWithIeID", "1020");
            Assert.Equal("unityBuildCompletedCallBack(1020, True)", World.WaitFor(mark, "unityBuildCompletedCallBack(1020"));

            // The texture and the clip (kept below) are held so the test can check later that they
            // were released.
            Texture texture = GameObject.Find("picture-1020").GetComponent<MeshRenderer>().material.mainTexture;
            Assert.Equal(8, texture.width);
            TextMesh caption = GameObject.Find("caption-1020").GetComponentInChildren<TextMesh>();
            Assert.Equal("Caption 1020", caption.text);
            Assert.Equal(new Color(1f, 0.8f, 0f, 1f), caption.GetComponent<MeshRenderer>().material.color);
            Assert.Equal("Open", GameObject.Find("url-button-text").GetComponentInChildren<TextMesh>().text);
            SPVideoPlayer video = GameObject.Find("video-1020").GetComponentInChildren<SPVideoPlayer>();
            Assert.True(video.IsReady);
            Assert.Equal(2000, video.Duration());
            AudioSource audio = GameObject.Find("audio-1020").GetComponent<AudioSource>();
            Assert.True(audio.isPlaying);
            AudioClip clip = audio.clip;

            mark = World.Mark();
            Player.Program.Run("@click url-button-bg");
            Player.Program.Run("@click tel-button-bg");
            // The comparison is on the whole list, so the two calls must come in this order and no
            // other native call may come between them.
            Assert.Equal(new[] { "openInAppBrowser(http://www.example.com/1020)", "dialPhoneNumber(10086)" }, World.CallsSince(mark));

            World.Send("DismissAR");
            Assert.False(audio.isPlaying);
            Assert.False(caption.gameObject.activeInHierarchy);

            // A new scene of two ies on a small screen: two contents stay at most, so 1020 is torn
            // down and its texture and clip released. 1025's picture is no image and fails alone;
            // 1026's audio plays the resolution that was downloaded.
            int width = Screen.width;
            int height = Screen.height;
            // Switches to a 640 by 960 full-screen resolution; the previous size is restored in
            // finally even if a wait fails.
            Screen.SetResolution(640, 960, true);
            try
            {
                mark = World.Mark();
                World.Send("ShowARImmediately", "102500");
                Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1025, True)"));
                Assert.NotNull(World.WaitFor(mark, "unityBuildCompletedCallBack(1026, True)"));
            }
            finally
            {
                Screen.SetResolution(width, height, true);
            }
            // Passing true searches inactive children too, so this shows that 1020's nodes are
            // gone, not just hidden.
            Assert.Null(GameObject.Find("1020").GetComponentInChildren<SPPNodeBehaviour>(true));
            // Unity's overloaded == reports a destroyed object as equal to null, while the C#
            // reference itself stays set, which is why Assert.Null is not used here.
            Assert.True(texture == null);
            Assert.True(clip == null);
            // The object for the broken picture still exists but has no MeshRenderer, while the
            // caption of the same ie is still built.
            Assert.Null(GameObject.Find("not-an-image-1025").GetComponent<MeshRenderer>());
            Assert.Equal("Caption 1025", GameObject.Find("caption-1025").GetComponentInChildren<TextMesh>().text);
            Assert.True(GameObject.Find("audio-1026").GetComponent<AudioSource>().isPlaying);
            World.Send("DismissAR");
        }

        [Fact]
        public void J21_ConfigNumbersWithDotDecimalsReadTheSameUnderACommaLocale()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only; a clone can be changed.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // With "." as the group separator, a culture-sensitive float.Parse("10.5") would read
            // 105, so the assertions below catch any number parsed with the current culture.
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                SPPChapter_Ver0_0_1 chapter = SPPChapter_Ver0_0_1.Parse(new Dictionary<string, object>
                {
                    { "name", "chapter" },
                    { "marker", new Dictionary<string, object> { { "width", "10.5" }, { "height", "7.5" }, { "scale", "1.5" } } },
                    { "nodes", new List<object> { new Dictionary<string, object>
                    {
                        { "type", "text" }, { "name", "caption" }, { "text", "hi" }, { "color", "#FFFFFF" }, { "size", "12" },
                        { "position", new List<object> { "0.5", "0", "0" } }, { "rotation", new List<object> { "0", "0", "0" } },
                        { "scale", new List<object> { "1", "1", "1" } }
                    } } }
                });
                Assert.Equal(new[] { 10.5f, 7.5f, 1.5f }, new[] { chapter.MarkerWidth, chapter.MarkerHeight, chapter.MarkerScale });
                Assert.Equal(0.5f, chapter.Nodes[0].Position.x);
                // ToDict must write the number back with a dot, "10.5", and not "10,5" as the
                // comma culture would.
                Assert.Equal("10.5", ((Dictionary<string, object>)chapter.ToDict()["marker"])["width"]);
                SPPProject_Ver0_0_1 project = SPPProject_Ver0_0_1.Parse(new Dictionary<string, object>
                {
                    { "name", "project" }, { "targetLostDisplay", "0" }, { "markerOrientation", "0" }, { "extendedTracking", "0" },
                    { "poseFilter", "0" }, { "qrCodeGenEnable", "0" }, { "markerScreenProportionValue", "0.8" }
                });
                Assert.Equal(0.8f, project.MarkerScreenProportionValue);
            }
            finally
            {
                // Restores the thread's culture so that later tests on it parse as before.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void J23_LoadingIndicatorShowsThePercentageWhileDownloadingAndHidesWhenShownOrLost()
        {
            World.Send("SceneStartWorking");
            int mark = World.Mark();
            World.Send("SubmitInvitationCode", "102300");
            // Waits until the invitation code has been saved before any target is found.
            Assert.NotNull(World.WaitFor(mark, "saveInviteNumber(102300"));

            PercentScript percent = PercentScript.Instance;
            List<string> texts = new List<string>();
            mark = World.Mark();
            Player.Program.Run("@found 1023");
            // The bool that FramesUntil returns is ignored here; the assertions that follow check
            // the outcome.
            UnityPlayer.FramesUntil(() =>
            {
                // Shown: the words in white, over the white UFO, once the enter animation is over.
                if (percent.gameObject.activeSelf && percent.PercentageText.color.Equals(Color.white) && percent.UFOImage.color.Equals(Color.white))
                {
                    texts.Add(percent.PercentageText.text);
                }
                return World.CallsSince(mark).Contains("unityBuildCompletedCallBack(1023, True)");
            }, 20);
            // At least one recorded text must look like "loading42%": the word, one to three
            // digits, then a percent sign.
            Assert.Contains(texts, t => Regex.IsMatch(t, @"^loading\d{1,3}%$"));
            Assert.False(percent.gameObject.activeSelf);
            Assert.True(GameObject.Find("picture-1023").activeInHierarchy);
            Player.Program.Run("@lost 1023");

            // The target is lost while its content downloads: the indicator goes at once and the
            // content is built hidden.
            mark = World.Mark();
            Player.Program.Run("@found 1024");
            // No frames are run between found and this check, so the indicator must appear at the
            // moment the target is found.
            Assert.True(percent.gameObject.activeSelf);
            Player.Program.Run("@lost 1024");
            Assert.False(percent.gameObject.activeSelf);
            bool seen = false;
            UnityPlayer.FramesUntil(() =>
            {
                // Records whether the indicator showed in any frame until 1024's build callback
                // arrives.
                seen |= percent.gameObject.activeSelf;
                return World.CallsSince(mark).Contains("unityBuildCompletedCallBack(1024, True)");
            }, 20);
            Assert.False(seen);
            SPPImageBehaviour picture = GameObject.Find("1024").GetComponentInChildren<SPPImageBehaviour>(true);
            Assert.True(picture.InitSuccessed);
            // The image was built successfully but stays inactive, because its target was lost
            // before the build finished.
            Assert.False(picture.gameObject.activeInHierarchy);
        }
    }
}
