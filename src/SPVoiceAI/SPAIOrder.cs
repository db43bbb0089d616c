/*
 * Turns command calls into events: each public method raises its matching event when it has
 * subscribers and otherwise does nothing, so a command sent before anyone subscribes is lost.
 * SPVoiceAIMainManager subscribes its handlers in its Awake, and results travel back the other way
 * through SPAIResultPushSender.
 */
using SPVoiceAIInterface;
using UnityEngine;

namespace SPVoiceAI
{
    /// <summary>
    /// 功能调用指令传递实现
    /// </summary>
    public class SPAIOrder : ISPVoiceAIOrderInterface
    {
        /// <summary>
        /// Delegate shapes for the nine command events below; on record start the bool pair asks
        /// for WAV bytes in the result and for recognition to run during recording.
        /// </summary>
        public delegate void RecordSoundStartDelegate(bool isGetWavResult, bool isOpenQSIR);
        public delegate void RecordEndDelegate();
        public delegate void QISRPerpareDelegate(string language, bool isOpenSemantic);
        public delegate void QISRStartDelegate(AudioClip clip);
        public delegate void SelectSemanticTypeDelegate(string type);
        public delegate void SceneSemanticStartDelegate(string Scene);
        public delegate void QASemanticStartDelegate(string type, string text);
        public delegate void QTTSPerpareDelegate(string speaker, string pitch, string volume, string speed);
        public delegate void QTTSStartDelegate(bool isGetWavResult, string texts);

        public event RecordSoundStartDelegate RecordStartEvent;
        public event RecordEndDelegate RecordEndEvent;
        public event QISRPerpareDelegate QISRPerpareEvent;
        public event QISRStartDelegate QISRStartEvent;
        public event SelectSemanticTypeDelegate SelectSemanticTypeEvent;
        public event SceneSemanticStartDelegate SceneSemanticStartEvent;
        public event QASemanticStartDelegate QASemanticStartEvent;
        public event QTTSPerpareDelegate QTTSPerpareEvent;
        public event QTTSStartDelegate QTTSStartEvent;

        /// <summary>
        /// Set by every constructor, so it refers to the most recently created order object and is
        /// null before the first one exists.
        /// </summary>
        public static SPAIOrder Instance
        {
            get;
            private set;
        }

        public SPAIOrder()
        {
            Instance = this;
        }

        public void RecordSoundStart(bool isGetWavResult, bool isOpenQISR)
        {
            if (RecordStartEvent != null)
                RecordStartEvent(isGetWavResult, isOpenQISR);
        }
        public void RecordEnd()
        {
            if (RecordEndEvent != null)
                RecordEndEvent();
        }
        public void QISRPerpare(string language, bool isStartSemantic)
        {
            if (QISRPerpareEvent != null)
                QISRPerpareEvent(language, isStartSemantic);
        }
        public void QISRStart(AudioClip clip)
        {
            if (QISRStartEvent != null)
                QISRStartEvent(clip);
        }
        public void SelectSemanticType(string type)
        {
            if (SelectSemanticTypeEvent != null)
                SelectSemanticTypeEvent(type);
        }
        /// <summary>
        /// The one-argument overload raises the scene event and the two-argument overload the
        /// question-answer event; only the argument count selects which.
        /// </summary>
        public void SemanticStart(string Scene)
        {
            if (SceneSemanticStartEvent != null)
                SceneSemanticStartEvent(Scene);
        }
        public void SemanticStart(string type, string text)
        {
            if (QASemanticStartEvent != null)
                QASemanticStartEvent(type, text);
        }
        public void QTTSPerpare(string speaker, string pitch, string volume, string speed)
        {
            if (QTTSPerpareEvent != null)
                QTTSPerpareEvent(speaker, pitch, volume, speed);
        }
        /// <summary>
        /// isGetWavResult decides whether synthesized results are reported as WAV bytes or as the
        /// raw synthesized bytes.
        /// </summary>
        public void QTTSStart(bool isGetWavResult, string text)
        {
            if (QTTSStartEvent != null)
                QTTSStartEvent(isGetWavResult, text);
        }
    }
}
