// Server stand-in: the shared sessions module (Protocol.SharedSessions, ModuleID 3): sessions in memory, in
// which the serving user's track, control changes and stream start/stop are relayed to the other members,
// with the session chat, subject, ratings, status and attributes. The client looks a session up in what a
// SessionsList or SessionAdded filled, so those are sent before any reply that names the session.
// In an AI session the stand-in serves: it moves the base frequency now and then.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using LorriVio;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using Msg = SolvoTra.Protocol.SharedSessions.UserMessages;

namespace SolvoTra.Stubs.Server
{
	/// <summary>SharedSessionData's constructor is protected; the client gets copies made by Data(),
	/// which never carry the password (the client only asks whether one is needed).</summary>
	public class SharedSession : SharedSessionData
	{
		public readonly string Password;
		public readonly bool IsAI;
		public readonly List<Client> Members = new List<Client>();
		public readonly List<ChatMessage> History = new List<ChatMessage>();
		/// <summary>The serving member; null when nobody serves (or the stand-in does, in an AI session).</summary>
		public Client Serving;
		/// <summary>The fields of the last track loaded (Track.ToPacket), sent to each joiner.</summary>
		public object[] TrackFields;
		public bool Streaming;

		public SharedSession(long SessionID, string Name, string Password, bool IsAI)
			: base(SessionID, Name, 0, Password != "" ? "*" : "", 0, IsAI ? "AI" : "", "")
		{
			this.Password = Password;
			this.IsAI = IsAI;
			TrackFields = SharedSessionsModule.Fields(new Track(2).ToPacket(new MPacket()));
		}

		public SharedSessionData Data()
		{
			m_UsersCount = Members.Count;
			m_ServingOnlineUserID = Serving != null ? Serving.OnlineUserID : 0;
			m_ServingUserName = Serving != null ? Serving.Account.Username : IsAI ? "AI" : "";
			return new SharedSessionData(this);
		}
	}

	public class SharedSessionsModule : Module
	{
		/// <summary>How often the stand-in moves the base frequency in an AI session.</summary>
		public int AIInterval = 3000;
		public readonly List<SharedSession> Sessions = new List<SharedSession>();
		private long m_LastSessionID;
		private readonly Random m_Random = new Random();

		public SharedSessionsModule(Server server) : base(server) { }

		public override int ModuleID
		{
			get { return SharedSessions.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return Msg.Error; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			Msg msg = type is Msg ? (Msg)type : Msg.MessageUnknown;
			switch (msg)
			{
				case Msg.Noop:
				case Msg.List:
					SendList(c);
					return;
				case Msg.Create:
				case Msg.CreateAI:
				{
					string name = packet.ReadString();
					Create(c, name, packet.ReadBool() ? packet.ReadString() : "", msg == Msg.CreateAI);
					return;
				}
				case Msg.Join:
				{
					long id = packet.ReadLong();
					Join(c, Sessions.Find(x => x.SharedSessionID == id), packet.ReadBool() ? packet.ReadString() : "");
					return;
				}
			}
			long sid = packet.ReadLong();
			SharedSession s = Sessions.Find(x => x.SharedSessionID == sid);
			if (s == null || !s.Members.Contains(c))
			{
				Server.Log(c + ": " + msg + " for session " + sid + ", which he is not in");
				return;
			}
			switch (msg)
			{
				case Msg.Part:
					Leave(s, c, false);
					break;
				case Msg.SendMessage:
					Message(s, c, (ChatMessage)packet.Read(typeof(ChatMessage)));
					break;
				case Msg.RateTrack:
				{
					int rate = packet.ReadInt();
					Server.Log(c + " rated the track of " + s.Name + ": " + rate);
					foreach (Client member in s.Members)
						Send(member, Msg.Notification, sid, Notice(c.Account.Username + " rated the track " + rate));
					break;
				}
				case Msg.ChangeState:
				{
					byte state = packet.ReadByte();
					c.Account.Data.State = state;
					foreach (Client member in s.Members)
						Send(member, Msg.AnotherUserStateChanged, sid, c.OnlineUserID, state);
					LogsModule.Changed(Server, c);
					break;
				}
				case Msg.ChangeAttribute:
				{
					UserData.UserAttribute attr = (UserData.UserAttribute)packet.Read(typeof(UserData.UserAttribute));
					object val = packet.Read();
					bool isSet = packet.ReadBool();
					// only a change is told, so a device radio's "not the others" sends nothing for unset ones
					if (isSet ? !c.Account.Data.AddAttribute(attr, val) : !c.Account.Data.RemoveAttribute(attr))
						break;
					Server.Log(c + ": " + attr + (isSet ? " set" : " cleared"));
					foreach (Client member in s.Members)
						Send(member, isSet ? Msg.AnotherUserAttributeAdded : Msg.AnotherUserAttributeRemoved, sid, c.OnlineUserID, attr);
					Server.Send(c, User.ModuleID, isSet ? User.UserMessages.AttributeAdded : User.UserMessages.AttributeRemoved, new object[] { c.OnlineUserID, attr, val });
					LogsModule.Changed(Server, c);
					break;
				}
				case Msg.TakeControls:
					if (s.Serving != c)
						HandOver(s, s.Serving, c, true);
					break;
				case Msg.KickUser:
				{
					ulong uid = packet.ReadUlong();
					Client victim = s.Members.Find(x => x.OnlineUserID == uid);
					if (victim != null && (s.Serving == c || c.Account.Data.SecurityLevel == User.UserLevels.Admin))
						Leave(s, victim, true);
					break;
				}
				default:
					if (s.Serving != c)
						Server.Log(c + ": " + msg + " in " + s.Name + ", which he does not serve");
					else
						Serve(s, c, msg, packet);
					break;
			}
		}

		/// <summary>What only the serving user may do.</summary>
		private void Serve(SharedSession s, Client c, Msg msg, MPacket packet)
		{
			switch (msg)
			{
				case Msg.TrackLoad:
					s.TrackFields = Fields(packet);
					SendToOthers(s, c, Msg.TrackLoaded, s.TrackFields);
					break;
				case Msg.TrackChange:
					SendToOthers(s, c, Msg.TrackChanged, Fields(packet));
					break;
				case Msg.StartStream:
				case Msg.StopStream:
					s.Streaming = msg == Msg.StartStream;
					Server.Log(c + (s.Streaming ? " started" : " stopped") + " the stream of " + s.Name);
					SendToOthers(s, c, s.Streaming ? Msg.StreamStarted : Msg.StreamStopped, new object[0]);
					break;
				case Msg.SetSubject:
					s.Subject = packet.ReadString();
					foreach (Client member in s.Members)
						Send(member, Msg.Subject, s.SharedSessionID, s.Subject);
					SendToAll(Msg.SessionUpdated, s.Data());
					break;
				case Msg.HandOverControls:
				{
					ulong uid = packet.ReadUlong();
					Client to = s.Members.Find(x => x.OnlineUserID == uid);
					if (to != null && to != c)
						HandOver(s, c, to, false);
					break;
				}
				default:
					Server.Log(c + ": unhandled " + msg);
					break;
			}
		}

		public override void LoggedIn(Client c)
		{
			SendList(c);
		}

		public override void Disconnected(Client c)
		{
			foreach (SharedSession s in Sessions.ToArray())
				if (s.Members.Contains(c))
					Leave(s, c, false);
		}

		/// <summary>The objects from the packet's position to its end, in order, to be sent on as they came.</summary>
		public static object[] Fields(MPacket packet)
		{
			List<object> fields = new List<object>();
			try
			{
				while (true)
					fields.Add(packet.Read());
			}
			catch (SerializationException)
			{
			}
			return fields.ToArray();
		}

		private static ChatMessage Notice(string text)
		{
			return new ChatMessage(null, null, new ChatMessagePart(text, Color.Gray));
		}

		private void SendList(Client c)
		{
			List<object> args = new List<object>();
			args.Add(Sessions.Count);
			foreach (SharedSession s in Sessions)
				args.Add(s.Data());
			Send(c, Msg.SessionsList, args.ToArray());
		}

		/// <summary>Each message to the other members starts with the session's ID.</summary>
		private void SendToOthers(SharedSession s, Client c, Msg type, object[] fields)
		{
			List<object> args = new List<object>();
			args.Add(s.SharedSessionID);
			args.AddRange(fields);
			foreach (Client member in s.Members)
				if (member != c)
					Send(member, type, args.ToArray());
		}

		/// <summary>The creator joins at once: serving, or served by the stand-in in an AI session.</summary>
		private void Create(Client c, string name, string password, bool ai)
		{
			if (Sessions.Exists(x => x.Members.Contains(c)))
			{
				Send(c, Msg.Error, "You are in a session already");
				return;
			}
			if (Sessions.Exists(x => x.Name == name))
			{
				Send(c, Msg.Error, "Session exists: " + name);
				return;
			}
			SharedSession s = new SharedSession(++m_LastSessionID, name, password, ai);
			Sessions.Add(s);
			Server.Log(c + ": created " + (ai ? "AI session " : "session ") + name + (password != "" ? " with a password" : ""));
			SendToAll(Msg.SessionAdded, s.Data());
			Join(c, s, password);
			if (ai)
				Server.Later(AIInterval, delegate { MoveAI(s); });
		}

		private void Join(Client c, SharedSession s, string password)
		{
			string error = null;
			if (s == null)
				error = "No such session";
			else if (s.Password != password)
				error = "Wrong password for " + s.Name;
			else if (Sessions.Exists(x => x.Members.Contains(c)))
				error = "You are in a session already";
			Server.Log(c + ": join " + (s != null ? s.Name : "?") + ": " + (error ?? "joined"));
			if (error != null)
			{
				Send(c, Msg.Error, error);
				return;
			}
			foreach (Client member in s.Members)
				Send(member, Msg.AnotherUserJoined, s.SharedSessionID, c.Info);
			s.Members.Add(c);
			LogsModule.Record(Server, ModuleID, s.SharedSessionID, s.Name, c, LogsModule.LineType.Join);
			bool serving = !s.IsAI && s.Serving == null;
			if (serving)
				s.Serving = c;

			List<object> args = new List<object>();
			args.Add(s.SharedSessionID);
			args.Add(serving);
			args.Add(s.Members.Count);
			foreach (Client member in s.Members)
				args.Add(member.Info);
			args.AddRange(s.TrackFields);
			List<ChatMessage> history = s.History.FindAll(x => x.IsAllowedToSee(c.Account.Data));
			args.Add(history.Count);
			args.AddRange(history.ToArray());
			args.Add(s.Streaming);
			args.Add(s.Subject);
			Send(c, Msg.Joined, args.ToArray());
			SendToAll(Msg.SessionUpdated, s.Data());
		}

		/// <summary>Part or kick. A session left empty is removed a little later, after its Parted or
		/// Kicked has been handled: the client looks the session up to log them.</summary>
		private void Leave(SharedSession s, Client c, bool kicked)
		{
			s.Members.Remove(c);
			LogsModule.Record(Server, ModuleID, s.SharedSessionID, s.Name, c, LogsModule.LineType.Part);
			if (s.Serving == c)
				s.Serving = null;
			Server.Log(c + (kicked ? ": kicked from " : ": left ") + s.Name);
			if (Server.Clients.Contains(c))
				Send(c, kicked ? Msg.Kicked : Msg.Parted, s.SharedSessionID);
			foreach (Client member in s.Members)
				Send(member, kicked ? Msg.AnotherUserKicked : Msg.AnotherUserParted, s.SharedSessionID, c.OnlineUserID);
			SendToAll(Msg.SessionUpdated, s.Data());
			if (s.Members.Count == 0)
				Server.Later(2000, delegate
				{
					if (s.Members.Count > 0 || !Sessions.Remove(s))
						return;
					Server.Log("Session " + s.Name + " removed");
					SendToAll(Msg.SessionRemoved, s.SharedSessionID);
				});
		}

		/// <summary>The sender's window shows only what comes back, so the sender gets the message too.
		/// A private message (DestinationUser set) goes to the sender and that user only.</summary>
		private void Message(SharedSession s, Client c, ChatMessage msg)
		{
			msg.CreatingUser = c.Account.Data;
			msg.UpdateTime();
			s.History.Add(msg);
			LogsModule.Record(Server, ModuleID, s.SharedSessionID, s.Name, c, LogsModule.LineType.Message, (msg.DestinationUser != null ? "(to " + msg.DestinationUser.Username + ") " : "") + msg);
			if (s.History.Count > 50)
				s.History.RemoveAt(0);
			Server.Log(c + " in " + s.Name + (msg.DestinationUser != null ? " to " + msg.DestinationUser.Username : "") + ": " + msg);
			foreach (Client member in s.Members)
				if (msg.DestinationUser == null || member == c || member.Account.Username == msg.DestinationUser.Username)
					Send(member, Msg.Message, s.SharedSessionID, c.OnlineUserID, msg);
		}

		/// <summary>Taken (from may be null: nobody or the stand-in served) or handed over controls.</summary>
		private void HandOver(SharedSession s, Client from, Client to, bool taken)
		{
			s.Serving = to;
			Server.Log(to + (taken ? " took " : " was handed ") + "the controls of " + s.Name + (from != null ? " from " + from : ""));
			if (from != null)
				Send(from, taken ? Msg.ControlsLost : Msg.RelinquishedControl, s.SharedSessionID);
			Send(to, taken ? Msg.ControlsTaken : Msg.AcquiredControl, s.SharedSessionID);
			if (from != null)
				foreach (Client member in s.Members)
					Send(member, Msg.ControlsHandedOver, s.SharedSessionID, from.Info, to.Info);
			SendToAll(Msg.SessionUpdated, s.Data());
		}

		/// <summary>The stand-in serving an AI session moves the base frequency of both channels.</summary>
		private void MoveAI(SharedSession s)
		{
			if (!Sessions.Contains(s) || s.Serving != null)
				return;
			double frequency = 400 + m_Random.Next(400);
			foreach (Client member in s.Members)
				for (int channel = 0; channel < 2; channel++)
					Send(member, Msg.TrackChanged, s.SharedSessionID, TrackComponent.BaseFrequency, channel, frequency);
			Server.Later(AIInterval, delegate { MoveAI(s); });
		}
	}
}
