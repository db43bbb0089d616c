using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using IFlySDK;

namespace SPVoiceAI
{
    /// <summary>
    /// Question answering over MSC text semantics. QAEndHanle carries the answer in Arg (empty when
    /// the search failed) and in Obj a dictionary of "service", "text" (the question) and
    /// "answer".
    /// </summary>
    public class IFlyQABehaviour : MonoBehaviour
    {
        public EventHandler<TEventArgs> QAEndHanle;

        /// <summary>
        /// 开始问答
        /// </summary>
        /// <param name="type">问答类型（服务名）</param>
        /// <param name="text">问题文本</param>
        public void StartIFlyQA(string type, string text)
        {
            string answer = string.Empty;

            //配置
            string search_params = "nlp_version = 2.0, service = " + type;

            uint dataLen = 0;
            int errorCode = 0;
            IntPtr data_ptr = MSCDLL.MSPSearch(search_params, text, out dataLen, out errorCode);
            if (MSPLOG.Debug("MSPSearch", errorCode) && data_ptr != IntPtr.Zero && dataLen > 0)
            {
                byte[] data = new byte[dataLen];
                Marshal.Copy(data_ptr, data, 0, (int)dataLen);
                answer = Encoding.UTF8.GetString(data);
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["service"] = type;
            dic["text"] = text;
            dic["answer"] = answer;

            if (QAEndHanle != null)
            {
                QAEndHanle(this, new TEventArgs(dic, answer));
            }
        }
    }
}
