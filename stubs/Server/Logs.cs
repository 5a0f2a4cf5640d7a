// Server stand-in: the logs module (Protocol.Logs, ModuleID 10), behind the administrator's pages of the
// client's network window. The user named by the environment variable SOLVOTRA_ADMIN has the Admin level
// (Users.cs), which the login reply carries; the requests of any other user are refused with "Access denied".
// The chat and shared sessions modules record a line here for each join, part and message; the admins are
// told of each user who connects, leaves or changes (state, attributes). The logs are kept in memory for
// this run of the stand-in, which is the one server activation (ID 1) they are addressed by.

using System;
using System.Collections.Generic;
using LorriVio;
using SolvoTra.Protocol;
using SolvoTra.Protocol.Log;
using Msg = SolvoTra.Protocol.Logs.UserMessages;

namespace SolvoTra.Stubs.Server
{
	/// <summary>The log of one chat room or shared session.</summary>
	public class LoggedItem
	{
		public readonly long ID;
		public readonly string Name;
		public readonly List<LogItem> Lines = new List<LogItem>();
		/// <summary>The users who have a line in it.</summary>
		public readonly List<string> Users = new List<string>();

		public LoggedItem(long ID, string Name)
		{
			this.ID = ID;
			this.Name = Name;
		}

		/// <summary>What the admin pages list: activation, ID, name, users and lines.</summary>
		public LogAdvancedItem Data()
		{
			return new LogAdvancedItem(LogsModule.Activation, ID, Name, Users.Count, Lines.Count);
		}
	}

	public class LogsModule : Module
	{
		/// <summary>The ID of this run of the stand-in.</summary>
		public const long Activation = 1;
		/// <summary>The user who has the Admin level (SOLVOTRA_ADMIN), given to the account when it is made.</summary>
		public static string Admin = Environment.GetEnvironmentVariable("SOLVOTRA_ADMIN");

		/// <summary>The kinds of line; the page shows a line's kind by name.</summary>
		public enum LineType { Status, Join, Part, Message }

		private readonly DateTime m_Started = DateTime.Now;
		private readonly List<LoggedItem> m_Chatrooms = new List<LoggedItem>();
		private readonly List<LoggedItem> m_Sessions = new List<LoggedItem>();

		public LogsModule(Server server) : base(server) { }

		public override int ModuleID
		{
			get { return Logs.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return Msg.Error; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			Msg msg = type is Msg ? (Msg)type : Msg.MessageUnknown;
			if (!IsAdmin(c))
			{
				Server.Log(c + ": " + msg + " refused: not an admin");
				Send(c, Msg.Error, "Access denied");
				return;
			}
			switch (msg)
			{
				case Msg.GetOnlineUsers:
				{
					List<object> args = new List<object>();
					List<Client> online = Server.Clients.FindAll(x => x.LoggedIn);
					args.Add(online.Count);
					foreach (Client user in online)
						args.Add(user.Info);
					Send(c, Msg.OnlineUsers, args.ToArray());
					break;
				}
				case Msg.GetSessions:
					Send(c, Msg.Sessions, new object[] { List(m_Sessions) });
					break;
				case Msg.GetChatrooms:
					Send(c, Msg.Chatrooms, new object[] { List(m_Chatrooms) });
					break;
				case Msg.GetSessionLog:
				case Msg.GetChatroomLog:
				{
					long activation = packet.ReadLong();
					long id = packet.ReadLong();
					LoggedItem item = (msg == Msg.GetSessionLog ? m_Sessions : m_Chatrooms).Find(x => x.ID == id);
					if (activation != Activation || item == null)
						Send(c, Msg.Error, "No log " + activation + "/" + id);
					else
						Send(c, msg == Msg.GetSessionLog ? Msg.SessionLog : Msg.ChatroomLog, new object[] { item.Lines.ToArray() });
					break;
				}
				case Msg.GetServerStatus:
					Send(c, Msg.ServerStatus, new object[] { Status() });
					break;
				default:
					Server.Log(c + ": unhandled " + type);
					break;
			}
		}

		public override void LoggedIn(Client c)
		{
			ToAdmins(Msg.UserConnected, c);
		}

		public override void Disconnected(Client c)
		{
			if (c.LoggedIn)
				ToAdmins(Msg.UserDisconnected, c);
		}

		/// <summary>Records a line in the log of a chat room (moduleID Communication.ModuleID) or shared session
		/// (SharedSessions.ModuleID); message is the text of a Message line.</summary>
		public static void Record(Server server, int moduleID, long itemID, string itemName, Client c, LineType type, string message = "")
		{
			LogsModule logs = Of(server);
			List<LoggedItem> items = moduleID == Communication.ModuleID ? logs.m_Chatrooms : logs.m_Sessions;
			LoggedItem item = items.Find(x => x.ID == itemID);
			if (item == null)
				items.Add(item = new LoggedItem(itemID, itemName));
			if (!item.Users.Contains(c.Account.Username))
				item.Users.Add(c.Account.Username);
			string line = c.Account.Username + (type == LineType.Join ? " joined" : type == LineType.Part ? " left" : ": " + message);
			item.Lines.Add(new LogItem(DateTime.Now, moduleID, moduleID == Communication.ModuleID ? "Chat" : "Shared sessions", line,
				(long)type, type.ToString(), 0, c.Account.Username, (long)c.OnlineUserID, itemID, Activation));
		}

		/// <summary>Tells the admins that a user's state or attributes changed.</summary>
		public static void Changed(Server server, Client c)
		{
			Of(server).ToAdmins(Msg.UserChanged, c);
		}

		private static LogsModule Of(Server server)
		{
			return (LogsModule)server.Modules.Find(x => x is LogsModule);
		}

		private static bool IsAdmin(Client c)
		{
			return c.Account.Data.SecurityLevel == User.UserLevels.Admin;
		}

		/// <summary>A user event to every admin online but the user himself.</summary>
		private void ToAdmins(Msg type, Client c)
		{
			foreach (Client admin in Server.Clients)
				if (admin != c && admin.LoggedIn && IsAdmin(admin))
					Send(admin, type, c.Info);
		}

		private static LogAdvancedItem[] List(List<LoggedItem> items)
		{
			return items.ConvertAll(x => x.Data()).ToArray();
		}

		/// <summary>Up time and the counts of users, chat rooms, shared sessions and the database's entries.</summary>
		private LogItem[] Status()
		{
			int directories = 0, sessions = 0;
			Count(((SessionsDatabaseModule)Server.Modules.Find(x => x is SessionsDatabaseModule)).Root, ref directories, ref sessions);
			TimeSpan up = DateTime.Now - m_Started;
			string[] lines =
			{
				"Up since " + m_Started + " (" + (int)up.TotalHours + up.ToString("\\:mm\\:ss") + ")",
				"Users online: " + Server.Clients.FindAll(x => x.LoggedIn).Count,
				"Chat rooms: " + ((CommunicationModule)Server.Modules.Find(x => x is CommunicationModule)).Rooms.Count,
				"Shared sessions: " + ((SharedSessionsModule)Server.Modules.Find(x => x is SharedSessionsModule)).Sessions.Count,
				"Sessions database: " + directories + " directories, " + sessions + " sessions"
			};
			return Array.ConvertAll(lines, line => new LogItem(DateTime.Now, Logs.ModuleID, "Server", line,
				(long)LineType.Status, LineType.Status.ToString(), 0, "", 0, 0, Activation));
		}

		private static void Count(DbDirectory directory, ref int directories, ref int sessions)
		{
			sessions += directory.Sessions.Count;
			foreach (DbDirectory d in directory.Directories)
			{
				directories++;
				Count(d, ref directories, ref sessions);
			}
		}
	}
}
