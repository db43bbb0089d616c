/*
 * Serializable front for a ZenbeRio.IHTTP backend. The receiving transform, method name and method
 * parameter live in local fields so they can be saved and restored. Each setter pushes its value
 * on to the backend, and Init pushes all three again, so values restored by ReadFields before Init
 * still reach it. A request runs as CreateRequest, then AddField, then Send; IsSending and
 * ResponseContent report the progress and result. Every call is ignored until Init has run.
 */
using UnityEngine;

namespace WelsaBex{
    public class NetworkHTTP : VeldeTorSerializeBaseV2
    {
        private static readonly string Receiving_Handler_Save_Key = "ReceivingHandler";
        private static readonly string Handling_Method_Name_Save_Key = "HandlingMethodName";
        private static readonly string Handling_Method_Param_Save_Key = "HandlingMethodParam";

        /// <summary>
        /// The local field is always updated, even without a backend, so the value survives into
        /// SaveFields.
        /// </summary>
        public Transform ReceivingHandler { get { return m_ReceivingHandler; } set { m_ReceivingHandler = value; if (m_HTTP != null) { m_HTTP.ReceivingHandler = value; } } }
        public string HandlingMethodName { get { return m_HandlingMethodName; } set { m_HandlingMethodName = value; if (m_HTTP != null) { m_HTTP.HandlingMethodName = value; } } }
        public string HandlingMethodParam { get { return m_HandlingMethodParam; } set { m_HandlingMethodParam = value; if (m_HTTP != null) { m_HTTP.HandlingMethodParam = value; } } }

        public string ResponseContent { get { return m_HTTP == null ? null : m_HTTP.ResponseContent; } }

        public bool IsSending { get { return m_HTTP == null ? false : m_HTTP.IsSending; } }

        private Transform m_ReceivingHandler;
        private string m_HandlingMethodName;
        private string m_HandlingMethodParam;

        private ZenbeRio.IHTTP m_HTTP;

        public override void SaveFields()
        {
            base.SaveFields();

            // The handler is saved as a component reference, the two names as plain strings.
            AddSerializeComponent(Receiving_Handler_Save_Key, m_ReceivingHandler);

            AddSerializeVariable(Handling_Method_Name_Save_Key, m_HandlingMethodName);
            AddSerializeVariable(Handling_Method_Param_Save_Key, m_HandlingMethodParam);
        }

        public override void ReadFields()
        {
            base.ReadFields();

            m_ReceivingHandler = GetSerializeComponent(Receiving_Handler_Save_Key) as Transform;

            m_HandlingMethodName = GetSerializeVariable(Handling_Method_Name_Save_Key);
            m_HandlingMethodParam = GetSerializeVariable(Handling_Method_Param_Save_Key);
        }

        public void CreateRequest()
        {
            if (m_HTTP == null) { return; }
            m_HTTP.CreateRequestImpl();
        }

        public void AddField(string fieldNameAndContent)
        {
            if (m_HTTP == null) { return; }
            m_HTTP.AddFieldImpl(fieldNameAndContent);
        }

        public void Send(string url)
        {
            if (m_HTTP == null) { return; }
            m_HTTP.SendImpl(url);
        }

        /// <summary>
        /// http must be non-null, since the three stored settings are assigned through it at once.
        /// </summary>
        public void Init(ZenbeRio.IHTTP http)
        {
            m_HTTP = http;
            m_HTTP.ReceivingHandler = m_ReceivingHandler;
            m_HTTP.HandlingMethodName = m_HandlingMethodName;
            m_HTTP.HandlingMethodParam = m_HandlingMethodParam;
        }
    }
}
