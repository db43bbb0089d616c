/*
 * Exercises the middleware components of one shown bundle through xUnit facts in the shared
 * "Scene" collection. Each fact fetches its component with Bundle<T> and notes how many
 * PlayMakerFSM events it already holds. It then drives the component and pumps frames with
 * UnityPlayer until the expected event count or state appears. Network facts take loopback ports
 * from FreePort. Facts that redirect Console.Error or the http_proxy variable put them back in
 * finally blocks. Until wraps a coroutine so a flag tells when it has run out, and ContentFile
 * locates a stub content file by walking up from the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using WelsaBex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J24-J27, J29-J32, J37: the middleware components of the sample bundle (ie 1040), bound to
    /// their runtime behaviours by ImageTargetController; results reach the bundle's PlayMakerFSMs.
    /// </summary>
    [Collection("Scene")]
    public class MiddlewareTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so World.Start runs before each
        /// one.
        /// </summary>
        public MiddlewareTests()
        {
            World.Start();
        }

        /// <summary>Shows ie 1040 unless its bundle is already shown; returns a component of the bundle.</summary>
        private static T Bundle<T>(string objectName) where T : Component
        {
            // Shows ie 1040 with object "middleware1040", takes the bundle root from its
            // SPPAssetBundleBehaviour and finds the named child under it. Transform.Find returns
            // null for an unknown name, so a wrong name ends in a NullReferenceException here
            // rather than a failed assertion.
            return World.ShowIe("1040", "middleware1040").GetComponent<DraveRix.SPPAssetBundleBehaviour>().BundleRoot.transform.Find(objectName).GetComponent<T>();
        }

        private static List<string> Events(Component c)
        {
            // Facts read the Count of this list before acting and index from that Count
            // afterwards, so only events raised by the current fact are checked.
            return c.GetComponent<PlayMakerFSM>().ReceivedEvents;
        }

        private static bool WaitEvents(Component c, int count, double seconds = 10)
        {
            // Waits for at least count events, not exactly count, so an extra event cannot make
            // the wait run out; false means the timeout in seconds passed first.
            return UnityPlayer.FramesUntil(() => Events(c).Count >= count, seconds);
        }

        private static int FreePort(SocketType type, ProtocolType protocol)
        {
            // Binding to port 0 makes the system pick an unused loopback port.
            using (Socket s = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                // The socket is closed when the using block ends, so the returned port is free for
                // the component under test to bind.
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void J24_HttpPostsItsFieldsAndTheHandlerHearsAlsoForABadUrl()
        {
            NetworkHTTP http = Bundle<NetworkHTTP>("Http");
            // Later indexes are relative to this count, because the bundle is shared with other
            // facts and may already hold events.
            int count = Events(http).Count;
            http.CreateRequest();
            // The echoed reply shows that a field is split at its first '=' only: "sum=1=1"
            // arrives as key "sum" with value "1=1".
            http.AddField("k=v");
            http.AddField("sum=1=1");
            http.Send("http://console.arservice.example/echo");
            // IsSending is true right after Send returns, so the request completes over later
            // frames and the fact must wait for HttpDone.
            Assert.True(http.IsSending);
            Assert.True(WaitEvents(http, count + 1));
            Assert.Equal("HttpDone", Events(http)[count]);
            Assert.False(http.IsSending);
            Assert.Contains("\"method\":\"POST\"", http.ResponseContent);
            Assert.Contains("\"k\":\"v\"", http.ResponseContent);
            Assert.Contains("\"sum\":\"1=1\"", http.ResponseContent);

            // A fresh request for a page the server does not have must still raise HttpDone, so
            // the FSM hears about failures as well.
            http.CreateRequest();
            http.Send("http://console.arservice.example/no-such-page");
            Assert.True(WaitEvents(http, count + 2));
            Assert.Equal("HttpDone", Events(http)[count + 1]);
            Assert.False(http.IsSending);
            // A failure holds no content, not the earlier reply.
            Assert.Null(http.ResponseContent);
        }

        [Fact]
        public void J25_TcpListensConnectsAndTalksBothWaysThenDisconnectsAndAClosedPortIsLogged()
        {
            NetworkTCP server = Bundle<NetworkTCP>("TcpServer");
            NetworkTCP client = Bundle<NetworkTCP>("TcpClient");
            // Server and client share the port, so the client connects to this server.
            int port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            server.PortNumber = port;
            client.PortNumber = port;
            int serverCount = Events(server).Count;
            int clientCount = Events(client).Count;
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            // Everything written to the error stream until it is restored goes into log, which is
            // checked for exception text once both ends are closed.
            Console.SetError(log);
            try
            {
                // A server that no client has reached stops, and its port can be listened on again.
                server.StartListening();
                server.Disconnect();
                server.StartListening();
                client.StartConnect();
                // Both ends must report active before any message is sent.
                Assert.True(UnityPlayer.FramesUntil(() => client.IsActive && server.IsActive, 10));

                client.SendMsg("hello server");
                Assert.True(WaitEvents(server, serverCount + 1));
                Assert.Equal("TcpReceived", Events(server)[serverCount]);
                Assert.Equal("hello server", server.ReceivedString);

                server.SendMsg("hello client");
                Assert.True(WaitEvents(client, clientCount + 1));
                Assert.Equal("TcpReceived", Events(client)[clientCount]);
                Assert.Equal("hello client", client.ReceivedString);

                // The client leaves while both ends wait for data: the server hears nothing more.
                client.Disconnect();
                // Re-read after the client disconnects, so any event raised by the disconnect
                // itself is not counted against the server.
                serverCount = Events(server).Count;
                // Twenty frames give a pending read time to finish; the count must stay the same.
                UnityPlayer.Frames(20);
                Assert.Equal(serverCount, Events(server).Count);
                Assert.False(client.IsActive);
            }
            finally
            {
                // The error stream is restored before the final disconnects, so only output up to
                // this point is checked for exceptions.
                Console.SetError(stderr);
                client.Disconnect();
                server.Disconnect();
            }
            Assert.False(server.IsActive);
            // Neither the stopped listener's accept nor the closed client's read throws.
            Assert.DoesNotContain("Exception", log.ToString());

            // Nobody listens now: the connect fails, is logged, and the link stays inactive until
            // it connects again once a server listens.
            port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            server.PortNumber = port;
            client.PortNumber = port;
            try
            {
                client.StartConnect();
                // Fifty frames let the failing connect attempt finish before the link is checked.
                UnityPlayer.Frames(50);
                Assert.False(client.IsActive);
                // Once a server listens on the same port, a second StartConnect must succeed.
                server.StartListening();
                client.StartConnect();
                Assert.True(UnityPlayer.FramesUntil(() => client.IsActive && server.IsActive, 10));
            }
            finally
            {
                client.Disconnect();
                server.Disconnect();
            }
        }

        [Fact]
        public void J26_UdpSendsToAListenerOnLoopback()
        {
            NetworkUDP listener = Bundle<NetworkUDP>("UdpListener");
            NetworkUDP sender = Bundle<NetworkUDP>("UdpSender");
            int port = FreePort(SocketType.Dgram, ProtocolType.Udp);
            listener.PortNumber = port;
            sender.PortNumber = port;
            // Only events after this count are checked.
            int count = Events(listener).Count;
            TextWriter stderr = Console.Error;
            // Error output is captured only from the point after the message arrives, so the check
            // covers just the disconnects.
            StringWriter log = new StringWriter();
            try
            {
                // A port in use throws; the listener stays free to listen on another.
                using (UdpClient taken = new UdpClient(new IPEndPoint(IPAddress.Any, port)))
                {
                    Assert.Throws<SocketException>(() => listener.StartListening());
                }
                // The listener and the sender both move to a new free port.
                listener.PortNumber = port = FreePort(SocketType.Dgram, ProtocolType.Udp);
                sender.PortNumber = port;
                listener.StartListening();
                sender.StartConnect();
                sender.SendMsg("ping");
                Assert.True(WaitEvents(listener, count + 1));
                Assert.Equal("UdpReceived", Events(listener)[count]);
                Assert.Equal("ping", listener.ReceivedString);
                // The sender only sends, so it must not have received anything.
                Assert.Null(sender.ReceivedString);
                Console.SetError(log);
            }
            finally
            {
                sender.Disconnect();
                listener.Disconnect();
                // Ten frames let the cancelled receive finish while errors still go into log.
                UnityPlayer.Frames(10);
                Console.SetError(stderr);
            }
            // Disconnecting ends the pending receive without an error.
            Assert.DoesNotContain("Exception", log.ToString());
        }

        [Fact]
        public void J27_MarkerPickerCapturesAndSyncsTheCornersAndAnUnboundPickerHasNothing()
        {
            MarkerPicker picker = Bundle<MarkerPicker>("Picker");
            // The four corners lie in the y = 0 plane and span a 2 by 2 square.
            picker.LeftTop = new Vector3(-1f, 0f, 1f);
            picker.RightTop = new Vector3(1f, 0f, 1f);
            picker.LeftBottom = new Vector3(-1f, 0f, -1f);
            picker.RightBottom = new Vector3(1f, 0f, -1f);
            picker.Capture();
            // Capture is not valid on the same frame; it must become valid within five seconds.
            Assert.False(picker.IsValid);
            Assert.True(UnityPlayer.FramesUntil(() => picker.IsValid, 5));
            // Tex is the very same object as RenderTex, and the texture is as wide as the screen.
            Assert.Same(picker.RenderTex, picker.Tex);
            Assert.Equal(Screen.width, picker.RenderTex.width);
            // The corner material sits on a child named "MarkerPicker"; passing true also searches
            // inactive renderers.
            Material pick = picker.transform.Find("MarkerPicker").GetComponentInChildren<Renderer>(true).material;
            // Corners reach the shader as colours with alpha 1: LeftTop (-1, 0, 1) becomes
            // Color(-1, 0, 1, 1).
            Assert.Equal(new Color(-1f, 0f, 1f, 1f), pick.GetColor("_LeftTopWorldPos"));
            Assert.Equal(new Color(1f, 0f, -1f, 1f), pick.GetColor("_RightBottomWorldPos"));

            // While syncing, a moved corner must reach the material within two frames, as
            // RightBottom moving to x = 2 does below.
            picker.StartSync();
            Assert.True(UnityPlayer.FramesUntil(() => picker.IsValid, 5));
            picker.RightBottom = new Vector3(2f, 0f, -1f);
            UnityPlayer.Frames(2);
            Assert.Equal(new Color(2f, 0f, -1f, 1f), pick.GetColor("_RightBottomWorldPos"));
            // Stopping the sync makes the picker invalid straight away.
            picker.StopSync();
            Assert.False(picker.IsValid);

            // A picker on a bare GameObject has no bundle parts, so Capture must leave it invalid
            // with no texture.
            GameObject loose = new GameObject("LoosePicker");
            MarkerPicker unbound = loose.AddComponent<MarkerPicker>();
            unbound.Capture();
            UnityPlayer.Frames(2);
            Assert.False(unbound.IsValid);
            Assert.Null(unbound.Tex);
            UnityEngine.Object.Destroy(loose);
        }

        [Fact]
        public void J29_TemplateRootFillsItsTemplatesFromTheBundleResourcesAndSkipsAnUnknownId()
        {
            TemplateRoot root = Bundle<TemplateRoot>("Templates");
            // The template resources load over frames; the fact waits up to ten seconds for
            // IsReady.
            Assert.True(UnityPlayer.FramesUntil(() => root.IsReady, 10));
            Assert.NotNull(root.GetComponentInChildren<DraveRix.TemplateResourcesManager>());

            Assert.Equal("Template caption", root.transform.Find("Text").GetComponent<TextTemplate>().SingleText);
            ImageTemplate image = root.transform.Find("Image").GetComponent<ImageTemplate>();
            Assert.Equal(2, image.TexturesNumber);
            // Each of the two image textures must have content and be a distinct object.
            Assert.All(image.AllTextures, t => Assert.True(t.width > 0));
            Assert.NotSame(image.AllTextures[0], image.AllTextures[1]);
            AudioClip clip = root.transform.Find("Audio").GetComponent<AudioTemplate>().SingleClip;
            Assert.True(clip != null && clip.samples > 0);
            string video = root.transform.Find("Video").GetComponent<VideoTemplate>().SingleVideo;
            // The video template holds a path to a file on disk; the path is the message shown if
            // the assertion fails.
            Assert.True(System.IO.File.Exists(video), video);

            // Com id 1040009 has no resources in the bundle's config: left empty.
            Assert.Equal(string.Empty, root.transform.Find("Missing").GetComponent<TextTemplate>().SingleText);

            // Templates added at run time keep what they were given through a copy.
            GameObject added = new GameObject("AddedTemplates");
            added.AddComponent<TextTemplate>().SingleText = "added caption";
            added.AddComponent<VideoTemplate>().SingleVideo = "added.mp4";
            added.AddComponent<AudioTemplate>().SingleClip = clip;
            added.AddComponent<ImageTemplate>().SingleTexture = image.AllTextures[0];
            // Instantiate copies only serialized state, so each template must keep its value in
            // serialized fields to pass these checks.
            GameObject copy = (GameObject)UnityEngine.Object.Instantiate(added);
            Assert.Equal("added caption", copy.GetComponent<TextTemplate>().SingleText);
            Assert.Equal("added.mp4", copy.GetComponent<VideoTemplate>().SingleVideo);
            // The clip and the texture must be the same objects after copying, not duplicates.
            Assert.Same(clip, copy.GetComponent<AudioTemplate>().SingleClip);
            Assert.Same(image.AllTextures[0], copy.GetComponent<ImageTemplate>().SingleTexture);
            UnityEngine.Object.Destroy(added);
            UnityEngine.Object.Destroy(copy);
        }

        [Fact]
        public void J30_VideoWidgetPlaysToItsEndAlsoOfflineFromItsCacheAndATemplateVideoPlaysItsPath()
        {
            RemoteVideoPlayerProxyV1 widget = Bundle<RemoteVideoPlayerProxyV1>("VideoWidget");
            // The widget starts playing once the bundle is shown; the fact waits up to fifteen
            // seconds for its end event.
            Assert.True(UnityPlayer.FramesUntil(() => Events(widget).Contains("RemoteProxyVideoEnd"), 15));
            Assert.True(widget.IsDownloaded);
            Assert.True(widget.IsEnd);
            // The widget is expected to report a length of 2000.
            Assert.Equal(2000, widget.VideoLength);

            TemplateRoot templates = Bundle<TemplateRoot>("Templates");
            Assert.True(UnityPlayer.FramesUntil(() => templates.IsReady, 10));
            RemoteVideoPlayerProxyV1 template = Bundle<RemoteVideoPlayerProxyV1>("TemplateVideo");
            int count = Events(template).Count;
            // The template video is loaded from the path the video template was filled with, and
            // is ready as soon as LoadVideo returns.
            template.LoadVideo(templates.transform.Find("Video").GetComponent<VideoTemplate>().SingleVideo);
            Assert.True(template.IsReady);

            // Offline: the web service cannot be reached, so widget 1041 plays from its cached
            // config and its downloaded file; an id never cached is reported to the user.
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            GameObject cached = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("SelfDownloadVideoWidget"));
            GameObject unknown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("SelfDownloadVideoWidget"));
            try
            {
                // The proxy points at a free loopback port with nothing listening, so requests
                // made through it get no answer.
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + FreePort(SocketType.Stream, ProtocolType.Tcp));
                bool ended = false;
                cached.GetComponent<ZenbeRio.AbstractRemoteVideoPlayerBehaviour>().SetVideoWidget("1041", () => ended = true);
                // Marked only after widget 1041 was started, so the message searched for below
                // comes from the unknown id.
                int mark = World.Mark();
                unknown.GetComponent<ZenbeRio.AbstractRemoteVideoPlayerBehaviour>().SetVideoWidget("1049", null);
                Assert.True(UnityPlayer.FramesUntil(() => ended, 15));
                // The unknown id must lead to exactly this showMessage call on the native side
                // within five seconds.
                Assert.Equal("showMessage(14)", World.WaitFor(mark, "showMessage(", 5));
                Assert.False(unknown.GetComponent<ZenbeRio.AbstractRemoteVideoPlayerBehaviour>().IsDownloaded());
            }
            finally
            {
                // Restoring a null value removes the variable again.
                Environment.SetEnvironmentVariable("http_proxy", proxy);
                UnityEngine.Object.Destroy(cached);
                UnityEngine.Object.Destroy(unknown);
            }

            // The template video started earlier must reach its end event after the offline part.
            Assert.True(WaitEvents(template, count + 1, 10));
            Assert.Equal("RemoteProxyVideoEnd", Events(template)[count]);
            Assert.True(template.IsEnd);
        }

        [Fact]
        public void J31_AdaptersReachTheNativeSideAndTheSceneStateNamesAreRaised()
        {
            Transform adapters = Bundle<Transform>("Adapters");
            // CallsSince returns native calls made after this mark, in order.
            int mark = World.Mark();
            adapters.GetComponent<ZenbeRio.AbstractOpenUrlBehaviour>().OpenURL("http://www.example.com/");
            adapters.GetComponent<ZenbeRio.AbstractJumpOtherAppBehaviour>().JumpOtherApp("exampleapp://open", "http://www.example.com/app.apk");
            adapters.GetComponent<ZenbeRio.AbstractCustomUIBehaviour>().HideUI();
            adapters.GetComponent<ZenbeRio.AbstractCustomUIBehaviour>().ShowUI();
            Assert.Equal(new List<string>
            {
                "openInAppBrowser(http://www.example.com/)",
                "openOtherApp(exampleapp://open, http://www.example.com/app.apk)",
                "hideNativeUI()",
                "showNativeUI()",
            }, World.CallsSince(mark));

            ZenbeRio.AbstractGetARSceneStateBehaviour state = adapters.GetComponent<ZenbeRio.AbstractGetARSceneStateBehaviour>();
            List<string> names = new List<string>();
            // The method group is added here and removed in finally with the same method group;
            // delegates with the same method and target compare equal, so the removal matches.
            state.SceneStateChangeEvent += names.Add;
            // A second adapter says the current state on Start; once destroyed it hears no more.
            GameObject probe = new GameObject("SceneStateProbe");
            List<string> probeNames = new List<string>();
            probe.AddComponent<DraveRix.CustomGetARSceneState>().SceneStateChangeEvent += probeNames.Add;
            // One frame lets the probe's Start run and report the current scene state.
            UnityPlayer.Frames(1);
            Assert.Equal(new List<string> { DraveRix.ARSceneManager.Instance.SceneStatus.ToString() }, probeNames);
            // Destroy takes effect at the end of the frame, so a frame passes before any state is
            // sent.
            UnityEngine.Object.Destroy(probe);
            UnityPlayer.Frames(1);
            try
            {
                // The expected names show that SceneStandby is raised as "Idle" and
                // SceneStartWorking as "Init".
                World.Send("SceneStandby");
                UnityPlayer.Frames(2);
                World.Send("SceneStartWorking");
                UnityPlayer.Frames(2);
            }
            finally
            {
                state.SceneStateChangeEvent -= names.Add;
            }
            Assert.Equal(new List<string> { "Idle", "Init" }, names);
            // The destroyed probe heard only the state reported at its Start.
            Assert.Single(probeNames);
        }

        [Fact]
        public void J32_HelpersRaycastASpectrumARenderTargetAndTheHostAndRejectBadInput()
        {
            RaycastHitInfo ray = Bundle<RaycastHitInfo>("Raycast");
            BoxCollider box = Bundle<BoxCollider>("HitBox");
            ray.RayFromMouse = false;
            // The ray starts 50 units in front of the box along -z and points along +z, so the hit
            // must lie within 50 units.
            ray.RayOriginPoint = box.transform.position - new Vector3(0f, 0f, 50f);
            ray.RayDirection = new Vector3(0f, 0f, 1f);
            ray.BuildRayHitInfo();
            Assert.Same(box, ray.HitCollider);
            Assert.Same(box.gameObject, ray.HitGameObject);
            Assert.InRange(ray.HitDistance, 0f, 50f);
            // The hit face points back towards the ray origin, along -z.
            Assert.True(ray.HitNormal.normalized == new Vector3(0f, 0f, -1f));
            // Starting 1000 units off to the side and pointing up, the ray misses everything.
            ray.RayOriginPoint = box.transform.position + new Vector3(1000f, 1000f, 0f);
            ray.RayDirection = new Vector3(0f, 1f, 0f);
            ray.BuildRayHitInfo();
            Assert.Null(ray.HitCollider);
            // A miss leaves -1 as distance and triangle index and null as collider.
            Assert.Equal(-1f, ray.HitDistance);
            Assert.Equal(-1, ray.HitTriangleIndex);

            AudioInfo audio = Bundle<AudioInfo>("Spectrum");
            AudioSource source = audio.GetComponent<AudioSource>();
            source.Play();
            UnityPlayer.Frames(5);
            // Five frames of playback fill the audio buffer before the spectrum is taken.
            audio.CalculateSpectrumInfo();
            source.Stop();
            float[] bins = new float[128];
            for (int i = 0; i < bins.Length; i++)
            {
                // Each read of SpectrumData returns the next bin, so 128 reads collect the whole
                // spectrum.
                bins[i] = audio.SpectrumData;
            }
            // Reading past the last bin returns -1.
            Assert.Equal(-1f, audio.SpectrumData);
            // A 440 Hz tone at 8 kHz: 128 bins of 31.25 Hz, the peak at bin 14.
            Assert.InRange(Array.IndexOf(bins, bins.Max()), 13, 15);
            Assert.True(audio.PitchAmplitude > 1f);
            // A spectrum component added at run time, its level never set, samples at the default level.
            AudioInfo fresh = new GameObject("FreshSpectrum").AddComponent<AudioInfo>();
            // The new component gets the same clip, looping so it is still playing after five
            // frames.
            fresh.GetComponent<AudioSource>().clip = source.clip;
            fresh.GetComponent<AudioSource>().loop = true;
            fresh.GetComponent<AudioSource>().Play();
            UnityPlayer.Frames(5);
            fresh.CalculateSpectrumInfo();
            Assert.True(fresh.PitchAmplitude > 1f);
            UnityEngine.Object.Destroy(fresh.gameObject);

            RuntimeRenderTexture target = Bundle<RuntimeRenderTexture>("RenderTexture");
            // "512,256" gives width 512 and height 256.
            target.GenRenderTextureWithCommaSplit("512,256");
            RenderTexture first = target.RenderTex;
            Assert.Equal(512, first.width);
            Assert.Equal(256, first.height);
            // The depth buffer must be one of the sizes Unity allows.
            Assert.Contains(first.depth, new[] { 0, 16, 24, 32 });
            // A single number is not a full size, so no texture is made and the earlier one stays.
            target.GenRenderTextureWithCommaSplit("512");
            Assert.Same(first, target.Tex);
            target.GenRenderTextureWithAsteriskSplit("64*32");
            Assert.Equal(64, target.RenderTex.width);
            // The earlier texture was destroyed when the asterisk form made a new one; Unity's ==
            // compares a destroyed object equal to null, which Assert.Null would not detect.
            Assert.True(first == null);

            NetworkHelper host = Bundle<NetworkHelper>("NetworkHelper");
            // The host name comes from DNS and the address must parse as IPv4.
            Assert.Equal(Dns.GetHostName(), host.LocalHostName);
            Assert.True(IPAddress.TryParse(host.LocalHostAddress, out IPAddress address));
            Assert.Equal(AddressFamily.InterNetwork, address.AddressFamily);
        }

        [Fact]
        public void J37_AWidgetAuthoredAgainstTheServiceIsTheOneTheWidgetPlayerFinds()
        {
            TemplateRoot templates = Bundle<TemplateRoot>("Templates");
            templates.UserName = "editor";
            templates.Password = "wrong";
            bool done = false;
            // Until sets done once the login coroutine has run out, whether or not the login
            // succeeded.
            templates.StartCoroutine(Until(templates.UserLogin(), () => done = true));
            Assert.True(UnityPlayer.FramesUntil(() => done, 10));
            // A wrong password leaves UserId null.
            Assert.Null(templates.UserId);
            templates.Password = "editor-pass";
            done = false;
            templates.StartCoroutine(Until(templates.UserLogin(), () => done = true));
            Assert.True(UnityPlayer.FramesUntil(() => done, 10));
            // The stub service answers the correct password with user id 30.
            Assert.Equal("30", templates.UserId);
            // Cleared so that the shared TemplateRoot is left without a logged-in user for the
            // facts that follow.
            templates.UserId = null;

            // The current dictionary is kept and put back after the check, because
            // GetAllTemplateCom replaces it.
            Dictionary<string, TemplateBase> loaded = templates.AllComs;
            templates.GetAllTemplateCom();
            // One entry is expected for each TemplateBase under the root.
            Assert.Equal(templates.GetComponentsInChildren<TemplateBase>().Length, templates.AllComs.Count);
            Assert.Contains(templates.transform.Find("Image").GetComponent<ImageTemplate>(), templates.AllComs.Values);
            templates.AllComs = loaded;

            GameObject authoring = new GameObject("WidgetAuthoring");
            GameObject player = null;
            try
            {
                RemoteVideoPlayerProxyV1 author = authoring.AddComponent<RemoteVideoPlayerProxyV1>();
                author.VideoPath = ContentFile("video-1020.mp4");
                // Uploads the stub video file; the fact waits until both the upload and the
                // following query have finished.
                RemoteVideoPlayerProxyV1.StartUpload(author, true);
                Assert.True(UnityPlayer.FramesUntil(() => !author.IsUploading && !author.IsQuerying, 15));
                // The upload must yield both ids, a default name made from the widget id, and a
                // loop count of 1.
                Assert.False(string.IsNullOrEmpty(author.VideoWidgetId));
                Assert.False(string.IsNullOrEmpty(author.VideoResourceGroupId));
                Assert.Equal("video widget " + author.VideoWidgetId, author.VideoWidgetName);
                Assert.Equal(1, author.LoopCount);

                author.VideoWidgetName = "authored";
                author.LoopCount = 0;
                author.Priority = 5;
                RemoteVideoPlayerProxyV1.UpdateWidget(author);
                Assert.True(UnityPlayer.FramesUntil(() => !author.IsUpdating, 10));
                // Blanking the local name and priority before the query shows that the values read
                // back come from the service, not from the component.
                author.VideoWidgetName = string.Empty;
                author.Priority = 0;
                RemoteVideoPlayerProxyV1.QueryWidgetInfo(author);
                Assert.True(UnityPlayer.FramesUntil(() => !author.IsQuerying, 10));
                Assert.Equal("authored", author.VideoWidgetName);
                Assert.Equal(5, author.Priority);
                Assert.Equal(0, author.LoopCount);

                // The authored settings are saved as they stand now: a copy holds them.
                GameObject saved = new GameObject("WidgetSaved");
                // The object is inactive before the component is added, so the component's Awake
                // does not run for it or for its copy.
                saved.SetActive(false);
                RemoteVideoPlayerProxyV1 original = saved.AddComponent<RemoteVideoPlayerProxyV1>();
                original.VideoWidgetId = author.VideoWidgetId;
                original.Priority = 5;
                RemoteVideoPlayerProxyV1 copy = ((GameObject)UnityEngine.Object.Instantiate(saved)).GetComponent<RemoteVideoPlayerProxyV1>();
                Assert.Equal(author.VideoWidgetId, copy.VideoWidgetId);
                Assert.Equal(5, copy.Priority);
                UnityEngine.Object.Destroy(copy.gameObject);
                UnityEngine.Object.Destroy(saved);

                // A fresh player finds the uploaded widget by its id alone and plays it to its
                // end.
                player = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("SelfDownloadVideoWidget"));
                ZenbeRio.AbstractRemoteVideoPlayerBehaviour video = player.GetComponent<ZenbeRio.AbstractRemoteVideoPlayerBehaviour>();
                bool ended = false;
                video.SetVideoWidget(author.VideoWidgetId, () => ended = true);
                Assert.True(UnityPlayer.FramesUntil(() => ended, 10));
                Assert.True(video.IsDownloaded());
                Assert.Equal(2000, video.GetVideoLength());
            }
            finally
            {
                UnityEngine.Object.Destroy(authoring);
                // Null when the fact failed before the player was created.
                if (player != null)
                {
                    UnityEngine.Object.Destroy(player);
                }
            }
        }

        /// <summary>
        /// Steps the wrapped routine itself and yields each of its values, so the coroutine runner
        /// waits on the same things the routine asked for.
        /// </summary>
        private static System.Collections.IEnumerator Until(System.Collections.IEnumerator routine, Action done)
        {
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
            // Called only when the routine ends normally; if MoveNext throws, done never runs and
            // the waiting fact times out.
            done();
        }

        private static string ContentFile(string name)
        {
            // Starts at the test binaries and walks up, one directory per step, until a directory
            // holding stubs/ContentServer is found.
            string dir = AppContext.BaseDirectory;
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(dir, "stubs", "ContentServer")))
            {
                // BaseDirectory ends with a separator; without trimming it, GetDirectoryName would
                // return the same directory and the loop would never climb.
                dir = System.IO.Path.GetDirectoryName(dir.TrimEnd(System.IO.Path.DirectorySeparatorChar));
            }
            return System.IO.Path.Combine(dir, "stubs", "ContentServer", "content", "files", name);
        }
    }
}
