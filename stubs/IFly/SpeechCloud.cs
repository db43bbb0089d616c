// Stand-in for the iFly speech cloud behind the MSC library. Nothing here recognises or
// understands speech:
// - synthesis gives 100 ms of a quiet 440 Hz tone (16-bit mono PCM at 16000 Hz, the rate src
//   asks for) per character of the text;
// - recognition gives the text of the environment variable IFLY_ASR_TEXT when it is set, else
//   "audio N.N s" from the length of the audio written;
// - semantics / QA gives the question text back as the answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace IFlySDK
{
    /// <summary>
    /// Keeps one login flag, session IDs numbered in a shared counter with an "isr" or "tts"
    /// prefix, and a dictionary per session kind; Begin calls fail with MSP_ERROR_NOT_INIT until
    /// Login has run, and each result or audio block is unmanaged memory that the next call on the
    /// same session, or its End, frees, so an earlier pointer must not be read after that.
    /// Recognition hands out its one result only once the last audio sample flag has been written,
    /// and synthesis hands out 0.5 s (16000 bytes) per call. For example, a two-character text
    /// gives 3200 samples, which is 6400 bytes, so the first call returns all of it with DATA_END.
    /// </summary>
    internal static class SpeechCloud
    {
        // The stand-in's error codes.
        private const int MSP_ERROR_INVALID_PARA = 10106;
        private const int MSP_ERROR_INVALID_HANDLE = 10108;
        private const int MSP_ERROR_NOT_INIT = 10111;
        private const int MSP_ERROR_NO_DATA = 10118;

        private const int MSP_EP_IN_SPEECH = 1;
        private const int MSP_EP_AFTER_SPEECH = 3;

        private const int MSP_REC_STATUS_INCOMPLETE = 2;
        private const int MSP_REC_STATUS_COMPLETE = 5;

        private const int ISR_AUDIO_SAMPLE_LAST = 4;

        private const int SampleRate = 16000;
        private const int ToneFrequency = 440;
        private const short ToneAmplitude = 1000;
        // 100 ms of audio per character.
        private const int CharactersPerSecond = 10;
        // QTTSAudioGet hands out at most 0.5 s of audio per call.
        private const int BlocksPerSecond = 2;

        private class RecognitionSession
        {
            public long AudioBytes;
            public bool AudioEnded;
            public bool ResultGiven;
            public IntPtr Result = IntPtr.Zero;
        }

        private class SynthesisSession
        {
            public byte[] Pcm;
            public int Offset;
            public IntPtr Block = IntPtr.Zero;
        }

        private static bool s_LoggedIn;
        private static int s_NextSession;
        private static readonly Dictionary<string, RecognitionSession> s_Recognitions = new Dictionary<string, RecognitionSession>();
        private static readonly Dictionary<string, SynthesisSession> s_Syntheses = new Dictionary<string, SynthesisSession>();
        private static IntPtr s_SearchResult = IntPtr.Zero;

        public static int Login()
        {
            // Login always succeeds and never checks the user, password or parameters, unlike the
            // real MSC login, which needs a valid application ID.
            s_LoggedIn = true;
            return MSCDLL.MSP_SUCCESS;
        }

        public static int Logout()
        {
            if (!s_LoggedIn)
            {
                return MSP_ERROR_NOT_INIT;
            }
            s_LoggedIn = false;
            return MSCDLL.MSP_SUCCESS;
        }

        #region Recognition
        public static string RecognitionBegin(out int errorCode)
        {
            if (!s_LoggedIn)
            {
                errorCode = MSP_ERROR_NOT_INIT;
                return null;
            }
            string id = "isr" + (++s_NextSession);
            s_Recognitions[id] = new RecognitionSession();
            errorCode = MSCDLL.MSP_SUCCESS;
            return id;
        }

        public static int RecognitionWrite(string sessionID, byte[] waveData, uint waveLen, int audioStatus, out int epStatus, out int recogStatus)
        {
            recogStatus = MSP_REC_STATUS_INCOMPLETE;
            RecognitionSession session = Find(s_Recognitions, sessionID);
            if (session == null)
            {
                epStatus = MSP_EP_IN_SPEECH;
                return MSP_ERROR_INVALID_HANDLE;
            }
            session.AudioBytes += waveLen;
            if ((audioStatus & ISR_AUDIO_SAMPLE_LAST) != 0)
            {
                session.AudioEnded = true;
            }
            epStatus = session.AudioEnded ? MSP_EP_AFTER_SPEECH : MSP_EP_IN_SPEECH;
            return MSCDLL.MSP_SUCCESS;
        }

        public static IntPtr RecognitionResult(string sessionID, out int rsltStatus, out int errorCode)
        {
            rsltStatus = MSP_REC_STATUS_INCOMPLETE;
            RecognitionSession session = Find(s_Recognitions, sessionID);
            if (session == null)
            {
                errorCode = MSP_ERROR_INVALID_HANDLE;
                return IntPtr.Zero;
            }
            errorCode = MSCDLL.MSP_SUCCESS;
            FreeBlock(ref session.Result);
            if (!session.AudioEnded)
            {
                return IntPtr.Zero;
            }
            rsltStatus = MSP_REC_STATUS_COMPLETE;
            if (session.ResultGiven)
            {
                return IntPtr.Zero;
            }
            session.ResultGiven = true;
            if (session.AudioBytes <= 0)
            {
                errorCode = MSP_ERROR_NO_DATA;
                return IntPtr.Zero;
            }

            string text = Environment.GetEnvironmentVariable("IFLY_ASR_TEXT");
            if (string.IsNullOrEmpty(text))
            {
                double seconds = session.AudioBytes / 2.0 / SampleRate;
                text = string.Format(CultureInfo.InvariantCulture, "audio {0:0.0} s", seconds);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            session.Result = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, session.Result, bytes.Length);
            Marshal.WriteByte(session.Result, bytes.Length, 0);
            return session.Result;
        }

        public static int RecognitionEnd(string sessionID)
        {
            RecognitionSession session = Find(s_Recognitions, sessionID);
            if (session == null)
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            FreeBlock(ref session.Result);
            s_Recognitions.Remove(sessionID);
            return MSCDLL.MSP_SUCCESS;
        }
        #endregion

        #region Synthesis
        public static string SynthesisBegin(out int errorCode)
        {
            if (!s_LoggedIn)
            {
                errorCode = MSP_ERROR_NOT_INIT;
                return null;
            }
            string id = "tts" + (++s_NextSession);
            s_Syntheses[id] = new SynthesisSession();
            errorCode = MSCDLL.MSP_SUCCESS;
            return id;
        }

        /// <summary>src always gives the whole text (textLen is its UTF-8 byte count).</summary>
        public static int SynthesisText(string sessionID, string text)
        {
            SynthesisSession session = Find(s_Syntheses, sessionID);
            if (session == null)
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(text))
            {
                return MSP_ERROR_INVALID_PARA;
            }
            int samples = text.Length * SampleRate / CharactersPerSecond;
            byte[] pcm = new byte[samples * 2];
            for (int i = 0; i < samples; ++i)
            {
                short value = (short)(ToneAmplitude * Math.Sin(2.0 * Math.PI * ToneFrequency * i / SampleRate));
                pcm[i * 2] = (byte)(value & 0xff);
                pcm[i * 2 + 1] = (byte)((value >> 8) & 0xff);
            }
            session.Pcm = pcm;
            session.Offset = 0;
            return MSCDLL.MSP_SUCCESS;
        }

        public static IntPtr SynthesisAudio(string sessionID, out uint audioLen, out int synthStatus, out int errorCode)
        {
            audioLen = 0;
            synthStatus = (int)MSP_TTS_FLAG.MSP_TTS_FLAG_STILL_HAVE_DATA;
            SynthesisSession session = Find(s_Syntheses, sessionID);
            if (session == null)
            {
                errorCode = MSP_ERROR_INVALID_HANDLE;
                return IntPtr.Zero;
            }
            errorCode = MSCDLL.MSP_SUCCESS;
            FreeBlock(ref session.Block);

            int block = Math.Min(session.Pcm.Length - session.Offset, SampleRate * 2 / BlocksPerSecond);
            if (block > 0)
            {
                session.Block = Marshal.AllocHGlobal(block);
                Marshal.Copy(session.Pcm, session.Offset, session.Block, block);
                session.Offset += block;
                audioLen = (uint)block;
            }
            if (session.Offset >= session.Pcm.Length)
            {
                synthStatus = (int)MSP_TTS_FLAG.MSP_TTS_FLAG_DATA_END;
            }
            return session.Block;
        }

        public static int SynthesisEnd(string sessionID)
        {
            SynthesisSession session = Find(s_Syntheses, sessionID);
            if (session == null)
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            FreeBlock(ref session.Block);
            s_Syntheses.Remove(sessionID);
            return MSCDLL.MSP_SUCCESS;
        }
        #endregion

        #region Semantics
        public static IntPtr Search(string text, out uint dataLen, out int errorCode)
        {
            dataLen = 0;
            FreeBlock(ref s_SearchResult);
            if (!s_LoggedIn)
            {
                errorCode = MSP_ERROR_NOT_INIT;
                return IntPtr.Zero;
            }
            if (string.IsNullOrEmpty(text))
            {
                errorCode = MSP_ERROR_INVALID_PARA;
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            s_SearchResult = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, s_SearchResult, bytes.Length);
            dataLen = (uint)bytes.Length;
            errorCode = MSCDLL.MSP_SUCCESS;
            return s_SearchResult;
        }
        #endregion

        // The session of that ID, or null (also for a null ID, as src may end a session it never began).
        private static T Find<T>(Dictionary<string, T> sessions, string sessionID) where T : class
        {
            T session;
            return sessionID != null && sessions.TryGetValue(sessionID, out session) ? session : null;
        }

        private static void FreeBlock(ref IntPtr block)
        {
            if (block != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(block);
                block = IntPtr.Zero;
            }
        }
    }
}
