using UnityEngine;

namespace ZenbeRio
{
    /// <summary>
    /// UDP link for a bundle's NetworkUDP. Each received text goes to ReceivedString, then
    /// ReceivingHandler gets HandlingMethodName with HandlingMethodParam as a message.
    /// </summary>
    public interface IUDP
    {
        string IP { get; set; }
        int PortNumber { get; set; }
        Transform ReceivingHandler { get; set; }
        string HandlingMethodName { get; set; }
        string HandlingMethodParam { get; set; }

        string ReceivedString { get; }

        void StartListeningImpl();
        void ConnectImpl();
        void SendMsgImpl(string msg);
        void DisconnectImpl();
    }
}
