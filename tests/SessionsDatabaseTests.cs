using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvoTra.Network.Forms;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// The network window's sessions database page, in the program connected to the server stand-in. Each
	/// test works in directories of its own: the stand-in's tree is shared by the online tests.
	/// </summary>
	[Collection("Online")]
	public class SessionsDatabaseTests
	{
		private readonly OnlineServer m_Online;

		public SessionsDatabaseTests(OnlineServer online)
		{
			m_Online = online;
		}

		private static TreeView Tree(OnlineProgram p)
		{
			return Desktop.Field<TreeView>(p.Network, "DirTV");
		}

		/// <summary>Every directory in the tree, as "Root/a/b" (UI thread).</summary>
		private static List<string> Dirs(OnlineProgram p)
		{
			List<string> dirs = new List<string>();
			foreach (TreeNode n in Tree(p).Nodes)
				AddDirs(n, n.Text, dirs);
			return dirs;
		}

		private static void AddDirs(TreeNode node, string path, List<string> dirs)
		{
			dirs.Add(path);
			foreach (TreeNode n in node.Nodes)
				AddDirs(n, path + "/" + n.Text, dirs);
		}

		private static TreeNode Node(OnlineProgram p, string path)
		{
			TreeNode node = Tree(p).Nodes[0];
			foreach (string name in path.Split('/').Skip(1))
				node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
			return node;
		}

		private static long ID(OnlineProgram p, string path)
		{
			return ((SDBFile)Node(p, path).Tag).FileID;
		}

		/// <summary>The sessions listed for the selected directory, as "name, uploader, length, description".</summary>
		private static List<string> Listed(OnlineProgram p)
		{
			return Desktop.Field<ListView>(p.Network, "SessionsListView").Items.Cast<ListViewItem>()
				.Select(i => string.Join(", ", i.Text, i.SubItems[3].Text, i.SubItems[4].Text, i.SubItems[5].Text)).ToList();
		}

		/// <summary>Selects a listed session, as a click on it does.</summary>
		private static long Select(OnlineProgram p, string name)
		{
			ListViewItem item = Desktop.Field<ListView>(p.Network, "SessionsListView").Items.Cast<ListViewItem>().Single(i => i.Text == name);
			item.Selected = true;
			return ((SDBFile)item.Tag).FileID;
		}

		/// <summary>The user opens the database page and clicks a directory.</summary>
		private void Open(OnlineProgram p, string path)
		{
			m_Online.UI(() =>
			{
				Desktop.Field<TabControl>(p.Network, "NetworkTabControl").SelectedTab = Desktop.Field<TabPage>(p.Network, "SessionDB");
				Tree(p).SelectedNode = Node(p, path);
			});
		}

		/// <summary>A new directory under the root, as Create in the directory menu with the root selected.</summary>
		private void CreateDir(OnlineProgram p, long parent, string name)
		{
			MethodInfo create = typeof(NetSupportForm).GetMethod("CreateDir", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(long), typeof(string) }, null);
			m_Online.UI(() => create.Invoke(p.Network, new object[] { parent, name }));
		}

		/// <summary>A session file dragged from the file manager onto the session list of the open directory.</summary>
		private void Drop(OnlineProgram p, string name, double seconds)
		{
			Session session = new Session(2);
			session.Session_Name = name;
			session[0].TrackName = name + " track";
			session[0].TrackTime = seconds;
			string file = Path.Combine(Path.GetTempPath(), name + ".SmrtStm2");
			File.WriteAllBytes(file, session.Serialize());
			DragEventArgs drag = new DragEventArgs(new DataObject("FileNameW", new[] { file }), 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
			m_Online.UI(() =>
			{
				OnlineProgram.Call(p.Network, "SessionsListView_DragEnter", null, drag);
				OnlineProgram.Call(p.Network, "SessionsListView_DragDrop", null, drag);
			});
		}

		/// <summary>p logged in, with a directory of its own under the root, open.</summary>
		private OnlineProgram WithDir(string user, string dir)
		{
			OnlineProgram p = new OnlineProgram(m_Online, user);
			m_Online.Until(() => Dirs(p).Contains("Root/Public"));
			Open(p, "Root");
			CreateDir(p, -1, dir);
			m_Online.Until(() => Dirs(p).Contains("Root/" + dir) && Tree(p).SelectedNode != null && Tree(p).SelectedNode.Text == dir);
			return p;
		}

		[Fact]
		public void TheRootComesAtLoginAndADirectoryListsItsSessions()
		{
			using (OnlineProgram ann = WithDir("dbann", "browse"))
			{
				Drop(ann, "Browsed", 75);
				m_Online.Until(() => Listed(ann).Count == 1);
			}
			using (OnlineProgram bob = new OnlineProgram(m_Online, "dbbob"))
			{
				m_Online.Until(() => Dirs(bob).Contains("Root/browse"));
				Open(bob, "Root/browse");
				Assert.Equal(new[] { "Browsed, dbann, 00:01:15, Browsed" }, m_Online.UI(() => Listed(bob)));
			}
		}

		[Fact]
		public void DirectoriesAreCreatedUnderTheRootAndUnderADirectory()
		{
			using (OnlineProgram cat = WithDir("dbcat", "made"))
			{
				CreateDir(cat, m_Online.UI(() => ID(cat, "Root/made")), "inner");
				m_Online.Until(() => Dirs(cat).Contains("Root/made/inner") && Tree(cat).SelectedNode != null && Tree(cat).SelectedNode.Text == "inner");
			}
		}

		[Fact]
		public void ADeletedDirectoryGoesWithWhatItHolds()
		{
			using (OnlineProgram dan = WithDir("dbdan", "gone"))
			{
				CreateDir(dan, m_Online.UI(() => ID(dan, "Root/gone")), "sub");
				m_Online.Until(() => Dirs(dan).Contains("Root/gone/sub"));
				// Delete in the directory menu, confirmed
				m_Online.UI(() => OnlineProgram.Call(dan.Network, "DeleteDir", ID(dan, "Root/gone")));
				m_Online.Until(() => !Dirs(dan).Any(d => d.StartsWith("Root/gone")));
			}
			using (OnlineProgram eve = new OnlineProgram(m_Online, "dbeve"))
			{
				m_Online.Until(() => Dirs(eve).Contains("Root/Public"));
				Assert.DoesNotContain("Root/gone", m_Online.UI(() => Dirs(eve)));
			}
		}

		[Fact]
		public void ADirectoryMovesIntoAnotherAndBackToTheRoot()
		{
			using (OnlineProgram fay = WithDir("dbfay", "outer"))
			{
				CreateDir(fay, -1, "moved");
				m_Online.Until(() => Dirs(fay).Contains("Root/moved"));
				// Move To... in the directory menu, then Commit
				m_Online.UI(() =>
				{
					Tree(fay).SelectedNode = Node(fay, "Root/moved");
					OnlineProgram.Call(fay.Network, "DirectoryCM_Opening", null, new System.ComponentModel.CancelEventArgs());
					ToolStripComboBox to = Desktop.Field<ToolStripComboBox>(fay.Network, "MoveDirToCBmenuitem");
					to.SelectedItem = to.Items.Cast<SDBDirectory>().Single(d => d.Name == "outer");
					OnlineProgram.Call(fay.Network, "commitMoveDirMI_Click", null, EventArgs.Empty);
				});
				m_Online.Until(() => Dirs(fay).Contains("Root/outer/moved") && !Dirs(fay).Contains("Root/moved"));
				m_Online.UI(() => OnlineProgram.Call(fay.Network, "MoveDir", ID(fay, "Root/outer/moved"), -1L));
				m_Online.Until(() => Dirs(fay).Contains("Root/moved") && !Dirs(fay).Contains("Root/outer/moved"));
			}
		}

		[Fact]
		public void ASessionFileDroppedOnThePageIsUploadedIntoTheOpenDirectory()
		{
			using (OnlineProgram gus = WithDir("dbgus", "uploads"))
			{
				Drop(gus, "Dropped", 90);
				m_Online.Until(() => Listed(gus).Contains("Dropped, dbgus, 00:01:30, Dropped"));
			}
		}

		[Fact]
		public void ADownloadedSessionIsSavedIntoTheSessionsFolder()
		{
			string file = Path.GetDirectoryName(Application.ExecutablePath) + "\\Sessions\\Fetched.SmrtStm2";
			File.Delete(file);
			using (OnlineProgram hal = WithDir("dbhal", "downloads"))
			{
				Drop(hal, "Fetched", 60);
				m_Online.Until(() => Listed(hal).Count == 1);
				m_Online.UI(() =>
				{
					Select(hal, "Fetched");
					OnlineProgram.Call(hal.Network, "DownloadBtn_Click", null, EventArgs.Empty);
				});
				m_Online.Until(() => File.Exists(file) && Desktop.Field<TextBox>(hal.Network, "LogTB").Text.Contains("Session downloaded: Fetched"));
				Assert.Equal("Fetched track", Session.Deserialize(File.ReadAllBytes(file))[0].TrackName);
			}
		}

		[Fact]
		public void APlayedSessionIsLoadedIntoTheGenerator()
		{
			using (OnlineProgram ivy = WithDir("dbivy", "plays"))
			{
				Drop(ivy, "Played", 42);
				m_Online.Until(() => Listed(ivy).Count == 1);
				m_Online.UI(() =>
				{
					Select(ivy, "Played");
					OnlineProgram.Call(ivy.Network, "PlayBtn_Click", null, EventArgs.Empty);
				});
				m_Online.Until(() => ivy.App.SessionMgr.CurrentSession.Session_Name == "Played");
				Assert.Equal("Played track", ivy.App.SessionMgr.CurrentTrack.TrackName);
				Assert.Equal(42, ivy.App.SigGen.TrackTime);
			}
		}

		[Fact]
		public void SessionsAreDeletedAndMovedToAnotherDirectory()
		{
			using (OnlineProgram jon = WithDir("dbjon", "from"))
			{
				CreateDir(jon, -1, "to");
				m_Online.Until(() => Dirs(jon).Contains("Root/to"));
				Open(jon, "Root/from");
				Drop(jon, "Kept", 30);
				Drop(jon, "Dropped2", 30);
				m_Online.Until(() => Listed(jon).Count == 2);
				// Delete in the session menu, confirmed
				m_Online.UI(() => OnlineProgram.Call(jon.Network, "DeleteSession", Select(jon, "Dropped2")));
				m_Online.Until(() => Listed(jon).Count == 1);
				// Move To... in the session menu, then Commit
				m_Online.UI(() =>
				{
					Select(jon, "Kept");
					OnlineProgram.Call(jon.Network, "SessionCM_Opening", null, new System.ComponentModel.CancelEventArgs());
					ToolStripComboBox to = Desktop.Field<ToolStripComboBox>(jon.Network, "MoveSessionToCBmenuitem");
					to.SelectedItem = to.Items.Cast<SDBDirectory>().Single(d => d.Name == "to");
					OnlineProgram.Call(jon.Network, "commitMoveSessionMI_Click", null, EventArgs.Empty);
				});
				// the client asks for the new directory again
				m_Online.Until(() => Listed(jon).Count == 0 && ((SDBDirectory)Node(jon, "Root/to").Tag).FilesCount == 1);
				Open(jon, "Root/to");
				m_Online.Until(() => Listed(jon).SequenceEqual(new[] { "Kept, dbjon, 00:00:30, Kept" }));
			}
		}
	}
}
