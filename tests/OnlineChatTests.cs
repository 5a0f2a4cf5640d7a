using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvoTra.Network;
using SolvoTra.Network.Forms;
using SolvoTra.Protocol;
using SolvoTra.Settings;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// The server stand-in on 17581 (NetSupport reaches a server only on that port), and a UI thread whose
	/// window holds the windows the network opens, as the program's main window does. Shared by the online tests.
	/// </summary>
	public class OnlineServer : IDisposable
	{
		public readonly SolvoTra.Stubs.Server.Server Server = new SolvoTra.Stubs.Server.Server();
		public Form Main;

		public OnlineServer()
		{
			Server.Start(IPAddress.Loopback, SolvoTra.Protocol.Protocol.DefaultPort);
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				Main = new Form();
				Main.IsMdiContainer = true;
				Main.Load += (f, e) => ready.Set();
				Application.Run(Main);
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ready.WaitOne();
		}

		public T UI<T>(Func<T> f)
		{
			return (T)Main.Invoke(f);
		}

		public void UI(Action f)
		{
			Main.Invoke(f);
		}

		/// <summary>Waits until cond, read on the UI thread, holds.</summary>
		public void Until(Func<bool> cond)
		{
			for (int i = 0; i < 300; i++)
			{
				if (UI(cond))
					return;
				Thread.Sleep(50);
			}
			Assert.True(UI(cond), "timed out");
		}

		public void Dispose()
		{
			Server.Stop();
			UI(() => Application.ExitThread());
		}
	}

	[CollectionDefinition("Online")]
	public class OnlineCollection : ICollectionFixture<OnlineServer> { }

	/// <summary>
	/// One copy of the program's online side: NetSupport with its own settings, joined as MainApp joins it
	/// (the network window and each joined room's window shown, typed lines sent, windows closed on disconnect).
	/// </summary>
	public class Desktop : IDisposable
	{
		private readonly OnlineServer m_Online;
		public readonly Configuration Config = new Configuration(false);
		public readonly NetSupport Net;
		public NetSupportForm Window;
		public readonly List<ChatRoomForm> Rooms = new List<ChatRoomForm>();

		public Desktop(OnlineServer online, string username, string password)
		{
			m_Online = online;
			Config.Username = username;
			Config.Password = password;
			Net = new NetSupport(Config);
			Net.OnFormCreated += (n, form) => { Window = form; Show(form); };
			// what the user types into the registration dialog
			Net.OnRequireToRegister += n => Net.AuthMod.Register(0, username, username + "@example.org");
			Net.ChatMod.OnJoined += (m, id, roomID, users, msgs) =>
			{
				ChatRoomForm room = new ChatRoomForm(Net.ChatMod.GetChatRoomData(roomID), Net.ChatMod, new Font("Times new roman", 12), Color.Black, users, msgs);
				room.OnMessage += (f, msg) => Net.ChatMod.SendMessage(0, f.RoomName, msg);
				room.Closed += (f, e) => { lock (Rooms) Rooms.Remove(room); };
				lock (Rooms) Rooms.Add(room);
				Show(room);
			};
			Net.OnDisconnected += (n, reason) => m_Online.Main.BeginInvoke((Action)delegate
			{
				foreach (ChatRoomForm room in Rooms.ToArray())
					room.Close();
			});
		}

		/// <summary>As the main window's AddForm: a child window of it, shown on its thread.</summary>
		private void Show(Form form)
		{
			m_Online.Main.BeginInvoke((Action)delegate
			{
				form.MdiParent = m_Online.Main;
				form.Show();
			});
		}

		/// <summary>The Connect menu option, clicked on the main window's thread.</summary>
		public Desktop Connect()
		{
			m_Online.UI(() => Net.Connect());
			return this;
		}

		/// <summary>The network window's log (UI thread).</summary>
		public string Log
		{
			get { return Window != null && Window.Created ? Field<TextBox>(Window, "LogTB").Text : ""; }
		}

		/// <summary>The open window of a joined room, or null (UI thread).</summary>
		public ChatRoomForm Room(string name)
		{
			lock (Rooms)
				return Rooms.Find(r => r.RoomName == name && r.Created);
		}

		/// <summary>A room window's chat text (UI thread).</summary>
		public string Chat(string room)
		{
			return Field<RichTextBox>(Room(room), "ChatlogRTB").Text;
		}

		/// <summary>A room window's member list (UI thread).</summary>
		public List<string> Members(string room)
		{
			List<string> names = new List<string>();
			foreach (TreeNode node in Field<TreeView>(Room(room), "UsersTV").Nodes)
				names.Add(node.Text);
			return names;
		}

		/// <summary>Types a line into a room window and presses Enter, which adds the platform's new line.</summary>
		public void Type(string room, string text)
		{
			m_Online.UI(() => Field<TextBox>(Room(room), "textBox1").Text = text + Environment.NewLine);
		}

		public bool LoggedInAndInLobby()
		{
			return Log.Contains("Logged In.") && Room("Lobby") != null;
		}

		public void Dispose()
		{
			Net.Disconnect("test over");
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}
	}

	[Collection("Online")]
	public class OnlineChatTests
	{
		private readonly OnlineServer m_Online;

		public OnlineChatTests(OnlineServer online)
		{
			m_Online = online;
		}

		private Desktop LoggedIn(string name)
		{
			m_Online.Server.AddAccount(name, name + "pw", name + "@example.org");
			Desktop d = new Desktop(m_Online, name, name + "pw").Connect();
			m_Online.Until(d.LoggedInAndInLobby);
			return d;
		}

		/// <summary>Closes the message box the client shows for a refusal and returns its caption.</summary>
		private string CloseMessageBox()
		{
			Form box = null;
			for (int i = 0; i < 200 && box == null; i++)
			{
				Thread.Sleep(50);
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm")
						box = f;
			}
			Assert.NotNull(box);
			string caption = box.Text;
			box.Invoke((Action)box.Close);
			return caption;
		}

		[Fact]
		public void ConnectChecksTheVersionLogsInWithTheSavedUserAndJoinsTheLobby()
		{
			m_Online.Server.AddAccount("ann", "annpw", "");
			using (Desktop ann = new Desktop(m_Online, "ann", "annpw").Connect())
			{
				m_Online.Until(ann.LoggedInAndInLobby);
				Assert.Contains("Version up to date", m_Online.UI(() => ann.Log));
				Assert.Equal("ann", ann.Net.Me.Username);
				Assert.Equal("Lobby", ann.Net.ChatMod.GetChatRoomData(1).Name);
			}
		}

		[Fact]
		public void AnotherServerVersionIsLogged()
		{
			m_Online.Server.Version = "9.9.9";
			try
			{
				using (Desktop ada = LoggedIn("ada"))
					Assert.Contains("servers version is 9.9.9", m_Online.UI(() => ada.Log));
			}
			finally
			{
				m_Online.Server.Version = Versions.CurrentVersion;
			}
		}

		[Fact]
		public void AUserWithNoSavedPasswordRegistersAndLogsInWithTheAnsweredPassword()
		{
			using (Desktop bea = new Desktop(m_Online, "bea", "").Connect())
			{
				m_Online.Until(bea.LoggedInAndInLobby);
				Assert.Equal("bea", bea.Config.Username);
				Assert.NotEqual("", bea.Config.Password);
			}
		}

		[Fact]
		public void ResetPasswordIsAnswered()
		{
			using (Desktop cid = LoggedIn("cid"))
			{
				ManualResetEvent reset = new ManualResetEvent(false);
				cid.Net.AuthMod.OnPasswordReset += (m, id) => reset.Set();
				cid.Net.AuthMod.ResetPassword(0, "cid", "cid@example.org");
				Assert.True(reset.WaitOne(10000));
			}
		}

		[Fact]
		public void ASetPasswordIsTheOneTheNextLoginTakes()
		{
			using (Desktop dot = LoggedIn("dot"))
			{
				ManualResetEvent set = new ManualResetEvent(false);
				dot.Net.AuthMod.OnPasswordSet += (m, id) => set.Set();
				dot.Net.AuthMod.SetPassword(0, "newpw1");
				Assert.True(set.WaitOne(10000));
			}
			using (Desktop again = new Desktop(m_Online, "dot", "newpw1").Connect())
				m_Online.Until(again.LoggedInAndInLobby);
		}

		[Fact]
		public void AWrongPasswordAndATakenNameAreRefusedAndShown()
		{
			m_Online.Server.AddAccount("eve", "evepw", "");
			using (Desktop eve = new Desktop(m_Online, "eve", "wrong").Connect())
			{
				Assert.Equal("Authentication Module", CloseMessageBox());
				Assert.Contains("Login error - Invalid password", m_Online.UI(() => eve.Log));
				Assert.False(eve.Net.LoggedIn);
			}
			using (Desktop eve = new Desktop(m_Online, "eve", "").Connect())
			{
				Assert.Equal("Authentication Module", CloseMessageBox());
				Assert.Contains("Username already taken", m_Online.UI(() => eve.Log));
			}
		}

		[Fact]
		public void RoomsAreCreatedWithAndWithoutPasswordAndAWrongPasswordIsRefused()
		{
			using (Desktop fay = LoggedIn("fay"))
			using (Desktop gus = LoggedIn("gus"))
			{
				fay.Net.ChatMod.CreateRoom(0, "open", "");
				fay.Net.ChatMod.CreateRoom(0, "closed", "key");
				m_Online.Until(() => fay.Room("open") != null && fay.Room("closed") != null);

				gus.Net.ChatMod.Join(0, "closed", "nokey");
				Assert.Equal("Chat Module", CloseMessageBox());
				Assert.Contains("Failed to join: InvalidPassword", m_Online.UI(() => gus.Log));
				gus.Net.ChatMod.Join(0, "closed", "key");
				gus.Net.ChatMod.Join(0, "open", null);
				m_Online.Until(() => gus.Room("open") != null && gus.Room("closed") != null);
			}
		}

		[Fact]
		public void MessagesAreSeenByBothAndPrivateOnesOnlyByTheTwo()
		{
			using (Desktop hal = LoggedIn("hal"))
			using (Desktop ivy = LoggedIn("ivy"))
			using (Desktop jon = LoggedIn("jon"))
			{
				m_Online.Until(() => hal.Members("Lobby").Contains("jon"));
				hal.Type("Lobby", "hello all");
				m_Online.Until(() => ivy.Chat("Lobby").Contains("hal > hello all") && jon.Chat("Lobby").Contains("hal > hello all") && hal.Chat("Lobby").Contains("hello all"));

				ChatMessage pm = new ChatMessage(null, ivy.Net.Me);
				pm.AddPart(new ChatMessagePart("just you", Color.Black));
				hal.Net.ChatMod.SendMessage(0, "Lobby", pm);
				hal.Type("Lobby", "after");
				m_Online.Until(() => jon.Chat("Lobby").Contains("after") && ivy.Chat("Lobby").Contains("after") && hal.Chat("Lobby").Contains("after"));
				Assert.Contains("[PM To ivy] ", m_Online.UI(() => ivy.Chat("Lobby")));
				Assert.Contains("just you", m_Online.UI(() => hal.Chat("Lobby")));
				Assert.DoesNotContain("just you", m_Online.UI(() => jon.Chat("Lobby")));
			}
		}

		[Fact]
		public void TheMemberListFollowsJoinsAndAUserLeavingByClosingTheWindow()
		{
			using (Desktop kim = LoggedIn("kim"))
			using (Desktop lou = LoggedIn("lou"))
			{
				m_Online.Until(() => kim.Members("Lobby").Contains("lou") && lou.Members("Lobby").Contains("kim"));
				m_Online.UI(() => lou.Room("Lobby").Close());
				m_Online.Until(() => !kim.Members("Lobby").Contains("lou"));
			}
		}

		[Fact]
		public void DisconnectClosesTheWindowsAndTheOtherUserSeesTheUserLeave()
		{
			using (Desktop max = LoggedIn("max"))
			using (Desktop ned = LoggedIn("ned"))
			{
				m_Online.Until(() => max.Members("Lobby").Contains("ned"));
				m_Online.UI(() => ned.Window.Close());
				m_Online.Until(() => !max.Members("Lobby").Contains("ned") && ned.Room("Lobby") == null && !ned.Net.LoggedIn);
			}
		}
	}
}
