using UnityEngine;

namespace ZenbeRio
{
    /// <summary>
    /// HTTP form requests for a bundle's NetworkHTTP. When a reply (or a failure) comes in,
    /// ReceivingHandler gets HandlingMethodName with HandlingMethodParam as a message.
    /// </summary>
    public interface IHTTP
    {
        Transform ReceivingHandler { get; set; }
        string HandlingMethodName { get; set; }
        string HandlingMethodParam { get; set; }

        string ResponseContent { get; }
        bool IsSending { get; }

        void CreateRequestImpl();
        /// <summary>
        /// Adds one form field written "name=value".
        /// </summary>
        void AddFieldImpl(string fieldNameAndContent);
        void SendImpl(string url);
    }
}
