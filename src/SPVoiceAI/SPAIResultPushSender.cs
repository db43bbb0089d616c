/*
 * Pushes finished voice results to outside listeners: each method raises its event when subscribed
 * and drops the result otherwise. SPVoiceAIMainManager calls these methods after turning component
 * output into clips and byte arrays.
 */
using System;
using System.Collections.Generic;
using SPVoiceAIInterface;
using UnityEngine;

namespace SPVoiceAI
{
    public class SPAIResultPushSender : ISPVoiceAIResultPushInterface
    {
        public event Action<int[]> RecordingAction;
        public event Action<AudioClip, byte[]> RecordEndAction;
        public event Action<string> QISREndAction;
        public event Action<string, Dictionary<string, string>> SemanticsEndAction;
        public event Action<AudioClip, byte[], int> QTTSFirstEndAction;
        public event Action<AudioClip, byte[]> QTTSClipEndAction;
        public event Action<AudioClip, byte[]> QTTSAllDoneAciton;

        public void RecordSoundEnd(AudioClip clip, byte[] wavByte)
        {
            if (RecordEndAction != null)
                RecordEndAction(clip, wavByte);
        }
        /// <summary>
        /// vector holds ten levels, each the mean absolute sample of one tenth of a recorded slice
        /// scaled by 800.
        /// </summary>
        public void Recording(int[] vector)
        {
            if (RecordingAction != null)
                RecordingAction(vector);
        }
        public void QISREnd(string text)
        {
            if (QISREndAction != null)
                QISREndAction(text);
        }
        public void SemanticsEnd(string text, Dictionary<string, string> dic)
        {
            if (SemanticsEndAction != null)
                SemanticsEndAction(text, dic);
        }
        /// <summary>
        /// EndTime receives the segment count of the synthesis run, or 0 when the text had nothing
        /// to speak.
        /// </summary>
        public void QTTSFirstEnd(AudioClip clip, byte[] wavByte, int EndTime)
        {
            if (QTTSFirstEndAction != null)
            {
                QTTSFirstEndAction(clip, wavByte, EndTime);
            }
           
        }
        public void QTTSClipEnd(AudioClip clip, byte[] wavByte)
        {
            if (QTTSClipEndAction != null)
                QTTSClipEndAction(clip, wavByte);

        }
        /// <summary>
        /// clip is null when synthesis failed or when the single segment already went out through
        /// QTTSFirstEnd.
        /// </summary>
        public void QTTSAllEnd(AudioClip clip, byte[] wavByte)
        {
            if (QTTSAllDoneAciton != null)
                QTTSAllDoneAciton(clip, wavByte);

        }
    }
}
