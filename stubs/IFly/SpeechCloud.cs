// Stand-in for the iFly speech cloud behind the MSC library. Nothing here recognises or
// understands speech:
// - synthesis gives 100 ms of a quiet 440 Hz tone (16-bit mono PCM at the session's sample_rate,
//   16000 by default) per character of the text;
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
    internal static class SpeechCloud
    {
        // The stand-in's error codes.
        private const int MSP_ERROR_INVALID_PARA = 10106;
        private const int MSP_ERROR_INVALID_HANDLE = 10108;
        private const int MSP_ERROR_NOT_INIT = 10111;
        private const int MSP_ERROR_NO_DATA = 10118;

        private const int MSP_EP_LOOKING_FOR_SPEECH = 0;
        private const int MSP_EP_IN_SPEECH = 1;
        private const int MSP_EP_AFTER_SPEECH = 3;

        private const int MSP_REC_STATUS_INCOMPLETE = 2;
        private const int MSP_REC_STATUS_COMPLETE = 5;

        private const int ISR_AUDIO_SAMPLE_LAST = 4;

        private const int DefaultSampleRate = 16000;
        private const int ToneFrequency = 440;
        private const short ToneAmplitude = 1000;
        // 100 ms of audio per character.
        private const int CharactersPerSecond = 10;
        // QTTSAudioGet hands out at most 0.5 s of audio per call.
        private const int BlocksPerSecond = 2;

        private class RecognitionSession
        {
            public int SampleRate;
            public long AudioBytes;
            public bool AudioEnded;
            public bool ResultGiven;
            public IntPtr Result = IntPtr.Zero;
        }

        private class SynthesisSession
        {
            public int SampleRate;
            public byte[] Pcm;
            public int Offset;
            public IntPtr Block = IntPtr.Zero;
        }

        private static bool s_LoggedIn;
        private static int s_NextSession;
        private static readonly Dictionary<string, RecognitionSession> s_Recognitions = new Dictionary<string, RecognitionSession>();
        private static readonly Dictionary<string, SynthesisSession> s_Syntheses = new Dictionary<string, SynthesisSession>();
        private static IntPtr s_SearchResult = IntPtr.Zero;

        public static int Login(string parameters)
        {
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
        public static string RecognitionBegin(string parameters, out int errorCode)
        {
            if (!s_LoggedIn)
            {
                errorCode = MSP_ERROR_NOT_INIT;
                return null;
            }
            RecognitionSession session = new RecognitionSession();
            session.SampleRate = ReadSampleRate(parameters);
            string id = "isr" + (++s_NextSession);
            s_Recognitions[id] = session;
            errorCode = MSCDLL.MSP_SUCCESS;
            return id;
        }

        public static int RecognitionWrite(string sessionID, byte[] waveData, uint waveLen, int audioStatus, out int epStatus, out int recogStatus)
        {
            epStatus = MSP_EP_LOOKING_FOR_SPEECH;
            recogStatus = MSP_REC_STATUS_INCOMPLETE;
            RecognitionSession session;
            if (sessionID == null || !s_Recognitions.TryGetValue(sessionID, out session))
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            if (session.AudioEnded || (waveLen > 0 && (waveData == null || waveData.Length < waveLen)))
            {
                return MSP_ERROR_INVALID_PARA;
            }
            session.AudioBytes += waveLen;
            if ((audioStatus & ISR_AUDIO_SAMPLE_LAST) != 0)
            {
                session.AudioEnded = true;
            }
            epStatus = session.AudioEnded ? MSP_EP_AFTER_SPEECH : (session.AudioBytes > 0 ? MSP_EP_IN_SPEECH : MSP_EP_LOOKING_FOR_SPEECH);
            return MSCDLL.MSP_SUCCESS;
        }

        public static IntPtr RecognitionResult(string sessionID, out int rsltStatus, out int errorCode)
        {
            rsltStatus = MSP_REC_STATUS_INCOMPLETE;
            RecognitionSession session;
            if (sessionID == null || !s_Recognitions.TryGetValue(sessionID, out session))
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
                double seconds = session.AudioBytes / 2.0 / session.SampleRate;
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
            RecognitionSession session;
            if (sessionID == null || !s_Recognitions.TryGetValue(sessionID, out session))
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            FreeBlock(ref session.Result);
            s_Recognitions.Remove(sessionID);
            return MSCDLL.MSP_SUCCESS;
        }
        #endregion

        #region Synthesis
        public static string SynthesisBegin(string parameters, out int errorCode)
        {
            if (!s_LoggedIn)
            {
                errorCode = MSP_ERROR_NOT_INIT;
                return null;
            }
            SynthesisSession session = new SynthesisSession();
            session.SampleRate = ReadSampleRate(parameters);
            string id = "tts" + (++s_NextSession);
            s_Syntheses[id] = session;
            errorCode = MSCDLL.MSP_SUCCESS;
            return id;
        }

        public static int SynthesisText(string sessionID, string text, uint textLen)
        {
            SynthesisSession session;
            if (sessionID == null || !s_Syntheses.TryGetValue(sessionID, out session))
            {
                return MSP_ERROR_INVALID_HANDLE;
            }
            if (string.IsNullOrEmpty(text) || textLen == 0)
            {
                return MSP_ERROR_INVALID_PARA;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            int taken = (int)Math.Min(textLen, (uint)bytes.Length);
            int characters = Encoding.UTF8.GetString(bytes, 0, taken).Length;

            int samples = characters * session.SampleRate / CharactersPerSecond;
            byte[] pcm = new byte[samples * 2];
            for (int i = 0; i < samples; ++i)
            {
                short value = (short)(ToneAmplitude * Math.Sin(2.0 * Math.PI * ToneFrequency * i / session.SampleRate));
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
            SynthesisSession session;
            if (sessionID == null || !s_Syntheses.TryGetValue(sessionID, out session))
            {
                errorCode = MSP_ERROR_INVALID_HANDLE;
                return IntPtr.Zero;
            }
            if (session.Pcm == null)
            {
                errorCode = MSP_ERROR_NO_DATA;
                return IntPtr.Zero;
            }
            errorCode = MSCDLL.MSP_SUCCESS;
            FreeBlock(ref session.Block);

            int block = Math.Min(session.Pcm.Length - session.Offset, session.SampleRate * 2 / BlocksPerSecond);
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
            SynthesisSession session;
            if (sessionID == null || !s_Syntheses.TryGetValue(sessionID, out session))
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

        /// <summary>
        /// Reads "sample_rate = N" from a "key = value, key = value" parameter string.
        /// </summary>
        private static int ReadSampleRate(string parameters)
        {
            if (parameters != null)
            {
                foreach (string pair in parameters.Split(','))
                {
                    string[] parts = pair.Split('=');
                    int rate;
                    if (parts.Length == 2 && parts[0].Trim() == "sample_rate" && int.TryParse(parts[1].Trim(), out rate) && rate > 0)
                    {
                        return rate;
                    }
                }
            }
            return DefaultSampleRate;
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
