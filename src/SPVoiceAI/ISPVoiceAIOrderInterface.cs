/*
 * Commands that the voice hub accepts, declared here only as signatures for recording, QISR,
 * semantic and QTTS calls. InterfaceManager.GetOrder returns the registered implementation, or
 * null once its hub is destroyed.
 */
using UnityEngine;

namespace SPVoiceAIInterface
{
    /// <summary>
    /// 功能调用指令接口
    /// </summary>
    public interface ISPVoiceAIOrderInterface
    {
        void RecordSoundStart(bool isGetWavResult, bool isOpenQISR);
        void RecordEnd();
        void QISRPerpare(string language, bool isStartSemantic);
        void QISRStart(AudioClip clip);
        void SelectSemanticType(string type);
        void SemanticStart(string Scene);
        void SemanticStart(string type, string text);
        void QTTSPerpare(string speaker, string pitch, string volume, string speed);
        void QTTSStart(bool isGetWavResult, string text);
    }
}
