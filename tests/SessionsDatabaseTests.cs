using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvoTra.Network.Forms;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using SolvoTra.Stubs.Server;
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

		// In the copy's domain, on its UI thread (through Run and Do):

		private static TreeView Tree(OnlineProgram p)
		{
			return Program.Field<TreeView>(p.Network, "DirTV");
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

		/// <summary>Selects a listed session, as a click on it does.</summary>
		private static long Select(OnlineProgram p, string name)
		{
			ListViewItem item = Program.Field<ListView>(p.Network, "SessionsListView").Items.Cast<ListViewItem>().Single(i => i.Text == name);
			item.Selected = true;
			return ((SDBFile)item.Tag).FileID;
		}

		// From the test:

		/// <summary>Every directory in the tree, as "Root/a/b".</summary>
		private static List<string> Dirs(OnlineProgram p)
		{
			return p.Run(x =>
			{
				List<string> dirs = new List<string>();
				foreach (TreeNode n in Tree(x).Nodes)
					AddDirs(n, n.Text, dirs);
				return dirs;
			});
		}

		private static string Selected(OnlineProgram p)
		{
			return p.Run(x => Tree(x).SelectedNode == null ? null : Tree(x).SelectedNode.Text);
		}

		/// <summary>The sessions listed for the selected directory, as "name, uploader, length, description".</summary>
		private static List<string> Listed(OnlineProgram p)
		{
			return p.Run(x => Program.Field<ListView>(x.Network, "SessionsListView").Items.Cast<ListViewItem>()
				.Select(i => string.Join(", ", i.Text, i.SubItems[3].Text, i.SubItems[4].Text, i.SubItems[5].Text)).ToList());
		}

		/// <summary>The user opens the database page and clicks a directory.</summary>
		private static void Open(OnlineProgram p, string path)
		{
			p.Do((x, a) =>
			{
				Program.Field<TabControl>(x.Network, "NetworkTabControl").SelectedTab = Program.Field<TabPage>(x.Network, "SessionDB");
				Tree(x).SelectedNode = Node(x, a);
			}, path);
		}

		/// <summary>
		/// A new directory under the root (parent -1) or under another, as Create in the directory menu. The program
		/// shows it, then selects it and asks for its sessions: the caller waits for both before it goes on.
		/// </summary>
		private static void CreateDir(OnlineProgram p, string parent, string name)
		{
			p.Do((x, a) =>
			{
				MethodInfo create = typeof(NetSupportForm).GetMethod("CreateDir", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(long), typeof(string) }, null);
				create.Invoke(x.Network, new object[] { a[0] == "Root" ? -1L : ID(x, a[0]), a[1] });
			}, new[] { parent, name });
		}

		/// <summary>The effect that a drag of the directory at From shows over the directory at Onto.</summary>
		private static DragDropEffects DragOver(OnlineProgram p, string From, string Onto)
		{
			return p.Run((x, a) =>
			{
				TreeNode onto = Node(x, a[1]);
				onto.EnsureVisible();
				System.Drawing.Point at = Tree(x).PointToScreen(new System.Drawing.Point(onto.Bounds.X + 2, onto.Bounds.Y + 2));
				DragEventArgs drag = new DragEventArgs(new DataObject(new SDBFile[] { (SDBFile)Node(x, a[0]).Tag }), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.None);
				Program.Call(x.Network, "DirTV_DragOver", Tree(x), drag);
				return drag.Effect;
			}, new[] { From, Onto });
		}

		/// <summary>A session file, as the program saves it.</summary>
		private static string SessionFile(string name, double seconds)
		{
			Session session = new Session(2);
			session.Session_Name = name;
			session[0].TrackName = name + " track";
			session[0].TrackTime = seconds;
			string file = Path.Combine(Path.GetTempPath(), name + ".SmrtStm2");
			File.WriteAllBytes(file, session.Serialize());
			return file;
		}

		/// <summary>A session file dragged from the file manager onto the session list of the open directory.</summary>
		private static void Drop(OnlineProgram p, string name, double seconds)
		{
			p.Do((x, file) =>
			{
				DragEventArgs drag = new DragEventArgs(new DataObject("FileNameW", new[] { file }), 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
				Program.Call(x.Network, "SessionsListView_DragEnter", null, drag);
				Program.Call(x.Network, "SessionsListView_DragDrop", null, drag);
			}, SessionFile(name, seconds));
		}

		/// <summary>The Upload button, then the session file typed into its file dialog and Open.</summary>
		private static void Upload(OnlineProgram p, string name, double seconds)
		{
			p.Do(x => x.Post((Action)delegate { Program.Field<Button>(x.Network, "UploadBtn").PerformClick(); }));
			p.ChooseFile("Upload a evlelor session", SessionFile(name, seconds));
		}

		/// <summary>p logged in, with a directory of its own under the root, open.</summary>
		private OnlineProgram WithDir(string user, string dir)
		{
			OnlineProgram p = OnlineProgram.LoggedIn(m_Online, user);
			Program.Until(() => Dirs(p).Contains("Root/Public"));
			Open(p, "Root");
			CreateDir(p, "Root", dir);
			Program.Until(() => Dirs(p).Contains("Root/" + dir) && Selected(p) == dir);
			return p;
		}

		[Fact]
		public void TheRootComesAtLoginAndASelectedDirectoryShowsWhatAnotherUserUploaded()
		{
			using (OnlineProgram ann = WithDir("dbann", "browse"))
			using (OnlineProgram bob = OnlineProgram.LoggedIn(m_Online, "dbbob"))
			{
				Program.Until(() => Dirs(bob).Contains("Root/browse"));
				Upload(ann, "Browsed", 75);
				Program.Until(() => Listed(ann).Count == 1);
				Open(bob, "Root/browse");
				Program.Until(() => Listed(bob).SequenceEqual(new[] { "Browsed, dbann, 00:01:15, Browsed" }));
			}
		}

		[Fact]
		public void ADeletedDirectoryGoesWithWhatItHolds()
		{
			using (OnlineProgram dan = WithDir("dbdan", "gone"))
			{
				CreateDir(dan, "Root/gone", "sub");
				Program.Until(() => Dirs(dan).Contains("Root/gone/sub") && Selected(dan) == "sub");
				// Delete in the directory menu, confirmed
				dan.Do(x => Program.Call(x.Network, "DeleteDir", ID(x, "Root/gone")));
				Program.Until(() => !Dirs(dan).Any(d => d.StartsWith("Root/gone")));
			}
			using (OnlineProgram eve = OnlineProgram.LoggedIn(m_Online, "dbeve"))
			{
				Program.Until(() => Dirs(eve).Contains("Root/Public"));
				Assert.DoesNotContain("Root/gone", Dirs(eve));
			}
		}

		[Fact]
		public void ADirectoryMovesIntoAnotherAndBackToTheRoot()
		{
			using (OnlineProgram fay = WithDir("dbfay", "outer"))
			{
				CreateDir(fay, "Root", "moved");
				Program.Until(() => Dirs(fay).Contains("Root/moved") && Selected(fay) == "moved");
				// Move To... in the directory menu, then Commit
				fay.Do(x =>
				{
					Tree(x).SelectedNode = Node(x, "Root/moved");
					Program.Call(x.Network, "DirectoryCM_Opening", null, new System.ComponentModel.CancelEventArgs());
					ToolStripComboBox to = Program.Field<ToolStripComboBox>(x.Network, "MoveDirToCBmenuitem");
					to.SelectedItem = to.Items.Cast<SDBDirectory>().Single(d => d.Name == "outer");
					Program.Call(x.Network, "commitMoveDirMI_Click", null, EventArgs.Empty);
				});
				Program.Until(() => Dirs(fay).Contains("Root/outer/moved") && !Dirs(fay).Contains("Root/moved"));
				// dragged: a directory onto its own subdirectory and the root are refused, as the menu offers neither
				Assert.Equal(DragDropEffects.Move, DragOver(fay, "Root/outer/moved", "Root"));
				Assert.Equal(DragDropEffects.None, DragOver(fay, "Root/outer", "Root/outer/moved"));
				Assert.Equal(DragDropEffects.None, DragOver(fay, "Root", "Root/outer"));
				fay.Do(x => Program.Call(x.Network, "MoveDir", ID(x, "Root/outer/moved"), -1L));
				Program.Until(() => Dirs(fay).Contains("Root/moved") && !Dirs(fay).Contains("Root/outer/moved"));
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
				Program.Until(() => Listed(hal).Count == 1);
				hal.Do(x =>
				{
					Select(x, "Fetched");
					Program.Call(x.Network, "DownloadBtn_Click", null, EventArgs.Empty);
				});
				Program.Until(() => File.Exists(file) && hal.Log.Contains("Session downloaded: Fetched"));
				Assert.Equal("Fetched track", Session.Deserialize(File.ReadAllBytes(file))[0].TrackName);
			}
		}

		[Fact]
		public void APlayedSessionIsLoadedIntoTheGenerator()
		{
			using (OnlineProgram ivy = WithDir("dbivy", "plays"))
			{
				Drop(ivy, "Played", 42);
				Program.Until(() => Listed(ivy).Count == 1);
				ivy.Do(x =>
				{
					Select(x, "Played");
					Program.Call(x.Network, "PlayBtn_Click", null, EventArgs.Empty);
				});
				Program.Until(() => ivy.Run(x => x.App.SessionMgr.CurrentSession.Session_Name) == "Played");
				Assert.Equal("Played track", ivy.Run(x => x.App.SessionMgr.CurrentTrack.TrackName));
				Assert.Equal(42, ivy.Run(x => x.App.SigGen.TrackTime));
			}
		}

		[Fact]
		public void WithPublicTheOnlyDirectoryASessionsMoveHasNoTargetAndCommitLeavesTheSession()
		{
			DbDirectory root = m_Online.Server.Modules.OfType<SessionsDatabaseModule>().Single().Root;
			List<DbDirectory> others;
			lock (m_Online.Server)
			{
				others = root.Directories.FindAll(d => d.Name != "Public");
				root.Directories.RemoveAll(others.Contains);
			}
			try
			{
				using (OnlineProgram kim = OnlineProgram.LoggedIn(m_Online, "dbkim"))
				{
					Program.Until(() => Dirs(kim).SequenceEqual(new[] { "Root", "Root/Public" }));
					Open(kim, "Root/Public");
					Drop(kim, "Unmoved", 20);
					Program.Until(() => Listed(kim).Contains("Unmoved, dbkim, 00:00:20, Unmoved"));
					// Move To... in the session menu offers no directory; Commit
					Assert.Equal(0, kim.Run(x =>
					{
						Select(x, "Unmoved");
						Program.Call(x.Network, "SessionCM_Opening", null, new System.ComponentModel.CancelEventArgs());
						Program.Call(x.Network, "commitMoveSessionMI_Click", null, EventArgs.Empty);
						return Program.Field<ToolStripComboBox>(x.Network, "MoveSessionToCBmenuitem").Items.Count;
					}));
					Assert.Contains("Unmoved, dbkim, 00:00:20, Unmoved", Listed(kim));
				}
			}
			finally
			{
				lock (m_Online.Server)
					root.Directories.AddRange(others);
			}
		}

		[Fact]
		public void SessionsAreDeletedAndMovedToAnotherDirectory()
		{
			using (OnlineProgram jon = WithDir("dbjon", "from"))
			{
				CreateDir(jon, "Root", "to");
				Program.Until(() => Dirs(jon).Contains("Root/to") && Selected(jon) == "to");
				Open(jon, "Root/from");
				Drop(jon, "Kept", 30);
				Drop(jon, "Dropped2", 30);
				Program.Until(() => Listed(jon).Count == 2);
				// Delete in the session menu, confirmed
				jon.Do(x => Program.Call(x.Network, "DeleteSession", Select(x, "Dropped2")));
				Program.Until(() => Listed(jon).Count == 1);
				// Move To... in the session menu, then Commit
				jon.Do(x =>
				{
					Select(x, "Kept");
					Program.Call(x.Network, "SessionCM_Opening", null, new System.ComponentModel.CancelEventArgs());
					ToolStripComboBox to = Program.Field<ToolStripComboBox>(x.Network, "MoveSessionToCBmenuitem");
					to.SelectedItem = to.Items.Cast<SDBDirectory>().Single(d => d.Name == "to");
					Program.Call(x.Network, "commitMoveSessionMI_Click", null, EventArgs.Empty);
				});
				// the client asks for the new directory again
				Program.Until(() => Listed(jon).Count == 0 && jon.Run(x => ((SDBDirectory)Node(x, "Root/to").Tag).FilesCount) == 1);
				Open(jon, "Root/to");
				Program.Until(() => Listed(jon).SequenceEqual(new[] { "Kept, dbjon, 00:00:30, Kept" }));
			}
		}
	}
}
