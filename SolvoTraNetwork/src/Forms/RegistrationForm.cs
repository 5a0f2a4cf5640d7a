using System;
using System.Drawing;
using System.Windows.Forms;
using SolvoTra.DisplayControls;

namespace SolvoTra.Network.Forms
{
	/// <summary>
	/// Asks for a user name and an e-mail address (registration, and password reset with another
	/// title). OK closes with DialogResult.OK.
	/// </summary>
	public class RegistrationForm : System.Windows.Forms.Form
	{
		private SolvoTra.DisplayControls.RoundedPanel roundedPanel;
		private System.Windows.Forms.Label UsernameLbl;
		private System.Windows.Forms.TextBox UsernameBox;
		private System.Windows.Forms.Label EMailLbl;
		private System.Windows.Forms.TextBox EMailBox;
		private System.Windows.Forms.Button OkBtn;
		private System.Windows.Forms.Button CancelBtn;

		public RegistrationForm()
		{
			InitializeComponent();
		}

		public string Username
		{
			get { return UsernameBox.Text; }
		}

		public string EMail
		{
			get { return EMailBox.Text; }
		}

		private void InitializeComponent()
		{
			this.roundedPanel = new SolvoTra.DisplayControls.RoundedPanel();
			this.UsernameLbl = new System.Windows.Forms.Label();
			this.UsernameBox = new System.Windows.Forms.TextBox();
			this.EMailLbl = new System.Windows.Forms.Label();
			this.EMailBox = new System.Windows.Forms.TextBox();
			this.OkBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.roundedPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// roundedPanel
			// 
			this.roundedPanel.Controls.Add(this.UsernameLbl);
			this.roundedPanel.Controls.Add(this.UsernameBox);
			this.roundedPanel.Controls.Add(this.EMailLbl);
			this.roundedPanel.Controls.Add(this.EMailBox);
			this.roundedPanel.Controls.Add(this.OkBtn);
			this.roundedPanel.Controls.Add(this.CancelBtn);
			this.roundedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel.Name = "roundedPanel";
			this.roundedPanel.PanelColor1 = System.Drawing.Color.DodgerBlue;
			this.roundedPanel.PanelColor2 = System.Drawing.Color.SkyBlue;
			this.roundedPanel.Radius = 15;
			// 
			// UsernameLbl
			// 
			this.UsernameLbl.BackColor = System.Drawing.Color.Transparent;
			this.UsernameLbl.Location = new System.Drawing.Point(10, 13);
			this.UsernameLbl.Name = "UsernameLbl";
			this.UsernameLbl.Size = new System.Drawing.Size(70, 16);
			this.UsernameLbl.Text = "Username";
			// 
			// UsernameBox
			// 
			this.UsernameBox.Location = new System.Drawing.Point(85, 10);
			this.UsernameBox.Name = "UsernameBox";
			this.UsernameBox.Size = new System.Drawing.Size(200, 20);
			this.UsernameBox.TabIndex = 0;
			// 
			// EMailLbl
			// 
			this.EMailLbl.BackColor = System.Drawing.Color.Transparent;
			this.EMailLbl.Location = new System.Drawing.Point(10, 41);
			this.EMailLbl.Name = "EMailLbl";
			this.EMailLbl.Size = new System.Drawing.Size(70, 16);
			this.EMailLbl.Text = "E-Mail";
			// 
			// EMailBox
			// 
			this.EMailBox.Location = new System.Drawing.Point(85, 38);
			this.EMailBox.Name = "EMailBox";
			this.EMailBox.Size = new System.Drawing.Size(200, 20);
			this.EMailBox.TabIndex = 1;
			// 
			// OkBtn
			// 
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.Location = new System.Drawing.Point(149, 68);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(65, 23);
			this.OkBtn.TabIndex = 2;
			this.OkBtn.Text = "OK";
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(220, 68);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(65, 23);
			this.CancelBtn.TabIndex = 3;
			this.CancelBtn.Text = "Cancel";
			// 
			// RegistrationForm
			// 
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(297, 101);
			this.Controls.Add(this.roundedPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistrationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register";
			this.roundedPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
