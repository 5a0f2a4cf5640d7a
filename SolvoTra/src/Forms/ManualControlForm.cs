/*
 * Binds a two-channel signal generator to a fixed grid of controls. Each channel has a base
 * frequency and pattern row, a volume and timing row, and three modulation stages, each with an
 * Active checkbox, a phase bar, a pattern display, and frequency and depth displays. Generator
 * values come into the controls through SetSigGenEvents, which seeds each display, and through
 * UpdateAll_Unsafe and UpdateChanges, which refresh them; local edits go out through
 * UpdateStimConnectionServer as OnSettingsChanged(value, component, channel). The shared flag
 * m_ConveyUpdate keeps the two directions apart: it is cleared while the form or a track load
 * writes values, so those writes are not relayed. Session and disconnection events lock or unlock
 * all ten panels through ControlsLocked, and a timer that runs only while sound streams moves the
 * indicators and pulls values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.Settings;
using SolvoTra.Network.Modules;
using SolvoTra.SignalGenerator;
using SolvoTra.Network;
using SolvoTra.DisplayControls;

namespace SolvoTra.Forms
{
	/// <summary>
	/// Interface to manually control the stream playing
	/// </summary>
	public class ManualControlForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Val is a double, bool or pattern object, depending on the component; Channel is 0 for
		/// left and 1 for right.
		/// </summary>
		public delegate void SettingsChangedDlg(object Val, TrackComponent TC, int Channel);
		
		/// <summary>
		/// Set by Pattern_Display_Click and read by every pattern menu handler, which use it
		/// without a check. The menu handlers therefore need a display to have been left-clicked at
		/// least once before a menu item is chosen.
		/// </summary>
		private SolvoTra.DisplayControls.SoundPatternDisplay m_ClickedPatternDisplay;
		private DisplayControls.RoundedPanel roundedPanel3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label2;
		private DisplayControls.RoundedPanel roundedPanel7;
		private System.Windows.Forms.CheckBox Left_BFM_Active_CB;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label20;
		private DisplayControls.RoundedPanel roundedPanel4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label13;
		private DisplayControls.RoundedPanel roundedPanel6;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label23;
		/// <summary>
		/// Enabled only by the stream start handler and disabled by the stop handler. Each tick
		/// calls DisplayUpdateTimer_Tick. No Interval is set in InitializeComponent, so the Timer's
		/// default interval applies.
		/// </summary>
		private System.Windows.Forms.Timer DisplayUpdateTimer;
		private SolvoTra.DisplayControls.SoundPatternDisplay Left_Base_Pattern_Display;
		private SolvoTra.DisplayControls.SoundPatternDisplay Left_Base_Frequency_Modulation_Display;
		private SolvoTra.DisplayControls.SoundPatternDisplay Left_Primary_Amplitude_Modulation_Display;
		private System.Windows.Forms.CheckBox Left_PAM_Active_CB;
		private SolvoTra.DisplayControls.SoundPatternDisplay Left_Secondary_Amplitude_Modulation_Display;
		private System.Windows.Forms.CheckBox Left_SAM_Active_CB;
		/// <summary>
		/// Every pattern display is given both this menu and PatternDisplayContextMenuStrip. The
		/// items of the two menus are wired to the same handlers, so either menu changes the
		/// pattern of the last clicked display in the same way.
		/// </summary>
		private System.Windows.Forms.ContextMenu PatternDisplayContextMenu;
		private System.Windows.Forms.MenuItem SetSinemenuItem;
		private System.Windows.Forms.MenuItem SetSquaremenuItem;
		/// <summary>
		/// The "Sine ~ Square" submenu holds the nine blend items, from SetS10menuItem to
		/// SetS90menuItem. Each item calls a handler that passes a different sine share to
		/// SetAsSineSquare.
		/// </summary>
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem SetS10menuItem;
		private System.Windows.Forms.MenuItem SetS20menuItem;
		private System.Windows.Forms.MenuItem SetS30menuItem;
		private System.Windows.Forms.MenuItem SetS40menuItem;
		private System.Windows.Forms.MenuItem SetS50menuItem;
		private System.Windows.Forms.MenuItem SetS60menuItem;
		private System.Windows.Forms.MenuItem SetS70menuItem;
		private System.Windows.Forms.MenuItem SetS80menuItem;
		private System.Windows.Forms.MenuItem SetS90menuItem;
		private System.Windows.Forms.MenuItem SetBiPolarmenuItem;
		private System.Windows.Forms.MenuItem SetUniPolarmenuItem;
		/// <summary>
		/// The six phase bars start disabled and are enabled only by their stage's Active checkbox.
		/// Their position divided by Maximum becomes the stage's phase shift.
		/// </summary>
		private System.Windows.Forms.HScrollBar Left_Base_Frequency_Modulation_ScrollBar;
		private System.Windows.Forms.HScrollBar Left_Primary_Amplitude_Modulation_ScrollBar;
		private System.Windows.Forms.HScrollBar Left_Secondary_Amplitude_Modulation_ScrollBar;
		private System.Windows.Forms.MenuItem SetSawMenuItem;
		/// <summary>
		/// Each SignalValueDisplay gets its AssociatedTrackComponent and Channel in
		/// InitializeComponent: 0 for the Left_ fields and 1 for the Right_ fields. Volume is the
		/// only component with Factor 100; all the others use 1.
		/// </summary>
		private SignalValueDisplay Left_Base_Frequency_UD;
		private SignalValueDisplay Left_Volume_UD;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private SignalValueDisplay Left_TOffset_UD;
		private SignalValueDisplay Left_TAtt_UD;
		private SignalValueDisplay Left_TOff_UD;
		private SignalValueDisplay Left_TOn_UD;
		private System.Windows.Forms.Label label11;
		private DisplayControls.RoundedPanel roundedPanel1;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// This strip mirrors PatternDisplayContextMenu item by item, with item "Sin" wired to the
		/// same handler as "Sine". When a handler is added or renamed, both menus need it.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip PatternDisplayContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem sinToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem squareToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem biPolarToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uniPolarToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sawToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sineSquareToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem7;
		private System.Windows.Forms.ToolStripMenuItem sineToolStripMenuItem8;
		/// <summary>
		/// The six modulation value displays on each side start disabled. The matching Active
		/// checkbox enables them together with the stage's pattern display and phase bar.
		/// </summary>
		private SignalValueDisplay Left_BFM_MD_UD;
		private SignalValueDisplay Left_BFM_MF_UD;
		private SignalValueDisplay Left_SAM_MD_UD;
		private SignalValueDisplay Left_SAM_MF_UD;
		private SignalValueDisplay Left_PAM_MD_UD;
		private SignalValueDisplay Left_PAM_MF_UD;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label15;
		/// <summary>
		/// The right-side fields mirror the left ones. The only difference is Channel = 1 on every
		/// right SignalValueDisplay, and that channel number must match the GeneratorInfo index
		/// used in SetSigGenEvents.
		/// </summary>
		private System.Windows.Forms.CheckBox Right_SAM_Active_CB;
		private SolvoTra.DisplayControls.SoundPatternDisplay Right_Secondary_Amplitude_Modulation_Display;
		private System.Windows.Forms.HScrollBar Right_Secondary_Amplitude_Modulation_ScrollBar;
		private SignalValueDisplay Right_SAM_MF_UD;
		private SignalValueDisplay Right_SAM_MD_UD;
		private DisplayControls.RoundedPanel roundedPanel5;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.CheckBox Right_PAM_Active_CB;
		private SolvoTra.DisplayControls.SoundPatternDisplay Right_Primary_Amplitude_Modulation_Display;
		private System.Windows.Forms.HScrollBar Right_Primary_Amplitude_Modulation_ScrollBar;
		private SignalValueDisplay Right_PAM_MF_UD;
		private SignalValueDisplay Right_PAM_MD_UD;
		private DisplayControls.RoundedPanel roundedPanel8;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.CheckBox Right_BFM_Active_CB;
		private SolvoTra.DisplayControls.SoundPatternDisplay Right_Base_Frequency_Modulation_Display;
		private System.Windows.Forms.HScrollBar Right_Base_Frequency_Modulation_ScrollBar;
		private SignalValueDisplay Right_BFM_MF_UD;
		private SignalValueDisplay Right_BFM_MD_UD;
		private DisplayControls.RoundedPanel roundedPanel9;
		private System.Windows.Forms.Label label34;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.Label label32;
		private SignalValueDisplay Right_Volume_UD;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label29;
		private SignalValueDisplay Right_TOn_UD;
		private SignalValueDisplay Right_TOff_UD;
		private SignalValueDisplay Right_TAtt_UD;
		private SignalValueDisplay Right_TOffset_UD;
		private DisplayControls.RoundedPanel roundedPanel10;
		private SignalValueDisplay Right_Base_Frequency_UD;
		private System.Windows.Forms.Label label9;
		private SolvoTra.DisplayControls.SoundPatternDisplay Right_Base_Pattern_Display;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// Every interactive control sits inside one of roundedPanel1 to roundedPanel10. Disabling
		/// those ten panels in LockControls_Unsafe is what locks the whole form.
		/// </summary>
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManualControlForm));
			this.PatternDisplayContextMenu = new System.Windows.Forms.ContextMenu();
			this.SetSinemenuItem = new System.Windows.Forms.MenuItem();
			this.SetSquaremenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.SetS10menuItem = new System.Windows.Forms.MenuItem();
			this.SetS20menuItem = new System.Windows.Forms.MenuItem();
			this.SetS30menuItem = new System.Windows.Forms.MenuItem();
			this.SetS40menuItem = new System.Windows.Forms.MenuItem();
			this.SetS50menuItem = new System.Windows.Forms.MenuItem();
			this.SetS60menuItem = new System.Windows.Forms.MenuItem();
			this.SetS70menuItem = new System.Windows.Forms.MenuItem();
			this.SetS80menuItem = new System.Windows.Forms.MenuItem();
			this.SetS90menuItem = new System.Windows.Forms.MenuItem();
			this.SetBiPolarmenuItem = new System.Windows.Forms.MenuItem();
			this.SetUniPolarmenuItem = new System.Windows.Forms.MenuItem();
			this.SetSawMenuItem = new System.Windows.Forms.MenuItem();
			this.DisplayUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.PatternDisplayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.sinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.squareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sineSquareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
			this.sineToolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.biPolarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uniPolarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sawToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.roundedPanel6 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Left_SAM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_SAM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_Secondary_Amplitude_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Left_Secondary_Amplitude_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Left_SAM_Active_CB = new System.Windows.Forms.CheckBox();
			this.label14 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.roundedPanel4 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Left_PAM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_PAM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_Primary_Amplitude_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Left_Primary_Amplitude_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Left_PAM_Active_CB = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.roundedPanel7 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Left_BFM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_BFM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_Base_Frequency_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Left_Base_Frequency_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Left_BFM_Active_CB = new System.Windows.Forms.CheckBox();
			this.label16 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.Left_Base_Pattern_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.roundedPanel3 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Left_TOffset_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_TAtt_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_TOff_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Left_TOn_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.Left_Volume_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.roundedPanel1 = new SolvoTra.DisplayControls.RoundedPanel();
			this.label12 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.Left_Base_Frequency_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.label19 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.Right_SAM_Active_CB = new System.Windows.Forms.CheckBox();
			this.Right_Secondary_Amplitude_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Right_Secondary_Amplitude_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Right_SAM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_SAM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.roundedPanel5 = new SolvoTra.DisplayControls.RoundedPanel();
			this.label25 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.Right_PAM_Active_CB = new System.Windows.Forms.CheckBox();
			this.Right_Primary_Amplitude_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Right_Primary_Amplitude_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Right_PAM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_PAM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.roundedPanel8 = new SolvoTra.DisplayControls.RoundedPanel();
			this.label28 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.Right_BFM_Active_CB = new System.Windows.Forms.CheckBox();
			this.Right_Base_Frequency_Modulation_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.Right_Base_Frequency_Modulation_ScrollBar = new System.Windows.Forms.HScrollBar();
			this.Right_BFM_MF_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_BFM_MD_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.roundedPanel9 = new SolvoTra.DisplayControls.RoundedPanel();
			this.label34 = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.label32 = new System.Windows.Forms.Label();
			this.Right_Volume_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.label31 = new System.Windows.Forms.Label();
			this.label30 = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.Right_TOn_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_TOff_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_TAtt_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.Right_TOffset_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.roundedPanel10 = new SolvoTra.DisplayControls.RoundedPanel();
			this.Right_Base_Frequency_UD = new SolvoTra.DisplayControls.SignalValueDisplay();
			this.label9 = new System.Windows.Forms.Label();
			this.Right_Base_Pattern_Display = new SolvoTra.DisplayControls.SoundPatternDisplay();
			this.label7 = new System.Windows.Forms.Label();
			this.roundedPanel2 = new SolvoTra.DisplayControls.RoundedPanel();
			this.PatternDisplayContextMenuStrip.SuspendLayout();
			this.roundedPanel6.SuspendLayout();
			this.roundedPanel4.SuspendLayout();
			this.roundedPanel7.SuspendLayout();
			this.roundedPanel3.SuspendLayout();
			this.roundedPanel1.SuspendLayout();
			this.roundedPanel5.SuspendLayout();
			this.roundedPanel8.SuspendLayout();
			this.roundedPanel9.SuspendLayout();
			this.roundedPanel10.SuspendLayout();
			this.roundedPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// PatternDisplayContextMenu
			// 
			this.PatternDisplayContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SetSinemenuItem,
            this.SetSquaremenuItem,
            this.menuItem14,
            this.SetBiPolarmenuItem,
            this.SetUniPolarmenuItem,
            this.SetSawMenuItem});
			// 
			// SetSinemenuItem
			// 
			this.SetSinemenuItem.Index = 0;
			this.SetSinemenuItem.Text = "Sine";
			this.SetSinemenuItem.Click += new System.EventHandler(this.SetSinemenuItem_Click);
			// 
			// SetSquaremenuItem
			// 
			this.SetSquaremenuItem.Index = 1;
			this.SetSquaremenuItem.Text = "Square";
			this.SetSquaremenuItem.Click += new System.EventHandler(this.SetSquaremenuItem_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 2;
			this.menuItem14.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SetS10menuItem,
            this.SetS20menuItem,
            this.SetS30menuItem,
            this.SetS40menuItem,
            this.SetS50menuItem,
            this.SetS60menuItem,
            this.SetS70menuItem,
            this.SetS80menuItem,
            this.SetS90menuItem});
			this.menuItem14.Text = "Sine ~ Square";
			// 
			// SetS10menuItem
			// 
			this.SetS10menuItem.Index = 0;
			this.SetS10menuItem.Text = "10% Sine";
			this.SetS10menuItem.Click += new System.EventHandler(this.SetS10menuItem_Click);
			// 
			// SetS20menuItem
			// 
			this.SetS20menuItem.Index = 1;
			this.SetS20menuItem.Text = "20% Sine";
			this.SetS20menuItem.Click += new System.EventHandler(this.SetS20menuItem_Click);
			// 
			// SetS30menuItem
			// 
			this.SetS30menuItem.Index = 2;
			this.SetS30menuItem.Text = "30% Sine";
			this.SetS30menuItem.Click += new System.EventHandler(this.SetS30menuItem_Click);
			// 
			// SetS40menuItem
			// 
			this.SetS40menuItem.Index = 3;
			this.SetS40menuItem.Text = "40% Sine";
			this.SetS40menuItem.Click += new System.EventHandler(this.SetS40menuItem_Click);
			// 
			// SetS50menuItem
			// 
			this.SetS50menuItem.Index = 4;
			this.SetS50menuItem.Text = "50% Sine";
			this.SetS50menuItem.Click += new System.EventHandler(this.SetS50menuItem_Click);
			// 
			// SetS60menuItem
			// 
			this.SetS60menuItem.Index = 5;
			this.SetS60menuItem.Text = "60% Sine";
			this.SetS60menuItem.Click += new System.EventHandler(this.SetS60menuItem_Click);
			// 
			// SetS70menuItem
			// 
			this.SetS70menuItem.Index = 6;
			this.SetS70menuItem.Text = "70% Sine";
			this.SetS70menuItem.Click += new System.EventHandler(this.SetS70menuItem_Click);
			// 
			// SetS80menuItem
			// 
			this.SetS80menuItem.Index = 7;
			this.SetS80menuItem.Text = "80% Sine";
			this.SetS80menuItem.Click += new System.EventHandler(this.SetS80menuItem_Click);
			// 
			// SetS90menuItem
			// 
			this.SetS90menuItem.Index = 8;
			this.SetS90menuItem.Text = "90% Sine";
			this.SetS90menuItem.Click += new System.EventHandler(this.SetS90menuItem_Click);
			// 
			// SetBiPolarmenuItem
			// 
			this.SetBiPolarmenuItem.Index = 3;
			this.SetBiPolarmenuItem.Text = "Bi-Polar";
			this.SetBiPolarmenuItem.Click += new System.EventHandler(this.SetBiPolarmenuItem_Click);
			// 
			// SetUniPolarmenuItem
			// 
			this.SetUniPolarmenuItem.Index = 4;
			this.SetUniPolarmenuItem.Text = "Uni-Polar";
			this.SetUniPolarmenuItem.Click += new System.EventHandler(this.SetUniPolarmenuItem_Click);
			// 
			// SetSawMenuItem
			// 
			this.SetSawMenuItem.Index = 5;
			this.SetSawMenuItem.Text = "Saw";
			this.SetSawMenuItem.Click += new System.EventHandler(this.SetSawMenuItem_Click);
			// 
			// DisplayUpdateTimer
			// 
			this.DisplayUpdateTimer.Tick += new System.EventHandler(this.DisplayUpdateTimer_Tick);
			// 
			// PatternDisplayContextMenuStrip
			// 
			this.PatternDisplayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sinToolStripMenuItem,
            this.squareToolStripMenuItem,
            this.sineSquareToolStripMenuItem,
            this.biPolarToolStripMenuItem,
            this.uniPolarToolStripMenuItem,
            this.sawToolStripMenuItem});
			this.PatternDisplayContextMenuStrip.Name = "PatternDisplayContextMenuStrip";
			this.PatternDisplayContextMenuStrip.Size = new System.Drawing.Size(147, 136);
			// 
			// sinToolStripMenuItem
			// 
			this.sinToolStripMenuItem.Name = "sinToolStripMenuItem";
			this.sinToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.sinToolStripMenuItem.Text = "Sin";
			this.sinToolStripMenuItem.Click += new System.EventHandler(this.SetSinemenuItem_Click);
			// 
			// squareToolStripMenuItem
			// 
			this.squareToolStripMenuItem.Name = "squareToolStripMenuItem";
			this.squareToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.squareToolStripMenuItem.Text = "Square";
			this.squareToolStripMenuItem.Click += new System.EventHandler(this.SetSquaremenuItem_Click);
			// 
			// sineSquareToolStripMenuItem
			// 
			this.sineSquareToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sineToolStripMenuItem,
            this.sineToolStripMenuItem1,
            this.sineToolStripMenuItem2,
            this.sineToolStripMenuItem3,
            this.sineToolStripMenuItem4,
            this.sineToolStripMenuItem5,
            this.sineToolStripMenuItem6,
            this.sineToolStripMenuItem7,
            this.sineToolStripMenuItem8});
			this.sineSquareToolStripMenuItem.Name = "sineSquareToolStripMenuItem";
			this.sineSquareToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.sineSquareToolStripMenuItem.Text = "Sine ~ Square";
			// 
			// sineToolStripMenuItem
			// 
			this.sineToolStripMenuItem.Name = "sineToolStripMenuItem";
			this.sineToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem.Text = "10% Sine";
			this.sineToolStripMenuItem.Click += new System.EventHandler(this.SetS10menuItem_Click);
			// 
			// sineToolStripMenuItem1
			// 
			this.sineToolStripMenuItem1.Name = "sineToolStripMenuItem1";
			this.sineToolStripMenuItem1.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem1.Text = "20% Sine";
			this.sineToolStripMenuItem1.Click += new System.EventHandler(this.SetS20menuItem_Click);
			// 
			// sineToolStripMenuItem2
			// 
			this.sineToolStripMenuItem2.Name = "sineToolStripMenuItem2";
			this.sineToolStripMenuItem2.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem2.Text = "30% Sine";
			this.sineToolStripMenuItem2.Click += new System.EventHandler(this.SetS30menuItem_Click);
			// 
			// sineToolStripMenuItem3
			// 
			this.sineToolStripMenuItem3.Name = "sineToolStripMenuItem3";
			this.sineToolStripMenuItem3.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem3.Text = "40% Sine";
			this.sineToolStripMenuItem3.Click += new System.EventHandler(this.SetS40menuItem_Click);
			// 
			// sineToolStripMenuItem4
			// 
			this.sineToolStripMenuItem4.Name = "sineToolStripMenuItem4";
			this.sineToolStripMenuItem4.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem4.Text = "50% Sine";
			this.sineToolStripMenuItem4.Click += new System.EventHandler(this.SetS50menuItem_Click);
			// 
			// sineToolStripMenuItem5
			// 
			this.sineToolStripMenuItem5.Name = "sineToolStripMenuItem5";
			this.sineToolStripMenuItem5.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem5.Text = "60% Sine";
			this.sineToolStripMenuItem5.Click += new System.EventHandler(this.SetS60menuItem_Click);
			// 
			// sineToolStripMenuItem6
			// 
			this.sineToolStripMenuItem6.Name = "sineToolStripMenuItem6";
			this.sineToolStripMenuItem6.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem6.Text = "70% Sine";
			this.sineToolStripMenuItem6.Click += new System.EventHandler(this.SetS70menuItem_Click);
			// 
			// sineToolStripMenuItem7
			// 
			this.sineToolStripMenuItem7.Name = "sineToolStripMenuItem7";
			this.sineToolStripMenuItem7.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem7.Text = "80% Sine";
			this.sineToolStripMenuItem7.Click += new System.EventHandler(this.SetS80menuItem_Click);
			// 
			// sineToolStripMenuItem8
			// 
			this.sineToolStripMenuItem8.Name = "sineToolStripMenuItem8";
			this.sineToolStripMenuItem8.Size = new System.Drawing.Size(121, 22);
			this.sineToolStripMenuItem8.Text = "90% Sine";
			this.sineToolStripMenuItem8.Click += new System.EventHandler(this.SetS90menuItem_Click);
			// 
			// biPolarToolStripMenuItem
			// 
			this.biPolarToolStripMenuItem.Name = "biPolarToolStripMenuItem";
			this.biPolarToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.biPolarToolStripMenuItem.Text = "Bi-Polar";
			this.biPolarToolStripMenuItem.Click += new System.EventHandler(this.SetBiPolarmenuItem_Click);
			// 
			// uniPolarToolStripMenuItem
			// 
			this.uniPolarToolStripMenuItem.Name = "uniPolarToolStripMenuItem";
			this.uniPolarToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.uniPolarToolStripMenuItem.Text = "Uni-Polar";
			this.uniPolarToolStripMenuItem.Click += new System.EventHandler(this.SetUniPolarmenuItem_Click);
			// 
			// sawToolStripMenuItem
			// 
			this.sawToolStripMenuItem.Name = "sawToolStripMenuItem";
			this.sawToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
			this.sawToolStripMenuItem.Text = "Saw";
			this.sawToolStripMenuItem.Click += new System.EventHandler(this.SetSawMenuItem_Click);
			// 
			// roundedPanel6
			// 
			this.roundedPanel6.Controls.Add(this.Left_SAM_MD_UD);
			this.roundedPanel6.Controls.Add(this.Left_SAM_MF_UD);
			this.roundedPanel6.Controls.Add(this.Left_Secondary_Amplitude_Modulation_ScrollBar);
			this.roundedPanel6.Controls.Add(this.Left_Secondary_Amplitude_Modulation_Display);
			this.roundedPanel6.Controls.Add(this.Left_SAM_Active_CB);
			this.roundedPanel6.Controls.Add(this.label14);
			this.roundedPanel6.Controls.Add(this.label21);
			this.roundedPanel6.Controls.Add(this.label23);
			this.roundedPanel6.Location = new System.Drawing.Point(2, 341);
			this.roundedPanel6.Name = "roundedPanel6";
			this.roundedPanel6.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel6.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel6.Radius = 10;
			this.roundedPanel6.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel6.TabIndex = 8;
			// 
			// Left_SAM_MD_UD
			// 
			this.Left_SAM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.SecondaryAmplitudeModulation_ModulationDepth;
			this.Left_SAM_MD_UD.AutoUpdate = true;
			this.Left_SAM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_SAM_MD_UD.Channel = 0;
			this.Left_SAM_MD_UD.DecimalPlaces = 3;
			this.Left_SAM_MD_UD.Enabled = false;
			this.Left_SAM_MD_UD.Factor = 1;
			this.Left_SAM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_SAM_MD_UD.Location = new System.Drawing.Point(6, 82);
			this.Left_SAM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_SAM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_SAM_MD_UD.Name = "Left_SAM_MD_UD";
			this.Left_SAM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_SAM_MD_UD.TabIndex = 58;
			this.Left_SAM_MD_UD.Value = null;
			this.Left_SAM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_SAM_MD_UD_OnValueChanged);
			this.Left_SAM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_SAM_MD_UD_OnChangePerSecondChanged);
			// 
			// Left_SAM_MF_UD
			// 
			this.Left_SAM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency;
			this.Left_SAM_MF_UD.AutoUpdate = true;
			this.Left_SAM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_SAM_MF_UD.Channel = 0;
			this.Left_SAM_MF_UD.DecimalPlaces = 3;
			this.Left_SAM_MF_UD.Enabled = false;
			this.Left_SAM_MF_UD.Factor = 1;
			this.Left_SAM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_SAM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Left_SAM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_SAM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_SAM_MF_UD.Name = "Left_SAM_MF_UD";
			this.Left_SAM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_SAM_MF_UD.TabIndex = 57;
			this.Left_SAM_MF_UD.Value = null;
			this.Left_SAM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_SAM_MF_UD_OnValueChanged);
			this.Left_SAM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_SAM_MF_UD_OnChangePerSecondChanged);
			// 
			// Left_Secondary_Amplitude_Modulation_ScrollBar
			// 
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.Enabled = false;
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.Name = "Left_Secondary_Amplitude_Modulation_ScrollBar";
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.TabIndex = 55;
			this.Left_Secondary_Amplitude_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Left_Secondary_Amplitude_Modulation_ScrollBar_ValueChanged);
			// 
			// Left_Secondary_Amplitude_Modulation_Display
			// 
			this.Left_Secondary_Amplitude_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Left_Secondary_Amplitude_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Left_Secondary_Amplitude_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Left_Secondary_Amplitude_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Left_Secondary_Amplitude_Modulation_Display.DrawColorGrid = true;
			this.Left_Secondary_Amplitude_Modulation_Display.DrawIndicator = true;
			this.Left_Secondary_Amplitude_Modulation_Display.Enabled = false;
			this.Left_Secondary_Amplitude_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Left_Secondary_Amplitude_Modulation_Display.Indicator = 0;
			this.Left_Secondary_Amplitude_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Left_Secondary_Amplitude_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Left_Secondary_Amplitude_Modulation_Display.Name = "Left_Secondary_Amplitude_Modulation_Display";
			this.Left_Secondary_Amplitude_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Left_Secondary_Amplitude_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Left_Secondary_Amplitude_Modulation_Display.TabIndex = 53;
			this.Left_Secondary_Amplitude_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Left_SAM_Active_CB
			// 
			this.Left_SAM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Left_SAM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Left_SAM_Active_CB.Name = "Left_SAM_Active_CB";
			this.Left_SAM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Left_SAM_Active_CB.TabIndex = 48;
			this.Left_SAM_Active_CB.Text = "Active";
			this.Left_SAM_Active_CB.UseVisualStyleBackColor = false;
			this.Left_SAM_Active_CB.CheckedChanged += new System.EventHandler(this.Left_SAM_Active_CB_CheckedChanged);
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.Transparent;
			this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label14.Location = new System.Drawing.Point(6, 3);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(174, 16);
			this.label14.TabIndex = 47;
			this.label14.Text = "Secondary amplitude modulation";
			// 
			// label21
			// 
			this.label21.BackColor = System.Drawing.Color.Transparent;
			this.label21.Location = new System.Drawing.Point(6, 64);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(96, 12);
			this.label21.TabIndex = 45;
			this.label21.Text = "Modulation depth";
			// 
			// label23
			// 
			this.label23.BackColor = System.Drawing.Color.Transparent;
			this.label23.Location = new System.Drawing.Point(6, 21);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(120, 16);
			this.label23.TabIndex = 41;
			this.label23.Text = "Modulation frequency";
			// 
			// roundedPanel4
			// 
			this.roundedPanel4.Controls.Add(this.Left_PAM_MD_UD);
			this.roundedPanel4.Controls.Add(this.Left_PAM_MF_UD);
			this.roundedPanel4.Controls.Add(this.Left_Primary_Amplitude_Modulation_ScrollBar);
			this.roundedPanel4.Controls.Add(this.Left_Primary_Amplitude_Modulation_Display);
			this.roundedPanel4.Controls.Add(this.Left_PAM_Active_CB);
			this.roundedPanel4.Controls.Add(this.label6);
			this.roundedPanel4.Controls.Add(this.label8);
			this.roundedPanel4.Controls.Add(this.label13);
			this.roundedPanel4.Location = new System.Drawing.Point(2, 234);
			this.roundedPanel4.Name = "roundedPanel4";
			this.roundedPanel4.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel4.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel4.Radius = 10;
			this.roundedPanel4.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel4.TabIndex = 7;
			// 
			// Left_PAM_MD_UD
			// 
			this.Left_PAM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.PrimaryAmplitudeModulation_ModulationDepth;
			this.Left_PAM_MD_UD.AutoUpdate = true;
			this.Left_PAM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_PAM_MD_UD.Channel = 0;
			this.Left_PAM_MD_UD.DecimalPlaces = 3;
			this.Left_PAM_MD_UD.Enabled = false;
			this.Left_PAM_MD_UD.Factor = 1;
			this.Left_PAM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_PAM_MD_UD.Location = new System.Drawing.Point(6, 80);
			this.Left_PAM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_PAM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_PAM_MD_UD.Name = "Left_PAM_MD_UD";
			this.Left_PAM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_PAM_MD_UD.TabIndex = 57;
			this.Left_PAM_MD_UD.Value = null;
			this.Left_PAM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_PAM_MD_UD_OnValueChanged);
			this.Left_PAM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_PAM_MD_UD_OnChangePerSecondChanged);
			// 
			// Left_PAM_MF_UD
			// 
			this.Left_PAM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency;
			this.Left_PAM_MF_UD.AutoUpdate = true;
			this.Left_PAM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_PAM_MF_UD.Channel = 0;
			this.Left_PAM_MF_UD.DecimalPlaces = 3;
			this.Left_PAM_MF_UD.Enabled = false;
			this.Left_PAM_MF_UD.Factor = 1;
			this.Left_PAM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_PAM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Left_PAM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_PAM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_PAM_MF_UD.Name = "Left_PAM_MF_UD";
			this.Left_PAM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_PAM_MF_UD.TabIndex = 56;
			this.Left_PAM_MF_UD.Value = null;
			this.Left_PAM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_PAM_MF_UD_OnValueChanged);
			this.Left_PAM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_PAM_MF_UD_OnChangePerSecondChanged);
			// 
			// Left_Primary_Amplitude_Modulation_ScrollBar
			// 
			this.Left_Primary_Amplitude_Modulation_ScrollBar.Enabled = false;
			this.Left_Primary_Amplitude_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Left_Primary_Amplitude_Modulation_ScrollBar.Name = "Left_Primary_Amplitude_Modulation_ScrollBar";
			this.Left_Primary_Amplitude_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Left_Primary_Amplitude_Modulation_ScrollBar.TabIndex = 55;
			this.Left_Primary_Amplitude_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Left_Primary_Amplitude_Modulation_ScrollBar_ValueChanged);
			// 
			// Left_Primary_Amplitude_Modulation_Display
			// 
			this.Left_Primary_Amplitude_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Left_Primary_Amplitude_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Left_Primary_Amplitude_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Left_Primary_Amplitude_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Left_Primary_Amplitude_Modulation_Display.DrawColorGrid = true;
			this.Left_Primary_Amplitude_Modulation_Display.DrawIndicator = true;
			this.Left_Primary_Amplitude_Modulation_Display.Enabled = false;
			this.Left_Primary_Amplitude_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Left_Primary_Amplitude_Modulation_Display.Indicator = 0;
			this.Left_Primary_Amplitude_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Left_Primary_Amplitude_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Left_Primary_Amplitude_Modulation_Display.Name = "Left_Primary_Amplitude_Modulation_Display";
			this.Left_Primary_Amplitude_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Left_Primary_Amplitude_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Left_Primary_Amplitude_Modulation_Display.TabIndex = 53;
			this.Left_Primary_Amplitude_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Left_PAM_Active_CB
			// 
			this.Left_PAM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Left_PAM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Left_PAM_Active_CB.Name = "Left_PAM_Active_CB";
			this.Left_PAM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Left_PAM_Active_CB.TabIndex = 48;
			this.Left_PAM_Active_CB.Text = "Active";
			this.Left_PAM_Active_CB.UseVisualStyleBackColor = false;
			this.Left_PAM_Active_CB.CheckedChanged += new System.EventHandler(this.Left_PAM_Active_CB_CheckedChanged);
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label6.Location = new System.Drawing.Point(6, 3);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(174, 16);
			this.label6.TabIndex = 47;
			this.label6.Text = "Primary amplitude modulation";
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Location = new System.Drawing.Point(6, 64);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(96, 12);
			this.label8.TabIndex = 45;
			this.label8.Text = "Modulation depth";
			// 
			// label13
			// 
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Location = new System.Drawing.Point(6, 21);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(120, 16);
			this.label13.TabIndex = 41;
			this.label13.Text = "Modulation frequency";
			// 
			// roundedPanel7
			// 
			this.roundedPanel7.Controls.Add(this.Left_BFM_MD_UD);
			this.roundedPanel7.Controls.Add(this.Left_BFM_MF_UD);
			this.roundedPanel7.Controls.Add(this.Left_Base_Frequency_Modulation_ScrollBar);
			this.roundedPanel7.Controls.Add(this.Left_Base_Frequency_Modulation_Display);
			this.roundedPanel7.Controls.Add(this.Left_BFM_Active_CB);
			this.roundedPanel7.Controls.Add(this.label16);
			this.roundedPanel7.Controls.Add(this.label18);
			this.roundedPanel7.Controls.Add(this.label20);
			this.roundedPanel7.Location = new System.Drawing.Point(2, 127);
			this.roundedPanel7.Name = "roundedPanel7";
			this.roundedPanel7.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel7.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel7.Radius = 10;
			this.roundedPanel7.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel7.TabIndex = 6;
			// 
			// Left_BFM_MD_UD
			// 
			this.Left_BFM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequencyModulation_ModulationDepth;
			this.Left_BFM_MD_UD.AutoUpdate = true;
			this.Left_BFM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_BFM_MD_UD.Channel = 0;
			this.Left_BFM_MD_UD.DecimalPlaces = 3;
			this.Left_BFM_MD_UD.Enabled = false;
			this.Left_BFM_MD_UD.Factor = 1;
			this.Left_BFM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_BFM_MD_UD.Location = new System.Drawing.Point(6, 80);
			this.Left_BFM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_BFM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_BFM_MD_UD.Name = "Left_BFM_MD_UD";
			this.Left_BFM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_BFM_MD_UD.TabIndex = 56;
			this.Left_BFM_MD_UD.Value = null;
			this.Left_BFM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_BFM_MD_UD_OnValueChanged);
			this.Left_BFM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_BFM_MD_UD_OnChangePerSecondChanged);
			// 
			// Left_BFM_MF_UD
			// 
			this.Left_BFM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequencyModulation_ModulationFrequency;
			this.Left_BFM_MF_UD.AutoUpdate = true;
			this.Left_BFM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_BFM_MF_UD.Channel = 0;
			this.Left_BFM_MF_UD.DecimalPlaces = 3;
			this.Left_BFM_MF_UD.Enabled = false;
			this.Left_BFM_MF_UD.Factor = 1;
			this.Left_BFM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_BFM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Left_BFM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_BFM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_BFM_MF_UD.Name = "Left_BFM_MF_UD";
			this.Left_BFM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_BFM_MF_UD.TabIndex = 55;
			this.Left_BFM_MF_UD.Value = null;
			this.Left_BFM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_BFM_MF_UD_OnValueChanged);
			this.Left_BFM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_BFM_MF_UD_OnChangePerSecondChanged);
			// 
			// Left_Base_Frequency_Modulation_ScrollBar
			// 
			this.Left_Base_Frequency_Modulation_ScrollBar.Enabled = false;
			this.Left_Base_Frequency_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Left_Base_Frequency_Modulation_ScrollBar.Name = "Left_Base_Frequency_Modulation_ScrollBar";
			this.Left_Base_Frequency_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Left_Base_Frequency_Modulation_ScrollBar.TabIndex = 54;
			this.Left_Base_Frequency_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Left_Base_Frequency_Modulation_ScrollBar_ValueChanged);
			// 
			// Left_Base_Frequency_Modulation_Display
			// 
			this.Left_Base_Frequency_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Left_Base_Frequency_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Left_Base_Frequency_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Left_Base_Frequency_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Left_Base_Frequency_Modulation_Display.DrawColorGrid = true;
			this.Left_Base_Frequency_Modulation_Display.DrawIndicator = true;
			this.Left_Base_Frequency_Modulation_Display.Enabled = false;
			this.Left_Base_Frequency_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Left_Base_Frequency_Modulation_Display.Indicator = 0;
			this.Left_Base_Frequency_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Left_Base_Frequency_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Left_Base_Frequency_Modulation_Display.Name = "Left_Base_Frequency_Modulation_Display";
			this.Left_Base_Frequency_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Left_Base_Frequency_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Left_Base_Frequency_Modulation_Display.TabIndex = 53;
			this.Left_Base_Frequency_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Left_BFM_Active_CB
			// 
			this.Left_BFM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Left_BFM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Left_BFM_Active_CB.Name = "Left_BFM_Active_CB";
			this.Left_BFM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Left_BFM_Active_CB.TabIndex = 48;
			this.Left_BFM_Active_CB.Text = "Active";
			this.Left_BFM_Active_CB.UseVisualStyleBackColor = false;
			this.Left_BFM_Active_CB.CheckedChanged += new System.EventHandler(this.Left_BFM_Active_CB_CheckedChanged);
			// 
			// label16
			// 
			this.label16.BackColor = System.Drawing.Color.Transparent;
			this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label16.Location = new System.Drawing.Point(6, 3);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(174, 16);
			this.label16.TabIndex = 47;
			this.label16.Text = "Base frequency modulation";
			// 
			// label18
			// 
			this.label18.BackColor = System.Drawing.Color.Transparent;
			this.label18.Location = new System.Drawing.Point(6, 64);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(96, 12);
			this.label18.TabIndex = 45;
			this.label18.Text = "Modulation depth";
			// 
			// label20
			// 
			this.label20.BackColor = System.Drawing.Color.Transparent;
			this.label20.Location = new System.Drawing.Point(6, 21);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(120, 16);
			this.label20.TabIndex = 41;
			this.label20.Text = "Modulation frequency";
			// 
			// Left_Base_Pattern_Display
			// 
			this.Left_Base_Pattern_Display.BackColor = System.Drawing.Color.Transparent;
			this.Left_Base_Pattern_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Left_Base_Pattern_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Left_Base_Pattern_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Left_Base_Pattern_Display.DrawColorGrid = true;
			this.Left_Base_Pattern_Display.DrawIndicator = false;
			this.Left_Base_Pattern_Display.GridColor = System.Drawing.Color.DimGray;
			this.Left_Base_Pattern_Display.Indicator = 0;
			this.Left_Base_Pattern_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Left_Base_Pattern_Display.Location = new System.Drawing.Point(299, 5);
			this.Left_Base_Pattern_Display.Name = "Left_Base_Pattern_Display";
			this.Left_Base_Pattern_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Left_Base_Pattern_Display.Size = new System.Drawing.Size(64, 32);
			this.Left_Base_Pattern_Display.TabIndex = 38;
			this.Left_Base_Pattern_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// roundedPanel3
			// 
			this.roundedPanel3.Controls.Add(this.Left_TOffset_UD);
			this.roundedPanel3.Controls.Add(this.Left_TAtt_UD);
			this.roundedPanel3.Controls.Add(this.Left_TOff_UD);
			this.roundedPanel3.Controls.Add(this.Left_TOn_UD);
			this.roundedPanel3.Controls.Add(this.label11);
			this.roundedPanel3.Controls.Add(this.label10);
			this.roundedPanel3.Controls.Add(this.label3);
			this.roundedPanel3.Controls.Add(this.Left_Volume_UD);
			this.roundedPanel3.Controls.Add(this.label5);
			this.roundedPanel3.Controls.Add(this.label4);
			this.roundedPanel3.Controls.Add(this.label1);
			this.roundedPanel3.Location = new System.Drawing.Point(2, 47);
			this.roundedPanel3.Name = "roundedPanel3";
			this.roundedPanel3.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel3.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel3.Radius = 10;
			this.roundedPanel3.Size = new System.Drawing.Size(370, 78);
			this.roundedPanel3.TabIndex = 2;
			// 
			// Left_TOffset_UD
			// 
			this.Left_TOffset_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOffset;
			this.Left_TOffset_UD.AutoUpdate = true;
			this.Left_TOffset_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_TOffset_UD.Channel = 0;
			this.Left_TOffset_UD.DecimalPlaces = 3;
			this.Left_TOffset_UD.Factor = 1;
			this.Left_TOffset_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_TOffset_UD.Location = new System.Drawing.Point(269, 54);
			this.Left_TOffset_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_TOffset_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_TOffset_UD.Name = "Left_TOffset_UD";
			this.Left_TOffset_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_TOffset_UD.TabIndex = 43;
			this.Left_TOffset_UD.Value = null;
			this.Left_TOffset_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOffset_UD_OnValueChanged);
			// 
			// Left_TAtt_UD
			// 
			this.Left_TAtt_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TAtt;
			this.Left_TAtt_UD.AutoUpdate = true;
			this.Left_TAtt_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_TAtt_UD.Channel = 0;
			this.Left_TAtt_UD.DecimalPlaces = 3;
			this.Left_TAtt_UD.Factor = 1;
			this.Left_TAtt_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_TAtt_UD.Location = new System.Drawing.Point(156, 54);
			this.Left_TAtt_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_TAtt_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_TAtt_UD.Name = "Left_TAtt_UD";
			this.Left_TAtt_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_TAtt_UD.TabIndex = 42;
			this.Left_TAtt_UD.Value = null;
			this.Left_TAtt_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TAtt_UD_OnValueChanged);
			// 
			// Left_TOff_UD
			// 
			this.Left_TOff_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOff;
			this.Left_TOff_UD.AutoUpdate = true;
			this.Left_TOff_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_TOff_UD.Channel = 0;
			this.Left_TOff_UD.DecimalPlaces = 3;
			this.Left_TOff_UD.Factor = 1;
			this.Left_TOff_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_TOff_UD.Location = new System.Drawing.Point(269, 16);
			this.Left_TOff_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_TOff_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_TOff_UD.Name = "Left_TOff_UD";
			this.Left_TOff_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_TOff_UD.TabIndex = 41;
			this.Left_TOff_UD.Value = null;
			this.Left_TOff_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOff_UD_OnValueChanged);
			// 
			// Left_TOn_UD
			// 
			this.Left_TOn_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOn;
			this.Left_TOn_UD.AutoUpdate = true;
			this.Left_TOn_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_TOn_UD.Channel = 0;
			this.Left_TOn_UD.DecimalPlaces = 3;
			this.Left_TOn_UD.Factor = 1;
			this.Left_TOn_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_TOn_UD.Location = new System.Drawing.Point(156, 16);
			this.Left_TOn_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_TOn_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_TOn_UD.Name = "Left_TOn_UD";
			this.Left_TOn_UD.Size = new System.Drawing.Size(96, 20);
			this.Left_TOn_UD.TabIndex = 40;
			this.Left_TOn_UD.Value = null;
			this.Left_TOn_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOn_UD_OnMaxChanged);
			this.Left_TOn_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOn_UD_OnMinChanged);
			this.Left_TOn_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOn_UD_OnValueChanged);
			this.Left_TOn_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_TOn_UD_OnChangePerSecondChanged);
			// 
			// label11
			// 
			this.label11.BackColor = System.Drawing.Color.Transparent;
			this.label11.Location = new System.Drawing.Point(266, 38);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(46, 12);
			this.label11.TabIndex = 48;
			this.label11.Text = "TOffset";
			// 
			// label10
			// 
			this.label10.BackColor = System.Drawing.Color.Transparent;
			this.label10.Location = new System.Drawing.Point(153, 38);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(46, 16);
			this.label10.TabIndex = 47;
			this.label10.Text = "TAttack";
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(153, 2);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 16);
			this.label3.TabIndex = 45;
			this.label3.Text = "TOn";
			// 
			// Left_Volume_UD
			// 
			this.Left_Volume_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.Volume;
			this.Left_Volume_UD.AutoUpdate = true;
			this.Left_Volume_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_Volume_UD.Channel = 0;
			this.Left_Volume_UD.DecimalPlaces = 3;
			this.Left_Volume_UD.Factor = 100;
			this.Left_Volume_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_Volume_UD.Location = new System.Drawing.Point(6, 41);
			this.Left_Volume_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_Volume_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_Volume_UD.Name = "Left_Volume_UD";
			this.Left_Volume_UD.Size = new System.Drawing.Size(107, 20);
			this.Left_Volume_UD.TabIndex = 39;
			this.Left_Volume_UD.Value = null;
			this.Left_Volume_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Volume_UD_OnMaxChanged);
			this.Left_Volume_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Volume_UD_OnMinChanged);
			this.Left_Volume_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Volume_UD_OnValueChanged);
			this.Left_Volume_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Volume_UD_OnChangePerSecondChanged);
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(6, 25);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 12);
			this.label5.TabIndex = 31;
			this.label5.Text = "Volume";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(266, 2);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(38, 16);
			this.label4.TabIndex = 46;
			this.label4.Text = "TOff";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label1.Location = new System.Drawing.Point(6, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(174, 16);
			this.label1.TabIndex = 49;
			this.label1.Text = "Volume control";
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.Controls.Add(this.label12);
			this.roundedPanel1.Controls.Add(this.Left_Base_Pattern_Display);
			this.roundedPanel1.Controls.Add(this.label2);
			this.roundedPanel1.Controls.Add(this.Left_Base_Frequency_UD);
			this.roundedPanel1.Location = new System.Drawing.Point(2, 3);
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel1.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel1.Radius = 10;
			this.roundedPanel1.Size = new System.Drawing.Size(370, 42);
			this.roundedPanel1.TabIndex = 49;
			// 
			// label12
			// 
			this.label12.BackColor = System.Drawing.Color.Transparent;
			this.label12.Font = new System.Drawing.Font("Times New Roman", 12F, (System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline), System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label12.Location = new System.Drawing.Point(8, 0);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(103, 20);
			this.label12.TabIndex = 1;
			this.label12.Text = "Left channel";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(156, 2);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 12);
			this.label2.TabIndex = 27;
			this.label2.Text = "Base frequency";
			// 
			// Left_Base_Frequency_UD
			// 
			this.Left_Base_Frequency_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequency;
			this.Left_Base_Frequency_UD.AutoUpdate = true;
			this.Left_Base_Frequency_UD.BackColor = System.Drawing.Color.Transparent;
			this.Left_Base_Frequency_UD.Channel = 0;
			this.Left_Base_Frequency_UD.DecimalPlaces = 3;
			this.Left_Base_Frequency_UD.Factor = 1;
			this.Left_Base_Frequency_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Left_Base_Frequency_UD.Location = new System.Drawing.Point(156, 18);
			this.Left_Base_Frequency_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Left_Base_Frequency_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Left_Base_Frequency_UD.Name = "Left_Base_Frequency_UD";
			this.Left_Base_Frequency_UD.Size = new System.Drawing.Size(107, 20);
			this.Left_Base_Frequency_UD.TabIndex = 38;
			this.Left_Base_Frequency_UD.Value = null;
			this.Left_Base_Frequency_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Base_Frequency_UD_OnMaxChanged);
			this.Left_Base_Frequency_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Base_Frequency_UD_OnMinChanged);
			this.Left_Base_Frequency_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Base_Frequency_UD_OnValueChanged);
			this.Left_Base_Frequency_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Left_Base_Frequency_UD_OnChangePerSecondChanged);
			// 
			// label19
			// 
			this.label19.BackColor = System.Drawing.Color.Transparent;
			this.label19.Location = new System.Drawing.Point(6, 21);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(120, 16);
			this.label19.TabIndex = 41;
			this.label19.Text = "Modulation frequency";
			// 
			// label17
			// 
			this.label17.BackColor = System.Drawing.Color.Transparent;
			this.label17.Location = new System.Drawing.Point(6, 64);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(96, 12);
			this.label17.TabIndex = 45;
			this.label17.Text = "Modulation depth";
			// 
			// label15
			// 
			this.label15.BackColor = System.Drawing.Color.Transparent;
			this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label15.Location = new System.Drawing.Point(6, 3);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(174, 16);
			this.label15.TabIndex = 47;
			this.label15.Text = "Secondary amplitude modulation";
			// 
			// Right_SAM_Active_CB
			// 
			this.Right_SAM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Right_SAM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Right_SAM_Active_CB.Name = "Right_SAM_Active_CB";
			this.Right_SAM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Right_SAM_Active_CB.TabIndex = 48;
			this.Right_SAM_Active_CB.Text = "Active";
			this.Right_SAM_Active_CB.UseVisualStyleBackColor = false;
			this.Right_SAM_Active_CB.CheckedChanged += new System.EventHandler(this.Right_SAM_Active_CB_CheckedChanged);
			// 
			// Right_Secondary_Amplitude_Modulation_Display
			// 
			this.Right_Secondary_Amplitude_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Right_Secondary_Amplitude_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Right_Secondary_Amplitude_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Right_Secondary_Amplitude_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Right_Secondary_Amplitude_Modulation_Display.DrawColorGrid = true;
			this.Right_Secondary_Amplitude_Modulation_Display.DrawIndicator = true;
			this.Right_Secondary_Amplitude_Modulation_Display.Enabled = false;
			this.Right_Secondary_Amplitude_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Right_Secondary_Amplitude_Modulation_Display.Indicator = 0;
			this.Right_Secondary_Amplitude_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Right_Secondary_Amplitude_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Right_Secondary_Amplitude_Modulation_Display.Name = "Right_Secondary_Amplitude_Modulation_Display";
			this.Right_Secondary_Amplitude_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Right_Secondary_Amplitude_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Right_Secondary_Amplitude_Modulation_Display.TabIndex = 53;
			this.Right_Secondary_Amplitude_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Right_Secondary_Amplitude_Modulation_ScrollBar
			// 
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.Enabled = false;
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.Name = "Right_Secondary_Amplitude_Modulation_ScrollBar";
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.TabIndex = 55;
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Right_Secondary_Amplitude_Modulation_ScrollBar_ValueChanged);
			// 
			// Right_SAM_MF_UD
			// 
			this.Right_SAM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency;
			this.Right_SAM_MF_UD.AutoUpdate = true;
			this.Right_SAM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_SAM_MF_UD.Channel = 1;
			this.Right_SAM_MF_UD.DecimalPlaces = 3;
			this.Right_SAM_MF_UD.Enabled = false;
			this.Right_SAM_MF_UD.Factor = 1;
			this.Right_SAM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_SAM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Right_SAM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_SAM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_SAM_MF_UD.Name = "Right_SAM_MF_UD";
			this.Right_SAM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_SAM_MF_UD.TabIndex = 57;
			this.Right_SAM_MF_UD.Value = null;
			this.Right_SAM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_SAM_MF_UD_OnValueChanged);
			this.Right_SAM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_SAM_MF_UD_OnChangePerSecondChanged);
			// 
			// Right_SAM_MD_UD
			// 
			this.Right_SAM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.SecondaryAmplitudeModulation_ModulationDepth;
			this.Right_SAM_MD_UD.AutoUpdate = true;
			this.Right_SAM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_SAM_MD_UD.Channel = 1;
			this.Right_SAM_MD_UD.DecimalPlaces = 3;
			this.Right_SAM_MD_UD.Enabled = false;
			this.Right_SAM_MD_UD.Factor = 1;
			this.Right_SAM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_SAM_MD_UD.Location = new System.Drawing.Point(6, 82);
			this.Right_SAM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_SAM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_SAM_MD_UD.Name = "Right_SAM_MD_UD";
			this.Right_SAM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_SAM_MD_UD.TabIndex = 58;
			this.Right_SAM_MD_UD.Value = null;
			this.Right_SAM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_SAM_MD_UD_OnValueChanged);
			this.Right_SAM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_SAM_MD_UD_OnChangePerSecondChanged);
			// 
			// roundedPanel5
			// 
			this.roundedPanel5.Controls.Add(this.Right_SAM_MD_UD);
			this.roundedPanel5.Controls.Add(this.Right_SAM_MF_UD);
			this.roundedPanel5.Controls.Add(this.Right_Secondary_Amplitude_Modulation_ScrollBar);
			this.roundedPanel5.Controls.Add(this.Right_Secondary_Amplitude_Modulation_Display);
			this.roundedPanel5.Controls.Add(this.Right_SAM_Active_CB);
			this.roundedPanel5.Controls.Add(this.label15);
			this.roundedPanel5.Controls.Add(this.label17);
			this.roundedPanel5.Controls.Add(this.label19);
			this.roundedPanel5.Location = new System.Drawing.Point(374, 341);
			this.roundedPanel5.Name = "roundedPanel5";
			this.roundedPanel5.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel5.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel5.Radius = 10;
			this.roundedPanel5.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel5.TabIndex = 53;
			// 
			// label25
			// 
			this.label25.BackColor = System.Drawing.Color.Transparent;
			this.label25.Location = new System.Drawing.Point(6, 21);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(120, 16);
			this.label25.TabIndex = 41;
			this.label25.Text = "Modulation frequency";
			// 
			// label24
			// 
			this.label24.BackColor = System.Drawing.Color.Transparent;
			this.label24.Location = new System.Drawing.Point(6, 64);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(96, 12);
			this.label24.TabIndex = 45;
			this.label24.Text = "Modulation depth";
			// 
			// label22
			// 
			this.label22.BackColor = System.Drawing.Color.Transparent;
			this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label22.Location = new System.Drawing.Point(6, 3);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(174, 16);
			this.label22.TabIndex = 47;
			this.label22.Text = "Primary amplitude modulation";
			// 
			// Right_PAM_Active_CB
			// 
			this.Right_PAM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Right_PAM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Right_PAM_Active_CB.Name = "Right_PAM_Active_CB";
			this.Right_PAM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Right_PAM_Active_CB.TabIndex = 48;
			this.Right_PAM_Active_CB.Text = "Active";
			this.Right_PAM_Active_CB.UseVisualStyleBackColor = false;
			this.Right_PAM_Active_CB.CheckedChanged += new System.EventHandler(this.Right_PAM_Active_CB_CheckedChanged);
			// 
			// Right_Primary_Amplitude_Modulation_Display
			// 
			this.Right_Primary_Amplitude_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Right_Primary_Amplitude_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Right_Primary_Amplitude_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Right_Primary_Amplitude_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Right_Primary_Amplitude_Modulation_Display.DrawColorGrid = true;
			this.Right_Primary_Amplitude_Modulation_Display.DrawIndicator = true;
			this.Right_Primary_Amplitude_Modulation_Display.Enabled = false;
			this.Right_Primary_Amplitude_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Right_Primary_Amplitude_Modulation_Display.Indicator = 0;
			this.Right_Primary_Amplitude_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Right_Primary_Amplitude_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Right_Primary_Amplitude_Modulation_Display.Name = "Right_Primary_Amplitude_Modulation_Display";
			this.Right_Primary_Amplitude_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Right_Primary_Amplitude_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Right_Primary_Amplitude_Modulation_Display.TabIndex = 53;
			this.Right_Primary_Amplitude_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Right_Primary_Amplitude_Modulation_ScrollBar
			// 
			this.Right_Primary_Amplitude_Modulation_ScrollBar.Enabled = false;
			this.Right_Primary_Amplitude_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Right_Primary_Amplitude_Modulation_ScrollBar.Name = "Right_Primary_Amplitude_Modulation_ScrollBar";
			this.Right_Primary_Amplitude_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Right_Primary_Amplitude_Modulation_ScrollBar.TabIndex = 55;
			this.Right_Primary_Amplitude_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Right_Primary_Amplitude_Modulation_ScrollBar_ValueChanged);
			// 
			// Right_PAM_MF_UD
			// 
			this.Right_PAM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency;
			this.Right_PAM_MF_UD.AutoUpdate = true;
			this.Right_PAM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_PAM_MF_UD.Channel = 1;
			this.Right_PAM_MF_UD.DecimalPlaces = 3;
			this.Right_PAM_MF_UD.Enabled = false;
			this.Right_PAM_MF_UD.Factor = 1;
			this.Right_PAM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_PAM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Right_PAM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_PAM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_PAM_MF_UD.Name = "Right_PAM_MF_UD";
			this.Right_PAM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_PAM_MF_UD.TabIndex = 56;
			this.Right_PAM_MF_UD.Value = null;
			this.Right_PAM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_PAM_MF_UD_OnValueChanged);
			this.Right_PAM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_PAM_MF_UD_OnChangePerSecondChanged);
			// 
			// Right_PAM_MD_UD
			// 
			this.Right_PAM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.PrimaryAmplitudeModulation_ModulationDepth;
			this.Right_PAM_MD_UD.AutoUpdate = true;
			this.Right_PAM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_PAM_MD_UD.Channel = 1;
			this.Right_PAM_MD_UD.DecimalPlaces = 3;
			this.Right_PAM_MD_UD.Enabled = false;
			this.Right_PAM_MD_UD.Factor = 1;
			this.Right_PAM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_PAM_MD_UD.Location = new System.Drawing.Point(6, 80);
			this.Right_PAM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_PAM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_PAM_MD_UD.Name = "Right_PAM_MD_UD";
			this.Right_PAM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_PAM_MD_UD.TabIndex = 57;
			this.Right_PAM_MD_UD.Value = null;
			this.Right_PAM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_PAM_MD_UD_OnValueChanged);
			this.Right_PAM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_PAM_MD_UD_OnChangePerSecondChanged);
			// 
			// roundedPanel8
			// 
			this.roundedPanel8.Controls.Add(this.Right_PAM_MD_UD);
			this.roundedPanel8.Controls.Add(this.Right_PAM_MF_UD);
			this.roundedPanel8.Controls.Add(this.Right_Primary_Amplitude_Modulation_ScrollBar);
			this.roundedPanel8.Controls.Add(this.Right_Primary_Amplitude_Modulation_Display);
			this.roundedPanel8.Controls.Add(this.Right_PAM_Active_CB);
			this.roundedPanel8.Controls.Add(this.label22);
			this.roundedPanel8.Controls.Add(this.label24);
			this.roundedPanel8.Controls.Add(this.label25);
			this.roundedPanel8.Location = new System.Drawing.Point(374, 234);
			this.roundedPanel8.Name = "roundedPanel8";
			this.roundedPanel8.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel8.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel8.Radius = 10;
			this.roundedPanel8.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel8.TabIndex = 52;
			// 
			// label28
			// 
			this.label28.BackColor = System.Drawing.Color.Transparent;
			this.label28.Location = new System.Drawing.Point(6, 21);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(120, 16);
			this.label28.TabIndex = 41;
			this.label28.Text = "Modulation frequency";
			// 
			// label27
			// 
			this.label27.BackColor = System.Drawing.Color.Transparent;
			this.label27.Location = new System.Drawing.Point(6, 64);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(96, 12);
			this.label27.TabIndex = 45;
			this.label27.Text = "Modulation depth";
			// 
			// label26
			// 
			this.label26.BackColor = System.Drawing.Color.Transparent;
			this.label26.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label26.Location = new System.Drawing.Point(6, 3);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(174, 16);
			this.label26.TabIndex = 47;
			this.label26.Text = "Base frequency modulation";
			// 
			// Right_BFM_Active_CB
			// 
			this.Right_BFM_Active_CB.BackColor = System.Drawing.Color.Transparent;
			this.Right_BFM_Active_CB.Location = new System.Drawing.Point(187, 3);
			this.Right_BFM_Active_CB.Name = "Right_BFM_Active_CB";
			this.Right_BFM_Active_CB.Size = new System.Drawing.Size(56, 16);
			this.Right_BFM_Active_CB.TabIndex = 48;
			this.Right_BFM_Active_CB.Text = "Active";
			this.Right_BFM_Active_CB.UseVisualStyleBackColor = false;
			this.Right_BFM_Active_CB.CheckedChanged += new System.EventHandler(this.Right_BFM_Active_CB_CheckedChanged);
			// 
			// Right_Base_Frequency_Modulation_Display
			// 
			this.Right_Base_Frequency_Modulation_Display.BackColor = System.Drawing.Color.Transparent;
			this.Right_Base_Frequency_Modulation_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Right_Base_Frequency_Modulation_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Right_Base_Frequency_Modulation_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Right_Base_Frequency_Modulation_Display.DrawColorGrid = true;
			this.Right_Base_Frequency_Modulation_Display.DrawIndicator = true;
			this.Right_Base_Frequency_Modulation_Display.Enabled = false;
			this.Right_Base_Frequency_Modulation_Display.GridColor = System.Drawing.Color.DimGray;
			this.Right_Base_Frequency_Modulation_Display.Indicator = 0;
			this.Right_Base_Frequency_Modulation_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Right_Base_Frequency_Modulation_Display.Location = new System.Drawing.Point(187, 20);
			this.Right_Base_Frequency_Modulation_Display.Name = "Right_Base_Frequency_Modulation_Display";
			this.Right_Base_Frequency_Modulation_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Right_Base_Frequency_Modulation_Display.Size = new System.Drawing.Size(176, 80);
			this.Right_Base_Frequency_Modulation_Display.TabIndex = 53;
			this.Right_Base_Frequency_Modulation_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// Right_Base_Frequency_Modulation_ScrollBar
			// 
			this.Right_Base_Frequency_Modulation_ScrollBar.Enabled = false;
			this.Right_Base_Frequency_Modulation_ScrollBar.Location = new System.Drawing.Point(240, 8);
			this.Right_Base_Frequency_Modulation_ScrollBar.Name = "Right_Base_Frequency_Modulation_ScrollBar";
			this.Right_Base_Frequency_Modulation_ScrollBar.Size = new System.Drawing.Size(120, 8);
			this.Right_Base_Frequency_Modulation_ScrollBar.TabIndex = 54;
			this.Right_Base_Frequency_Modulation_ScrollBar.ValueChanged += new System.EventHandler(this.Right_Base_Frequency_Modulation_ScrollBar_ValueChanged);
			// 
			// Right_BFM_MF_UD
			// 
			this.Right_BFM_MF_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequencyModulation_ModulationFrequency;
			this.Right_BFM_MF_UD.AutoUpdate = true;
			this.Right_BFM_MF_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_BFM_MF_UD.Channel = 1;
			this.Right_BFM_MF_UD.DecimalPlaces = 3;
			this.Right_BFM_MF_UD.Enabled = false;
			this.Right_BFM_MF_UD.Factor = 1;
			this.Right_BFM_MF_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_BFM_MF_UD.Location = new System.Drawing.Point(6, 37);
			this.Right_BFM_MF_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_BFM_MF_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_BFM_MF_UD.Name = "Right_BFM_MF_UD";
			this.Right_BFM_MF_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_BFM_MF_UD.TabIndex = 55;
			this.Right_BFM_MF_UD.Value = null;
			this.Right_BFM_MF_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_BFM_MF_UD_OnValueChanged);
			this.Right_BFM_MF_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_BFM_MF_UD_OnChangePerSecondChanged);
			// 
			// Right_BFM_MD_UD
			// 
			this.Right_BFM_MD_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequencyModulation_ModulationDepth;
			this.Right_BFM_MD_UD.AutoUpdate = true;
			this.Right_BFM_MD_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_BFM_MD_UD.Channel = 1;
			this.Right_BFM_MD_UD.DecimalPlaces = 3;
			this.Right_BFM_MD_UD.Enabled = false;
			this.Right_BFM_MD_UD.Factor = 1;
			this.Right_BFM_MD_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_BFM_MD_UD.Location = new System.Drawing.Point(6, 80);
			this.Right_BFM_MD_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_BFM_MD_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_BFM_MD_UD.Name = "Right_BFM_MD_UD";
			this.Right_BFM_MD_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_BFM_MD_UD.TabIndex = 56;
			this.Right_BFM_MD_UD.Value = null;
			this.Right_BFM_MD_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_BFM_MD_UD_OnValueChanged);
			this.Right_BFM_MD_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_BFM_MD_UD_OnChangePerSecondChanged);
			// 
			// roundedPanel9
			// 
			this.roundedPanel9.Controls.Add(this.Right_BFM_MD_UD);
			this.roundedPanel9.Controls.Add(this.Right_BFM_MF_UD);
			this.roundedPanel9.Controls.Add(this.Right_Base_Frequency_Modulation_ScrollBar);
			this.roundedPanel9.Controls.Add(this.Right_Base_Frequency_Modulation_Display);
			this.roundedPanel9.Controls.Add(this.Right_BFM_Active_CB);
			this.roundedPanel9.Controls.Add(this.label26);
			this.roundedPanel9.Controls.Add(this.label27);
			this.roundedPanel9.Controls.Add(this.label28);
			this.roundedPanel9.Location = new System.Drawing.Point(374, 127);
			this.roundedPanel9.Name = "roundedPanel9";
			this.roundedPanel9.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel9.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel9.Radius = 10;
			this.roundedPanel9.Size = new System.Drawing.Size(370, 105);
			this.roundedPanel9.TabIndex = 51;
			// 
			// label34
			// 
			this.label34.BackColor = System.Drawing.Color.Transparent;
			this.label34.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label34.Location = new System.Drawing.Point(6, 3);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(174, 16);
			this.label34.TabIndex = 49;
			this.label34.Text = "Volume control";
			// 
			// label33
			// 
			this.label33.BackColor = System.Drawing.Color.Transparent;
			this.label33.Location = new System.Drawing.Point(266, 2);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(38, 16);
			this.label33.TabIndex = 46;
			this.label33.Text = "TOff";
			// 
			// label32
			// 
			this.label32.BackColor = System.Drawing.Color.Transparent;
			this.label32.Location = new System.Drawing.Point(6, 25);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(88, 12);
			this.label32.TabIndex = 31;
			this.label32.Text = "Volume";
			// 
			// Right_Volume_UD
			// 
			this.Right_Volume_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.Volume;
			this.Right_Volume_UD.AutoUpdate = true;
			this.Right_Volume_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_Volume_UD.Channel = 1;
			this.Right_Volume_UD.DecimalPlaces = 3;
			this.Right_Volume_UD.Factor = 100;
			this.Right_Volume_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_Volume_UD.Location = new System.Drawing.Point(6, 41);
			this.Right_Volume_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_Volume_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_Volume_UD.Name = "Right_Volume_UD";
			this.Right_Volume_UD.Size = new System.Drawing.Size(107, 20);
			this.Right_Volume_UD.TabIndex = 39;
			this.Right_Volume_UD.Value = null;
			this.Right_Volume_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Volume_UD_OnMaxChanged);
			this.Right_Volume_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Volume_UD_OnMinChanged);
			this.Right_Volume_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Volume_UD_OnValueChanged);
			this.Right_Volume_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Volume_UD_OnChangePerSecondChanged);
			// 
			// label31
			// 
			this.label31.BackColor = System.Drawing.Color.Transparent;
			this.label31.Location = new System.Drawing.Point(153, 2);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(38, 16);
			this.label31.TabIndex = 45;
			this.label31.Text = "TOn";
			// 
			// label30
			// 
			this.label30.BackColor = System.Drawing.Color.Transparent;
			this.label30.Location = new System.Drawing.Point(153, 38);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(46, 16);
			this.label30.TabIndex = 47;
			this.label30.Text = "TAttack";
			// 
			// label29
			// 
			this.label29.BackColor = System.Drawing.Color.Transparent;
			this.label29.Location = new System.Drawing.Point(266, 38);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(46, 12);
			this.label29.TabIndex = 48;
			this.label29.Text = "TOffset";
			// 
			// Right_TOn_UD
			// 
			this.Right_TOn_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOn;
			this.Right_TOn_UD.AutoUpdate = true;
			this.Right_TOn_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_TOn_UD.Channel = 1;
			this.Right_TOn_UD.DecimalPlaces = 3;
			this.Right_TOn_UD.Factor = 1;
			this.Right_TOn_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_TOn_UD.Location = new System.Drawing.Point(156, 16);
			this.Right_TOn_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_TOn_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_TOn_UD.Name = "Right_TOn_UD";
			this.Right_TOn_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_TOn_UD.TabIndex = 40;
			this.Right_TOn_UD.Value = null;
			this.Right_TOn_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOn_UD_OnMaxChanged);
			this.Right_TOn_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOn_UD_OnMaxChanged);
			this.Right_TOn_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOn_UD_OnValueChanged);
			this.Right_TOn_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOn_UD_OnChangePerSecondChanged);
			// 
			// Right_TOff_UD
			// 
			this.Right_TOff_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOff;
			this.Right_TOff_UD.AutoUpdate = true;
			this.Right_TOff_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_TOff_UD.Channel = 1;
			this.Right_TOff_UD.DecimalPlaces = 3;
			this.Right_TOff_UD.Factor = 1;
			this.Right_TOff_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_TOff_UD.Location = new System.Drawing.Point(269, 16);
			this.Right_TOff_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_TOff_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_TOff_UD.Name = "Right_TOff_UD";
			this.Right_TOff_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_TOff_UD.TabIndex = 41;
			this.Right_TOff_UD.Value = null;
			this.Right_TOff_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOff_UD_OnValueChanged);
			// 
			// Right_TAtt_UD
			// 
			this.Right_TAtt_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TAtt;
			this.Right_TAtt_UD.AutoUpdate = true;
			this.Right_TAtt_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_TAtt_UD.Channel = 1;
			this.Right_TAtt_UD.DecimalPlaces = 3;
			this.Right_TAtt_UD.Factor = 1;
			this.Right_TAtt_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_TAtt_UD.Location = new System.Drawing.Point(156, 54);
			this.Right_TAtt_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_TAtt_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_TAtt_UD.Name = "Right_TAtt_UD";
			this.Right_TAtt_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_TAtt_UD.TabIndex = 42;
			this.Right_TAtt_UD.Value = null;
			this.Right_TAtt_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TAtt_UD_OnValueChanged);
			// 
			// Right_TOffset_UD
			// 
			this.Right_TOffset_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.TOffset;
			this.Right_TOffset_UD.AutoUpdate = true;
			this.Right_TOffset_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_TOffset_UD.Channel = 1;
			this.Right_TOffset_UD.DecimalPlaces = 3;
			this.Right_TOffset_UD.Factor = 1;
			this.Right_TOffset_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_TOffset_UD.Location = new System.Drawing.Point(269, 54);
			this.Right_TOffset_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_TOffset_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_TOffset_UD.Name = "Right_TOffset_UD";
			this.Right_TOffset_UD.Size = new System.Drawing.Size(96, 20);
			this.Right_TOffset_UD.TabIndex = 43;
			this.Right_TOffset_UD.Value = null;
			this.Right_TOffset_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_TOffset_UD_OnValueChanged);
			// 
			// roundedPanel10
			// 
			this.roundedPanel10.Controls.Add(this.Right_TOffset_UD);
			this.roundedPanel10.Controls.Add(this.Right_TAtt_UD);
			this.roundedPanel10.Controls.Add(this.Right_TOff_UD);
			this.roundedPanel10.Controls.Add(this.Right_TOn_UD);
			this.roundedPanel10.Controls.Add(this.label29);
			this.roundedPanel10.Controls.Add(this.label30);
			this.roundedPanel10.Controls.Add(this.label31);
			this.roundedPanel10.Controls.Add(this.Right_Volume_UD);
			this.roundedPanel10.Controls.Add(this.label32);
			this.roundedPanel10.Controls.Add(this.label33);
			this.roundedPanel10.Controls.Add(this.label34);
			this.roundedPanel10.Location = new System.Drawing.Point(374, 47);
			this.roundedPanel10.Name = "roundedPanel10";
			this.roundedPanel10.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel10.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel10.Radius = 10;
			this.roundedPanel10.Size = new System.Drawing.Size(370, 78);
			this.roundedPanel10.TabIndex = 50;
			// 
			// Right_Base_Frequency_UD
			// 
			this.Right_Base_Frequency_UD.AssociatedTrackComponent = SolvoTra.SignalGenerator.TrackComponent.BaseFrequency;
			this.Right_Base_Frequency_UD.AutoUpdate = true;
			this.Right_Base_Frequency_UD.BackColor = System.Drawing.Color.Transparent;
			this.Right_Base_Frequency_UD.Channel = 1;
			this.Right_Base_Frequency_UD.DecimalPlaces = 3;
			this.Right_Base_Frequency_UD.Factor = 1;
			this.Right_Base_Frequency_UD.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Right_Base_Frequency_UD.Location = new System.Drawing.Point(156, 18);
			this.Right_Base_Frequency_UD.MaximumSize = new System.Drawing.Size(1000, 20);
			this.Right_Base_Frequency_UD.MinimumSize = new System.Drawing.Size(70, 20);
			this.Right_Base_Frequency_UD.Name = "Right_Base_Frequency_UD";
			this.Right_Base_Frequency_UD.Size = new System.Drawing.Size(107, 20);
			this.Right_Base_Frequency_UD.TabIndex = 38;
			this.Right_Base_Frequency_UD.Value = null;
			this.Right_Base_Frequency_UD.OnMaxChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Base_Frequency_UD_OnMaxChanged);
			this.Right_Base_Frequency_UD.OnMinChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Base_Frequency_UD_OnMinChanged);
			this.Right_Base_Frequency_UD.OnValueChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Base_Frequency_UD_OnValueChanged);
			this.Right_Base_Frequency_UD.OnChangePerSecondChanged += new SolvoTra.DisplayControls.SignalValueDisplay.SignalValueDisplayChange(this.Right_Base_Frequency_UD_OnChangePerSecondChanged);
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.Transparent;
			this.label9.Location = new System.Drawing.Point(156, 2);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(88, 12);
			this.label9.TabIndex = 27;
			this.label9.Text = "Base frequency";
			// 
			// Right_Base_Pattern_Display
			// 
			this.Right_Base_Pattern_Display.BackColor = System.Drawing.Color.Transparent;
			this.Right_Base_Pattern_Display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Right_Base_Pattern_Display.ContextMenu = this.PatternDisplayContextMenu;
			this.Right_Base_Pattern_Display.ContextMenuStrip = this.PatternDisplayContextMenuStrip;
			this.Right_Base_Pattern_Display.DrawColorGrid = true;
			this.Right_Base_Pattern_Display.DrawIndicator = false;
			this.Right_Base_Pattern_Display.GridColor = System.Drawing.Color.DimGray;
			this.Right_Base_Pattern_Display.Indicator = 0;
			this.Right_Base_Pattern_Display.IndicatorColor = System.Drawing.Color.SteelBlue;
			this.Right_Base_Pattern_Display.Location = new System.Drawing.Point(299, 5);
			this.Right_Base_Pattern_Display.Name = "Right_Base_Pattern_Display";
			this.Right_Base_Pattern_Display.PatternColor = System.Drawing.Color.DarkBlue;
			this.Right_Base_Pattern_Display.Size = new System.Drawing.Size(64, 32);
			this.Right_Base_Pattern_Display.TabIndex = 38;
			this.Right_Base_Pattern_Display.Click += new System.EventHandler(this.Pattern_Display_Click);
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Font = new System.Drawing.Font("Times New Roman", 12F, (System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline), System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label7.Location = new System.Drawing.Point(8, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(103, 20);
			this.label7.TabIndex = 1;
			this.label7.Text = "Right channel";
			// 
			// roundedPanel2
			// 
			this.roundedPanel2.Controls.Add(this.label7);
			this.roundedPanel2.Controls.Add(this.Right_Base_Pattern_Display);
			this.roundedPanel2.Controls.Add(this.label9);
			this.roundedPanel2.Controls.Add(this.Right_Base_Frequency_UD);
			this.roundedPanel2.Location = new System.Drawing.Point(374, 3);
			this.roundedPanel2.Name = "roundedPanel2";
			this.roundedPanel2.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel2.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel2.Radius = 10;
			this.roundedPanel2.Size = new System.Drawing.Size(370, 42);
			this.roundedPanel2.TabIndex = 54;
			// 
			// ManualControlForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(746, 448);
			this.Controls.Add(this.roundedPanel2);
			this.Controls.Add(this.roundedPanel5);
			this.Controls.Add(this.roundedPanel1);
			this.Controls.Add(this.roundedPanel6);
			this.Controls.Add(this.roundedPanel8);
			this.Controls.Add(this.roundedPanel4);
			this.Controls.Add(this.roundedPanel7);
			this.Controls.Add(this.roundedPanel9);
			this.Controls.Add(this.roundedPanel3);
			this.Controls.Add(this.roundedPanel10);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ManualControlForm";
			this.Text = "Manual Control";
			this.PatternDisplayContextMenuStrip.ResumeLayout(false);
			this.roundedPanel6.ResumeLayout(false);
			this.roundedPanel4.ResumeLayout(false);
			this.roundedPanel7.ResumeLayout(false);
			this.roundedPanel3.ResumeLayout(false);
			this.roundedPanel1.ResumeLayout(false);
			this.roundedPanel5.ResumeLayout(false);
			this.roundedPanel8.ResumeLayout(false);
			this.roundedPanel9.ResumeLayout(false);
			this.roundedPanel10.ResumeLayout(false);
			this.roundedPanel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// This is raised for each local setting change that should reach the shared session, with
		/// the value, its component and the channel, 0 or 1.
		/// </summary>
		public event SettingsChangedDlg OnSettingsChanged;
		
		/// <summary>
		/// The signal generator used by this applicaion
		/// </summary>
		public SolvoTra.SignalGenerator.SignalGenerator SigGen
		{
			// The property has no getter, so code in this form reads the generator through
			// m_SigGen. Setting null unbinds the old generator; SetSigGenEvents and UpdateAll then
			// do nothing, and the controls keep whatever they last showed.
			set
			{
				// The old generator's handlers are removed before the field is replaced. Otherwise
				// the old generator keeps calling into this form. The new one is then bound and
				// every control is redrawn from it.
				UnsetSigGenEvents();
				m_SigGen = value;
				SetSigGenEvents();
				// Before the form's handle exists, UpdateAll returns without refreshing. Setting
				// the generator that early binds events and seeds the value displays, but it
				// leaves the pattern displays, checkboxes and phase bars as they were.
				UpdateAll();
			}
		}

		/// <summary>
		/// Relaying stays off until OnTrackLoaded fires.
		/// </summary>
		private void SigGen_OnLoadingTrack()
		{
			// UpdateChanges also writes this flag and ends by setting it to true. A timer tick
			// during a load therefore turns relaying back on before OnTrackLoaded fires.
			m_ConveyUpdate = false;
		}

		/// <summary>
		/// Trk is not used. This handler only turns relaying back on; it does not refresh any
		/// control.
		/// </summary>
		private void SigGen_OnTrackLoaded(Track Trk)
		{
			// From here on, changes raised by the pattern events and the value displays are
			// relayed again.
			m_ConveyUpdate = true;
		}

		/// <summary>
		/// Channels are reached as GeneratorInfo[0] and GeneratorInfo[1], so the generator must
		/// provide both. The constructor calls this on a fresh form and the SigGen setter calls it
		/// right after UnsetSigGenEvents, so no handler is added twice by these two paths.
		/// </summary>
		private void SetSigGenEvents()
		{
			//Bind events
			if (m_SigGen != null)
			{
				// Each display is first seeded with the generator's value, then AutoUpdate is
				// turned off. From then on a display changes only when UpdateChanges calls
				// UpdateValues, which the display timer does while streaming.
				this.Left_Base_Frequency_UD.Value = m_SigGen.GeneratorInfo[0].Base_Pattern.Frequency;
				// Value receives one of the generator's value objects, not a plain number; the
				// designer default for Value is null. These are the same objects whose
				// ChangePerSecond the reset button handlers set directly.
				this.Left_Base_Frequency_UD.AutoUpdate = false;

				// Volume is seeded the same way; its display differs only by the Factor of 100 set
				// in InitializeComponent.
				this.Left_Volume_UD.Value = m_SigGen.GeneratorInfo[0].Volume;
				this.Left_Volume_UD.AutoUpdate = false;

				// The four timing values TOn, TOff, TAtt and TOffset all come from the channel's
				// TState.
				this.Left_TOn_UD.Value = m_SigGen.GeneratorInfo[0].TState.TOn;
				this.Left_TOn_UD.AutoUpdate = false;

				this.Left_TOff_UD.Value = m_SigGen.GeneratorInfo[0].TState.TOff;
				this.Left_TOff_UD.AutoUpdate = false;

				this.Left_TAtt_UD.Value = m_SigGen.GeneratorInfo[0].TState.TAtt;
				this.Left_TAtt_UD.AutoUpdate = false;

				this.Left_TOffset_UD.Value = m_SigGen.GeneratorInfo[0].TState.TOffset;
				this.Left_TOffset_UD.AutoUpdate = false;

				// The BFM displays read Frequency_Modulation, the PAM displays read
				// Primary_Amplitude and the SAM displays read Secondary_Amplitude. Each stage
				// supplies one Frequency object and one Depth object.
				this.Left_BFM_MF_UD.Value = m_SigGen.GeneratorInfo[0].Frequency_Modulation.Frequency;
				this.Left_BFM_MF_UD.AutoUpdate = false;

				this.Left_BFM_MD_UD.Value = m_SigGen.GeneratorInfo[0].Frequency_Modulation.Depth;
				this.Left_BFM_MD_UD.AutoUpdate = false;

				this.Left_PAM_MF_UD.Value = m_SigGen.GeneratorInfo[0].Primary_Amplitude.Frequency;
				this.Left_PAM_MF_UD.AutoUpdate = false;

				this.Left_PAM_MD_UD.Value = m_SigGen.GeneratorInfo[0].Primary_Amplitude.Depth;
				this.Left_PAM_MD_UD.AutoUpdate = false;

				this.Left_SAM_MF_UD.Value = m_SigGen.GeneratorInfo[0].Secondary_Amplitude.Frequency;
				this.Left_SAM_MF_UD.AutoUpdate = false;

				this.Left_SAM_MD_UD.Value = m_SigGen.GeneratorInfo[0].Secondary_Amplitude.Depth;
				this.Left_SAM_MD_UD.AutoUpdate = false;

				// Channel 1 repeats the same twelve bindings from GeneratorInfo[1]. The order here
				// does not matter, but every display must be seeded before AutoUpdate is turned
				// off.
				this.Right_Base_Frequency_UD.Value = m_SigGen.GeneratorInfo[1].Base_Pattern.Frequency;
				this.Right_Base_Frequency_UD.AutoUpdate = false;

				this.Right_Volume_UD.Value = m_SigGen.GeneratorInfo[1].Volume;
				this.Right_Volume_UD.AutoUpdate = false;

				this.Right_TOn_UD.Value = m_SigGen.GeneratorInfo[1].TState.TOn;
				this.Right_TOn_UD.AutoUpdate = false;

				this.Right_TOff_UD.Value = m_SigGen.GeneratorInfo[1].TState.TOff;
				this.Right_TOff_UD.AutoUpdate = false;

				this.Right_TAtt_UD.Value = m_SigGen.GeneratorInfo[1].TState.TAtt;
				this.Right_TAtt_UD.AutoUpdate = false;

				this.Right_TOffset_UD.Value = m_SigGen.GeneratorInfo[1].TState.TOffset;
				this.Right_TOffset_UD.AutoUpdate = false;

				this.Right_BFM_MF_UD.Value = m_SigGen.GeneratorInfo[1].Frequency_Modulation.Frequency;
				this.Right_BFM_MF_UD.AutoUpdate = false;

				this.Right_BFM_MD_UD.Value = m_SigGen.GeneratorInfo[1].Frequency_Modulation.Depth;
				this.Right_BFM_MD_UD.AutoUpdate = false;

				this.Right_PAM_MF_UD.Value = m_SigGen.GeneratorInfo[1].Primary_Amplitude.Frequency;
				this.Right_PAM_MF_UD.AutoUpdate = false;

				this.Right_PAM_MD_UD.Value = m_SigGen.GeneratorInfo[1].Primary_Amplitude.Depth;
				this.Right_PAM_MD_UD.AutoUpdate = false;

				this.Right_SAM_MF_UD.Value = m_SigGen.GeneratorInfo[1].Secondary_Amplitude.Frequency;
				this.Right_SAM_MF_UD.AutoUpdate = false;

				this.Right_SAM_MD_UD.Value = m_SigGen.GeneratorInfo[1].Secondary_Amplitude.Depth;
				this.Right_SAM_MD_UD.AutoUpdate = false;
				
				// A generator reset redraws the whole form through UpdateAll, so this handler may
				// be raised on any thread.
				m_SigGen.OnReset += new Stepable.StepableActionDlg(m_SigGen_OnReset);

				// Stream start and stop turn the display timer on and off, so live indicators are
				// polled only while sound is playing.
				m_SigGen.SoundStreamStarted += new StreamEvent(m_SigGen_SoundStreamStarted);
				m_SigGen.SoundStreamStopped += new StreamEvent(m_SigGen_SoundStreamStopped);
				
				// These two handlers mute relaying while a track loads and restore it afterwards.
				// That keeps the burst of value changes from a load from being sent to the session
				// one by one.
				m_SigGen.OnLoadingTrack += new SolvoTra.SignalGenerator.SignalGenerator.LoadingTrackDlg(SigGen_OnLoadingTrack);
				m_SigGen.OnTrackLoaded += new SolvoTra.SignalGenerator.SignalGenerator.TrackLoadedDlg(SigGen_OnTrackLoaded);

				//Patrern-event bindings
				m_SigGen.GeneratorInfo[0].Base_Pattern.OnChangeEvent += new SoundPattern.ChangeDelegate(Left_Base_Pattern_OnChangeEvent);
				// Each of the eight pattern objects gets its own handler, because the handler
				// alone supplies the component and channel when the change is relayed. The pattern
				// event passes only the sender.
				m_SigGen.GeneratorInfo[0].Frequency_Modulation.OnChangeEvent += new SoundPattern.ChangeDelegate(Left_Frequency_Modulation_OnChangeEvent);
				m_SigGen.GeneratorInfo[0].Primary_Amplitude.OnChangeEvent += new SoundPattern.ChangeDelegate(Left_Primary_Amplitude_OnChangeEvent);
				m_SigGen.GeneratorInfo[0].Secondary_Amplitude.OnChangeEvent += new SoundPattern.ChangeDelegate(Left_Secondary_Amplitude_OnChangeEvent);

				// The right-channel patterns are bound to separate handlers that relay with
				// channel 1.
				m_SigGen.GeneratorInfo[1].Base_Pattern.OnChangeEvent += new SoundPattern.ChangeDelegate(Right_Base_Pattern_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Frequency_Modulation.OnChangeEvent += new SoundPattern.ChangeDelegate(Right_Frequency_Modulation_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Primary_Amplitude.OnChangeEvent += new SoundPattern.ChangeDelegate(Right_Primary_Amplitude_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Secondary_Amplitude.OnChangeEvent += new SoundPattern.ChangeDelegate(Right_Secondary_Amplitude_OnChangeEvent);

			}
		}

		/// <summary>
		/// UpdateAll skips the refresh when there is no handle or no generator, so a reset raised
		/// before the form is shown changes nothing here.
		/// </summary>
		private void m_SigGen_OnReset(Stepable sender)
		{
			UpdateAll();
		}

		/// <summary>
		/// This must remove exactly the handlers SetSigGenEvents added, from the same generator. It
		/// runs before the field is replaced and again on dispose. With no generator it does
		/// nothing.
		/// </summary>
		private void UnsetSigGenEvents()
		{
			//Unbind events
			if (m_SigGen != null)
			{
				// A newly created delegate removes the earlier subscription because delegate
				// removal matches target and method, not the delegate instance.
				m_SigGen.OnReset -= new Stepable.StepableActionDlg(m_SigGen_OnReset);

				m_SigGen.SoundStreamStarted -= new StreamEvent(m_SigGen_SoundStreamStarted);
				m_SigGen.SoundStreamStopped -= new StreamEvent(m_SigGen_SoundStreamStopped);

				m_SigGen.OnLoadingTrack -= new SolvoTra.SignalGenerator.SignalGenerator.LoadingTrackDlg(SigGen_OnLoadingTrack);
				m_SigGen.OnTrackLoaded -= new SolvoTra.SignalGenerator.SignalGenerator.TrackLoadedDlg(SigGen_OnTrackLoaded);

				//Patrern-event binding - removal
				m_SigGen.GeneratorInfo[0].Base_Pattern.OnChangeEvent -= new SoundPattern.ChangeDelegate(Left_Base_Pattern_OnChangeEvent);
				m_SigGen.GeneratorInfo[0].Frequency_Modulation.OnChangeEvent -= new SoundPattern.ChangeDelegate(Left_Frequency_Modulation_OnChangeEvent);
				m_SigGen.GeneratorInfo[0].Primary_Amplitude.OnChangeEvent -= new SoundPattern.ChangeDelegate(Left_Primary_Amplitude_OnChangeEvent);
				m_SigGen.GeneratorInfo[0].Secondary_Amplitude.OnChangeEvent -= new SoundPattern.ChangeDelegate(Left_Secondary_Amplitude_OnChangeEvent);

				// The right-channel pattern handlers are removed the same way. Each removal must
				// name the same handler that SetSigGenEvents added for that pattern.
				m_SigGen.GeneratorInfo[1].Base_Pattern.OnChangeEvent -= new SoundPattern.ChangeDelegate(Right_Base_Pattern_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Frequency_Modulation.OnChangeEvent -= new SoundPattern.ChangeDelegate(Right_Frequency_Modulation_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Primary_Amplitude.OnChangeEvent -= new SoundPattern.ChangeDelegate(Right_Primary_Amplitude_OnChangeEvent);
				m_SigGen.GeneratorInfo[1].Secondary_Amplitude.OnChangeEvent -= new SoundPattern.ChangeDelegate(Right_Secondary_Amplitude_OnChangeEvent);
			}
		}

		/// <summary>
		/// This is the last lock state applied by LockControls_Unsafe. It is read back through
		/// ControlsLocked.
		/// </summary>
		private bool m_ControlsLocked = false;
		/// <summary>
		/// While false, local changes are not relayed through OnSettingsChanged. It is cleared
		/// while values are pushed into the controls from the generator, so they are not echoed
		/// back to the session.
		/// </summary>
		private bool m_ConveyUpdate = true;

		/// <summary>
		/// Taken from the owner in the constructor. It is used only to subscribe to OnTrackChanged
		/// and, in Dispose, to unsubscribe.
		/// </summary>
		private SessionManager m_SessionMgr = null;
		/// <summary>
		/// May be null. SetSigGenEvents, UnsetSigGenEvents and UpdateAll check for that, while
		/// UpdateDisplays and the checkbox, scroll bar and menu handlers assume a generator is set.
		/// </summary>
		private SolvoTra.SignalGenerator.SignalGenerator m_SigGen = null;

		/// <summary>
		/// Create and setup the control form
		/// </summary>
		/// <param name="p_Owner">The owner of this form</param>
		public ManualControlForm(MainApp p_Owner)
		{
			// The generator and session manager come from the owner. The network handlers are
			// bound before InitializeComponent, but while the handle does not exist they do
			// nothing, because ControlsLocked and UpdateAll check Created.
			m_SigGen = p_Owner.SigGen;
			m_SessionMgr = p_Owner.SessionMgr;
			// Dispose removes this subscription together with the generator handlers.
			m_SessionMgr.OnTrackChanged += new SessionManager.TrackChanged_Delegate(m_SessionMgr_OnTrackChanged);
			// Seven of the session-module events, and the disconnection event, end in the
			// ControlsLocked setter. The module's OnTrackChanged instead refreshes every control.
			p_Owner.NetSup.SessionMod.OnControlsTaken += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnControlsTaken);
			p_Owner.NetSup.SessionMod.OnControlsLost += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnControlsLost);
			p_Owner.NetSup.SessionMod.OnAcquiredControl += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnAcquiredControl);
			p_Owner.NetSup.SessionMod.OnRelinquishedControl += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnRelinquishedControl);
			p_Owner.NetSup.SessionMod.OnJoined += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionJoinedAction(SessionMod_OnJoined);
			p_Owner.NetSup.SessionMod.OnParted += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnParted);
			p_Owner.NetSup.SessionMod.OnKicked += new Network.Modules.SharedSessionsManager.SharedSessionModuleSessionAction(SessionMod_OnKicked);
			p_Owner.NetSup.OnDisconnected += new NetSupport.NetSupportDisconnection(NetSup_OnDisconnected);
			p_Owner.NetSup.SessionMod.OnTrackChanged += new SolvoTra.Network.Modules.SharedSessionsManager.SharedSessionModuleTrackChanged(SessionMod_OnTrackChanged);

			// The controls exist only after this call, so SetSigGenEvents and UpdateAll_Unsafe
			// must come after it.
			InitializeComponent();

			// With no generator, no values or events are bound and the controls keep their
			// designer defaults.
			if (m_SigGen != null)
			{
				// This seeds every value display and hooks the generator's events. It runs before
				// the first refresh, so the displays already hold their value objects when
				// UpdateChanges calls UpdateValues.
				SetSigGenEvents();

				// Called directly, as for the lock below: before the handle exists UpdateAll skips it.
				UpdateAll_Unsafe();

				// If sound is already streaming when the form opens, the start handler is called
				// directly so the display timer runs without waiting for the next start event.
				if (m_SigGen.IsStreaming) m_SigGen_SoundStreamStarted(m_SigGen);
			}
			// A participant in a session who is not serving starts locked. The unsafe method is
			// called directly because the handle is not created yet, so the ControlsLocked setter
			// would skip the call.
			if (p_Owner.NetSup.SessionMod.InSession && !p_Owner.NetSup.SessionMod.Serving)
				LockControls_Unsafe(true);
		}

		/// <summary>
		/// Network events may arrive on any thread. The ControlsLocked setter moves the work to the
		/// UI thread through Invoke, or drops it if the handle does not exist yet.
		/// </summary>
		private void SessionMod_OnControlsLost(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			// Losing control to another participant disables all panels.
			ControlsLocked = true;
		}

		private void SessionMod_OnControlsTaken(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			// Taking control back enables all panels.
			ControlsLocked = false;
		}

		/// <summary>
		/// Identifier, SessionID, TC, Channel and TrackComponentValue are not read here; only the
		/// refresh happens.
		/// </summary>
		private void SessionMod_OnTrackChanged(SolvoTra.Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID, TrackComponent TC, int Channel, object TrackComponentValue)
		{
			// A value changed by another participant is shown by refreshing every control, not
			// only the one component named.
			UpdateAll();
		}

		private void NetSup_OnDisconnected(NetSupport sender, string Reason)
		{
			// After a disconnection there is no one else holding control, so the panels are
			// enabled again.
			ControlsLocked = false;
		}

		/// <summary>
		/// Being kicked leaves the session, so nothing remains to lock the panels.
		/// </summary>
		private void SessionMod_OnKicked(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}

		/// <summary>
		/// Leaving the session on one's own unlocks the panels, the same as being kicked.
		/// </summary>
		private void SessionMod_OnParted(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}

		private void SessionMod_OnJoined(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID, bool Serving, System.Collections.ArrayList Users, Protocol.ChatMessage[] Msgs, string Subject, SolvoTra.SignalGenerator.Track Trk, bool Streaming)
		{
			// On joining, controls stay usable only for the participant who serves the session.
			ControlsLocked = !Serving;
		}

		private void SessionMod_OnRelinquishedControl(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			// Giving up control locks this participant's panels.
			ControlsLocked = true;
		}

		/// <summary>
		/// Acquiring control unlocks the panels, the same as OnControlsTaken.
		/// </summary>
		private void SessionMod_OnAcquiredControl(Network.Modules.SharedSessionsManager sender, ulong Identifier, long SessionID)
		{
			ControlsLocked = false;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer container owns DisplayUpdateTimer and PatternDisplayContextMenuStrip,
			// so disposing it stops the timer and frees the strip.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// The session manager handler added in the constructor is removed here, together
				// with the generator handlers.
				m_SessionMgr.OnTrackChanged -= new SessionManager.TrackChanged_Delegate(m_SessionMgr_OnTrackChanged);
				UnsetSigGenEvents();
			}
			// The base form is disposed in both paths, including the finalizer path where
			// disposing is false.
			base.Dispose( disposing );
		}

		#region Stream start/stop events
		/// <summary>
		/// The first tick comes one timer interval after this. Until then the indicators keep the
		/// positions of the last refresh.
		/// </summary>
		private void m_SigGen_SoundStreamStarted(SolvoTra.SignalGenerator.SignalGenerator Sender)
		{
			// The timer drives UpdateDisplays and UpdateChanges. It runs only while streaming.
			DisplayUpdateTimer.Enabled = true;
		}

		private void m_SigGen_SoundStreamStopped(SolvoTra.SignalGenerator.SignalGenerator Sender)
		{
			// After stopping, one full refresh shows the final state, since the timer no longer
			// updates the controls.
			DisplayUpdateTimer.Enabled = false;
			// UpdateAll uses Invoke, so this handler returns only after the refresh has run on the
			// UI thread.
			UpdateAll();
		}

		/// <summary>
		/// Indicators are moved first, then the value displays are pulled from the generator.
		/// </summary>
		private void DisplayUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// Both calls read m_SigGen without a null check; the timer runs only while a bound
			// generator is streaming.
			UpdateDisplays();
			UpdateChanges();
		}

		/// <summary>
		/// This copies each modulation stage's playback position into its display's indicator. The
		/// base pattern displays have no indicator. It assumes a generator is set.
		/// </summary>
		private void UpdateDisplays()
		{
			//Left:
			Left_Base_Frequency_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[0].Frequency_Modulation_Indicator;
			// The indicator values are copied without any scaling. The left stages read
			// IndicatorsInfo[0].
			Left_Primary_Amplitude_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[0].Primary_Amplitude_Indicator;
			Left_Secondary_Amplitude_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[0].Secondary_Amplitude_Indicator;

			//Right:
			Right_Base_Frequency_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[1].Frequency_Modulation_Indicator;
			// IndicatorsInfo[1] feeds the right channel's three stages in the same order as the
			// left.
			Right_Primary_Amplitude_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[1].Primary_Amplitude_Indicator;
			Right_Secondary_Amplitude_Modulation_Display.Indicator = m_SigGen.IndicatorsInfo[1].Secondary_Amplitude_Indicator;
		}
		#endregion

		#region Control events
		/// <summary>
		/// This pulls current values from the generator into all 24 value displays. Relaying is
		/// muted for the whole pass, so values that come from the generator are not sent back as
		/// local edits. The lock keeps two refreshes from interleaving their mute and unmute steps.
		/// </summary>
		private void UpdateChanges()
		{
			// Monitor locks are re-entrant, so a nested entry on the same thread does not block.
			// Timer ticks and UpdateAll_Unsafe both run on the UI thread.
			lock (this)
			{
				// If a display raises OnValueChanged or OnChangePerSecondChanged while it updates,
				// its handler's relay is dropped by this flag.
				m_ConveyUpdate = false;
				//Left
				Left_Base_Frequency_UD.UpdateValues();
				Left_Volume_UD.UpdateValues();
				Left_TOn_UD.UpdateValues();
				Left_TOff_UD.UpdateValues();
				Left_TAtt_UD.UpdateValues();
				Left_TOffset_UD.UpdateValues();
				Left_BFM_MF_UD.UpdateValues();
				Left_BFM_MD_UD.UpdateValues();
				Left_PAM_MF_UD.UpdateValues();
				Left_PAM_MD_UD.UpdateValues();
				Left_SAM_MF_UD.UpdateValues();
				Left_SAM_MD_UD.UpdateValues();

				//Right
				Right_Base_Frequency_UD.UpdateValues();
				// The right displays are updated in the same order as the left, still under the
				// mute.
				Right_Volume_UD.UpdateValues();
				Right_TOn_UD.UpdateValues();
				Right_TOff_UD.UpdateValues();
				Right_TAtt_UD.UpdateValues();
				Right_TOffset_UD.UpdateValues();
				Right_BFM_MF_UD.UpdateValues();
				Right_BFM_MD_UD.UpdateValues();
				Right_PAM_MF_UD.UpdateValues();
				Right_PAM_MD_UD.UpdateValues();
				Right_SAM_MF_UD.UpdateValues();
				Right_SAM_MD_UD.UpdateValues();
				// Relaying is turned back on only after every display has been updated.
				m_ConveyUpdate = true;
			}
		}
		#endregion

		#region Update display functions
		/// <summary>
		/// This is used with Invoke to run UpdateAll_Unsafe on the UI thread.
		/// </summary>
		private delegate void SimpleFunction();
		/// <summary>
		/// Before the handle exists, nothing is queued for later; the constructor does the first
		/// refresh itself.
		/// </summary>
		public void UpdateAll()
		{
			// Generator and network events may arrive off the UI thread. Invoke runs the refresh
			// on the form's thread and blocks until it is done. Before the handle exists the call
			// is skipped; the constructor does its own first refresh through UpdateAll_Unsafe.
			// With no generator there is nothing to show, and the controls keep what they show.
			if (Created && m_SigGen != null)
			{
				// Invoke waits for completion, so the caller resumes only after every control has
				// been refreshed.
				Invoke(new SimpleFunction(UpdateAll_Unsafe));
			}
		}

		/// <summary>
		/// This runs only on the UI thread: through UpdateAll's Invoke, or from the constructor
		/// before the handle exists.
		/// </summary>
		private void UpdateAll_Unsafe()
		{
			// Relaying is muted before the checkboxes and scroll bars are set. Setting them raises
			// their change handlers, which also write to the generator and call
			// UpdateStimConnectionServer.
			lock (this)
			{
				m_ConveyUpdate = false;
				
				//Left
				this.Left_Base_Pattern_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[0].Base_Pattern;
				// Each display is pointed at its stage's pattern object from GeneratorInfo[0]. The
				// pattern menu later reaches that pattern through DisplayedSoundPattern, and
				// Refresh repaints the display.
				this.Left_Base_Frequency_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[0].Frequency_Modulation;
				this.Left_Primary_Amplitude_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[0].Primary_Amplitude;
				this.Left_Secondary_Amplitude_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[0].Secondary_Amplitude;
				this.Left_Base_Pattern_Display.Refresh();
				this.Left_Base_Frequency_Modulation_Display.Refresh();
				this.Left_Primary_Amplitude_Modulation_Display.Refresh();
				this.Left_Secondary_Amplitude_Modulation_Display.Refresh();
				// Setting Checked also enables or disables that stage's controls through the
				// CheckedChanged handler.
				this.Left_BFM_Active_CB.Checked = m_SigGen.GeneratorInfo[0].Frequency_Modulation.Active;
				// Assigning an unchanged Checked value raises no CheckedChanged, so the handler,
				// which sets the enabled state and the generator, runs only when the state
				// differs.
				this.Left_PAM_Active_CB.Checked = m_SigGen.GeneratorInfo[0].Primary_Amplitude.Active;
				this.Left_SAM_Active_CB.Checked = m_SigGen.GeneratorInfo[0].Secondary_Amplitude.Active;
				// The phase shift is scaled to scroll bar units and truncated. For example, 0.257
				// becomes 25, which the ValueChanged handler writes back as 0.25.
				this.Left_Base_Frequency_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[0].Frequency_Modulation.PhaseShift * 100);
				// PhaseShift must lie between 0 and 1 here: a scroll bar Value outside
				// Minimum..Maximum, 0..100 by default, throws ArgumentOutOfRangeException.
				// Dragging reaches at most Maximum − LargeChange + 1, which is 91 with the
				// defaults, or a phase shift of 0.91.
				this.Left_Primary_Amplitude_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[0].Primary_Amplitude.PhaseShift * 100);
				this.Left_Secondary_Amplitude_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[0].Secondary_Amplitude.PhaseShift * 100);

				//Right
				Right_Base_Pattern_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[1].Base_Pattern;
				// The right channel is set from GeneratorInfo[1] in the same order: patterns,
				// repaint, Active flags, then phase bars.
				Right_Base_Frequency_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[1].Frequency_Modulation;
				Right_Primary_Amplitude_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[1].Primary_Amplitude;
				Right_Secondary_Amplitude_Modulation_Display.DisplayedSoundPattern = m_SigGen.GeneratorInfo[1].Secondary_Amplitude;
				this.Right_Base_Pattern_Display.Refresh();
				this.Right_Base_Frequency_Modulation_Display.Refresh();
				this.Right_Primary_Amplitude_Modulation_Display.Refresh();
				this.Right_Secondary_Amplitude_Modulation_Display.Refresh();
				// As on the left, these assignments run the right-side CheckedChanged handlers
				// only when a value differs. Those handlers write Active back to the generator
				// while relaying stays muted.
				this.Right_BFM_Active_CB.Checked = m_SigGen.GeneratorInfo[1].Frequency_Modulation.Active;
				this.Right_PAM_Active_CB.Checked = m_SigGen.GeneratorInfo[1].Primary_Amplitude.Active;
				this.Right_SAM_Active_CB.Checked = m_SigGen.GeneratorInfo[1].Secondary_Amplitude.Active;
				// The same ×100 truncation and 0..100 range apply to the right-side phase bars.
				this.Right_Base_Frequency_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[1].Frequency_Modulation.PhaseShift * 100);
				this.Right_Primary_Amplitude_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[1].Primary_Amplitude.PhaseShift * 100);
				this.Right_Secondary_Amplitude_Modulation_ScrollBar.Value = (int)(m_SigGen.GeneratorInfo[1].Secondary_Amplitude.PhaseShift * 100);
				m_ConveyUpdate = false;
			}
			// The indicators and value displays are refreshed after the patterns, outside the
			// lock, through the same path the timer uses.
			UpdateDisplays();
			// UpdateChanges ends by setting m_ConveyUpdate to true, so relaying is on once this
			// method returns.
			UpdateChanges();
		}
		#endregion

		#region Pattern-changing menu events
		/// <summary>
		/// A left click records which display the pattern menu will act on. The menu handlers
		/// always use the most recently clicked display.
		/// </summary>
		private void Pattern_Display_Click(object sender, System.EventArgs e)
		{
			// The cast holds because InitializeComponent attaches this handler only to the eight
			// SoundPatternDisplay controls. A right-click opens the menu but does not change the
			// target.
			m_ClickedPatternDisplay = (SolvoTra.DisplayControls.SoundPatternDisplay)sender;
		}

		private void SetSinemenuItem_Click(object sender, System.EventArgs e)
		{
			// Changing the shape raises the pattern's change event, which relays the new pattern
			// to the session. Redraw then repaints the display.
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSine();
			m_ClickedPatternDisplay.Redraw();
		}

		/// <summary>
		/// Square, Bi-Polar, Uni-Polar, Saw and the blend items follow the same steps: change the
		/// shared pattern, then repaint the clicked display.
		/// </summary>
		private void SetSquaremenuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSquare();
			m_ClickedPatternDisplay.Redraw();
		}

		/// <summary>
		/// Bi-Polar and Uni-Polar act on the same pattern object as the shape items. What they
		/// change inside the pattern lies in SoundPattern.
		/// </summary>
		private void SetBiPolarmenuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsBiPolar();
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetUniPolarmenuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsUniPolar();
			m_ClickedPatternDisplay.Redraw();
		}
	
		private void SetS10menuItem_Click(object sender, System.EventArgs e)
		{
			// The argument is the sine share of the blend, from the menu item: 0.1 for "10% Sine",
			// up to 0.9.
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.1);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS20menuItem_Click(object sender, System.EventArgs e)
		{
			// 0.2 belongs to "20% Sine"; each blend handler differs from the others only in this
			// constant.
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.2);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS30menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.3);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS40menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.4);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS50menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.5);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS60menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.6);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS70menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.7);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS80menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.8);
			m_ClickedPatternDisplay.Redraw();
		}

		private void SetS90menuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSineSquare(0.9);
			// 0.9 is the largest share offered. Plain sine and plain square have their own menu
			// items.
			m_ClickedPatternDisplay.Redraw();
		}
		#endregion

		#region Sig-Gen pattern changes sent to server
		/// <summary>
		/// The pattern object itself is relayed, tagged with its component and channel.
		/// </summary>
		private void Left_Base_Pattern_OnChangeEvent(SoundPattern sender)
		{
			// Relaying happens only if the pattern raises OnChangeEvent. A shape change made
			// through the menu on the clicked display then reaches the session as
			// BaseFrequency_Pattern on channel 0 when this pattern was the one edited.
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.BaseFrequency_Pattern, 0);
		}

		private void Left_Frequency_Modulation_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.BaseFrequencyModulation_Pattern, 0);
		}

		private void Left_Primary_Amplitude_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.PrimaryAmplitudeModulation_Pattern, 0);
		}

		private void Left_Secondary_Amplitude_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.SecondaryAmplitudeModulation_Pattern, 0);
		}

		/// <summary>
		/// The right-channel pattern handlers are identical except that they relay channel 1.
		/// </summary>
		private void Right_Base_Pattern_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.BaseFrequency_Pattern, 1);
		}

		private void Right_Frequency_Modulation_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.BaseFrequencyModulation_Pattern, 1);
		}

		private void Right_Primary_Amplitude_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.PrimaryAmplitudeModulation_Pattern, 1);
		}

		private void Right_Secondary_Amplitude_OnChangeEvent(SoundPattern sender)
		{
			UpdateStimConnectionServer(sender.Pattern, TrackComponent.SecondaryAmplitudeModulation_Pattern, 1);
		}

		/// <summary>
		/// The event is raised only when someone subscribes and relaying is not muted. With no
		/// subscriber, changes stay local.
		/// </summary>
		private void UpdateStimConnectionServer(object Val, TrackComponent TC, int Channel)
		{
			// For example, checking Left_PAM_Active_CB while relaying is on raises
			// OnSettingsChanged(true, PrimaryAmplitudeModulation_Active, 0). The same check during
			// UpdateAll_Unsafe raises nothing.
			if ((OnSettingsChanged != null) && m_ConveyUpdate)
				OnSettingsChanged(Val, TC, Channel);
		}
		#endregion
		#region Frequency modulation events
		/// <summary>
		/// This stops any ongoing ramp of the value by setting its rate to zero, then relays that
		/// zero rate.
		/// </summary>
		private void Left_BFM_MF_Change_Reset_BTN_Click(object sender, System.EventArgs e)
		{
			// This writes the generator's value object directly, bypassing the value display,
			// which picks up the zero rate only on its next UpdateValues.
			m_SigGen.GeneratorInfo[0].Frequency_Modulation.Frequency.ChangePerSecond = 0;
			// 0.0 is passed rather than 0 so that the boxed value is a double, like the values the
			// other rate relays send.
			UpdateStimConnectionServer(0.0, TrackComponent.BaseFrequencyModulation_ModulationFrequency_Change, 0);
		}

		private void Left_BFM_MD_Change_Reset_BTN_Click(object sender, System.EventArgs e)
		{
			// Same reset for the modulation depth of the same stage and channel.
			m_SigGen.GeneratorInfo[0].Frequency_Modulation.Depth.ChangePerSecond = 0;
			UpdateStimConnectionServer(0.0, TrackComponent.BaseFrequencyModulation_ModulationDepth_Change, 0);
		}

		/// <summary>
		/// One checkbox drives the whole stage: the value displays, the pattern display and the
		/// phase bar follow it, the generator's Active flag is set, and the new state is relayed.
		/// </summary>
		private void Left_BFM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Left_BFM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Left_BFM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Left_Base_Frequency_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			Left_Base_Frequency_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			// The generator is written even while relaying is muted, so a refresh that changes the
			// checkbox also writes the same Active value back.
			m_SigGen.GeneratorInfo[0].Frequency_Modulation.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.BaseFrequencyModulation_Active, 0);
		}
		#endregion
		#region Primary amplitude modulation events
		/// <summary>
		/// The primary amplitude stage of channel 0 follows the same steps as the base frequency
		/// stage.
		/// </summary>
		private void Left_PAM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Left_PAM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Left_PAM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Left_Primary_Amplitude_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			Left_Primary_Amplitude_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			m_SigGen.GeneratorInfo[0].Primary_Amplitude.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.PrimaryAmplitudeModulation_Active, 0);
		}
		#endregion
		#region Secondary amplitude modulation events
		/// <summary>
		/// The secondary amplitude stage of channel 0 follows the same steps.
		/// </summary>
		private void Left_SAM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Left_SAM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Left_SAM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Left_Secondary_Amplitude_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			Left_Secondary_Amplitude_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			m_SigGen.GeneratorInfo[0].Secondary_Amplitude.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.SecondaryAmplitudeModulation_Active, 0);
		}
		#endregion

		#region Modulation events - Right
		/// <summary>
		/// This is the same as the left handler but for channel 1.
		/// </summary>
		private void Right_BFM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Right_BFM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Right_BFM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Right_Base_Frequency_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			this.Right_Base_Frequency_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			m_SigGen.GeneratorInfo[1].Frequency_Modulation.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.BaseFrequencyModulation_Active, 1);
		}

		/// <summary>
		/// The primary amplitude stage of channel 1 follows the same steps, with GeneratorInfo[1]
		/// and channel 1.
		/// </summary>
		private void Right_PAM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Right_PAM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Right_PAM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Right_Primary_Amplitude_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			this.Right_Primary_Amplitude_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			m_SigGen.GeneratorInfo[1].Primary_Amplitude.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.PrimaryAmplitudeModulation_Active, 1);
		}

		/// <summary>
		/// The secondary amplitude stage of channel 1 follows the same steps.
		/// </summary>
		private void Right_SAM_Active_CB_CheckedChanged(object sender, System.EventArgs e)
		{
			Right_SAM_MF_UD.Enabled = ((CheckBox)sender).Checked;
			Right_SAM_MD_UD.Enabled = ((CheckBox)sender).Checked;
			Right_Secondary_Amplitude_Modulation_Display.Enabled = ((CheckBox)sender).Checked;
			this.Right_Secondary_Amplitude_Modulation_ScrollBar.Enabled = ((CheckBox)sender).Checked;
			m_SigGen.GeneratorInfo[1].Secondary_Amplitude.Active = ((CheckBox)sender).Checked;
			UpdateStimConnectionServer(((CheckBox)sender).Checked, TrackComponent.SecondaryAmplitudeModulation_Active, 1);
		}
		#endregion

		/// <summary>
		/// A track change in the local session manager redraws every control from the generator.
		/// </summary>
		private void m_SessionMgr_OnTrackChanged(SessionManager sender, int Index)
		{
			// Index is not used; any track change redraws the whole form, and UpdateAll skips it
			// before the handle exists.
			UpdateAll();
		}

		private void Left_Base_Frequency_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			// The bar position is divided by its Maximum to get a fraction from 0 to 1. With the
			// default Maximum of 100, position 25 gives 0.25, which is the inverse of the ×100
			// scaling in UpdateAll_Unsafe.
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			// The generator gets the value before the relay, so the sound changes locally even
			// when relaying is muted or nobody subscribes.
			m_SigGen.GeneratorInfo[0].Frequency_Modulation.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.BaseFrequencyModulation_PhaseShift, 0);
		}

		private void Left_Primary_Amplitude_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			// Same conversion for the primary amplitude stage of channel 0.
			m_SigGen.GeneratorInfo[0].Primary_Amplitude.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.PrimaryAmplitudeModulation_PhaseShift, 0);
		}

		private void Left_Secondary_Amplitude_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			m_SigGen.GeneratorInfo[0].Secondary_Amplitude.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.SecondaryAmplitudeModulation_PhaseShift, 0);
		}

		private void Right_Base_Frequency_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			// The right-channel phase handlers repeat the conversion and write GeneratorInfo[1].
			m_SigGen.GeneratorInfo[1].Frequency_Modulation.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.BaseFrequencyModulation_PhaseShift, 1);
		}

		private void Right_Primary_Amplitude_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			m_SigGen.GeneratorInfo[1].Primary_Amplitude.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.PrimaryAmplitudeModulation_PhaseShift, 1);
		}

		private void Right_Secondary_Amplitude_Modulation_ScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			double PhaseShift = (double)(((HScrollBar)sender).Value) / ((HScrollBar)sender).Maximum;
			m_SigGen.GeneratorInfo[1].Secondary_Amplitude.PhaseShift = PhaseShift;
			UpdateStimConnectionServer(PhaseShift, TrackComponent.SecondaryAmplitudeModulation_PhaseShift, 1);
		}

		/// <summary>
		/// Saw is the last item in both context menus and acts on the clicked display like the
		/// other shapes.
		/// </summary>
		private void SetSawMenuItem_Click(object sender, System.EventArgs e)
		{
			m_ClickedPatternDisplay.DisplayedSoundPattern.SetAsSaw();
			m_ClickedPatternDisplay.Redraw();
		}

		/// <summary>
		/// This delegate lets LockControls_Unsafe be run through Invoke with its bool argument.
		/// </summary>
		private delegate void LockControlsDlg(bool Lock);
		/// <summary>
		/// Disable / Enable all controls (called through LockControlsDlg)
		/// </summary>
		/// <param name="Lock">True to disable the controls</param>
		private void LockControls_Unsafe(bool Lock)
		{
			// Disabling a panel disables every control inside it. Both channels' top rows, volume
			// rows and modulation rows are covered.
			roundedPanel1.Enabled = !Lock;
			roundedPanel2.Enabled = !Lock;

			roundedPanel3.Enabled = !Lock;
			roundedPanel4.Enabled = !Lock;
			roundedPanel5.Enabled = !Lock;
			roundedPanel6.Enabled = !Lock;

			roundedPanel7.Enabled = !Lock;
			roundedPanel8.Enabled = !Lock;
			roundedPanel9.Enabled = !Lock;
			roundedPanel10.Enabled = !Lock;

			// The stored state is updated after the panels have changed, on the UI thread. The
			// getter of ControlsLocked returns it.
			m_ControlsLocked = Lock;
		}

		/// <summary>
		/// Disable / Enable all controls
		/// </summary>
		private bool ControlsLocked
		{
			get { return m_ControlsLocked; }
			set
			{
				// Invoke needs a created handle, hence this check. A lock request that arrives
				// before then is dropped, not deferred.
				if (Created)
				{
					// Invoke passes the bool through the object array and blocks until
					// LockControls_Unsafe has run on the UI thread.
					Invoke(new LockControlsDlg(LockControls_Unsafe), new object[] { value });
				}
			}
		}

		/// <summary>
		/// Each value handler relays the new value with its component and channel. Min and max
		/// changes are not relayed, and the TOn rate handlers relay nothing.
		/// </summary>
		private void Left_Base_Frequency_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequency, 0);
		}

		private void Left_Base_Frequency_UD_OnMinChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Left_Base_Frequency_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		/// <summary>
		/// Rates are relayed under the _Change variant of the component. For example, a new rate of
		/// 2.5 on the left base frequency becomes OnSettingsChanged(2.5, BaseFrequency_Change, 0).
		/// </summary>
		private void Left_Base_Frequency_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequency_Change, 0);
		}

		private void Left_Volume_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			// The value is relayed exactly as the display raised it; this handler applies no
			// Factor of its own.
			UpdateStimConnectionServer(Value, TrackComponent.Volume, 0);
		}

		private void Left_Volume_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.Volume_Change, 0);
		}

		private void Left_Volume_UD_OnMinChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			
		}

		private void Left_Volume_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Left_TOn_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOn, 0);
		}

		/// <summary>
		/// TOn has a rate event attached in InitializeComponent, but this handler ignores it.
		/// </summary>
		private void Left_TOn_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Left_TOn_UD_OnMinChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Left_TOn_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		/// <summary>
		/// TOff, TAtt and TOffset have only value handlers; InitializeComponent attaches no rate,
		/// min or max handlers for them.
		/// </summary>
		private void Left_TOff_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOff, 0);
		}

		private void Left_TAtt_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TAtt, 0);
		}

		private void Left_TOffset_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOffset, 0);
		}

		/// <summary>
		/// Each modulation stage has four relays here: frequency, frequency rate, depth and depth
		/// rate, all on channel 0.
		/// </summary>
		private void Left_BFM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationFrequency, 0);
		}

		private void Left_BFM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationFrequency_Change, 0);
		}

		private void Left_BFM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationDepth, 0);
		}

		private void Left_BFM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationDepth_Change, 0);
		}

		private void Left_PAM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency, 0);
		}

		private void Left_PAM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency_Change, 0);
		}

		private void Left_PAM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationDepth, 0);
		}

		private void Left_PAM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationDepth_Change, 0);
		}

		private void Left_SAM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency, 0);
		}

		private void Left_SAM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency_Change, 0);
		}

		private void Left_SAM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationDepth, 0);
		}

		private void Left_SAM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationDepth_Change, 0);
		}

		/// <summary>
		/// The right-channel value handlers mirror the left ones, with channel 1.
		/// </summary>
		private void Right_Base_Frequency_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequency, 1);
		}

		private void Right_Base_Frequency_UD_OnMinChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Right_Base_Frequency_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Right_Base_Frequency_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequency_Change, 1);
		}

		private void Right_Volume_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.Volume, 1);
		}

		private void Right_Volume_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.Volume_Change, 1);
		}

		private void Right_Volume_UD_OnMinChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			
		}

		private void Right_Volume_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Right_TOn_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOn, 1);
		}

		/// <summary>
		/// As on the left, the TOn rate event is received but not relayed.
		/// </summary>
		private void Right_TOn_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		/// <summary>
		/// InitializeComponent attaches this handler to both OnMaxChanged and OnMinChanged of
		/// Right_TOn_UD. It is empty, so both events are ignored.
		/// </summary>
		private void Right_TOn_UD_OnMaxChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
		}

		private void Right_TOff_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOff, 1);
		}

		private void Right_TAtt_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TAtt, 1);
		}

		private void Right_TOffset_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.TOffset, 1);
		}

		/// <summary>
		/// The right-channel modulation relays follow the same four-per-stage pattern as the left,
		/// with channel 1.
		/// </summary>
		private void Right_BFM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationFrequency, 1);
		}

		private void Right_BFM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationFrequency_Change, 1);
		}

		private void Right_BFM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationDepth, 1);
		}

		private void Right_BFM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.BaseFrequencyModulation_ModulationDepth_Change, 1);
		}

		private void Right_PAM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency, 1);
		}

		private void Right_PAM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationFrequency_Change, 1);
		}

		private void Right_PAM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationDepth, 1);
		}

		private void Right_PAM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.PrimaryAmplitudeModulation_ModulationDepth_Change, 1);
		}

		private void Right_SAM_MF_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency, 1);
		}

		private void Right_SAM_MF_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationFrequency_Change, 1);
		}

		private void Right_SAM_MD_UD_OnValueChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationDepth, 1);
		}

		private void Right_SAM_MD_UD_OnChangePerSecondChanged(SolvoTra.DisplayControls.SignalValueDisplay sender, double Value)
		{
			UpdateStimConnectionServer(Value, TrackComponent.SecondaryAmplitudeModulation_ModulationDepth_Change, 1);
		}
	}
}
