/*
 * Wraps a TCP endpoint implementation behind serializable settings. The address, port, send and
 * receive timeouts, a receiving Transform and a handling method name and parameter live in fields
 * that SaveFields and ReadFields persist under fixed keys. Init gives an ITCP object the cached
 * values, and from then on each property setter writes both the field and the implementation.
 * Until Init runs, the connection methods return without acting, IsActive reports false and
 * ReceivedString is null. ReadFields assigns only the fields, so Init has to follow it for loaded
 * settings to reach the implementation.
 */
using System.Net.Sockets;
using UnityEngine;
using ZenbeRio;

//该命名空间中的内容均为可序列化的组件

namespace WelsaBex
{
    public class NetworkTCP : VeldeTorSerializeBaseV2
    {
        /// <summary>
        /// SaveFields stores each setting under one of these keys and ReadFields looks it up by the
        /// same key, so changing a key stops earlier saved data from being read back.
        /// </summary>
        private static readonly string IP_Save_Key = "IP";
        private static readonly string Port_Save_Key = "Port";
        private static readonly string Send_Timeout_Save_Key = "SendTimeout";
        private static readonly string Receive_Timeout_Save_Key = "ReceiveTimeout";
        private static readonly string Receiving_Handler_Save_Key = "ReceivingHandler";
        private static readonly string Handling_Method_Name_Save_Key = "HandlingMethodName";
        private static readonly string Handling_Method_Param_Save_Key = "HandlingMethodParam";

        /// <summary>
        /// Cached settings that exist without an implementation attached; Init copies them into
        /// one.
        /// </summary>
        private string m_IP;
        private int m_Port;
        private int m_SendTimeout;
        private int m_ReceiveTimeout;
        private Transform m_ReceivingHandler;
        private string m_HandlingMethodName;
        private string m_HandlingMethodParam;
        /// <summary>
        /// Set only by Init and null until then, which every forwarding member checks.
        /// </summary>
        private ITCP m_TCP;

        /// <summary>
        /// Every setting property follows this pattern: the field is always updated, and so is the
        /// implementation once one is attached. A value set before Init is therefore still applied
        /// when Init copies the fields.
        /// </summary>
        public string IP
        {
            set
            {
                m_IP = value;

                if (m_TCP != null)
                {
                    m_TCP.IP = value;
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

                if (m_TCP != null)
                {
                    m_TCP.PortNumber = value;
                }
            }

            get
            {
                return m_Port;
            }
        }

        public int SendTimeout
        {
            set
            {
                m_SendTimeout = value;

                if (m_TCP != null)
                {
                    m_TCP.SendTimeout = value;
                }
            }

            get
            {
                return m_SendTimeout;
            }
        }

        public int ReceiveTimeout
        {
            set
            {
                m_ReceiveTimeout = value;

                if (m_TCP != null)
                {
                    m_TCP.ReceiveTimeout = value;
                }
            }

            get
            {
                return m_ReceiveTimeout;
            }
        }

        public Transform ReceivingHandler
        {
            set
            {
                m_ReceivingHandler = value;

                if (m_TCP != null)
                {
                    m_TCP.ReceivingHandler = value;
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

                if (m_TCP != null)
                {
                    m_TCP.HandlingMethodName = value;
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

                if (m_TCP != null)
                {
                    m_TCP.HandlingMethodParam = value;
                }
            }

            get
            {
                return m_HandlingMethodParam;
            }
        }

        /// <summary>
        /// Returns false rather than throwing while no implementation is attached.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (m_TCP == null)
                {
                    return false;
                }

                return m_TCP.IsActive;
            }
        }

        /// <summary>
        /// Null before Init; otherwise whatever the implementation currently holds.
        /// </summary>
        public string ReceivedString
        {
            get
            {
                if (m_TCP == null)
                {
                    return null;
                }

                return m_TCP.ReceivedString;
            }
        }

        /// <summary>
        /// The base runs first, then each setting is recorded under its key. The handler goes
        /// through AddSerializeComponent because it is a component rather than a plain value.
        /// </summary>
        public override void SaveFields()
        {
            base.SaveFields();

            AddSerializeVariable(IP_Save_Key, m_IP);
            AddSerializeVariable(Port_Save_Key, m_Port);
            AddSerializeVariable(Send_Timeout_Save_Key, m_SendTimeout);
            AddSerializeVariable(Receive_Timeout_Save_Key, m_ReceiveTimeout);
            AddSerializeComponent(Receiving_Handler_Save_Key, m_ReceivingHandler);
            AddSerializeVariable(Handling_Method_Name_Save_Key, m_HandlingMethodName);
            AddSerializeVariable(Handling_Method_Param_Save_Key, m_HandlingMethodParam);
        }

        /// <summary>
        /// Loads the settings into the fields only, not through the properties, so an
        /// implementation that is already attached keeps its old values until Init runs again.
        /// </summary>
        public override void ReadFields()
        {
            base.ReadFields();

            m_IP = GetSerializeVariable(IP_Save_Key);
            // int.Parse throws if the stored text is not a whole number, which stops the read and
            // leaves the fields after this one unchanged.
            m_Port = int.Parse(GetSerializeVariable(Port_Save_Key));
            m_SendTimeout = int.Parse(GetSerializeVariable(Send_Timeout_Save_Key));
            m_ReceiveTimeout = int.Parse(GetSerializeVariable(Receive_Timeout_Save_Key));
            // The as cast yields null when the stored component is not a Transform, leaving no
            // handler instead of throwing.
            m_ReceivingHandler = GetSerializeComponent(Receiving_Handler_Save_Key) as Transform;
            m_HandlingMethodName = GetSerializeVariable(Handling_Method_Name_Save_Key);
            m_HandlingMethodParam = GetSerializeVariable(Handling_Method_Param_Save_Key);
        }

        /// <summary>
        /// This method and StartConnect, SendMsg and Disconnect all do nothing before Init, so
        /// early calls are dropped, not queued.
        /// </summary>
        public void StartListening()
        {
            if (m_TCP == null)
            {
                return;
            }

            m_TCP.StartListeningImpl();
        }

        public void StartConnect()
        {
            if (m_TCP == null)
            {
                return;
            }

            m_TCP.StartConnectImpl();
        }

        public void SendMsg(string msg)
        {
            if (m_TCP == null)
            {
                return;
            }

            m_TCP.SendMsgImpl(msg);
        }

        public void Disconnect()
        {
            if (m_TCP == null)
            {
                return;
            }

            m_TCP.DisconnectImpl();
        }

        /// <summary>
        /// Attaches the implementation and pushes every cached setting into it, so values set
        /// earlier or loaded by ReadFields take effect. A null argument throws at the first
        /// assignment. Calling Init again swaps in a new implementation with the same settings.
        /// </summary>
        public void Init(ITCP tcp)
        {
            m_TCP = tcp;
            m_TCP.IP = m_IP;
            m_TCP.PortNumber = m_Port;
            m_TCP.SendTimeout = m_SendTimeout;
            m_TCP.ReceiveTimeout = m_ReceiveTimeout;
            m_TCP.ReceivingHandler = m_ReceivingHandler;
            m_TCP.HandlingMethodName = m_HandlingMethodName;
            m_TCP.HandlingMethodParam = m_HandlingMethodParam;
        }
    }
}
