using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IFlySDK;

namespace SPVoiceAI
{
	/// <summary>
	/// Synthesizes text to speech one punctuation-delimited segment at a time, each segment in its
	/// own session, reporting the first, middle and last segments through separate handlers.
	/// </summary>
	public class QTTSBehaviour : MonoBehaviour {

		
		/// <summary>
		/// Raised once for the first segment with the segment count as the argument, and also with
		/// "0" and no audio when the input text is empty or holds only delimiters.
		/// </summary>
		public EventHandler<TEventArgs> QTTSFirstEndHandle;
		public EventHandler<TEventArgs> QTTSClipEndHandle;
		public EventHandler<TEventArgs> QTTSAllEndHandle;

		#region 参数数据
		private string m_InputText = string.Empty;
		private string m_speaker = string.Empty;
		private string m_volume = "100";
		private string m_pitch = "60";
		private string m_rdn = "1";
		private string m_speed = "60";
		#endregion
		
		//结果音频数据
		private byte[] m_resultdata;
		//会话ID
		private string m_sessionID;
		//是否完成
		private bool m_isDone = true;
		//分割后的文本
		private List<string> m_InputTextList;
		//自定义线程
		private System.Threading.Thread m_Thread;

		/// <summary>
		/// QTTS参数准备
		/// </summary>
		/// <param name="speaker">发音人</param>
		/// <param name="pitch">语调</param>
		/// <param name="volume">音量</param>
		/// <param name="speed">语速</param>
		public void QTTSPerpare(string speaker, string pitch, string volume, string speed)
		{
			this.m_speaker = speaker;
			this.m_pitch = pitch;
			this.m_volume = volume;
			this.m_speed = speed;
		}

		/// <summary>
		/// 开始QTTS
		/// </summary>
		/// <param name="text"></param>
		public void StartQTTS(string text)
		{
			m_InputText = text;
			StartQTTS();
		}

		/// <summary>
		/// 开始QTTS
		/// </summary>
		private void StartQTTS()
		{
			//看是否有值
			if (string.IsNullOrEmpty(m_InputText))
			{
				//有提示
				QTTSFirstEndHandle(this, new TEventArgs(null, "0"));
				return;
			}

			//如果还没完
			if(!m_isDone)
			{
				//会话终止
				MSCDLL.QTTSSessionEnd(m_sessionID, "normal end");
			}

			//协程关闭（因为只用一个协程）
			StopAllCoroutines();

			//线程关闭（之前的线程里使用的会话已经销毁，防止访问地址错误）
			if(m_Thread != null && m_Thread.IsAlive)
			{
				m_Thread.Abort();
			}

			// Cleared before the coroutine starts so a second call while segments remain ends the
			// still-open session first.
			m_isDone = false;
			m_InputTextList = CorpText(m_InputText);

			//开始协程
			StartCoroutine(IEQTTSStart());
		}

		/// <summary>
		/// 结束QTTSEnd
		/// </summary>
		/// <param name="data"></param>
		private void QTTSEnd(byte[] data)
		{
			QTTSAllEndHandle(this, new TEventArgs(data, string.Empty));
		}

		/// <summary>
		/// QTTS开始
		/// </summary>
		/// <returns></returns>
		private IEnumerator IEQTTSStart()
		{
			int errorCode = 0;

			//配置
			string session_begin_params = "voice_name = " + this.m_speaker + ", " +
			   "text_encoding = UTF8, " +
			   "sample_rate = 16000, " +
			   "speed = " + this.m_speed + ", " +
			   "volume = " + this.m_volume + ", " +
			   "pitch = " + this.m_pitch + ", " +
			   "rdn = " + this.m_rdn;

			// Total segment count, kept so the loop can tell the first and the last segment apart
			// as the list shrinks.
			int time = m_InputTextList.Count;
			// Text of delimiters only has no segment to say: reported as empty text is.
			if (time == 0)
				QTTSFirstEndHandle(this, new TEventArgs(null, "0"));

			//将文本段落依次播放
			while (m_InputTextList.Count > 0)
			{
				//开启会话
				m_sessionID = MSCDLL.QTTSSessionBegin(session_begin_params, out errorCode);
				// On a failed session begin the coroutine reports all done, with no further audio, and
				// stops with m_isDone still false, so the next start ends this session ID.
				if (!MSPLOG.Debug("QTTSSesionBegin", errorCode))
				{
					QTTSEnd(null);
					yield break;
				}

				//根据第一个字符串写入会话缓存
				errorCode = MSCDLL.QTTSTextPut(m_sessionID, m_InputTextList[0], (uint)System.Text.Encoding.UTF8.GetByteCount(m_InputTextList[0]), null);
				if (!MSPLOG.Debug("QTTSTextPut", errorCode))
				{
					QTTSEnd(null);
					yield break;
				}

				//结果数组置空
				byte[] resultdata = new byte[0];

				// Polls the session until the data-end status arrives, appending each chunk to the
				// segment's buffer.
				while (true)
				{
					//音频长度
					uint audio_len = 0;

					//会话状态
					int systh_status = 0;

					//获取会话语音音频
					IntPtr data_ptr = MSCDLL.QTTSAudioGet(m_sessionID, out audio_len, out systh_status, out errorCode);
					
					// A failed poll leaves the loop with whatever audio was gathered so far, and
					// that partial audio is still reported.
					if (!MSPLOG.Debug("QTTSAudioGet", errorCode))
					{
						break;
					}

					//创建一个数据数组
					byte[] data = new byte[audio_len];

					//音频长度不为0 拷贝数据
					if (audio_len > 0)
					{
						System.Runtime.InteropServices.Marshal.Copy(data_ptr, data, 0, (int)audio_len);

						//先将原来的数组缓存一下
						byte[] _resultdata = resultdata;

						// Grows the buffer by exactly the new chunk, so a segment producing n
						// chunks copies its earlier bytes n times.
						resultdata = new byte[data.Length + _resultdata.Length];

						for(int i = 0; i < _resultdata.Length; i++)
						{
							resultdata[i] = _resultdata[i];
						}
						for(int i = 0; i < data.Length; i++)
						{
							resultdata[i + _resultdata.Length] = data[i];
						}
					}

					//如果语音音频状态是MSP_TTS_FLAG_DATA_END  直接退出
					if (systh_status == (int)MSP_TTS_FLAG.MSP_TTS_FLAG_DATA_END)
					{
						break;
					}
					//等待的时间一定要设置合适，否则会出现no data available错误，代码10114
					yield return new WaitForSeconds(0.2f);
				}

				//会话结束
				errorCode = MSCDLL.QTTSSessionEnd(m_sessionID, "end");
				MSPLOG.Debug("QTTSSessionEnd", errorCode);

				//记录音频数据
				m_resultdata = resultdata;

				//如果全部的话段都在这个列表里 则这是第一段话 传参数 给翻译器 开始翻译
				if(m_InputTextList.Count == time)
				{
					QTTSFirstEndHandle(this, new TEventArgs(resultdata, time.ToString()));
					// A single segment is also the last one: all done, with no further audio.
					if (time == 1)
						QTTSEnd(null);
				}
				//如果有两段话以上，且这个列表只有一个了 则调用结束
				else if(time > 1 && m_InputTextList.Count == 1)
				{
					// For time == 2 the second segment lands here, so the clip handler fires only
					// for segments strictly between first and last.
					QTTSEnd(m_resultdata);
				}
				//否则每段话都播放并传参
				else
				{
					QTTSClipEndHandle(this, new TEventArgs(resultdata, string.Empty));
				}

				//移除已使用过的话段
				m_InputTextList.RemoveAt(0);
			}

			// Only reached when every segment was processed; an early yield break leaves it false.
			m_isDone = true;
		}

		/// <summary>
		/// 将文本分割，便于播放
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		List<string> CorpText(string text)
		{
			//如果没有值则返回null
			if (text == null)
				return null;
			
			//新建列表
			List<string> retlist = new List<string>();
			//存储位置列表
			List<int> PosList = new List<int>();

			//找出符号位置并存储
			for (int i = 0; i < text.Length; ++i)
			{
				// IndexOf returns the match position and the loop's ++i then resumes just after
				// it, so every occurrence is collected.
				i = text.IndexOf(",", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("，", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("！", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("!", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("？", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("?", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("。", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf(".", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("、", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("；", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf(";", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}
			for (int i = 0; i < text.Length; ++i)
			{
				i = text.IndexOf("~", i);
				if (i == -1)
				{
					break;
				}
				PosList.Add(i);
			}

			//如果列表个数没有大于0 添加本文本并返回
			if (PosList.Count <= 0)
			{
				retlist.Add(text);
				return retlist;
			}
			
			//列表拍数
			PosList.Sort();

			//末位置
			int endpos = 0;
			
			//将所有的话段均以单个符号作为分割
			for (int j = 0; j < PosList.Count; ++j)
			{
				//开始位置
				int startindex = 0;

				if (j == 0)
				{
					startindex = 0;
				}
				else
				{
					startindex = (PosList[j - 1] + 1);
				}

				//末位置
				int endindex = PosList[j];
				int lth = endindex - startindex;
				//记录末位置
				endpos = endindex;

				//空段不添加
				if (lth < 1)
					continue;
				
				//截取字符串至分割列表
				retlist.Add(text.Substring(startindex, lth));
			}
			
			//如果列表没尽 将剩余部分添加
			if (endpos < text.Length - 1)
			{
				// Example: "ab,cd" has a delimiter at 2, gives "ab" and then the tail "cd".
				// Delimiters themselves are never included.
				retlist.Add(text.Substring(endpos + 1, text.Length - endpos - 1));
			}

			return retlist;
		}

		}
}
