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

		private OnlineProgram LoggedIn(string name, bool admin = false)
		{
			if (admin)
				LogsModule.Admin = name;
			OnlineProgram d = OnlineProgram.LoggedIn(m_Online, name);
			if (admin)
				Program.Until(() => HasAdminPages(d));
			return d;
		}

		private static bool HasAdminPages(OnlineProgram d)
		{
			return d.Run(p => Program.Field<TabControl>(p.Network, "NetworkTabControl").TabPages.Contains(Program.Field<TabPage>(p.Network, "ServerLogsPage")));
		}

		/// <summary>Creates a shared session and waits until the creator is in it; returns its ID.</summary>
		private static long InSession(OnlineProgram d, string name)
		{
			d.Do((p, n) => p.Mod.CreateSession(0, n, ""), name);
			Program.Until(() => d.Session != null);
			return d.Run(p => p.Mod.ActiveSession);
		}

		/// <summary>What the user does on the admin pages: a private handler of the window, on its thread.</summary>
		private static void Click(OnlineProgram d, string handler)
		{
			d.Do((p, h) => Program.Call(p.Network, h, null, EventArgs.Empty), handler);
		}

		private static List<string> Users(OnlineProgram d)
		{
			return d.Run(p => Program.Field<TreeView>(p.Network, "UsersTV").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList());
		}

		private static List<string> Items(OnlineProgram d, string list)
		{
			return d.Run((p, l) => Program.Field<ListBox>(p.Network, l).Items.Cast<object>().Select(x => x.ToString()).ToList(), list);
		}

		/// <summary>Double-clicks the entry of a log list with that name.</summary>
		private static void Pick(OnlineProgram d, string list, string name)
		{
			d.Do((p, a) =>
			{
				ListBox box = Program.Field<ListBox>(p.Network, a[0]);
				box.SelectedItem = box.Items.Cast<LogAdvancedItem>().First(x => x.Name == a[1]);
				Program.Call(p.Network, a[0] + "_DoubleClick", box, EventArgs.Empty);
			}, new[] { list, name });
		}

		private static string Text(OnlineProgram d, string box)
		{
			return d.Run((p, b) => Program.Field<TextBox>(p.Network, b).Text, box);
		}

		[Fact]
		public void RefreshShowsTheOnlineUsersTheLoggedSessionsAndChatRoomsAndTheServerStatus()
		{
			using (OnlineProgram root = LoggedIn("rootA", true))
			using (OnlineProgram una = LoggedIn("una"))
			{
				InSession(una, "unas");
				Click(root, "AdminTC_DoubleClick");
				Program.Until(() => Users(root).Contains("una") && Users(root).Contains("rootA")
					&& Items(root, "SessionsLogsLB").Contains("unas (1,1)") && Items(root, "ChatroomsLogsLB").Exists(x => x.StartsWith("Lobby (")));
				Program.Until(() => Text(root, "ServerLogTB").Contains("Status, Shared sessions: "));
				Assert.Matches(@"Users online: ([2-9]|\d\d)", Text(root, "ServerLogTB"));
			}
		}

		[Fact]
		public void PickingASessionOrChatRoomShowsItsLog()
		{
			using (OnlineProgram root = LoggedIn("rootB", true))
			using (OnlineProgram val = LoggedIn("val"))
			{
				val.Type("Lobby", "hi all");
				Program.Until(() => root.Chat("Lobby").Contains("val > hi all"));
				InSession(val, "vals");
				val.Do(p => p.Control<TextBox>("MessageTB").Text = "in session" + Environment.NewLine);
				Program.Until(() => val.SessionChat.Contains("in session"));
				Click(root, "AdminTC_DoubleClick");
				Program.Until(() => Items(root, "SessionsLogsLB").Contains("vals (1,2)"));

				Pick(root, "SessionsLogsLB", "vals");
				Program.Until(() => Text(root, "SessionLogTB").Contains(", Message, val: in session"));
				Assert.Contains(", Join, val joined", Text(root, "SessionLogTB"));
				Pick(root, "ChatroomsLogsLB", "Lobby");
				Program.Until(() => Text(root, "ChatroomTB").Contains(", Message, val: hi all"));
				Assert.Contains(", Join, val joined", Text(root, "ChatroomTB"));
			}
		}

		[Fact]
		public void UsersConnectingChangingAndLeavingShowUpWhileThePageIsOpen()
		{
			using (OnlineProgram root = LoggedIn("rootC", true))
			{
				Click(root, "AdminTC_DoubleClick");
				Program.Until(() => Users(root).Contains("rootC"));
				OnlineProgram wes = LoggedIn("wes");
				Program.Until(() => Users(root).Contains("wes"));
				wes.Do((p, id) => p.Mod.SendState(0, id, 42), InSession(wes, "wess"));
				Program.Until(() => root.Run(p => Program.Field<TreeView>(p.Network, "UsersTV").Nodes.Cast<TreeNode>()
					.Any(n => n.Text == "wes" && n.Nodes.Cast<TreeNode>().Any(x => x.Text == "State: 42"))));
				wes.Dispose();
				Program.Until(() => !Users(root).Contains("wes"));
			}
		}

		[Fact]
		public void AUserWhoIsNotAdminHasNoAdminPages()
		{
			using (OnlineProgram xan = LoggedIn("xan"))
				Assert.False(HasAdminPages(xan));
		}
	}
}
