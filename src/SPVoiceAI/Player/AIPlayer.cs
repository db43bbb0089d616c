using System.Collections.Generic;
using UnityEngine;

namespace SPVoiceAI.Player
{
    /// <summary>
    /// Plays the synthesized segments of one text in order through its own AudioSource. The first
    /// segment of a text (the overload with the segment count) replaces whatever was queued
    /// before; later segments are appended and played on as they arrive.
    /// </summary>
    public class AIPlayer : MonoBehaviour
    {
        //播放器
        private AudioSource m_source;
        //音频列表
        private List<AudioClip> m_clipList = new List<AudioClip>();
        //当前文本的总段数
        private int m_clipCount;
        //下一个播放的位置
        private int m_playIndex;
        //是否播放中
        private bool m_isPlaying;

        void Awake()
        {
            m_source = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>
        /// 第一段音频（新的文本），count 为总段数
        /// </summary>
        public void AddAudioIntoList(AudioClip clip, byte[] wavByte, int count)
        {
            ClearList();
            m_clipCount = count;
            AddAudioIntoList(clip, wavByte);
        }

        /// <summary>
        /// 后续音频
        /// </summary>
        public void AddAudioIntoList(AudioClip clip, byte[] wavByte)
        {
            if (clip != null)
            {
                m_clipList.Add(clip);
            }
        }

        /// <summary>
        /// 开始播放；已全部播放过则从头再播
        /// </summary>
        public void StartPlay()
        {
            if (m_playIndex >= m_clipList.Count && m_playIndex >= m_clipCount)
            {
                m_playIndex = 0;
            }
            m_isPlaying = true;
        }

        /// <summary>
        /// 停止播放，下次从头播放
        /// </summary>
        public void StopPlay()
        {
            m_isPlaying = false;
            m_playIndex = 0;
            if (m_source != null)
            {
                m_source.Stop();
            }
        }

        /// <summary>
        /// 调整音调，与合成参数同一刻度：50 为原调
        /// </summary>
        public void SetPitch(float pitch)
        {
            m_source.pitch = Mathf.Clamp(pitch / 50f, 0f, 3f);
        }

        /// <summary>
        /// 调整音量，0 到 100
        /// </summary>
        public void SetVolume(float volume)
        {
            m_source.volume = Mathf.Clamp01(volume / 100f);
        }

        void Update()
        {
            if (!m_isPlaying || m_source.isPlaying)
            {
                return;
            }

            if (m_playIndex < m_clipList.Count)
            {
                m_source.clip = m_clipList[m_playIndex];
                ++m_playIndex;
                m_source.Play();
            }
            else if (m_playIndex >= m_clipCount)
            {
                //全部播放完毕
                m_isPlaying = false;
            }
        }

        /// <summary>
        /// 清除并销毁之前的音频
        /// </summary>
        private void ClearList()
        {
            if (m_source != null)
            {
                m_source.Stop();
                m_source.clip = null;
            }
            for (int i = 0; i < m_clipList.Count; ++i)
            {
                Destroy(m_clipList[i]);
            }
            m_clipList.Clear();
            m_playIndex = 0;
        }

        void OnDestroy()
        {
            ClearList();
        }
    }
}
