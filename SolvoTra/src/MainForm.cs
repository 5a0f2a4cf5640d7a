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
		private System.Windows.Forms.ToolStripMenuItem SessionMenu;
		private System.Windows.Forms.ToolStripMenuItem NewSessionItem;
		private System.Windows.Forms.ToolStripMenuItem LoadItem;
		private System.Windows.Forms.ToolStripMenuItem SaveItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem ImportItem;
		private System.Windows.Forms.ToolStripMenuItem ExportWaveItem;
		private System.Windows.Forms.ToolStripMenuItem ExportMp3Item;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem ExitItem;
		private System.Windows.Forms.ToolStripMenuItem PlayMenu;
		private System.Windows.Forms.ToolStripMenuItem StartStreamItem;
		private System.Windows.Forms.ToolStripMenuItem StopStreamItem;
		private System.Windows.Forms.ToolStripMenuItem NetworkMenu;
		private System.Windows.Forms.ToolStripMenuItem ConnectItem;
		private System.Windows.Forms.ToolStripMenuItem DisconnectItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem RegisterItem;
		private System.Windows.Forms.ToolStripMenuItem ResetPasswordItem;
		private System.Windows.Forms.ToolStripMenuItem SetPasswordItem;
		private System.Windows.Forms.ToolStripMenuItem DevicesMenu;
		private System.Windows.Forms.ToolStripMenuItem ET312Item;
		private System.Windows.Forms.ToolStripMenuItem ToolsMenu;
		private System.Windows.Forms.ToolStripMenuItem SettingsItem;
		private System.Windows.Forms.ToolStripMenuItem WindowMenu;
		private System.Windows.Forms.ToolStripMenuItem ManualControlItem;
		private System.Windows.Forms.ToolStripMenuItem SessionManagerItem;
		private System.Windows.Forms.ToolStripMenuItem DebugItem;
		private System.Windows.Forms.ToolStripMenuItem HelpMenu;
		private System.Windows.Forms.ToolStripMenuItem AboutItem;

		public MainForm()
		{
			InitializeComponent();
			Connected_Unsafe(false);
			SoundStreamActive_Unsafe(false);
		}

		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.SessionMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.NewSessionItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LoadItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SaveItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.ImportItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportWaveItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportMp3Item = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.ExitItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PlayMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.StartStreamItem = new System.Windows.Forms.ToolStripMenuItem();
			this.StopStreamItem = new System.Windows.Forms.ToolStripMenuItem();
			this.NetworkMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.ConnectItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DisconnectItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.RegisterItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ResetPasswordItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SetPasswordItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DevicesMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.ET312Item = new System.Windows.Forms.ToolStripMenuItem();
			this.ToolsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.SettingsItem = new System.Windows.Forms.ToolStripMenuItem();
			this.WindowMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.ManualControlItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SessionManagerItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DebugItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.AboutItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SessionMenu,
            this.PlayMenu,
            this.NetworkMenu,
            this.DevicesMenu,
            this.ToolsMenu,
            this.WindowMenu,
            this.HelpMenu});
			this.MainMenu.Name = "MainMenu";
			// 
			// SessionMenu
			// 
			this.SessionMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewSessionItem,
            this.LoadItem,
            this.SaveItem,
            this.toolStripSeparator1,
            this.ImportItem,
            this.ExportWaveItem,
            this.ExportMp3Item,
            this.toolStripSeparator2,
            this.ExitItem});
			this.SessionMenu.Name = "SessionMenu";
			this.SessionMenu.Text = "&Session";
			// 
			// NewSessionItem
			// 
			this.NewSessionItem.Name = "NewSessionItem";
			this.NewSessionItem.Tag = SolvoTra.MainForm.MenuOptions.NewSession;
			this.NewSessionItem.Text = "&New session";
			this.NewSessionItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// LoadItem
			// 
			this.LoadItem.Name = "LoadItem";
			this.LoadItem.Tag = SolvoTra.MainForm.MenuOptions.Load;
			this.LoadItem.Text = "&Load...";
			this.LoadItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// SaveItem
			// 
			this.SaveItem.Name = "SaveItem";
			this.SaveItem.Tag = SolvoTra.MainForm.MenuOptions.Save;
			this.SaveItem.Text = "&Save...";
			this.SaveItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// ImportItem
			// 
			this.ImportItem.Name = "ImportItem";
			this.ImportItem.Tag = SolvoTra.MainForm.MenuOptions.Import;
			this.ImportItem.Text = "&Import Phaser file...";
			this.ImportItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// ExportWaveItem
			// 
			this.ExportWaveItem.Name = "ExportWaveItem";
			this.ExportWaveItem.Tag = SolvoTra.MainForm.MenuOptions.ExportWave;
			this.ExportWaveItem.Text = "Export to &WAV...";
			this.ExportWaveItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// ExportMp3Item
			// 
			this.ExportMp3Item.Name = "ExportMp3Item";
			this.ExportMp3Item.Tag = SolvoTra.MainForm.MenuOptions.ExportMp3;
			this.ExportMp3Item.Text = "Export to &MP3...";
			this.ExportMp3Item.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			// 
			// ExitItem
			// 
			this.ExitItem.Name = "ExitItem";
			this.ExitItem.Text = "E&xit";
			this.ExitItem.Click += new System.EventHandler(this.ExitItem_Click);
			// 
			// PlayMenu
			// 
			this.PlayMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StartStreamItem,
            this.StopStreamItem});
			this.PlayMenu.Name = "PlayMenu";
			this.PlayMenu.Text = "&Play";
			// 
			// StartStreamItem
			// 
			this.StartStreamItem.Name = "StartStreamItem";
			this.StartStreamItem.Tag = SolvoTra.MainForm.MenuOptions.StartStream;
			this.StartStreamItem.Text = "&Start";
			this.StartStreamItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// StopStreamItem
			// 
			this.StopStreamItem.Name = "StopStreamItem";
			this.StopStreamItem.Tag = SolvoTra.MainForm.MenuOptions.StopStream;
			this.StopStreamItem.Text = "S&top";
			this.StopStreamItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// NetworkMenu
			// 
			this.NetworkMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConnectItem,
            this.DisconnectItem,
            this.toolStripSeparator3,
            this.RegisterItem,
            this.ResetPasswordItem,
            this.SetPasswordItem});
			this.NetworkMenu.Name = "NetworkMenu";
			this.NetworkMenu.Text = "&Network";
			// 
			// ConnectItem
			// 
			this.ConnectItem.Name = "ConnectItem";
			this.ConnectItem.Tag = SolvoTra.MainForm.MenuOptions.Connect;
			this.ConnectItem.Text = "&Connect";
			this.ConnectItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// DisconnectItem
			// 
			this.DisconnectItem.Name = "DisconnectItem";
			this.DisconnectItem.Tag = SolvoTra.MainForm.MenuOptions.Disconnect;
			this.DisconnectItem.Text = "&Disconnect";
			this.DisconnectItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			// 
			// RegisterItem
			// 
			this.RegisterItem.Name = "RegisterItem";
			this.RegisterItem.Tag = SolvoTra.MainForm.MenuOptions.Register;
			this.RegisterItem.Text = "&Register...";
			this.RegisterItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// ResetPasswordItem
			// 
			this.ResetPasswordItem.Name = "ResetPasswordItem";
			this.ResetPasswordItem.Tag = SolvoTra.MainForm.MenuOptions.ResetPassword;
			this.ResetPasswordItem.Text = "Re&set password...";
			this.ResetPasswordItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// SetPasswordItem
			// 
			this.SetPasswordItem.Name = "SetPasswordItem";
			this.SetPasswordItem.Tag = SolvoTra.MainForm.MenuOptions.SetPassword;
			this.SetPasswordItem.Text = "Set &password...";
			this.SetPasswordItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// DevicesMenu
			// 
			this.DevicesMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ET312Item});
			this.DevicesMenu.Name = "DevicesMenu";
			this.DevicesMenu.Text = "&Devices";
			// 
			// ET312Item
			// 
			this.ET312Item.Name = "ET312Item";
			this.ET312Item.Tag = SolvoTra.MainForm.MenuOptions.ET312;
			this.ET312Item.Text = "Connect &ET312";
			this.ET312Item.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// ToolsMenu
			// 
			this.ToolsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SettingsItem});
			this.ToolsMenu.Name = "ToolsMenu";
			this.ToolsMenu.Text = "&Tools";
			// 
			// SettingsItem
			// 
			this.SettingsItem.Name = "SettingsItem";
			this.SettingsItem.Tag = SolvoTra.MainForm.MenuOptions.Settings;
			this.SettingsItem.Text = "&Settings...";
			this.SettingsItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// WindowMenu
			// 
			this.WindowMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ManualControlItem,
            this.SessionManagerItem,
            this.DebugItem});
			this.WindowMenu.Name = "WindowMenu";
			this.WindowMenu.Text = "&Window";
			// 
			// ManualControlItem
			// 
			this.ManualControlItem.Name = "ManualControlItem";
			this.ManualControlItem.Tag = SolvoTra.MainForm.MenuOptions.ManualControl;
			this.ManualControlItem.Text = "&Manual control";
			this.ManualControlItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// SessionManagerItem
			// 
			this.SessionManagerItem.Name = "SessionManagerItem";
			this.SessionManagerItem.Tag = SolvoTra.MainForm.MenuOptions.SessionManager;
			this.SessionManagerItem.Text = "&Session manager";
			this.SessionManagerItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// DebugItem
			// 
			this.DebugItem.Name = "DebugItem";
			this.DebugItem.Tag = SolvoTra.MainForm.MenuOptions.Debug;
			this.DebugItem.Text = "&Debug";
			this.DebugItem.Click += new System.EventHandler(this.MenuItem_Click);
			// 
			// HelpMenu
			// 
			this.HelpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AboutItem});
			this.HelpMenu.Name = "HelpMenu";
			this.HelpMenu.Text = "&Help";
			// 
			// AboutItem
			// 
			this.AboutItem.Name = "AboutItem";
			this.AboutItem.Tag = SolvoTra.MainForm.MenuOptions.About;
			this.AboutItem.Text = "&About...";
			this.AboutItem.Click += new System.EventHandler(this.MenuItem_Click);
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
		/// Each item's Tag holds the option it raises.
		/// </summary>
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
		/// Shows the form as a child of this window, on the window's thread: a call from another
		/// thread is posted there.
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
