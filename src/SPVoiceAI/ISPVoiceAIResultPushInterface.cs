/*
 * Events through which the voice hub pushes results for the recording, QISR, semantic and QTTS
 * stages. InterfaceManager.GetSender returns the registered source, or null once the hub that
 * registered it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SPVoiceAIInterface
{
    /// <summary>
    /// 结果推送接口
    /// </summary>
    public interface ISPVoiceAIResultPushInterface
    {
        event Action<int[]> RecordingAction;
        event Action<AudioClip, byte[]> RecordEndAction;
        event Action<string> QISREndAction;
        event Action<string, Dictionary<string, string>> SemanticsEndAction;
        event Action<AudioClip, byte[], int> QTTSFirstEndAction;
        event Action<AudioClip, byte[]> QTTSClipEndAction;
        event Action<AudioClip, byte[]> QTTSAllDoneAciton;
    }
}
