// Server stand-in: the service port 17582 (Protocol.DefaultServicesPort) that a web chat gateway's WebNetSupport
// connects to. Each packet carries a ulong identifier after the ModuleID: 0 for the gateway's own service session
// (User/Communication.ServiceMessages), a web user's OnlineUserID otherwise (UserMessages)
// (../../../shared/notes/protocol.md §2.2, §4.9). The service session logs in with the name and password of an
// account (-user). Each web user it adds is a guest whom the modules serve as any other client, through the
// gateway's connection. Room events reach the gateway once, with identifier 0, as service messages: its
// WebChatRoom reads no others.

using System;
using System.Collections.Generic;
using System.Net;
using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Stubs.Server
{
	/// <summary>A client served through a gateway's connection: a web user, or (Identifier 0) the gateway's
	/// service session, which gets what is sent to all logged-in clients.</summary>
	public class WebUser : Client
	{
		public readonly ulong Identifier;

		public WebUser(MSocket socket, ulong Identifier) : base(socket)
		{
			this.Identifier = Identifier;
		}
	}

	public class WebGateway
	{
		private readonly Server Server;
		private readonly MServer m_Listener;
		private readonly List<MSocket> m_Connections = new List<MSocket>();

		public WebGateway(Server server, IPAddress address, int port)
		{
			Server = server;
			m_Listener = new MServer(address, port);
			m_Listener.OnNewClientConnected += new MServer.NewClientConnectedDlg(m_Listener_OnNewClientConnected);
			m_Listener.Activate();
			Server.Log("Web gateway service listening on " + address + ":" + port);
		}

		/// <summary>Under the server's lock.</summary>
		public void Stop()
		{
			m_Listener.Deactivate();
			foreach (MSocket socket in m_Connections.ToArray())
				socket.Disconnect("Server stopped");
		}

		private void m_Listener_OnNewClientConnected(MServer sender, MSocket socket)
		{
			lock (Server)
			{
				m_Connections.Add(socket);
			}
			socket.OnReceived += new MSocket.ReceivedEventDlg(socket_OnReceived);
			socket.OnDisconnected += new MSocket.SocketDisconnectionDlg(socket_OnDisconnected);
			Server.Log("Web gateway connected: " + socket.RemoteEndPoint);
		}

		private WebUser Find(MSocket socket, ulong Identifier)
		{
			return (WebUser)Server.Clients.Find(x => x is WebUser && x.Socket == socket && ((WebUser)x).Identifier == Identifier);
		}

		private CommunicationModule Chat
		{
			get { return (CommunicationModule)Server.Modules.Find(x => x is CommunicationModule); }
		}

		private void socket_OnReceived(MSocket sender, MPacket packet)
		{
			lock (Server)
			{
				int moduleID = -1;
				object type = null;
				try
				{
					moduleID = packet.ReadInt();
					ulong id = packet.ReadUlong();
					type = packet.Read();
					if (id == 0)
					{
						Service(sender, type, packet);
						return;
					}
					WebUser user = Find(sender, id);
					Module module = Server.Modules.Find(x => x.ModuleID == moduleID);
					if (user == null || module == null)
						Server.Log("Web gateway: no web user " + id + " or module " + moduleID + " for " + type);
					else
						module.Receive(user, type, packet);
				}
				catch (Exception e)
				{
					Server.Log("Web gateway: module " + moduleID + ", " + type + ": " + e);
				}
			}
		}

		/// <summary>The service session's requests: login, add and remove a web user, and the chat noop
		/// that asks for the room list.</summary>
		private void Service(MSocket socket, object type, MPacket packet)
		{
			WebUser service = Find(socket, 0);
			if (type is User.ServiceMessages && (User.ServiceMessages)type == User.ServiceMessages.Login)
			{
				Login(socket, service, packet.ReadString(), packet.ReadString());
				return;
			}
			if (service == null)
			{
				Send(socket, User.ModuleID, 0, User.ServiceMessages.Error, "Not logged in");
				return;
			}
			if (type is Communication.ServiceMessages && (Communication.ServiceMessages)type == Communication.ServiceMessages.Noop)
			{
				List<object> args = new List<object>();
				args.Add(Chat.Rooms.Count);
				foreach (Room room in Chat.Rooms)
					args.Add(room.Data());
				Send(socket, Communication.ModuleID, 0, Communication.ServiceMessages.ChatRoomList, args.ToArray());
				return;
			}
			switch (type is User.ServiceMessages ? (User.ServiceMessages)type : User.ServiceMessages.MessageUnknown)
			{
				case User.ServiceMessages.AddServiceUser:
				{
					User.ServiceUserTypes kind = (User.ServiceUserTypes)packet.Read(typeof(User.ServiceUserTypes));
					string ip = packet.ReadString();
					ulong id = Server.NewOnlineUserID();
					WebUser user = new WebUser(socket, id);
					user.OnlineUserID = id;
					user.Account = new Account("Guest" + id, "", "");
					Server.Clients.Add(user);
					Server.Log(service + ": added " + kind + " " + user + " from " + ip);
					Send(socket, User.ModuleID, 0, User.ServiceMessages.ServiceUserAdded, id);
					foreach (Module module in Server.Modules)
						module.LoggedIn(user);
					break;
				}
				case User.ServiceMessages.RemoveServiceUser:
				{
					ulong id = packet.ReadUlong();
					WebUser user = id != 0 ? Find(socket, id) : null;
					if (user == null)
					{
						Send(socket, User.ModuleID, 0, User.ServiceMessages.Error, "No web user " + id);
						return;
					}
					// still a client while the modules part it from its rooms, so the gateway hears of it
					foreach (Module module in Server.Modules)
						module.Disconnected(user);
					Server.Clients.Remove(user);
					Server.Log(service + ": removed " + user);
					Send(socket, User.ModuleID, 0, User.ServiceMessages.ServiceUserRemoved, id);
					break;
				}
				default:
					Server.Log(service + ": unhandled " + type);
					break;
			}
		}

		private void Login(MSocket socket, WebUser service, string name, string password)
		{
			Account account;
			User.LoginResult result = User.LoginResult.Success;
			if (service != null)
				result = User.LoginResult.AlreadyLoggedin;
			else if (!Server.Accounts.TryGetValue(name, out account))
				result = User.LoginResult.InvalidServiceName;
			else if (account.Password != password)
				result = User.LoginResult.InvalidPassword;
			else
			{
				service = new WebUser(socket, 0);
				service.Account = account;
				service.OnlineUserID = Server.NewOnlineUserID();
				Server.Clients.Add(service);
			}
			Server.Log("Web gateway: service login " + name + ": " + result);
			if (result == User.LoginResult.Success)
				Send(socket, User.ModuleID, 0, User.ServiceMessages.LoginResponse, result, service.Info);
			else
				Send(socket, User.ModuleID, 0, User.ServiceMessages.LoginResponse, result);
		}

		/// <summary>
		/// Server.Send hands what the modules send to a WebUser here (true; false for other clients). The gateway
		/// holds only the User and Communication modules. A room event goes to the gateway once, as a service
		/// message: through the room's first web user of that gateway. The gateway drops a room on any Parted, so
		/// that goes only when its last web user leaves the room. Rooms added or removed reach the service session.
		/// </summary>
		public bool Forward(Client c, int moduleID, object type, object[] args)
		{
			WebUser user = c as WebUser;
			if (user == null)
				return false;
			if (!Server.Clients.Contains(user) || (moduleID != User.ModuleID && moduleID != Communication.ModuleID))
				return true;
			if (user.Identifier == 0)
			{
				// the service session gets only what has a service message
				if (Enum.IsDefined(ServiceType(moduleID), type.ToString()))
					Send(user.Socket, moduleID, 0, Enum.Parse(ServiceType(moduleID), type.ToString()), args);
				return true;
			}
			if (type is Communication.UserMessages)
			{
				Communication.UserMessages msg = (Communication.UserMessages)type;
				Room room = args.Length > 0 && args[0] is long ? Chat.Rooms.Find(x => x.RoomID == (long)args[0]) : null;
				switch (msg)
				{
					case Communication.UserMessages.ChatRoomAdded:
					case Communication.UserMessages.ChatRoomRemoved:
						return true;
					case Communication.UserMessages.Parted:
						if (room != null && room.Members.Exists(x => x.Socket == user.Socket))
							return true;
						break;
					case Communication.UserMessages.Message:
					case Communication.UserMessages.Notification:
					case Communication.UserMessages.AnotherUserJoined:
					case Communication.UserMessages.AnotherUserParted:
					case Communication.UserMessages.AnotherUserKicked:
					case Communication.UserMessages.AnotherUserAttributeAdded:
					case Communication.UserMessages.AnotherUserAttributeRemoved:
						if (room != null && room.Members.Find(x => x.Socket == user.Socket) == user)
							Send(user.Socket, moduleID, 0, Enum.Parse(typeof(Communication.ServiceMessages), type.ToString()), args);
						return true;
				}
			}
			Send(user.Socket, moduleID, user.Identifier, type, args);
			return true;
		}

		private static Type ServiceType(int moduleID)
		{
			return moduleID == User.ModuleID ? typeof(User.ServiceMessages) : typeof(Communication.ServiceMessages);
		}

		private void Send(MSocket socket, int moduleID, ulong Identifier, object type, params object[] args)
		{
			MPacket packet = new MPacket();
			packet.Write(moduleID);
			packet.Write(Identifier);
			packet.Write(type);
			foreach (object arg in args)
				packet.Write(arg);
			socket.SendPacket(packet);
		}

		/// <summary>The gateway's service session and web users go with its connection.</summary>
		private void socket_OnDisconnected(MSocket sender, string Reason)
		{
			lock (Server)
			{
				m_Connections.Remove(sender);
				List<Client> users = Server.Clients.FindAll(x => x is WebUser && x.Socket == sender);
				foreach (Client user in users)
					Server.Clients.Remove(user);
				Server.Log("Web gateway disconnected: " + Reason);
				foreach (Client user in users)
					foreach (Module module in Server.Modules)
						module.Disconnected(user);
			}
		}
	}
}
