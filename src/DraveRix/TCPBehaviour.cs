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
			
			// An empty IP listens on all interfaces; a non-empty one must parse or this throws, and
			// the link stays Idle.
			IPEndPoint EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Any : IPAddress.Parse(IP), PortNumber);
			m_Listener = new TcpListener(EP);
			m_Listener.Start();
			
			m_Status = SocketState.Listening;
			
			m_Listener.BeginAcceptTcpClient(Utils.LoggedCallback(AcceptClientCallback), m_Listener);
		}
		
		private void AcceptClientCallback (IAsyncResult ar)
		{
			// Only one client is accepted; no further accept is started.
			TcpListener listener = ar.AsyncState as TcpListener;
			// DisconnectImpl has stopped this listener: its pending accept ends here.
			if (listener != m_Listener)
			{
				return;
			}
			m_Client = listener.EndAcceptTcpClient(ar);
			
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
			
			// An IP that does not parse throws here, and the link stays Idle.
			IPAddress address = IPAddress.Parse(IP);
			m_Status = SocketState.Connecting;
			
			// Kept in m_Client at once, so DisconnectImpl closes a connect still under way.
			m_Client = new TcpClient();
			m_Client.BeginConnect(address, PortNumber, Utils.LoggedCallback(ConnectCallback), m_Client);
		}
		
		private void ConnectCallback (IAsyncResult ar)
		{
			TcpClient client = ar.AsyncState as TcpClient;
			// DisconnectImpl has closed this client: its connect ends here.
			if (client != m_Client)
			{
				return;
			}
			try
			{
				client.EndConnect(ar);
			}
			catch (SocketException)
			{
				// Refused or timed out: back to Idle, so a listen or connect can start again.
				client.Close();
				m_Status = SocketState.Idle;
				throw;
			}
			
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
			m_Stream.BeginRead(m_Buffer, 0, m_Buffer.Length, Utils.LoggedCallback(ReceiveMsgCallback), m_Stream);
		}
		
		void ReceiveMsgCallback (IAsyncResult ar)
		{
			// Each read delivers whatever bytes arrived, up to 1024, so one message can be split
			// or merged with another.
			NetworkStream stream = ar.AsyncState as NetworkStream;
			// DisconnectImpl has closed this stream: its pending read ends here.
			if (stream != m_Stream)
			{
				return;
			}
			int l = stream.EndRead(ar);
			// 0 bytes: the peer has closed the link, so reading stops.
			if (l == 0)
			{
				return;
			}
			string mstr = Encoding.ASCII.GetString(m_Buffer, 0, l);
			UnityInvoker.Invoke(data => {
				ReceivedString = data as string;
				
				ReceivingHandler.SendMessage(HandlingMethodName, HandlingMethodParam);
				
				// Reads on only while this stream is still the link's, not after DisconnectImpl.
				if (stream == m_Stream && m_Client.Connected)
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
			m_Stream.BeginWrite(bytes, 0, bytes.Length, Utils.LoggedCallback(SendMsgCallback), m_Stream);
		}
		
		void SendMsgCallback (IAsyncResult ar)
		{
			(ar.AsyncState as NetworkStream).EndWrite(ar);
		}
		
		public void DisconnectImpl ()
		{
			// Each field is cleared before its socket closes, so the callback that the close ends
			// sees that its socket is no longer the link's.
			if (m_Stream != null)
			{
				NetworkStream stream = m_Stream;
				m_Stream = null;
				stream.Close();
			}
			
			if (m_Client != null)
			{
				TcpClient client = m_Client;
				m_Client = null;
				client.Close();
			}
			
			if (m_Listener != null)
			{
				TcpListener listener = m_Listener;
				m_Listener = null;
				listener.Stop();
			}
			
			m_Status = SocketState.Idle;
		}
		
		void OnDestroy()
		{
			DisconnectImpl();
		}
	}
}
