/*
 * Opens one socket to the services port, passes each received packet to the handlers attached to
 * OnHandlePacket, and tracks login state through a UserManager. Each packet starts with an int
 * handling ID, which is read before the handlers get the packet. A read or handler exception
 * disconnects the socket, and so does a packet that arrives with no handler attached. LoggedIn
 * becomes true only when the UserManager reports a login with identifier 0. It is cleared on every
 * disconnect, which also ends the UserManager's sync operations before subscribers are told.
 */
using System;
using System.Net;
using LorriVio;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;

namespace SolvoTra.Network.Services
{
	internal class KeepAliveNetSupport : ModuleOwner
	{
		private MSocket m_Socket;
		private bool m_LoggedIn = false;
		
		/// <summary>
		/// Built in the constructor with this instance as its owner; its login and error events
		/// feed LoggedIn and OnError.
		/// </summary>
		private UserManager m_AuthenticationModule = null;

		public delegate void KAnsAction(KeepAliveNetSupport sender);
		public delegate void KAnsDisconnection(KeepAliveNetSupport sender, string Reason);
		public delegate void KAnsExplainedAction(KeepAliveNetSupport sender, string Message);

		private KAnsAction m_Connected = null;
		private KAnsDisconnection m_Disconnected = null;
		private KAnsExplainedAction m_Error = null;
		/// <summary>
		/// Multicast list of packet handlers; each one attached receives every packet, after the
		/// handling ID has been read.
		/// </summary>
		private GenericModule.HandlePacketDelegate m_HandlePacket = null;

		public KeepAliveNetSupport()
		{
			m_Socket = new MSocket();
			m_Socket.OnConnected += new LorriVio.MSocket.SocketActionDlg(m_Socket_OnConnected);
			m_Socket.OnDisconnected += new LorriVio.MSocket.SocketDisconnectionDlg(m_Socket_OnDisconnected);
			m_Socket.OnError += new LorriVio.MSocket.ErrorDlg(m_Socket_OnError);
			m_Socket.OnReceived += new LorriVio.MSocket.ReceivedEventDlg(m_Socket_OnReceived);
			m_Socket.OnSent += new LorriVio.MSocket.SentEventDlg(m_Socket_OnSent);

			/// Authentication Module
			this.m_AuthenticationModule = new UserManager(this);
			this.m_AuthenticationModule.OnLoggedIn += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleUserInfoAction(this.m_AuthenticationModule_OnLoggedIn);
			this.m_AuthenticationModule.OnError += new GenericModule.GenericModuleError(this.Modules_OnError);
			/// Authentication Module End
			
		}

		public bool IsConnected{get{return this.m_Socket.IsConnected;}}
		public bool LoggedIn{get{return this.m_LoggedIn;}}
		internal MSocket Socket{get{return this.m_Socket;}}
	
		public UserManager AuthMod{get{return this.m_AuthenticationModule;}}

		public event KAnsAction OnConnected{add{this.m_Connected = (KAnsAction)Delegate.Combine(this.m_Connected, value);}remove{this.m_Connected = (KAnsAction)Delegate.Remove(this.m_Connected, value);}}
		public event KAnsDisconnection OnDisconnected{add{this.m_Disconnected = (KAnsDisconnection)Delegate.Combine(this.m_Disconnected, value);}remove { this.m_Disconnected = (KAnsDisconnection)Delegate.Remove(this.m_Disconnected, value); }}
		public event KAnsExplainedAction OnError{add{this.m_Error = (KAnsExplainedAction)Delegate.Combine(this.m_Error, value);}remove { this.m_Error = (KAnsExplainedAction)Delegate.Remove(this.m_Error, value); }}
		
		protected void Connected(){if(m_Connected != null)this.m_Connected(this);}	
		protected void Disconnected(string Reason)
		{
			// Cleared before subscribers run, so a disconnect handler already reads LoggedIn as
			// false.
			this.m_LoggedIn = false;
			this.m_AuthenticationModule.EndSyncOperations();
			if(m_Disconnected != null) m_Disconnected(this, Reason);
		}
		
		protected void Error(string Error){if (this.m_Error != null) m_Error(this, Error);}
		private void m_Socket_OnConnected(MSocket sender){Connected();}
		private void m_Socket_OnDisconnected(MSocket sender, string Reason){Disconnected(Reason);}
		private void m_Socket_OnError(MSocket sender, string err){Error(err);}
		private void m_Socket_OnReceived(MSocket sender, MPacket packet){HandlePacket(sender, packet);}
		private void m_Socket_OnSent(MSocket sender, int sentbytes){}
		
		protected void HandlePacket(MSocket socket, MPacket packet)
		{
			if (this.m_HandlePacket != null)
			{
				// Any exception, from reading the ID or from a handler, ends the connection with
				// the exception message as the reason.
				try
				{
					// The first int in the packet selects the handling; the handlers read the rest
					// of the packet after it.
					int HandlingID = (int)packet.Read(typeof(int));
					this.m_HandlePacket(socket, packet, HandlingID);
				}
				catch(Exception ex) {socket.Disconnect(ex.Message);}
			}
			else socket.Disconnect("No packet handler");
		}
		
		#region Connection Related Methods
		
		/// <summary>
		/// Dns.GetHostEntry throws when the name cannot be resolved. Only the first resolved
		/// address is tried.
		/// </summary>
		public void Connect(string server)
		{
			System.Net.IPHostEntry l_Host;
			l_Host = System.Net.Dns.GetHostEntry(server);
			this.m_Socket.Connect(l_Host.AddressList[0], SolvoTra.Protocol.Protocol.DefaultServicesPort);
		}

		public void Disconnect(string Reason){this.m_Socket.Disconnect(Reason);}
		
		/// <summary>
		/// Only disconnects; the socket and module handlers stay attached.
		/// </summary>
		public void Dispose(){if(m_Socket != null) m_Socket.Disconnect("Socket Disposed");}
		
		/// <summary>
		/// Writes the identifier as a ulong; ReadIdentifier reads one back, so both sides must use
		/// the same position in the packet.
		/// </summary>
		public void AddIdentifier(MPacket packet, ulong Identifier){packet.Write(Identifier);}
	
		public ulong ReadIdentifier(MPacket packet){return packet.ReadUlong();}
		public void SendPacket(MPacket packet){m_Socket.SendPacket(packet);}
		#endregion
		#region Modules Related Methods

		public event GenericModule.HandlePacketDelegate OnHandlePacket
		{
			add {this.m_HandlePacket = (GenericModule.HandlePacketDelegate) Delegate.Combine(this.m_HandlePacket, value);}
			remove {this.m_HandlePacket = (GenericModule.HandlePacketDelegate) Delegate.Remove(this.m_HandlePacket, value);}
		}
		
		public GenericModule.PacketHandlerType GetPacketHandlerType(ulong Identifier)
		{
			// Identifier 0 maps to Service and any other value to User; for example, 0 gives
			// Service and 7 gives User.
			if(Identifier == 0)
				return GenericModule.PacketHandlerType.Service;
			else
				return GenericModule.PacketHandlerType.User;
		}

		private void Modules_OnError(SolvoTra.Network.Modules.GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			// The text always names the authentication module, whichever module is the sender.
			this.Error("Authentication Module - Identifier: " + Identifier + " , Error: " + ErrorMessage);
		}
	
		private void m_AuthenticationModule_OnLoggedIn(SolvoTra.Network.Modules.UserManager sender, ulong Identifier, UserInfo userinfo)
		{
			// Only a login with identifier 0 marks this connection as logged in; logins with other
			// identifiers leave the flag unchanged.
			if(Identifier == 0)
				this.m_LoggedIn = true;
		}
		
		#endregion 
		/// The idea is to check whether the sent Online user ID equals the current
		/// logged in user Online User ID in order to determine if the user is already logged in.
		/// THIS FUNCTION SHOULD ALWAYS RETURN FALSE AS THIS IMPLEMENTATION
		/// IS NOT SUPPORTED BY THIS CLASS!!!
		public bool IsMe(ulong OnlineUserID)
		{
			return false;
		}
	}
}
