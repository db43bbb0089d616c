using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenbeRio
{
    /// <summary>
    /// Voice pipeline for a bundle's VoiceCustom: record, speech recognition (QISR), semantics and
    /// speech synthesis (QTTS), then playback. Each stage reports through its event.
    /// </summary>
    public interface IVoiceInterface
    {
        event Action<int[]> RecordingAction;
        event Action<AudioClip, byte[]> RecordEndAction;
        event Action<string> QISREndAction;
        event Action<string, Dictionary<string, string>> SemanticsEndAction;
        event Action<AudioClip, byte[], int> QTTSFirstEndAction;
        event Action<AudioClip, byte[]> QTTSClipEndAction;
        event Action<AudioClip, byte[]> QTTSAllDoneAciton;

        void RecordSoundStart(bool isGetWavResult, bool isOpenQISR);
        void RecordEnd();

        void QISRPerpare(string language, bool isStartSemantic);
        void QISRStart(AudioClip Clip);

        void SelectSemanticType(string type);
        void SemanticStart(string scene);
        void SemanticStart(string type, string text);

        void QTTSPerpare(string speaker, string pitch, string volume, string speed);
        void QTTSStart(bool isGetWavResult, string text);

        void StartPlay();
        void StopPlay();
        void SetPitch(float i);
        void SetVolume(float i);
    }
}
