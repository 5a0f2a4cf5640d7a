using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolvoTra
{
	/// <summary>
	/// The main window: an MDI parent whose menu items each raise OnMenuOptionClicked with their
	/// MenuOptions value. MainApp handles the options; the windows it opens are shown here as
	/// children through AddForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public enum MenuOptions
		{
			Load, Save, Import, ExportWave, ExportMp3, ManualControl, SessionManager, Connect, Disconnect,
			Settings, Debug, NewSession, Register, ResetPassword, SetPassword, About, StartStream, StopStream, ET312
		}

		public delegate void MenuOptionClickedDlg(SolvoTra.MainForm sender, MenuOptions Option);
		public event MenuOptionClickedDlg OnMenuOptionClicked;

		private delegate void BoolDlg(bool Value);
		private delegate void FormDlg(Form form);

		private System.Windows.Forms.MenuStrip MainMenu;
		private System.Windows.Forms.ToolStripMenuItem ConnectItem;
		private System.Windows.Forms.ToolStripMenuItem DisconnectItem;
		private System.Windows.Forms.ToolStripMenuItem RegisterItem;
		private System.Windows.Forms.ToolStripMenuItem ResetPasswordItem;
		private System.Windows.Forms.ToolStripMenuItem SetPasswordItem;
		private System.Windows.Forms.ToolStripMenuItem StartStreamItem;
		private System.Windows.Forms.ToolStripMenuItem StopStreamItem;

		public MainForm()
		{
			InitializeComponent();
			Connected_Unsafe(false);
			SoundStreamActive_Unsafe(false);
		}

		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.SuspendLayout();

			ToolStripMenuItem l_Session = new ToolStripMenuItem("&Session");
			l_Session.DropDownItems.Add(Item("&New session", MenuOptions.NewSession));
			l_Session.DropDownItems.Add(Item("&Load...", MenuOptions.Load));
			l_Session.DropDownItems.Add(Item("&Save...", MenuOptions.Save));
			l_Session.DropDownItems.Add(new ToolStripSeparator());
			l_Session.DropDownItems.Add(Item("&Import Phaser file...", MenuOptions.Import));
			l_Session.DropDownItems.Add(Item("Export to &WAV...", MenuOptions.ExportWave));
			l_Session.DropDownItems.Add(Item("Export to &MP3...", MenuOptions.ExportMp3));
			l_Session.DropDownItems.Add(new ToolStripSeparator());
			l_Session.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, new EventHandler(ExitItem_Click)));

			ToolStripMenuItem l_Play = new ToolStripMenuItem("&Play");
			this.StartStreamItem = Item("&Start", MenuOptions.StartStream);
			this.StopStreamItem = Item("S&top", MenuOptions.StopStream);
			l_Play.DropDownItems.Add(this.StartStreamItem);
			l_Play.DropDownItems.Add(this.StopStreamItem);

			ToolStripMenuItem l_Network = new ToolStripMenuItem("&Network");
			this.ConnectItem = Item("&Connect", MenuOptions.Connect);
			this.DisconnectItem = Item("&Disconnect", MenuOptions.Disconnect);
			this.RegisterItem = Item("&Register...", MenuOptions.Register);
			this.ResetPasswordItem = Item("Re&set password...", MenuOptions.ResetPassword);
			this.SetPasswordItem = Item("Set &password...", MenuOptions.SetPassword);
			l_Network.DropDownItems.Add(this.ConnectItem);
			l_Network.DropDownItems.Add(this.DisconnectItem);
			l_Network.DropDownItems.Add(new ToolStripSeparator());
			l_Network.DropDownItems.Add(this.RegisterItem);
			l_Network.DropDownItems.Add(this.ResetPasswordItem);
			l_Network.DropDownItems.Add(this.SetPasswordItem);

			ToolStripMenuItem l_Devices = new ToolStripMenuItem("&Devices");
			l_Devices.DropDownItems.Add(Item("Connect &ET312", MenuOptions.ET312));

			ToolStripMenuItem l_Tools = new ToolStripMenuItem("&Tools");
			l_Tools.DropDownItems.Add(Item("&Settings...", MenuOptions.Settings));

			ToolStripMenuItem l_Window = new ToolStripMenuItem("&Window");
			l_Window.DropDownItems.Add(Item("&Manual control", MenuOptions.ManualControl));
			l_Window.DropDownItems.Add(Item("&Session manager", MenuOptions.SessionManager));
			l_Window.DropDownItems.Add(Item("&Debug", MenuOptions.Debug));

			ToolStripMenuItem l_Help = new ToolStripMenuItem("&Help");
			l_Help.DropDownItems.Add(Item("&About...", MenuOptions.About));

			this.MainMenu.Items.AddRange(new ToolStripItem[] { l_Session, l_Play, l_Network, l_Devices, l_Tools, l_Window, l_Help });
			this.MainMenu.Name = "MainMenu";
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(1024, 920);
			this.Controls.Add(this.MainMenu);
			this.IsMdiContainer = true;
			this.MainMenuStrip = this.MainMenu;
			this.Name = "MainForm";
			this.Text = "SolvoTra " + SolvoTra.Protocol.Versions.CurrentVersion;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// A menu item whose Tag holds the option it raises.
		/// </summary>
		private ToolStripMenuItem Item(string Text, MenuOptions Option)
		{
			ToolStripMenuItem l_Item = new ToolStripMenuItem(Text, null, new EventHandler(MenuItem_Click));
			l_Item.Tag = Option;
			return l_Item;
		}

		private void MenuItem_Click(object sender, EventArgs e)
		{
			if (OnMenuOptionClicked != null)
				OnMenuOptionClicked(this, (MenuOptions)((ToolStripMenuItem)sender).Tag);
		}

		private void ExitItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Connected enables Disconnect and the account options, not connected enables Connect.
		/// Set from socket threads too, so the change is posted to the window's thread.
		/// </summary>
		public bool Connected
		{
			set
			{
				if (InvokeRequired)
					BeginInvoke(new BoolDlg(Connected_Unsafe), new object[] { value });
				else
					Connected_Unsafe(value);
			}
		}

		private void Connected_Unsafe(bool Value)
		{
			ConnectItem.Enabled = !Value;
			DisconnectItem.Enabled = Value;
			RegisterItem.Enabled = Value;
			ResetPasswordItem.Enabled = Value;
			SetPasswordItem.Enabled = Value;
		}

		/// <summary>
		/// While the sound stream runs only Stop is enabled, otherwise only Start. Set from any
		/// thread that starts or stops the stream.
		/// </summary>
		public bool SoundStreamActive
		{
			set
			{
				if (InvokeRequired)
					BeginInvoke(new BoolDlg(SoundStreamActive_Unsafe), new object[] { value });
				else
					SoundStreamActive_Unsafe(value);
			}
		}

		private void SoundStreamActive_Unsafe(bool Value)
		{
			StartStreamItem.Enabled = !Value;
			StopStreamItem.Enabled = Value;
		}

		/// <summary>
		/// Shows the form as a child of this window. Called from socket threads too (network,
		/// chat room and shared session windows), so the work is posted to the window's thread.
		/// </summary>
		public void AddForm(Form form)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new FormDlg(AddForm_Unsafe), new object[] { form });
				return;
			}
			AddForm_Unsafe(form);
		}

		private void AddForm_Unsafe(Form form)
		{
			form.MdiParent = this;
			form.Show();
		}
	}
}
