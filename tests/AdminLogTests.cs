using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvoTra.Protocol;
using SolvoTra.Protocol.Log;
using SolvoTra.Stubs.Server;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// The network window's admin pages (Server Logs), against the server stand-in, for the user it makes Admin.
	/// </summary>
	[Collection("Online")]
	public class AdminLogTests
	{
		private readonly OnlineServer m_Online;

		public AdminLogTests(OnlineServer online)
		{
			m_Online = online;
		}

		private Desktop LoggedIn(string name, bool admin = false)
		{
			if (admin)
				LogsModule.Admin = name;
			m_Online.Server.AddAccount(name, name + "pw", "");
			Desktop d = new Desktop(m_Online, name, name + "pw").Connect();
			m_Online.Until(d.LoggedInAndInLobby);
			if (admin)
				m_Online.Until(() => HasAdminPages(d));
			return d;
		}

		private static bool HasAdminPages(Desktop d)
		{
			return Desktop.Field<TabControl>(d.Window, "NetworkTabControl").TabPages.Contains(Desktop.Field<TabPage>(d.Window, "ServerLogsPage"));
		}

		/// <summary>Creates a shared session and waits until the creator is in it; returns its ID.</summary>
		private static long InSession(Desktop d, string name)
		{
			ManualResetEvent joined = new ManualResetEvent(false);
			d.Net.SessionMod.OnJoined += (m, id, sid, serving, users, msgs, subject, trk, streaming) => joined.Set();
			d.Net.SessionMod.CreateSession(0, name, "");
			Assert.True(joined.WaitOne(30000), "no join");
			return d.Net.SessionMod.ActiveSession;
		}

		/// <summary>What the user does on the admin pages: a private handler of the window, on its thread.</summary>
		private void Click(Desktop d, string handler, object sender = null)
		{
			m_Online.UI(() => d.Window.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d.Window, new object[] { sender, EventArgs.Empty }));
		}

		private static List<string> Users(Desktop d)
		{
			return Desktop.Field<TreeView>(d.Window, "UsersTV").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
		}

		private static List<string> Items(Desktop d, string list)
		{
			return Desktop.Field<ListBox>(d.Window, list).Items.Cast<object>().Select(x => x.ToString()).ToList();
		}

		/// <summary>Double-clicks the entry of a log list with that name.</summary>
		private void Pick(Desktop d, string list, string name)
		{
			ListBox box = m_Online.UI(() => Desktop.Field<ListBox>(d.Window, list));
			m_Online.UI(() => box.SelectedItem = box.Items.Cast<LogAdvancedItem>().First(x => x.Name == name));
			Click(d, list + "_DoubleClick", box);
		}

		private string Text(Desktop d, string box)
		{
			return m_Online.UI(() => Desktop.Field<TextBox>(d.Window, box).Text);
		}

		[Fact]
		public void RefreshShowsTheOnlineUsersTheLoggedSessionsAndChatRoomsAndTheServerStatus()
		{
			using (Desktop root = LoggedIn("rootA", true))
			using (Desktop una = LoggedIn("una"))
			{
				InSession(una, "unas");
				Click(root, "AdminTC_DoubleClick");
				m_Online.Until(() => Users(root).Contains("una") && Users(root).Contains("rootA")
					&& Items(root, "SessionsLogsLB").Contains("unas (1,1)") && Items(root, "ChatroomsLogsLB").Exists(x => x.StartsWith("Lobby (")));
				m_Online.Until(() => Text(root, "ServerLogTB").Contains("Status, Shared sessions: "));
				Assert.Matches(@"Users online: ([2-9]|\d\d)", Text(root, "ServerLogTB"));
			}
		}

		[Fact]
		public void PickingASessionOrChatRoomShowsItsLog()
		{
			using (Desktop root = LoggedIn("rootB", true))
			using (Desktop val = LoggedIn("val"))
			{
				val.Type("Lobby", "hi all");
				m_Online.Until(() => root.Chat("Lobby").Contains("val > hi all"));
				long sid = InSession(val, "vals");
				ChatMessage msg = new ChatMessage(null, null);
				msg.AddPart(new ChatMessagePart("in session", Color.Black));
				ManualResetEvent said = new ManualResetEvent(false);
				val.Net.SessionMod.OnMessage += (m, id, session, message) => said.Set();
				val.Net.SessionMod.SendMessage(0, sid, msg);
				Assert.True(said.WaitOne(30000), "message not back");
				Click(root, "AdminTC_DoubleClick");
				m_Online.Until(() => Items(root, "SessionsLogsLB").Contains("vals (1,2)"));

				Pick(root, "SessionsLogsLB", "vals");
				m_Online.Until(() => Text(root, "SessionLogTB").Contains(", Message, val: in session"));
				Assert.Contains(", Join, val joined", Text(root, "SessionLogTB"));
				Pick(root, "ChatroomsLogsLB", "Lobby");
				m_Online.Until(() => Text(root, "ChatroomTB").Contains(", Message, val: hi all"));
				Assert.Contains(", Join, val joined", Text(root, "ChatroomTB"));
			}
		}

		[Fact]
		public void UsersConnectingChangingAndLeavingShowUpWhileThePageIsOpen()
		{
			using (Desktop root = LoggedIn("rootC", true))
			{
				Click(root, "AdminTC_DoubleClick");
				m_Online.Until(() => Users(root).Contains("rootC"));
				Desktop wes = LoggedIn("wes");
				m_Online.Until(() => Users(root).Contains("wes"));
				wes.Net.SessionMod.SendState(0, InSession(wes, "wess"), 42);
				TreeView users = m_Online.UI(() => Desktop.Field<TreeView>(root.Window, "UsersTV"));
				m_Online.Until(() => users.Nodes.Cast<TreeNode>().Any(n => n.Text == "wes" && n.Nodes.Cast<TreeNode>().Any(x => x.Text == "State: 42")));
				wes.Dispose();
				m_Online.Until(() => !Users(root).Contains("wes"));
			}
		}

		[Fact]
		public void AUserWhoIsNotAdminHasNoAdminPagesAndIsRefused()
		{
			using (Desktop xan = LoggedIn("xan"))
			{
				Assert.False(m_Online.UI(() => HasAdminPages(xan)));
				string error = null;
				ManualResetEvent refused = new ManualResetEvent(false);
				xan.Net.LogMod.OnError += (m, id, source, message) => { error = message; refused.Set(); };
				xan.Net.LogMod.SendGetOnlineUsers(0);
				Assert.True(refused.WaitOne(30000), "no answer");
				Assert.Equal("Access denied", error);
			}
		}
	}
}
