using BradaLia;
using ZenbeRio;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace DraveRix
{
	public class TCPBehaviour : MonoBehaviour, ITCP
	{
		public string IP { get; set; }
		public int PortNumber { get; set; }
		public int SendTimeout { get; set; }
		public int ReceiveTimeout { get; set; }
		
		public Transform ReceivingHandler { get; set; }
		public string HandlingMethodName { get; set; }
		public string HandlingMethodParam { get; set; }
		
		public bool IsActive {
			get {
				return m_Status == SocketState.Active;
			}
		}
		
		private TcpListener m_Listener = null;
		private TcpClient m_Client = null;
		private NetworkStream m_Stream = null;
		
		public string ReceivedString { get; private set; }
		
		private byte[] m_Buffer = new byte[1024];
		
		private enum SocketState
		{
			Idle = 0,
			Listening = 1,
			Connecting = 2,
			Active = 3
		};
		private SocketState m_Status;
		
		void Awake()
		{
			UnityInvoker.CreateInvokerInstance();
		}
		
		public void StartListeningImpl ()
		{
			// Only one listen or connect can be started from Idle; DisconnectImpl returns to Idle.
			if (m_Status != SocketState.Idle)
			{
				return;
			}
			
			m_Status = SocketState.Listening;
			
			// An empty IP listens on all interfaces; a non-empty one must parse or this throws.
			IPEndPoint EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Any : IPAddress.Parse(IP), PortNumber);
			m_Listener = new TcpListener(EP);
			m_Listener.Start();
			
			m_Listener.BeginAcceptTcpClient(Utils.LoggedCallback(AcceptClientCallback), m_Listener);
		}
		
		private void AcceptClientCallback (IAsyncResult ar)
		{
			// Only one client is accepted; no further accept is started.
			m_Client = (ar.AsyncState as TcpListener).EndAcceptTcpClient(ar);
			
			// Zero or negative timeouts keep the socket defaults.
			if (SendTimeout > 0)
			{
				m_Client.SendTimeout = SendTimeout;
			}
			
			if (ReceiveTimeout > 0)
			{
				m_Client.ReceiveTimeout = ReceiveTimeout;
			}
			
			m_Stream = m_Client.GetStream();
			
			m_Status = SocketState.Active;
			
			if (m_Client.Connected)
			{
				ReceiveMsg();
			}
		}
		
		public void StartConnectImpl ()
		{
			// Connecting needs an explicit IP, unlike listening.
			if (m_Status != SocketState.Idle || string.IsNullOrEmpty(IP))
			{
				return;
			}
			
			m_Status = SocketState.Connecting;
			
			TcpClient client = new TcpClient();
			client.BeginConnect(IPAddress.Parse(IP), PortNumber, Utils.LoggedCallback(ConnectCallback), client);
		}
		
		private void ConnectCallback (IAsyncResult ar)
		{
			m_Client = ar.AsyncState as TcpClient;
			m_Client.EndConnect(ar);
			
			if (SendTimeout > 0)
			{
				m_Client.SendTimeout = SendTimeout;
			}
			
			if (ReceiveTimeout > 0)
			{
				m_Client.ReceiveTimeout = ReceiveTimeout;
			}
			
			m_Stream = m_Client.GetStream();
			
			m_Status = SocketState.Active;
			
			if (m_Client.Connected)
			{
				ReceiveMsg();
			}
		}
		
		void ReceiveMsg ()
		{
			m_Stream.BeginRead(m_Buffer, 0, m_Buffer.Length, Utils.LoggedCallback(ReceiveMsgCallback), null);
		}
		
		void ReceiveMsgCallback (IAsyncResult ar)
		{
			// Each read delivers whatever bytes arrived, up to 1024, so one message can be split
			// or merged with another.
			int l = m_Stream.EndRead(ar);
			// 0 bytes: the peer has closed the link, so reading stops.
			if (l == 0)
			{
				return;
			}
			string mstr = Encoding.ASCII.GetString(m_Buffer, 0, l);
			UnityInvoker.Invoke(data => {
				ReceivedString = data as string;
				
				ReceivingHandler.SendMessage(HandlingMethodName, HandlingMethodParam);
				
				if (m_Client.Connected)
				{
					ReceiveMsg();
				}
			}, mstr);
		}
		
		public void SendMsgImpl (string msg)
		{
			if (m_Status != SocketState.Active)
			{
				return;
			}
			byte[] bytes = Encoding.ASCII.GetBytes(msg);
			m_Stream.BeginWrite(bytes, 0, bytes.Length, Utils.LoggedCallback(SendMsgCallback), msg);
		}
		
		void SendMsgCallback (IAsyncResult ar)
		{
			m_Stream.EndWrite(ar);
		}
		
		public void DisconnectImpl ()
		{
			if (m_Stream != null)
			{
				m_Stream.Close();
				m_Stream = null;
			}
			
			if (m_Client != null)
			{
				m_Client.Close();
				m_Client = null;
			}
			
			if (m_Listener != null)
			{
				m_Listener.Stop();
				m_Listener = null;
			}
			
			m_Status = SocketState.Idle;
		}
		
		void OnDestroy()
		{
			DisconnectImpl();
		}
	}
}
