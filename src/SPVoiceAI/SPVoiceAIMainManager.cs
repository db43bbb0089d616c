/*
 * Hosts the voice components on one GameObject and routes between them and outside callers.
 * Commands arrive as SPAIOrder events and become calls on the recorder, recognizer,
 * question-answer and speech-synthesis components; their completion events come back here, where
 * clips and byte arrays are converted before SPAIResultPushSender pushes them out. Awake must run
 * before any command arrives, since every handler uses the component fields it fills.
 */
using System.Collections.Generic;
using SPVoiceAIInterface;
using UnityEngine;

namespace SPVoiceAI
{
    public class SPVoiceAIMainManager : MonoBehaviour
    {
        private SPAIOrder Order;
        private SPAIResultPushSender Sender;

        private RecordSoundBehaviour m_Recorder;
        private bool m_IsGetRecordWavResult;

        private bool m_IsRecordWithQISR;
        private QISRBehaviour m_QISRer;

        private IFlyQABehaviour m_QAer;

        private QTTSBehaviour m_QTTSer;
        private bool m_IsGetQTTSWavResult;

        private MSPLoginBehaviour m_Loginer;

        private AudioFormat m_audioFormater = new AudioFormat();

        /// <summary>
        /// Runs at construction, before Awake, so the order and sender exist and reach
        /// InterfaceManager before any component is added.
        /// </summary>
        public SPVoiceAIMainManager()
        {
            Order = new SPAIOrder();
            Sender = new SPAIResultPushSender();
            InterfaceManager.Init(Order, Sender, this);
        }

        void Awake()
        {
            m_Recorder = gameObject.AddComponent<RecordSoundBehaviour>();
            m_Loginer = gameObject.AddComponent<MSPLoginBehaviour>();
            m_QISRer = gameObject.AddComponent<QISRBehaviour>();
            m_QTTSer = gameObject.AddComponent<QTTSBehaviour>();
            m_QAer = gameObject.AddComponent<IFlyQABehaviour>();

            OrderPerpare();
            PerprareSender();
        }
        void OrderPerpare()
        {
            Order.RecordStartEvent += StartRecord;
            Order.RecordEndEvent += EndRecord;
            Order.QISRPerpareEvent += QISRPerpare;
            Order.QISRStartEvent += StartQISR;
            Order.QASemanticStartEvent += StartQASemantic;
            Order.QTTSPerpareEvent += QTTSPerpare;
            Order.QTTSStartEvent += StartQTTS;
        }
        /// <summary>
        /// Assigning null drops every earlier subscriber of these three handles, so repeated starts
        /// do not stack QISR handlers; they are re-added only when recognition runs alongside
        /// recording. The end and per-slice handles are wired once in PerprareSender.
        /// </summary>
        void StartRecord(bool isGetWavResult, bool isOpenQSIR)
        {
            m_Recorder.StartRecordHandle = null;
            m_Recorder.DropRecordClipHandle = null;
            m_Recorder.CallQISREndHanle = null;

            if (isOpenQSIR)
            {
                m_Recorder.StartRecordHandle += QISRStart;
                m_Recorder.DropRecordClipHandle += QISRAudioWrite;
                m_Recorder.CallQISREndHanle += EndQISR;
            }
            // Read in RecordEnd when recording finishes, so the latest start's value applies.
            m_IsGetRecordWavResult = isGetWavResult;
            m_Recorder.StartPlay();
        }
        void EndRecord()
        {
            m_Recorder.EndPlay();
        }

        void QISRStart(object o, TEventArgs e)
        {
            m_QISRer.InitQISR();
        }
        /// <summary>
        /// Each slice is a new clip made by the recorder, destroyed right after its bytes are
        /// written.
        /// </summary>
        void QISRAudioWrite(object o, TEventArgs e)
        {
            m_QISRer.StartAudioWrite(m_audioFormater.ClipFormatToByte(e.Obj as AudioClip));
            DestroyImmediate(e.Obj as AudioClip, true);
        }
        void EndQISR(object o, TEventArgs e)
        {
            m_QISRer.EndQISR();
        }
        /// <summary>
        /// Recognizes a whole finished clip in one pass by init, write and end in turn.
        /// </summary>
        void StartQISR(AudioClip clip)
        {
            m_QISRer.InitQISR();
            m_QISRer.StartAudioWrite(m_audioFormater.ClipFormatToByte(clip));
            m_QISRer.EndQISR();
        }
        void QISRPerpare(string language, bool isOpenSemantic)
        {
            m_QISRer.QISRPerpare(language, isOpenSemantic);
        }
        void StartQASemantic(string type, string text)
        {
            m_QAer.StartIFlyQA(type, text);
        }
        void QTTSPerpare(string speaker, string pitch, string volume, string speed)
        {
            m_QTTSer.QTTSPerpare(speaker, pitch, volume, speed);
        }
        /// <summary>
        /// The flag is read as each synthesis result arrives, so a new start also changes how
        /// pending results of an earlier run are reported.
        /// </summary>
        void StartQTTS(bool isGetWavResult, string text)
        {
            m_IsGetQTTSWavResult = isGetWavResult;
            m_QTTSer.StartQTTS(text);
        }
        

        void PerprareSender()
        {
            m_Recorder.RecordEndHanle += RecordEnd;
            m_Recorder.RecordingClipEndHandle += Recording;
            m_QISRer.QISREndHandle += QISREnd;
            m_QAer.QAEndHanle += SemanticEnd;
            m_QTTSer.QTTSFirstEndHandle += QTTSFirstEnd;
            m_QTTSer.QTTSClipEndHandle += QTTSClipEnd;
            m_QTTSer.QTTSAllEndHandle += QTTSAllEnd;
        }
        void RecordEnd(object o, TEventArgs e)
        {
            byte[] wav = null;
            AudioClip clip = e.Obj as AudioClip;

            if (m_IsGetRecordWavResult)
            {
                wav = m_audioFormater.ClipFormatToWav(clip);
            }
            Sender.RecordSoundEnd(clip, wav);
        }
        void Recording(object o, TEventArgs e)
        {
            Sender.Recording(e.Obj as int[]);
        }
        void QISREnd(object o, TEventArgs e)
        {
            Sender.QISREnd(e.Obj as string);
        }
        void SemanticEnd(object o, TEventArgs e)
        {
            Sender.SemanticsEnd(e.Arg, e.Obj as Dictionary<string, string>);
        }
        /// <summary>
        /// e.Obj holds the first segment's raw bytes, or null when the text had nothing to speak,
        /// leaving clip null. e.Arg is the segment count as text, for example "3", parsed for the
        /// sender. Without a WAV request the raw bytes are sent.
        /// </summary>
        void QTTSFirstEnd(object o, TEventArgs e)
        {
            byte[] wav = e.Obj as byte[];
            AudioClip clip = null;

            if (wav != null)
            {
                clip = m_audioFormater.ByteFormatToClip(wav);
            }
            if (m_IsGetQTTSWavResult) {
                wav = m_audioFormater.ClipFormatToWav(clip);
            }
            
            Sender.QTTSFirstEnd(clip, wav, int.Parse(e.Arg));
        }
        /// <summary>
        /// Reached only for middle segments, so only runs of three or more segments produce it.
        /// </summary>
        void QTTSClipEnd(object o, TEventArgs e)
        {
            byte[] wav = e.Obj as byte[];
            AudioClip clip = null;

            if (wav != null)
                clip = m_audioFormater.ByteFormatToClip(wav);

            if (m_IsGetQTTSWavResult)
            {
                wav = m_audioFormater.ClipFormatToWav(clip);
            }
            Sender.QTTSClipEnd(clip, wav);
        }
        /// <summary>
        /// e.Obj is null after a synthesis error or when the single segment already went out as
        /// first, leaving clip null; with several segments it is the last segment's bytes.
        /// </summary>
        void QTTSAllEnd(object o, TEventArgs e)
        {
            byte[] wav = e.Obj as byte[];
            AudioClip clip = null;

            if (wav != null)
                clip = m_audioFormater.ByteFormatToClip(wav);

            if (m_IsGetQTTSWavResult)
            {
                wav = m_audioFormater.ClipFormatToWav(clip);
            }
            Sender.QTTSAllEnd(clip, wav);
        }
    }
}
