// Stand-in for the iFly MSC speech library (msc.dll / libmsc.so) as the C# side calls it: login,
// speech recognition (QISR*), speech synthesis (QTTS*) and text semantics (MSPSearch). No speech
// cloud is reached: SpeechCloud answers each call locally (see there).
using System;

namespace IFlySDK
{
    public static class MSCDLL
    {
        public const int MSP_SUCCESS = 0;

        #region 登录
        /// <summary>
        /// Logs in to the (stand-in) cloud. Every session call fails with a not-logged-in error
        /// until this succeeds.
        /// </summary>
        public static int MSPLogin(string usr, string pwd, string parameters)
        {
            return SpeechCloud.Login();
        }

        public static int MSPLogout()
        {
            return SpeechCloud.Logout();
        }
        #endregion

        #region 语音识别
        /// <summary>
        /// Opens a recognition session; returns its ID, or null with errorCode set.
        /// </summary>
        public static string QISRSessionBegin(string grammarList, string parameters, out int errorCode)
        {
            return SpeechCloud.RecognitionBegin(out errorCode);
        }

        /// <summary>
        /// Writes waveLen bytes of 16-bit PCM. audioStatus is the sample flag (1 first, 2 continue,
        /// 4 last).
        /// </summary>
        public static int QISRAudioWrite(string sessionID, byte[] waveData, uint waveLen, int audioStatus, out int epStatus, out int recogStatus)
        {
            return SpeechCloud.RecognitionWrite(sessionID, waveData, waveLen, audioStatus, out epStatus, out recogStatus);
        }

        /// <summary>
        /// Returns a NUL-terminated UTF-8 result, or IntPtr.Zero when none is ready. The pointer
        /// stays valid until the next call on the session or its end. rsltStatus: 2 while the
        /// audio is still open, 5 once the whole result has been given.
        /// </summary>
        public static IntPtr QISRGetResult(string sessionID, out int rsltStatus, int waitTime, out int errorCode)
        {
            return SpeechCloud.RecognitionResult(sessionID, out rsltStatus, out errorCode);
        }

        public static int QISRSessionEnd(string sessionID, string hints)
        {
            return SpeechCloud.RecognitionEnd(sessionID);
        }
        #endregion

        #region 语音合成
        /// <summary>
        /// Opens a synthesis session; returns its ID, or null with errorCode set.
        /// </summary>
        public static string QTTSSessionBegin(string parameters, out int errorCode)
        {
            return SpeechCloud.SynthesisBegin(out errorCode);
        }

        /// <summary>
        /// Gives the session its text (textLen bytes of UTF-8: src gives all of it).
        /// </summary>
        public static int QTTSTextPut(string sessionID, string textString, uint textLen, string parameters)
        {
            return SpeechCloud.SynthesisText(sessionID, textString);
        }

        /// <summary>
        /// Returns the next block of 16-bit mono PCM (audioLen bytes; the pointer stays valid
        /// until the next call on the session or its end). synthStatus is
        /// MSP_TTS_FLAG_STILL_HAVE_DATA while more follows, MSP_TTS_FLAG_DATA_END with the last.
        /// </summary>
        public static IntPtr QTTSAudioGet(string sessionID, out uint audioLen, out int synthStatus, out int errorCode)
        {
            return SpeechCloud.SynthesisAudio(sessionID, out audioLen, out synthStatus, out errorCode);
        }

        public static int QTTSSessionEnd(string sessionID, string hints)
        {
            return SpeechCloud.SynthesisEnd(sessionID);
        }
        #endregion

        #region 语义
        /// <summary>
        /// Sends text for semantic understanding / question answering; returns dataLen bytes of
        /// UTF-8 answer text, valid until the next MSPSearch call, or IntPtr.Zero with errorCode
        /// set.
        /// </summary>
        public static IntPtr MSPSearch(string parameters, string text, out uint dataLen, out int errorCode)
        {
            return SpeechCloud.Search(text, out dataLen, out errorCode);
        }
        #endregion
    }
}
