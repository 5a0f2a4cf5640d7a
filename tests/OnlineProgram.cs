using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SolvoTra.Forms;
using SolvoTra.Network.Forms;
using SolvoTra.Network.Modules;
using Xunit;

namespace SolvoTra.Tests
{
	/// <summary>
	/// The server stand-in on 17581 (NetSupport reaches a server only on that port), shared by the online tests.
	/// </summary>
	public class OnlineServer : IDisposable
	{
		public readonly SolvoTra.Stubs.Server.Server Server = new SolvoTra.Stubs.Server.Server();

		public OnlineServer()
		{
			Server.Start(IPAddress.Loopback, SolvoTra.Protocol.Protocol.DefaultPort);
		}

		public void Dispose()
		{
			Server.Stop();
		}

		/// <summary>Sends a message as the stand-in's modules do, to the connection of User (null: to each one not logged in).</summary>
		public void Tell(string User, int ModuleID, object Type, params object[] Args)
		{
			lock (Server)
				foreach (SolvoTra.Stubs.Server.Client c in Server.Clients.FindAll(c => User == null ? !c.LoggedIn : c.LoggedIn && c.Account.Username == User))
					Server.Send(c, ModuleID, Type, Args);
		}

		public ulong OnlineUserID(string User)
		{
			lock (Server)
				return Server.Clients.Find(c => c.LoggedIn && c.Account.Username == User).OnlineUserID;
		}
	}

	[CollectionDefinition("Online")]
	public class OnlineCollection : ICollectionFixture<OnlineServer> { }

	/// <summary>
	/// A copy of the program, in a domain of its own, whose saved user connects through the Connect menu item. The
	/// test reaches it through remoting: its members run in the copy's domain and read its windows on its UI thread;
	/// Run and Do take lambdas that capture nothing (they cross into the copy's domain), with an argument.
	/// </summary>
	public class OnlineProgram : Program
	{
		public OnlineProgram(string Name, string Password, bool ConfirmStreaming)
		{
			App.Config.Username = Name;
			App.Config.Password = Password;
			App.Config.ConfirmOnlineStreaming = ConfirmStreaming;
			Menu(MainForm.MenuOptions.Connect);
		}

		/// <summary>A copy whose saved user (an account on the stand-in, password NAMEpw) has logged in and is in the Lobby.</summary>
		public static OnlineProgram LoggedIn(OnlineServer Online, string Name, bool ConfirmStreaming = false)
		{
			Online.Server.AddAccount(Name, Name + "pw", Name + "@example.org");
			OnlineProgram p = Connecting(Name, Name + "pw", ConfirmStreaming);
			Until(() => p.LoggedInAndInLobby);
			return p;
		}

		/// <summary>A copy connecting with this saved user and password; the caller waits for what it expects.</summary>
		public static OnlineProgram Connecting(string Name, string Password, bool ConfirmStreaming = false)
		{
			return Start<OnlineProgram>(Name, Password, ConfirmStreaming);
		}

		public T Run<T>(Func<OnlineProgram, T> f)
		{
			return UI(() => f(this));
		}

		public T Run<A, T>(Func<OnlineProgram, A, T> f, A Arg)
		{
			return UI(() => f(this, Arg));
		}

		public void Do(Action<OnlineProgram> f)
		{
			UI(() => f(this));
		}

		public void Do<A>(Action<OnlineProgram, A> f, A Arg)
		{
			UI(() => f(this, Arg));
		}

		public bool LoggedInAndInLobby
		{
			get { return Log.Contains("Logged In.") && Room("Lobby") != null; }
		}

		public NetSupportForm Network
		{
			get { return Window<NetSupportForm>(); }
		}

		/// <summary>The network window's log.</summary>
		public string Log
		{
			get { return UI(() => Network == null ? "" : Field<TextBox>(Network, "LogTB").Text); }
		}

		/// <summary>The open window of a joined room, or null.</summary>
		public ChatRoomForm Room(string Name)
		{
			return UI(() => Main.MdiChildren.OfType<ChatRoomForm>().FirstOrDefault(r => r.RoomName == Name));
		}

		/// <summary>A room window's chat text.</summary>
		public string Chat(string Room)
		{
			return UI(() => Field<RichTextBox>(this.Room(Room), "ChatlogRTB").Text);
		}

		/// <summary>A room window's member list.</summary>
		public List<string> Members(string Room)
		{
			return UI(() => Field<TreeView>(this.Room(Room), "UsersTV").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList());
		}

		/// <summary>Types a line into a room window and presses Enter, which adds the platform's new line.</summary>
		public void Type(string Room, string Text)
		{
			UI(() => Field<TextBox>(this.Room(Room), "textBox1").Text = Text + Environment.NewLine);
		}

		/// <summary>Waits for the dialog or message box with this caption and closes it with Result.</summary>
		public void Reply(string Caption, DialogResult Result)
		{
			Answer(Caption, Result);
		}

		/// <summary>Waits for the dialog with this caption, types into its text boxes (name, text, ...) and clicks OK.</summary>
		public void Fill(string Caption, params string[] BoxesAndTexts)
		{
			Form dialog = null;
			Until(() => (dialog = Dialogs(Caption).FirstOrDefault()) != null);
			dialog.Invoke((Action)delegate
			{
				for (int i = 0; i < BoxesAndTexts.Length; i += 2)
					Field<TextBox>(dialog, BoxesAndTexts[i]).Text = BoxesAndTexts[i + 1];
				Field<Button>(dialog, "OkBtn").PerformClick();
			});
		}

		/// <summary>Waits for the file dialog with this caption, types the file's name and clicks Open.</summary>
		public void ChooseFile(string Caption, string File)
		{
			Form dialog = null;
			Until(() => (dialog = Dialogs(Caption).FirstOrDefault()) != null);
			dialog.Invoke((Action)delegate
			{
				dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = File;
				dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
			});
		}

		public SharedSessionsManager Mod
		{
			get { return App.NetSup.SessionMod; }
		}

		public bool Serving
		{
			get { return UI(() => Mod.Serving); }
		}

		public bool InSession
		{
			get { return UI(() => Mod.InSession); }
		}

		public long ActiveSession
		{
			get { return UI(() => Mod.ActiveSession); }
		}

		public bool Streaming
		{
			get { return UI(() => App.SigGen.IsStreaming); }
		}

		public SharedSessionForm Session
		{
			get { return Window<SharedSessionForm>(); }
		}

		public ManualControlForm Manual
		{
			get { return Window<ManualControlForm>(); }
		}

		/// <summary>The network window's shared sessions, as listed.</summary>
		public List<string> Sessions
		{
			get { return UI(() => Field<TreeNode>(Network, "m_SharedSessionsTN").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList()); }
		}

		/// <summary>A control of the session window (use it on the UI thread).</summary>
		public T Control<T>(string Name)
		{
			return UI(() => Field<T>(Session, Name));
		}

		/// <summary>The session window's users, each as "name(state)[attribute, ...]".</summary>
		public List<string> Users
		{
			get
			{
				return UI(() => Control<TreeView>("UsersTV").Nodes.Cast<TreeNode>()
					.Select(n => n.Text + "[" + string.Join(", ", n.Nodes.Cast<TreeNode>().Select(c => c.Text)) + "]").ToList());
			}
		}

		/// <summary>The session window's chat text.</summary>
		public string SessionChat
		{
			get { return UI(() => Control<RichTextBox>("ChatlogRTB").Text); }
		}

		/// <summary>Selects a user in the session window's list, then clicks a menu item's handler.</summary>
		public void UserMenu(string User, string Handler)
		{
			UI(() =>
			{
				TreeView users = Control<TreeView>("UsersTV");
				users.SelectedNode = users.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(User + "("));
				Call(Session, Handler, null, EventArgs.Empty);
			});
		}

		/// <summary>Disconnects through the menu (the windows close, with no error box on the way), then quits.</summary>
		public override void Dispose()
		{
			if (Main.IsDisposed)
				return;
			if (UI(() => Item(MainForm.MenuOptions.Disconnect).Enabled))
				Menu(MainForm.MenuOptions.Disconnect);
			Until(() => UI(() => !App.NetSup.LoggedIn && !Main.MdiChildren.Any(f => f.GetType().Namespace == "SolvoTra.Network.Forms")));
			if (Dialogs("Network support").Any())
				throw new InvalidOperationException("Network support: an error box on disconnect");
			base.Dispose();
		}
	}
}
