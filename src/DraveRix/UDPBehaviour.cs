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
			
			m_Status = SocketState.Receiving;
			
			// An empty IP listens on all interfaces.
			m_EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Any : IPAddress.Parse(IP), PortNumber);
			m_Client = new UdpClient(m_EP);
			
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
			// The endpoint is passed by ref, so state.EP is replaced with the sender's address.
			byte[] bytes = state.Client.EndReceive(ar, ref state.EP);
			
			string str = Encoding.ASCII.GetString(bytes);
			
			UnityInvoker.Invoke(data => {
				ReceivedString = data as string;
				ReceivingHandler.SendMessage(HandlingMethodName, HandlingMethodParam);
			}, str);
			
			// Chains the next receive; ListenMsg stops the loop once the state is no longer
			// Receiving.
			ListenMsg();
		}
		
		public void ConnectImpl ()
		{
			if (m_Status != SocketState.Idle)
			{
				return;
			}
			
			m_Status = SocketState.Sending;
			
			// An empty IP sends to the broadcast address.
			m_EP = new IPEndPoint(string.IsNullOrEmpty(IP) ? IPAddress.Broadcast : IPAddress.Parse(IP), PortNumber);
			m_Client = new UdpClient();
			m_Client.Connect(m_EP);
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
			m_Client.EndSend(ar);
		}
		
		public void DisconnectImpl ()
		{
			if (m_Client != null)
			{
				m_Client.Close();
				m_Client = null;
			}
			
			m_Status = SocketState.Idle;
		}
		
		void OnDestroy()
		{
			DisconnectImpl();
		}
	}
}
