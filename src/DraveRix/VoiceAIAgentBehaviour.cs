/*
 * Wraps the voice AI service obtained from SPVoiceAIInterface.InterfaceManager: commands go to the
 * order interface, and results from the sender interface come back through this component's public
 * events. Awake fetches both interfaces and adds an AIPlayer to the same GameObject. While the
 * component is enabled, sender results are forwarded to subscribers, and each QTTS result is also
 * handed to the player's AddAudioIntoList, which StartPlay and StopPlay then drive. Each command
 * is skipped when the order interface is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenbeRio;
using SPVoiceAI.Player;

namespace DraveRix
{
    public class VoiceAIAgentBehaviour : MonoBehaviour, IVoiceInterface
    {
		private SPVoiceAIInterface.ISPVoiceAIOrderInterface m_order;
		private SPVoiceAIInterface.ISPVoiceAIResultPushInterface m_sender;
		/// <summary>
		/// Created in Awake on this GameObject; it receives QTTS results while the component is
		/// enabled.
		/// </summary>
		private AIPlayer AIAudioPlayer;

		public event Action<int[]> RecordingAction;
        public event Action<AudioClip, byte[]> RecordEndAction;
		public event Action<string> QISREndAction;
		public event Action<string, Dictionary<string, string>> SemanticsEndAction;
        public event Action<AudioClip, byte[], int> QTTSFirstEndAction;
		public event Action<AudioClip, byte[]> QTTSClipEndAction;
		public event Action<AudioClip, byte[]> QTTSAllDoneAciton;

		private void Awake()
		{
			m_order = SPVoiceAIInterface.InterfaceManager.GetOrder ();
			m_sender = SPVoiceAIInterface.InterfaceManager.GetSender ();

			AIAudioPlayer = gameObject.AddComponent<AIPlayer>();
		}

		private void OnEnable()
		{
			// With either interface missing, no handlers are attached; OnDisable makes the same
			// check, so removal mirrors adding.
			if (m_order == null || m_sender == null)
			{
				return;
			}
			
			// Forwards to the public events as they are when a result arrives, so handlers added
			// after OnEnable are reached too.
			m_sender.RecordingAction += ForwardRecording;
			m_sender.RecordEndAction += ForwardRecordEnd;
			m_sender.QISREndAction +=ForwardQISREnd;
			m_sender.SemanticsEndAction += ForwardSemanticsEnd;
			m_sender.QTTSFirstEndAction += ForwardQTTSFirstEnd;
			m_sender.QTTSClipEndAction += ForwardQTTSClipEnd;
			m_sender.QTTSAllDoneAciton += ForwardQTTSAllDone;

			// Each QTTS result goes both to subscribers and to the player; the first result also
			// carries an int, which the player's handler accepts too.
			m_sender.QTTSFirstEndAction += AIAudioPlayer.AddAudioIntoList;
			m_sender.QTTSClipEndAction += AIAudioPlayer.AddAudioIntoList;
			m_sender.QTTSAllDoneAciton += AIAudioPlayer.AddAudioIntoList;
		}
		
		private void OnDisable()
		{
			if (m_order == null || m_sender == null)
			{
				return;
			}
			
			// Removes exactly what OnEnable added, so a disable-and-enable cycle never registers a
			// handler twice.
			m_sender.RecordingAction -= ForwardRecording;
			m_sender.RecordEndAction -= ForwardRecordEnd;
			m_sender.QISREndAction -=ForwardQISREnd;
			m_sender.SemanticsEndAction -= ForwardSemanticsEnd;
			m_sender.QTTSFirstEndAction -= ForwardQTTSFirstEnd;
			m_sender.QTTSClipEndAction -= ForwardQTTSClipEnd;
			m_sender.QTTSAllDoneAciton -= ForwardQTTSAllDone;

			m_sender.QTTSFirstEndAction -= AIAudioPlayer.AddAudioIntoList;
			m_sender.QTTSClipEndAction -= AIAudioPlayer.AddAudioIntoList;
			m_sender.QTTSAllDoneAciton -= AIAudioPlayer.AddAudioIntoList;
		}

		/// <summary>
		/// Each command passes its arguments through unchanged and does nothing when the order
		/// interface is null, so calls made without a service are silently dropped.
		/// </summary>
		public void RecordSoundStart(bool isGetWavResult, bool isOpenQISR)
		{
			if (m_order != null)
			{
				m_order.RecordSoundStart(isGetWavResult, isOpenQISR);
			}
		}

		public void RecordEnd()
		{
			if (m_order != null)
			{
				m_order.RecordEnd();
			}
		}

		public void QISRPerpare(string language, bool isStartSemantic)
		{
			if (m_order != null)
			{
				m_order.QISRPerpare(language, isStartSemantic);
			}
		}

		public void QISRStart(AudioClip Clip)
		{
			if (m_order != null)
			{
				m_order.QISRStart(Clip);
			}
		}


		public void SelectSemanticType(string type)
		{
			if (m_order != null)
			{
				m_order.SelectSemanticType(type);
			}
		}

		public void SemanticStart(string scene)
		{
			if (m_order != null)
			{
				m_order.SemanticStart(scene);
			}
		}

		public void SemanticStart(string type, string text)
		{
			if (m_order != null)
			{
				m_order.SemanticStart(type, text);
			}
		}


		public void QTTSPerpare(string speaker, string pitch, string volume, string speed)
		{
			if (m_order != null)
			{
				m_order.QTTSPerpare(speaker, pitch, volume, speed);
			}
		}

		public void QTTSStart(bool isGetWavResult, string text)
		{
			if (m_order != null)
			{
				m_order.QTTSStart(isGetWavResult, text);
			}
		}

		/// <summary>
		/// Playback acts only on the AIPlayer added in Awake; the null check covers the case where
		/// none exists.
		/// </summary>
		public void StartPlay()
		{
			if (AIAudioPlayer != null)
			{
				AIAudioPlayer.StartPlay();
			}
		}

		public void StopPlay()
		{
			if (AIAudioPlayer != null)
			{
				AIAudioPlayer.StopPlay();
			}
		}

		private void ForwardRecording(int[] vector)
		{
			// Raising a C# event that has no subscribers would throw a NullReferenceException,
			// hence the check in each forwarder.
			if (RecordingAction != null) RecordingAction(vector);
		}
		private void ForwardRecordEnd(AudioClip clip, byte[] wavByte)
		{
			if (RecordEndAction != null) RecordEndAction(clip, wavByte);
		}
		private void ForwardQISREnd(string text)
		{
			if (QISREndAction != null) QISREndAction(text);
		}
		private void ForwardSemanticsEnd(string text, Dictionary<string, string> dic)
		{
			if (SemanticsEndAction != null) SemanticsEndAction(text, dic);
		}
		private void ForwardQTTSFirstEnd(AudioClip clip, byte[] wavByte, int endTime)
		{
			if (QTTSFirstEndAction != null) QTTSFirstEndAction(clip, wavByte, endTime);
		}
		private void ForwardQTTSClipEnd(AudioClip clip, byte[] wavByte)
		{
			if (QTTSClipEndAction != null) QTTSClipEndAction(clip, wavByte);
		}
		private void ForwardQTTSAllDone(AudioClip clip, byte[] wavByte)
		{
			if (QTTSAllDoneAciton != null) QTTSAllDoneAciton(clip, wavByte);
		}

		// 调整音调
		public void SetPitch(float i)
		{
			// Acts on the AIPlayer added in Awake, not on the order interface, so it leaves the
			// values passed to QTTSPerpare untouched.
			AIAudioPlayer.SetPitch(i);
		}
		// 调整音量
		public void SetVolume(float i)
		{
			AIAudioPlayer.SetVolume(i);
		}

    }
}
