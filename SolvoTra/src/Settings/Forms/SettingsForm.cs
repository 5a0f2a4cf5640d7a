using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.SignalGenerator.WaveLib;

namespace SolvoTra.Settings.Forms
{
	/// <summary>
	/// Edits the configuration: the account and server, the online options and the sound format
	/// and device. OK writes the values back, and the configuration keeps each one as it is set.
	/// The sound settings are read when the program starts.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{
		private Configuration m_Configuration;

		private System.Windows.Forms.Label ServerLabel;
		private System.Windows.Forms.TextBox ServerTextBox;
		private System.Windows.Forms.Label UsernameLabel;
		private System.Windows.Forms.TextBox UsernameTextBox;
		private System.Windows.Forms.Label PasswordLabel;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.CheckBox AutoJoinLobbyCheckBox;
		private System.Windows.Forms.CheckBox ConfirmOnlineStreamingCheckBox;
		private System.Windows.Forms.Label SampleRateLabel;
		private System.Windows.Forms.ComboBox SampleRateComboBox;
		private System.Windows.Forms.Label BitPerSampleLabel;
		private System.Windows.Forms.ComboBox BitPerSampleComboBox;
		private System.Windows.Forms.Label DeviceLabel;
		private System.Windows.Forms.ComboBox DeviceComboBox;
		private System.Windows.Forms.Label SoundNoteLabel;
		private System.Windows.Forms.Button OkBtn;
		private System.Windows.Forms.Button CancelBtn;

		public SettingsForm(Configuration Config)
		{
			m_Configuration = Config;

			InitializeComponent();

			ServerTextBox.Text = m_Configuration.Server;
			UsernameTextBox.Text = m_Configuration.Username;
			PasswordTextBox.Text = m_Configuration.Password;
			AutoJoinLobbyCheckBox.Checked = m_Configuration.AutoJoinLobby;
			ConfirmOnlineStreamingCheckBox.Checked = m_Configuration.ConfirmOnlineStreaming;

			SelectValue(SampleRateComboBox, new int[] { 11025, 22050, 44100, 48000 }, m_Configuration.SampleRate);
			// The generator renders 8, 16 and 32 bits per sample only.
			SelectValue(BitPerSampleComboBox, new int[] { 8, 16, 32 }, m_Configuration.BitPerSample);

			// -1 is the system's default device; the others are the waveOut device numbers.
			int[] l_Devices = new int[WaveOut.DeviceCount + 1];
			for (int i = 0; i < l_Devices.Length; i++)
				l_Devices[i] = i - 1;
			SelectValue(DeviceComboBox, l_Devices, m_Configuration.Device);
		}

		/// <summary>
		/// Fills the list with the values, adds the current value if it is not one of them and
		/// selects it.
		/// </summary>
		private void SelectValue(ComboBox Box, int[] Values, int Current)
		{
			foreach (int l_Value in Values)
				Box.Items.Add(l_Value);
			if (!Box.Items.Contains(Current))
				Box.Items.Add(Current);
			Box.SelectedItem = Current;
		}

		private void OkBtn_Click(object sender, System.EventArgs e)
		{
			m_Configuration.Server = ServerTextBox.Text;
			m_Configuration.Username = UsernameTextBox.Text;
			m_Configuration.Password = PasswordTextBox.Text;
			m_Configuration.AutoJoinLobby = AutoJoinLobbyCheckBox.Checked;
			m_Configuration.ConfirmOnlineStreaming = ConfirmOnlineStreamingCheckBox.Checked;
			m_Configuration.SampleRate = (int)SampleRateComboBox.SelectedItem;
			m_Configuration.BitPerSample = (short)(int)BitPerSampleComboBox.SelectedItem;
			m_Configuration.Device = (int)DeviceComboBox.SelectedItem;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.ServerLabel = new System.Windows.Forms.Label();
			this.ServerTextBox = new System.Windows.Forms.TextBox();
			this.UsernameLabel = new System.Windows.Forms.Label();
			this.UsernameTextBox = new System.Windows.Forms.TextBox();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.AutoJoinLobbyCheckBox = new System.Windows.Forms.CheckBox();
			this.ConfirmOnlineStreamingCheckBox = new System.Windows.Forms.CheckBox();
			this.SampleRateLabel = new System.Windows.Forms.Label();
			this.SampleRateComboBox = new System.Windows.Forms.ComboBox();
			this.BitPerSampleLabel = new System.Windows.Forms.Label();
			this.BitPerSampleComboBox = new System.Windows.Forms.ComboBox();
			this.DeviceLabel = new System.Windows.Forms.Label();
			this.DeviceComboBox = new System.Windows.Forms.ComboBox();
			this.SoundNoteLabel = new System.Windows.Forms.Label();
			this.OkBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ServerLabel
			// 
			this.ServerLabel.Location = new System.Drawing.Point(12, 15);
			this.ServerLabel.Name = "ServerLabel";
			this.ServerLabel.Size = new System.Drawing.Size(120, 20);
			this.ServerLabel.Text = "Server";
			// 
			// ServerTextBox
			// 
			this.ServerTextBox.Location = new System.Drawing.Point(140, 12);
			this.ServerTextBox.Name = "ServerTextBox";
			this.ServerTextBox.Size = new System.Drawing.Size(200, 20);
			// 
			// UsernameLabel
			// 
			this.UsernameLabel.Location = new System.Drawing.Point(12, 43);
			this.UsernameLabel.Name = "UsernameLabel";
			this.UsernameLabel.Size = new System.Drawing.Size(120, 20);
			this.UsernameLabel.Text = "User name";
			// 
			// UsernameTextBox
			// 
			this.UsernameTextBox.Location = new System.Drawing.Point(140, 40);
			this.UsernameTextBox.Name = "UsernameTextBox";
			this.UsernameTextBox.Size = new System.Drawing.Size(200, 20);
			// 
			// PasswordLabel
			// 
			this.PasswordLabel.Location = new System.Drawing.Point(12, 71);
			this.PasswordLabel.Name = "PasswordLabel";
			this.PasswordLabel.Size = new System.Drawing.Size(120, 20);
			this.PasswordLabel.Text = "Password";
			// 
			// PasswordTextBox
			// 
			this.PasswordTextBox.Location = new System.Drawing.Point(140, 68);
			this.PasswordTextBox.Name = "PasswordTextBox";
			this.PasswordTextBox.PasswordChar = '*';
			this.PasswordTextBox.Size = new System.Drawing.Size(200, 20);
			// 
			// AutoJoinLobbyCheckBox
			// 
			this.AutoJoinLobbyCheckBox.Location = new System.Drawing.Point(12, 96);
			this.AutoJoinLobbyCheckBox.Name = "AutoJoinLobbyCheckBox";
			this.AutoJoinLobbyCheckBox.Size = new System.Drawing.Size(328, 20);
			this.AutoJoinLobbyCheckBox.Text = "Join the Lobby when connected";
			// 
			// ConfirmOnlineStreamingCheckBox
			// 
			this.ConfirmOnlineStreamingCheckBox.Location = new System.Drawing.Point(12, 120);
			this.ConfirmOnlineStreamingCheckBox.Name = "ConfirmOnlineStreamingCheckBox";
			this.ConfirmOnlineStreamingCheckBox.Size = new System.Drawing.Size(328, 20);
			this.ConfirmOnlineStreamingCheckBox.Text = "Ask before a shared session starts the sound";
			// 
			// SampleRateLabel
			// 
			this.SampleRateLabel.Location = new System.Drawing.Point(12, 155);
			this.SampleRateLabel.Name = "SampleRateLabel";
			this.SampleRateLabel.Size = new System.Drawing.Size(120, 20);
			this.SampleRateLabel.Text = "Sample rate";
			// 
			// SampleRateComboBox
			// 
			this.SampleRateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SampleRateComboBox.Location = new System.Drawing.Point(140, 152);
			this.SampleRateComboBox.Name = "SampleRateComboBox";
			this.SampleRateComboBox.Size = new System.Drawing.Size(200, 21);
			// 
			// BitPerSampleLabel
			// 
			this.BitPerSampleLabel.Location = new System.Drawing.Point(12, 183);
			this.BitPerSampleLabel.Name = "BitPerSampleLabel";
			this.BitPerSampleLabel.Size = new System.Drawing.Size(120, 20);
			this.BitPerSampleLabel.Text = "Bits per sample";
			// 
			// BitPerSampleComboBox
			// 
			this.BitPerSampleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BitPerSampleComboBox.Location = new System.Drawing.Point(140, 180);
			this.BitPerSampleComboBox.Name = "BitPerSampleComboBox";
			this.BitPerSampleComboBox.Size = new System.Drawing.Size(200, 21);
			// 
			// DeviceLabel
			// 
			this.DeviceLabel.Location = new System.Drawing.Point(12, 211);
			this.DeviceLabel.Name = "DeviceLabel";
			this.DeviceLabel.Size = new System.Drawing.Size(120, 20);
			this.DeviceLabel.Text = "Device (-1: default)";
			// 
			// DeviceComboBox
			// 
			this.DeviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DeviceComboBox.Location = new System.Drawing.Point(140, 208);
			this.DeviceComboBox.Name = "DeviceComboBox";
			this.DeviceComboBox.Size = new System.Drawing.Size(200, 21);
			// 
			// SoundNoteLabel
			// 
			this.SoundNoteLabel.Location = new System.Drawing.Point(12, 236);
			this.SoundNoteLabel.Name = "SoundNoteLabel";
			this.SoundNoteLabel.Size = new System.Drawing.Size(328, 20);
			this.SoundNoteLabel.Text = "Sound settings take effect when the program starts again.";
			// 
			// OkBtn
			// 
			this.OkBtn.Location = new System.Drawing.Point(184, 264);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(75, 23);
			this.OkBtn.Text = "OK";
			this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(265, 264);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(75, 23);
			this.CancelBtn.Text = "Cancel";
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(352, 299);
			this.Controls.Add(this.ServerLabel);
			this.Controls.Add(this.UsernameLabel);
			this.Controls.Add(this.PasswordLabel);
			this.Controls.Add(this.SampleRateLabel);
			this.Controls.Add(this.BitPerSampleLabel);
			this.Controls.Add(this.DeviceLabel);
			this.Controls.Add(this.ServerTextBox);
			this.Controls.Add(this.UsernameTextBox);
			this.Controls.Add(this.PasswordTextBox);
			this.Controls.Add(this.AutoJoinLobbyCheckBox);
			this.Controls.Add(this.ConfirmOnlineStreamingCheckBox);
			this.Controls.Add(this.SampleRateComboBox);
			this.Controls.Add(this.BitPerSampleComboBox);
			this.Controls.Add(this.DeviceComboBox);
			this.Controls.Add(this.SoundNoteLabel);
			this.Controls.Add(this.OkBtn);
			this.Controls.Add(this.CancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
