/*
 * Holds one socket connection together with a UserManager and a CommunicationManager, plus two
 * lists built from their events. A login with a nonzero identifier adds a per-user record to
 * m_WebClients, and a service-user removal takes it out again by OnlineUserID. A join that the
 * chat module has room data for creates a WebChatRoom; a part removes that room and disposes it.
 * Received packets have their int handling ID read and are then passed to OnHandlePacket handlers,
 * and any failure disconnects. A login with identifier 0 sets LoggedIn and calls ServiceNoop on
 * the chat module.
 */
using System;
using System.Collections;
using System.Net;
using LorriVio;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;

namespace SolvoTra.Network {
	public class WebNetSupport : ModuleOwner {
		/// <summary>
		/// One WebOnlineUserData per login with a nonzero identifier, searched by OnlineUserID.
		/// </summary>
		private ArrayList m_WebClients;
		private MSocket m_Socket;
		private bool m_LoggedIn = false;
		
		private UserManager m_AuthenticationModule = null;
		private CommunicationManager m_ChatModule = null;
		/// <summary>
		/// WebChatRoom instances; the join handler allows at most one per RoomID.
		/// </summary>
		private ArrayList m_ChatRooms;

		public delegate void WnsAction(WebNetSupport sender);
		public delegate void WnsDisconnection(WebNetSupport sender, string Reason);
		public delegate void WnsExplainedAction(WebNetSupport sender, string Message);

		private WnsAction m_Connected = null;
		private WnsDisconnection m_Disconnected = null;
		private WnsExplainedAction m_Error = null;
		private GenericModule.HandlePacketDelegate m_HandlePacket = null;

		public WebNetSupport()
		{
			m_WebClients = new ArrayList();
			m_ChatRooms = new ArrayList();
			m_Socket = new MSocket();
			m_Socket.OnConnected += new LorriVio.MSocket.SocketActionDlg(m_Socket_OnConnected);
			m_Socket.OnDisconnected += new LorriVio.MSocket.SocketDisconnectionDlg(m_Socket_OnDisconnected);
			m_Socket.OnError += new LorriVio.MSocket.ErrorDlg(m_Socket_OnError);
			m_Socket.OnReceived += new LorriVio.MSocket.ReceivedEventDlg(m_Socket_OnReceived);
			m_Socket.OnSent += new LorriVio.MSocket.SentEventDlg(m_Socket_OnSent);
			
			/// Authentication Module
			this.m_AuthenticationModule = new UserManager(this);
			this.m_AuthenticationModule.OnServiceUserRemoved += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleServiceAction(this.m_AuthenticationModule_OnServiceUserRemoved);
			this.m_AuthenticationModule.OnLoggedIn += new SolvoTra.Network.Modules.UserManager.AuthenticationModuleUserInfoAction(this.m_AuthenticationModule_OnLoggedIn);
			this.m_AuthenticationModule.OnError += new GenericModule.GenericModuleError(this.Modules_OnError);
			
			/// Chat Module
			this.m_ChatModule = new CommunicationManager(this);
			this.m_ChatModule.OnJoined += new SolvoTra.Network.Modules.CommunicationManager.ChatRoomModuleJoinRoom(this.m_ChatModule_OnJoined);
			this.m_ChatModule.OnParted += new SolvoTra.Network.Modules.CommunicationManager.ChatRoomModuleRoomAction(this.m_ChatModule_OnParted);
			this.m_ChatModule.OnError += new SolvoTra.Network.Modules.GenericModule.GenericModuleError(this.Modules_OnError);
		}

		public bool IsConnected
		{
			get{return m_Socket.IsConnected;}
		}

		public bool LoggedIn
		{
			get
			{
				return this.m_LoggedIn;
			}
		}
		
		internal MSocket Socket
		{
			get{return this.m_Socket;}
		}

		public UserManager AuthMod
		{
			get
			{
				return this.m_AuthenticationModule;
			}
		}

		public CommunicationManager ChatMod
		{
			get
			{
				return this.m_ChatModule;
			}
		}

		public event WnsAction OnConnected
		{
			add
			{
				this.m_Connected = (WnsAction)Delegate.Combine(this.m_Connected, value);
			}
			remove
			{
				this.m_Connected = (WnsAction)Delegate.Remove(this.m_Connected, value);
			}
		}

		public event WnsDisconnection OnDisconnected
		{
			add
			{
				this.m_Disconnected = (WnsDisconnection)Delegate.Combine(this.m_Disconnected, value);
			}
			remove
			{
				this.m_Disconnected = (WnsDisconnection)Delegate.Remove(this.m_Disconnected, value);
			}
		}

		public event WnsExplainedAction OnError
		{
			add
			{
				this.m_Error = (WnsExplainedAction)Delegate.Combine(this.m_Error, value);
			}
			remove
			{
				this.m_Error = (WnsExplainedAction)Delegate.Remove(this.m_Error, value);
			}
		}
		
		protected void Connected()
		{
			if(m_Connected != null)
				this.m_Connected(this);
		}
		
		protected void Disconnected(string Reason)
		{
			this.m_LoggedIn = false;
			// Resets login and sync state only; m_WebClients and m_ChatRooms keep their entries
			// across a disconnect.
			this.m_AuthenticationModule.EndSyncOperations();
		
			if(m_Disconnected != null)
				m_Disconnected(this, Reason);
		}
		
		protected void Error(string Error)
		{
			if (this.m_Error != null)
				m_Error(this, Error);
		}
		
		private void m_Socket_OnConnected(MSocket sender)
		{
			Connected();
		}

		private void m_Socket_OnDisconnected(MSocket sender, string Reason)
		{
			Disconnected(Reason);
		}

		private void m_Socket_OnError(MSocket sender, string err)
		{
			Error(err);
		}

		private void m_Socket_OnReceived(MSocket sender, MPacket packet)
		{
			HandlePacket(sender, packet);
		}

		private void m_Socket_OnSent(MSocket sender, int sentbytes)
		{
		}
		
		protected void HandlePacket(MSocket socket, MPacket packet)
		{
			if (this.m_HandlePacket != null)
			{
				try
				{
					// Reads the leading int handling ID before the handlers see the packet; an
					// exception here or in a handler disconnects.
					int HandlingID = (int)packet.Read(typeof(int));
					this.m_HandlePacket(socket, packet, HandlingID);
				}
				catch(Exception ex)
				{
					socket.Disconnect(ex.Message);
				}
			}
			else
				socket.Disconnect("No packet handler");
		}

		public void Connect(string server)
		{
			System.Net.IPHostEntry l_Host;
			l_Host = System.Net.Dns.GetHostEntry(server);
			// Resolves the name and connects to the first address only, on the default services
			// port.
			this.m_Socket.Connect(l_Host.AddressList[0], SolvoTra.Protocol.Protocol.DefaultServicesPort);
		}

		public void Disconnect(string Reason)
		{
			m_Socket.Disconnect(Reason);
		}
		
		/// <summary>
		/// Disconnects only; the listed chat rooms are not disposed here.
		/// </summary>
		public void Dispose()
		{
			if(m_Socket != null)
				m_Socket.Disconnect("Socket Disposed");
		}

		#region Chat Room

		/// <summary>
		/// Linear scan; returns the first room with that RoomID, or null.
		/// </summary>
		public WebChatRoom GetWebChatRoom(long RoomID)
		{
			foreach(WebChatRoom l_WebChatRoom in this.m_ChatRooms)
				if(l_WebChatRoom.RoomID == RoomID)
					return l_WebChatRoom;
			
			return null;
		}

		#endregion

		/// <summary>
		/// Linear scan; returns the first record with that OnlineUserID, or null.
		/// </summary>
		public WebOnlineConnectionData.WebOnlineUserData GetWebOnlineUserData(ulong OnlineUserID)
		{
			foreach(WebOnlineConnectionData.WebOnlineUserData l_Data in this.m_WebClients)
			{
				if(l_Data.OnlineUserID == OnlineUserID)
					return l_Data;
			}

			return null;
		}

		#region Protocol Related Mehtods

		public void AddIdentifier(MPacket packet, ulong Identifier)
	 	{
	 		packet.Write(Identifier);
	 	}
	
	 	public ulong ReadIdentifier(MPacket packet)
	 	{
	 		return packet.ReadUlong();
	 	}

		public void SendPacket(MPacket packet)
		{
			m_Socket.SendPacket(packet);
		}

		#endregion
		
		#region Modules Members

		public event SolvoTra.Network.Modules.GenericModule.HandlePacketDelegate OnHandlePacket
		{
			add {this.m_HandlePacket = (GenericModule.HandlePacketDelegate) Delegate.Combine(this.m_HandlePacket, value);}
			remove {this.m_HandlePacket = (GenericModule.HandlePacketDelegate) Delegate.Remove(this.m_HandlePacket, value);}
		}
		
		public GenericModule.PacketHandlerType GetPacketHandlerType(ulong Identifier)
		{
			// Identifier 0 selects Service handling; every other value selects User handling.
			if(Identifier == 0)
				return GenericModule.PacketHandlerType.Service;
			else
				return GenericModule.PacketHandlerType.User;
		}

		private void Modules_OnError(SolvoTra.Network.Modules.GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage)
		{
			// The chat module also reports here, yet the text always says Authentication Module.
			this.Error("Authentication Module - Identifier: " + Identifier + " , Error: " + ErrorMessage);
		}
	
		private void m_AuthenticationModule_OnLoggedIn(SolvoTra.Network.Modules.UserManager sender, ulong Identifier, UserInfo userinfo)
		{
			if(Identifier == 0)
			{
				this.m_LoggedIn = true;
				// Runs only after the connection's own login (identifier 0), so the chat module is
				// called once LoggedIn is true.
				this.m_ChatModule.ServiceNoop();
			}
			else
			{
				// There is no duplicate check, so a second login for the same OnlineUserID adds
				// another record. Lookup and removal then reach the first record only.
				WebOnlineConnectionData.WebOnlineUserData l_Data = new WebOnlineConnectionData.WebOnlineUserData(Identifier, userinfo);
				this.m_WebClients.Add(l_Data);
			}
		}
	
		private void m_AuthenticationModule_OnServiceUserRemoved(SolvoTra.Network.Modules.UserManager sender, ulong Identifier, ulong OnlineUserID)
		{
			// Ignores Identifier and matches on OnlineUserID alone; an unknown ID changes nothing.
			WebOnlineConnectionData.WebOnlineUserData l_Data = GetWebOnlineUserData(OnlineUserID);
			if(l_Data != null) this.m_WebClients.Remove(l_Data);
		}
		
		private void m_ChatModule_OnJoined(CommunicationManager sender, ulong Identifier, long RoomID, ArrayList Users, ChatMessage[] Msgs)
		{
			ChatRoomData cr;
			// A room is created only when the chat module has data for RoomID and no WebChatRoom
			// exists for it yet. On a repeated join, the new Users and Msgs are dropped.
			if((cr = sender.GetChatRoomData(RoomID)) != null && this.GetWebChatRoom(RoomID) == null)
				this.m_ChatRooms.Add(new WebChatRoom(sender, cr, Users, Msgs));
		}

		/// <summary>
		/// Removes the room from the list and disposes it, so its handlers leave the chat module.
		/// </summary>
		private void m_ChatModule_OnParted(CommunicationManager sender, ulong Identifier, long RoomID)
		{
			// An unknown RoomID leaves the list unchanged.
			WebChatRoom wcr;
			if((wcr = this.GetWebChatRoom(RoomID)) != null)
			{
				this.m_ChatRooms.Remove(wcr);
				wcr.Dispose();
			}
		}

		#endregion

		public bool IsMe(ulong OnlineUserID)
		{
			// Always returns false, so no OnlineUserID is ever treated as this connection's own
			// user.
			return false;
		}
	}
}
