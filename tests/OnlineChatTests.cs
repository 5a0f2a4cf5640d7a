using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SolvoTra.Protocol;
using Xunit;

namespace SolvoTra.Tests
{
	[Collection("Online")]
	public class OnlineChatTests
	{
		private readonly OnlineServer m_Online;

		public OnlineChatTests(OnlineServer online)
		{
			m_Online = online;
		}

		[Fact]
		public void ConnectChecksTheVersionLogsInWithTheSavedUserAndJoinsTheLobby()
		{
			using (OnlineProgram ann = OnlineProgram.LoggedIn(m_Online, "ann"))
			{
				Assert.Contains("Version up to date", ann.Log);
				Assert.Equal("ann", ann.Run(p => p.App.NetSup.Me.Username));
				Assert.Contains("ann", ann.Members("Lobby"));
				// the network window is made on the main window's thread: under Mono its menus open blank otherwise
				Assert.False(ann.Run(p => Program.Field<ContextMenuStrip>(p.Network, "DirectoryCM").InvokeRequired));
			}
		}

		[Fact]
		public void AnotherServerVersionIsShownAndLogged()
		{
			m_Online.Server.Version = "9.9.9";
			try
			{
				using (OnlineProgram ada = OnlineProgram.LoggedIn(m_Online, "ada"))
				{
					ada.Reply("Version mismatch.", DialogResult.OK);
					Assert.Contains("servers version is 9.9.9", ada.Log);
				}
			}
			finally
			{
				m_Online.Server.Version = Versions.CurrentVersion;
			}
		}

		[Fact]
		public void AUserWithNoSavedPasswordRegistersThroughTheDialogAndLogsInWithTheAnsweredPassword()
		{
			using (OnlineProgram bea = OnlineProgram.Connecting("bea", ""))
			{
				bea.Fill("Register", "UsernameBox", "bea", "EMailBox", "bea@example.org");
				Program.Until(() => bea.LoggedInAndInLobby);
				Assert.Equal("bea", bea.Run(p => p.App.Config.Username));
				Assert.NotEqual("", bea.Run(p => p.App.Config.Password));
			}
		}

		[Fact]
		public void APasswordIsResetAndSetThroughTheirDialogsAndTheNextLoginTakesTheSetOne()
		{
			using (OnlineProgram dot = OnlineProgram.LoggedIn(m_Online, "dot"))
			{
				dot.Menu(MainForm.MenuOptions.ResetPassword);
				dot.Fill("Reset Password", "UsernameBox", "dot", "EMailBox", "dot@example.org");
				Program.Until(() => m_Online.Server.Accounts["dot"].Password != "dotpw");
				dot.Menu(MainForm.MenuOptions.SetPassword);
				dot.Fill("Set Password", "PasswordBox", "newpw1");
				Program.Until(() => m_Online.Server.Accounts["dot"].Password == "newpw1");
			}
			using (OnlineProgram again = OnlineProgram.Connecting("dot", "newpw1"))
				Program.Until(() => again.LoggedInAndInLobby);
		}

		[Fact]
		public void AWrongPasswordAndATakenNameAreRefusedAndShown()
		{
			m_Online.Server.AddAccount("eve", "evepw", "");
			using (OnlineProgram eve = OnlineProgram.Connecting("eve", "wrong"))
			{
				eve.Reply("Authentication Module", DialogResult.OK);
				Assert.Contains("Login error - Invalid password", eve.Log);
				Assert.False(eve.Run(p => p.App.NetSup.LoggedIn));
				// another user's attribute change, told to every connection, then the rooms list: still connected
				m_Online.Tell(null, User.ModuleID, User.UserMessages.AttributeAdded, 99UL, UserData.UserAttribute.Cam, true);
				m_Online.Tell(null, Communication.ModuleID, Communication.UserMessages.ChatRoomList, 0);
				Program.Until(() => eve.Log.Contains("Refreshing Chatrooms list"));
			}
			using (OnlineProgram eve = OnlineProgram.Connecting("eve", ""))
			{
				eve.Fill("Register", "UsernameBox", "eve", "EMailBox", "eve@example.org");
				eve.Reply("Authentication Module", DialogResult.OK);
				Assert.Contains("Username already taken", eve.Log);
			}
		}

		[Fact]
		public void RoomsAreCreatedWithAndWithoutPasswordAndAWrongPasswordIsRefused()
		{
			using (OnlineProgram fay = OnlineProgram.LoggedIn(m_Online, "fay"))
			using (OnlineProgram gus = OnlineProgram.LoggedIn(m_Online, "gus"))
			{
				fay.Do(p =>
				{
					p.App.NetSup.ChatMod.CreateRoom(0, "open", "");
					p.App.NetSup.ChatMod.CreateRoom(0, "closed", "key");
				});
				Program.Until(() => fay.Room("open") != null && fay.Room("closed") != null);

				gus.Do(p => p.App.NetSup.ChatMod.Join(0, "closed", "nokey"));
				gus.Reply("Chat Module", DialogResult.OK);
				Assert.Contains("Failed to join: InvalidPassword", gus.Log);
				gus.Do(p =>
				{
					p.App.NetSup.ChatMod.Join(0, "closed", "key");
					p.App.NetSup.ChatMod.Join(0, "open", null);
				});
				Program.Until(() => gus.Room("open") != null && gus.Room("closed") != null);
			}
		}

		[Fact]
		public void AUserKickedFromOneRoomStaysInTheOthers()
		{
			using (OnlineProgram ida = OnlineProgram.LoggedIn(m_Online, "ida"))
			using (OnlineProgram joe = OnlineProgram.LoggedIn(m_Online, "joe"))
			{
				ida.Do(p => p.App.NetSup.ChatMod.CreateRoom(0, "games", ""));
				Program.Until(() => ida.Room("games") != null);
				joe.Do(p => p.App.NetSup.ChatMod.Join(0, "games", null));
				Program.Until(() => ida.Members("games").Contains("joe"));
				// the stand-in's kick, said by the room's creator
				ida.Type("games", "/kick joe");
				Program.Until(() => joe.Room("games") == null && !ida.Members("games").Contains("joe"));
				Assert.NotNull(joe.Room("Lobby"));
				joe.Type("Lobby", "still in");
				Program.Until(() => ida.Chat("Lobby").Contains("joe > still in"));
			}
		}

		[Fact]
		public void MessagesAreSeenByBothAndPrivateOnesOnlyByTheTwo()
		{
			using (OnlineProgram hal = OnlineProgram.LoggedIn(m_Online, "hal"))
			using (OnlineProgram ivy = OnlineProgram.LoggedIn(m_Online, "ivy"))
			using (OnlineProgram jon = OnlineProgram.LoggedIn(m_Online, "jon"))
			{
				Program.Until(() => hal.Members("Lobby").Contains("jon"));
				hal.Type("Lobby", "hello all");
				Program.Until(() => ivy.Chat("Lobby").Contains("hal > hello all") && jon.Chat("Lobby").Contains("hal > hello all") && hal.Chat("Lobby").Contains("hello all"));

				// what a double-click on ivy sends with the typed text
				hal.Do((p, to) =>
				{
					ChatMessage pm = new ChatMessage(null, to);
					pm.AddPart(new ChatMessagePart("just you", Color.Black));
					p.App.NetSup.ChatMod.SendMessage(0, "Lobby", pm);
				}, ivy.Run(p => p.App.NetSup.Me));
				hal.Type("Lobby", "after");
				Program.Until(() => jon.Chat("Lobby").Contains("after") && ivy.Chat("Lobby").Contains("after") && hal.Chat("Lobby").Contains("after"));
				Assert.Contains("[PM To ivy] ", ivy.Chat("Lobby"));
				Assert.Contains("just you", hal.Chat("Lobby"));
				Assert.DoesNotContain("just you", jon.Chat("Lobby"));
			}
		}

		[Fact]
		public void TheMemberListFollowsJoinsAndAUserLeavingByClosingTheWindow()
		{
			using (OnlineProgram kim = OnlineProgram.LoggedIn(m_Online, "kim"))
			using (OnlineProgram lou = OnlineProgram.LoggedIn(m_Online, "lou"))
			{
				Program.Until(() => kim.Members("Lobby").Contains("lou") && lou.Members("Lobby").Contains("kim"));
				lou.Do(p => p.Room("Lobby").Close());
				Program.Until(() => !kim.Members("Lobby").Contains("lou"));
				// the part told once more
				m_Online.Tell("kim", Communication.ModuleID, Communication.UserMessages.AnotherUserParted,
					kim.Run(p => Array.Find(p.App.NetSup.ChatMod.ChatRooms, r => r.Name == "Lobby").RoomID), m_Online.OnlineUserID("lou"));
				kim.Type("Lobby", "still in");
				Program.Until(() => kim.Chat("Lobby").Contains("kim > still in"));
			}
		}

		[Fact]
		public void ClosingTheNetworkWindowDisconnectsAndTheOtherUserSeesTheUserLeave()
		{
			using (OnlineProgram max = OnlineProgram.LoggedIn(m_Online, "max"))
			using (OnlineProgram ned = OnlineProgram.LoggedIn(m_Online, "ned"))
			{
				Program.Until(() => max.Members("Lobby").Contains("ned"));
				ned.Do(p => p.Network.Close());
				Program.Until(() => !max.Members("Lobby").Contains("ned") && ned.Room("Lobby") == null && !ned.Run(p => p.App.NetSup.LoggedIn));
			}
		}

		[Fact]
		public void AfterADisconnectAndAConnectTheUserStaysInTheLobby()
		{
			using (OnlineProgram oda = OnlineProgram.LoggedIn(m_Online, "oda"))
			using (OnlineProgram pia = OnlineProgram.LoggedIn(m_Online, "pia"))
			{
				pia.Menu(MainForm.MenuOptions.Disconnect);
				Program.Until(() => !oda.Members("Lobby").Contains("pia") && pia.Room("Lobby") == null);
				// a user's next click: the socket ends its disconnection after the windows closed
				Thread.Sleep(500);
				pia.Menu(MainForm.MenuOptions.Connect);
				Program.Until(() => pia.LoggedInAndInLobby && oda.Members("Lobby").Contains("pia"));
				// LorriVio resends a packet it holds unanswered after 2 s: the Part the old Lobby window sent on closing
				Thread.Sleep(3000);
				pia.Type("Lobby", "still here");
				Program.Until(() => oda.Chat("Lobby").Contains("pia > still here"));
				Assert.Contains("pia", oda.Members("Lobby"));
			}
		}
	}
}
