using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DraveRix;
using UnityEngine;
using WelsaBex.Voice;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J28: the VoiceCustom of the voice bundle (ie 1050), bound to a VoiceAIAgentBehaviour by
    /// ImageTargetController, runs its chain through the scene's SPVoiceAIMainManager over the iFly
    /// stand-in; each stage's event reaches the bundle's PlayMakerFSM. The tests play the FSM's
    /// part: they call VoiceCustom as the bundle's state machine would.
    /// </summary>
    [Collection("Scene")]
    public class VoiceTests
    {
        private const string Bundle_Text = "Hello, nice to meet you. How are you?";

        public VoiceTests()
        {
            World.Start();
        }

        /// <summary>Shows ie 1050 unless its bundle is already in the scene; returns its VoiceCustom.</summary>
        private static VoiceCustom Voice()
        {
            return World.ShowIe("1050", "Voice1050").GetComponent<VoiceCustom>();
        }

        private static List<string> Events(VoiceCustom voice)
        {
            return voice.GetComponent<PlayMakerFSM>().ReceivedEvents;
        }

        /// <summary>Runs frames until the FSM has got eventName after index from; returns the events since from.</summary>
        private static List<string> WaitEvent(VoiceCustom voice, int from, string eventName, double seconds = 20)
        {
            UnityPlayer.FramesUntil(() => Events(voice).IndexOf(eventName, from) >= 0, seconds);
            return Events(voice).GetRange(from, Events(voice).Count - from);
        }

        /// <summary>The stand-in recognizer answers "audio N.N s" for N.N seconds of audio written.</summary>
        private static double Seconds(string recognized)
        {
            Assert.Matches("^audio [0-9]+\\.[0-9] s$", recognized);
            return double.Parse(recognized.Substring(6, recognized.Length - 8), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void J28_EachRecordChainRunsItsStagesAndASliceAcrossTheLoopIsKept()
        {
            VoiceCustom voice = Voice();
            VoiceAIAgentBehaviour agent = voice.GetComponent<VoiceAIAgentBehaviour>();
            AudioClip recorded = null;
            byte[] wav = null;
            string service = null;
            Action<AudioClip, byte[]> onRecordEnd = (clip, data) => { recorded = clip; wav = data; };
            Action<string, Dictionary<string, string>> onSemantics = (text, dic) => service = dic["service"];
            agent.RecordEndAction += onRecordEnd;
            agent.SemanticsEndAction += onSemantics;
            try
            {
                voice.QTTSText = Bundle_Text;
                string[][] chains =
                {
                    new[] { "RECORD_SR_SEMANTIC_TTS", "RecordEnd", "QISREnd", "SemanticEnd", "QTTSFirstEnd", "QTTSClipEnd", "QTTSAllEnd" },
                    new[] { "RECORD_SR_TTS", "RecordEnd", "QISREnd", "QTTSFirstEnd", "QTTSClipEnd", "QTTSAllEnd" },
                    new[] { "RECORD_SR_SEMANTIC", "RecordEnd", "QISREnd", "SemanticEnd" },
                };
                foreach (string[] chain in chains)
                {
                    voice.ChangeOrderType(chain[0]);
                    voice.ChangeQAType(chain[0] == "RECORD_SR_SEMANTIC" ? "baike" : "chat");
                    voice.QISRResultText = voice.SemanticResultText = string.Empty;
                    service = null;
                    int from = Events(voice).Count;
                    voice.StartSPAI();
                    WaitEvent(voice, from, "Recording");
                    // The level vector of the last slice: ten bands of silence.
                    Assert.Equal(new int[10], voice.ClipVector);
                    UnityPlayer.Frames(30);
                    voice.EndSPAI();

                    string last = chain[chain.Length - 1];
                    List<string> events = WaitEvent(voice, from, last);
                    int end = events.IndexOf("RecordEnd");
                    Assert.True(end > 0, chain[0] + ": " + string.Join(",", events));
                    Assert.All(events.GetRange(0, end), e => Assert.Equal("Recording", e));
                    Assert.Equal(chain[1..], events.GetRange(end, events.Count - end).ToArray());

                    // The bundle asks for the recording as WAV; recognition heard all of it.
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
                    Assert.Equal(recorded.length, Seconds(voice.QISRResultText), 0.1);
                    if (chain[0].Contains("SEMANTIC"))
                    {
                        // The QA stand-in answers with the question; the QA type is its service.
                        Assert.Equal(voice.QISRResultText, voice.SemanticResultText);
                        Assert.Equal(chain[0] == "RECORD_SR_SEMANTIC" ? "baike" : "chat", service);
                    }
                    else
                    {
                        Assert.Equal(string.Empty, voice.SemanticResultText);
                    }
                    if (last == "QTTSAllEnd")
                    {
                        Assert.Equal(3, voice.QTTSTime);
                    }
                    UnityPlayer.Frames(5);
                }

                // RECORD_SR past the clip's 10 s loop: the recorder counts game time, so a tenfold
                // clock crosses the loop within about a second (stopped mid-lap, after one crossing,
                // however the frames fall). The slice across the loop's end
                // wraps round the clip, so recognition hears 10 s plus the last lap.
                voice.ChangeOrderType("RECORD_SR");
                int start = Events(voice).Count;
                float began = Time.time;
                Time.timeScale = 10f;
                try
                {
                    voice.StartSPAI();
                    UnityPlayer.FramesUntil(() => Time.time - began > 15f, 10);
                    voice.EndSPAI();
                    List<string> events = WaitEvent(voice, start, "QISREnd");
                    Assert.Equal(new[] { "RecordEnd", "QISREnd" }, events.GetRange(events.Count - 2, 2).ToArray());
                }
                finally
                {
                    Time.timeScale = 1f;
                }
                Assert.InRange(recorded.length, 1f, 9f);
                Assert.Equal(10 + recorded.length, Seconds(voice.QISRResultText), 0.06);

                // Stopped within one interval of the clip's end: the last slices run past 10 s
                // and wrap round the clip, so the end handlers still get the recording.
                recorded = null;
                start = Events(voice).Count;
                began = Time.time;
                voice.StartSPAI();
                UnityPlayer.Frames(1);
                Time.timeScale = 10f;
                try
                {
                    UnityPlayer.FramesUntil(() => Time.time - began >= 9.85f, 10);
                    voice.EndSPAI();
                    WaitEvent(voice, start, "QISREnd");
                }
                finally
                {
                    Time.timeScale = 1f;
                }
                Assert.NotNull(recorded);
            }
            finally
            {
                agent.RecordEndAction -= onRecordEnd;
                agent.SemanticsEndAction -= onSemantics;
            }
        }

        [Fact]
        public void J28_TtsSaysEachSegmentOnceAllDoneAndThePlayerPlaysIt()
        {
            VoiceCustom voice = Voice();
            VoiceAIAgentBehaviour agent = voice.GetComponent<VoiceAIAgentBehaviour>();
            AudioSource source = voice.GetComponent<AudioSource>();
            List<float> clips = new List<float>();
            Action<AudioClip, byte[], int> onFirst = (clip, data, count) => clips.Add(clip.length);
            Action<AudioClip, byte[]> onAll = (clip, data) => clips.Add(clip == null ? 0f : clip.length);
            agent.QTTSFirstEndAction += onFirst;
            agent.QTTSAllDoneAciton += onAll;
            try
            {
                voice.ChangeOrderType("TTS");
                // Two segments; the empty one between the commas is dropped with its delimiter
                // (the stand-in speaks 0.1 s per character).
                voice.QTTSText = "ab,,cd";
                int from = Events(voice).Count;
                voice.StartSPAI();
                Assert.Equal(new[] { "QTTSFirstEnd", "QTTSAllEnd" }, WaitEvent(voice, from, "QTTSAllEnd").ToArray());
                Assert.Equal(2, voice.QTTSTime);
                Assert.Equal(new[] { 0.2f, 0.2f }, clips.ToArray());

                // One segment is also the last: all done follows, with no more audio.
                clips.Clear();
                voice.QTTSText = "hello";
                from = Events(voice).Count;
                voice.StartSPAI();
                Assert.Equal(new[] { "QTTSFirstEnd", "QTTSAllEnd" }, WaitEvent(voice, from, "QTTSAllEnd").ToArray());
                Assert.Equal(1, voice.QTTSTime);
                Assert.Equal(new[] { 0.5f, 0f }, clips.ToArray());

                voice.SetPitch(100);
                voice.SetVolume(40);
                voice.Play();
                UnityPlayer.Frames(3);
                Assert.True(source.isPlaying);
                Assert.Equal(0.5f, source.clip.length);
                Assert.Equal(2f, source.pitch);
                Assert.Equal(0.4f, source.volume);
                voice.Stop();
                Assert.False(source.isPlaying);
            }
            finally
            {
                agent.QTTSFirstEndAction -= onFirst;
                agent.QTTSAllDoneAciton -= onAll;
                voice.SetPitch(50);
                voice.SetVolume(100);
            }
        }

        [Fact]
        public void J28_AnUnknownOrderTypeKeepsTheLastAndEmptyTextSaysNothing()
        {
            VoiceCustom voice = Voice();
            AudioSource source = voice.GetComponent<AudioSource>();
            voice.ChangeOrderType("TTS");
            voice.ChangeOrderType("SING");
            Assert.Equal(OrderType.TTS, voice.CustomOrderType);

            voice.QTTSText = string.Empty;
            int from = Events(voice).Count;
            voice.StartSPAI();
            // Only the first stage reports, with no segments; nothing is queued to play.
            UnityPlayer.Frames(30);
            Assert.Equal(new[] { "QTTSFirstEnd" }, Events(voice).GetRange(from, Events(voice).Count - from).ToArray());
            Assert.Equal(0, voice.QTTSTime);
            voice.Play();
            UnityPlayer.Frames(3);
            Assert.False(source.isPlaying);
            voice.Stop();
        }
    }
}
