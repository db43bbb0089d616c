using UnityEngine;

namespace ZenbeRio
{
    /// <summary>
    /// TCP link for a bundle's NetworkTCP. Each received text goes to ReceivedString, then
    /// ReceivingHandler gets HandlingMethodName with HandlingMethodParam as a message.
    /// </summary>
    public interface ITCP
    {
        string IP { get; set; }
        int PortNumber { get; set; }
        int SendTimeout { get; set; }
        int ReceiveTimeout { get; set; }
        Transform ReceivingHandler { get; set; }
        string HandlingMethodName { get; set; }
        string HandlingMethodParam { get; set; }

        bool IsActive { get; }
        string ReceivedString { get; }

        void StartListeningImpl();
        void StartConnectImpl();
        void SendMsgImpl(string msg);
        void DisconnectImpl();
    }
}
