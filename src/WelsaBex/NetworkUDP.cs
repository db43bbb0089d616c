/*
 * Wraps a UDP endpoint implementation behind serializable settings in the same way as the TCP
 * component, but without timeouts or an IsActive flag. The address, port, receiving Transform and
 * handling method name and parameter live in fields that SaveFields and ReadFields persist under
 * fixed keys. Init copies those fields into an IUDP object, and from then on the setters update
 * both sides. Before Init every action returns without effect and ReceivedString is null, and Init
 * must follow ReadFields for loaded values to reach the implementation.
 */
using System.Net.Sockets;
using UnityEngine;
using ZenbeRio;

//该命名空间中的内容均为可序列化的组件

namespace WelsaBex
{
    public class NetworkUDP : VeldeTorSerializeBaseV2
    {
        /// <summary>
        /// These keys pair SaveFields with ReadFields and use the same strings as the TCP
        /// component.
        /// </summary>
        private static readonly string IP_Save_Key = "IP";
        private static readonly string Port_Save_Key = "Port";
        private static readonly string Receiving_Handler_Save_Key = "ReceivingHandler";
        private static readonly string Handling_Method_Name_Save_Key = "HandlingMethodName";
        private static readonly string Handling_Method_Param_Save_Key = "HandlingMethodParam";

        /// <summary>
        /// Null until Init, which every forwarding member checks; the settings below start as null
        /// or zero until they are set or read.
        /// </summary>
        private IUDP m_UDP;
        private string m_IP = null;
        private int m_Port = 0;
        private Transform m_ReceivingHandler = null;
        private string m_HandlingMethodName = null;
        private string m_HandlingMethodParam = null;
         
        /// <summary>
        /// Like every setting property here, the setter keeps the field even with no implementation
        /// attached, and Init later copies it across.
        /// </summary>
        public string IP
        {
            set
            {
                m_IP = value;

                if (m_UDP != null)
                {
                    m_UDP.IP = value;
                }
            }

            get
            {
                return m_IP;
            }
        }

        public int PortNumber
        {
            set
            {
                m_Port = value;

                if (m_UDP != null)
                {
                    m_UDP.PortNumber = value;
                }
            }

            get
            {
                return m_Port;
            }
        }

        public Transform ReceivingHandler
        {
            set
            {
                m_ReceivingHandler = value;

                if (m_UDP != null)
                {
                    m_UDP.ReceivingHandler = value;
                }
            }

            get
            {
                return m_ReceivingHandler;
            }
        }

        public string HandlingMethodName
        {
            set
            {
                m_HandlingMethodName = value;

                if (m_UDP != null)
                {
                    m_UDP.HandlingMethodName = value;
                }
            }

            get
            {
                return m_HandlingMethodName;
            }
        }

        public string HandlingMethodParam
        {
            set
            {
                m_HandlingMethodParam = value;

                if (m_UDP != null)
                {
                    m_UDP.HandlingMethodParam = value;
                }
            }

            get
            {
                return m_HandlingMethodParam;
            }
        }

        /// <summary>
        /// Null before Init; otherwise the implementation's current value.
        /// </summary>
        public string ReceivedString
        {
            get
            {
                if (m_UDP == null)
                {
                    return null;
                }

                return m_UDP.ReceivedString;
            }
        }

        /// <summary>
        /// The base runs first; the handler is saved as a component, and the other settings are
        /// saved as variables.
        /// </summary>
        public override void SaveFields()
        {
            base.SaveFields();

            AddSerializeVariable(IP_Save_Key, m_IP);
            AddSerializeVariable(Port_Save_Key, m_Port);
            AddSerializeComponent(Receiving_Handler_Save_Key, m_ReceivingHandler);
            AddSerializeVariable(Handling_Method_Name_Save_Key, m_HandlingMethodName);
            AddSerializeVariable(Handling_Method_Param_Save_Key, m_HandlingMethodParam);
        }

        /// <summary>
        /// Writes the fields directly, so an attached IUDP is not updated until Init is called
        /// again.
        /// </summary>
        public override void ReadFields()
        {
            base.ReadFields();

            m_IP = GetSerializeVariable(IP_Save_Key);
            // A non-numeric stored port makes int.Parse throw here, before the handler and method
            // settings are read.
            m_Port = int.Parse(GetSerializeVariable(Port_Save_Key));
            // The as cast gives null if the stored component is not a Transform.
            m_ReceivingHandler = GetSerializeComponent(Receiving_Handler_Save_Key) as Transform;
            m_HandlingMethodName = GetSerializeVariable(Handling_Method_Name_Save_Key);
            m_HandlingMethodParam = GetSerializeVariable(Handling_Method_Param_Save_Key);
        }

        public void StartListening()
        {
            if (m_UDP == null)
            {
                return;
            }

            m_UDP.StartListeningImpl();
        }

        /// <summary>
        /// Maps to the implementation's ConnectImpl. Like the other actions, it is skipped without
        /// notice before Init.
        /// </summary>
        public void StartConnect()
        {
            if (m_UDP == null)
            {
                return;
            }

            m_UDP.ConnectImpl();
        }

        public void SendMsg(string msg)
        {
            if (m_UDP == null)
            {
                return;
            }

            m_UDP.SendMsgImpl(msg);
        }

        public void Disconnect()
        {
            if (m_UDP == null)
            {
                return;
            }

            m_UDP.DisconnectImpl();
        }

        /// <summary>
        /// Attaches the implementation and copies every cached setting into it. A null argument
        /// throws at the first assignment.
        /// </summary>
        public void Init(IUDP udp)
        {
            m_UDP = udp;
            m_UDP.IP = m_IP;
            m_UDP.PortNumber = m_Port;
            m_UDP.ReceivingHandler = m_ReceivingHandler;
            m_UDP.HandlingMethodName = m_HandlingMethodName;
            m_UDP.HandlingMethodParam = m_HandlingMethodParam;
        }
    }
}
