using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.SignalGenerator;

namespace SolvoTra.DisplayControls
{
	/// <summary>
	/// One row that shows and edits a SignalValue: its value and, chosen from the menu of the small
	/// button, its change per second, minimum and maximum. Numbers are shown multiplied by Factor;
	/// user edits are written into the SignalValue and raised in the SignalValue's own units. A
	/// refresh (UpdateValues, or the SignalValue's own changes while AutoUpdate is on) raises no
	/// event and writes nothing back.
	/// </summary>
	public class SignalValueDisplay : System.Windows.Forms.UserControl
	{
		public delegate void SignalValueDisplayChange(SignalValueDisplay sender, double Value);

		public event SignalValueDisplayChange OnValueChanged;
		public event SignalValueDisplayChange OnChangePerSecondChanged;
		public event SignalValueDisplayChange OnMinChanged;
		public event SignalValueDisplayChange OnMaxChanged;

		/// <summary>What the editor currently shows.</summary>
		private enum EditMode
		{
			Value,
			ChangePerSecond,
			Min,
			Max
		}

		/// <summary>The open end of the editor's ranges while no SignalValue is shown or its Min meets its
		/// Max, and the editor's largest number (display units).</summary>
		private const double Limit = 1e9;

		private SolvoTra.DisplayControls.ValidNumericUpDown m_Editor;
		private System.Windows.Forms.Button m_ModeButton;
		private System.Windows.Forms.ContextMenuStrip m_ModeMenu;
		private System.Windows.Forms.ToolStripMenuItem m_ValueItem;
		private System.Windows.Forms.ToolStripMenuItem m_ChangePerSecondItem;
		private System.Windows.Forms.ToolStripMenuItem m_MinItem;
		private System.Windows.Forms.ToolStripMenuItem m_MaxItem;

		private SignalValue m_Value = null;
		private EditMode m_Mode = EditMode.Value;
		private double m_Factor = 1;
		private bool m_AutoUpdate = true;
		private bool m_Refreshing = false;
		private volatile bool m_RefreshPending = false;
		private TrackComponent m_AssociatedTrackComponent;
		private int m_Channel;

		public SignalValueDisplay()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.m_Editor = new SolvoTra.DisplayControls.ValidNumericUpDown();
			this.m_ModeMenu = new System.Windows.Forms.ContextMenuStrip();
			this.m_ValueItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ChangePerSecondItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MinItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MaxItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ModeButton = new System.Windows.Forms.Button();
			// 
			// m_Editor
			// 
			this.m_Editor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_Editor.Name = "m_Editor";
			this.m_Editor.ValueChanged += new System.EventHandler(this.m_Editor_ValueChanged);
			// 
			// m_ModeMenu
			// 
			this.m_ModeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ValueItem,
            this.m_ChangePerSecondItem,
            this.m_MinItem,
            this.m_MaxItem});
			this.m_ModeMenu.Name = "m_ModeMenu";
			// 
			// m_ValueItem
			// 
			this.m_ValueItem.Checked = true;
			this.m_ValueItem.Name = "m_ValueItem";
			this.m_ValueItem.Tag = EditMode.Value;
			this.m_ValueItem.Text = "Value";
			this.m_ValueItem.Click += new System.EventHandler(this.ModeItem_Click);
			// 
			// m_ChangePerSecondItem
			// 
			this.m_ChangePerSecondItem.Name = "m_ChangePerSecondItem";
			this.m_ChangePerSecondItem.Tag = EditMode.ChangePerSecond;
			this.m_ChangePerSecondItem.Text = "Change per second";
			this.m_ChangePerSecondItem.Click += new System.EventHandler(this.ModeItem_Click);
			// 
			// m_MinItem
			// 
			this.m_MinItem.Name = "m_MinItem";
			this.m_MinItem.Tag = EditMode.Min;
			this.m_MinItem.Text = "Minimum";
			this.m_MinItem.Click += new System.EventHandler(this.ModeItem_Click);
			// 
			// m_MaxItem
			// 
			this.m_MaxItem.Name = "m_MaxItem";
			this.m_MaxItem.Tag = EditMode.Max;
			this.m_MaxItem.Text = "Maximum";
			this.m_MaxItem.Click += new System.EventHandler(this.ModeItem_Click);
			// 
			// m_ModeButton
			// 
			this.m_ModeButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_ModeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_ModeButton.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6.5F);
			this.m_ModeButton.Name = "m_ModeButton";
			this.m_ModeButton.Padding = System.Windows.Forms.Padding.Empty;
			this.m_ModeButton.Text = "...";
			this.m_ModeButton.Width = 20;
			this.m_ModeButton.Click += new System.EventHandler(this.m_ModeButton_Click);
			// 
			// SignalValueDisplay
			// 
			this.Controls.Add(this.m_Editor);
			this.Controls.Add(this.m_ModeButton);
			this.Name = "SignalValueDisplay";
			this.Size = new System.Drawing.Size(96, 20);
		}

		#region Properties

		/// <summary>
		/// The SignalValue shown. Null shows 0 and ignores edits. While AutoUpdate is on, a new value
		/// is shown at once.
		/// </summary>
		public SignalValue Value
		{
			get { return m_Value; }
			set
			{
				if (m_Value != null && m_AutoUpdate)
					m_Value.OnValueChanged -= new SignalValue.ValueChangedDlg(m_Value_OnValueChanged);

				m_Value = value;

				if (m_AutoUpdate)
				{
					if (m_Value != null)
						m_Value.OnValueChanged += new SignalValue.ValueChangedDlg(m_Value_OnValueChanged);
					UpdateValues();
				}
			}
		}

		/// <summary>
		/// While true, the display follows its SignalValue by itself; otherwise only UpdateValues
		/// refreshes it.
		/// </summary>
		public bool AutoUpdate
		{
			get { return m_AutoUpdate; }
			set
			{
				if (value == m_AutoUpdate)
					return;

				m_AutoUpdate = value;

				if (m_Value != null)
				{
					if (m_AutoUpdate)
						m_Value.OnValueChanged += new SignalValue.ValueChangedDlg(m_Value_OnValueChanged);
					else
						m_Value.OnValueChanged -= new SignalValue.ValueChangedDlg(m_Value_OnValueChanged);
				}
			}
		}

		/// <summary>
		/// Displayed number = SignalValue x Factor (e.g. 100 shows a 0..1 volume in percent).
		/// </summary>
		public double Factor
		{
			get { return m_Factor; }
			set
			{
				m_Factor = value;
				UpdateValues();
			}
		}

		public int DecimalPlaces
		{
			get { return m_Editor.DecimalPlaces; }
			set { m_Editor.DecimalPlaces = value; }
		}

		public decimal Increment
		{
			get { return m_Editor.Increment; }
			set { m_Editor.Increment = value; }
		}

		/// <summary>The track component this display stands for (a tag for its owner).</summary>
		public TrackComponent AssociatedTrackComponent
		{
			get { return m_AssociatedTrackComponent; }
			set { m_AssociatedTrackComponent = value; }
		}

		/// <summary>The channel this display stands for (a tag for its owner).</summary>
		public int Channel
		{
			get { return m_Channel; }
			set { m_Channel = value; }
		}

		#endregion

		/// <summary>
		/// Pulls the SignalValue's current numbers into the editor. Raises no event.
		/// </summary>
		public void UpdateValues()
		{
			if (m_Editor == null)
				return;

			m_Refreshing = true;
			try
			{
				double lo = -Limit, hi = Limit, val = 0;

				if (m_Value != null)
				{
					double min = m_Value.Min * m_Factor;
					double max = m_Value.Max * m_Factor;
					// The other fields reach one span of the value's range beyond its bounds (Limit
					// once Min meets Max), so a drag (a 400th of the editor's range a pixel) moves
					// them in useful steps.
					double span = max > min ? max - min : Limit;

					switch (m_Mode)
					{
						case EditMode.Value:
							lo = min; hi = max; val = (double)m_Value * m_Factor;
							break;
						case EditMode.ChangePerSecond:
							lo = -span; hi = span; val = m_Value.ChangePerSecond * m_Factor;
							break;
						case EditMode.Min:
							lo = min - span; hi = max; val = min;
							break;
						case EditMode.Max:
							lo = min; hi = max + span; val = max;
							break;
					}
				}

				m_Editor.Minimum = ToDecimal(lo);
				m_Editor.Maximum = ToDecimal(hi);

				decimal d = ToDecimal(val);
				if (d < m_Editor.Minimum) d = m_Editor.Minimum;
				if (d > m_Editor.Maximum) d = m_Editor.Maximum;
				m_Editor.Value = d;
			}
			finally
			{
				m_Refreshing = false;
			}
		}

		/// <summary>
		/// A user edit: written into the SignalValue, then raised in SignalValue units.
		/// </summary>
		private void m_Editor_ValueChanged(object sender, EventArgs e)
		{
			if (m_Refreshing || m_Value == null || m_Factor == 0)
				return;

			double v = (double)m_Editor.Value / m_Factor;

			switch (m_Mode)
			{
				case EditMode.Value:
					m_Value.Value = v;
					if (OnValueChanged != null)
						OnValueChanged(this, v);
					break;
				case EditMode.ChangePerSecond:
					m_Value.ChangePerSecond = v;
					if (OnChangePerSecondChanged != null)
						OnChangePerSecondChanged(this, v);
					break;
				case EditMode.Min:
					m_Value.Min = v;
					if (OnMinChanged != null)
						OnMinChanged(this, v);
					break;
				case EditMode.Max:
					m_Value.Max = v;
					if (OnMaxChanged != null)
						OnMaxChanged(this, v);
					break;
			}
		}

		/// <summary>
		/// May come from the audio thread at every step: at most one refresh is queued on the UI
		/// thread at a time.
		/// </summary>
		private void m_Value_OnValueChanged(SignalValue sender)
		{
			if (m_RefreshPending || !IsHandleCreated || IsDisposed)
				return;

			m_RefreshPending = true;
			try
			{
				BeginInvoke(new MethodInvoker(AutoRefresh));
			}
			catch (InvalidOperationException)
			{
				m_RefreshPending = false;
			}
		}

		private void AutoRefresh()
		{
			m_RefreshPending = false;
			if (m_AutoUpdate)
				UpdateValues();
		}

		private void m_ModeButton_Click(object sender, EventArgs e)
		{
			m_ModeMenu.Show(m_ModeButton, new Point(0, m_ModeButton.Height));
		}

		/// <summary>
		/// Switches what the editor edits; any field but the value is shown on a tinted editor.
		/// </summary>
		private void ModeItem_Click(object sender, EventArgs e)
		{
			m_Mode = (EditMode)((ToolStripMenuItem)sender).Tag;

			foreach (ToolStripMenuItem item in m_ModeMenu.Items)
				item.Checked = (EditMode)item.Tag == m_Mode;

			m_Editor.BackColor = m_Mode == EditMode.Value ? SystemColors.Window : Color.LightYellow;
			UpdateValues();
		}

		/// <summary>Non-finite or huge numbers are brought into the editor's range.</summary>
		private static decimal ToDecimal(double v)
		{
			if (double.IsNaN(v))
				return 0;
			if (v > Limit)
				v = Limit;
			if (v < -Limit)
				v = -Limit;
			return (decimal)v;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Value != null && m_AutoUpdate)
					m_Value.OnValueChanged -= new SignalValue.ValueChangedDlg(m_Value_OnValueChanged);
				m_ModeMenu.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
