/*
 * Drives one recognition session at a time through the MSCDLL calls. m_sessionID is the shared
 * marker: null means no open session, and the audio, end and destroy paths check it before
 * touching the native side. Calls are expected in this order: optionally QISRPerpare, then
 * InitQISR, any number of StartAudioWrite calls, then EndQISR. Partial text fetched while writing
 * and text polled after the last block both collect in m_result. Polling runs as a coroutine, so
 * the final text arrives on a later frame, after the session has been ended.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using IFlySDK;

namespace SPVoiceAI
{
    /// <summary>
    /// Speech recognition in one MSC session per recording: InitQISR opens it, StartAudioWrite
    /// streams 16-bit PCM slices into it, EndQISR writes the last block and polls the result,
    /// which QISREndHandle reports as text in Obj (empty when recognition failed).
    /// </summary>
    public class QISRBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Raised from EndQISR's paths. With no session, or when the final write fails, it fires at
        /// once with empty text; otherwise it fires when polling stops.
        /// </summary>
        public EventHandler<TEventArgs> QISREndHandle;

        //识别结果状态
        private const int MSP_REC_STATUS_SUCCESS = 0;
        /// <summary>
        /// A poll returning this result status stops IEGetResult; any other status means more text
        /// may follow.
        /// </summary>
        private const int MSP_REC_STATUS_COMPLETE = 5;

        #region 参数数据
        /// <summary>
        /// Inserted verbatim after "language = " in the session parameters built by InitQISR.
        /// </summary>
        private string m_language = "zh_cn";
        /// <summary>
        /// When true, InitQISR appends "sch = 1, nlp_version = 2.0" to the session parameters.
        /// </summary>
        private bool m_isOpenSemantic;
        #endregion

        //会话ID
        private string m_sessionID;
        //音频状态
        private AudioStatus m_audioStatus = AudioStatus.ISR_AUDIO_SAMPLE_FIRST;
        //识别结果
        private StringBuilder m_result = new StringBuilder();

        /// <summary>
        /// QISR参数准备
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="isOpenSemantic">是否开启语义</param>
        public void QISRPerpare(string language, bool isOpenSemantic)
        {
            // Only stores the values; they take effect at the next InitQISR, where the parameter
            // string is built.
            this.m_language = language;
            this.m_isOpenSemantic = isOpenSemantic;
        }

        /// <summary>
        /// 开启会话（之前未结束的会话先终止）
        /// </summary>
        public void InitQISR()
        {
            // Stops a pending IEGetResult. It reads m_sessionID, so left running it would poll and
            // then end the new session.
            StopAllCoroutines();
            if (m_sessionID != null)
            {
                // Ends the earlier session with the "restart" hint and clears the ID so nothing
                // reuses it.
                MSCDLL.QISRSessionEnd(m_sessionID, "restart");
                m_sessionID = null;
            }
            // Clears text from the previous recording before the new session starts.
            m_result.Length = 0;

            //配置
            string session_begin_params = "sub = iat, domain = iat, " +
                "language = " + this.m_language + ", " +
                "accent = mandarin, " +
                "sample_rate = 16000, " +
                "result_type = plain, " +
                "result_encoding = utf8";
            if (m_isOpenSemantic)
            {
                session_begin_params += ", sch = 1, nlp_version = 2.0";
            }

            int errorCode = 0;
            string sessionID = MSCDLL.QISRSessionBegin(null, session_begin_params, out errorCode);
            // On failure this returns with m_sessionID still null, so StartAudioWrite ignores
            // audio and EndQISR reports empty text.
            if (!MSPLOG.Debug("QISRSessionBegin", errorCode))
            {
                return;
            }
            m_sessionID = sessionID;
            // Makes the next write after a fresh session carry the FIRST status.
            m_audioStatus = AudioStatus.ISR_AUDIO_SAMPLE_FIRST;
        }

        /// <summary>
        /// 写入一段音频（16位PCM），无会话或无数据时忽略
        /// </summary>
        public void StartAudioWrite(byte[] data)
        {
            if (m_sessionID == null || data == null || data.Length == 0)
            {
                return;
            }

            int epStatus = 0;
            int recogStatus = 0;
            int errorCode = MSCDLL.QISRAudioWrite(m_sessionID, data, (uint)data.Length, (int)m_audioStatus, out epStatus, out recogStatus);
            // Switched even if this write failed, so only the first write after InitQISR is
            // flagged FIRST.
            m_audioStatus = AudioStatus.ISR_AUDIO_SAMPLE_CONTINUE;
            if (!MSPLOG.Debug("QISRAudioWrite", errorCode))
            {
                return;
            }

            //已有部分结果则先取出
            if (recogStatus == MSP_REC_STATUS_SUCCESS)
            {
                int rsltStatus = 0;
                IntPtr result = MSCDLL.QISRGetResult(m_sessionID, out rsltStatus, 0, out errorCode);
                if (MSPLOG.Debug("QISRGetResult", errorCode))
                {
                    m_result.Append(PtrToString(result));
                }
            }
        }

        /// <summary>
        /// 音频写入结束，获取识别结果
        /// </summary>
        public void EndQISR()
        {
            // Reports empty text so a listener hears back even when no session opened.
            if (m_sessionID == null)
            {
                QISREnd(string.Empty);
                return;
            }

            int epStatus = 0;
            int recogStatus = 0;
            // An empty block with the LAST status tells the session that audio has ended.
            int errorCode = MSCDLL.QISRAudioWrite(m_sessionID, null, 0, (int)AudioStatus.ISR_AUDIO_SAMPLE_LAST, out epStatus, out recogStatus);
            if (!MSPLOG.Debug("QISRAudioWrite", errorCode))
            {
                // The write failed: the session is closed and empty text is reported, even if
                // m_result holds partial text.
                SessionEnd();
                QISREnd(string.Empty);
                return;
            }

            StopAllCoroutines();
            StartCoroutine(IEGetResult());
        }

        /// <summary>
        /// 轮询识别结果直到全部返回
        /// </summary>
        private IEnumerator IEGetResult()
        {
            while (true)
            {
                int rsltStatus = 0;
                int errorCode = 0;
                IntPtr result = MSCDLL.QISRGetResult(m_sessionID, out rsltStatus, 0, out errorCode);
                if (!MSPLOG.Debug("QISRGetResult", errorCode))
                {
                    // A failed poll ends the session with the text gathered so far.
                    break;
                }
                m_result.Append(PtrToString(result));

                // Until the status is complete, polls repeat 0.2 s apart; a result that takes
                // about one second needs roughly six polls.
                if (rsltStatus == MSP_REC_STATUS_COMPLETE)
                {
                    break;
                }
                yield return new WaitForSeconds(0.2f);
            }

            // The reported text includes partial results appended earlier by StartAudioWrite.
            SessionEnd();
            QISREnd(m_result.ToString());
        }

        private void SessionEnd()
        {
            int errorCode = MSCDLL.QISRSessionEnd(m_sessionID, "normal end");
            MSPLOG.Debug("QISRSessionEnd", errorCode);
            // Cleared so later calls treat the component as having no session.
            m_sessionID = null;
        }

        private void QISREnd(string text)
        {
            if (QISREndHandle != null)
            {
                QISREndHandle(this, new TEventArgs(text));
            }
        }

        /// <summary>
        /// 读取以0结尾的UTF-8字符串
        /// </summary>
        private string PtrToString(IntPtr ptr)
        {
            // A null result pointer adds nothing to m_result.
            if (ptr == IntPtr.Zero)
            {
                return string.Empty;
            }
            // Counts bytes up to the terminating zero. Bytes 68 69 00 give a length of 2, which
            // decodes to "hi".
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                ++length;
            }
            byte[] data = new byte[length];
            Marshal.Copy(ptr, data, 0, length);
            return Encoding.UTF8.GetString(data);
        }

        void OnDestroy()
        {
            // Closes a session still open when the component is destroyed, with the "destroy"
            // hint.
            if (m_sessionID != null)
            {
                MSCDLL.QISRSessionEnd(m_sessionID, "destroy");
                m_sessionID = null;
            }
        }
    }
}
