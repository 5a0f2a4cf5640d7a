using System;
using System.Drawing;
using System.Threading;
using SolvoTra.Network;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// A web chat gateway's part (examples/WebGateway) through WebNetSupport on the stand-in's port 17582, with a
	/// copy of the program in the same room. Every step waits on an event.
	/// </summary>
	[Collection("Online")]
	public class WebGatewayTests
	{
		private const int Timeout = 120000;
		private readonly OnlineServer m_Online;

		public WebGatewayTests(OnlineServer online)
		{
			m_Online = online;
		}

		[Fact]
		public void AWebUserAddedByTheGatewayChatsInTheLobbyWithADesktopClientUntilRemoved()
		{
			m_Online.Server.AddAccount("gate", "gatepw", "");
			OnlineProgram dan = OnlineProgram.LoggedIn(m_Online, "dan");

			WebNetSupport web = new WebNetSupport();
			ManualResetEvent connected = new ManualResetEvent(false), rooms = new ManualResetEvent(false), desktopLine = new ManualResetEvent(false);
			web.OnConnected += s => connected.Set();
			web.ChatMod.OnChatRoomList += (m, id, list) => rooms.Set();
			try
			{
				web.Connect("127.0.0.1");
				Assert.True(connected.WaitOne(Timeout));
				web.AuthMod.ServiceLogin(0, "gate", "gatepw");
				Assert.True(rooms.WaitOne(Timeout));
				Assert.True(web.LoggedIn);

				ulong guest = web.AuthMod.SyncAddServiceUser(0, User.ServiceUserTypes.TempWebUser, "10.1.2.3", Timeout);
				Assert.NotEqual(0UL, guest);
				Assert.Equal(Communication.JoinResult.Joined, web.ChatMod.SyncJoin(guest, "Lobby", "", Timeout));
				long lobbyID = Array.Find(web.ChatMod.ChatRooms, r => r.Name == "Lobby").RoomID;
				WebChatRoom lobby = web.GetWebChatRoom(lobbyID);
				Assert.Contains(lobby.Users, u => u.Username == "dan");
				string name = Array.Find(lobby.Users, u => u.OnlineUserID == guest).Username;
				Program.Until(() => dan.Members("Lobby").Contains(name));

				// the room's own handler, subscribed at the join, has stored the message when this one runs
				web.ChatMod.OnMessage += (m, id, room, msg) => { if (msg.ToString() == "hello from the desktop") desktopLine.Set(); };
				lobby.SendMessage(guest, new ChatMessage(null, null, new ChatMessagePart("hello from the web", Color.Black)));
				Program.Until(() => dan.Chat("Lobby").Contains("hello from the web"));
				dan.Type("Lobby", "hello from the desktop");
				Assert.True(desktopLine.WaitOne(Timeout));
				Assert.Contains(lobby.Messages, msg => msg.ToString() == "hello from the desktop" && msg.CreatingUser.Username == "dan");
				Assert.Single(lobby.Messages, msg => msg.ToString() == "hello from the web");

				Assert.True(web.AuthMod.SyncRemoveServiceUser(0, guest, Timeout));
				Program.Until(() => !dan.Members("Lobby").Contains(name));
				// its last web user gone, the gateway has left the room
				Assert.Null(web.GetWebChatRoom(lobbyID));
			}
			finally
			{
				web.Disconnect("test over");
				dan.Dispose();
			}
		}

		[Fact]
		public void TheBlockingServiceLoginAndAddUserReturnTheirOwnReplies()
		{
			m_Online.Server.AddAccount("gate", "gatepw", "");
			WebNetSupport web = new WebNetSupport();
			AutoResetEvent connected = new AutoResetEvent(false), disconnected = new AutoResetEvent(false), added = new AutoResetEvent(false);
			ulong late = 0;
			web.OnConnected += s => connected.Set();
			web.OnDisconnected += (s, reason) => disconnected.Set();
			web.AuthMod.OnServiceUserAdded += (m, id, user) => { late = late == 0 ? user : late; added.Set(); };
			try
			{
				web.Connect("127.0.0.1");
				Assert.True(connected.WaitOne(Timeout));
				Assert.True(web.AuthMod.SyncServiceLogin(0, "gate", "gatepw", 10000));
				Assert.True(web.LoggedIn);

				// an add that gave up at once, whose reply comes afterwards, and the next add
				web.AuthMod.SyncAddServiceUser(0, User.ServiceUserTypes.TempWebUser, "10.1.2.3", 0);
				Assert.True(added.WaitOne(Timeout));
				// the reply's subscribers run before it signals the blocking add: wait for that signal
				Program.Until(() => Equals(Program.Field<object>(Program.Field<object>(web.AuthMod, "SyncServiceUserAddedEvent"), "m_Tag"), late));
				ulong next = web.AuthMod.SyncAddServiceUser(0, User.ServiceUserTypes.TempWebUser, "10.1.2.4", Timeout);
				Assert.NotEqual(0UL, next);
				Assert.NotEqual(late, next);

				// a login after a disconnect and a connect
				web.Disconnect("again");
				Assert.True(disconnected.WaitOne(Timeout));
				web.Connect("127.0.0.1");
				Assert.True(connected.WaitOne(Timeout));
				Assert.True(web.AuthMod.SyncServiceLogin(0, "gate", "gatepw", 10000));
			}
			finally
			{
				web.Disconnect("test over");
			}
		}
	}
}
