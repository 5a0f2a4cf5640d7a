// Server stand-in: the chat module (Protocol.Communication, ModuleID 2): rooms in memory, with a "Lobby"
// from the start. The client looks a room up in what a ChatRoomList or ChatRoomAdded filled, so those
// are sent before any reply that names the room. Rooms are addressed by name in requests, by ID in replies.
// The client sends no kick: "/kick NAME" said in a room by its creator or the admin kicks that member.

using System.Collections.Generic;
using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Stubs.Server
{
	/// <summary>ChatRoomData's constructor is protected; the client gets copies made by Data().</summary>
	public class Room : ChatRoomData
	{
		public readonly string Password;
		public readonly List<Client> Members = new List<Client>();
		public readonly List<ChatMessage> History = new List<ChatMessage>();

		public Room(long RoomID, string Name, ulong Operator, string Password)
			: base(RoomID, Name, Operator, Password != "")
		{
			this.Password = Password;
		}

		public ChatRoomData Data()
		{
			UsersCount = Members.Count;
			return new ChatRoomData(this);
		}

		public ulong OperatorID
		{
			get { return m_Operator; }
		}
	}

	public class CommunicationModule : Module
	{
		public readonly List<Room> Rooms = new List<Room>();
		private long m_LastRoomID;

		public CommunicationModule(Server server) : base(server)
		{
			Rooms.Add(new Room(++m_LastRoomID, "Lobby", 0, ""));
		}

		public override int ModuleID
		{
			get { return Communication.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return Communication.UserMessages.Error; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			switch (type is Communication.UserMessages ? (Communication.UserMessages)type : Communication.UserMessages.MessageUnknown)
			{
				case Communication.UserMessages.Noop:
				case Communication.UserMessages.List:
					SendList(c);
					break;
				case Communication.UserMessages.Create:
				{
					string name = packet.ReadString();
					Create(c, name, packet.ReadBool() ? packet.ReadString() : "");
					break;
				}
				case Communication.UserMessages.Join:
				{
					string name = packet.ReadString();
					Join(c, name, packet.ReadBool() ? packet.ReadString() : "");
					break;
				}
				case Communication.UserMessages.Part:
				{
					Room room = Find(packet.ReadString());
					if (room != null && room.Members.Contains(c))
						Leave(room, c, false);
					break;
				}
				case Communication.UserMessages.SendMessage:
					Message(c, Find(packet.ReadString()), (ChatMessage)packet.Read(typeof(ChatMessage)));
					break;
				default:
					Server.Log(c + ": unhandled " + type);
					break;
			}
		}

		public override void LoggedIn(Client c)
		{
			SendList(c);
		}

		public override void Disconnected(Client c)
		{
			foreach (Room room in Rooms)
				if (room.Members.Contains(c))
					Leave(room, c, false);
		}

		private Room Find(string name)
		{
			return Rooms.Find(x => x.Name == name);
		}

		private void SendList(Client c)
		{
			List<object> args = new List<object>();
			args.Add(Rooms.Count);
			foreach (Room room in Rooms)
				args.Add(room.Data());
			Send(c, Communication.UserMessages.ChatRoomList, args.ToArray());
		}

		/// <summary>Creation joins the creator (Communication.cs: "creation of and join to room").</summary>
		private void Create(Client c, string name, string password)
		{
			if (Find(name) != null)
			{
				Send(c, Communication.UserMessages.Error, "Room exists: " + name);
				return;
			}
			Room room = new Room(++m_LastRoomID, name, c.OnlineUserID, password);
			Rooms.Add(room);
			Server.Log(c + ": created room " + name + (password != "" ? " with a password" : ""));
			SendToAll(Communication.UserMessages.ChatRoomAdded, room.Data());
			Join(c, name, password);
		}

		private void Join(Client c, string name, string password)
		{
			Room room = Find(name);
			Communication.JoinResult result = Communication.JoinResult.Joined;
			if (room == null)
				result = Communication.JoinResult.InvalidRoomName;
			else if (room.Password != password)
				result = Communication.JoinResult.InvalidPassword;
			else if (room.Members.Contains(c))
				result = Communication.JoinResult.AlreadyInRoom;
			Server.Log(c + ": join " + name + ": " + result);
			if (result != Communication.JoinResult.Joined)
			{
				Send(c, Communication.UserMessages.JoinResponse, result);
				return;
			}
			foreach (Client member in room.Members)
				Send(member, Communication.UserMessages.AnotherUserJoined, room.RoomID, c.OnlineUserID, c.Data);
			room.Members.Add(c);
			LogsModule.Record(Server, ModuleID, room.RoomID, room.Name, c, LogsModule.LineType.Join);

			List<object> args = new List<object>();
			args.Add(result);
			args.Add(room.RoomID);
			args.Add(room.Members.Count);
			foreach (Client member in room.Members)
			{
				args.Add(member.OnlineUserID);
				args.Add(member.Data);
			}
			List<ChatMessage> history = room.History.FindAll(x => x.IsAllowedToSee(c.Account.Data));
			args.Add(history.Count);
			args.AddRange(history.ToArray());
			Send(c, Communication.UserMessages.JoinResponse, args.ToArray());
			SendToAll(Communication.UserMessages.ChatRoomUpdated, room.Data());
		}

		/// <summary>Part or kick. Empty rooms stay: a ChatRoomRemoved handled before the Parted would break the leaver's client.</summary>
		private void Leave(Room room, Client c, bool kicked)
		{
			room.Members.Remove(c);
			LogsModule.Record(Server, ModuleID, room.RoomID, room.Name, c, LogsModule.LineType.Part);
			Server.Log(c + (kicked ? ": kicked from " : ": left ") + room.Name);
			if (Server.Clients.Contains(c))
				Send(c, kicked ? Communication.UserMessages.Kicked : Communication.UserMessages.Parted, room.RoomID);
			foreach (Client member in room.Members)
				Send(member, kicked ? Communication.UserMessages.AnotherUserKicked : Communication.UserMessages.AnotherUserParted, room.RoomID, c.OnlineUserID);
			SendToAll(Communication.UserMessages.ChatRoomUpdated, room.Data());
		}

		/// <summary>The sender's window shows only what comes back, so the sender gets the message too.
		/// A private message (DestinationUser set) goes to the sender and that user only.</summary>
		private void Message(Client c, Room room, ChatMessage msg)
		{
			if (room == null || !room.Members.Contains(c))
			{
				Send(c, Communication.UserMessages.Error, "Not in that room");
				return;
			}
			string text = msg.ToString();
			Client victim = room.Members.Find(x => "/kick " + x.Account.Username == text);
			if (victim != null && (room.OperatorID == c.OnlineUserID || c.Account.Data.SecurityLevel == User.UserLevels.Admin))
			{
				Leave(room, victim, true);
				return;
			}
			msg.CreatingUser = c.Account.Data;
			msg.UpdateTime();
			room.History.Add(msg);
			LogsModule.Record(Server, ModuleID, room.RoomID, room.Name, c, LogsModule.LineType.Message, (msg.DestinationUser != null ? "(to " + msg.DestinationUser.Username + ") " : "") + msg);
			if (room.History.Count > 50)
				room.History.RemoveAt(0);
			Server.Log(c + " in " + room.Name + (msg.DestinationUser != null ? " to " + msg.DestinationUser.Username : "") + ": " + msg);
			foreach (Client member in room.Members)
				if (msg.DestinationUser == null || member == c || member.Account.Username == msg.DestinationUser.Username)
					Send(member, Communication.UserMessages.Message, room.RoomID, msg);
		}
	}
}
