/*
 * Lets the user edit a playlist, start and stop the signal generator, watch track and session
 * times, and quick-load saved session files. Clicks and edits are passed to the session manager.
 * The manager's timer, track, session and generator events come back on other threads and are
 * marshalled with Invoke to the "_Unsafe" handlers, which redraw the lists and labels. Network
 * session events only write ControlsLocked, which enables or disables the playlist and quick-load
 * panels. A FileSystemWatcher rebuilds the quick-load list whenever the Sessions folder changes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Diagnostics;

using SolvoTra.SignalGenerator;
using SolvoTra.DisplayControls;

using SolvoTra.Settings;
using SolvoTra.Network.Forms;
using SolvoTra.ExternalDevices;

namespace SolvoTra.Forms
{
	/// <summary>
	/// Summary description for SessionManagerForm.
	/// </summary>
	public class SessionManagerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Last lock state written through ControlsLocked. Input is actually blocked by the panels'
		/// Enabled state, which LockControls sets.
		/// </summary>
		private bool m_ControlsLocked =false;
		/// <summary>
		/// The playlist checkbox value saved by LockControls when locking, so that unlocking can
		/// restore it.
		/// </summary>
		private bool m_PlaylistEnabled =false;
		private System.Windows.Forms.Button UpdateTrackBTN;
		private System.Windows.Forms.Button MoveDownTrackBTN;
		private System.Windows.Forms.Button MoveUpTrackBTN;
		private System.Windows.Forms.Label label49;
		private System.Windows.Forms.Button RemoveTrackBTN;
		private System.Windows.Forms.Button AddTrackBTN;
		private System.Windows.Forms.CheckBox PlaylistEnablecheckBox;
		/// <summary>
		/// Taken from the owner in the constructor and never replaced. Every playlist edit, time
		/// and track load goes through it.
		/// </summary>
		private SolvoTra.SignalGenerator.SessionManager m_SessionMgr = null;
		/// <summary>
		/// The generator whose stream events this form holds. It is kept so that, after the manager
		/// swaps generators, the handlers can be removed from the old one.
		/// </summary>
		private SolvoTra.SignalGenerator.SignalGenerator m_SigGen = null;
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label TimeLeftLabel;
		private SolvoTra.DisplayControls.ValidNumericUpDown TrackTimeUD;
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel2;
		private System.Windows.Forms.Label label3;
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button Start_Btn;
		private System.Windows.Forms.Button Stop_Btn;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label TotalSessionTimeLabel;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label TimeUntilEndLabel;
		private System.Windows.Forms.Button PlusTenBTN;
		private System.Windows.Forms.ListView PlaylistListView;
		private System.Windows.Forms.ListView SessionFileListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		/// <summary>
		/// Stays null on non-NT platforms, where CreateFSW returns before creating it; Dispose
		/// checks for that.
		/// </summary>
		private FileSystemWatcher FSW = null;
		private ContextMenuStrip PlaylistContextMenuStrip;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem addToolStripMenuItem;
		private ToolStripMenuItem removeToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem moveDownToolStripMenuItem;
		private ToolStripMenuItem moveUpToolStripMenuItem;
		private IContainer components;
		private ToolStripMenuItem toolStripMenuItem1;
		private ToolStripTextBox TrackNametoolStripTextBox;

		/// <summary>
		/// Signature used to marshal LockControls onto the UI thread through Invoke.
		/// </summary>
		private delegate void LockControlsDlg(bool IsLocked);

		public SessionManagerForm(MainApp p_Owner)
		{
			// Assigned before InitializeComponent and the setters below, because the handlers
			// those setters fire read m_SessionMgr.
			m_SessionMgr=p_Owner.SessionMgr;

			InitializeComponent();

			// Raises CheckedChanged only when the value differs from the designer default of
			// false. When it does, the same value is written back to the manager and the +10
			// button is enabled. When TrackTimeEnabled is false, no event fires and +10 stays
			// disabled, as designed.
			PlaylistEnablecheckBox.Checked = m_SessionMgr.TrackTimeEnabled;

			// Fills the quick-load list before the watcher starts.
			CreateFSW();
			// Selecting the current row raises SelectedIndexChanged, but LoadTrack is skipped
			// because the index equals CurrentTrackIndex. With an index of -1, row 0 is selected
			// and track 0 is loaded.
			UpdatePlaylist(m_SessionMgr.CurrentTrackIndex);

			// These three subscriptions and the generator change subscription are removed again in
			// Dispose.
			m_SessionMgr.OnTimerTick += new SessionManager.TimerTick_Delegate(m_SessionMgr_OnTimerTick);
			m_SessionMgr.OnTrackChanged += new SessionManager.TrackChanged_Delegate(m_SessionMgr_OnTrackChanged);
			m_SessionMgr.OnSessionChanged += new SessionManager.SessionChanged_Delegate(m_SessionMgr_OnSessionChanged);
			// Remembered so that OnSignalGeneratorChanged knows which generator to unsubscribe
			// from.
			m_SigGen = m_SessionMgr.SigGen;
			// Start and stop share one handler, because it reads IsStreaming rather than which
			// event fired.
			m_SessionMgr.SigGen.SoundStreamStarted +=new  SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			m_SessionMgr.SigGen.SoundStreamStopped +=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			
			m_SessionMgr.OnSignalGeneratorChanged +=new SessionManager.SessionManagerEvent_Delegate(m_SessionMgr_OnSignalGeneratorChanged);
			// Sets the Start, Stop and edit buttons from the generator's current streaming state
			// once, before any stream event arrives. The handle is not created yet, so the direct
			// call is used instead of the Invoke wrapper.
			SigGen_SoundStreamStartedStopped_Unsafe(m_SessionMgr.SigGen);

			// The Track Time box shows the loaded track's time. Setting it restarts the countdown,
			// so the time left is kept.
			double l_TimeLeft = m_SessionMgr.TimeLeft;
			TrackTimeUD.Value = (decimal)m_SessionMgr.SigGen.TrackTime;
			m_SessionMgr.TimeLeft = l_TimeLeft;
			// The labels are drawn once here; after this they change only on timer, track and
			// session events.
			UpdateTotalSessionTime();
			UpdateTimes(m_SessionMgr.TimeLeft);

			// Each network handler below only writes ControlsLocked. Taking or acquiring control
			// unlocks. Losing or relinquishing it locks. Parting, being kicked or disconnecting
			// unlocks. Joining locks unless this side serves.
			p_Owner.NetSup.SessionMod.OnControlsTaken += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnControlsTaken);
			p_Owner.NetSup.SessionMod.OnControlsLost += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnControlsLost);
			p_Owner.NetSup.SessionMod.OnAcquiredControl += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnAcquiredControl);
			p_Owner.NetSup.SessionMod.OnRelinquishedControl += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnRelinquishedControl);
			p_Owner.NetSup.SessionMod.OnJoined +=new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionJoinedAction(SessionMod_OnJoined);
			p_Owner.NetSup.SessionMod.OnParted +=new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnParted);
			p_Owner.NetSup.SessionMod.OnKicked +=new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnKicked);
			p_Owner.NetSup.OnDisconnected +=new Network.NetSupport.NetSupportDisconnection(NetSup_OnDisconnected);

			// A member who joined a shared session without serving it opens this window with
			// editing locked.
			if (p_Owner.NetSup.SessionMod.InSession)
				if (!p_Owner.NetSup.SessionMod.Serving)
					LockControls(true);
		}

		private void SessionMod_OnControlsLost(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked=true;
		}

		private void SessionMod_OnControlsTaken(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}

		private void NetSup_OnDisconnected(Network.NetSupport sender, string Reason)
		{
			ControlsLocked = false;
		}
		private void SessionMod_OnKicked(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}

		private void SessionMod_OnParted(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}

		private void SessionMod_OnJoined(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID, bool Serving, ArrayList Users, Protocol.ChatMessage[] Msgs, string Subject, Track Trk, bool Streaming)
		{
			// A server keeps editing; a plain member is locked, for example Serving false gives
			// ControlsLocked true.
			ControlsLocked = !Serving;
		}

		private void SessionMod_OnRelinquishedControl(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = true;
		}

		private void SessionMod_OnAcquiredControl(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;		
		}

		private void m_SessionMgr_OnSignalGeneratorChanged(SessionManager sender)
		{
			// The stream events move from the generator they were bound to onto the new one.
			m_SigGen.SoundStreamStarted -=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			m_SigGen.SoundStreamStopped -=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			// The new generator is read from the manager that raised the event.
			m_SigGen = sender.SigGen;
			m_SigGen.SoundStreamStarted +=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			m_SigGen.SoundStreamStopped +=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);

			// Events can fire before the handle exists or after it is gone; Invoke would throw
			// then, so the event is dropped.
			if (!Created)
				return;

			// Refreshes the buttons from the new generator's IsStreaming; when it is not
			// streaming, this also reloads the current track.
			Invoke(new SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped_Unsafe),new object[]{sender.SigGen});
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The watcher's events would otherwise go on calling Invoke on the closed window.
				if(FSW != null)
				{
					FSW.Dispose();
				}
				// Removing a newly created delegate works because delegate equality compares
				// target and method. The network subscriptions are not removed here.
				m_SessionMgr.OnTimerTick -= new SessionManager.TimerTick_Delegate(m_SessionMgr_OnTimerTick);
				m_SessionMgr.OnTrackChanged -= new SessionManager.TrackChanged_Delegate(m_SessionMgr_OnTrackChanged);
				m_SessionMgr.OnSessionChanged -= new SessionManager.SessionChanged_Delegate(m_SessionMgr_OnSessionChanged);
				m_SessionMgr.OnSignalGeneratorChanged -= new SessionManager.SessionManagerEvent_Delegate(m_SessionMgr_OnSignalGeneratorChanged);
				// Goes through the manager's current generator.
				m_SessionMgr.SigGen.SoundStreamStarted -=new  SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
				m_SessionMgr.SigGen.SoundStreamStopped -=new SolvoTra.SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped);
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SessionManagerForm));
			this.roundedPanel3 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Stop_Btn = new System.Windows.Forms.Button();
			this.Start_Btn = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.TotalSessionTimeLabel = new System.Windows.Forms.Label();
			this.TimeUntilEndLabel = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.roundedPanel2 = new SolvoTra.DisplayControls.RoundedPanel();
			this.SessionFileListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.label3 = new System.Windows.Forms.Label();
			this.roundedPanel1 = new SolvoTra.DisplayControls.RoundedPanel();
			this.PlaylistListView = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.PlaylistContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.TrackNametoolStripTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TimeLeftLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.PlusTenBTN = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.TrackTimeUD = new SolvoTra.DisplayControls.ValidNumericUpDown();
			this.MoveUpTrackBTN = new System.Windows.Forms.Button();
			this.label49 = new System.Windows.Forms.Label();
			this.RemoveTrackBTN = new System.Windows.Forms.Button();
			this.AddTrackBTN = new System.Windows.Forms.Button();
			this.PlaylistEnablecheckBox = new System.Windows.Forms.CheckBox();
			this.UpdateTrackBTN = new System.Windows.Forms.Button();
			this.MoveDownTrackBTN = new System.Windows.Forms.Button();
			this.roundedPanel3.SuspendLayout();
			this.roundedPanel2.SuspendLayout();
			this.roundedPanel1.SuspendLayout();
			this.PlaylistContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.TrackTimeUD)).BeginInit();
			this.SuspendLayout();
			// 
			// roundedPanel3
			// 
			this.roundedPanel3.Controls.Add(this.Stop_Btn);
			this.roundedPanel3.Controls.Add(this.Start_Btn);
			this.roundedPanel3.Controls.Add(this.label2);
			this.roundedPanel3.Controls.Add(this.label5);
			this.roundedPanel3.Controls.Add(this.TotalSessionTimeLabel);
			this.roundedPanel3.Controls.Add(this.TimeUntilEndLabel);
			this.roundedPanel3.Controls.Add(this.label8);
			this.roundedPanel3.Location = new System.Drawing.Point(174, 2);
			this.roundedPanel3.Name = "roundedPanel3";
			this.roundedPanel3.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel3.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel3.Radius = 15;
			this.roundedPanel3.Size = new System.Drawing.Size(140, 430);
			this.roundedPanel3.TabIndex = 55;
			// 
			// Stop_Btn
			// 
			this.Stop_Btn.BackColor = System.Drawing.Color.Transparent;
			this.Stop_Btn.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.Stop_Btn.Location = new System.Drawing.Point(7, 72);
			this.Stop_Btn.Name = "Stop_Btn";
			this.Stop_Btn.Size = new System.Drawing.Size(128, 40);
			this.Stop_Btn.TabIndex = 57;
			this.Stop_Btn.Text = "Stop";
			this.Stop_Btn.UseVisualStyleBackColor = false;
			this.Stop_Btn.Click += new System.EventHandler(this.Stop_Btn_Click);
			// 
			// Start_Btn
			// 
			this.Start_Btn.BackColor = System.Drawing.Color.Transparent;
			this.Start_Btn.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.Start_Btn.Location = new System.Drawing.Point(7, 24);
			this.Start_Btn.Name = "Start_Btn";
			this.Start_Btn.Size = new System.Drawing.Size(128, 40);
			this.Start_Btn.TabIndex = 56;
			this.Start_Btn.Text = "Start";
			this.Start_Btn.UseVisualStyleBackColor = false;
			this.Start_Btn.Click += new System.EventHandler(this.Start_Btn_Click);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label2.Location = new System.Drawing.Point(8, 5);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 16);
			this.label2.TabIndex = 55;
			this.label2.Text = "Signal Generator :";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label5.Location = new System.Drawing.Point(8, 136);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 16);
			this.label5.TabIndex = 56;
			this.label5.Text = "Total session time:";
			// 
			// TotalSessionTimeLabel
			// 
			this.TotalSessionTimeLabel.BackColor = System.Drawing.Color.Transparent;
			this.TotalSessionTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.TotalSessionTimeLabel.Location = new System.Drawing.Point(8, 152);
			this.TotalSessionTimeLabel.Name = "TotalSessionTimeLabel";
			this.TotalSessionTimeLabel.Size = new System.Drawing.Size(120, 16);
			this.TotalSessionTimeLabel.TabIndex = 57;
			this.TotalSessionTimeLabel.Text = "0.0";
			// 
			// TimeUntilEndLabel
			// 
			this.TimeUntilEndLabel.BackColor = System.Drawing.Color.Transparent;
			this.TimeUntilEndLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.TimeUntilEndLabel.Location = new System.Drawing.Point(8, 200);
			this.TimeUntilEndLabel.Name = "TimeUntilEndLabel";
			this.TimeUntilEndLabel.Size = new System.Drawing.Size(120, 16);
			this.TimeUntilEndLabel.TabIndex = 57;
			this.TimeUntilEndLabel.Text = "0.0";
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label8.Location = new System.Drawing.Point(8, 184);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(136, 16);
			this.label8.TabIndex = 56;
			this.label8.Text = "Time until end of session:";
			// 
			// roundedPanel2
			// 
			this.roundedPanel2.Controls.Add(this.SessionFileListView);
			this.roundedPanel2.Controls.Add(this.label3);
			this.roundedPanel2.Location = new System.Drawing.Point(2, 2);
			this.roundedPanel2.Name = "roundedPanel2";
			this.roundedPanel2.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel2.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel2.Radius = 15;
			this.roundedPanel2.Size = new System.Drawing.Size(170, 430);
			this.roundedPanel2.TabIndex = 54;
			// 
			// SessionFileListView
			// 
			this.SessionFileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.SessionFileListView.FullRowSelect = true;
			this.SessionFileListView.GridLines = true;
			this.SessionFileListView.Location = new System.Drawing.Point(11, 27);
			this.SessionFileListView.MultiSelect = false;
			this.SessionFileListView.Name = "SessionFileListView";
			this.SessionFileListView.Size = new System.Drawing.Size(148, 393);
			this.SessionFileListView.TabIndex = 59;
			this.SessionFileListView.UseCompatibleStateImageBehavior = false;
			this.SessionFileListView.View = System.Windows.Forms.View.Details;
			this.SessionFileListView.SelectedIndexChanged += new System.EventHandler(this.SessionFileListView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 142;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label3.Location = new System.Drawing.Point(8, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 55;
			this.label3.Text = "Quick load :";
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.Controls.Add(this.PlaylistListView);
			this.roundedPanel1.Controls.Add(this.TimeLeftLabel);
			this.roundedPanel1.Controls.Add(this.label4);
			this.roundedPanel1.Controls.Add(this.PlusTenBTN);
			this.roundedPanel1.Controls.Add(this.label1);
			this.roundedPanel1.Controls.Add(this.TrackTimeUD);
			this.roundedPanel1.Controls.Add(this.MoveUpTrackBTN);
			this.roundedPanel1.Controls.Add(this.label49);
			this.roundedPanel1.Controls.Add(this.RemoveTrackBTN);
			this.roundedPanel1.Controls.Add(this.AddTrackBTN);
			this.roundedPanel1.Controls.Add(this.PlaylistEnablecheckBox);
			this.roundedPanel1.Controls.Add(this.UpdateTrackBTN);
			this.roundedPanel1.Controls.Add(this.MoveDownTrackBTN);
			this.roundedPanel1.Location = new System.Drawing.Point(316, 2);
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel1.Radius = 15;
			this.roundedPanel1.Size = new System.Drawing.Size(442, 430);
			this.roundedPanel1.TabIndex = 53;
			// 
			// PlaylistListView
			// 
			this.PlaylistListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
			this.PlaylistListView.ContextMenuStrip = this.PlaylistContextMenuStrip;
			this.PlaylistListView.FullRowSelect = true;
			this.PlaylistListView.GridLines = true;
			this.PlaylistListView.HideSelection = false;
			this.PlaylistListView.LabelEdit = true;
			this.PlaylistListView.Location = new System.Drawing.Point(11, 75);
			this.PlaylistListView.MultiSelect = false;
			this.PlaylistListView.Name = "PlaylistListView";
			this.PlaylistListView.ShowGroups = false;
			this.PlaylistListView.Size = new System.Drawing.Size(348, 345);
			this.PlaylistListView.TabIndex = 58;
			this.PlaylistListView.UseCompatibleStateImageBehavior = false;
			this.PlaylistListView.View = System.Windows.Forms.View.Details;
			this.PlaylistListView.SelectedIndexChanged += new System.EventHandler(this.PlaylistListView_SelectedIndexChanged);
			this.PlaylistListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.PlaylistListView_AfterLabelEdit);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Name";
			this.columnHeader3.Width = 202;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Length";
			this.columnHeader4.Width = 66;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Repeats";
			this.columnHeader5.Width = 54;
			// 
			// PlaylistContextMenuStrip
			// 
			this.PlaylistContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripSeparator1,
            this.addToolStripMenuItem,
            this.removeToolStripMenuItem,
            this.toolStripSeparator2,
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem});
			this.PlaylistContextMenuStrip.Name = "PlaylistContextMenuStrip";
			this.PlaylistContextMenuStrip.Size = new System.Drawing.Size(139, 126);
			this.PlaylistContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.PlaylistContextMenuStrip_Opening);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TrackNametoolStripTextBox});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(138, 22);
			this.toolStripMenuItem1.Text = "Rename";
			// 
			// TrackNametoolStripTextBox
			// 
			this.TrackNametoolStripTextBox.Name = "TrackNametoolStripTextBox";
			this.TrackNametoolStripTextBox.Size = new System.Drawing.Size(100, 23);
			this.TrackNametoolStripTextBox.TextChanged += new System.EventHandler(this.TrackNametoolStripTextBox_TextChanged);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(135, 6);
			// 
			// addToolStripMenuItem
			// 
			this.addToolStripMenuItem.Name = "addToolStripMenuItem";
			this.addToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.addToolStripMenuItem.Text = "&Add";
			this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
			// 
			// removeToolStripMenuItem
			// 
			this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
			this.removeToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.removeToolStripMenuItem.Text = "&Remove";
			this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(135, 6);
			// 
			// moveUpToolStripMenuItem
			// 
			this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
			this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.moveUpToolStripMenuItem.Text = "Move &Up";
			this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
			// 
			// moveDownToolStripMenuItem
			// 
			this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
			this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.moveDownToolStripMenuItem.Text = "Move &Down";
			this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.moveDownToolStripMenuItem_Click);
			// 
			// TimeLeftLabel
			// 
			this.TimeLeftLabel.BackColor = System.Drawing.Color.Transparent;
			this.TimeLeftLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.TimeLeftLabel.Location = new System.Drawing.Point(128, 52);
			this.TimeLeftLabel.Name = "TimeLeftLabel";
			this.TimeLeftLabel.Size = new System.Drawing.Size(120, 16);
			this.TimeLeftLabel.TabIndex = 57;
			this.TimeLeftLabel.Text = "0.0";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label4.Location = new System.Drawing.Point(8, 52);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 16);
			this.label4.TabIndex = 56;
			this.label4.Text = "Actual track time left:";
			// 
			// PlusTenBTN
			// 
			this.PlusTenBTN.BackColor = System.Drawing.Color.Transparent;
			this.PlusTenBTN.Enabled = false;
			this.PlusTenBTN.Location = new System.Drawing.Point(197, 27);
			this.PlusTenBTN.Name = "PlusTenBTN";
			this.PlusTenBTN.Size = new System.Drawing.Size(48, 20);
			this.PlusTenBTN.TabIndex = 55;
			this.PlusTenBTN.Text = "+10";
			this.PlusTenBTN.UseVisualStyleBackColor = false;
			this.PlusTenBTN.Click += new System.EventHandler(this.PlusTenBTN_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label1.Location = new System.Drawing.Point(6, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 54;
			this.label1.Text = "Playlist Editor";
			// 
			// TrackTimeUD
			// 
			this.TrackTimeUD.DecimalPlaces = 2;
			this.TrackTimeUD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.TrackTimeUD.Location = new System.Drawing.Point(104, 27);
			this.TrackTimeUD.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
			this.TrackTimeUD.Name = "TrackTimeUD";
			this.TrackTimeUD.Size = new System.Drawing.Size(88, 20);
			this.TrackTimeUD.TabIndex = 53;
			this.TrackTimeUD.ValueChanged += new System.EventHandler(this.TrackTimeUD_ValueChanged);
			// 
			// MoveUpTrackBTN
			// 
			this.MoveUpTrackBTN.BackColor = System.Drawing.Color.Transparent;
			this.MoveUpTrackBTN.Location = new System.Drawing.Point(365, 72);
			this.MoveUpTrackBTN.Name = "MoveUpTrackBTN";
			this.MoveUpTrackBTN.Size = new System.Drawing.Size(72, 20);
			this.MoveUpTrackBTN.TabIndex = 50;
			this.MoveUpTrackBTN.Text = "Move up";
			this.MoveUpTrackBTN.UseVisualStyleBackColor = false;
			this.MoveUpTrackBTN.Click += new System.EventHandler(this.MoveUpTrackBTN_Click);
			// 
			// label49
			// 
			this.label49.BackColor = System.Drawing.Color.Transparent;
			this.label49.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(177)));
			this.label49.Location = new System.Drawing.Point(7, 30);
			this.label49.Name = "label49";
			this.label49.Size = new System.Drawing.Size(96, 16);
			this.label49.TabIndex = 48;
			this.label49.Text = "Track Time :";
			// 
			// RemoveTrackBTN
			// 
			this.RemoveTrackBTN.BackColor = System.Drawing.Color.Transparent;
			this.RemoveTrackBTN.Location = new System.Drawing.Point(365, 152);
			this.RemoveTrackBTN.Name = "RemoveTrackBTN";
			this.RemoveTrackBTN.Size = new System.Drawing.Size(72, 20);
			this.RemoveTrackBTN.TabIndex = 47;
			this.RemoveTrackBTN.Text = "Remove";
			this.RemoveTrackBTN.UseVisualStyleBackColor = false;
			this.RemoveTrackBTN.Click += new System.EventHandler(this.RemoveTrackBTN_Click);
			// 
			// AddTrackBTN
			// 
			this.AddTrackBTN.BackColor = System.Drawing.Color.Transparent;
			this.AddTrackBTN.Location = new System.Drawing.Point(365, 128);
			this.AddTrackBTN.Name = "AddTrackBTN";
			this.AddTrackBTN.Size = new System.Drawing.Size(72, 20);
			this.AddTrackBTN.TabIndex = 46;
			this.AddTrackBTN.Text = "Add";
			this.AddTrackBTN.UseVisualStyleBackColor = false;
			this.AddTrackBTN.Click += new System.EventHandler(this.AddTrackBTN_Click);
			// 
			// PlaylistEnablecheckBox
			// 
			this.PlaylistEnablecheckBox.BackColor = System.Drawing.Color.Transparent;
			this.PlaylistEnablecheckBox.Location = new System.Drawing.Point(104, 8);
			this.PlaylistEnablecheckBox.Name = "PlaylistEnablecheckBox";
			this.PlaylistEnablecheckBox.Size = new System.Drawing.Size(104, 16);
			this.PlaylistEnablecheckBox.TabIndex = 45;
			this.PlaylistEnablecheckBox.Text = "Enable Playlist";
			this.PlaylistEnablecheckBox.UseVisualStyleBackColor = false;
			this.PlaylistEnablecheckBox.CheckedChanged += new System.EventHandler(this.PlaylistEnablecheckBox_CheckedChanged);
			// 
			// UpdateTrackBTN
			// 
			this.UpdateTrackBTN.BackColor = System.Drawing.Color.Transparent;
			this.UpdateTrackBTN.Location = new System.Drawing.Point(287, 14);
			this.UpdateTrackBTN.Name = "UpdateTrackBTN";
			this.UpdateTrackBTN.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.UpdateTrackBTN.Size = new System.Drawing.Size(72, 43);
			this.UpdateTrackBTN.TabIndex = 52;
			this.UpdateTrackBTN.Text = "Commit changes in track";
			this.UpdateTrackBTN.UseVisualStyleBackColor = false;
			this.UpdateTrackBTN.Click += new System.EventHandler(this.UpdateTrackBTN_Click);
			// 
			// MoveDownTrackBTN
			// 
			this.MoveDownTrackBTN.BackColor = System.Drawing.Color.Transparent;
			this.MoveDownTrackBTN.Location = new System.Drawing.Point(365, 96);
			this.MoveDownTrackBTN.Name = "MoveDownTrackBTN";
			this.MoveDownTrackBTN.Size = new System.Drawing.Size(72, 20);
			this.MoveDownTrackBTN.TabIndex = 51;
			this.MoveDownTrackBTN.Text = "Move down";
			this.MoveDownTrackBTN.UseVisualStyleBackColor = false;
			this.MoveDownTrackBTN.Click += new System.EventHandler(this.MoveDownTrackBTN_Click);
			// 
			// SessionManagerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 434);
			this.Controls.Add(this.roundedPanel3);
			this.Controls.Add(this.roundedPanel2);
			this.Controls.Add(this.roundedPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SessionManagerForm";
			this.Text = "Session and track manager";
			this.roundedPanel3.ResumeLayout(false);
			this.roundedPanel2.ResumeLayout(false);
			this.roundedPanel1.ResumeLayout(false);
			this.PlaylistContextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.TrackTimeUD)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void m_SessionMgr_OnTimerTick(SessionManager sender, double TimeLeft)
		{
			if (!Created)
				return;

			// Invoke is synchronous, so the timer's thread waits until the labels are redrawn.
			Invoke(new SessionManager.TimerTick_Delegate(m_SessionMgr_OnTimerTick_Unsafe),new object[]{sender,TimeLeft});

		}

		private void m_SessionMgr_OnTimerTick_Unsafe(SessionManager sender, double TimeLeft)
		{
			UpdateTimes(TimeLeft);
		}

		private void m_SessionMgr_OnTrackChanged(SessionManager sender, int Index)
		{
			if (!Created)
				return;
			// Same marshalling as the timer tick; events before the handle exists are dropped.
			Invoke(new SessionManager.TrackChanged_Delegate(m_SessionMgr_OnTrackChanged_Unsafe),new object[]{sender,Index});
		}

		private void m_SessionMgr_OnTrackChanged_Unsafe(SessionManager sender, int Index)
		{
			SelectTrack(Index);
			// Setting the value raises TrackTimeUD_ValueChanged, which resets the generator track
			// time and TimeLeft to the full track time.
			TrackTimeUD.Value = (decimal)m_SessionMgr.CurrentTrack.TrackTime;

			// Reads TimeLeft after the reset above, so the label shows the full length of the new
			// track.
			UpdateTimes(m_SessionMgr.TimeLeft);
		}

		private void m_SessionMgr_OnSessionChanged(SessionManager sender, int index)
		{
			if (!Created)
				return;

			// Marshalled like the other manager events; a whole-session change rebuilds every row.
			Invoke(new SessionManager.SessionChanged_Delegate(m_SessionMgr_OnSessionChanged_Unsafe),new object[]{sender,index});
		}

		private void m_SessionMgr_OnSessionChanged_Unsafe(SessionManager sender, int index)
		{
		
			// Rebuilds all rows from CurrentSession and selects index. Index -1 falls back to row
			// 0, which loads track 0 through SelectedIndexChanged.
			UpdatePlaylist(index);


			// The total is recomputed because tracks may have been added, removed or retimed.
			UpdateTotalSessionTime();
			UpdateTimes(m_SessionMgr.TimeLeft);
		}

		private void PlaylistEnablecheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			
			// Also reached from the constructor and LockControls, which set Checked from code.
			m_SessionMgr.TrackTimeEnabled = ((CheckBox)sender).Checked;
			// +10 only makes sense with the playlist enabled, so the button follows the checkbox.
			PlusTenBTN.Enabled = ((CheckBox) sender).Checked;

		}

		private void CreateFSW()
		{
			UpdateSessionFileListBox();

			// The watcher is only created on NT platforms; elsewhere the quick-load list is filled
			// once and never refreshed.
			if (Environment.OSVersion.Platform!=PlatformID.Win32NT)
				return;

			// Watches the Sessions folder beside the executable for the session file extension.
			// Changed, Created and Deleted share one handler, and every event rebuilds the whole
			// list.
			FSW = new FileSystemWatcher(Path.GetDirectoryName(Application.ExecutablePath)+@"\Sessions","*.SmrtStm2");
			// Changed, Created and Deleted share FileSystemEventHandler, so one method serves all
			// three.
			FSW.Changed+=new FileSystemEventHandler(FSW_Changed);
			FSW.Created+=new FileSystemEventHandler(FSW_Changed);
			FSW.Deleted+=new FileSystemEventHandler(FSW_Changed);
			// Renamed uses RenamedEventHandler, which needs its own method.
			FSW.Renamed+=new RenamedEventHandler(FSW_Renamed);

			// The watcher raises no events until this is set.
			FSW.EnableRaisingEvents=true;
		}

		private void UpdatePlaylist(int SelectedIndex)
		{
			// The whole list is rebuilt each time; no rows are updated in place.
			PlaylistListView.Items.Clear();

			for (int i=0;i<m_SessionMgr.CurrentSession.Tracks;i++)
			{
				ListViewItem l_Item = new ListViewItem(m_SessionMgr.CurrentSession[i].TrackName);

				// Track time is in seconds; times 10 then 1,000,000 gives ticks at 0.1 s
				// resolution. 12.34 s gives 123 * 1,000,000 ticks = 00:00:12.3000000, and removing
				// "000000" shows "00:00:12.3".
				l_Item.SubItems.Add(new TimeSpan((long)(m_SessionMgr.CurrentSession[i].TrackTime *10) * 1000000).ToString().Replace("000000",""));

				// The Repeats column is filled with "1" for every track.
				l_Item.SubItems.Add("1");

				PlaylistListView.Items.Add(l_Item);

			}
			
			// Any index other than -1 must lie inside the rebuilt list, or the indexer throws.
			if (SelectedIndex!=-1)
			{
				PlaylistListView.Items[SelectedIndex].Selected=true;
				return;
			}

			// Reached only when SelectedIndex is -1. It assumes the session has at least one
			// track; an empty playlist makes Items[0] throw.
			PlaylistListView.Items[0].Selected=true;
		}

		private void SelectTrack(int SelectedIndex)
		{
			// Out-of-range indexes are ignored: with 5 rows, index 5 or -1 leaves the selection as
			// it is.
			if (SelectedIndex>=PlaylistListView.Items.Count || SelectedIndex <0)
				return;

			// Skipping an already selected row avoids raising SelectedIndexChanged, which would
			// call LoadTrack again.
			if (PlaylistListView.Items[SelectedIndex].Selected)
				return;
			
			// Clearing first keeps at most one row selected, matching MultiSelect = false.
			PlaylistListView.SelectedItems.Clear();
			PlaylistListView.Items[SelectedIndex].Selected=true;
		}

		private void UpdateSessionFileListBox()
		{
			SessionFileListView.Items.Clear();

			// Throws if the Sessions folder does not exist; this also runs from the constructor.
			string[] l_Files = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath)+@"\Sessions","*.SmrtStm2");

			foreach(string l_File in l_Files)
				SessionFileListView.Items.Add(new ListViewItem(Path.GetFileNameWithoutExtension(l_File)));

			// Widens the single Name column to fit the longest file name.
			SessionFileListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
		}


		private void FSW_Renamed(object sender, RenamedEventArgs e)
		{
			// Watcher events arrive on a worker thread, so the list rebuild is marshalled to the
			// UI thread.
			Invoke(new SimpleFunction(UpdateSessionFileListBox));
		}

		private void FSW_Changed(object sender, FileSystemEventArgs e)
		{
			// Invoke waits for the rebuild, so a burst of file events is processed one full
			// rebuild at a time.
			Invoke(new SimpleFunction(UpdateSessionFileListBox));
		}
		/// <summary>
		/// Parameterless signature used to marshal UpdateSessionFileListBox.
		/// </summary>
		private delegate void SimpleFunction();

		
	
		
		
		private void ImportBTN_Click(object sender, System.EventArgs e)
		{
			m_SessionMgr.ImportPhaser();
		}

		private void ExportBTN_Click(object sender, System.EventArgs e)
		{
			m_SessionMgr.ExportToWave();
		}
	

		private void MoveUpTrackBTN_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			// No redraw here; the list changes only when the manager raises its session or track
			// events.
			m_SessionMgr.MoveUp(PlaylistListView.SelectedItems[0].Index);
		}

		private void MoveDownTrackBTN_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			m_SessionMgr.MoveDown(PlaylistListView.SelectedItems[0].Index);
		}

		private void AddTrackBTN_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			// The selected row's index is passed, and the manager decides where the new track
			// goes.
			m_SessionMgr.Add(PlaylistListView.SelectedItems[0].Index);
		}

		private void RemoveTrackBTN_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			// Like the other edits, the list is refreshed only by the manager's events.
			m_SessionMgr.Remove(PlaylistListView.SelectedItems[0].Index);

		}

		private void UpdateTrackBTN_Click(object sender, System.EventArgs e)
		{
			// Enabled only while the generator is not streaming, like the other edit buttons.
			m_SessionMgr.CommitChanges();
		}

		private void PlusTenBTN_Click(object sender, System.EventArgs e)
		{
			// Reachable only while the playlist checkbox is checked, since the checkbox enables
			// the button.
			m_SessionMgr.PlusTen();

		}

		private bool ControlsLocked
		{
			get
			{
				return m_ControlsLocked;
			}
			set
			{
				// Before the window handle exists Invoke cannot be used, so only the flag is
				// stored. The constructor calls LockControls directly for the state at open.
				if (Created)
					Invoke(new LockControlsDlg(LockControls),new object[]{value});
					

				// The flag is written after the UI update, so a reader on another thread can
				// briefly see the old value.
				m_ControlsLocked = value;
			}
		}

		/// <summary>
		/// Runs on the UI thread, called either directly from the constructor or through Invoke
		/// from ControlsLocked.
		/// </summary>
		private void LockControls(bool IsLocked)
		{		
			// Locking also turns the playlist option off, and unlocking gives back what the user had
			// set before the lock. This raises CheckedChanged, which pushes the value into the
			// session manager and the +10 button. Only a change of the lock touches the option (the
			// playlist panel is enabled while unlocked).
			if (IsLocked == roundedPanel1.Enabled)
			{
				// Worked case: locking while checked saves true and unchecks. A later unlock
				// compares false with false, and then re-checks from the saved true.
				if (IsLocked)
					m_PlaylistEnabled = PlaylistEnablecheckBox.Checked;
				// Unlocking with a saved false leaves the box unchecked.
				PlaylistEnablecheckBox.Checked = !IsLocked && m_PlaylistEnabled;
			}

			// Only the playlist panel and the quick-load panel are disabled; the Start and Stop
			// panel stays usable while locked.
			roundedPanel1.Enabled = !IsLocked;
			// The quick-load panel is locked too, because loading a file would replace the
			// session.
			roundedPanel2.Enabled = !IsLocked;
		}

		private void SigGen_SoundStreamStartedStopped(SignalGenerator.SignalGenerator Sender)
		{	
			if (!Created)
				return;
			// Drops events while the handle is absent. The stream state is read again at
			// construction and on generator changes.
			Invoke(new SignalGenerator.StreamEvent(SigGen_SoundStreamStartedStopped_Unsafe),new object[]{Sender});
		}

		private void SigGen_SoundStreamStartedStopped_Unsafe(SignalGenerator.SignalGenerator Sender)
		{
		// Start and Stop are mutually exclusive: exactly one is enabled for a given IsStreaming.
		Start_Btn.Enabled = !Sender.IsStreaming;
		Stop_Btn.Enabled = Sender.IsStreaming;

		// Playlist editing is disabled while streaming. The Track Time box and the playlist
		// checkbox are left as they are.
		AddTrackBTN.Enabled=!Sender.IsStreaming;
		RemoveTrackBTN.Enabled = !Sender.IsStreaming;
		MoveUpTrackBTN.Enabled = !Sender.IsStreaming;
		MoveDownTrackBTN.Enabled = !Sender.IsStreaming;
		UpdateTrackBTN.Enabled=!Sender.IsStreaming;

		// Once streaming stops, the current track is reloaded so edits made while the buttons were
		// disabled take effect.
		if (!Sender.IsStreaming)
			m_SessionMgr.ReloadTrack();
		}

		private void Start_Btn_Click(object sender, System.EventArgs e)
		{
			// The buttons are not changed here; they follow the SoundStreamStarted event.
			m_SessionMgr.SigGen.StartSoundStream();
		}

		private void Stop_Btn_Click(object sender, System.EventArgs e)
		{
			m_SessionMgr.SigGen.StopSoundStream();
		}

		private void PlayListListBox_DoubleClick(object sender, System.EventArgs e)
		{
			// Opens a modal name prompt seeded with the current track's name.
			QueryForm l_QueryForm = new QueryForm("Tracks name",m_SessionMgr.CurrentTrack.TrackName);
			if (l_QueryForm.ShowDialog(this)==DialogResult.OK)
			{
				m_SessionMgr.CurrentTrack.TrackName = l_QueryForm.Answer;
				// The list is rebuilt to show the new name, and the current track stays selected.
				UpdatePlaylist(m_SessionMgr.CurrentTrackIndex);
			}
		}

		private void TrackTimeUD_ValueChanged(object sender, System.EventArgs e)
		{
			// Also fired by code when a track change or the constructor sets Value.
			m_SessionMgr.SigGen.TrackTime = (double)((ValidNumericUpDown)sender).Value;
			// Changing the time restarts the countdown for the track from its full length.
			m_SessionMgr.TimeLeft=m_SessionMgr.SigGen.TrackTime;
		}

		/// <summary>
		/// TimeLeft is passed in by the timer, rather than read from the manager, so the label
		/// shows the ticked value.
		/// </summary>
		private void UpdateTimes(double TimeLeft)
		{
			// Same tenth-of-a-second rounding as the playlist Length column: 7.25 s left becomes
			// 72 * 1,000,000 ticks and is shown as "00:00:07.2".
			TimeLeftLabel.Text = new TimeSpan((long)(TimeLeft *10) * 1000000).ToString().Replace("000000","");
			// Adds the time left in the current track to what the manager reports after it,
			// truncated to whole seconds before display: 30.9 + 4.5 shows "00:00:35".
			TimeUntilEndLabel.Text = new TimeSpan(0,0,(int)(m_SessionMgr.TimeUntilEnd+TimeLeft)).ToString();
		}

		private void UpdateTotalSessionTime()
		{
			// Whole seconds only; the fraction of the total is dropped, so 90.7 shows as
			// "00:01:30".
			TotalSessionTimeLabel.Text = new TimeSpan(0,0,(int)m_SessionMgr.TotalTime).ToString();
		}

		/// <summary>
		/// Both conditions guard LoadTrack: no selection during a rebuild and a re-selection of the
		/// loaded track are ignored.
		/// </summary>
		private void PlaylistListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count>0 && PlaylistListView.SelectedItems[0].Index!=m_SessionMgr.CurrentTrackIndex)
			{
				// Every selection change loads that track into the manager, including selections
				// made by code in UpdatePlaylist and SelectTrack; the track already loaded is not
				// loaded again, so it plays on as it is.
				m_SessionMgr.LoadTrack(PlaylistListView.SelectedItems[0].Index);
			}
		}

		/// <summary>
		/// Selecting a name in the quick-load list loads that session at once; no confirm step is
		/// shown.
		/// </summary>
		private void SessionFileListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (SessionFileListView.SelectedItems.Count==0)
				return;

			try
			{
			// The file name is rebuilt from the list text, so it must match the name shown in the
			// quick-load list. FileMode.Open fails on a missing file, and the catch turns that
			// into the same message as a corrupt file.
			FileStream l_File = new FileStream(Path.GetDirectoryName(Application.ExecutablePath)+@"\Sessions\"+SessionFileListView.SelectedItems[0].Text+".SmrtStm2",FileMode.Open);
			// The manager's resulting session change event rebuilds the playlist and the times.
			m_SessionMgr.LoadSessionFromStream(l_File);
			}
			catch(System.Exception ex)
			{
				// The exception text goes only to the debug output. The user sees the generic
				// message.
				Debug.WriteLine(ex.Message);
				MessageBox.Show(this,"Session could not be loaded, the file may be an out dated version or a corrupted.");
			}
			
		}

		/// <summary>
		/// Context menu twin of AddTrackBTN_Click, with the same selection guard.
		/// </summary>
		private void addToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			m_SessionMgr.Add(PlaylistListView.SelectedItems[0].Index);
		}

		/// <summary>
		/// Context menu twin of RemoveTrackBTN_Click.
		/// </summary>
		private void removeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			m_SessionMgr.Remove(PlaylistListView.SelectedItems[0].Index);
		}

		/// <summary>
		/// Context menu twin of MoveUpTrackBTN_Click.
		/// </summary>
		private void moveUpToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			m_SessionMgr.MoveUp(PlaylistListView.SelectedItems[0].Index);
		}

		/// <summary>
		/// Context menu twin of MoveDownTrackBTN_Click.
		/// </summary>
		private void moveDownToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count==0)
				return;

			m_SessionMgr.MoveDown(PlaylistListView.SelectedItems[0].Index);
		}

		/// <summary>
		/// Reads CurrentTrack, relying on the selected row being the loaded track, which
		/// SelectedIndexChanged keeps in step.
		/// </summary>
		private void PlaylistContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (PlaylistListView.SelectedItems.Count>0)
			{
				// Filling the box raises TextChanged, which writes the same name back to the
				// current track.
				TrackNametoolStripTextBox.Text = m_SessionMgr.CurrentTrack.TrackName;
				return;
			}

			// Cancelling stops the menu from opening when no track is selected, so the menu
			// handlers below always have a selection to work on.
			e.Cancel=true;
		}

		private void TrackNametoolStripTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Each keystroke renames the track at once; there is no commit step for the rename.
			m_SessionMgr.CurrentTrack.TrackName = TrackNametoolStripTextBox.Text;
			// Assumes a row is selected. This holds while the menu is open because Opening cancels
			// otherwise.
			PlaylistListView.SelectedItems[0].Text = m_SessionMgr.CurrentTrack.TrackName;
		}

		/// <summary>
		/// Writes to CurrentTrack, relying on the edited row being the selected one and so loaded
		/// as current. The ListView updates the row text itself when the edit is accepted.
		/// </summary>
		private void PlaylistListView_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			// Label is null when the edit is cancelled; the name is then kept.
			if (e.Label != null)
				m_SessionMgr.CurrentTrack.TrackName = e.Label;
		}
	}
}
