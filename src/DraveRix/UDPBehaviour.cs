using BradaLia;
using ZenbeRio;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace DraveRix
{
	public class UDPBehaviour : MonoBehaviour, IUDP
	{
		public string IP { get; set; }
		public int PortNumber { get; set; }
		
		public Transform ReceivingHandler { get; set; }
		public string HandlingMethodName { get; set; }
		public string HandlingMethodParam { get; set; }
		
		private class UDPState
		{
			public IPEndPoint EP;
			public UdpClient Client;
		}
		
		private UdpClient m_Client = null;
		private IPEndPoint m_EP = null;
		
		public string ReceivedString { get; private set; }
		
		private enum SocketState
		{
			Idle = 0,
			Sending = 1,
			Receiving = 2
		};
		private SocketState m_Status;
		
		void Awake()
		{
			UnityInvoker.CreateInvokerInstance();
		}
		
		public void StartListeningImpl ()
		{
			if (m_Status != SocketState.Idle)
			{
				return;
			}
			
			// An empty IP listens on all interfaces. A bad IP or a port in use throws, and the link
			// stays Idle.
			m_EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Any : IPAddress.Parse(IP), PortNumber);
			m_Client = new UdpClient(m_EP);
			
			m_Status = SocketState.Receiving;
			
			ListenMsg();
		}
		
		void ListenMsg ()
		{
			if (m_Status != SocketState.Receiving)
			{
				return;
			}
			UDPState state = new UDPState() { EP = m_EP, Client = m_Client };
			m_Client.BeginReceive(Utils.LoggedCallback(ReceivedMsgCallback), state);
		}
		
		private void ReceivedMsgCallback (IAsyncResult ar)
		{
			UDPState state = (UDPState)ar.AsyncState;
			// DisconnectImpl has closed this client: its pending receive ends here.
			if (state.Client != m_Client)
			{
				return;
			}
			// The endpoint is passed by ref, so state.EP is replaced with the sender's address.
			byte[] bytes = state.Client.EndReceive(ar, ref state.EP);
			
			string str = Encoding.ASCII.GetString(bytes);
			
			UnityInvoker.Invoke(data => {
				ReceivedString = data as string;
				// Chains the next receive on the main thread, as DisconnectImpl runs there; a client
				// closed meanwhile gets none, and ListenMsg stops once the state is no longer Receiving.
				if (state.Client == m_Client)
				{
					ListenMsg();
				}
				ReceivingHandler.SendMessage(HandlingMethodName, HandlingMethodParam);
			}, str);
		}
		
		public void ConnectImpl ()
		{
			if (m_Status != SocketState.Idle)
			{
				return;
			}
			
			// An empty IP sends to the broadcast address. A bad IP throws, and the link stays Idle.
			m_EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Broadcast : IPAddress.Parse(IP), PortNumber);
			m_Client = new UdpClient();
			m_Client.Connect(m_EP);
			
			m_Status = SocketState.Sending;
		}
		
		public void SendMsgImpl (string msg)
		{
			if (m_Status != SocketState.Sending)
			{
				return;
			}
			UDPState state = new UDPState() { EP = m_EP, Client = m_Client };
			byte[] bytes = Encoding.ASCII.GetBytes(msg);
			m_Client.BeginSend(bytes, bytes.Length, Utils.LoggedCallback(SendMsgCallback), state);
		}
		
		void SendMsgCallback (IAsyncResult ar)
		{
			UDPState state = (UDPState)ar.AsyncState;
			state.Client.EndSend(ar);
		}
		
		public void DisconnectImpl ()
		{
			// The field is cleared before the client closes, so the receive that the close ends
			// sees that its client is no longer the link's.
			if (m_Client != null)
			{
				UdpClient client = m_Client;
				m_Client = null;
				client.Close();
			}
			
			m_Status = SocketState.Idle;
		}
		
		void OnDestroy()
		{
			DisconnectImpl();
		}
	}
}
