using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Security;
using System.IO;
using IFlySDK;
namespace SPVoiceAI
{
    /// <summary>
    /// Records from the default microphone into a looping 10 s, 16 kHz clip, emitting a slice about
    /// every YieldretTime seconds while recording runs.
    /// </summary>
    public class RecordSoundBehaviour : MonoBehaviour
    {
		//录音音频
		private AudioClip m_clip;

		//录音事件
		public EventHandler<TEventArgs> StartRecordHandle;
		public EventHandler<TEventArgs> DropRecordClipHandle;
		public EventHandler<TEventArgs> RecordingClipEndHandle;

		public EventHandler<TEventArgs> RecordEndHanle;
		public EventHandler<TEventArgs> CallQISREndHanle;

		//录音控制
		private bool m_stopRecord;

		//录音时长
		private int m_recordTime = 10;

		//触发阀值
		public float threshold = 5.0f;
		/// <summary>
		/// Polling interval in seconds, also the length of the trailing slice taken after stopping.
		/// </summary>
		public float YieldretTime = 0.2f;
		

		/// <summary>
		/// 开始录制
		/// </summary>
		public void StartPlay()
		{

			//获取麦克风信息
			if (Microphone.devices != null && Microphone.devices.Length > 0)
			{
				Debug.Log("[Unity] MicrophoneName:" + Microphone.devices[0]);
			}
			else
			{
				Debug.Log("[unity] No Microphone in this platform!");
				return;
			}
			//销毁音频
			if (m_clip != null)
			{
				// The clip from the previous recording is destroyed before a new one replaces it.
				DestroyImmediate(m_clip, true);
			}
			//关闭协程
			StopAllCoroutines();

			string[] strDevice = Microphone.devices;
			if (strDevice == null || strDevice.Length < 0)
			{
				return;
			}

			//开始录音赋值AudioClip类
			m_clip = Microphone.Start(null,true, m_recordTime,16000);

			//触发开始录音
			if(StartRecordHandle != null)
				StartRecordHandle(this, new TEventArgs(null));

			//关闭停止
			m_stopRecord = false;

			//开启协程
			StartCoroutine(Recording());
		}

		/// <summary>
		/// 结束录制
		/// </summary>
		public void EndPlay()
		{
			EndRecord();
		}

		/// <summary>
		/// 录音协程
		/// </summary>
		/// <returns></returns>
		private IEnumerator Recording()
		{
			// Waits until the microphone has actually written samples, so the time offsets begin
			// at real data.
			while(Microphone.GetPosition(null) <= 0) {yield return 0;}

			//记录当前时间
			float	time			= 0;
			float	deltaTime		= Time.time;
			AudioClip clip = null;
			//未关闭录音
			while (!m_stopRecord)
			{
				//循环
				if (time >= m_recordTime)
				{
					// The clip loops every m_recordTime seconds, so the elapsed time wraps to keep
					// slice offsets inside the clip; the part past the end carries over.
					time -= m_recordTime;
					deltaTime = Time.time;
				}

				//我们的空闲时间
				yield return new WaitForSeconds(YieldretTime);

				// deltaTime is reused: first the start timestamp, then the interval just elapsed,
				// then reset to now.
				deltaTime = Time.time - deltaTime;
				time += deltaTime;

				//截取数据
				clip = CropClip(m_clip, time - deltaTime, time);

				deltaTime = Time.time;

				//返回数据振动波动
				if(RecordingClipEndHandle != null)
					RecordingClipEndHandle(this, new TEventArgs(ComputeClipVector(clip)));
				//触发物体移除
				if(DropRecordClipHandle != null)
					DropRecordClipHandle(this, new TEventArgs(clip));
			}

			time += YieldretTime;
			clip = CropClip(m_clip, time - YieldretTime, time);

			yield return new WaitForSeconds(YieldretTime);

			//数据的最后一截清除
			if (DropRecordClipHandle != null)
				DropRecordClipHandle(this, new TEventArgs(clip));
			
			// The end handlers receive audio from 0 to the accumulated time, which after a wrap
			// covers only the current lap.
			clip = CropClip(m_clip, 0, time);

			//返回数据为录音结束数据
			if (RecordEndHanle != null)
				RecordEndHanle(this, new TEventArgs(clip));

			if(CallQISREndHanle != null)
                CallQISREndHanle(this, new TEventArgs(clip));

			//销毁音频
			DestroyImmediate(m_clip, true);
		}

		/// <summary>
		/// 结束录音
		/// </summary>
		private void EndRecord()
		{
			if (Microphone.IsRecording(null))
			{
				Microphone.End(null);
			}

			// Only sets the flag; the coroutine sees it after its current wait and then sends the
			// final slice.
			m_stopRecord = true;
		}

		/// <summary>
		/// 计算切片的向量
		/// </summary>
		/// <param name="clip"></param>
		/// <returns></returns>
		private int[] ComputeClipVector(AudioClip clip)
		{
			//整个录音条的数
			int num = 10;
			int[] vector = new int[num];

			//判断一下这个切片是否为null，为空则返回0
			if(clip == null)
			{
				return vector;
			}

			// Splits the slice into 10 bands, each the mean absolute amplitude scaled by 800;
			// leftover samples beyond 10 × samplesForPer are ignored.
			float[] samples = new float[clip.samples];

			//获取采样
			clip.GetData(samples, 0);

			//切片样本数
			int samplesForPer = clip.samples / num;

			//计算
			for (int i = 0; i < num; ++i)
			{
				int temp = 0;
				for (int j = i * samplesForPer; j < samplesForPer * (i + 1); ++j)
				{
					int st = (int)(Math.Abs(samples[j]) * 800);
					temp += st;
				}
				// A clip shorter than 10 samples makes samplesForPer 0 and this division throws.
				vector[i] = temp / samplesForPer;

			}

			return vector;

		}

		/// <summary>
		/// 剪切有效录音片段
		/// </summary>
		/// <param name="sourceClip"></param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <returns></returns>
		AudioClip CropClip(AudioClip sourceClip, float startTime, float endTime)
		{
			//获取从该音频加载的发声数据。
			float[] inputData = new float[sourceClip.samples];
			sourceClip.GetData(inputData, 0);
			
			//计算开始样本
			int startSample = (int)(sourceClip.frequency * startTime);
			// A nonzero start skips one sample so consecutive slices do not share their boundary
			// sample.
			if(startSample != 0) startSample += 1;
			int endSample = (int)(sourceClip.frequency * endTime);

			float[] VoiceInputData = new float[endSample - startSample];

			//将原先的 InputData 拷贝
			for (int i = startSample; i < endSample; ++i)
			{
				// The source clip loops, so times past its end wrap round to its start.
				VoiceInputData[i - startSample] = inputData[i % inputData.Length];
			}

			// Returns a new clip the caller owns and must destroy.
			AudioClip clip = AudioClip.Create("RecordSound", VoiceInputData.Length, sourceClip.channels, sourceClip.frequency, false, false);
			clip.SetData(VoiceInputData, 0);

			return clip;
		}


    }
}
