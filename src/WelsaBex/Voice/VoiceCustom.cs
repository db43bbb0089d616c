/*
 * Runs a configurable voice pipeline (recording, speech recognition, semantic analysis and speech
 * synthesis) through an IVoiceInterface agent and reports each finished stage to a Target object
 * by message. Init subscribes to the agent's callbacks. StartSPAI then has StartConfig build a
 * chain of handlers from CustomOrderType and fires the start handler, and EndSPAI fires the end
 * handler. Each callback stores its result in a public field, messages Target with the stage's
 * event name, and one frame later calls the chained handler for the next stage. Init must run
 * before StartSPAI, because QISRPrepare calls the agent without checking it for null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ZenbeRio;

namespace WelsaBex.Voice
{
	public class VoiceCustom : VeldeTorSerializeBaseV2
    {
        /// <summary>
        /// Set only by Init. Every wrapper below except QISRPrepare does nothing while it is null.
        /// </summary>
        [NonSerialized]private IVoiceInterface m_VoiceAgent;

		#region FSM Event Name Configuration
		/// <summary>
		/// Each event name below is passed as the argument to the Target method named by MethodName
		/// when its stage ends. If the name is null or empty, IterateWithFSM logs an error instead
		/// of sending it.
		/// </summary>
		[NonSerialized]
		public string MethodName = "SendEvent";
		[NonSerialized]
		public string RecordEndEventName = "RecordEnd";
		[NonSerialized]
		public string RecordClipEndEventName = "Recording";
		[NonSerialized]
		public string QISREndEventName = "QISREnd";
		[NonSerialized]
		public string SemanticEndEventName = "SemanticEnd";
		[NonSerialized]
		public string QTTSFirstEndEventName = "QTTSFirstEnd";
		[NonSerialized]
		public string QTTSClipEndEventName = "QTTSClipEnd";
		[NonSerialized]
		public string QTTSAllEndEventName = "QTTSAllEnd";
		#endregion

		[NonSerialized]
		public OrderType CustomOrderType;
		[NonSerialized]
		public bool IsGetRecordWavResult;
		/// <summary>
		/// Holds the latest vector from the agent's Recording callback. It becomes a new 20-element
		/// all-zero array once recording ends.
		/// </summary>
		[NonSerialized]
		public int[] ClipVector;

		[NonSerialized]
		public string QISRResultText = string.Empty;
		[NonSerialized]
		public AudioClip QISRClip;

		[NonSerialized]
		public Language Language;
		[NonSerialized]
		public bool IsOpenSemantic;
		[NonSerialized]
		public SemanticType CustomSemanticType;
		[NonSerialized]
		public QAType CustomQAType;

		[NonSerialized]
		public string SemanticResultText = string.Empty;

		[NonSerialized]
		public string QTTSText;
		[NonSerialized]
		public Speaker Speaker;
		[NonSerialized]
		public int Pitch;
		[NonSerialized]
		public int Volume;
		[NonSerialized]
		public int Speed;
		[NonSerialized]
		public bool IsGetQTTSWavResult;
		[NonSerialized]
		public Transform Target;
		/// <summary>
		/// EndTime reported by the agent with the first synthesized clip.
		/// </summary>
		[NonSerialized]
		public int QTTSTime;

		#region EventArgs 
		/// <summary>
		/// StartConfig clears and rebuilds the three private handlers on every start. The public
		/// QTTS handlers below are never cleared here, so outside subscribers stay attached across
		/// runs.
		/// </summary>
		private EventHandler<VoiceEventArgs> m_RecordEndHandle;
		private EventHandler<VoiceEventArgs> m_QISREndHandle;
		private EventHandler<VoiceEventArgs> m_SemanticsEndHandle;
		public EventHandler<VoiceEventArgs> QTTSFirstEndHandle;
		public EventHandler<VoiceEventArgs> QTTSClipEndHandle;
		public EventHandler<VoiceEventArgs> QTTSAllEndHandle;
		#endregion

		#region Custom Mode Handle
		//事件是在 m_StartHandle 之後執行
		private EventHandler m_EndHandle;
		//開始事件 
		private EventHandler m_StartHandle;
		#endregion

		#region Serialzied and DeSerialized
		public override void SaveFields ()
		{
			base.SaveFields ();
			// The order type is stored as its integer and read back with GetIntFromSerialize. The
			// other enums are read back with Enum.TryParse. ClipVector and QTTSTime are neither
			// saved nor restored.
			AddSerializeVariable("CustomOrderType",(int)CustomOrderType);
			AddSerializeVariable("IsGetRecordWavResult",IsGetRecordWavResult);
			AddSerializeAudioClip("QISRClip",QISRClip);
			AddSerializeVariable("Language",Language);
			AddSerializeVariable("IsOpenSemantic",IsOpenSemantic);
			AddSerializeVariable("CustomSemanticType",CustomSemanticType);
			AddSerializeVariable("CustomQAType",CustomQAType);
			AddSerializeVariable("QTTSText",QTTSText);
			AddSerializeVariable("Speaker",Speaker);
			AddSerializeVariable("Pitch",Pitch);
			AddSerializeVariable("Volume",Volume);
			AddSerializeVariable("Speed",Speed);
			AddSerializeVariable("IsGetQTTSWavResult",IsGetQTTSWavResult);
			AddSerializeComponent ("Target", Target);

			AddSerializeVariable ("QISRResultText", QISRResultText);
			AddSerializeVariable ("SemanticResultText", SemanticResultText);

            AddSerializeVariable("MethodName",MethodName);
            AddSerializeVariable("RecordEndEventName",RecordEndEventName);
            AddSerializeVariable("RecordClipEndEventName",RecordClipEndEventName);
            AddSerializeVariable("QISREndEventName",QISREndEventName);
            AddSerializeVariable("SemanticEndEventName",SemanticEndEventName);
            AddSerializeVariable("QTTSFirstEndEventName",QTTSFirstEndEventName);
            AddSerializeVariable("QTTSClipEndEventName",QTTSClipEndEventName);
            AddSerializeVariable("QTTSAllEndEventName",QTTSAllEndEventName);
		}

		public override void ReadFields ()
		{
			base.ReadFields ();
			// A missing or unparsable value gives 0, which the cast turns into whichever OrderType
			// member has value 0.
			CustomOrderType = (OrderType)GetIntFromSerialize ("CustomOrderType");
			IsGetRecordWavResult = GetBoolFromSerialize ("IsGetRecordWavResult");
			QISRClip = GetSerializeAudioClip ("QISRClip");
			Language = GetEnumFromSerialize<Language> ("Language");
			IsOpenSemantic = GetBoolFromSerialize ("IsOpenSemantic");
			CustomSemanticType = GetEnumFromSerialize<SemanticType> ("CustomSemanticType");
			CustomQAType = GetEnumFromSerialize<QAType> ("CustomQAType");
			QTTSText = GetSerializeVariable ("QTTSText");
			Speaker = GetEnumFromSerialize<Speaker> ("Speaker");
			Pitch = GetIntFromSerialize ("Pitch");
			Volume = GetIntFromSerialize ("Volume");
			Speed = GetIntFromSerialize ("Speed");
			IsGetQTTSWavResult = GetBoolFromSerialize ("IsGetQTTSWavResult");
			// The `as` cast yields null if the stored component is not a Transform. A null Target
			// makes every stage log an error instead of sending its event.
			Target = GetSerializeComponent ("Target") as Transform;

			QISRResultText = GetSerializeVariable ("QISRResultText");
			SemanticResultText = GetSerializeVariable ("SemanticResultText");

			// These reads replace the declared default event names with whatever the store returns
			// for each key.
			MethodName = GetSerializeVariable ("MethodName");
			RecordEndEventName = GetSerializeVariable ("RecordEndEventName");
			RecordClipEndEventName = GetSerializeVariable ("RecordClipEndEventName");
			QISREndEventName = GetSerializeVariable ("QISREndEventName");
			SemanticEndEventName = GetSerializeVariable ("SemanticEndEventName");
			QTTSFirstEndEventName = GetSerializeVariable ("QTTSFirstEndEventName");
			QTTSClipEndEventName = GetSerializeVariable ("QTTSClipEndEventName");
			QTTSAllEndEventName = GetSerializeVariable ("QTTSAllEndEventName");
		}

		/// <summary>
		/// Returns 0 for a missing or unparsable value.
		/// </summary>
		private int GetIntFromSerialize(string key)
		{
			int result = 0;
			if (int.TryParse (GetSerializeVariable (key), out result))
			{
				return result;
			}
			return default(int);
		}

		/// <summary>
		/// Reads an enum saved by name (or number); a missing or unknown value gives the enum value 0.
		/// </summary>
		private T GetEnumFromSerialize<T>(string key) where T : struct
		{
			T result;
			// This Enum.TryParse overload is case-sensitive. A numeric string such as "7" parses
			// even when no member has that value.
			return Enum.TryParse<T> (GetSerializeVariable (key), out result) ? result : default(T);
		}

		/// <summary>
		/// Reads "True"/"true" as true. Anything else, including a missing key, gives false.
		/// </summary>
		private bool GetBoolFromSerialize(string key)
		{
			bool result;
			return bool.TryParse (GetSerializeVariable (key), out result) && result;
		}
		#endregion

		#region Custom Mode API
		/// <summary>
		/// Matching is exact and case-sensitive, and an unknown string leaves CustomOrderType
		/// unchanged. The new order only takes effect at the next StartSPAI, when StartConfig reads
		/// it.
		/// </summary>
		public void ChangeOrderType(string type)
		{
			switch (type) 
			{
			case "NONE":
				CustomOrderType = OrderType.NONE;
				break;
			case "RECORD_SR_SEMANTIC_TTS":
				CustomOrderType = OrderType.RECORD_SR_SEMANTIC_TTS;
				break;
			case "RECORD_SR_TTS":
				CustomOrderType = OrderType.RECORD_SR_TTS;
				break;
			case "RECORD_SR_SEMANTIC":
				CustomOrderType = OrderType.RECORD_SR_SEMANTIC;
				break;
			case "RECORD_SR":
				CustomOrderType = OrderType.RECORD_SR;
				break;
			case "TTS":
				CustomOrderType = OrderType.TTS;
				break;
			}
		}

		/// <summary>
		/// Unknown strings keep the current Language. The value reaches the agent only when
		/// StartConfig calls QISRPrepare.
		/// </summary>
		public void ChangeQISRLanguage(string type)
		{
			switch (type) 
			{
			case "zh_ch":
				Language = Language.zh_ch;
				break;
			case "zh_tw":
				Language = Language.zh_tw;
				break;
			case "en_us":
				Language = Language.en_us;
				break;
			}
		}

		public void ChangeQAType(string type)
		{
			switch (type)
			{
			case "baike":
				CustomQAType = QAType.baike;
				break;
			case "openQA":
				CustomQAType = QAType.openQA;
				break;
			case "datetime":
				CustomQAType = QAType.datetime;
				break;
			case "calc":
				CustomQAType = QAType.calc;
				break;
			case "chat":
				CustomQAType = QAType.chat;
				break;
			case "none":
				CustomQAType = QAType.none;
				break;
			}
		}

		/// <summary>
		/// Unlisted names, including different casing such as "catherine", leave Speaker unchanged.
		/// StartConfig sends the speaker to the agent by its enum name.
		/// </summary>
		public void ChangeSpeaker(string speaker)
		{
			switch (speaker) 
			{

			case "xiaoyan":
				Speaker = Speaker.xiaoyan;
				break;
			case "yanping":
				Speaker = Speaker.yanping;
				break;
			case "jinger":
				Speaker = Speaker.jinger;
				break;
			case "donaldduck":
				Speaker = Speaker.donaldduck;
				break;
			case "baybyxu":
				Speaker = Speaker.baybyxu;
				break;
			case "nannan":
				Speaker = Speaker.nannan;
				break;
			case "xiaomeng":
				Speaker = Speaker.xiaomeng;
				break;
			case "xiaolin":
				Speaker = Speaker.xiaolin;
				break;
			case "xiaoqian":
				Speaker = Speaker.xiaoqian;
				break;
			case "xiaorong":
				Speaker = Speaker.xiaorong;
				break;
			case "xiaokun":
				Speaker = Speaker.xiaokun;
				break;
			case "xiaoqiang":
				Speaker = Speaker.xiaoqiang;
				break;
			case "xiaomei":
				Speaker = Speaker.xiaomei;
				break;
			case "dalong":
				Speaker = Speaker.dalong;
				break;
			case "Catherine":
				Speaker = Speaker.Catherine;
				break;
			case "John":
				Speaker = Speaker.John;
				break;
			case "henry":
				Speaker = Speaker.henry;
				break;
			case "xiaoqi":
				Speaker = Speaker.xiaoqi;
				break;
			}
		}

		/// <summary>
		/// StartConfig must finish before the start handler is read, because StartConfig replaces
		/// that handler. For OrderType.NONE no handler is set and nothing starts.
		/// </summary>
		public void StartSPAI()
		{
			StartConfig ();
			if (m_StartHandle != null)
			{
				m_StartHandle(this,null);
			}
		}

		/// <summary>
		/// Only the four RECORD orders set an end handler, which stops recording. For TTS and NONE
		/// this call does nothing.
		/// </summary>
		public void EndSPAI()
		{
			if (m_EndHandle != null) 
			{
				m_EndHandle(this,null);
			}
		}

		private void StartConfig()
		{
			// Clearing first keeps repeated StartSPAI calls from stacking handlers, which would
			// otherwise start each stage several times.
			m_RecordEndHandle = null;
			m_QISREndHandle = null;
			m_SemanticsEndHandle = null;
			m_StartHandle = null;
			m_EndHandle = null;

			// Both engines are prepared for every order type, TTS-only included. Numbers go to the
			// agent as decimal strings, so Pitch 50 becomes "50".
			QISRPrepare (Language.ToString(),IsOpenSemantic);
			QTTSPerpare (Speaker.ToString(), Pitch.ToString (), Volume.ToString (), Speed.ToString ());
			switch (CustomOrderType) 
			{
			case OrderType.RECORD_SR_SEMANTIC_TTS:
				m_StartHandle += (object o, EventArgs e) => {
					RecordSoundStart(IsGetRecordWavResult,true);
				};
				m_EndHandle+= (object o, EventArgs e) => {
					RecordEnd();
				};
				// Chain: the recognized text is passed to semantic analysis, and when semantics
				// ends the handler speaks QTTSText. The semantic result is not what gets spoken.
				m_QISREndHandle += SemanticStart;
				m_SemanticsEndHandle += QTTSStart;
				break;
			case OrderType.RECORD_SR_TTS:
				m_StartHandle += (object o, EventArgs e) => {
					RecordSoundStart(IsGetRecordWavResult,true);
				};
				m_EndHandle+= (object o, EventArgs e) => {
					RecordEnd();
				};
				// Here recognition feeds straight into synthesis. For example, if speech is
				// recognized as "hello", the QISREnd message is sent, and the next frame QTTSStart
				// speaks QTTSText rather than "hello".
				m_QISREndHandle += QTTSStart;
				break;
			case OrderType.RECORD_SR_SEMANTIC:
				m_StartHandle += (object o, EventArgs e) => {
					RecordSoundStart(IsGetRecordWavResult,true);
				};
				m_EndHandle+= (object o, EventArgs e) => {
					RecordEnd();
				};
				m_QISREndHandle += SemanticStart;
				break;
			case OrderType.RECORD_SR:
				m_StartHandle += (object o, EventArgs e) => {
					RecordSoundStart(IsGetRecordWavResult,true);
				};
				m_EndHandle+= (object o, EventArgs e) => {
					RecordEnd();
				};
				break;
			case OrderType.TTS:
				m_StartHandle += (object o, EventArgs e) => {
					QTTSStart(IsGetQTTSWavResult,QTTSText);
				};
				break;
			case OrderType.NONE:
				break;
			}
		}

		/// <summary>
		/// Each call adds another set of subscriptions, so calling Init twice on the same agent
		/// makes every callback run twice.
		/// </summary>
		public void Init(IVoiceInterface voiceAgent)
		{
			m_VoiceAgent = voiceAgent;
			m_VoiceAgent.RecordingAction += Recording;
			m_VoiceAgent.RecordEndAction += RecordSoundEnd;
			m_VoiceAgent.QISREndAction += QISREnd;
			m_VoiceAgent.SemanticsEndAction += SemanticsEnd;
			m_VoiceAgent.QTTSFirstEndAction += QTTSFirstEnd;
			m_VoiceAgent.QTTSClipEndAction += QTTSClipEnd;
			m_VoiceAgent.QTTSAllDoneAciton += QTTSAllEnd;
		}

		/// <summary>
		/// Adapts the chain's EventHandler signature. It passes the recognized text carried in
		/// e.Text together with the current QA type name.
		/// </summary>
		private void SemanticStart(object o, VoiceEventArgs e)
		{
			SemanticStart (CustomQAType.ToString(),e.Text);
		}

		/// <summary>
		/// Ignores the event arguments and always speaks the configured QTTSText.
		/// </summary>
		private void QTTSStart(object o, VoiceEventArgs e)
		{
			QTTSStart (IsGetQTTSWavResult,QTTSText);
		}

		private void RecordSoundStart(bool isGetWavResult,bool isOpenQISR)
		{
			if (m_VoiceAgent != null) 
			{
				m_VoiceAgent.RecordSoundStart (isGetWavResult,isOpenQISR);
			}
		}

		private void RecordEnd()
		{
			if (m_VoiceAgent != null) 
			{
				m_VoiceAgent.RecordEnd ();
			}
		}

		private void QISRPrepare(string language,bool isOpenSemantic)
		{
			m_VoiceAgent.QISRPerpare (Language.ToString(),isOpenSemantic);
		}

		private void QISRStart(AudioClip Clip)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.QISRStart (Clip);
			}
		}

		private void SelectSemanticType(string type)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.SelectSemanticType (type);
			}
		}

		private void SemanticStart(string Scene)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.SemanticStart (Scene);
			}
		}

		private void SemanticStart(string type,string text)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.SemanticStart (type,text);
			}
		}

		private void QTTSPerpare(string speaker,string pitch,string volume,string speed)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.QTTSPerpare (speaker,pitch,volume,speed);
			}
		}

		private void QTTSStart(bool isGetWavResult,string text)
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.QTTSStart (isGetWavResult,text);
			}
		}
		#endregion

		#region Event Process
		private void RecordSoundEnd(AudioClip clip,byte[] wavByte)
		{
			// Unity cannot start a coroutine on an inactive object. While inactive, neither the
			// event message nor the next chained stage runs, so the pipeline stops here.
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (RecordEndEventName,m_RecordEndHandle,null));
			}
			// Reset to zeros so readers of ClipVector see silence once recording ends. The reset
			// happens even when the object is inactive.
			ClipVector = new int[20];
		}

		/// <summary>
		/// Only notifies Target. Recording progress never advances the handler chain.
		/// </summary>
		private void Recording(int[] vector)
		{
			ClipVector = vector;
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (RecordClipEndEventName, null,null));
			}
		}

		private void QISREnd(string text)
		{
			// The result is stored before the message is sent, so Target's handler can read
			// QISRResultText when it gets the event.
			QISRResultText = text;
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (QISREndEventName,m_QISREndHandle,new VoiceEventArgs(text,null,null)));
			}
		}

		private void SemanticsEnd(string text,Dictionary<string,string> dic)
		{			
			// The dictionary from the agent is not kept. Only the text is stored and passed on.
			SemanticResultText = text;
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (SemanticEndEventName,m_SemanticsEndHandle,new VoiceEventArgs(text,null,null)));
			}
		}

		private void QTTSFirstEnd(AudioClip clip,byte[] wavByte,int EndTime)
		{
			QTTSTime = EndTime;
			if (gameObject.activeInHierarchy) 
			{
				// The public synthesis handlers receive arguments whose Text, Clip and Data are
				// all null. Listeners should read QTTSTime or other fields instead.
				StartCoroutine (IterateWithFSM (QTTSFirstEndEventName,QTTSFirstEndHandle,new VoiceEventArgs(null,null,null)));
			}
		}

		private void QTTSClipEnd(AudioClip clip, byte[] wavByte)
		{
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (QTTSClipEndEventName,QTTSClipEndHandle,new VoiceEventArgs(null,null,null)));
			}
		}

		private void QTTSAllEnd(AudioClip clip, byte[] wavByte)
		{
			if (gameObject.activeInHierarchy) 
			{
				StartCoroutine (IterateWithFSM (QTTSAllEndEventName,QTTSAllEndHandle,new VoiceEventArgs(null,null,null)));
			}
		}
		#endregion

		#region QTTS
		/// <summary>
		/// These four methods act on the agent at once. SetPitch and SetVolume do not update the
		/// Pitch and Volume fields, so the next StartSPAI prepares synthesis with the field values
		/// again.
		/// </summary>
		public void Play()
		{
			if (m_VoiceAgent != null)
			{
				m_VoiceAgent.StartPlay ();
			}
		}

		public void Stop()
		{
			if (m_VoiceAgent != null) 
			{
				m_VoiceAgent.StopPlay ();
			}
		}

		public void SetPitch(int pitch)
		{
			if (m_VoiceAgent != null) 
			{
				m_VoiceAgent.SetPitch (pitch);
			}
		}

		public void SetVolume(int Volume)
		{
			if (m_VoiceAgent != null) 
			{
				m_VoiceAgent.SetVolume (Volume);
			}
		}

		#endregion

		#region Utility
		/// <summary>
		/// The message goes to Target right away, then `yield return 0` waits one frame before the
		/// next stage's handler runs. This gives Target's receiving method a frame before the
		/// pipeline moves on. The handler still runs after an error log for a null Target or empty
		/// name.
		/// </summary>
		private IEnumerator IterateWithFSM(string eventName,EventHandler<VoiceEventArgs> SPHandle,VoiceEventArgs e)
		{
			if (!string.IsNullOrEmpty (eventName) && Target != null) 
			{
				try
				{
					// Unity's SendMessage defaults to RequireReceiver, so it logs an error if no
					// component on Target has a method named MethodName.
					Target.SendMessage (MethodName, eventName);
				}
				catch (Exception)
				{
					throw;
				}
			}
			else 
			{
				Debug.LogError ("[Unity] No GameObject on it , please check it");
			}
			yield return 0;
			if (SPHandle != null) 
			{
				SPHandle (this, e);
			}
		}
		#endregion
	}

	/// <summary>
	/// Read-only carrier for stage results. In this class only Text is ever filled; Clip and Data
	/// are always passed as null.
	/// </summary>
	public class VoiceEventArgs : EventArgs
	{
		public VoiceEventArgs
		(
			string text,AudioClip clip,byte[] data
		)
		{
			Text = text;
			Clip = clip;
			Data = data;
		}

		public AudioClip Clip
		{ get;
			private set;
		}

		public string Text
		{ get;
			private set;
		}

		public byte[] Data
		{ get;
			private set;
		}
	}
}
