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
	/// desktop client (NetSupport, OnlineChatTests.cs) in the same room. Every step waits on an event.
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
			m_Online.Server.AddAccount("dan", "danpw", "");
			ManualResetEvent danIn = new ManualResetEvent(false), danJoined = new ManualResetEvent(false), guestJoined = new ManualResetEvent(false),
				webLine = new ManualResetEvent(false), guestParted = new ManualResetEvent(false);
			ulong guest = 0;
			Desktop dan = new Desktop(m_Online, "dan", "danpw");
			// joins the Lobby from the room list: the automatic join needs the network window shown within the
			// stand-in's delay, which a loaded machine may miss
			dan.Config.AutoJoinLobby = false;
			dan.Net.AuthMod.OnLoggedIn += (m, id, user) => danIn.Set();
			dan.Net.ChatMod.OnJoined += (m, id, room, users, msgs) => danJoined.Set();
			dan.Net.ChatMod.OnAnotherUserJoined += (m, id, room, user) => { if (user.OnlineUserID == guest) guestJoined.Set(); };
			dan.Net.ChatMod.OnMessage += (m, id, room, msg) => { if (msg.ToString() == "hello from the web") webLine.Set(); };
			dan.Net.ChatMod.OnAnotherUserParted += (m, id, room, user) => { if (user == guest) guestParted.Set(); };

			WebNetSupport web = new WebNetSupport();
			ManualResetEvent connected = new ManualResetEvent(false), rooms = new ManualResetEvent(false), desktopLine = new ManualResetEvent(false);
			web.OnConnected += s => connected.Set();
			web.ChatMod.OnChatRoomList += (m, id, list) => rooms.Set();
			try
			{
				dan.Connect();
				Assert.True(danIn.WaitOne(Timeout));
				dan.Net.ChatMod.Join(0, "Lobby", "");
				Assert.True(danJoined.WaitOne(Timeout));
				m_Online.Until(() => dan.Room("Lobby") != null);

				web.Connect("127.0.0.1");
				Assert.True(connected.WaitOne(Timeout));
				web.AuthMod.ServiceLogin(0, "gate", "gatepw");
				Assert.True(rooms.WaitOne(Timeout));
				Assert.True(web.LoggedIn);

				guest = web.AuthMod.SyncAddServiceUser(0, User.ServiceUserTypes.TempWebUser, "10.1.2.3", Timeout);
				Assert.NotEqual(0UL, guest);
				Assert.Equal(Communication.JoinResult.Joined, web.ChatMod.SyncJoin(guest, "Lobby", "", Timeout));
				long lobbyID = Array.Find(web.ChatMod.ChatRooms, r => r.Name == "Lobby").RoomID;
				WebChatRoom lobby = web.GetWebChatRoom(lobbyID);
				Assert.Contains(lobby.Users, u => u.Username == "dan");
				Assert.True(guestJoined.WaitOne(Timeout));

				// the room's own handler, subscribed at the join, has stored the message when this one runs
				web.ChatMod.OnMessage += (m, id, room, msg) => { if (msg.ToString() == "hello from the desktop") desktopLine.Set(); };
				lobby.SendMessage(guest, new ChatMessage(null, null, new ChatMessagePart("hello from the web", Color.Black)));
				Assert.True(webLine.WaitOne(Timeout));
				dan.Type("Lobby", "hello from the desktop");
				Assert.True(desktopLine.WaitOne(Timeout));
				Assert.Contains(lobby.Messages, msg => msg.ToString() == "hello from the desktop" && msg.CreatingUser.Username == "dan");
				Assert.Single(lobby.Messages, msg => msg.ToString() == "hello from the web");

				Assert.True(web.AuthMod.SyncRemoveServiceUser(0, guest, Timeout));
				Assert.True(guestParted.WaitOne(Timeout));
				// its last web user gone, the gateway has left the room
				Assert.Null(web.GetWebChatRoom(lobbyID));
			}
			finally
			{
				web.Disconnect("test over");
				dan.Dispose();
			}
		}
	}
}
